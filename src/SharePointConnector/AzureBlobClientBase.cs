using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace SharePointConnector
{
    /// <summary>
    /// Azure Blob Storage client for one container of an account: lists blobs and prefixes, reads
    /// a blob's properties, downloads (a range of) a blob to the listener's transfer events,
    /// uploads whole blobs or blocks and their block list, copies and deletes blobs. Requests are
    /// signed with the account's shared key, or carry a bearer token (Authorization) or a shared
    /// access signature (the SharedAccessSignature option). The endpoint is
    /// https://ACCOUNT.blob + the Endpoint option (".core.windows.net").
    /// </summary>
    internal class AzureBlobClientBase : HttpComponentBase, IDisposable
    {
        private const string Version = "2021-08-06";
        private string account;
        private string accessKey;
        private string authorization;
        /// <summary>
        /// Empty rather than null, so URLs and queries can be built without null checks.
        /// </summary>
        private string container = "";
        private string prefix = "";
        private string delimiter;
        private string marker = "";
        private string range;
        private bool overwrite;
        private byte[] data;
        private Stream uploadStream;
        private readonly ItemList<string> blockIds = new ItemList<string>();
        private FileSource listener;
        private readonly ItemList<string[]> blobs = new ItemList<string[]>();
        private readonly ItemList<string> prefixes = new ItemList<string>();

        // Settings.
        /// <summary>
        /// Sets "Name=Value" or, given a name alone, returns its value; "PrefixCount" and
        /// "Prefix[i]" return the prefixes of the last listing, "StatusLine" the last status line.
        /// </summary>
        public override string Config(string setting)
        {
            if (setting.IndexOf('=') < 0)
            {
                string name = setting.Trim();
                // Only a setting without "=" can read PrefixCount or Prefix[i]. Everything else
                // goes to the base class.
                if (AttributeMatcher.EqualsIgnoreCase(name, "PrefixCount"))
                {
                    return prefixes.GetCount().ToString(CultureInfo.InvariantCulture);
                }
                if (name.StartsWith("Prefix[", StringComparison.OrdinalIgnoreCase))
                {
                    // "Prefix[" is 7 characters, and the trailing "]" is dropped, so "Prefix[2]"
                    // reads index 2. A non-numeric index throws FormatException.
                    return prefixes.Get(int.Parse(name.Substring(7, name.Length - 8), CultureInfo.InvariantCulture));
                }
            }
            return base.Config(setting);
        }

        public void Z(int seconds)
        {
            timeoutSeconds = seconds;
        }

        public void y(string value)
        {
            account = value;
        }

        public void o(string key)
        {
            accessKey = key;
        }

        public void f(string value)
        {
            authorization = value;
        }

        public void h(string value)
        {
            container = value ?? "";
        }

        public void m(string value)
        {
            prefix = value ?? "";
            // A new prefix starts the listing again at its first page.
            marker = "";
        }

        public void p(string value)
        {
            delimiter = value;
        }

        /// <summary>
        /// The marker of the next listing page; empty after the last page.
        /// </summary>
        public string p()
        {
            return marker;
        }

        public void i(string value)
        {
            range = value;
        }

        public void v(bool value)
        {
            overwrite = value;
        }

        public void SetUploadStream(Stream stream)
        {
            uploadStream = stream;
            // Data and upload stream exclude each other. Setting one clears the other.
            data = null;
        }

        public void w(byte[] value)
        {
            data = value;
            uploadStream = null;
        }

        /// <summary>
        /// Adds a block to the block list that f(blob, "") commits.
        /// </summary>
        public void T(string blockId, int kind)
        {
            // Blocks are committed in the order they are added here.
            blockIds.Add(blockId);
        }

        public void T(EventSink target)
        {
            // A target that is not a FileSource leaves no listener, so downloads then have no
            // chunk sink.
            listener = target as FileSource;
        }

        // Events.
        public virtual void WriteLog(int level, string message, string logType)
        {
        }

        /// <summary>
        /// A transfer starts (direction 1 = from the server); the StatusLine option holds the
        /// reply's status line.
        /// </summary>
        public virtual void ReportStatus(int direction)
        {
        }

        /// <summary>
        /// The server's certificate; accept[0] says whether it is trusted.
        /// </summary>
        public virtual void UploadData(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
        {
        }

        // Listing.
        public void w()
        {
            // Delimiter and marker go into the query only when set. Each value is percent-escaped.
            string query = "restype=container&comp=list&prefix=" + Uri.EscapeDataString(prefix) + (AttributeMatcher.IsNullOrEmpty(delimiter) ? "" : "&delimiter=" + Uri.EscapeDataString(delimiter)) + (AttributeMatcher.IsNullOrEmpty(marker) ? "" : "&marker=" + Uri.EscapeDataString(marker));
            XmlDocument reply = new XmlDocument();
            reply.LoadXml(Encoding.UTF8.GetString(Send("GET", "", query, new PropertyDictionary(), null, false)));
            // Clearing happens only after Send returns and the reply parses. A failed request or
            // bad XML leaves the previous page's results in place.
            blobs.Clear();
            prefixes.Clear();
            foreach (XmlNode blob in reply.SelectNodes("/EnumerationResults/Blobs/Blob"))
            {
                // Each entry holds name, creation time, last-modified and content length. A
                // missing element gives "".
                blobs.Add(new string[] { Text(blob, "Name"), Text(blob, "Properties/Creation-Time"), Text(blob, "Properties/Last-Modified"), Text(blob, "Properties/Content-Length") });
            }
            // Prefixes are kept only when the StorePrefixList option is true. Otherwise
            // PrefixCount reads 0 after a listing.
            if (AttributeMatcher.ToBoolean(Option("StorePrefixList"), false))
            {
                foreach (XmlNode blobPrefix in reply.SelectNodes("/EnumerationResults/Blobs/BlobPrefix"))
                {
                    prefixes.Add(Text(blobPrefix, "Name"));
                }
            }
            // A reply without NextMarker leaves the marker empty, so the next w() starts from the
            // first page again.
            marker = Text(reply.DocumentElement, "NextMarker");
        }

        private static string Text(XmlNode node, string path)
        {
            XmlNode found = node.SelectSingleNode(path);
            return found == null ? "" : found.InnerText;
        }

        public int s()
        {
            return blobs.GetCount();
        }

        public string s(int index)
        {
            return blobs.Get(index)[0];
        }

        public string q(int index)
        {
            return blobs.Get(index)[1];
        }

        public string U(int index)
        {
            return blobs.Get(index)[2];
        }

        /// <summary>
        /// The size of a listed blob, or of the blob whose properties ReadProperties() read (index 0).
        /// </summary>
        public long GetSize(int index)
        {
            // Parsed with the invariant culture. A value that is not a whole number throws
            // FormatException.
            return long.Parse(AttributeMatcher.Coalesce(blobs.Get(index)[3], "0"), CultureInfo.InvariantCulture);
        }

        // Blobs.
        /// <summary>
        /// Reads a blob's properties; its size is then GetSize(0).
        /// </summary>
        public void ReadProperties(string blob)
        {
            // The HEAD reply replaces the listing results, so index 0 is this blob afterwards. Its
            // creation time stays empty.
            Send("HEAD", blob, "", new PropertyDictionary(), null, false);
            blobs.Clear();
            blobs.Add(new string[] { blob, "", lastHeaders("last-modified"), lastHeaders("content-length") });
        }

        private PropertyDictionary replyHeaders = new PropertyDictionary();

        private string lastHeaders(string name)
        {
            return (string) replyHeaders.Get(name);
        }

        /// <summary>
        /// Downloads a blob (the range set with i()) to the listener.
        /// </summary>
        public void Download(string blob)
        {
            PropertyDictionary headers = new PropertyDictionary();
            if (!AttributeMatcher.IsNullOrEmpty(range))
            {
                // The range is given without the unit. For example, "0-1023" becomes
                // "bytes=0-1023", the first 1024 bytes. It stays set for later downloads until i()
                // changes it.
                headers.Put("x-ms-range", "bytes=" + range);
            }
            Send("GET", blob, "", headers, null, true);
        }

        /// <summary>
        /// Uploads the data or upload stream as a whole block blob.
        /// </summary>
        public void n(string blob, int kind, long size)
        {
            PropertyDictionary headers = new PropertyDictionary();
            headers.Put("x-ms-blob-type", "BlockBlob");
            if (!overwrite)
            {
                // With overwrite off, the PUT fails when the blob already exists, and Send throws
                // ConnectorException. The header is put before Send because Sign covers
                // If-None-Match.
                headers.Put("If-None-Match", "*");
            }
            Send("PUT", blob, "", headers, Content(), false);
        }

        /// <summary>
        /// Uploads the data as one block of a blob.
        /// </summary>
        public void y(string blob, string blockId)
        {
            Send("PUT", blob, "comp=block&blockid=" + Uri.EscapeDataString(blockId), new PropertyDictionary(), Content(), false);
        }

        /// <summary>
        /// Commits the block list added with T(blockId, kind).
        /// </summary>
        public void f(string blob, string contentType)
        {
            StringBuilder list = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?><BlockList>");
            for (int index = 0; index < blockIds.GetCount(); index++)
            {
                list.Append("<Latest>").Append(blockIds.Get(index)).Append("</Latest>");
            }
            list.Append("</BlockList>");
            PropertyDictionary headers = new PropertyDictionary();
            if (!AttributeMatcher.IsNullOrEmpty(contentType))
            {
                headers.Put("x-ms-blob-content-type", contentType);
            }
            Send("PUT", blob, "comp=blocklist", headers, Encoding.UTF8.GetBytes(list.ToString()), false);
        }

        /// <summary>
        /// Copies a blob of this container to a blob of the target container.
        /// </summary>
        public void C(string source, string target, string targetContainer)
        {
            PropertyDictionary headers = new PropertyDictionary();
            // The source URL is built while container still names the source container.
            headers.Put("x-ms-copy-source", BlobUrl(source));
            string saved = container;
            try
            {
                // Send builds its URL from container, so the field is switched for this one call.
                // The finally restores it even when Send throws.
                container = AttributeMatcher.Coalesce(targetContainer, container);
                Send("PUT", target, "", headers, null, false);
            }
            finally
            {
                container = saved;
            }
        }

        /// <summary>
        /// Breaks any lease on the blob, with the given break period in seconds.
        /// </summary>
        public void D(string blob, int leaseDuration, string leaseId, int breakPeriod)
        {
            PropertyDictionary headers = new PropertyDictionary();
            headers.Put("x-ms-lease-action", "break");
            // The break period is written as invariant decimal seconds.
            headers.Put("x-ms-lease-break-period", breakPeriod.ToString(CultureInfo.InvariantCulture));
            try
            {
                Send("PUT", blob, "comp=lease", headers, null, false);
            }
            catch (ConnectorException ex)
            {
                // Breaking a blob that has no lease therefore succeeds quietly. Any other error is
                // rethrown with its stack trace kept.
                if (!ex.G().Equals("LeaseNotPresentWithLeaseOperation"))
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Deletes a blob and its snapshots.
        /// </summary>
        public void o(string blob, int flags)
        {
            PropertyDictionary headers = new PropertyDictionary();
            // "include" deletes the blob together with all of its snapshots.
            headers.Put("x-ms-delete-snapshots", "include");
            Send("DELETE", blob, "", headers, null, false);
        }

        /// <summary>
        /// Interrupts the transfer in progress.
        /// </summary>
        public void T()
        {
            Interrupt();
        }

        public virtual void Dispose()
        {
            T();
        }

        private byte[] Content()
        {
            if (data != null)
            {
                return data;
            }
            // With neither data nor stream set, the body is an empty array. The stream is read
            // from its current position to its end and is not rewound.
            MemoryStream buffer = new MemoryStream();
            if (uploadStream != null)
            {
                uploadStream.CopyTo(buffer);
            }
            return buffer.ToArray();
        }

        // Requests.
        private string BaseUrl()
        {
            return "https://" + account + ".blob" + AttributeMatcher.Coalesce(Option("Endpoint"), ".core.windows.net");
        }

        private string BlobUrl(string blob)
        {
            // An empty blob name addresses the container itself, as listing needs.
            return BaseUrl() + "/" + container + (AttributeMatcher.IsNullOrEmpty(blob) ? "" : "/" + EncodePath(blob));
        }

        internal static string EncodePath(string path)
        {
            string[] segments = path.Split('/');
            for (int index = 0; index < segments.Length; index++)
            {
                // Segments are escaped one by one, so "/" stays a separator. "a b/c#d" becomes
                // "a%20b/c%23d".
                segments[index] = Uri.EscapeDataString(segments[index]);
            }
            return string.Join("/", segments);
        }

        /// <summary>
        /// "?" and the query with the shared access signature (if any) after it; empty when both are.
        /// </summary>
        internal static string Query(string query, string sas)
        {
            string fullQuery = query;
            if (!AttributeMatcher.IsNullOrEmpty(sas))
            {
                // The SAS's leading "?" is dropped. Query "comp=block" with SAS "?a=1" gives
                // "?comp=block&a=1".
                fullQuery = (AttributeMatcher.IsNullOrEmpty(query) ? "" : query + "&") + sas.TrimStart('?');
            }
            return AttributeMatcher.IsNullOrEmpty(fullQuery) ? "" : "?" + fullQuery;
        }

        private byte[] Send(string method, string blob, string query, PropertyDictionary headers, byte[] body, bool toListener)
        {
            string sas = Option("SharedAccessSignature");
            string url = BlobUrl(blob) + Query(query, sas);
            // Both headers are added before signing because Sign includes every x-ms- header. The
            // date is RFC 1123 ("R") in UTC.
            headers.Put("x-ms-version", Version);
            headers.Put("x-ms-date", DateTime.UtcNow.ToString("R", CultureInfo.InvariantCulture));
            // An Authorization value wins. A shared key is used only without a SAS. With a SAS
            // alone, no Authorization header is sent.
            if (!AttributeMatcher.IsNullOrEmpty(authorization))
            {
                headers.Put("Authorization", authorization);
            }
            else if (!AttributeMatcher.IsNullOrEmpty(accessKey) && AttributeMatcher.IsNullOrEmpty(sas))
            {
                headers.Put("Authorization", "SharedKey " + account + ":" + Sign(account, accessKey, method, new Uri(url), headers, body == null ? 0 : body.Length));
            }
            HttpRequest request = NewRequest(url, headers);
            request.SetServerCert(AttributeMatcher.ToBoolean(Option("AcceptAnyServerCert"), false) ? "*" : serverCert);
            Relay relay = new Relay(toListener ? listener as IChunkSink : null, UploadData, WriteLog, ReportStatus, line => Config("StatusLine=" + line));
            HttpCall call = new HttpCall(request);
            Run(call, relay, method, body);
            // Reply headers are kept even when the request then fails.
            replyHeaders = call.GetHeaders();
            byte[] reply = relay.Reply.ToArray();
            // A Z() of 300 or more throws ConnectorException. Its code is the x-ms-error-code
            // header, or Z() as text when that header is absent.
            if (call.Z() >= 300)
            {
                string code = AttributeMatcher.Coalesce((string) replyHeaders.Get("x-ms-error-code"), call.Z().ToString(CultureInfo.InvariantCulture));
                string message = "HTTP protocol error. " + call.Z();
                // An error body that is empty or not XML leaves the message without detail.
                try
                {
                    XmlDocument error = new XmlDocument();
                    error.LoadXml(Encoding.UTF8.GetString(reply));
                    message = message + " - " + Text(error.DocumentElement, "Message");
                }
                catch (Exception)
                {
                }
                throw new ConnectorException(code, message);
            }
            return reply;
        }

        /// <summary>
        /// The shared key signature of a request (Blob and File services, version 2009-09-19 and
        /// later).
        /// </summary>
        internal static string Sign(string account, string accessKey, string method, Uri uri, PropertyDictionary headers, int length)
        {
            StringBuilder text = new StringBuilder(method).Append('\n');
            text.Append(Header(headers, "Content-Encoding")).Append('\n');
            text.Append(Header(headers, "Content-Language")).Append('\n');
            // A length of 0 is written as an empty line, not "0".
            text.Append(length > 0 ? length.ToString(CultureInfo.InvariantCulture) : "").Append('\n');
            text.Append(Header(headers, "Content-MD5")).Append('\n');
            text.Append(Header(headers, "Content-Type")).Append('\n');
            // The Date line stays empty. The request time goes in through x-ms-date among the
            // canonical headers.
            text.Append('\n');
            text.Append(Header(headers, "If-Modified-Since")).Append('\n');
            text.Append(Header(headers, "If-Match")).Append('\n');
            text.Append(Header(headers, "If-None-Match")).Append('\n');
            text.Append(Header(headers, "If-Unmodified-Since")).Append('\n');
            text.Append(Header(headers, "Range")).Append('\n');
            // Header names are lower-cased and sorted ordinally, and values are trimmed. Names
            // differing only in case collapse into one entry.
            System.Collections.Generic.SortedDictionary<string, string> msHeaders = new System.Collections.Generic.SortedDictionary<string, string>(StringComparer.Ordinal);
            IDataValueProvider names = headers.GetKeys();
            while (names.HasValue())
            {
                string name = (string) names.GetValue();
                if (name.StartsWith("x-ms-", StringComparison.OrdinalIgnoreCase))
                {
                    msHeaders[name.ToLowerInvariant()] = ((string) headers.Get(name)).Trim();
                }
            }
            foreach (System.Collections.Generic.KeyValuePair<string, string> header in msHeaders)
            {
                text.Append(header.Key).Append(':').Append(header.Value).Append('\n');
            }
            // AbsolutePath keeps its escaping, so the resource reads like "/acct/container/a%20b".
            text.Append('/').Append(account).Append(uri.AbsolutePath);
            System.Collections.Generic.SortedDictionary<string, string> parameters = new System.Collections.Generic.SortedDictionary<string, string>(StringComparer.Ordinal);
            foreach (string pair in uri.Query.TrimStart('?').Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                // Parameter names are unescaped and lower-cased, and repeated names join their
                // values with commas. "restype=container&comp=list" gives the lines "comp:list"
                // then "restype:container".
                string name = Uri.UnescapeDataString(equals < 0 ? pair : pair.Substring(0, equals)).ToLowerInvariant();
                string value = equals < 0 ? "" : Uri.UnescapeDataString(pair.Substring(equals + 1));
                parameters[name] = parameters.ContainsKey(name) ? parameters[name] + "," + value : value;
            }
            foreach (System.Collections.Generic.KeyValuePair<string, string> parameter in parameters)
            {
                text.Append('\n').Append(parameter.Key).Append(':').Append(parameter.Value);
            }
            // The access key must be base64. Anything else throws FormatException.
            using (HMACSHA256 hmac = new HMACSHA256(Convert.FromBase64String(accessKey)))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(text.ToString())));
            }
        }

        private static string Header(PropertyDictionary headers, string name)
        {
            // Header names are matched ignoring case. An absent header gives "", so its line stays
            // empty.
            IDataValueProvider names = headers.GetKeys();
            while (names.HasValue())
            {
                string candidate = (string) names.GetValue();
                if (AttributeMatcher.EqualsIgnoreCase(candidate, name))
                {
                    return (string) headers.Get(candidate);
                }
            }
            return "";
        }
    }
}
