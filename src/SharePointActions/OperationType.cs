namespace SharePointActions
{
    /// <summary>
    /// The kind of work a connection is doing, as an action declares it.
    /// </summary>
    internal enum OperationType
    {
        Query,
        Upload,
        Download
    }
}
