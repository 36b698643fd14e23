namespace EvdeFen.Sql{
	/// <summary>
	/// A schema of a catalog a data source lists.
	/// </summary>
	public class SchemaInfo{
		private readonly string _catalogName;
		private readonly string _schemaName;

		public SchemaInfo(string catalogName, string schemaName){
			_catalogName = catalogName;
			_schemaName = schemaName;
		}

		public string GetCatalogName(){
			return _catalogName;
		}

		public string GetSchemaName(){
			return _schemaName;
		}
	}
}
