using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace SharePointConnector
{
    /// <summary>
    /// S3 client: gets, puts, copies, deletes and lists the objects of one bucket, and uploads in
    /// parts, with AWS Signature Version 4. The endpoint is the URL option when it is set (path
    /// style), else that of the service provider (0 Amazon, 3 Wasabi, 8 Oracle, 255 the URL). A
    /// download raises its transfer events to the listener; an error reply raises a
    /// ConnectorException with the S3 error code and message.
    /// </summary>
    internal class S3ConnectionBase : HttpComponentBase, IDisposable
    {
        private string accessKey;
        private string secretKey;
        private string bucket;
        private int serviceProvider;
        private bool useSsl = true;
        private bool virtualHosting = true;
        private string encryptionPassword;
        private string otherHeaders = "";
        private string range;
        private int accessPolicy = 4;
        private int followRedirects;
        private string prefix = "";
        private string marker = "";
        private string contentType;
        private byte[] objectData;
        private Stream objectStream;
        private string localHost;
        private HttpHandlerBase listener;
        private readonly ItemList<string> objectNames = new ItemList<string>();
        private readonly ItemList<string> objectModified = new ItemList<string>();
        private PropertyDictionary replyHeaders = new PropertyDictionary();
        /// <summary>
        /// Static and locked, so ETags recorded by one instance can be used to complete the upload
        /// in another instance in the same process. The table is keyed by upload ID, then part
        /// number.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, System.Collections.Generic.SortedDictionary<int, string>> uploadedParts = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.SortedDictionary<int, string>>();

        public S3ConnectionBase()
        {
        }

        public S3ConnectionBase(HttpHandlerBase listener)
        {
            this.listener = listener;
        }


        // Settings.
        public void y(string value)
        {
            accessKey = value;
        }

        public void SetSecretKey(string value)
        {
            secretKey = value;
        }

        public void o(string value)
        {
            bucket = value;
        }

        public void SetServiceProvider(int provider)
        {
            serviceProvider = provider;
        }

        public void SetUseSsl(bool value)
        {
            useSsl = value;
        }

        public void SetVirtualHosting(bool value)
        {
            virtualHosting = value;
        }

        public void SetRegion(string region)
        {
            AddOption("Region=" + region);
        }

        public void SetEncryptionPassword(string password)
        {
            encryptionPassword = password;
        }

        public string e()
        {
            return otherHeaders;
        }

        /// <summary>
        /// The local address to bind (kept as given).
        /// </summary>
        public void e(string address)
        {
            localHost = address;
        }

        public void SetOtherHeaders(string headers)
        {
            otherHeaders = headers ?? "";
        }

        public void SetTimeout(int seconds)
        {
            timeoutSeconds = seconds;
        }

        public void SetRange(string value)
        {
            range = value;
        }

        /// <summary>
        /// A new prefix restarts paging and clears the names already listed.
        /// </summary>
        public void U(string value)
        {
            prefix = value ?? "";
            marker = "";
            objectNames.Clear();
            objectModified.Clear();
        }

        public void T(string value)
        {
            contentType = value;
        }

        /// <summary>
        /// The byte array and the stream exclude each other. Setting one clears the other.
        /// </summary>
        public void p(byte[] data)
        {
            objectData = data;
            objectStream = null;
        }

        public void SetObjectStream(Stream stream)
        {
            objectStream = stream;
            objectData = null;
        }

        public void D(HttpHandlerBase value)
        {
            listener = value;
        }

        /// <summary>
        /// The canned ACL of uploaded objects: 0 private, 1 public-read, 2 public-read-write,
        /// 3 authenticated-read, 4 the bucket's default.
        /// </summary>
        public void f(int policy)
        {
            accessPolicy = policy;
        }

        /// <summary>
        /// Whether redirects are followed (0 never, otherwise always).
        /// </summary>
        public void J(int value)
        {
            followRedirects = value;
        }

        // Firewall, proxy and TLS.
        public int v()
        {
            return firewallType;
        }

        /// <summary>
        /// Forgets the proxy settings.
        /// </summary>
        public void ClearProxy()
        {
            proxyServer = null;
            proxyPort = 0;
            proxyUser = null;
            proxyPassword = null;
        }

        public void SetProxyHost(string host)
        {
            proxyServer = host;
        }

        public void SetProxyPort(int port)
        {
            proxyPort = port;
        }

        // Events.
        /// <summary>
        /// A log line of the component.
        /// </summary>
        public virtual void WriteMessage(int level, string message, string logType)
        {
        }

        /// <summary>
        /// The server's certificate; accept[0] says whether it is trusted.
        /// </summary>
        public virtual void WriteData(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
        {
        }

        // Operations.
        /// <summary>
        /// Downloads an object; its data goes to the listener.
        /// </summary>
        public void GetObject(string key)
        {
            PropertyDictionary headers = new PropertyDictionary();
            if (!AttributeMatcher.IsNullOrEmpty(range))
            {
                // A bare range such as "0-99" is sent as "bytes=0-99".
                headers.Put("Range", range.StartsWith("bytes=") ? range : "bytes=" + range);
            }
            Send("GET", key, "", headers, null, listener as FileSource);
        }

        /// <summary>
        /// Lists the next page of the objects under the prefix; GetMarker() is empty after the last page.
        /// </summary>
        public void ListObjects()
        {
            string query = "prefix=" + Encode(prefix, false) + (AttributeMatcher.IsNullOrEmpty(marker) ? "" : "&marker=" + Encode(marker, false));
            XmlDocument reply = Xml(Send("GET", "", query, new PropertyDictionary(), null, null));
            XmlNamespaceManager names = Names(reply);
            string last = null;
            foreach (XmlNode item in reply.SelectNodes("/s3:ListBucketResult/s3:Contents", names))
            {
                last = item.SelectSingleNode("s3:Key", names).InnerText;
                objectNames.Add(last);
                XmlNode modified = item.SelectSingleNode("s3:LastModified", names);
                objectModified.Add(modified == null ? "" : modified.InnerText);
            }
            XmlNode truncated = reply.SelectSingleNode("/s3:ListBucketResult/s3:IsTruncated", names);
            XmlNode next = reply.SelectSingleNode("/s3:ListBucketResult/s3:NextMarker", names);
            // A truncated page continues from NextMarker, else from this page's last key. Anything
            // else leaves the marker empty, which ends the paging. Names accumulate across pages
            // until U() is called.
            marker = truncated != null && truncated.InnerText.Equals("true") ? (next != null ? next.InnerText : last) : "";
        }

        public string GetMarker()
        {
            return marker;
        }

        public int r()
        {
            return objectNames.GetCount();
        }

        public string GetObjectName(int index)
        {
            return objectNames.Get(index);
        }

        public string Z(int index)
        {
            return objectModified.Get(index);
        }

        public void DeleteObject(string key)
        {
            Send("DELETE", key, "", new PropertyDictionary(), null, null);
        }

        public void q(string sourceKey, string targetBucket, string targetKey)
        {
            PropertyDictionary headers = new PropertyDictionary();
            // The copy source is always in the current bucket. Only the target may switch bucket,
            // and finally restores it even when the request throws.
            headers.Put("x-amz-copy-source", "/" + bucket + "/" + Encode(sourceKey, true));
            string saved = bucket;
            try
            {
                // An empty target bucket copies within the same bucket.
                bucket = AttributeMatcher.Coalesce(targetBucket, bucket);
                Send("PUT", targetKey, "", headers, null, null);
            }
            finally
            {
                bucket = saved;
            }
        }

        public void No(string key)
        {
            Send("PUT", key, "", ContentHeaders(), Content(), null);
        }

        public string StartMultipartUpload(string key)
        {
            // ACL, content type and encryption headers go only on the initiate request, not on
            // each part.
            XmlDocument reply = Xml(Send("POST", key, "uploads", ContentHeaders(), new byte[0], null));
            return reply.SelectSingleNode("/s3:InitiateMultipartUploadResult/s3:UploadId", Names(reply)).InnerText;
        }

        public void s(string key, int partNumber, string uploadId)
        {
            Send("PUT", key, "partNumber=" + partNumber + "&uploadId=" + Encode(uploadId, false), new PropertyDictionary(), Content(), null);
            lock (uploadedParts)
            {
                if (!uploadedParts.ContainsKey(uploadId))
                {
                    uploadedParts[uploadId] = new System.Collections.Generic.SortedDictionary<int, string>();
                }
                // Uploading the same part number again replaces its ETag.
                uploadedParts[uploadId][partNumber] = (string) replyHeaders.Get("etag");
            }
        }

        /// <summary>
        /// Completes a multipart upload with the parts uploaded in this process, else with those
        /// the server lists for it.
        /// </summary>
        public void D(string key, string uploadId)
        {
            System.Collections.Generic.SortedDictionary<int, string> parts;
            lock (uploadedParts)
            {
                uploadedParts.TryGetValue(uploadId, out parts);
                // The entry is removed before completing. A failed completion is therefore retried
                // from the server's own part list.
                uploadedParts.Remove(uploadId);
            }
            if (parts == null)
            {
                parts = new System.Collections.Generic.SortedDictionary<int, string>();
                XmlDocument listed = Xml(Send("GET", key, "uploadId=" + Encode(uploadId, false), new PropertyDictionary(), null, null));
                XmlNamespaceManager names = Names(listed);
                // Only the parts returned in this one ListParts reply are used.
                foreach (XmlNode part in listed.SelectNodes("/s3:ListPartsResult/s3:Part", names))
                {
                    parts[int.Parse(part.SelectSingleNode("s3:PartNumber", names).InnerText, CultureInfo.InvariantCulture)] = part.SelectSingleNode("s3:ETag", names).InnerText;
                }
            }
            StringBuilder body = new StringBuilder("<CompleteMultipartUpload>");
            // SortedDictionary yields parts in ascending number, the order completion requires.
            // ETags are XML-escaped because they usually carry quote characters.
            foreach (System.Collections.Generic.KeyValuePair<int, string> part in parts)
            {
                body.Append("<Part><PartNumber>").Append(part.Key).Append("</PartNumber><ETag>").Append(SecurityElementEscape(part.Value)).Append("</ETag></Part>");
            }
            body.Append("</CompleteMultipartUpload>");
            Send("POST", key, "uploadId=" + Encode(uploadId, false), new PropertyDictionary(), Encoding.UTF8.GetBytes(body.ToString()), null);
        }

        /// <summary>
        /// Interrupts the transfer in progress.
        /// </summary>
        public void InterruptTransfer()
        {
            Interrupt();
        }

        /// <summary>
        /// Drops the references without closing the stream, which stays the caller's to close.
        /// </summary>
        public virtual void Dispose()
        {
            InterruptTransfer();
            objectData = null;
            objectStream = null;
        }

        private PropertyDictionary ContentHeaders()
        {
            PropertyDictionary headers = new PropertyDictionary();
            string[] acls = new string[] { "private", "public-read", "public-read-write", "authenticated-read" };
            // Policy 4, or any value outside 0..3, sends no x-amz-acl header, so the bucket's
            // default applies.
            if (accessPolicy >= 0 && accessPolicy < acls.Length)
            {
                headers.Put("x-amz-acl", acls[accessPolicy]);
            }
            if (!AttributeMatcher.IsNullOrEmpty(contentType))
            {
                headers.Put("Content-Type", contentType);
            }
            if (AttributeMatcher.ToBoolean(Option("UseServerSideEncryption"), false))
            {
                headers.Put("x-amz-server-side-encryption", "AES256");
            }
            return headers;
        }

        private byte[] Content()
        {
            // A byte array wins over a stream. The stream is read from its current position and is
            // not rewound, so a second call gets only what remains. With neither set, the body is
            // empty.
            if (objectData != null)
            {
                return objectData;
            }
            MemoryStream buffer = new MemoryStream();
            if (objectStream != null)
            {
                objectStream.CopyTo(buffer);
            }
            return buffer.ToArray();
        }

        private static string SecurityElementEscape(string text)
        {
            return System.Security.SecurityElement.Escape(text);
        }

        private static XmlDocument Xml(byte[] reply)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(Encoding.UTF8.GetString(reply));
            return document;
        }

        private static XmlNamespaceManager Names(XmlDocument document)
        {
            XmlNamespaceManager names = new XmlNamespaceManager(document.NameTable);
            // The namespace is taken from the root element, so these queries match whether or not
            // the reply declares the S3 namespace.
            names.AddNamespace("s3", document.DocumentElement.NamespaceURI);
            return names;
        }

        // Requests.
        private string Region()
        {
            // With no Region option every request is built and signed for us-east-1.
            return AttributeMatcher.Coalesce(Option("Region"), "us-east-1");
        }

        /// <summary>
        /// Base URL and whether the bucket goes into the host name.
        /// </summary>
        private string Endpoint(out bool bucketInHost)
        {
            string url = Option("URL");
            bucketInHost = false;
            if (!AttributeMatcher.IsNullOrEmpty(url))
            {
                // The URL option overrides the provider and SSL settings. Its trailing slashes are
                // trimmed so the path's leading '/' is not doubled.
                return url.TrimEnd('/');
            }
            string scheme = useSsl ? "https://" : "http://";
            if (serviceProvider == 3)
            {
                return scheme + "s3." + Region() + ".wasabisys.com";
            }
            // Providers 7 and 8 build the same host, from the OracleNamespace option and the
            // region.
            if (serviceProvider == 7 || serviceProvider == 8)
            {
                return scheme + Option("OracleNamespace") + ".compat.objectstorage." + Region() + ".oraclecloud.com";
            }
            // The bucket moves into the host name only for the default host, with virtual hosting
            // on and a bucket name that has no dot. Otherwise it stays in the path.
            bucketInHost = virtualHosting && !AttributeMatcher.IsNullOrEmpty(bucket) && bucket.IndexOf('.') < 0;
            return scheme + (bucketInHost ? bucket + "." : "") + "s3." + Region() + ".amazonaws.com";
        }

        private byte[] Send(string method, string key, string query, PropertyDictionary headers, byte[] body, FileSource target)
        {
            bool bucketInHost;
            string endpoint = Endpoint(out bucketInHost);
            // Path style puts the bucket first, e.g. bucket "docs" and key "a b.txt" give
            // "/docs/a%20b.txt". An empty key gives "/docs/" for path style and "/" when the
            // bucket is in the host.
            string path = (bucketInHost ? "" : "/" + bucket) + "/" + Encode(key ?? "", true);
            if (!bucketInHost && AttributeMatcher.IsNullOrEmpty(key))
            {
                path = "/" + bucket + "/";
            }
            string url = endpoint + path + (AttributeMatcher.IsNullOrEmpty(query) ? "" : "?" + query);
            // Each "Name: value" line is put after the operation's own headers, before signing, so
            // its x-amz-* entries are signed too. Lines with no colon, or with the colon first,
            // are skipped.
            foreach (string line in otherHeaders.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                {
                    headers.Put(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
                }
            }
            Sign(method, new Uri(url), query, headers, body ?? new byte[0]);
            HttpRequest request = NewRequest(url, headers);
            if (AttributeMatcher.ToBoolean(Option("AcceptAnyServerCert"), false))
            {
                request.SetServerCert("*");
            }
            else if (!AttributeMatcher.IsNullOrEmpty(serverCert))
            {
                request.SetServerCert(serverCert);
            }
            request.SetClientCertSubject(clientCertSubject);
            request.SetClientCertType(clientCertType);
            if (!AttributeMatcher.IsNullOrEmpty(Option("UserAgent")))
            {
                request.SetUserAgent(Option("UserAgent"));
            }
            Relay relay = new Relay(target as IChunkSink, WriteData, WriteMessage);
            // Redirects are followed when either J() or the FollowRedirects option is nonzero.
            HttpCall call = new HttpCall(request, followRedirects != 0 || AttributeMatcher.ParseInt(Option("FollowRedirects"), 0) != 0);
            Run(call, relay, method, body);
            // The headers are kept before the status check, so s() reads the ETag of this reply. A
            // failed call still replaces the previous headers.
            replyHeaders = call.GetHeaders();
            byte[] reply = relay.Reply.ToArray();
            // Any status of 300 or more throws. Unless the body parses as an un-namespaced S3
            // <Error>, the code stays the status number and the message stays "HTTP " plus that
            // number. Parse failures are swallowed so that this fallback survives.
            if (call.Z() >= 300)
            {
                string code = call.Z().ToString(CultureInfo.InvariantCulture);
                string message = "HTTP " + code;
                try
                {
                    XmlDocument error = Xml(reply);
                    code = error.SelectSingleNode("/Error/Code").InnerText;
                    message = error.SelectSingleNode("/Error/Message").InnerText;
                }
                catch (Exception)
                {
                }
                throw new ConnectorException(code, message);
            }
            return reply;
        }

        /// <summary>
        /// Adds x-amz-date, x-amz-content-sha256 and any session token before the canonical headers
        /// are built, so those three are signed. Authorization is put last, so it is never part of
        /// what it signs.
        /// </summary>
        private void Sign(string method, Uri uri, string query, PropertyDictionary headers, byte[] body)
        {
            DateTime now = DateTime.UtcNow;
            string date = now.ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture);
            // The credential scope and the first HMAC use the yyyyMMdd part of the timestamp, so
            // both must come from the same instant.
            string day = date.Substring(0, 8);
            string payloadHash = Hex(SHA256(body));
            headers.Put("x-amz-date", date);
            headers.Put("x-amz-content-sha256", payloadHash);
            if (!AttributeMatcher.IsNullOrEmpty(Option("SessionToken")))
            {
                headers.Put("x-amz-security-token", Option("SessionToken"));
            }
            // With no access key the request goes out unsigned, but it still carries the date and
            // payload-hash headers.
            if (AttributeMatcher.IsNullOrEmpty(accessKey))
            {
                return;
            }
            System.Collections.Generic.SortedDictionary<string, string> canonical = new System.Collections.Generic.SortedDictionary<string, string>(StringComparer.Ordinal);
            // The host is signed with its port unless the port is the scheme's default, e.g.
            // "example:9000" but plain "example" on 443 over https.
            canonical["host"] = uri.IsDefaultPort ? uri.Host : uri.Host + ":" + uri.Port;
            IDataValueProvider names = headers.GetKeys();
            while (names.HasValue())
            {
                string name = (string) names.GetValue();
                string lower = name.ToLowerInvariant();
                // Only host, x-amz-*, content-type and range are signed. Other headers, including
                // those from SetOtherHeaders, can vary without breaking the signature.
                if (lower.StartsWith("x-amz-") || lower.Equals("content-type") || lower.Equals("range"))
                {
                    canonical[lower] = ((string) headers.Get(name)).Trim();
                }
            }
            StringBuilder headerText = new StringBuilder();
            foreach (System.Collections.Generic.KeyValuePair<string, string> header in canonical)
            {
                headerText.Append(header.Key).Append(':').Append(header.Value).Append('\n');
            }
            string signedHeaders = string.Join(";", new System.Collections.Generic.List<string>(canonical.Keys).ToArray());
            string canonicalRequest = method + "\n" + uri.AbsolutePath + "\n" + CanonicalQuery(query) + "\n" + headerText + "\n" + signedHeaders + "\n" + payloadHash;
            string scope = day + "/" + Region() + "/s3/aws4_request";
            string toSign = "AWS4-HMAC-SHA256\n" + date + "\n" + scope + "\n" + Hex(SHA256(Encoding.UTF8.GetBytes(canonicalRequest)));
            // The key chain runs in a fixed order: "AWS4"+secret, then day, region, "s3" and
            // "aws4_request". The region must match the one in the scope, or S3 rejects the
            // signature.
            byte[] signingKey = Hmac(Hmac(Hmac(Hmac(Encoding.UTF8.GetBytes("AWS4" + secretKey), day), Region()), "s3"), "aws4_request");
            headers.Put("Authorization", "AWS4-HMAC-SHA256 Credential=" + accessKey + "/" + scope + ", SignedHeaders=" + signedHeaders + ", Signature=" + Hex(Hmac(signingKey, toSign)));
        }

        /// <summary>
        /// SigV4 needs the query pairs in ordinal order, and a bare flag needs a trailing '='. So
        /// "uploads" signs as "uploads=", and "uploadId=x&amp;partNumber=2" signs as
        /// "partNumber=2&amp;uploadId=x". Values arrive already encoded by Encode, so they are not
        /// encoded again here.
        /// </summary>
        private static string CanonicalQuery(string query)
        {
            if (AttributeMatcher.IsNullOrEmpty(query))
            {
                return "";
            }
            System.Collections.Generic.List<string> pairs = new System.Collections.Generic.List<string>();
            foreach (string pair in query.Split('&'))
            {
                pairs.Add(pair.IndexOf('=') < 0 ? pair + "=" : pair);
            }
            pairs.Sort(StringComparer.Ordinal);
            return string.Join("&", pairs.ToArray());
        }

        /// <summary>
        /// Percent-encodes as S3 signs it (unreserved characters kept; '/' kept in keys).
        /// </summary>
        private static string Encode(string value, bool keepSlash)
        {
            StringBuilder text = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(value ?? ""))
            {
                char c = (char) b;
                if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.' || c == '~' || (keepSlash && c == '/'))
                {
                    text.Append(c);
                }
                else
                {
                    text.Append('%').Append(b.ToString("X2"));
                }
            }
            return text.ToString();
        }

        private static byte[] SHA256(byte[] data)
        {
            using (SHA256 sha = System.Security.Cryptography.SHA256.Create())
            {
                return sha.ComputeHash(data);
            }
        }

        private static byte[] Hmac(byte[] key, string data)
        {
            using (HMACSHA256 hmac = new HMACSHA256(key))
            {
                return hmac.ComputeHash(Encoding.UTF8.GetBytes(data));
            }
        }

        private static string Hex(byte[] data)
        {
            StringBuilder text = new StringBuilder();
            foreach (byte b in data)
            {
                text.Append(b.ToString("x2"));
            }
            return text.ToString();
        }
    }
}
