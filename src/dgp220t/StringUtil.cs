using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;

namespace dgp220t
{
	/// <summary>
	/// Shared string, parsing and environment helpers.
	/// </summary>
	internal static class StringUtil
	{
		public static readonly string w = Environment.NewLine;

		public static bool pv(string value)
		{
			return string.IsNullOrEmpty(value);
		}

		public static bool wQ(string a, string b)
		{
			return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
		}

		public static bool wM(string a, string b)
		{
			return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
		}

		public static bool r(string text, string part, bool ignoreCase)
		{
			return text != null && text.IndexOf(part, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal) >= 0;
		}

		public static string dY(Exception ex)
		{
			return ex == null ? null : ex.Message;
		}

		public static string UF(string text)
		{
			return text == null ? null : text.ToLowerInvariant();
		}

		public static string pd(string name)
		{
			return name == null ? null : name.ToLowerInvariant();
		}

		public static string Re(string format, params object[] args)
		{
			return string.Format(CultureInfo.InvariantCulture, format, args);
		}

		public static string RI(string format, params object[] args)
		{
			return Re(format, args);
		}

		public static string Rs(string separator, Array items)
		{
			StringBuilder text = new StringBuilder();
			for (int i = 0; i < items.Length; i++)
			{
				if (i > 0)
				{
					text.Append(separator);
				}
				text.Append(items.GetValue(i));
			}
			return text.ToString();
		}

		public static string[] Rc(string text, string separator)
		{
			return text.Split(new string[] { separator }, StringSplitOptions.None);
		}

		public static string[] ua(string text, bool trim, string separator)
		{
			string[] parts = Rc(text, separator);
			if (trim)
			{
				for (int i = 0; i < parts.Length; i++)
				{
					parts[i] = parts[i].Trim();
				}
			}
			return parts;
		}

		/// <summary>
		/// Splits a field path at the delimiter; with numbers on, all-digit parts become ints.
		/// </summary>
		public static object[] ul(string path, char delimiter, bool numbers)
		{
			string[] parts = path.Split(delimiter);
			object[] result = new object[parts.Length];
			for (int i = 0; i < parts.Length; i++)
			{
				int index;
				if (numbers && parts[i].Length > 0 && int.TryParse(parts[i], NumberStyles.None, CultureInfo.InvariantCulture, out index))
				{
					result[i] = index;
				}
				else
				{
					result[i] = parts[i];
				}
			}
			return result;
		}

		public static object[] RJ(string path, char delimiter)
		{
			return ul(path, delimiter, false);
		}

		public static string Q(string directory, string name)
		{
			return Path.Combine(directory, name);
		}

		public static bool UU(string path)
		{
			return File.Exists(path);
		}

		/// <summary>
		/// The text of the file a value names, or the value itself when no such file exists
		/// (a file that must exist and doesn't fails).
		/// </summary>
		public static string I(string value, bool required)
		{
			if (!pv(value) && File.Exists(value))
			{
				return File.ReadAllText(value);
			}
			if (required)
			{
				throw new FileNotFoundException("The file '" + value + "' doesn't exist.", value);
			}
			return value;
		}

		public static string UR(string value)
		{
			return I(value, false);
		}

		/// <summary>
		/// A certificate's bytes as PEM text.
		/// </summary>
		public static string dJ(byte[] encoded)
		{
			return "-----BEGIN CERTIFICATE-----" + w + Convert.ToBase64String(encoded, Base64FormattingOptions.InsertLineBreaks) + w + "-----END CERTIFICATE-----";
		}

		public static string n()
		{
			return Environment.OSVersion.Platform.ToString();
		}

		public static bool ws(string text, bool fallback)
		{
			bool value;
			return bool.TryParse(text, out value) ? value : fallback;
		}

		public static int ww(string text, int fallback)
		{
			int value;
			return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : fallback;
		}

		public static long wR(string text, long fallback)
		{
			long value;
			return long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : fallback;
		}

		public static eLq dX<K, V>(ItemMap<K, V> map)
		{
			return new eLq(map.Keys);
		}

		/// <summary>
		/// Quotes text as a JSON string; with escape on, quotes, backslashes and control characters
		/// are escaped.
		/// </summary>
		public static string wv(string text, bool escape)
		{
			StringBuilder quoted = new StringBuilder("\"");
			foreach (char c in text)
			{
				if (!escape)
				{
					quoted.Append(c);
				}
				else if (c == '"' || c == '\\')
				{
					quoted.Append('\\').Append(c);
				}
				else if (c < ' ')
				{
					quoted.Append("\\u").Append(((int)c).ToString("x4"));
				}
				else
				{
					quoted.Append(c);
				}
			}
			return quoted.Append('"').ToString();
		}
	
		public static string CamelToLower(string name)
		{
			return name == null ? null : name.ToLowerInvariant();
		}

		/// <summary>
		/// The separator a path uses: / when it has one, else \.
		/// </summary>
		public static string GetPathSeparator(string path)
		{
			return path.IndexOf('/') >= 0 ? "/" : "\\";
		}

		public static string GetFileName(string path)
		{
			int slash = Math.Max(path.LastIndexOf('/'), path.LastIndexOf('\\'));
			return path.Substring(slash + 1);
		}

		/// <summary>
		/// A name usable as an XML token: with replace on, characters other than letters, digits,
		/// '_' and '-' become '_'; with lower on, the name is lower-cased.
		/// </summary>
		public static string NameTokenize(string name, bool lower, bool replace)
		{
			StringBuilder token = new StringBuilder();
			foreach (char c in name)
			{
				token.Append(!replace || char.IsLetterOrDigit(c) || c == '_' || c == '-' ? c : '_');
			}
			return lower ? token.ToString().ToLowerInvariant() : token.ToString();
		}
}
}
