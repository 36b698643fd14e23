namespace SharePointConnector
{
    /// <summary>
    /// The property catalog ProductLookup returns for the "rssis" product key. This build carries
    /// no records of that product, so the catalog is empty.
    /// </summary>
    internal sealed class PropertyCatalog : ProductDescriptor
    {
        public static PropertyCatalog Instance = new PropertyCatalog();
    }
}
