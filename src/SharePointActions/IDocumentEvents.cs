namespace SharePointActions
{
    /// <summary>
    /// Document library events of HTTPClient.
    /// </summary>
    internal interface IDocumentEvents
    {
        /// <summary>
        /// One entry of a document library listing; isFolder tells folders from documents.
        /// </summary>
        void OnDocument(string name, string url, string library, string author, string created, string modified, string version, bool isFolder);

        void OnFile(string name, string url, string path, long size, string created, string modified);
    }
}
