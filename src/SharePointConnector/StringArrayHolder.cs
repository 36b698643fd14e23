namespace SharePointConnector { using System.Collections.Generic; using System.Text;

/// <summary>
/// Holds a shared zero-length array so callers that need an empty result can avoid allocating a new
/// one each time.
/// </summary>
internal class StringArrayHolder
{
	/// <summary>
	/// The empty string array.
	/// </summary>
	private static string[] emptyStrings = new string[0];
}
}
