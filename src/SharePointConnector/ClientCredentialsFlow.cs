/*
 * Copies the command input into a new node and hands it, wrapped in an AzureStorageOAuthProfile,
 * to the inherited p method.
 */
using EvdeFen.Sql;

namespace SharePointConnector
{
    sealed class ClientCredentialsFlow : GraphGetAction
    {
        public override void Execute(ConnectionContext context)
        {
            JsonNodeBuilder dest = context.CreateInput();
            AttributeMatcher.CopyAttributes(context.GetInput(), dest, false);
            this.p(context, new AzureStorageOAuthProfile(dest));
        }
    }
}
