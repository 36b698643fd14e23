namespace HubSpotConnector
{
    /// <summary>
    /// An installed licence of the provider, as LicenseService.C would give it.
    /// </summary>
    internal sealed class ProviderInfo
    {
    }
}
