using System.Collections.Generic;

namespace HubSpotConnector
{
    /// <summary>
    /// A request of the legacy engine before it is sent: yW its URL, G its Authorization header,
    /// my its content type, ip the status codes that are tried once more.
    /// </summary>
    internal class HttpRequest
    {
        public HttpRequest(object opsettings)
        {
            Options = HttpClientRequest.FromOptions(opsettings);
        }

        internal HttpClientRequest Options { get; }

        internal string Url { get; private set; }

        internal string Authorization { get; private set; }

        internal string ContentType { get; private set; }

        internal List<int> RetryCodes { get; } = new List<int>();

        public void yW(string url) => Url = url;

        public void G(string authorization) => Authorization = authorization;

        public void my(string contentType) => ContentType = contentType;

        public void ip(int[] codes) => RetryCodes.AddRange(codes);
    }
}
