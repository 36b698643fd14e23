namespace EvdeFen.MariaDb.Provider
{
    /// <summary>
    /// A licence installed for this product (see LicenseManager).
    /// </summary>
    internal sealed class LicenseInfo
    {
    }
}
