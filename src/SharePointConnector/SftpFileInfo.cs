namespace SharePointConnector
{
    /// <summary>
    /// Marker of an object that listens to the SFTP component (SftpConnectionBase); the component
    /// raises the transfer events through IChunkSink when the listener implements it.
    /// </summary>
    internal interface SftpFileInfo
    {
    }
}
