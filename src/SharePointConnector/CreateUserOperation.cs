/*
 * Creates a user through ListServiceClient and emits one record describing it. ExecuteUserCreate
 * keeps the context, fills slot 0 of the client from the name, loginname, email and notes inputs,
 * and runs client.s(). It then reads the stored values back from the client to build the output
 * record. The Write* callbacks are empty, so they add nothing to the output.
 */
using System;

namespace SharePointConnector {
    internal class CreateUserOperation : ICommand, IFieldWriter {
        
        private ListServiceClient client;
        private ConnectionContext context;
        /// <summary>
        /// Starts true and is cleared only when a SoapException matches SoapServerException. When
        /// it is false no record is pushed, though ActionHelper.T still receives the error.
        /// </summary>
        private bool succeeded = true;

        public void ExecuteUserCreate(ConnectionContext context) {
            this.context = context;
            client = new ListServiceClient(this);
            ActionHelper.D(context, client);
            if (AttributeMatcher.f()) {
                AttributeMatcher.yD(context, (string[]) null);
                ((SharePointOnlineConnection) client).GetOptionValue("UsePlatformHTTPClient=true");
            }
            try {
                client.o();
                // Each input is set on slot 0 only when AttributeMatcher.DT returns false for it,
                // so unset fields are left to the client.
                if (!AttributeMatcher.DT(context.zH("name"))) {
                    client.q(0, context.zH("name"));
                }
                if (!AttributeMatcher.DT(context.zH("loginname"))) {
                    client.gX(0, context.zH("loginname"));
                }
                if (!AttributeMatcher.DT(context.zH("email"))) {
                    client.gg(0, context.zH("email"));
                }
                if (!AttributeMatcher.DT(context.zH("notes"))) {
                    client.gd(0, context.zH("notes"));
                }
                client.s();
            } catch (SoapException soapError) {
                ActionHelper.D(context, client, soapError);
                if (AttributeMatcher.Ia(AttributeMatcher.fy(soapError), "SoapServerException", true)) {
                    succeeded = false;
                }
                ActionHelper.T(context, soapError);
            } catch (ConnectorException error) {
                ActionHelper.D(context, client, error);
                throw;
            }
            if (succeeded) {
                context.cO("@affectedrows", "1");
                context.cO("name", client.e(0));
                context.cO("loginname", client.p(0));
                // Email and notes may come back null and are written as empty strings. Groupname
                // echoes the input rather than a client value.
                context.cO("email", client.U(0) ?? "");
                context.cO("notes", client.Z(0) ?? "");
                context.cO("groupname", context.zH("groupname") ?? "");
                context.RF();
            }
            ActionHelper.y(context, client);
        }

        public string GetOperationSuffix() {
            return "";
        }
        
        public void WriteTextIndex(int index, string text) { }
        
        public void WriteText(string loginName, string name, string email, string notes, String message) { }
        
        public void WriteSizedText(string loginName, bool isDomainGroup, string name, String title, long id, string token) { }
        
        public void WriteFlaggedText(string loginName, String name, bool isDomainGroup, bool isSiteAdmin, String title, string email, string notes, string sid) { }

        void ICommand.Execute(ConnectionContext context) {
            ExecuteUserCreate(context);
        }

        string zl() {
            return GetOperationSuffix();
        }
    }
}
