using EvdeFen.Sql;

namespace SharePointConnector
{
    /// <summary>
    /// A client getting temporary AWS credentials from STS (AssumeRoleWithSAML, Lake Formation SAML).
    /// </summary>
    internal interface StsClientBase
    {
        void RequestCredentials(IDataConnection connection, JsonNodeBuilder settings);
        string GetAccessKeyId();
        string GetSecretAccessKey();
        string GetSessionToken();
        string GetExpiration();
    }
}
