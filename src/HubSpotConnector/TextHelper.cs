using System;

namespace HubSpotConnector
{
    /// <summary>
    /// Text helpers: i and EqualsIgnoreCase compare without regard to case; v takes a substring
    /// from a start index to the end or to an end index (exclusive).
    /// </summary>
    internal static class TextHelper
    {
        public static bool i(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        public static bool EqualsIgnoreCase(string a, string b) => i(a, b);

        public static string v(string s, int start) => s.Substring(start);

        public static string v(string s, int start, int end) => s.Substring(start, end - start);
    }
}
