namespace SharePointConnector
{
    /// <summary>
    /// An operation that reads a SharePoint REST (OData) reply: ODataResponseParser hands it each
    /// entry it has read.
    /// </summary>
    internal interface IRequestOperation
    {
        void ParseResponse(ResultEntry entry);
    }
}
