namespace EvdeFen.MariaDb.Provider
{
    /// <summary>
    /// What ProviderRegistry finds for a host product name: the catalog of its connection settings.
    /// </summary>
    internal sealed class ProviderDescriptor
    {
        public ProviderDescriptor(PropertyCatalogBase catalog)
        {
            Catalog = catalog;
        }

        public PropertyCatalogBase Catalog { get; }
    }
}
