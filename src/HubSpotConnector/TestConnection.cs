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
            Ew(d);
            m.SetValue("url", EndpointCatalog.C(EndpointCatalog.EndpointKind.Owners));
            m.SetValue("repeatelement", EndpointCatalog.k(EndpointCatalog.EndpointKind.Owners));
            T.ud(new HubSpotPagedExecutor(), m, T.NF());
            T.SetColumnValue("Success", "true");
            T.WriteRow();
        }
    }
}
