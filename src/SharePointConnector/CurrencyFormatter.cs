/*
 * Collects each column of the table whose iscurrency extra info passes gS. In every row, it then
 * rewrites those columns' values through AttributeMatcher.Ne.
 */
namespace SharePointConnector {
	internal class CurrencyFormatter : RowTransformBase {
		private ItemList<string> currencyColumns = new ItemList<string>();
		private string tableName;
		public override void Initialize(ConnectionContext context) {
			foreach (EvdeFen.Sql.ColumnInfo column in DataTypeConverter.b(context, tableName)) {
				if (AttributeMatcher.gS(column.GetExtraInfo("iscurrency"), false)) {
					this.currencyColumns.Add(column.GetColumnName());
				}
			}
		}
		public override void ProcessRow(JsonNodeBuilder row) {
			using (ItemEnumerator<string> enumerator = this.currencyColumns.v()) {
				while (enumerator.MoveNext()) {
					string name = enumerator.Current;
					// Values for which DT holds are left as they are.
					if (!AttributeMatcher.DT(row.jlu(name))) {
						row.cB(name, AttributeMatcher.Ne(row.jlu(name)));
					}
				}
			}
		}
	}
}
