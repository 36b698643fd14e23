using System;

namespace HubSpotConnector
{
    /// <summary>
    /// Text helpers: EqualsIgnoreCase compares without regard to case; Substring takes a substring
    /// from a start index to the end or to an end index (exclusive).
    /// </summary>
    internal static class TextHelper
    {
        public static bool EqualsIgnoreCase(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        public static string Substring(string s, int start) => s.Substring(start);

        public static string Substring(string s, int start, int end) => s.Substring(start, end - start);
    }
}
