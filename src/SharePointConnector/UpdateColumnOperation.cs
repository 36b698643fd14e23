/*
 * Updates one column of a SharePoint list through ListWebClient in three phases that share the
 * callback BuildColumnUpdateResponse. ExecuteColumnUpdate first runs listClient.D() and expects a
 * row whose title matches the list name. It then runs listClient.f for that list and expects a row
 * matching the column. Finally it sets the new column properties and sends the update. The
 * findingList and findingColumn flags tell the callback which phase a row belongs to, so they must
 * be switched before each call.
 */
namespace SharePointConnector {
internal class UpdateColumnOperation : ICommand, ResultReceiver {

    internal ListWebClient listClient;
    private bool columnFound;
    private string columnName = "";
    private string listName = "";
    /// <summary>
    /// Starts true so that rows from the first call are treated as list rows.
    /// </summary>
    private bool findingList = true;
    private bool listFound;
    private bool findingColumn;
    private bool resultWritten;

    public void ExecuteColumnUpdate(ConnectionContext context) {
        listClient = new ListWebClient(this);
        ActionHelper.D(context, listClient);
        listClient.SetFallbackSink(this);
        listName = context.zH("list");
        columnName = context.zH("ColumnName");
        listClient.D();
        // Both lookups throw a 500 error naming the missing list or column before anything is
        // changed.
        if (!listFound) {
            throw ErrorMessages3.CreateException("500", "The list {0} was not found.", listName);
        }
        findingList = false;
        findingColumn = true;
        listClient.f(listName);
        if (!columnFound) {
            throw ErrorMessages3.CreateException("500", "The {0} column is not found.", columnName);
        }
        findingColumn = false;
        if (!AttributeMatcher.DT(context.zH("DisplayName"))) {
            listClient.p(0, context.zH("DisplayName"));
        }
        if (!AttributeMatcher.DT(context.zH("DefaultValue"))) {
            listClient.T(0, context.zH("DefaultValue"));
        }
        if (!AttributeMatcher.DT(context.zH("ColumnType"))) {
            listClient.D(0, ActionHelper.h(context.zH("ColumnType")));
        }
        if (!AttributeMatcher.DT(context.zH("MaxLength"))) {
            // A MaxLength that AttributeMatcher.go cannot convert uses 2000.
            int maxLength = AttributeMatcher.go(context.zH("MaxLength"), 2000);
            listClient.x(0, maxLength);
        }
        if (!AttributeMatcher.DT(context.zH("PrimaryKey"))) {
            bool primaryKey = AttributeMatcher.gS(context.zH("PrimaryKey"), false);
            listClient.w(0, primaryKey);
        }
        if (!AttributeMatcher.DT(context.zH("ReadOnly"))) {
            bool readOnly = AttributeMatcher.gS(context.zH("ReadOnly"), false);
            listClient.s(0, readOnly);
        }
        if (!AttributeMatcher.DT(context.zH("Required"))) {
            bool required = AttributeMatcher.gS(context.zH("Required"), false);
            listClient.b(0, required);
        }
        listClient.r(0, 2);
        listClient.AddPath("/Envelope/Body/UpdateListResponse/UpdateListResult/Results/UpdateFields");
        try {
            listClient.o(listName);
        } catch (SoapException soapError) {
            ActionHelper.D(context, listClient, soapError);
            ActionHelper.T(context, soapError);
        } catch (ConnectorException error) {
            ActionHelper.D(context, listClient, error);
            throw;
        }
        // If the update produced no result row, success is reported here; otherwise the callback
        // has already pushed the record.
        if (!resultWritten) {
            context.cO("Success", "true");
            context.RF();
        }
    }
    
    /// <summary>
    /// Returns null, where the other operations here return an empty string.
    /// </summary>
    public string GetOperationSuffix() {
        return null;
    }

    public void BuildColumnUpdateResponse(ConnectionContext context) {
        JsonNodeBuilder row = context.Ru();
        if (findingList) {
            if (!listFound && AttributeMatcher.gh(listName, row.jlu("title"))) {
                listFound = true;
            }
        }
        else if (findingColumn) {
            // A column matches when AttributeMatcher.gB of colname and displayname matches
            // columnName under Ia with true. Once a match is found, later rows are ignored.
            if (!columnFound && AttributeMatcher.Ia(AttributeMatcher.gB(row.jlu("colname"), row.jlu("displayname")), columnName, true)) {
                columnFound = true;
            }
        } else {
            resultWritten = true;
            // In the update phase columnFound is reused: it holds whether errortext matches
            // failed, and true leads to Success false.
            columnFound = AttributeMatcher.Ia(row.jlu("method.errortext"), "failed", true);
            row.jlF("*");
            row.jlA(new HeaderCollection());
            if (columnFound) {
                context.cO("Success", "false");
            } else {
                context.cO("Success", "true");
            }
            context.RF();
        }
    }

    void ICommand.jlg(ConnectionContext context) {
        ExecuteColumnUpdate(context);
    }

    string ICommand.zl() {
        return GetOperationSuffix();
    }

    void ResultReceiver.jjP(ConnectionContext context) {
        BuildColumnUpdateResponse(context);
    }
}
}
