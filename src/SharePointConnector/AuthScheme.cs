namespace SharePointConnector
{
    /// <summary>
    /// How a request is authenticated: HTTP schemes (Basic, Digest, NTLM, Negotiate), an OAuth
    /// bearer token or an HMAC-signed request.
    /// </summary>
    internal enum AuthScheme
    {
        NONE,
        BASIC,
        DIGEST,
        NTLM,
        NEGOTIATE,
        OAuth,
        Hmac,
        UNKNOWNTYPE
    }
}
