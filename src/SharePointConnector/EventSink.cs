namespace SharePointConnector
{
    /// <summary>
    /// Listener of the Azure storage components: their log lines and the start of each transfer
    /// (direction 1 = from the server).
    /// </summary>
    internal interface EventSink
    {
        void WriteBlobIndex(int level, string message, string logType);
        void OnIndex(int direction);
    }
}
