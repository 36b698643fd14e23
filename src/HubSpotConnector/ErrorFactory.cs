namespace HubSpotConnector
{
    /// <summary>
    /// Builds connector errors: m from a plain message, j from a format and its arguments.
    /// </summary>
    internal class ErrorFactory
    {
        public static ConnectorException m(string code, string message) => new ConnectorException(code, message);

        public static ConnectorException j(string code, string format, string[] args) => new ConnectorException(code, StringUtil.Format(format, args));
    }
}
