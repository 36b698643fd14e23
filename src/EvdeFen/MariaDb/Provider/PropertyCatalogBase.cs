namespace EvdeFen.MariaDb.Provider
{
    /// <summary>
    /// Base of the connection-setting catalogs that ProviderRegistry hands out, one per host product.
    /// </summary>
    internal abstract class PropertyCatalogBase
    {
    }
}
