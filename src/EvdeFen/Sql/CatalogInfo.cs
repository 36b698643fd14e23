namespace EvdeFen.Sql{
	/// <summary>
	/// A catalog a data source lists.
	/// </summary>
	public class CatalogInfo{
		private readonly string _catalogName;

		public CatalogInfo(string catalogName){
			_catalogName = catalogName;
		}

		public string GetCatalogName(){
			return _catalogName;
		}
	}
}
