namespace SharePointConnector
{
    /// <summary>
    /// Builds the errors of the response parsers from a code and a message format.
    /// </summary>
    internal static class XmlErrors
    {
        public static ParseException J(string code, string format, object[] args)
        {
            return new ParseException(code, AttributeMatcher.DM(format, args));
        }
    }
}
