namespace SharePointConnector
{
	/// <summary>
	/// Placeholder dialect for the file system requests.
	/// </summary>
	internal class HdfsRequestContext : PlaceholderDialect
	{
		public HdfsRequestContext()
		{
		}
	}
}
