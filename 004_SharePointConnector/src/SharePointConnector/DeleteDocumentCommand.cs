using System;

namespace SharePointConnector {
/// <summary>
/// Deletes a named document from a library.
/// </summary>
internal class DeleteDocumentCommand : ICommand {
public void Execute(ConnectionContext context) {
SharePointDocumentClient client = new SharePointDocumentClient((System.Object)this);
ActionHelper.D(context, client);
ActionHelper.h((System.String) "library", context);
ActionHelper.h((System.String) "name", context);
if(AttributeMatcher.f()) {
AttributeMatcher.yD(context, (System.String[])null);
((SharePointOnlineConnection)client).GetOptionValue("UsePlatformHTTPClient=true");
}
try {
client.GetOptionValue((System.String) context.zH("library"));
System.String name = ((System.String) context.zH("name"));
client.TB(true);
client.GetResponseValue(name);
} catch(Exception ex) {
ActionHelper.D(context, (SharePointOnlineConnection) client, ex);
ActionHelper.T(context, ex);
}
// Success is reported even after the error handler, so this only holds when ActionHelper.T throws.
context.Ru().jlA(new PropertyDictionary());
context.Ru().jlF("*");
context.cO((System.String) "Success", "true");
context.RF();
}
public String GetResultText() {
return "";
}
}
}
