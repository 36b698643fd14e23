using EvdeFen.Sql;

namespace SharePointConnector
{
    sealed class ClientCredentialsFlow : GraphGetAction
    {
        public override void Execute(ActionContext context)
        {
            ConnectionSettings dest = context.RE();
            StringUtil.JF(context.RI(), dest, false);
            this.p(context, new AzureStorageOAuthProfile(dest));
        }
    }
}
