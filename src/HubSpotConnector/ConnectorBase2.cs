namespace HubSpotConnector
{
    /// <summary>
    /// An operation handler: Execute runs it with the settings of one request.
    /// </summary>
    internal interface ConnectorBase2
    {
        void Execute(IConnectionSettings d);
    }
}
