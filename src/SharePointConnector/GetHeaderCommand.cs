/*
 * Emits a sheet's schema as records: a read-only integer RowId key, then one record per column
 * read by ReadTable. Each column record carries a display name, the sheet column reference as
 * internal name, and the data type. Display names come first from the comma-separated
 * "headernames" input, then from the header text, and last from the column reference when both are
 * empty. MakeHeadersUnique then resolves any clashes.
 */
namespace SharePointConnector {
	internal class GetHeaderCommand: ExcelCommandBase2, ICommand {
		public string GetCatalogName() {
			return "";
		}

		public void Execute(ConnectionContext c) {
			if (! ExcelCommandBase2.IsVersionSupported(c)) {
				throw ExcelMessages.CreateException("GetHeaderException", "This Excel file version is not supported.");
			}
			string text = c.GetInput("sheet");
			if (AttributeMatcher.IsNullOrEmpty(text)) {
				throw ExcelMessages.CreateException("GetHeaderException", "You must specify a sheet");
			}
			ItemList<ColumnInfo3> columns = ExcelCommandBase2.ReadTable(c, text);
			string[] array = new string[columns.D()];
			string[] array2 = new string[columns.D()];
			string[] array3 = new string[columns.D()];
			string[] array4 = new string[0];
			string value = c.GetInput("headernames");
			if (! AttributeMatcher.IsNullOrEmpty(value)) {
				array4 = AttributeMatcher.Split(value, ",");
			}
			int num = 0;
			while (num < columns.D()) {
				ColumnInfo3 column = columns.T(num);
				// Names in "headernames" apply by position: with three names and five columns, the
				// last two columns fall back to their header text.
				if (num < array4.Length) {
					array[num] = array4[num];
				} else {
					array[num] = column.HeaderText;
				}
				array2[num] = column.SheetColumnName;
				if (AttributeMatcher.IsNullOrEmpty(array[num])) {
					array[num] = array2[num];
				}
				array3[num] = column.DataType;
				num++;
			}
			// array5 is one longer than array, and slot 0 holds RowId, the name of the key record
			// emitted below.
			string[] array5 = new string[array.Length + 1];
			array5[0] = "RowId";
			ArrayUtil.p(array, 0, array5, 1, array.Length);
			array5 = ExcelCommandBase2.MakeHeadersUnique(array5);
			ArrayUtil.p(array5, 1, array, 0, array.Length);
			c.SetOutput("ColumnName", "RowId");
			c.SetOutput("InternalColumnName", "RowId");
			c.SetOutput("DataTypeName", "int");
			c.SetOutput("IsKey", "true");
			c.SetOutput("IsReadOnly", "true");
			c.SetOutput("Description", "The auto generated primary key of the table");
			c.PushRecord();
			int i = 0;
			while (i < array.Length) {
				c.SetOutput("ColumnName", array[i]);
				c.SetOutput("InternalColumnName", array2[i]);
				c.SetOutput("DataTypeName", array3[i]);
				c.SetOutput("IsKey", "false");
				c.SetOutput("IsReadOnly", "false");
				c.SetOutput("Description", "The column is auto generated and mapped to a column in the worksheet");
				c.PushRecord();
				i++;
			}
		}
	}
}
