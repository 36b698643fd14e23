/*
 * Exposes an AWS login command that keeps the originally configured keys.
 * OriginalCredentialsProvider copies the command input, marks UseOriginalCredentials, applies the
 * resolver's settings, and then calls ApplyRoleCredentials, which pushes the output record, unless
 * connection.SN reports BypassTemporaryCreds.
 */
using System;
using EvdeFen.Sql;

namespace SharePointConnector
{
    class AwsCredentialsAuthenticator : AuthenticationBase
    {
        public ICommand CreateCredentialHandler()
        {
            return new OriginalCredentialsProvider();
        }

        public ICommand CreateFallbackHandler()
        {
            // No fallback command is offered, so callers receive null.
            return null;
        }

        public Boolean RequiresTemporaryCredentials(EvdeFen.Sql.IDataConnection connection)
        {
            return AwsCredentialResolver.NeedsTemporaryCredentials((ConnectionContext2)connection);
        }

        /// <summary>
        /// Implement login flow
        /// </summary>
        public sealed class OriginalCredentialsProvider : ICommand
        {
            public void Execute(ConnectionContext context)
            {
                // The connection is taken from the context object named connection and must be a
                // ConnectionContext2.
                ConnectionContext2 connection = (ConnectionContext2)context.GetObject("connection");

                JsonNodeBuilder dest = context.CreateInput();
                
                AttributeMatcher.CopyAttributes(context.GetInput(), dest, false);
                // Set before ApplyAwsAuthentication so the resolver keeps these keys rather than
                // the cached temporary ones.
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
