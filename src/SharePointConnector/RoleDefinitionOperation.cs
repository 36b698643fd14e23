/*
 * Updates a role definition through ListServiceClient and pushes one record with the resulting
 * name, description and permissions. Inputs are set on slot 0 of the client only when
 * AttributeMatcher.DT returns false for them. client.i() runs the request, and the output values
 * are read back from the client.
 */
namespace SharePointConnector {
    internal class RoleDefinitionOperation : ICommand {
        

        private ListServiceClient client;

        public void ExecuteRoleDefinitionUpdate(ConnectionContext context) {
            client = new ListServiceClient();
            ActionHelper.D(context, client);
            if (AttributeMatcher.f()) {
                AttributeMatcher.yD(context, (string[]) null);
                ((SharePointOnlineConnection) client).GetOptionValue("UsePlatformHTTPClient=true");
            }
            try {
                client.b();
                if (!AttributeMatcher.DT(context.zH("name"))) {
                    client.y(0, context.zH("name"));
                }
                if (!AttributeMatcher.DT(context.zH("description"))) {
                    client.U(0, context.zH("description"));
                }
                if (!AttributeMatcher.DT(context.zH("permissions"))) {
                    // The permissions text is passed through AttributeMatcher.NJ before it reaches
                    // the client.
                    client.i(0, AttributeMatcher.NJ(context.zH("permissions")));
                }
                if (!AttributeMatcher.DT(context.zH("newname"))) {
                    client.e(0, context.zH("newname"));
                }
                client.i();
            } catch (SoapException soapError) {
                ActionHelper.D(context, client, soapError);
                ActionHelper.T(context, soapError);
            } catch (ConnectorException error) {
                ActionHelper.D(context, client, error);
                throw;
            }
            // This record is written after the catch, so it is also pushed when a SoapException
            // went to ActionHelper.T and T returned.
            context.cO("@affectedrows", "1");
            context.cO("name", client.K(0));
            context.cO("description", client.h(0));
            // Concatenating with an empty string turns the client's permissions value into text.
            context.cO("permissions", "" + client.J(0));
            context.RF();
            ActionHelper.y(context, client);
        }
  
        public string GetOperationSuffix() {
            return "";
        }

        void ICommand.jlg(ConnectionContext context) {
            ExecuteRoleDefinitionUpdate(context);
        }

        string ICommand.zl() {
            return GetOperationSuffix();
        }
    }
}
