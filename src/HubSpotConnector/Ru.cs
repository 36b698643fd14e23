namespace HubSpotConnector
{
    /// <summary>
    /// Names of the permissions operations need, as ConnectionSettings.L checks them against the
    /// ProviderPermissions property.
    /// </summary>
    internal static class Ru
    {
        /// <summary>Reading local files.</summary>
        public const string v = "LocalFiles";
    }
}
