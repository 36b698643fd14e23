namespace HubSpotConnector
{
    /// <summary>Takes the headers of an answer as HttpRequestSender reads them.</summary>
    internal interface IResponseHandler
    {
        void OnHeader(string net, string value);
    }
}
