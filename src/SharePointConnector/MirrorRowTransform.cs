/*
 * Applies a mirror map to every row. Initialize loads the table's columns and the query. The first
 * ProcessRow then builds mirrorMap with DataTypeConverter.J from that row's Rc(), the columns, the
 * statement and the "other:mirror" key. Each row is then passed to DataTypeConverter.o with the
 * same map.
 */
namespace SharePointConnector {
	internal class MirrorRowTransform : RowTransformBase {
		private PropertyDictionary mirrorMap;
		private bool mirrorInitialized;
		private EvdeFen.Sql.SqlParser query;
		public override void Initialize(ConnectionContext context) {
			string tableName = context.zH("transform:tableName");
			query = (EvdeFen.Sql.SqlParser)context.zR("query");
			this.columns = DataTypeConverter.n(context, tableName);
			mirrorMap = new PropertyDictionary();
			mirrorInitialized = false;
		}
		public override void ProcessRow(JsonNodeBuilder row) {
			// Only the first row shapes mirrorMap. Initialize resets the flag, so a new run builds
			// the map again.
			if (!mirrorInitialized) {
				DataTypeConverter.J((PropertyDictionary)(object)row.Rc(), this.columns, query.GetStatement(), mirrorMap, "other:mirror");
				mirrorInitialized = true;
			}
			DataTypeConverter.o((PropertyDictionary)(object)row.Rc(), (MessageList)(object)row.Rt(), mirrorMap);
		}
		private ColumnInfoList columns = new ColumnInfoList();
		public MirrorRowTransform() {
		}
	}
}
