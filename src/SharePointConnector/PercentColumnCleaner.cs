namespace SharePointConnector {
	/// <summary>
	/// This metatable can be used to remove special characters from number related data so that it can be interpreted
	/// properly and serialized as a number data type.
	/// </summary>
	internal class PercentColumnCleaner : RowTransformBase {
		public override void Initialize(ConnectionContext context) {
			foreach (EvdeFen.Sql.ColumnInfo column in DataTypeConverter.b(context, context.GetInput("tablename"))) {
				int dataType = column.GetDataType();
				if (dataType == 7 || dataType == 8 || dataType == 15) {
					this.percentColumns.Add(column.GetColumnName());
				}
			}
		}
		public override void ProcessRow(JsonNodeBuilder row) {
			using (ItemEnumerator<string> enumerator = this.percentColumns.v()) {
				while (enumerator.MoveNext()) {
					string name = enumerator.Current;
					string value = row.jlu(name);
					// Empty values are skipped, so the "%" replacement only runs on present text.
					if (!AttributeMatcher.IsNullOrEmpty(value)) {
						row.cB(name, AttributeMatcher.Replace(value, "%", ""));
					}
				}
			}
		}
		private ItemList<string> percentColumns = new ItemList<string>();
		public PercentColumnCleaner() {
		}
	}
}
