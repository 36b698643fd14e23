namespace SharePointConnector
{
    /// <summary>
    /// Marker of an object that listens to the S3 component (S3ConnectionBase); the component
    /// raises the transfer events through IChunkSink when the listener implements it.
    /// </summary>
    internal interface HttpHandlerBase
    {
    }
}
