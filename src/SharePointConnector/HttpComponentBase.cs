using System;
using System.IO;

namespace SharePointConnector
{
    /// <summary>
    /// Base of the components that speak HTTP (S3, Azure Blob and Files): the proxy, the request
    /// with the component's timeout, client certificate, proxy and firewall, the call in progress
    /// (which Interrupt stops) and the relay of a call's events.
    /// </summary>
    internal abstract class HttpComponentBase : RemoteComponentBase
    {
        protected string proxyServer;
        protected int proxyPort;
        protected string proxyType;
        protected string proxyUser;
        protected string proxyPassword;
        protected int proxySslType;
        protected bool proxyAutoDetect;
        private volatile HttpCall current;

        // Proxy.
        public void SetProxyServer(string server, int port)
        {
            proxyServer = server;
            proxyPort = port;
        }

        public void SetProxyType(string type)
        {
            proxyType = type;
        }

        public void SetProxyUser(string value)
        {
            proxyUser = value;
        }

        public void SetProxyPassword(string value)
        {
            proxyPassword = value;
        }

        public void SetProxySslType(int type)
        {
            proxySslType = type;
        }

        public void SetProxyAutoDetect(bool value)
        {
            proxyAutoDetect = value;
        }

        // Requests.
        /// <summary>
        /// A request to the URL with the timeout, the client certificate, the proxy, the firewall
        /// (type 1, a tunnel) and the headers (Content-Type as the content type).
        /// </summary>
        protected HttpRequest NewRequest(string url, PropertyDictionary headers)
        {
            HttpRequest request = new HttpRequest();
            request.SetUrl(url);
            request.SetTimeout(timeoutSeconds);
            request.SetAcceptAnyStatus(true);
            request.SetClientCert(clientCert);
            request.SetClientCertPassword(clientCertPassword);
            request.SetProxyServer(proxyServer);
            request.SetProxyPort(proxyPort);
            request.SetProxyUser(proxyUser);
            request.xf(proxyPassword);
            request.SetProxyAutoDetect(proxyAutoDetect ? "true" : "false");
            if (firewallType == 1)
            {
                request.SetFirewallHost(firewallHost);
                request.SetFirewallPort(firewallPort);
                request.SetFirewallType("tunnel");
            }
            IDataValueProvider names = headers.GetKeys();
            while (names.HasValue())
            {
                string name = (string) names.GetValue();
                if (AttributeMatcher.EqualsIgnoreCase(name, "Content-Type"))
                {
                    request.SetContentType((string) headers.Get(name));
                }
                else
                {
                    request.AddHeader(name, (string) headers.Get(name));
                }
            }
            return request;
        }

        /// <summary>
        /// Runs the call with the method and body (none when null), its events going to the
        /// relay, as the call in progress.
        /// </summary>
        protected void Run(HttpCall call, Relay relay, string method, byte[] body)
        {
            call.f(relay);
            if (body != null)
            {
                call.T(body);
            }
            current = call;
            try
            {
                call.y(method);
            }
            finally
            {
                current = null;
            }
        }

        /// <summary>
        /// Interrupts the transfer in progress.
        /// </summary>
        protected void Interrupt()
        {
            HttpCall call = current;
            if (call != null)
            {
                call.D();
            }
        }

        /// <summary>
        /// Passes a download's events to the target and keeps the other replies; the certificate
        /// and log events go to the component's handlers. A transfer's start goes to start and the
        /// status line to statusLine when they are given, else to the target.
        /// </summary>
        protected sealed class Relay : FileSource, IChunkSink
        {
            private readonly IChunkSink target;
            private readonly Action<byte[], string, string, string, bool[]> certificate;
            private readonly Action<int, string, string> log;
            private readonly Action<int> start;
            private readonly Action<string> statusLine;
            public readonly MemoryStream Reply = new MemoryStream();
            private bool failed;

            public Relay(IChunkSink target, Action<byte[], string, string, string, bool[]> certificate, Action<int, string, string> log, Action<int> start = null, Action<string> statusLine = null)
            {
                this.target = target;
                this.certificate = certificate;
                this.log = log;
                this.start = start;
                this.statusLine = statusLine;
            }

            public void OnIndex(int direction)
            {
                if (target != null && !failed)
                {
                    if (start != null) start(direction); else target.OnIndex(direction);
                }
            }

            public void OnChunk(int direction, long bytesTransferred, int percentDone, byte[] text)
            {
                if (target != null && !failed)
                {
                    target.OnChunk(direction, bytesTransferred, percentDone, text);
                }
                else
                {
                    Reply.Write(text, 0, text.Length);
                }
            }

            public void OnSectionStart(int direction)
            {
                if (target != null && !failed)
                {
                    target.OnSectionStart(direction);
                }
            }

            public void OnNamedIndex(string httpVersion, int statusCode, string description)
            {
                failed = statusCode >= 300;
                if (statusLine != null)
                {
                    statusLine(httpVersion + " " + statusCode + " " + description);
                }
                else if (target != null)
                {
                    target.OnNamedIndex(httpVersion, statusCode, description);
                }
            }

            public void OnPair(string field, string value)
            {
                if (target != null)
                {
                    target.OnPair(field, value);
                }
            }

            public void WriteBytes(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
            {
                certificate(certEncoded, certSubject, certIssuer, status, accept);
            }

            public void WriteBlobIndex(int logLevel, string message, string logType)
            {
                log(logLevel, message, logType);
            }
        }
    }
}
