namespace HubSpotConnector
{
    /// <summary>
    /// Builds connector errors from a message catalog: ProviderName is this provider's name, the one whose
    /// messages the catalog words anew.
    /// </summary>
    internal static class CatalogErrorFactory
    {
        public static readonly string ProviderName = ProviderSettings.DataSourceName;

        /// <summary>The error with the catalog's wording of the key for the provider, formatted with the values.</summary>
        public static ConnectorException CreateException(ErrorBase catalog, string providerName, string key, object[] formatParams)
        {
            string message = catalog.Localize(providerName, key);
            if (formatParams != null && formatParams.Length > 0) message = string.Format(message, formatParams);
            return new ConnectorException(providerName, message);
        }
    }
}
