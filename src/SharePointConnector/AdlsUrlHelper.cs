/*
 * Static string helpers for Data Lake Storage Gen2 addressing. They trim one trailing separator,
 * join two path segments with a single slash, and compose an http or https endpoint URL from the
 * account scheme, a filesystem name and a cloud-specific DFS domain.
 */
using System;

namespace SharePointConnector
{
	// Holds a few static utility methods used by the AdlsGen2Lister class
	sealed class AdlsUrlHelper
	{
		// Trims the trailing path separator, if present, from a path.
		public static string TrimTrailingSlash(string p_path)
		{
			// Only one trailing character is removed, either '/' or '\\', so "a//" becomes "a/";
			// p_path must not be null.
			if (p_path.EndsWith("/") || p_path.EndsWith("\\"))
			{
				return StringHelper.Substring(p_path, 0, p_path.Length - 1);
			}

			return p_path;
		}

		public static string BuildPath(string p_1, string p_2, bool fs)
		{
			// A leading slash is added to p_1 only when fs is true and p_1 lacks one. A separator
			// goes between the parts only when p_2 is non-empty and does not already start with
			// "/". For example, ("fs", "dir", true) formats "/fs/dir" before DB is applied.
			return AttributeMatcher.DB(AttributeMatcher.DX("{0}{1}{2}", new string[] { (fs && !p_1.StartsWith("/") ? "/" : "") + p_1,
														   p_2.StartsWith("/") || p_2.Length == 0 ? "" : "/", p_2 }));
		}

		public static string BuildEndpointUrl(string p_account, string filesystem, string endpoint)
		{
			return AttributeMatcher.DX("http{0}://{1}.{2}/",
				new string[] {
					p_account.StartsWith("abfss://") ? "s" : "", filesystem,
					GetDfsDomain(endpoint) });
		}

		private static string GetDfsDomain(string p_endpoint)
		{
			// Only "USGOVT", in any letter case, selects the government domain; every other
			// endpoint value falls back to the global domain.
			if (AttributeMatcher.EqualsIgnoreCase(p_endpoint, "USGOVT"))
			{
				return "dfs.core.usgovcloudapi.net";
			}

			return "dfs.core.windows.net";
		}
	}
}
