namespace HubSpotConnector
{
    /// <summary>
    /// Builds connector errors: Create from a plain message, CreateFormatted from a format and its arguments.
    /// </summary>
    internal class ErrorFactory
    {
        public static ConnectorException Create(string code, string message) => new ConnectorException(code, message);

        public static ConnectorException CreateFormatted(string code, string format, string[] args) => new ConnectorException(code, StringUtil.Format(format, args));
    }
}
