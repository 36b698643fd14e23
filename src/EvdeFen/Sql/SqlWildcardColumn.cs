namespace EvdeFen.Sql{
	/// <summary>
	/// The * of a select list, or table.* with its table.
	/// </summary>
	public class SqlWildcardColumn : SqlColumn{
		public SqlWildcardColumn() : base(null, "*", null, null){
		}

		public SqlWildcardColumn(SqlTable table) : base(table, "*", null, null){
		}
	}
}
