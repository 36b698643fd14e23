namespace SharePointConnector
{
    /// <summary>
    /// Base of the property catalogs that hold their records as instance data (ProviderProperties).
    /// </summary>
    internal abstract class ConnectionPropertyBase : ProductDescriptor
    {
    }
}
