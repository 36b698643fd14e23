namespace HubSpotConnector
{
    /// <summary>
    /// How a data access is built: plain, or with the enhanced query layers.
    /// </summary>
    internal enum DataAccessOptions
    {
        None,
        EnhancedQuery
    }
}
