namespace SharePointConnector
{
	using System.Collections.Generic;

	/// <summary>
	/// The function substitution tables of FunctionSubstitute (k) and CoreFunctionSubstitute (m),
	/// by function name. The first commit names no substitution, so both are empty.
	/// </summary>
	internal static class FunctionSubstitutions
	{
		internal static readonly IDictionary<string, string> k = new Dictionary<string, string>();
		internal static readonly IDictionary<string, string> m = new Dictionary<string, string>();
	}
}
