/*
 * Lists all buckets for a region with a GET to the regional endpoint plus ?extended. Each Bucket
 * element becomes a row, and the owner ID and display name are added as extra columns. It runs
 * through RestRequestHandler with itself as row receiver, so the context is kept in a field for
 * ReceiveRow.
 */
using EvdeFen.Sql;

#nullable disable
namespace SharePointConnector
{
  internal class ListBucketsAction : ICommand, IConnectionCommand
  {
    private ConnectionContext context;

      public string GetDefaultValue() => null;

      public void Execute(ConnectionContext context)
    {
        this.context = context;
        JsonNodeBuilder settings = context.CreateInput();
        AttributeMatcher.CopyAttributes(context.GetInput(), settings, false);
        string region = AttributeMatcher.Coalesce(settings.jlu("Region"), "us-south");
        settings.cB("requesttype", "get");
        settings.cB("url", RegionEndpointResolver.BuildEndpointUrl(region, "", "", "?extended"));
        settings.cB("defaultcontenttype", "xml");
        settings.cB("repeatelementxpath", "/ListAllMyBucketsResult/Buckets/Bucket");
        // Each elementname# is set just before its elementpath#, pairing ownerid and
        // ownerdisplayname with their owner paths.
        settings.cB("elementname#", "ownerid");
        settings.cB("elementpath#", "/ListAllMyBucketsResult/Owner/ID");
        settings.cB("elementname#", "ownerdisplayname");
        settings.cB("elementpath#", "/ListAllMyBucketsResult/Owner/DisplayName");
        context.ExecuteCommand(new RestRequestHandler(), settings, this);
    }

      public void ReceiveRow(JsonNodeBuilder row)
    {
        string locationConstraint = row.jlu("LocationConstraint");
        // LocationConstraint is turned into a full host name; a value missing from the region
        // table becomes null.
        if (locationConstraint != null)
          this.context.SetOutput("LocationConstraint", RegionEndpointResolver.ResolveHostName(locationConstraint));
        this.context.PushRecord();
    }
  }
}
