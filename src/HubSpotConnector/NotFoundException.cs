namespace HubSpotConnector
{
    /// <summary>
    /// The API answered 404 Not Found.
    /// </summary>
    public class NotFoundException : ConnectorException
    {
        public NotFoundException(string message) : base("404", message)
        {
        }
    }
}
