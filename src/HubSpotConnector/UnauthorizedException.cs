namespace HubSpotConnector
{
    /// <summary>
    /// The API refused the credentials.
    /// </summary>
    public class UnauthorizedException : ConnectorException
    {
        public UnauthorizedException(string code, string message) : base(code, message)
        {
        }
    }
}
