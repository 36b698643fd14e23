namespace SharePointConnector
{
	/// <summary>Splits a URL (NJ) so yn() gives its path with the query, as sent on the request line.</summary>
	internal class ConnectionStringBuilder
	{
		private string path = "/";

		public void NJ(string url)
		{
			int start = url.IndexOf("://");
			start = start < 0 ? 0 : start + 3;
			int slash = url.IndexOf('/', start);
			int mark = url.IndexOf('?', start);
			if (slash < 0 || (mark >= 0 && mark < slash))
			{
				path = mark < 0 ? "/" : "/" + url.Substring(mark);
				return;
			}
			path = url.Substring(slash);
		}

		public string yn()
		{
			return path;
		}
	}
}
