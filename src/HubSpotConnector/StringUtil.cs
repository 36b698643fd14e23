using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace HubSpotConnector
{
    /// <summary>
    /// String helpers of the connector: tests, parsing with defaults, splitting, joining and conversions.
    /// </summary>
    internal static class StringUtil
    {
        public static bool IsNullOrEmpty(string s) => string.IsNullOrEmpty(s);

        /// <summary>
        /// The comparison is ordinal, so it does not depend on culture. Two nulls count as equal.
        /// </summary>
        public static bool EqualsIgnoreCase(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        private static StringComparison Cmp(bool ignoreCase) => ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;

        /// <summary>
        /// A null string or part gives false.
        /// </summary>
        public static bool Contains(string s, string part, bool ignoreCase) => s != null && part != null && s.IndexOf(part, Cmp(ignoreCase)) >= 0;

        public static bool StartsWith(string s, string prefix, bool ignoreCase) => s != null && prefix != null && s.StartsWith(prefix, Cmp(ignoreCase));

        public static bool EndsWith(string s, string suffix, bool ignoreCase) => s != null && suffix != null && s.EndsWith(suffix, Cmp(ignoreCase));

        /// <summary>
        /// A null value matches a null item. A null list gives false.
        /// </summary>
        public static bool ContainsItem(string[] items, string value, bool ignoreCase) => items != null && items.Any(x => string.Equals(x, value, Cmp(ignoreCase)));

        /// <summary>True when the path names the document root, "/json" or "/".</summary>
        public static bool IsRootPath(string path) => path == "/" || EqualsIgnoreCase(path, "/json") || EqualsIgnoreCase(path, "/json/");

        public static bool ParseBool(string s, bool def)
        {
            if (IsNullOrEmpty(s)) return def;
            s = s.Trim();
            // Input is trimmed, and words match in any case. Anything else gives the default:
            // ParseBool("2", false) is false.
            if (EqualsIgnoreCase(s, "true") || EqualsIgnoreCase(s, "yes") || s == "1") return true;
            if (EqualsIgnoreCase(s, "false") || EqualsIgnoreCase(s, "no") || s == "0") return false;
            return def;
        }

        /// <summary>
        /// An empty string counts as missing, the same as null.
        /// </summary>
        public static string Coalesce(string s, string def) => IsNullOrEmpty(s) ? def : s;

        public static int ParseInt(string s, int def)
        {
            int v;
            // Null, non-numeric or out-of-range text gives the default: ParseInt("3000000000", 0)
            // is 0.
            return int.TryParse(s, out v) ? v : def;
        }

        public static int ParseInt(string s) => ParseInt(s, 0);

        public static long ParseLong(string s, long def)
        {
            long v;
            return long.TryParse(s, out v) ? v : def;
        }

        public static string BoolToString(bool b) => b ? "true" : "false";

        /// <summary>
        /// Empty parts are kept: "a,,b" gives three items. Null gives an empty array.
        /// </summary>
        public static string[] Split(string s, string sep) => s == null ? new string[0] : s.Split(new string[] { sep }, StringSplitOptions.None);

        public static string[] Split(string s, char sep) => s == null ? new string[0] : s.Split(sep);

        /// <summary>Splits on the separator; with trim set, items are trimmed and empty ones dropped.</summary>
        public static string[] SplitList(string s, bool trim, char sep) => Clean(Split(s, sep), trim);

        public static string[] SplitList(string s, bool trim, string sep) => Clean(Split(s, sep), trim);

        public static string[] SplitList(string s, bool trim) => SplitList(s, trim, ',');

        /// <summary>Splits each item of a list on commas.</summary>
        public static string[] SplitList(IEnumerable<string> items, bool trim) => items == null ? new string[0] : items.SelectMany(x => SplitList(x, trim, ',')).ToArray();

        /// <summary>
        /// With trim set, " a, ,b " gives ["a","b"]. Without it the parts stay as split.
        /// </summary>
        private static string[] Clean(string[] parts, bool trim) => trim ? parts.Select(p => p.Trim()).Where(p => p.Length > 0).ToArray() : parts;

        public static string Join(string sep, string[] items) => items == null ? "" : string.Join(sep, items);

        public static string JoinItems(string sep, IEnumerable items) => items == null ? "" : string.Join(sep, items.Cast<object>());

        /// <summary>
        /// A null replacement removes the text. A null or empty search text leaves the string as it
        /// is.
        /// </summary>
        public static string Replace(string s, string from, string to) => s == null || IsNullOrEmpty(from) ? s : s.Replace(from, to ?? "");

        public static string Format(string format, string arg) => Format(format, new string[] { arg });

        /// <summary>
        /// string.Format throws FormatException when the format refers to an index beyond the
        /// arguments.
        /// </summary>
        public static string Format(string format, string[] args) => string.Format(format, args);

        public static string Trim(string s) => s?.Trim();

        public static string ToLower(string s) => s?.ToLowerInvariant();

        /// <summary>
        /// Null encodes as "".
        /// </summary>
        public static string UrlEncode(string s) => Uri.EscapeDataString(s ?? "");

        /// <summary>A name made of letters, digits and underscores only.</summary>
        public static string NormalizeName(string s) => s == null ? null : new string(s.Select(c => char.IsLetterOrDigit(c) ? c : '_').ToArray());

        /// <summary>Text as it stands, or, with trim set, trimmed and without enclosing quotes.</summary>
        public static string TrimQuotes(string s, bool trim)
        {
            if (s == null || !trim) return s;
            s = s.Trim();
            // The length check keeps a lone quote character. "\"\"" gives "".
            return s.Length > 1 && s[0] == '"' && s[s.Length - 1] == '"' ? s.Substring(1, s.Length - 2) : s;
        }

        /// <summary>A name not yet in the list: the name itself, else the name with the first free number appended.</summary>
        public static string UniqueName(IList<string> taken, string name, bool ignoreCase)
        {
            string candidate = name;
            // Numbers are appended without a separator: with "a" and "a1" taken, "a" gives "a2".
            for (int i = 1; taken.Any(t => string.Equals(t, candidate, Cmp(ignoreCase))); i++)
                candidate = name + i;
            return candidate;
        }

        public static string RequireValue(string value, string message)
        {
            // Throws with code "500" when the value is null or empty.
            if (IsNullOrEmpty(value)) throw new ConnectorException("500", message);
            return value;
        }

        public static SchemaList<string> ToSchemaList(string[] items)
        {
            SchemaList<string> list = new SchemaList<string>();
            if (items != null) list.AddRange(items);
            return list;
        }

        public static string[] ToArray(IEnumerable<string> items) => items == null ? new string[0] : items.ToArray();

        public static string[] SortIgnoreCase(string[] items)
        {
            // The copy leaves the caller's array unsorted.
            string[] sorted = (string[])items.Clone();
            Array.Sort(sorted, StringComparer.OrdinalIgnoreCase);
            return sorted;
        }

        /// <summary>The keys of a table as strings, sorted when asked.</summary>
        public static string[] GetKeys(FormParameters table, bool sort)
        {
            string[] keys = table.Keys.Cast<object>().Select(k => Convert.ToString(k)).ToArray();
            return sort ? SortIgnoreCase(keys) : keys;
        }

        /// <summary>
        /// A ConnectorException gives its own text through v(). Null gives "".
        /// </summary>
        public static string GetMessage(Exception e) => e == null ? "" : (e is ConnectorException ? ((ConnectorException)e).v() : e.Message);

        /// <summary>
        /// Convert.FromBase64String throws FormatException on text that is not valid base64.
        /// </summary>
        public static byte[] FromBase64(string base64) => Convert.FromBase64String(base64);

        public static byte[] ReadAllBytes(Stream stream)
        {
            MemoryStream buffer = new MemoryStream();
            // Copies from the stream's current position to its end.
            stream.CopyTo(buffer);
            return buffer.ToArray();
        }
    }
}
