using System.Globalization;

namespace SharePointConnector
{
    /// <summary>
    /// Formats a message with numbered placeholders ({0}, {1}, ...).
    /// </summary>
    internal static class MessageFormat
    {
        public static string Format(string format, object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args ?? new object[0]);
        }
    }
}
