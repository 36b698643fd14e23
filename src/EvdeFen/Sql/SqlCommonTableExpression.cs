namespace EvdeFen.Sql{
	/// <summary>
	/// One WITH name AS (query) of a statement.
	/// </summary>
	public class SqlCommonTableExpression{
		private readonly string _name;
		private readonly SqlQueryStatement _query;

		public SqlCommonTableExpression(string name, SqlQueryStatement query){
			_name = name;
			_query = query;
		}

		public string GetName(){ return _name; }
		public SqlQueryStatement GetQuery(){ return _query; }
	}
}
