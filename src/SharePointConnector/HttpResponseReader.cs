using System;
using System.IO;
using System.Text;

namespace SharePointConnector
{
    /// <summary>
    /// Sends an HttpCall and returns the reply body, as text decoded with the charset of the reply's
    /// Content-Type (UTF-8 when it names none) or as bytes. Subclasses see each reply header.
    /// </summary>
    internal class HttpResponseReader : FileSource, IClientListener
    {
        private readonly MemoryStream reply = new MemoryStream();
        private string charset;

        /// <summary>
        /// Sends with POST and returns the text.
        /// </summary>
        public string h(HttpCall call)
        {
            return D(call, "POST");
        }

        /// <summary>
        /// Sends with GET and returns the text.
        /// </summary>
        public string n(HttpCall call)
        {
            return D(call, "GET");
        }

        public string D(HttpCall call, string method)
        {
            byte[] bytes = y(call, method);
            Encoding encoding = Encoding.UTF8;
            if (!AttributeMatcher.IsNullOrEmpty(charset))
            {
                try
                {
                    encoding = Encoding.GetEncoding(charset);
                }
                catch (ArgumentException)
                {
                }
            }
            return encoding.GetString(bytes);
        }

        public byte[] y(HttpCall call, string method)
        {
            reply.SetLength(0);
            charset = null;
            call.f(this);
            call.y(method);
            return reply.ToArray();
        }

        /// <summary>
        /// The charset the last reply's Content-Type named, if any.
        /// </summary>
        protected string GetCharset()
        {
            return charset;
        }

        /// <summary>
        /// The body of the last reply this reader received.
        /// </summary>
        protected byte[] GetReply()
        {
            return reply.ToArray();
        }

        public virtual void OnHeaderReceived(string name, string value)
        {
        }

        void IClientListener.OnHeader(string field, string value)
        {
            if (AttributeMatcher.EqualsIgnoreCase(field, "Content-Type"))
            {
                int start = value.IndexOf("charset=", StringComparison.OrdinalIgnoreCase);
                if (start >= 0)
                {
                    charset = value.Substring(start + 8).Split(';')[0].Trim().Trim('"');
                }
            }
            OnHeaderReceived(field, value);
        }

        void IClientListener.OnTransfer(int direction, long bytesTransferred, int percentDone, byte[] text)
        {
            if (direction == 1)
            {
                reply.Write(text, 0, text.Length);
            }
        }

        void IClientListener.OnConnected(int statusCode, string description)
        {
        }

        void IClientListener.OnConnectionStatus(string connectionEvent, int statusCode, string description)
        {
        }

        void IClientListener.OnDisconnected(int statusCode, string description)
        {
        }

        void IClientListener.OnEndTransfer(int direction)
        {
        }

        void IClientListener.OnError(int errorCode, string description)
        {
        }

        void IClientListener.OnLog(int logLevel, string message, string logType)
        {
        }

        void IClientListener.OnRedirect(string location, bool[] accept)
        {
        }

        void IClientListener.OnServerCertificate(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
        {
        }

        void IClientListener.OnTlsStatus(string message)
        {
        }

        void IClientListener.OnCookie(string name, string value, string expires, string domain, string path, bool secure)
        {
        }

        void IClientListener.OnStartTransfer(int direction)
        {
        }

        void IClientListener.OnStatus(string httpVersion, int statusCode, string description)
        {
        }
    }
}
