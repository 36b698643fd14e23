/*
 * Finds the columns of the query table whose data type is 6. In each row, it rewrites their values
 * by parsing each one as a long and formatting the result of DateTimeValue2.K.
 */
namespace SharePointConnector {
	internal class UnixTimestampConverter : RowTransformBase {
		public override void Initialize(ConnectionContext context) {
			foreach (EvdeFen.Sql.ColumnInfo column in DataTypeConverter.n(context, context.zH("query:table")).D()) {
				string name = column.GetColumnName();
				if (column.GetDataType() == 6) {
					// Names are stored lowercased. The other:OutputName extra info is used in
					// place of the column name unless DT holds for it.
					timestampColumns.Add((object)(AttributeMatcher.DT(column.GetExtraInfo("other:OutputName")) ? name.ToLower() : column.GetExtraInfo("other:OutputName").ToLower()));
				}
			}
		}
		public override void ProcessRow(JsonNodeBuilder row) {
			foreach (string name in timestampColumns) {
				string value = row.jlu(name);
				if (!AttributeMatcher.DT(value)) {
					// long.Parse throws on text that is not an integer within the range of long.
					value = DateTimeValue2.K(long.Parse(value), true).ToString();
				}
				row.cB(name, value);
			}
		}
		private ItemList<string> timestampColumns = new ItemList<string>();
		public UnixTimestampConverter() {
		}
	}
}
