namespace HubSpotConnector
{
    /// <summary>
    /// Names of the permissions operations need, as ConnectionSettings.CheckPermissions checks them against the
    /// ProviderPermissions property.
    /// </summary>
    internal static class PermissionNames
    {
        /// <summary>Reading local files.</summary>
        public const string LocalFiles = "LocalFiles";
    }
}
