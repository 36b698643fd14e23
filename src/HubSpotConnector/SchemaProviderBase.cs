namespace HubSpotConnector
{
    /// <summary>
    /// Base of the providers of user-defined schema texts.
    /// </summary>
    internal abstract class SchemaProviderBase
    {
    }
}
