namespace SharePointActions
{
    /// <summary>
    /// Events of SPViewsClient.
    /// </summary>
    internal interface IViewEvents
    {
        void OnError(int code, string description);

        /// <summary>
        /// id is the Name attribute SharePoint returns for the view, which SPViewsClient also keeps
        /// as the view id.
        /// </summary>
        void OnView(string id, string name, string url, string type, bool isDefault);
    }
}
