namespace SharePointConnector
{
	/// <summary>An authorisation failure (code "401") a remote source raises.</summary>
	internal class ExceptionBase : ParseException
	{
		public ExceptionBase(string code, string message) : base(code, message)
		{
		}

		public ExceptionBase(string code, System.Exception inner) : base(code, inner.Message, inner)
		{
		}
	}
}
