namespace SharePointConnector
{
    /// <summary>
    /// The property catalog ProductLookup returns for the "xls" product key. This build carries
    /// no records of that product, so the catalog is empty.
    /// </summary>
    internal sealed class ConnectionPropertyCatalog2 : ProductDescriptor
    {
        public static ConnectionPropertyCatalog2 Instance = new ConnectionPropertyCatalog2();
    }
}
