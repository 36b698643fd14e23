namespace HubSpotConnector
{
    /// <summary>
    /// Tests the connection: SetTestRequest sets the request (RequestUrl, HttpMethod); an answer without error
    /// gives one row with Success true.
    /// </summary>
    internal class ConnectionTestBase : CommandContext, ConnectorBase2, IPageConsumer
    {
        public void Execute(IConnectionSettings d)
        {
            Prepare(d);
            SetTestRequest();
            Send(this);
            Context.SetColumnValue("Success", "true");
            Context.WriteRow();
        }

        public virtual void SetTestRequest()
        {
        }

        public void HandleResponse(IResponse row)
        {
        }
    }
}
