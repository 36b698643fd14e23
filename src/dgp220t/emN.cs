namespace dgp220t
{
	/// <summary>
	/// Error text for the log.
	/// </summary>
	internal static class emN
	{
		public static string H(System.Exception error)
		{
			return error.GetType().Name + ": " + StringUtil.dY(error);
		}
	}
}
