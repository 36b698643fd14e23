namespace EvdeFen.Sql{
	/// <summary>
	/// REPLICATE target [SELECT ...]: copies the rows of a query (by default all rows of the
	/// target's table) into the target table of a cache.
	/// </summary>
	public class SqlReplicateStatement : SqlStatement{
		private SqlQueryStatement _select;

		public SqlReplicateStatement() : base(null){
		}

		public SqlReplicateStatement(Dialect dialect) : base(dialect){
		}

		public SqlQueryStatement GetSelect(){ return _select; }
		public void SetSelect(SqlQueryStatement select){ _select = select; }
	}
}
