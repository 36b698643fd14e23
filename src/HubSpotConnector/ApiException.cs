namespace HubSpotConnector
{
    /// <summary>
    /// An HTTP error status of the API with the text of its answer.
    /// </summary>
    public class ApiException : ConnectorException
    {
        public ApiException(int status, string message) : base(status.ToString(), message)
        {
            Status = status;
        }

        public int Status { get; }
    }
}
