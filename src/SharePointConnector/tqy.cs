namespace SharePointConnector
{
    /// <summary>
    /// Where a seek offset counts from.
    /// </summary>
    internal enum tqy
    {
        Begin,
        Current,
        End
    }
}
