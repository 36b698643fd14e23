namespace SharePointConnector
{
    /// <summary>
    /// The property catalog ProductLookup returns for the "odatah" product key. This build carries
    /// no records of that product, so the catalog is empty.
    /// </summary>
    internal sealed class ExcelConnectionProperties : ProductDescriptor
    {
        public static ExcelConnectionProperties Instance = new ExcelConnectionProperties();
    }
}
