namespace SharePointConnector
{
	internal partial class RawResponseDialect
	{
		/// <summary>How the raw reply is handed on: as it came, or base64-encoded.</summary>
		internal enum ResponseEncoding
		{
			Plain,
			Base64
		}
	}
}
