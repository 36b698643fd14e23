namespace EvdeFen.Sql{
	/// <summary>
	/// A stored procedure a data source lists.
	/// </summary>
	public class SpInfo{
		private readonly string _catalogName;
		private readonly string _schemaName;
		private readonly string _procedureName;
		private readonly string _description;

		/// <summary>
		/// The four values are stored exactly as given. None is checked, so any of them may be
		/// null.
		/// </summary>
		public SpInfo(string catalogName, string schemaName, string procedureName, string description){
			_catalogName = catalogName;
			_schemaName = schemaName;
			_procedureName = procedureName;
			_description = description;
		}

		public string GetCatalogName(){ return _catalogName; }
		public string GetSchemaName(){ return _schemaName; }
		public string GetProcedureName(){ return _procedureName; }
		public string GetDescription(){ return _description; }
	}
}
