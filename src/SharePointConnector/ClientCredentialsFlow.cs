using EvdeFen.Sql;

namespace SharePointConnector
{
    sealed class ClientCredentialsFlow : GraphGetAction
    {
        public override void Execute(ConnectionContext context)
        {
            JsonNodeBuilder dest = context.RE();
            AttributeMatcher.JF(context.RI(), dest, false);
            this.p(context, new AzureStorageOAuthProfile(dest));
        }
    }
}
