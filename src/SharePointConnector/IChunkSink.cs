namespace SharePointConnector
{
    /// <summary>
    /// Events of an HTTP transfer under the names EventSinkBase gives them: start of transfer,
    /// data, end of transfer (direction 1 = from the server), response status, header, server
    /// certificate and log.
    /// </summary>
    internal interface IChunkSink
    {
        void OnIndex(int direction);
        void OnChunk(int direction, long bytesTransferred, int percentDone, byte[] text);
        void OnSectionStart(int direction);
        void OnNamedIndex(string httpVersion, int statusCode, string description);
        void OnPair(string field, string value);
        void WriteBytes(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept);
        void WriteBlobIndex(int logLevel, string message, string logType);
    }
}
