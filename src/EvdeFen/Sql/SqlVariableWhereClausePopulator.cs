namespace EvdeFen.Sql{
	/// <summary>
	/// Finds the columns through which rows of a table are looked up: its key columns.
	/// </summary>
	public class SqlVariableWhereClausePopulator{
		/// <summary>
		/// The key columns of the table whose metadata is given, as columns for a WHERE clause.
		/// </summary>
		public SqlCollection<SqlColumn> RetrieveColumns(ColumnInfo[] tableMetadata, object statement){
			SqlCollection<SqlColumn> columns = new SqlCollection<SqlColumn>();
			if (tableMetadata != null) {
				foreach (ColumnInfo info in tableMetadata) {
					if (info.GetIsKey()) {
						columns.Add(new SqlGeneralColumn(info.GetColumnName()));
					}
				}
			}
			return columns;
		}
	}
}
