/*
 * Loads the column metadata of the transform:tableName table and applies it to a row's Rc() with
 * DataTypeConverter.U under the "other:internalname" key.
 */
namespace SharePointConnector {
	internal class TableLookupTransform : RowTransformBase {
		protected internal ColumnInfoList tableMeta;
		protected internal bool rowWritten;
		private bool alwaysProcess;
		protected internal string tableName;
		public override void Initialize(ConnectionContext context) {
			tableName = context.zH("transform:tableName");
			this.tableMeta = DataTypeConverter.m((EvdeFen.Sql.IDataConnection)(ConnectionContext2)context.zR("connection"), tableName);
		}
		public override void ProcessRow(JsonNodeBuilder row) {
			DataTypeConverter.U((PropertyDictionary)(object)row.Rc(), this.tableMeta, "other:internalname");
			rowWritten = true;
		}
		/// <summary>
		/// After the first processed row, rowWritten turns this off, so later rows pass untouched
		/// unless alwaysProcess is set.
		/// </summary>
		public override bool ShouldContinue() {
			if (alwaysProcess) {
				return true;
			}
			return !rowWritten;
		}
		public TableLookupTransform() {
		}
	}
}
