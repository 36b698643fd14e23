/*
 * Header cell's cursor position, trimmed text, data type and formatted reference.
 */
namespace SharePointConnector {
	internal class ColumnInfo3 {
		public int RowIndex;

		public int ColumnIndex;

		public string HeaderText;

		public string DataType;

		public string SheetColumnName;
	}
}
