namespace EvdeFen.Sql{
	/// <summary>
	/// A function used as a table, FROM name(values).
	/// </summary>
	public class SqlTableValueFunction{
		private readonly string _name;
		private readonly SqlCollection<SqlExpression> _values;

		public SqlTableValueFunction(string name, SqlCollection<SqlExpression> values){
			_name = name;
			_values = values ?? new SqlCollection<SqlExpression>();
		}

		public string GetName(){
			return _name;
		}

		public SqlCollection<SqlExpression> GetValues(){
			return _values;
		}
	}
}
