namespace SharePointConnector
{
	/// <summary>
	/// A connection that ended while a request was under way. Buildable twin of the class of the same
	/// name in IPWorksEDI_AS2Sender.cs (out of the build): the constructor the storage code calls.
	/// </summary>
	internal class ConnectionCloseException : System.Exception
	{
		public ConnectionCloseException(string message, System.Exception inner) : base(message, inner)
		{
		}
	}
}
