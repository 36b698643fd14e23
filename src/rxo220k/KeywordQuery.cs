namespace rxo220k {
	/// 
	/// Abstracts the initial part of the query (parameter list excluded).
	/// 
	internal class KeywordQuery { 
		/// <summary>
		/// Token holds the leading keyword, and Query holds the query text without its parameter
		/// list.
		/// </summary>
		public string Token;
		public string Query;

		public KeywordQuery(string token, string query) {
			this.Token = token;
			this.Query = query;
		}
	}
}
