/*
 * Updates a SharePoint group through ListServiceClient and pushes one record per result row.
 * ExecuteUpdateGroup sets the given fields on slot 0, registers itself as fallback sink and runs
 * client.x(). Each returned row reaches BuildUpdateGroupResponse through ResultReceiver.jjP.
 */
using System;

namespace SharePointConnector {
internal class UpdateGroupOperation : ICommand, ResultReceiver {
    
    private ListServiceClient client;
    
    public void ExecuteUpdateGroup(ConnectionContext context) {
        client = new ListServiceClient();
        ActionHelper.D(context, client);
        if (AttributeMatcher.f()) {
            AttributeMatcher.yD(context, (string[]) null);
            ((SharePointOnlineConnection) client).GetOptionValue("UsePlatformHTTPClient=true");
        }
        try {
            client.C();
            // The presence test uses zH, but the value sent is the first entry that cd returns for
            // the same name.
            if (!AttributeMatcher.DT(context.zH("name"))) {
                client.J(0, context.cd("name", 0));
            }
            if (!AttributeMatcher.DT(context.zH("newname"))) {
                client.a(0, context.cd("newname", 0));
            }
            if (!AttributeMatcher.DT(context.zH("description"))) {
                client.v(0, context.cd("description", 0));
            }
            if (!AttributeMatcher.DT(context.zH("ownerlogin"))) {
                client.K(0, context.cd("ownerlogin", 0));
            }
            if (!AttributeMatcher.DT(context.zH("defaultlogin"))) {
                client.C(0, context.cd("defaultlogin", 0));
            }
            if (!AttributeMatcher.DT(context.zH("ownertype"))) {
				// An owner type of user, in any letter case, sends 0; any other non-empty value
				// sends 1.
				if (context.cd("ownertype", 0).ToLower().Equals("user")) {
                    client.T(0, 0);
                } else {
                    client.T(0, 1);
                }
            }
            client.SetFallbackSink(this);
            client.x();
        } catch (SoapException soapError) {
            ActionHelper.D(context, client, soapError);
            ActionHelper.T(context, soapError);
        } catch (ConnectorException error) {
            ActionHelper.D(context, client, error);
            throw;
        }
        ActionHelper.y(context, client);
        return;
    }

    public string GetOperationSuffix() {
        return "";

    }
    
    public void BuildUpdateGroupResponse(ConnectionContext context) {
        // The name comes from the client, not the row, and a null becomes empty. @affectedrows is
        // added only when DT holds for the row's value under the empty key.
        context.cO("name", client.f(0) ?? "");
        if (AttributeMatcher.DT(context.Ru().jlu(""))) {
            context.cO("@affectedrows", "1");
        }
        context.RF();
    }

    void ICommand.Execute(ConnectionContext context) {
        ExecuteUpdateGroup(context);
    }

    string zl() {
        return GetOperationSuffix();
    }

    void ResultReceiver.jjP(ConnectionContext context) {
        BuildUpdateGroupResponse(context);
    }
}
}
