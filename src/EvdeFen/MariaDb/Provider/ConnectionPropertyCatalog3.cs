namespace EvdeFen.MariaDb.Provider
{
    /// <summary>
    /// Catalog of the "bt" host. This code base holds no variant of its own for that host, so it
    /// serves the provider's plain table, ConnectionPropertyTable.
    /// </summary>
    internal sealed class ConnectionPropertyCatalog3 : PropertyCatalogBase
    {
        public string[] GetPropertyMetadata()
        {
            return new ConnectionPropertyTable().GetPropertyMetadata();
        }
    }
}
