namespace HubSpotConnector
{
    /// <summary>
    /// Tests a legacy connection: reads the account's owners; an error answer raises its error,
    /// else one row with Success true.
    /// </summary>
    internal class TestConnection : ConnectorBase, ConnectorBase2
    {
        public void Execute(IConnectionSettings d)
        {
            LoadSettings(d);
            Parameters.SetValue("url", EndpointCatalog.GetReadUrl(EndpointCatalog.EndpointKind.Owners));
            Parameters.SetValue("repeatelement", EndpointCatalog.GetRowElement(EndpointCatalog.EndpointKind.Owners));
            Context.ExecuteForRows(new HubSpotPagedExecutor(), Parameters, Context.NewRow());
            Context.SetColumnValue("Success", "true");
            Context.WriteRow();
        }
    }
}
