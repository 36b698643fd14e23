namespace HubSpotConnector
{
    /// <summary>
    /// The stored procedures of the legacy API: GetTotalCountFromRecent (the total a list
    /// endpoint gives for EndpointUrl, TotalCountReader), ContactStatistics (read by the SELECT
    /// handler); the others are those of the v3 API (OperationDispatcher).
    /// </summary>
    internal class LegacyOperationDispatcher : ConnectorBase, ConnectorBase2
    {
        public void Execute(IConnectionSettings d)
        {
            LoadSettings(d);
            string operation = d.GetProperty("operationName");
            if (StringUtil.EqualsIgnoreCase(operation, "ContactStatistics"))
            {
                Parameters.SetValue("tablename", operation);
                d.RunHandler(new ListRequestBuilder(), Parameters);
                return;
            }
            // GetTotalCountFromRecent: the total a list endpoint gives for EndpointUrl (TotalCountReader).
            d.RunHandler(StringUtil.EqualsIgnoreCase(operation, "GetTotalCountFromRecent") ? (ConnectorBase2)new TotalCountReader() : new OperationDispatcher(), Parameters);
        }
    }
}
