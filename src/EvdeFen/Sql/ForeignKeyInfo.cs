namespace EvdeFen.Sql{
	/// <summary>
	/// One column of a foreign key: the referencing column and the primary-key column it refers to.
	/// </summary>
	public class ForeignKeyInfo{
		private readonly string _tableName;
		private readonly string _columnName;
		private readonly string _pkTableName;
		private readonly string _pkColumnName;

		public ForeignKeyInfo(string tableName, string columnName, string pkTableName, string pkColumnName){
			_tableName = tableName;
			_columnName = columnName;
			_pkTableName = pkTableName;
			_pkColumnName = pkColumnName;
		}

		public string GetTableName(){ return _tableName; }
		public string GetColumnName(){ return _columnName; }
		public string GetPkTableName(){ return _pkTableName; }
		public string GetPkColumnName(){ return _pkColumnName; }
	}
}
