namespace HubSpotConnector
{
    /// <summary>
    /// Catalog of the "xls" host. This code base holds no variant of its own for that host, so it
    /// serves the provider's own catalog, ConnectionPropertyCatalog2.
    /// </summary>
    internal sealed class XlsProvider : ProviderBase
    {
        public string[] GetPropertyRows()
        {
            return new ConnectionPropertyCatalog2().GetPropertyRows();
        }
    }
}
