namespace EvdeFen.Sql{
	/// <summary>
	/// SELECT [DISTINCT] columns FROM tables [WHERE] [GROUP BY] [HAVING] [ORDER BY] [LIMIT/OFFSET].
	/// </summary>
	public class SqlSelectStatement : SqlQueryStatement{
		public SqlSelectStatement(Dialect dialect) : base(dialect){
		}

		/// <summary>
		/// Every table of the FROM clause: the first and each joined one.
		/// </summary>
		public SqlCollection<SqlTable> GetTables(){
			SqlCollection<SqlTable> tables = new SqlCollection<SqlTable>();
			for (SqlTable table = GetTable(); table != null; table = table.HasJoin() ? table.GetJoin().GetTable() : null) {
				tables.Add(table);
			}
			return tables;
		}

		/// <summary>
		/// Makes tables the FROM clause, the first joined to each next one by a comma join.
		/// </summary>
		public void SetTables(SqlCollection<SqlTable> tables){
			SqlTable first = null;
			for (int i = tables.Size() - 1; i >= 0; i--) {
				SqlTable table = tables.Get(i);
				if (first != null) {
					table.SetJoin(new SqlJoin(JoinType.COMMA, first, null, false, false));
				}
				first = table;
			}
			SetTable(first);
		}
	}
}
