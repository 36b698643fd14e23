namespace HubSpotConnector
{
    /// <summary>
    /// Base of the connection-property catalogs ProviderRegistry hands out, one per host product.
    /// </summary>
    internal abstract class ProviderBase
    {
    }
}
