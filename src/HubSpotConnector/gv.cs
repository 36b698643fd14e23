namespace HubSpotConnector
{
    /// <summary>
    /// Header lines the requests send.
    /// </summary>
    internal static class gv
    {
        /// <summary>The provider's name and version, as the User-Agent header.</summary>
        public static readonly string atp = "User-Agent: " + ProviderSettings.ProductName + " " + ProviderSettings.VersionString;
    }
}
