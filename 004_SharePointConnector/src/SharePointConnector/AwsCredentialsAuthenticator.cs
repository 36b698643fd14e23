using System;
using EvdeFen.Sql;

namespace SharePointConnector
{
    class AwsCredentialsAuthenticator : global::AuthenticationBase
    {
        public ICommand CreateCredentialHandler()
        {
            return new OriginalCredentialsProvider();
        }

        public ICommand CreateFallbackHandler()
        {
            return null;
        }

        public Boolean RequiresTemporaryCredentials(EvdeFen.Sql.IDataConnection connection)
        {
            return AwsCredentialResolver.NeedsTemporaryCredentials((DataConnection)connection);
        }

        /// <summary>
        /// Implement login flow
        /// </summary>
        public sealed class OriginalCredentialsProvider : ICommand
        {
            public void Execute(ActionContext context)
            {
                DataConnection connection = (DataConnection)context.zR("connection");

                ConnectionSettings dest = context.RE();
                
                StringUtil.JF(context.RI(), dest, false);
                dest.cB("UseOriginalCredentials", "true");

                AwsCredentialResolver.ApplyAwsAuthentication(dest, connection);

                if(!connection.SN("BypassTemporaryCreds", false)){
                    AwsCredentialResolver.ApplyRoleCredentials(context, connection, dest);
                }
            }
            
            public String GetPayload() {
                return null;
            }
        }
    }
}
