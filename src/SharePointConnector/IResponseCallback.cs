namespace SharePointConnector
{
	/// <summary>
	/// Receives what an HttpCallHandler call ends with: the status, the raw reply bytes and the error
	/// (OnComplete), and the value of its Content-Type header (OnContentType).
	/// </summary>
	internal interface IResponseCallback
	{
		void OnComplete(int status, byte[] body, System.Exception error);

		void OnContentType(string value);
	}
}
