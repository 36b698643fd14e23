namespace SharePointConnector
{
    /// <summary>
    /// Marker of an object that holds a resource (a storage, a stream, a stored value) and is
    /// released by its own Release/Close/Reset method.
    /// </summary>
    internal interface IStorage
    {
    }
}
