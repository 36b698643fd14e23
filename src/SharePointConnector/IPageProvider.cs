namespace SharePointConnector
{
    /// <summary>
    /// Takes the value that asks for the next page of a paged response (a token or a URL).
    /// </summary>
    internal interface IPageProvider
    {
        void jSk(string nextPage);
    }
}
