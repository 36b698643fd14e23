namespace SharePointConnector
{
    /// <summary>
    /// The details of an installed licence (ProviderInfo.GetLicenseDetails). LicenseProvider never
    /// hands one out: no licence is installed in this build.
    /// </summary>
    internal sealed class LicenseDetails
    {
    }
}
