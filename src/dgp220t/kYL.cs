namespace dgp220t
{
	/// <summary>
	/// Alias tests.
	/// </summary>
	internal static class kYL
	{
		/// <summary>
		/// True when a table has no alias of its own.
		/// </summary>
		public static bool p(string alias)
		{
			return StringUtil.pv(alias);
		}
	}
}
