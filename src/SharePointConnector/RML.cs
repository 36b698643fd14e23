namespace SharePointConnector
{
	/// <summary>
	/// Receives what an HttpCallHandler call ends with: the status, the raw reply bytes and the error
	/// (C), and the header value it was told to keep (p).
	/// </summary>
	internal interface RML
	{
		void C(int status, byte[] body, System.Exception error);

		void p(string value);
	}
}
