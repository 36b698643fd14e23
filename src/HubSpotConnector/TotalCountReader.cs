namespace HubSpotConnector
{
	/// <summary>
	/// Provides logic for getting the total row count of a queried HubSpot table.
	/// </summary>
	internal class TotalCountReader : ConnectorBase, ConnectorBase2, IPageConsumer
	{
	    private EvdeFen.Sql.SqlParser E => dga;

	    public string GetLabel() {
	        return null;
	    }

	    /// <summary>
	    /// Issues a single count=1 request and reads only the "total" element. The URL is taken
	    /// from the first select column's value.
	    /// </summary>
	    public void Execute(IConnectionSettings settings) {
	    	j(settings);
	    	string restUrl = this.E.GetStatement().GetColumns().Get(0).GetValueExpr().Evaluate().GetOriginalValue().ToString();
	        this.r.SetValue("url", restUrl);
	        this.r.SetValue("requesttype", "GET");
	        this.r.SetValue("repeatelement", "/json/total");
	        this.r.SetValue("paramnames#", "count");
	        this.r.SetValue("paramvalues#", "1");
	        settings.ExecuteRequest((ConnectorBase2)new HubSpotPagedExecutor(), this.r, (IPageConsumer)this);
	    }

	    public void HandleResponse(IResponse response) {
	        // The paging row (childpagingrow) holds no total.
	        if (!StringUtil.IsNullOrEmpty(response.GetValue("childpagingrow"))) return;
	        x.SetColumnValue("totalCount", response.GetValue("total"));
		    x.WriteRow();
	    }
	}
}
