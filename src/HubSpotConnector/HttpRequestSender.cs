using System;
using System.IO;
using System.Net;
using System.Text;

namespace HubSpotConnector
{
    /// <summary>
    /// A multipart/form-data body: i adds a text field, K a file. Made for an HttpRequest it also
    /// sends it: i(handler) names who takes the headers and body blocks, v sets the body, j sends
    /// with the method (an error status raises its answer's text), G is the status, H frees it.
    /// </summary>
    internal class HttpRequestSender
    {
        private readonly HttpRequest request;
        private object handler;
        private string postData;
        private int status;
        private HttpWebResponse response;

        public HttpRequestSender()
        {
        }

        public HttpRequestSender(HttpRequest request)
        {
            this.request = request;
        }

        public void i(object handler) => this.handler = handler;

        public void v(string postData) => this.postData = postData;

        public int G() => status;

        public void H()
        {
            if (response != null) response.Close();
            response = null;
        }

        public void j(string method)
        {
            // At most two sends. A status in request.RetryCodes on the first attempt frees that
            // response and sends again with the same body. The second answer is kept whatever its
            // status.
            for (int attempt = 0; ; attempt++)
            {
                Send(method);
                if (attempt > 0 || !request.RetryCodes.Contains(status)) break;
                H();
            }
            // Statuses of 400 and up throw with the answer's text as the message, and the handler
            // then gets neither headers nor body blocks.
            if (status >= 400)
            {
                string text;
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8)) text = reader.ReadToEnd();
                throw new ConnectorException("" + status, StringUtil.Coalesce(text, "HTTP status " + status));
            }
            IResponseHandler headers = handler as IResponseHandler;
            // Header names are lower-cased before they reach the handler, so it can match them
            // without regard to case.
            if (headers != null) foreach (string name in response.Headers.AllKeys) headers.OnHeader(name.ToLowerInvariant(), response.Headers[name]);
            IHttpHandler blocks = handler as IHttpHandler;
            byte[] buffer = new byte[8192];
            long pos = 0;
            using (Stream stream = response.GetResponseStream())
            {
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    // Each block is a fresh array of exactly the bytes read, so the handler may
                    // keep it after the buffer is reused. pos is the block's offset in the body:
                    // reads of 8192 and then 100 bytes arrive at 0 and 8192.
                    byte[] block = new byte[read];
                    Array.Copy(buffer, block, read);
                    if (blocks != null) blocks.OnBlockReceived(1, pos, read, block);
                    pos += read;
                }
            }
        }

        /// <summary>Sends once; the URL goes to the host of the connection's URL property when it is set.</summary>
        private void Send(string method)
        {
            EvdeFen.Sql.IDataConnection connection = request.Options.Connection;
            string url = request.Url, baseUrl = connection == null ? null : connection.GetConnectionProperty("URL");
            if (!StringUtil.IsNullOrEmpty(baseUrl))
            {
                Uri target = new Uri(baseUrl);
                url = new UriBuilder(new Uri(url)) { Scheme = target.Scheme, Host = target.Host, Port = target.Port }.Uri.AbsoluteUri;
            }
            HttpWebRequest web = (HttpWebRequest)WebRequest.Create(url);
            web.Method = method;
            // No connection is reused between sends, the retry included.
            web.KeepAlive = false;
            if (!StringUtil.IsNullOrEmpty(request.Authorization)) web.Headers["Authorization"] = request.Authorization;
            if (!StringUtil.IsNullOrEmpty(postData))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(postData);
                // JSON unless the request names another content type.
                web.ContentType = StringUtil.Coalesce(request.ContentType, "application/json");
                web.ContentLength = bytes.Length;
                using (Stream stream = web.GetRequestStream()) stream.Write(bytes, 0, bytes.Length);
            }
            // A bodiless DELETE states its empty body: Mono's request stream races on one that doesn't.
            else if (web.Method != "GET") web.ContentLength = 0;
            try
            {
                response = (HttpWebResponse)web.GetResponse();
            }
            catch (WebException e) when (e.Response is HttpWebResponse)
            {
                // An HTTP error still carries a response, and keeping it lets the status checks
                // above handle it. Failures that have no response still throw the WebException.
                response = (HttpWebResponse)e.Response;
            }
            status = (int)response.StatusCode;
        }

        /// <summary>
        /// The boundary is fixed per instance, so ContentType and Body must come from the same
        /// sender.
        /// </summary>
        private readonly string boundary = "----------" + Guid.NewGuid().ToString("N");
        private readonly MemoryStream body = new MemoryStream();

        public void i(string name, string value)
        {
            Write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + name + "\"\r\n\r\n" + value + "\r\n");
        }

        public void K(string name, string fileName, byte[] content)
        {
            Write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + name + "\"; filename=\"" + fileName + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
            body.Write(content, 0, content.Length);
            Write("\r\n");
        }

        internal string ContentType => "multipart/form-data; boundary=" + boundary;

        /// <summary>
        /// Adds the closing delimiter to a copy, so the collected parts are unchanged. Calling Body
        /// twice gives the same bytes, and parts added later appear only in the next call.
        /// </summary>
        internal byte[] Body()
        {
            MemoryStream all = new MemoryStream();
            body.WriteTo(all);
            byte[] end = Encoding.UTF8.GetBytes("--" + boundary + "--\r\n");
            all.Write(end, 0, end.Length);
            return all.ToArray();
        }

        private void Write(string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            body.Write(bytes, 0, bytes.Length);
        }
    }
}
