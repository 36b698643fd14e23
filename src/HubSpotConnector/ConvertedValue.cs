namespace HubSpotConnector
{
    /// <summary>
    /// A value an IColumnConverter gives for a column.
    /// </summary>
    internal sealed class ConvertedValue
    {
    }
}
