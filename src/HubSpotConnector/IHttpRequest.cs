namespace HubSpotConnector
{
    /// <summary>
    /// An HTTP request a RequestBase sends: Send returns the answer's text and leaves its status
    /// in HttpContext; an error status raises an ApiException.
    /// </summary>
    internal interface IHttpRequest
    {
        string Send(string method, string url, string body);
    }
}
