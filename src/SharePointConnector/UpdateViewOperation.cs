using System;

namespace SharePointConnector {
internal class UpdateViewOperation : ICommand, IValueSink {
    
    private ConnectionContext context;
    
    public void ExecuteViewUpdate(ConnectionContext context) {
        this.context = context;
        ViewOperationRequest viewRequest = new ViewOperationRequest(this);
        ActionHelper.D(context, viewRequest);
        if (AttributeMatcher.f()) {
            AttributeMatcher.yD(context, (string[]) null);
            viewRequest.GetOptionValue("UsePlatformHTTPClient=true");
        }
        ActionHelper.h("viewid", context);
        ActionHelper.h("type", context);
        viewRequest.SetListName(context.GetInput("list"));
        viewRequest.SetPassword2(context.GetInput("name"));
        viewRequest.SetMethodName(context.GetInput("viewid"));
        viewRequest.SetViewFields(context.GetInput("fields"));
        viewRequest.SetIsDefaultView(AttributeMatcher.gS(context.GetInput("isdefault"), false));
        viewRequest.SetUsername(context.GetInput("query"));
        viewRequest.SetSoapAction(context.GetInput("type"));
        
        try {
            viewRequest.UpdateView();
            ActionHelper.y(context, viewRequest);
            context.cO("result", "true");
            context.cO("viewid", viewRequest.GetUsername());
            context.cO("name", viewRequest.GetAuthSchemeIndex());
            context.cO("list", viewRequest.ApplyCredentials());
            context.cO("fields", viewRequest.GetResponseBody());
            context.cO("isdefault", "" + viewRequest.GetSiteUrl().ToString());
            context.cO("query", viewRequest.GetHandler());
            context.cO("type", viewRequest.GetEndpoint());
            context.cA("Successfully updated the view.", null);
        } catch (Exception error) {
            ActionHelper.D(context, viewRequest, error);
            ActionHelper.T(context, error);
        }
    }
    
    public string GetOperationSuffix() {
        return "";
    }
    
    public void SinkIndex(int index, string value) { }
    
    public void SinkValue(string name, String desc, String query, String fields, bool isDefault) { }

    void ICommand.Execute(ConnectionContext context) {
        ExecuteViewUpdate(context);
    }

    string zl() {
        return GetOperationSuffix();
    }
}
}
