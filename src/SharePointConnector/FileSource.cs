namespace SharePointConnector
{
    /// <summary>
    /// Marker of an object that listens to a transfer component (an HttpCall and the other
    /// transport components); the component raises its events through the listener interfaces
    /// the object also implements.
    /// </summary>
    internal interface FileSource
    {
    }
}
