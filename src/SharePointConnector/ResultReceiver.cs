namespace SharePointConnector
{
    /// <summary>
    /// Receives each record a response parser (JsonStream, XmlStream) reads from a reply.
    /// </summary>
    internal interface ResultReceiver
    {
        void jjP(ConnectionContext record);
    }
}
