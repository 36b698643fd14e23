namespace SharePointConnector
{
    /// <summary>
    /// Marker of a listener that also takes the reply status of a transfer; the components raise
    /// it through IChunkSink (OnNamedIndex) or IClientListener (OnStatus).
    /// </summary>
    internal interface CertificateSource
    {
    }
}
