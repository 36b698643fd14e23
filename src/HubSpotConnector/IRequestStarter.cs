namespace HubSpotConnector
{
    /// <summary>
    /// Asks for pages one at a time: FetchPage sends the request for the next page and takes its
    /// rows; GetPendingResults gives rows it holds back, if any.
    /// </summary>
    internal interface IRequestStarter
    {
        void FetchPage();

        SchemaList<IResponse> GetPendingResults();
    }
}
