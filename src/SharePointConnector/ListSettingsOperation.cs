/*
 * Updates properties of one SharePoint list through ListWebClient and reports the result as a
 * single record. Each non-empty setting input becomes one listClient.y call with the list name,
 * the property name and the raw input value, followed by ActionHelper.y. The settings are applied
 * one at a time in the fixed order written here. An exception anywhere in the sequence stops the
 * remaining updates and goes to ActionHelper.D and ActionHelper.T.
 */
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
        String listName = context.GetInput("list");
        // Empty inputs are skipped, so this operation can change a property but never set it to an
        // empty value. Values are passed through without conversion.
        try {
            if (!AttributeMatcher.IsNullOrEmpty(context.GetInput("allowmultiresponses"))) {
                listClient.y(listName, "AllowMultiResponses", context.GetInput("allowmultiresponses"));
                ActionHelper.y(context, listClient);
            }
            if (!AttributeMatcher.IsNullOrEmpty(context.GetInput("description"))) {
                listClient.y(listName, "Description", context.GetInput("description"));
                ActionHelper.y(context, listClient);
            }
            if (!AttributeMatcher.IsNullOrEmpty(context.GetInput("direction"))) {
                listClient.y(listName, "Direction", context.GetInput("direction"));
                ActionHelper.y(context, listClient);
            }
            if (!AttributeMatcher.IsNullOrEmpty(context.GetInput("enableassignedtoemail"))) {
                listClient.y(listName, "EnableAssignedToEmail", context.GetInput("enableassignedtoemail"));
                ActionHelper.y(context, listClient);
            }
            if (!AttributeMatcher.IsNullOrEmpty(context.GetInput("enableattachments"))) {
                listClient.y(listName, "EnableAttachments", context.GetInput("enableattachments"));
                ActionHelper.y(context, listClient);
            }
            if (!AttributeMatcher.IsNullOrEmpty(context.GetInput("enablemoderation"))) {
                listClient.y(listName, "EnableModeration", context.GetInput("enablemoderation"));
                ActionHelper.y(context, listClient);
            }
            if (!AttributeMatcher.IsNullOrEmpty(context.GetInput("enableversioning"))) {
                listClient.y(listName, "EnableVersioning", context.GetInput("enableversioning"));
                ActionHelper.y(context, listClient);
            }
            if (!AttributeMatcher.IsNullOrEmpty(context.GetInput("hidden"))) {
                listClient.y(listName, "Hidden", context.GetInput("hidden"));
                ActionHelper.y(context, listClient);
            }
            if (!AttributeMatcher.IsNullOrEmpty(context.GetInput("multipledatalist"))) {
                listClient.y(listName, "MultipleDataList", context.GetInput("multipledatalist"));
                ActionHelper.y(context, listClient);
            }
            if (!AttributeMatcher.IsNullOrEmpty(context.GetInput("ordered"))) {
                listClient.y(listName, "Ordered", context.GetInput("ordered"));
                ActionHelper.y(context, listClient);
            }
            if (!AttributeMatcher.IsNullOrEmpty(context.GetInput("showuser"))) {
                listClient.y(listName, "ShowUser", context.GetInput("showuser"));
                ActionHelper.y(context, listClient);
            }
            // Title has no ActionHelper.y call of its own; the call after the block covers it, and
            // that call also runs when no setting was given.
            if (!AttributeMatcher.IsNullOrEmpty(context.GetInput("title"))) {
                listClient.y(listName, "Title", context.GetInput("title"));
            }
            ActionHelper.y(context, listClient);
        } catch (Exception error) {
            ActionHelper.D(context, listClient, error);
            ActionHelper.T(context, error);
        }
        // This is reached after the catch as well, so if ActionHelper.T returns normally the
        // record still reports Success true.
        context.SetOutput("Success", "true");
        context.PushRecord();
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
