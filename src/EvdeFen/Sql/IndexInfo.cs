namespace EvdeFen.Sql{
	/// <summary>
	/// One column of an index of a table.
	/// </summary>
	public class IndexInfo{
		private readonly string _tableName;
		private readonly string _indexName;
		private readonly string _columnName;
		private readonly bool _isUnique;

		/// <summary>
		/// An index over several columns gives one IndexInfo per column. All of them share the
		/// table and index names.
		/// </summary>
		public IndexInfo(string tableName, string indexName, string columnName, bool isUnique){
			_tableName = tableName;
			_indexName = indexName;
			_columnName = columnName;
			_isUnique = isUnique;
		}

		public string GetTableName(){ return _tableName; }
		public string GetIndexName(){ return _indexName; }
		public string GetColumnName(){ return _columnName; }
		public bool GetIsUnique(){ return _isUnique; }
	}
}
