namespace EvdeFen.Sql{
	/// <summary>
	/// UPDATE table SET column = value, ... [FROM tables] [WHERE condition]. Each SET column holds
	/// its new value as value expression.
	/// </summary>
	public class SqlUpdateStatement : SqlStatement{
		private SqlCollection<SqlTable> _fromClause = new SqlCollection<SqlTable>();

		public SqlUpdateStatement(Dialect dialect) : base(dialect){
		}

		public SqlCollection<SqlTable> GetFromClause(){
			return _fromClause;
		}

		/// <summary>
		/// The rows the update touches, as SELECT * FROM table WHERE condition.
		/// </summary>
		public SqlSelectStatement GetSelect(){
			return SqlUtilities.SelectOf(this);
		}
	}
}
