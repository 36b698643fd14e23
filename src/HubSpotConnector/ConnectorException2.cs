using System;

namespace HubSpotConnector
{
    /// <summary>
    /// A connector error built from a response text or from another exception.
    /// </summary>
    public class ConnectorException2 : ConnectorException
    {
        public ConnectorException2(string message) : base("", message)
        {
        }

        public ConnectorException2(Exception inner) : base(StringUtil.GetMessage(inner), inner)
        {
        }
    }
}
