namespace EvdeFen.Sql{
	/// <summary>
	/// A parenthesised SELECT used as a value.
	/// </summary>
	public class SqlSubQueryExpression : SqlExpression{
		private readonly SqlQueryStatement _query;

		public SqlSubQueryExpression(SqlQueryStatement query){
			_query = query;
		}

		public SqlQueryStatement GetQuery(){
			return _query;
		}

		public override object Clone(){
			return new SqlSubQueryExpression((SqlQueryStatement)_query.Clone());
		}
	}
}
