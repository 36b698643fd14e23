namespace SharePointConnector
{
    /// <summary>
    /// Tells a running transfer whether it was cancelled (y()); the context holds it as "cancellation".
    /// </summary>
    internal interface ICancellationToken
    {
        bool y();
    }
}
