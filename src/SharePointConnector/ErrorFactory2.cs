namespace SharePointConnector
{
	/// <summary>
	/// Error texts from a {0}-style format (J) and engine errors with a code made from one (D).
	/// </summary>
	internal static class ErrorFactory2
	{
		public static string J(string format, params object[] args)
		{
			return MessageFormatter.Format(format, args);
		}

		public static ConnectorException D(string code, string format, params object[] args)
		{
			return new ConnectorException(code, J(format, args), (System.Exception)null);
		}
	}
}
