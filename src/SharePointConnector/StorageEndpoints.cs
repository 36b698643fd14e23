namespace SharePointConnector
{
	///<summary>
	/// Constants for the Google Cloud Storage REST API URL endpoint.
	///</summary>
	internal class StorageEndpoints
	{
		public static string StorageBaseUrl = "https://storage.googleapis.com/storage/v1/b";
	}
}
