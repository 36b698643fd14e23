namespace EvdeFen.Sql{
	/// <summary>
	/// One column of a table's primary key.
	/// </summary>
	public class PrimaryKeyInfo{
		private readonly string _catalogName;
		private readonly string _schemaName;
		private readonly string _tableName;
		private readonly string _columnName;
		private readonly int _keySeq;

		/// <summary>
		/// Every value is stored as given, with no check for null or range. With no setters, an
		/// instance never changes after construction.
		/// </summary>
		public PrimaryKeyInfo(string catalogName, string schemaName, string tableName, string columnName, int keySeq){
			_catalogName = catalogName;
			_schemaName = schemaName;
			_tableName = tableName;
			_columnName = columnName;
			_keySeq = keySeq;
		}

		public string GetCatalogName(){ return _catalogName; }
		public string GetSchemaName(){ return _schemaName; }
		public string GetTableName(){ return _tableName; }
		public string GetColumnName(){ return _columnName; }
		public int GetKeySeq(){ return _keySeq; }
	}
}
