/*
 * Lists a bucket's objects by building fresh settings from the caller's inputs and forcing a GET
 * with XML parsing, where each /ListBucketResult/Contents element becomes a row. The request
 * itself is run by RestRequestHandler.
 */
using EvdeFen.Sql;

#nullable disable
namespace SharePointConnector
{
  internal class ListBucketObjectsAction : ICommand
  {
    public string GetDefaultValue() => null;

    public void Execute(ConnectionContext context)
    {
      JsonNodeBuilder settings = context.CreateInput();
      AttributeMatcher.CopyAttributes(context.GetInput(), settings, false);
      settings.cB("repeatelementxpath", "/ListBucketResult/Contents");
      settings.cB("requesttype", "get");
      settings.cB("defaultcontenttype", "xml");
      context.Invoke(new RestRequestHandler(), settings);
    }
  }
}
