namespace SharePointActions
{
    /// <summary>
    /// Events of SPSoapClient for list item updates.
    /// </summary>
    internal interface IListItemEvents
    {
        void OnList(string id);

        void OnError(int code, string description);

        void OnItem(int index, string errorCode, string errorText, string id);
    }
}
