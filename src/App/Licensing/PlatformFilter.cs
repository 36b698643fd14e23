using System;
using System.IO;
using System.Text;

namespace App.Licensing
{
	/// <summary>
	/// String and path helpers of the provider.
	/// </summary>
	internal static class PlatformFilter
	{
		public static bool IsNullOrEmpty(string value) {
			return value == null || value.Length == 0;
		}

		public static bool EqualsIgnoreCase(string a, string b) {
			return String.Equals(a, b, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// A platform name matches when the two are equal ignoring case; null matches nothing.
		/// </summary>
		public static bool Matches(string platform, string value) {
			return platform != null && value != null && EqualsIgnoreCase(platform, value);
		}

		/// <summary>
		/// Upper-cases the first character: "uri" gives "Uri".
		/// </summary>
		public static string Capitalize(string value) {
			if (IsNullOrEmpty(value))
				return value;
			return Char.ToUpperInvariant(value[0]) + value.Substring(1);
		}

		public static bool StartsWith(string value, string prefix, bool ignoreCase) {
			if (value == null || prefix == null)
				return false;
			return value.StartsWith(prefix, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
		}

		/// <summary>
		/// Compares a from aOffset to its end with b from bOffset to its end, ignoring case.
		/// </summary>
		public static bool RegionMatches(string a, int aOffset, string b, int bOffset) {
			if (a == null || b == null || aOffset > a.Length || bOffset > b.Length)
				return false;
			return String.Compare(a, aOffset, b, bOffset, Math.Max(a.Length - aOffset, b.Length - bOffset), StringComparison.OrdinalIgnoreCase) == 0;
		}

		public static string ValueOrDefault(string value, string defaultValue) {
			return value == null ? defaultValue : value;
		}

		/// <summary>
		/// "true", "yes", "on" and "1" are true, "false", "no", "off" and "0" false; anything else,
		/// null included, gives the default.
		/// </summary>
		public static bool ToBoolean(string value, bool defaultValue) {
			if (value == null)
				return defaultValue;
			switch (value.Trim().ToLowerInvariant()) {
				case "true": case "yes": case "on": case "1": return true;
				case "false": case "no": case "off": case "0": return false;
			}
			return defaultValue;
		}

		/// <summary>
		/// Splits on the separator and trims the parts; null gives no parts.
		/// </summary>
		public static string[] Split(string value, string separator) {
			if (IsNullOrEmpty(value))
				return new string[0];
			string[] parts = value.Split(new string[] { IsNullOrEmpty(separator) ? "," : separator }, StringSplitOptions.None);
			for (int i = 0; i < parts.Length; i++)
				parts[i] = parts[i].Trim();
			return parts;
		}

		public static string EscapeXml(string value) {
			if (value == null)
				return null;
			return value.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&apos;");
		}

		public static string CombinePath(string directory, string file) {
			return Path.Combine(directory, file);
		}

		public static string NormalizePath(string path) {
			if (path == null)
				return null;
			return path.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
		}

		public static string GetFileBaseName(string path) {
			return Path.GetFileNameWithoutExtension(path);
		}

		public static string GetFileExtension(string path) {
			return Path.GetExtension(path);
		}

		/// <summary>
		/// A name made of letters, digits and underscores: other characters become '_' when
		/// replaceInvalid is set, and the result is lower-cased when lowerCase is set.
		/// </summary>
		public static string ToCanonicalName(string name, bool lowerCase, bool replaceInvalid) {
			if (IsNullOrEmpty(name))
				return name;
			StringBuilder sb = new StringBuilder(name.Length);
			foreach (char c in name)
				sb.Append(replaceInvalid && !(Char.IsLetterOrDigit(c) || c == '_') ? '_' : c);
			return lowerCase ? sb.ToString().ToLowerInvariant() : sb.ToString();
		}

		/// <summary>
		/// The message of an exception, or its type name when it has none.
		/// </summary>
		public static string GetExceptionMessage(Exception ex) {
			if (ex == null)
				return "";
			return IsNullOrEmpty(ex.Message) ? ex.GetType().Name : ex.Message;
		}
	}
}
