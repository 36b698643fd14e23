namespace dgp220t
{
	/// <summary>
	/// Errors of the rewriting passes.
	/// </summary>
	internal static class kGx
	{
		public static xL U(string title, string format, params object[] args)
		{
			return new xL(title, ErrorFormatter.n(format, args));
		}
	}
}
