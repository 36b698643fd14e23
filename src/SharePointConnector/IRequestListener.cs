namespace SharePointConnector
{
    /// <summary>
    /// Receives the log lines of a transfer component: level, message and its kind (Info,
    /// RequestHeaders, ResponseHeaders, RequestBody, ResponseBody).
    /// </summary>
    internal interface IRequestListener
    {
        void WriteBlobIndex(int level, string message, string logType);
    }
}
