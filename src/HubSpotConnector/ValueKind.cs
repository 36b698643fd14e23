namespace HubSpotConnector
{
    /// <summary>
    /// The kinds of value a JSON body holds.
    /// </summary>
    internal enum ValueKind
    {
        String,
        Number,
        Boolean,
        Json
    }
}
