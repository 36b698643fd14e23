namespace SharePointConnector
{
    /// <summary>
    /// Events of an HTTP transfer (HttpCall), in the order: connected, connection status,
    /// disconnected, end of transfer, error, header, log, redirect, server certificate, TLS status,
    /// cookie, start of transfer, response status, data.
    /// </summary>
    internal interface IClientListener
    {
        void OnConnected(int statusCode, string description);
        void OnConnectionStatus(string connectionEvent, int statusCode, string description);
        void OnDisconnected(int statusCode, string description);
        void OnEndTransfer(int direction);
        void OnError(int errorCode, string description);
        void OnHeader(string field, string value);
        void OnLog(int logLevel, string message, string logType);
        void OnRedirect(string location, bool[] accept);
        void OnServerCertificate(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept);
        void OnTlsStatus(string message);
        void OnCookie(string name, string value, string expires, string domain, string path, bool secure);
        void OnStartTransfer(int direction);
        void OnStatus(string httpVersion, int statusCode, string description);
        void OnTransfer(int direction, long bytesTransferred, int percentDone, byte[] text);
    }
}
