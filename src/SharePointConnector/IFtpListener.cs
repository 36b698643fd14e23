namespace SharePointConnector
{
    /// <summary>
    /// Listener of the FTP component (FtpConnectionBase): the commands and replies of the
    /// control connection (direction, text); transfers are raised through IChunkSink.
    /// </summary>
    internal interface IFtpListener
    {
        void OnIdentifier(int direction, string message);
    }
}
