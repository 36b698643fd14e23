namespace SharePointConnector
{
	/// <summary>Writes a remote source's error to the log, unless its message holds one of the ignored texts.</summary>
	internal static class ErrorReporter
	{
		public static void G(System.Exception error, EvdeFen.Sql.ILogger logger, int code, string level, bool withCause, string[] ignoredMessages)
		{
			if (error == null || logger == null)
			{
				return;
			}
			string message = error.Message ?? "";
			foreach (string ignored in ignoredMessages ?? new string[0])
			{
				if (message.IndexOf(ignored, System.StringComparison.OrdinalIgnoreCase) >= 0)
				{
					return;
				}
			}
			logger.Log(EvdeFen.Sql.LogLevel.Error, code.ToString(), level + ": " + message);
			if (withCause && error.InnerException != null)
			{
				logger.LogException(EvdeFen.Sql.LogLevel.Error, code.ToString(), error.InnerException);
			}
		}
	}
}
