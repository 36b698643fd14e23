namespace EvdeFen.Sql{
	/// <summary>
	/// RESET [CONNECTION] SCHEMA CACHE, or RESET with another option word.
	/// </summary>
	public class SqlResetStatement : SqlStatement{
		private readonly string _resetOption;
		private readonly bool _connection;

		public SqlResetStatement(string resetOption, bool connection) : base(null){
			_resetOption = resetOption;
			_connection = connection;
		}

		public string GetResetOption(){ return _resetOption; }

		public bool GetResetSchemaCache(){
			// The two flags exclude each other: CONNECTION picks which one holds, and any other
			// option word leaves both false.
			return !_connection && string.Equals(_resetOption, "SCHEMA CACHE", System.StringComparison.OrdinalIgnoreCase);
		}

		public bool GetResetConnSchemaCache(){
			return _connection && string.Equals(_resetOption, "SCHEMA CACHE", System.StringComparison.OrdinalIgnoreCase);
		}
	}
}
