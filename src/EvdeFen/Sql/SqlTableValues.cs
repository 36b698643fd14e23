namespace EvdeFen.Sql{
	/// <summary>
	/// A VALUES list used as a table: one row per value, under the given column names.
	/// </summary>
	public class SqlTableValues{
		private readonly string _name;
		private readonly string _alias;
		private readonly SqlCollection<SqlExpression> _values;
		private readonly SqlCollection<SqlExpression> _columns;

		public SqlTableValues(string name, string alias, SqlCollection<SqlExpression> values, SqlCollection<SqlExpression> columns){
			_name = name;
			_alias = alias;
			_values = values;
			_columns = columns;
		}

		public string GetName(){ return _name; }
		public string GetAlias(){ return _alias; }
		public SqlCollection<SqlExpression> GetValues(){ return _values; }
		public SqlCollection<SqlExpression> GetColumns(){ return _columns; }
	}
}
