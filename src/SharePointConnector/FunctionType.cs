namespace SharePointConnector
{
    /// <summary>
    /// The kind of value a SQL function the provider registers returns.
    /// </summary>
    internal enum FunctionType
    {
        NUMERIC
    }
}
