using System;

namespace SharePointConnector {
internal class ListSettingsOperation : ICommand {
    
    public void ExecuteListSettingsUpdate(ConnectionContext context) {
        ListWebClient listClient = new ListWebClient(this);
        ActionHelper.D(context, listClient);
        if (AttributeMatcher.f()) {
            AttributeMatcher.yD(context, (string[]) null);
            listClient.GetOptionValue("UsePlatformHTTPClient=true");
        }
        String listName = context.zH("list");
        try {
            if (!AttributeMatcher.DT(context.zH("allowmultiresponses"))) {
                listClient.y(listName, "AllowMultiResponses", context.zH("allowmultiresponses"));
                ActionHelper.y(context, listClient);
            }
            if (!AttributeMatcher.DT(context.zH("description"))) {
                listClient.y(listName, "Description", context.zH("description"));
                ActionHelper.y(context, listClient);
            }
            if (!AttributeMatcher.DT(context.zH("direction"))) {
                listClient.y(listName, "Direction", context.zH("direction"));
                ActionHelper.y(context, listClient);
            }
            if (!AttributeMatcher.DT(context.zH("enableassignedtoemail"))) {
                listClient.y(listName, "EnableAssignedToEmail", context.zH("enableassignedtoemail"));
                ActionHelper.y(context, listClient);
            }
            if (!AttributeMatcher.DT(context.zH("enableattachments"))) {
                listClient.y(listName, "EnableAttachments", context.zH("enableattachments"));
                ActionHelper.y(context, listClient);
            }
            if (!AttributeMatcher.DT(context.zH("enablemoderation"))) {
                listClient.y(listName, "EnableModeration", context.zH("enablemoderation"));
                ActionHelper.y(context, listClient);
            }
            if (!AttributeMatcher.DT(context.zH("enableversioning"))) {
                listClient.y(listName, "EnableVersioning", context.zH("enableversioning"));
                ActionHelper.y(context, listClient);
            }
            if (!AttributeMatcher.DT(context.zH("hidden"))) {
                listClient.y(listName, "Hidden", context.zH("hidden"));
                ActionHelper.y(context, listClient);
            }
            if (!AttributeMatcher.DT(context.zH("multipledatalist"))) {
                listClient.y(listName, "MultipleDataList", context.zH("multipledatalist"));
                ActionHelper.y(context, listClient);
            }
            if (!AttributeMatcher.DT(context.zH("ordered"))) {
                listClient.y(listName, "Ordered", context.zH("ordered"));
                ActionHelper.y(context, listClient);
            }
            if (!AttributeMatcher.DT(context.zH("showuser"))) {
                listClient.y(listName, "ShowUser", context.zH("showuser"));
                ActionHelper.y(context, listClient);
            }
            if (!AttributeMatcher.DT(context.zH("title"))) {
                listClient.y(listName, "Title", context.zH("title"));
            }
            ActionHelper.y(context, listClient);
        } catch (Exception error) {
            ActionHelper.D(context, listClient, error);
            ActionHelper.T(context, error);
        }
        context.cO("Success", "true");
        context.RF();
    }

    public string GetOperationSuffix() {
        return "";
    }

    void ICommand.Execute(ConnectionContext context) {
        ExecuteListSettingsUpdate(context);
    }

    string zl() {
        return GetOperationSuffix();
    }
}
}
