namespace SharePointConnector
{
	using System.Net;
	using System.Text.RegularExpressions;

	/// <summary>
	/// Reads the SAML assertion out of an identity provider's response page: the value of the
	/// form's SAMLResponse field.
	/// </summary>
	internal class SamlDecoder
	{
		private static readonly Regex InputTag = new Regex("<input\\b[^>]*>", RegexOptions.IgnoreCase);
		private static readonly Regex Attribute = new Regex("\\b(name|value)\\s*=\\s*(\"([^\"]*)\"|'([^']*)')", RegexOptions.IgnoreCase);

		/// <summary>The (HTML-decoded) SAMLResponse value, or null when the page has none.</summary>
		public string J(string response)
		{
			if (response == null)
			{
				return null;
			}
			foreach (Match tag in InputTag.Matches(response))
			{
				string name = null, value = null;
				foreach (Match a in Attribute.Matches(tag.Value))
				{
					string text = a.Groups[3].Success ? a.Groups[3].Value : a.Groups[4].Value;
					if (a.Groups[1].Value.ToLowerInvariant() == "name") name = text; else value = text;
				}
				if (name == "SAMLResponse")
				{
					return value == null ? null : WebUtility.HtmlDecode(value);
				}
			}
			return null;
		}
	}
}
