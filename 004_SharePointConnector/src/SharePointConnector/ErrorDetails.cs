namespace SharePointConnector
{
	
	/// <summary>
	/// Holds an error code and message, both empty by default.
	/// </summary>
	sealed class ErrorDetails : PgpKeyComponent
	{
		private string errorCode = "";
		private string errorMessage = "";
		public ErrorDetails()
		{
		}
		public string ErrorCode()
		{
			return errorCode;
		}
		public string ErrorMessage()
		{
			return errorMessage;
		}
	}
}
