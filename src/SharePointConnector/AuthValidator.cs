namespace SharePointConnector
{
    /// <summary>
    /// Picks the authentication of an Azure request: with a recognised AuthScheme the scheme
    /// decides, otherwise the first credential that is set; the chosen credential must not be
    /// empty.
    /// </summary>
    internal static class AuthValidator
    {
        /// <summary>
        /// Whether the credential of the named scheme is the one to use.
        /// </summary>
        public static bool K(bool schemeGiven, string scheme, string authScheme, string credential)
        {
            return schemeGiven ? AttributeMatcher.EqualsIgnoreCase(authScheme, scheme) : !AttributeMatcher.IsNullOrEmpty(credential);
        }

        /// <summary>
        /// Whether the credential of one of the named schemes is the one to use.
        /// </summary>
        public static bool x(bool schemeGiven, string[] schemes, string authScheme, string credential)
        {
            if (!schemeGiven)
            {
                return !AttributeMatcher.IsNullOrEmpty(credential);
            }
            foreach (string scheme in schemes)
            {
                if (AttributeMatcher.EqualsIgnoreCase(authScheme, scheme))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Refuses an empty credential, naming the property that holds it.
        /// </summary>
        public static void q(string credential, string property)
        {
            if (AttributeMatcher.IsNullOrEmpty(credential))
            {
                throw new ProviderException("The " + property + " property is required for the selected authentication.");
            }
        }
    }
}
