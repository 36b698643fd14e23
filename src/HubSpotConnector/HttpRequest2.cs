using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace HubSpotConnector
{
    /// <summary>
    /// Sends a request over HttpWebRequest for the settings it runs with. The connection's URL
    /// property, when set, takes the place of the scheme, host and port of every request URL;
    /// the proxy properties route the request; Th adds the OAuth bearer token of the connection.
    /// </summary>
    internal class HttpRequest2 : IHttpRequest
    {
        private readonly IConnectionSettings settings;
        private readonly bool keepAlive;

        public HttpRequest2(IConnectionSettings settings, bool keepAlive)
        {
            this.settings = settings;
            this.keepAlive = keepAlive;
        }

        /// <summary>The header lines ("Name: value") sent with the request.</summary>
        public HeaderList H { get; } = new HeaderList();

        /// <summary>Adds the bearer token of the connection, when it has one.</summary>
        public void Th()
        {
            string token = Property("OAuthAccessToken");
            if (!StringUtil.IsNullOrEmpty(token)) H.x("Authorization: Bearer " + token);
        }

        private string Property(string name) => (settings.GetObject("connection") as EvdeFen.Sql.IDataConnection)?.GetConnectionProperty(name);

        /// <summary>The URL with the scheme, host and port of the URL property, when it is set.</summary>
        internal string Rebase(string url)
        {
            string baseUrl = Property("URL");
            if (StringUtil.IsNullOrEmpty(baseUrl)) return url;
            Uri target = new Uri(baseUrl);
            UriBuilder builder = new UriBuilder(new Uri(url)) { Scheme = target.Scheme, Host = target.Host, Port = target.Port };
            return builder.Uri.AbsoluteUri;
        }

        /// <summary>Sends a JSON body (or none).</summary>
        public string Send(string method, string url, string body) => Send(method, url, body == null ? null : Encoding.UTF8.GetBytes(body), body == null ? null : "application/json");

        internal string Send(string method, string url, byte[] body, string contentType)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Rebase(url));
            request.Method = method.ToUpperInvariant();
            request.KeepAlive = keepAlive;
            string proxy = Property("ProxyServer");
            if (!StringUtil.IsNullOrEmpty(proxy)) request.Proxy = new WebProxy(proxy, StringUtil.ParseInt(Property("ProxyPort"), 80));
            foreach (string line in H)
            {
                int colon = line.IndexOf(':');
                string name = line.Substring(0, colon).Trim(), value = line.Substring(colon + 1).Trim();
                if (StringUtil.EqualsIgnoreCase(name, "Content-Type")) request.ContentType = value;
                else if (StringUtil.EqualsIgnoreCase(name, "User-Agent")) request.UserAgent = value;
                else request.Headers[name] = value;
            }
            if (contentType != null) request.ContentType = contentType;
            if (body != null && body.Length > 0)
            {
                request.ContentLength = body.Length;
                // Mono may abort the body's write when a bodiless answer (a 204) has already come and closed the
                // connection: that answer is read below, and a write that really failed gives GetResponse's error.
                try
                {
                    using (Stream stream = request.GetRequestStream()) stream.Write(body, 0, body.Length);
                }
                catch (IOException)
                {
                }
            }
            // A bodiless DELETE (or POST) states its empty body: Mono's request stream races on one that doesn't.
            else if (request.Method != "GET") request.ContentLength = 0;
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e) when (e.Response is HttpWebResponse)
            {
                response = (HttpWebResponse)e.Response;
            }
            using (response)
            {
                int status = (int)response.StatusCode;
                HttpContext.Set(status);
                string text;
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8)) text = reader.ReadToEnd();
                if (status >= 400) throw new ApiException(status, ErrorText(status, text));
                return text;
            }
        }

        /// <summary>The message of a JSON error answer, else its text, else the status.</summary>
        private static string ErrorText(int status, string text)
        {
            try
            {
                k reader = new k();
                reader.q(text);
                reader.m();
                if (reader.a("/json/message")) return reader.N();
            }
            catch (FormatException)
            {
            }
            return StringUtil.Coalesce(text, "HTTP status " + status);
        }

        /// <summary>Header lines; x adds one.</summary>
        internal sealed class HeaderList : List<string>
        {
            public void x(string line) => Add(line);
        }
    }
}
