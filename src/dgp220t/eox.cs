namespace dgp220t
{
	/// <summary>
	/// Error text with its stack trace, for the log.
	/// </summary>
	internal static class eox
	{
		public static string B(System.Exception error)
		{
			return StringUtil.dY(error) + StringUtil.w + error.StackTrace;
		}
	}
}
