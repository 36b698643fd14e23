namespace HubSpotConnector
{
    /// <summary>
    /// What ProviderRegistry finds for a host product name: the catalog of its connection properties.
    /// </summary>
    internal sealed class ProviderHandle
    {
        public ProviderHandle(ProviderBase catalog)
        {
            Catalog = catalog;
        }

        public ProviderBase Catalog { get; }
    }
}
