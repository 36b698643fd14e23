namespace HubSpotConnector
{
    /// <summary>
    /// A table bound by an ITableBinder.
    /// </summary>
    internal sealed class TableBinding
    {
    }
}
