/*
 * Lists resource instances from the IBM Cloud resource controller as JSON via RestRequestHandler.
 * When a rows@next input is present, it requests that page path instead of the first page,
 * /v2/resource_instances.
 */
using EvdeFen.Sql;

#nullable disable
namespace SharePointConnector
{
  internal class ListResourceInstancesAction : ICommand
  {
    public string GetDefaultValue() => null;

    public void Execute(ConnectionContext context)
    {
      JsonNodeBuilder settings = context.CreateInput();
      AttributeMatcher.CopyAttributes(context.GetInput(), settings, false);
      string url = "https://resource-controller.cloud.ibm.com" + (context.GetInput("rows@next") != null ? settings.jlu("rows@next") : "/v2/resource_instances");
      settings.cB("url", url);
      settings.cB("defaultcontenttype", "json");
      settings.cB("requesttype", "get");
      context.Invoke(new RestRequestHandler(), settings);
    }
  }
}
