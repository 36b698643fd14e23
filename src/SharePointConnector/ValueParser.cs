using System.Globalization;

namespace SharePointConnector
{
    /// <summary>
    /// Reads numbers and booleans from setting values; an empty or malformed value reads as 0 or
    /// false.
    /// </summary>
    internal static class ValueParser
    {
        public static int C(string value)
        {
            int result;
            return int.TryParse((value ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : 0;
        }

        public static long n(string value)
        {
            long result;
            return long.TryParse((value ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : 0;
        }

        public static bool b(string value)
        {
            string text = (value ?? "").Trim();
            return text.Equals("true", System.StringComparison.OrdinalIgnoreCase) || text.Equals("yes", System.StringComparison.OrdinalIgnoreCase) || text.Equals("1");
        }
    }
}
