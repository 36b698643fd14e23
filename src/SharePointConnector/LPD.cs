using System.Globalization;

namespace SharePointConnector
{
    /// <summary>
    /// Formats a message with numbered placeholders ({0}, {1}, ...).
    /// </summary>
    internal static class LPD
    {
        public static string D(string format, object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args ?? new object[0]);
        }
    }
}
