namespace SharePointConnector
{
    /// <summary>
    /// The property catalog ProductLookup returns for the "bt" product key. This build carries
    /// no records of that product, so the catalog is empty.
    /// </summary>
    internal sealed class PropertyCatalog2 : ProductDescriptor
    {
        public static PropertyCatalog2 Instance = new PropertyCatalog2();
    }
}
