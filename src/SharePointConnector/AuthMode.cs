namespace SharePointConnector
{
    /// <summary>
    /// The single sign-on provider named by the SSO properties.
    /// </summary>
    internal enum AuthMode
    {
        None,
        Okta,
        Adfs,
        AzureAD,
        AzureAd = AzureAD,
        OneLogin,
        PingFederate,
        THTTPHeaderWindowsIdentity
    }
}
