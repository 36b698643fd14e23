namespace SharePointConnector
{
    /// <summary>
    /// Events of an HTTP transfer (HttpCall), in the order: connected, connection status,
    /// disconnected, end of transfer, error, header, log, redirect, server certificate, TLS status,
    /// cookie, start of transfer, response status, data.
    /// </summary>
    internal interface IClientListener
    {
        void XM(int statusCode, string description);
        void FO(string connectionEvent, int statusCode, string description);
        void XY(int statusCode, string description);
        void Rk(int direction);
        void Xc(int errorCode, string description);
        void Xt(string field, string value);
        void FF(int logLevel, string message, string logType);
        void XP(string location, bool[] accept);
        void WP(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept);
        void RF(string message);
        void jP(string name, string value, string expires, string domain, string path, bool secure);
        void Rd(int direction);
        void FA(string httpVersion, int statusCode, string description);
        void uP(int direction, long bytesTransferred, int percentDone, byte[] text);
    }
}
