/*
 * Reads a table's total row count. Execute takes the request URL from the value of the statement's
 * first column expression and asks for one record with count=1 under /json/total. HandleResponse
 * then writes the total into totalCount.
 */
namespace HubSpotConnector
{
	/// <summary>
	/// Provides logic for getting the total row count of a queried HubSpot table.
	/// </summary>
	internal class TotalCountReader : ConnectorBase, ConnectorBase2, IPageConsumer
	{
	    /// <summary>
	    /// E returns the parsed Query.
	    /// </summary>
	    private EvdeFen.Sql.SqlParser E => Query;

	    public string GetLabel() {
	        return null;
	    }

	    public void Execute(IConnectionSettings settings) {
	    	LoadSettings(settings);
	    	string restUrl = this.E.GetStatement().GetColumns().Get(0).GetValueExpr().Evaluate().GetOriginalValue().ToString();
	        this.Parameters.SetValue("url", restUrl);
	        this.Parameters.SetValue("requesttype", "GET");
	        this.Parameters.SetValue("repeatelement", "/json/total");
	        this.Parameters.SetValue("paramnames#", "count");
	        this.Parameters.SetValue("paramvalues#", "1");
	        // This object is the consumer, so each response reaches HandleResponse.
	        settings.ExecuteRequest((ConnectorBase2)new HubSpotPagedExecutor(), this.Parameters, (IPageConsumer)this);
	    }

	    public void HandleResponse(IResponse response) {
	        // The paging row (childpagingrow) holds no total.
	        if (!StringUtil.IsNullOrEmpty(response.GetValue("childpagingrow"))) return;
	        Context.SetColumnValue("totalCount", response.GetValue("total"));
		    Context.WriteRow();
	    }
	}
}
