using System;

namespace HubSpotConnector
{
    /// <summary>
    /// An error the connector raises, with the code the API or the connector gives it.
    /// </summary>
    public class ConnectorException : Exception
    {
        private readonly string code;

        public ConnectorException(string code, string message) : base(message)
        {
            this.code = code;
        }

        public ConnectorException(string message, Exception inner) : base(message, inner)
        {
        }

        public string GetCode() => code;

        /// <summary>The message text.</summary>
        public string v() => Message;
    }
}
