namespace EvdeFen.Sql{
	/// <summary>
	/// Where the next page of a paged result starts (the source's page token).
	/// </summary>
	public class PageInfo{
		private readonly string _nextPageToken;

		public PageInfo(string nextPageToken){
			_nextPageToken = nextPageToken;
		}

		public string GetNextPageToken(){
			return _nextPageToken;
		}
	}
}
