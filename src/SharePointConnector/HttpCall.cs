using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace SharePointConnector
{
    /// <summary>
    /// Sends one HttpRequest (GET, POST, PUT, DELETE, PATCH or any method) and raises the reply's
    /// status, headers and data to its listener (IChunkSink or IClientListener). A reply with an
    /// error status raises a ConnectorException whose code is the status and whose message is taken
    /// from the request's error paths, unless the request accepts any status.
    /// </summary>
    internal class HttpCall
    {
        private const int BufferSize = 8192;
        private readonly HttpRequest request;
        private readonly bool followRedirects = true;
        private string method;
        private FileSource listener;
        private byte[] body;
        private readonly ItemList<string[]> formVariables = new ItemList<string[]>();
        private readonly ItemList<object[]> fileParts = new ItemList<object[]>();
        /// <summary>
        /// Volatile because D() may read it from another thread to abort the request in flight.
        /// </summary>
        private volatile HttpWebRequest current;
        private volatile bool aborted;
        private int statusCode;
        private string statusDescription;
        private string responseContentType;
        private PropertyDictionary responseHeaders = new PropertyDictionary();
        /// <summary>
        /// Reused for every reply and emptied when a new reply is read, so GetResponseText gives
        /// only the latest body.
        /// </summary>
        private readonly MemoryStream replyBody = new MemoryStream();

        public HttpCall(HttpRequest request)
        {
            this.request = request;
        }

        public HttpCall(HttpRequest request, string method) : this(request)
        {
            this.method = method;
        }

        public HttpCall(HttpRequest request, bool followRedirects) : this(request)
        {
            this.followRedirects = followRedirects;
        }

        public void f(FileSource target)
        {
            listener = target;
        }

        public void SetListener(FileSource target)
        {
            f(target);
        }

        /// <summary>The stream the reply body goes to; a listener may set it when the headers arrive.</summary>
        public void SetOutputStream(ByteSource2 stream)
        {
            request.SetOutputStream(stream);
        }

        // Body.
        public void n(string data)
        {
            // Stored as UTF-8 bytes; null clears the body so queued form variables are used
            // instead.
            body = data == null ? null : Encoding.UTF8.GetBytes(data);
        }

        public void SetPostData(string data)
        {
            n(data);
        }

        public void SetBody(string data)
        {
            n(data);
        }

        public void T(byte[] data)
        {
            body = data;
        }

        public void SetBody(byte[] data)
        {
            T(data);
        }

        /// <summary>
        /// Adds a form variable; the variables are sent url-encoded when no other body is set.
        /// </summary>
        public void D(string name, string value)
        {
            formVariables.Add(new string[] { name, value ?? "" });
        }

        /// <summary>
        /// Adds a file part; with file parts the body is sent as multipart/form-data.
        /// </summary>
        public void q(string name, string fileName, byte[] data)
        {
            fileParts.Add(new object[] { name, fileName, data ?? new byte[0] });
        }

        // Methods.
        public void L()
        {
            y("GET");
        }

        public void Post()
        {
            y("POST");
        }

        public void q()
        {
            y("PUT");
        }

        public void x()
        {
            y("DELETE");
        }

        public void C()
        {
            y("PATCH");
        }

        /// <summary>
        /// Sends with the method given to the constructor, else POST when there is a body and GET
        /// otherwise.
        /// </summary>
        public void Execute()
        {
            // A method passed to the constructor always wins. Otherwise any body, form variable or
            // file part makes it POST.
            y(method ?? (HasBody() ? "POST" : "GET"));
        }

        public void Send()
        {
            Execute();
        }

        // Reply.
        public int Z()
        {
            return statusCode;
        }

        public int GetStatusCode()
        {
            return statusCode;
        }

        public PropertyDictionary GetHeaders()
        {
            return responseHeaders;
        }

        public PropertyDictionary i()
        {
            return responseHeaders;
        }

        public string y()
        {
            return responseContentType;
        }

        /// <summary>
        /// The body of the last reply as text, in the request's charset.
        /// </summary>
        public string GetResponseText()
        {
            Encoding encoding = Encoding.UTF8;
            try
            {
                // An unknown or null charset raises an ArgumentException (ArgumentNullException
                // derives from it), so the text falls back to UTF-8.
                encoding = Encoding.GetEncoding(request.GetCharset());
            }
            catch (ArgumentException)
            {
            }
            return encoding.GetString(replyBody.ToArray());
        }

        public string GetContentType()
        {
            return responseContentType;
        }

        /// <summary>
        /// Interrupts a transfer in progress.
        /// </summary>
        public void D()
        {
            // Set before Abort so the send returns quietly instead of throwing, and the read loop
            // stops at its next check.
            aborted = true;
            HttpWebRequest web = current;
            if (web != null)
            {
                web.Abort();
            }
        }

        /// <summary>
        /// Forgets the body, the form variables and the file parts of the last request.
        /// </summary>
        public void o()
        {
            // Status, headers and the reply body are kept, so they stay readable after this.
            body = null;
            formVariables.Clear();
            fileParts.Clear();
            current = null;
        }

        public void Close()
        {
            o();
        }

        public void y(string verb)
        {
            aborted = false;
            statusCode = 0;
            statusDescription = null;
            responseContentType = null;
            // A new dictionary per send, so a map taken from an earlier send keeps the old
            // headers.
            responseHeaders = new PropertyDictionary();
            HttpWebRequest web = CreateWebRequest(verb.ToUpperInvariant());
            current = web;
            // Built after the headers are set, so a content type chosen here replaces one from the
            // request's headers; the whole upload stream is read at this point.
            byte[] content = BuildBody(web);
            Log(2, verb.ToUpperInvariant() + " " + request.GetUrl(), "Info");
            HttpWebResponse response = null;
            try
            {
                // An empty body is written for non-GET methods so they go out with Content-Length
                // 0; a GET with an empty body sends none.
                if (content != null && (content.Length > 0 || !web.Method.Equals("GET")))
                {
                    web.ContentLength = content.Length;
                    using (Stream output = web.GetRequestStream())
                    {
                        output.Write(content, 0, content.Length);
                    }
                    // Logged after it is sent, decoded as UTF-8 and passed through the request's
                    // mask.
                    Log(3, request.Mask(Encoding.UTF8.GetString(content), true), "RequestBody");
                }
                try
                {
                    response = (HttpWebResponse) web.GetResponse();
                }
                catch (WebException ex)
                {
                    // Error statuses come as a WebException carrying the reply. Those are read
                    // like any other reply, and ReadResponse decides whether to throw.
                    response = ex.Response as HttpWebResponse;
                    if (response == null)
                    {
                        // After D(), a missing reply is not an error, and the status stays 0.
                        if (aborted)
                        {
                            return;
                        }
                        throw new ConnectorException("", ex.Message, ex);
                    }
                }
                ReadResponse(response);
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
                current = null;
            }
        }

        private bool HasBody()
        {
            return body != null || formVariables.GetCount() > 0 || fileParts.GetCount() > 0;
        }

        private HttpWebRequest CreateWebRequest(string verb)
        {
            HttpWebRequest web = (HttpWebRequest) WebRequest.Create(request.GetUrl());
            web.Method = verb;
            int redirects = request.GetRedirectMode();
            // Redirect mode 0 never follows and 1 or 2 follow; any other value (e.g. -1) uses the
            // constructor's flag.
            web.AllowAutoRedirect = redirects >= 0 && redirects <= 2 ? redirects != 0 : followRedirects;
            web.KeepAlive = request.IsKeepAlive();
            // Zero or negative means no timeout, both for the connect and for each read or write.
            web.Timeout = request.GetTimeoutMillis() > 0 ? request.GetTimeoutMillis() : System.Threading.Timeout.Infinite;
            web.ReadWriteTimeout = web.Timeout;
            // Off unless an Expect header asks for 100-continue.
            web.ServicePoint.Expect100Continue = false;
            web.Proxy = CreateProxy();
            if (!AttributeMatcher.IsNullOrEmpty(request.GetAccept()))
            {
                web.Accept = request.GetAccept();
            }
            if (!AttributeMatcher.IsNullOrEmpty(request.GetUserAgent()))
            {
                web.UserAgent = request.GetUserAgent();
            }
            // An explicit Authorization value wins over user and password. Basic is built here
            // from UTF-8 "user:password", and any other scheme is left to the framework's
            // challenge handling for this URL.
            if (!AttributeMatcher.IsNullOrEmpty(request.GetAuthorization()))
            {
                web.Headers["Authorization"] = request.GetAuthorization();
            }
            else if (!AttributeMatcher.IsNullOrEmpty(request.GetUser()))
            {
                string scheme = AttributeMatcher.Coalesce(request.GetAuthScheme(), "Basic");
                if (AttributeMatcher.EqualsIgnoreCase(scheme, "Basic"))
                {
                    web.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(request.GetUser() + ":" + request.GetPassword()));
                }
                else
                {
                    web.Credentials = new CredentialCache { { new Uri(request.GetUrl()), scheme, new NetworkCredential(request.GetUser(), request.GetPassword()) } };
                }
            }
            // Applied after authentication, so an Authorization entry among the headers replaces
            // the one set above.
            IDataValueProvider names = request.GetHeaders().GetKeys();
            while (names.HasValue())
            {
                string name = (string) names.GetValue();
                SetHeader(web, name, (string) request.GetHeaders().Get(name));
            }
            // Names and values are joined as given, with "; " between pairs and no encoding. A
            // Cookie entry among the headers is replaced when any cookie is set.
            StringBuilder cookieHeader = new StringBuilder();
            IDataValueProvider cookieNames = request.GetCookies().GetKeys();
            while (cookieNames.HasValue())
            {
                string name = (string) cookieNames.GetValue();
                cookieHeader.Append(cookieHeader.Length > 0 ? "; " : "").Append(name).Append('=').Append(request.GetCookies().Get(name));
            }
            if (cookieHeader.Length > 0)
            {
                web.Headers["Cookie"] = cookieHeader.ToString();
            }
            web.ServerCertificateValidationCallback = ValidateServerCertificate;
            X509Certificate2 clientCert = LoadClientCertificate();
            if (clientCert != null)
            {
                web.ClientCertificates.Add(clientCert);
            }
            return web;
        }

        private static void SetHeader(HttpWebRequest web, string name, string value)
        {
            switch (name.ToLowerInvariant())
            {
                case "accept":
                    web.Accept = value;
                    break;
                case "content-type":
                    web.ContentType = value;
                    break;
                case "user-agent":
                    web.UserAgent = value;
                    break;
                case "expect":
                    web.ServicePoint.Expect100Continue = value.IndexOf("100-continue", StringComparison.OrdinalIgnoreCase) >= 0;
                    break;
                case "connection":
                case "proxy-connection":
                    web.KeepAlive = value.IndexOf("close", StringComparison.OrdinalIgnoreCase) < 0;
                    break;
                // Ignored; the length comes from the body actually written.
                case "content-length":
                    break;
                case "host":
                    web.Host = value;
                    break;
                case "date":
                    // Parsed with the invariant culture; an unparsable value throws
                    // FormatException.
                    web.Date = DateTime.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
                    break;
                case "range":
                    SetRange(web, value);
                    break;
                case "referer":
                    web.Referer = value;
                    break;
                case "if-modified-since":
                    web.IfModifiedSince = DateTime.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
                    break;
                default:
                    web.Headers[name] = value;
                    break;
            }
        }

        private static void SetRange(HttpWebRequest web, string value)
        {
            // "bytes=100-199" gives AddRange(100, 199), and "bytes=500-" gives AddRange(500).
            string spec = value.Substring(value.IndexOf('=') + 1);
            string[] bounds = spec.Split('-');
            long from = long.Parse(bounds[0]);
            if (bounds.Length > 1 && bounds[1].Length > 0)
            {
                web.AddRange(from, long.Parse(bounds[1]));
            }
            else
            {
                web.AddRange(from);
            }
        }

        private IWebProxy CreateProxy()
        {
            string server = request.GetProxyServer();
            int port = request.GetProxyPort();
            // The tunnel firewall serves as proxy only when no proxy server is set; a port of 0 or
            // less means 80.
            if (AttributeMatcher.IsNullOrEmpty(server) && AttributeMatcher.EqualsIgnoreCase(request.GetFirewallType(), "tunnel"))
            {
                server = request.GetFirewallHost();
                port = request.GetFirewallPort();
            }
            if (!AttributeMatcher.IsNullOrEmpty(server))
            {
                WebProxy proxy = new WebProxy(server, port > 0 ? port : 80);
                if (!AttributeMatcher.IsNullOrEmpty(request.GetProxyUser()))
                {
                    proxy.Credentials = new NetworkCredential(request.GetProxyUser(), request.GetProxyPassword());
                }
                return proxy;
            }
            // Without a server, the system proxy is used only when auto-detect is on; null means
            // no proxy at all.
            return request.IsProxyAutoDetect() ? WebRequest.GetSystemWebProxy() : null;
        }

        private X509Certificate2 LoadClientCertificate()
        {
            string store = request.GetClientCert();
            // A missing store file silently means no client certificate.
            if (AttributeMatcher.IsNullOrEmpty(store) || !File.Exists(store))
            {
                return null;
            }
            return new X509Certificate2(store, request.GetClientCertPassword() ?? "");
        }

        private bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            // "*" accepts any certificate without asking the listener.
            if (AttributeMatcher.EqualsIgnoreCase(request.GetServerCert(), "*"))
            {
                return true;
            }
            // Trusted by default only when the chain has no policy errors. The listener may change
            // accept[0] either way, and with no listener the default stands.
            bool[] accept = new bool[] { errors == SslPolicyErrors.None };
            byte[] encoded = certificate == null ? new byte[0] : certificate.GetRawCertData();
            string subject = certificate == null ? "" : certificate.Subject;
            string issuer = certificate == null ? "" : certificate.Issuer;
            string status = errors.ToString();
            if (listener is IChunkSink)
            {
                ((IChunkSink) listener).WriteBytes(encoded, subject, issuer, status, accept);
            }
            else if (listener is IClientListener)
            {
                ((IClientListener) listener).OnServerCertificate(encoded, subject, issuer, status, accept);
            }
            return accept[0];
        }

        private byte[] BuildBody(HttpWebRequest web)
        {
            string contentType = request.GetContentType();
            byte[] content = body;
            // File parts win: the multipart body carries the form variables too, and a body set
            // directly is not sent. Form variables alone are used only when no body is set.
            if (fileParts.GetCount() > 0)
            {
                // A new random boundary per send: "----" followed by 32 hex digits.
                string boundary = "----" + Guid.NewGuid().ToString("N");
                contentType = "multipart/form-data; boundary=" + boundary;
                content = BuildMultipart(boundary);
            }
            else if (content == null && formVariables.GetCount() > 0)
            {
                StringBuilder form = new StringBuilder();
                for (int index = 0; index < formVariables.GetCount(); index++)
                {
                    string[] variable = formVariables.Get(index);
                    form.Append(index > 0 ? "&" : "").Append(Uri.EscapeDataString(variable[0])).Append('=').Append(Uri.EscapeDataString(variable[1]));
                }
                content = Encoding.UTF8.GetBytes(form.ToString());
                // A content type set on the request wins over the form default.
                contentType = AttributeMatcher.Coalesce(contentType, "application/x-www-form-urlencoded");
            }
            // The upload stream is read from its current position to the end and appended after
            // any other content.
            if (request.GetUploadStream() != null)
            {
                MemoryStream joined = new MemoryStream();
                if (content != null) joined.Write(content, 0, content.Length);
                request.GetUploadStream().CopyTo(joined);
                content = joined.ToArray();
            }
            // The content type is set only when there is content to send.
            if (content != null && !AttributeMatcher.IsNullOrEmpty(contentType))
            {
                web.ContentType = contentType;
            }
            return content;
        }

        private byte[] BuildMultipart(string boundary)
        {
            MemoryStream stream = new MemoryStream();
            for (int index = 0; index < formVariables.GetCount(); index++)
            {
                string[] variable = formVariables.Get(index);
                // Names, file names and values are written as given, without escaping.
                Write(stream, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + variable[0] + "\"\r\n\r\n" + variable[1] + "\r\n");
            }
            for (int index = 0; index < fileParts.GetCount(); index++)
            {
                object[] part = fileParts.Get(index);
                Write(stream, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + part[0] + "\"; filename=\"" + part[1] + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
                byte[] data = (byte[]) part[2];
                stream.Write(data, 0, data.Length);
                Write(stream, "\r\n");
            }
            Write(stream, "--" + boundary + "--\r\n");
            return stream.ToArray();
        }

        private static void Write(MemoryStream stream, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        private void ReadResponse(HttpWebResponse response)
        {
            statusCode = (int) response.StatusCode;
            request.SetLastStatus(statusCode);
            // Emptied per reply; the status is also stored on the request.
            replyBody.SetLength(0);
            statusDescription = response.StatusDescription;
            responseContentType = response.ContentType;
            string version = "HTTP/" + response.ProtocolVersion;
            if (listener is IChunkSink)
            {
                ((IChunkSink) listener).OnNamedIndex(version, statusCode, statusDescription);
            }
            else if (listener is IClientListener)
            {
                ((IClientListener) listener).OnStatus(version, statusCode, statusDescription);
            }
            StringBuilder headerLog = new StringBuilder();
            foreach (string name in response.Headers.AllKeys)
            {
                string value = response.Headers[name];
                // Stored under lowercased names for lookup, while the listener and the log get the
                // names as sent.
                responseHeaders.Put(name.ToLowerInvariant(), value);
                headerLog.Append(name).Append(": ").Append(value).Append("\r\n");
                if (listener is IChunkSink)
                {
                    ((IChunkSink) listener).OnPair(name, value);
                }
                else if (listener is IClientListener)
                {
                    ((IClientListener) listener).OnHeader(name, value);
                }
            }
            Log(3, headerLog.ToString(), "ResponseHeaders");
            // An error reply is still streamed to the listener, the output stream and the download
            // file before the exception, whose message comes from a copy of the body.
            bool failed = statusCode >= 400 && !request.AcceptsAnyStatus();
            MemoryStream errorBody = failed ? new MemoryStream() : null;
            RaiseTransferStart();
            using (Stream input = response.GetResponseStream())
            {
                byte[] buffer = new byte[BufferSize];
                long total = 0;
                long length = response.ContentLength;
                int count;
                while (!aborted && (count = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    byte[] chunk = new byte[count];
                    Buffer.BlockCopy(buffer, 0, chunk, 0, count);
                    total += count;
                    // E.g. 4096 of 16384 bytes gives 25; with no Content-Length (-1) it stays 0.
                    int percent = length > 0 ? (int) (total * 100 / length) : 0;
                    if (errorBody != null)
                    {
                        errorBody.Write(chunk, 0, count);
                    }
                    replyBody.Write(chunk, 0, count);
                    if (request.GetOutputStream() != null)
                    {
                        request.GetOutputStream().Write(chunk, 0, count);
                    }
                    if (listener is IChunkSink)
                    {
                        ((IChunkSink) listener).OnChunk(1, total, percent, chunk);
                    }
                    else if (listener is IClientListener)
                    {
                        ((IClientListener) listener).OnTransfer(1, total, percent, chunk);
                    }
                }
            }
            RaiseTransferEnd();
            if (!AttributeMatcher.IsNullOrEmpty(request.GetDownloadFile()))
            {
                // Written with the whole body after the read, error replies included.
                File.WriteAllBytes(request.GetDownloadFile(), replyBody.ToArray());
            }
            if (failed)
            {
                throw new ConnectorException(statusCode.ToString(), ErrorMessage(errorBody.ToArray()));
            }
        }

        private void RaiseTransferStart()
        {
            if (listener is IChunkSink)
            {
                ((IChunkSink) listener).OnIndex(1);
            }
            else if (listener is IClientListener)
            {
                ((IClientListener) listener).OnStartTransfer(1);
            }
        }

        private void RaiseTransferEnd()
        {
            if (listener is IChunkSink)
            {
                ((IChunkSink) listener).OnSectionStart(1);
            }
            else if (listener is IClientListener)
            {
                ((IClientListener) listener).OnEndTransfer(1);
            }
        }

        /// <summary>
        /// "HTTP protocol error. status - message [code]" with the message and code found at the request's error
        /// paths of a JSON or XML reply; the status line alone when none is found.
        /// </summary>
        private string ErrorMessage(byte[] reply)
        {
            string message = FindValue(reply, request.GetErrorPaths());
            string code = FindValue(reply, request.GetErrorCodePaths());
            StringBuilder text = new StringBuilder("HTTP protocol error. ").Append(statusCode).Append(' ').Append(statusDescription);
            if (!AttributeMatcher.IsNullOrEmpty(message))
            {
                text.Append(" - ").Append(message);
            }
            if (!AttributeMatcher.IsNullOrEmpty(code))
            {
                text.Append(" [").Append(code).Append(']');
            }
            return text.ToString();
        }

        /// <summary>
        /// The text at the last path that matches (the paths go from the general to the specific, as
        /// a SOAP fault's code, its text, then its detail) in a JSON reply ("/json/error/message", read
        /// through the framework's JSON-to-XML reader) or an XML reply ("/Error/Message"); "*"
        /// matches any element.
        /// </summary>
        internal static string FindValue(byte[] reply, ItemList<string> paths)
        {
            if (reply == null || reply.Length == 0 || paths.GetCount() == 0)
            {
                return null;
            }
            System.Xml.XmlDocument document = new System.Xml.XmlDocument();
            bool json;
            try
            {
                string text = Encoding.UTF8.GetString(reply).Trim();
                // Only the first non-space character decides between JSON and XML.
                json = text.StartsWith("{") || text.StartsWith("[");
                if (json)
                {
                    using (System.Xml.XmlReader reader = System.Runtime.Serialization.Json.JsonReaderWriterFactory.CreateJsonReader(reply, new System.Xml.XmlDictionaryReaderQuotas()))
                    {
                        document.Load(reader);
                    }
                }
                else
                {
                    document.LoadXml(text);
                }
            }
            catch (Exception)
            {
                // An unparsable reply gives null, leaving only the status line in the message.
                return null;
            }
            for (int index = paths.GetCount() - 1; index >= 0; index--)
            {
                string path = paths.Get(index);
                if (json)
                {
                    path = path.StartsWith("/json") ? "/root" + path.Substring(5) : path;
                    path = path.Replace("/*/", "/item/");
                }
                else
                {
                    // Steps match by local name, so replies with a default namespace or prefixes match too.
                    path = System.Text.RegularExpressions.Regex.Replace(path, "(?<=/)(?:[A-Za-z_][\\w.-]*:)?([A-Za-z_][\\w.-]*)(?=/|$)", "*[local-name()='$1']");
                }
                System.Xml.XmlNode node;
                try
                {
                    node = document.SelectSingleNode(path);
                }
                catch (System.Xml.XPath.XPathException)
                {
                    // A path that is not valid XPath is skipped rather than failing the lookup.
                    continue;
                }
                // An element with empty text counts as no match, so an earlier path can still
                // supply the value.
                if (node != null && node.InnerText.Length > 0)
                {
                    return node.InnerText;
                }
            }
            return null;
        }

        private void Log(int level, string message, string type)
        {
            if (listener is IChunkSink)
            {
                ((IChunkSink) listener).WriteBlobIndex(level, message, type);
            }
            else if (listener is IClientListener)
            {
                ((IClientListener) listener).OnLog(level, message, type);
            }
        }
    }
}
