using System;

namespace HubSpotConnector
{
    /// <summary>
    /// The licence of this provider. No licence is installed and none can be: every call refuses.
    /// </summary>
    internal static class LicenseService
    {
        /// <summary>The installed licence's text; refuses, since none is installed.</summary>
        public static string U() => throw Refused();

        /// <summary>The serial number of the installed licence; refuses, since none is installed.</summary>
        public static string e(string key, string product, string node) => throw Refused();

        /// <summary>The installed licence; refuses, since none is installed.</summary>
        public static ProviderInfo C() => throw Refused();

        private static ConnectorException Refused() =>
            new ConnectorException("LICENSE", "No licence for " + ProviderSettings.ProductName + " is installed on this machine.");
    }
}
