namespace SharePointConnector
{
    /// <summary>
    /// The service a context keeps under "language.service": it hands out named settings records
    /// (such as "_connection").
    /// </summary>
    internal interface IServiceLocator
    {
        JsonNodeBuilder GetSettings(string name);
    }
}
