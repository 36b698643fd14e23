namespace HubSpotConnector
{
    /// <summary>
    /// Options of a value comparison (IComparableValue.CompareTo).
    /// </summary>
    internal sealed class OtherValue
    {
    }
}
