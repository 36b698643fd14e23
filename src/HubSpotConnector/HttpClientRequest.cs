using System.Collections.Generic;

namespace HubSpotConnector
{
    /// <summary>
    /// The options of a request: GetForm its form fields, SetUrl its URL, SetMethod its method, SetBody its body, AddRowPath the
    /// paths of the answer that give rows, AddSource the source of a column (a field of the row, or a
    /// "/json/..." path of the whole answer).
    /// </summary>
    internal class HttpClientRequest
    {
        private readonly FormParameters form = new FormParameters();
        private readonly List<string> paths = new List<string>();
        private readonly List<KeyValuePair<string, string>> sources = new List<KeyValuePair<string, string>>();

        public FormParameters GetForm() => form;

        /// <summary>The options given as "opsettings", else new ones for the connection.</summary>
        public static HttpClientRequest FromOptions(object opsettings) => opsettings as HttpClientRequest ?? new HttpClientRequest();

        /// <summary>The connection whose token and URL the request uses (set for the default options).</summary>
        internal EvdeFen.Sql.IDataConnection Connection { get; set; }

        /// <summary>The OAuth version the request signs with ("2.0": a bearer token).</summary>
        internal string OAuthVersion { get; private set; }

        public void SetOAuthVersion(string version) => OAuthVersion = version;

        public string Url { get; private set; }

        public string Method { get; private set; }

        public string Body { get; private set; }

        public void SetUrl(string url) => Url = url;

        public void SetMethod(string method) => Method = method;

        public void SetBody(string body) => Body = body;

        public void AddRowPath(string path)
        {
            if (!paths.Contains(path)) paths.Add(path);
        }

        public void AddSource(string column, string source) => sources.Add(new KeyValuePair<string, string>(column, source));

        /// <summary>The row paths joined by commas, the first being the repeated element; null when none is set.</summary>
        internal string RepeatPath() => paths.Count == 0 ? null : string.Join(",", paths);

        /// <summary>The source set for the column, or null.</summary>
        internal string Source(string column)
        {
            foreach (KeyValuePair<string, string> source in sources)
                if (StringUtil.EqualsIgnoreCase(source.Key, column)) return source.Value;
            return null;
        }

        internal IEnumerable<KeyValuePair<string, string>> Sources() => sources;

        /// <summary>Forgets the body, paths and sources, for the next request.</summary>
        internal void Reset()
        {
            paths.Clear();
            sources.Clear();
            Body = null;
        }
    }
}
