namespace SharePointConnector
{
    /// <summary>
    /// Listener of the Azure Files component: its log lines (level, message, kind).
    /// </summary>
    internal interface ILogHandler
    {
        void WriteBlobIndex(int level, string message, string logType);
    }
}
