namespace HubSpotConnector
{
    /// <summary>
    /// Builds connector errors from a message catalog: t is this provider's name, the one whose
    /// messages the catalog words anew.
    /// </summary>
    internal static class yv
    {
        public static readonly string t = ProviderSettings.DataSourceName;

        /// <summary>The error with the catalog's wording of the key for the provider, formatted with the values.</summary>
        public static ConnectorException x(ErrorBase catalog, string providerName, string key, object[] formatParams)
        {
            string message = catalog.Localize(providerName, key);
            if (formatParams != null && formatParams.Length > 0) message = string.Format(message, formatParams);
            return new ConnectorException(providerName, message);
        }
    }
}
