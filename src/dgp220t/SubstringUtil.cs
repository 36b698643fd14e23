namespace dgp220t
{
	/// <summary>
	/// Substring helpers taking start and end positions.
	/// </summary>
	internal static class SubstringUtil
	{
		public static string X(string text, int start, int end)
		{
			return text.Substring(start, end - start);
		}

		public static string T(string text, int start)
		{
			return text.Substring(start);
		}

		public static bool A(string text, string prefix)
		{
			return text.StartsWith(prefix, System.StringComparison.Ordinal);
		}
	}
}
