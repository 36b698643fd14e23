namespace SharePointConnector
{
	
	/// <summary>
	/// Holds an error code and message, both empty by default. Made for a reply, it takes them from
	/// the reply body at the request's error paths (JSON or XML), else, when asked, the body itself.
	/// </summary>
	sealed class ErrorDetails : PgpKeyComponent
	{
		private string errorCode = "";
		private string errorMessage = "";
		private readonly HttpRequest request;
		private readonly int statusCode;
		private bool includeBody;
		public ErrorDetails()
		{
		}
		public ErrorDetails(string contentType, HttpRequest request)
		{
			this.request = request;
		}
		public ErrorDetails(int statusCode, HttpRequest request)
		{
			this.statusCode = statusCode;
			this.request = request;
		}
		public void x(bool value)
		{
			includeBody = value;
		}
		public void SetIncludeBody(bool value)
		{
			includeBody = value;
		}
		/// <summary>
		/// Reads the code and message of an error reply; the error to raise, or null when the
		/// reply names none.
		/// </summary>
		public HttpStatusException D(byte[] body)
		{
			SetBody(body);
			return AttributeMatcher.IsNullOrEmpty(errorMessage) ? null : new HttpStatusException(AttributeMatcher.Coalesce(errorCode, statusCode > 0 ? statusCode.ToString() : ""), errorMessage);
		}
		public void SetBody(byte[] body)
		{
			ItemList<string> messagePaths = request == null ? new ItemList<string>() : request.GetErrorPaths();
			ItemList<string> codePaths = request == null ? new ItemList<string>() : request.GetErrorCodePaths();
			errorMessage = HttpCall.FindValue(body, messagePaths) ?? "";
			errorCode = HttpCall.FindValue(body, codePaths) ?? "";
			if (AttributeMatcher.IsNullOrEmpty(errorMessage) && includeBody && body != null)
			{
				errorMessage = System.Text.Encoding.UTF8.GetString(body).Trim();
			}
		}
		public string D()
		{
			return errorMessage;
		}
		public string GetMessage()
		{
			return errorMessage;
		}
		public string C()
		{
			return errorCode;
		}
		/// <summary>
		/// The error to retry for a status the service answers when it is busy or failing for a
		/// while (429, 502, 503, 504, 524); null for any other status.
		/// </summary>
		public HttpStatusException L(int status)
		{
			return status == 429 || status == 502 || status == 503 || status == 504 || status == 524 ? new HttpStatusException(status.ToString(), "HTTP protocol error. " + status) : null;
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
