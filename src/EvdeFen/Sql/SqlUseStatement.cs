namespace EvdeFen.Sql{
	/// <summary>
	/// USE database.
	/// </summary>
	public class SqlUseStatement : SqlStatement{
		private readonly string _databaseName;

		/// <summary>
		/// Passes null to the base constructor; the database name is the only state this statement
		/// keeps.
		/// </summary>
		public SqlUseStatement(string databaseName) : base(null){
			_databaseName = databaseName;
		}

		public string GetDatabaseName(){
			return _databaseName;
		}
	}
}
