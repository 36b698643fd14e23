using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using SharePointConnector;
using XmlElement = System.Xml.XmlElement;
using StreamReader = System.IO.StreamReader;

namespace SharePointActions
{
    /// <summary>
    /// What the SharePoint clients share: the connection settings, "name=value" configuration,
    /// SOAP calls to the site's _vti_bin services and plain HTTP calls, the result rows read from a
    /// response at the root path, and the last request and response for the log. A row read while
    /// the callback is an IResultWriter is put into the procedure's output table and written.
    /// </summary>
    internal abstract class SPClient
    {
        protected const string ListsNamespace = "http://schemas.microsoft.com/sharepoint/soap/";
        private readonly ValueTable config = new ValueTable();
        private readonly ValueTable results = new ValueTable();
        protected object callback;
        protected IDataProcedure proc;
        private IDataTable settings = new ValueTable();
        private string targetUrl = "";
        private string rootXPath;
        private string lastRequest = "";
        private string lastResponse = "";

        protected SPClient(object callback)
        {
            this.callback = callback;
        }

        /// <summary>
        /// "Name=Value" sets a setting and returns ""; a bare name returns the setting's value.
        /// </summary>
        public string Config(string setting)
        {
            int equals = setting.IndexOf('=');
            if (equals < 0)
            {
                // An unset name gives "" rather than null, so IsSet reads an unset flag as false.
                return config.GetValue(setting.Trim()) ?? "";
            }
            // Only the first '=' splits, so "Filter=a=b" stores "a=b" under "Filter"; name and
            // value are both trimmed.
            config.Put(setting.Substring(0, equals).Trim(), setting.Substring(equals + 1).Trim());
            return "";
        }

        public void SetCallback(object callback)
        {
            this.callback = callback;
        }

        public void SetRootXPath(string path)
        {
            rootXPath = path;
        }

        /// <summary>
        /// The site the requests go to; empty means the connection's URL.
        /// </summary>
        public void SetTargetUrl(string url)
        {
            targetUrl = url ?? "";
        }

        public ValueTable Results
        {
            get { return results; }
        }

        internal void Load(IDataProcedure proc, SharePointConnection connection)
        {
            this.proc = proc;
            if (connection != null)
            {
                settings = connection.GetConnection();
            }
        }

        internal string GetLastRequest()
        {
            return lastRequest;
        }

        internal string GetLastResponse()
        {
            return lastResponse;
        }

        protected bool IsSet(string name)
        {
            return Utils.ParseBool(Config(name), false);
        }

        protected string GetSiteUrl()
        {
            // A target URL set on the client wins over the connection's URL.
            string url = Utils.IsNullOrEmpty(targetUrl) ? settings.GetValue("URL") : targetUrl;
            if (Utils.IsNullOrEmpty(url))
            {
                throw new EvdeFenSharePointException(0, "The SharePoint URL is not set.");
            }
            return url.TrimEnd('/');
        }

        protected static string Escape(string value)
        {
            return Utils.XmlEncode(value ?? "");
        }

        protected static string Element(string name, string text)
        {
            return "<" + name + ">" + Escape(text) + "</" + name + ">";
        }

        /// <summary>
        /// Calls a method of a _vti_bin service; the body holds the method's parameter elements.
        /// A SOAP fault becomes error 909 with SharePoint's error text.
        /// </summary>
        protected XmlDocument CallSoap(string service, string ns, string method, string body)
        {
            // The method element declares the service namespace as the default, so the parameter
            // elements in body inherit it and must carry no prefix.
            string envelope = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><"
                + method + " xmlns=\"" + ns + "\">" + body + "</" + method + "></soap:Body></soap:Envelope>";
            int status;
            string text;
            try
            {
                // The SOAP action is the namespace followed by the method, such as ListsNamespace
                // + "AddList".
                text = Send("POST", GetSiteUrl() + "/_vti_bin/" + service, Encoding.UTF8.GetBytes(envelope), "text/xml; charset=utf-8", ns + method, out status, null);
            }
            catch (EvdeFenSharePointException e)
            {
                // Send stores an error answer's body in lastResponse before throwing. When that
                // body is not XML, the status error is rethrown unchanged.
                XmlDocument fault = ParseXml(lastResponse, false);
                if (fault == null)
                {
                    throw;
                }
                // SharePoint's own errorstring is preferred over the generic faultstring. The
                // status message is used when neither is present.
                string message = FindText(fault, "errorstring") ?? FindText(fault, "faultstring") ?? e.Message;
                if (message.Contains("Guid should contain 32 digits with 4 dashes (xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx)."))
                {
                    message += "  Please check the list name.";
                }
                throw new EvdeFenSharePointException(909, message);
            }
            return ParseXml(text, true);
        }

        /// <summary>
        /// Sends one HTTP request with the connection's credentials; a status of 400 or more is
        /// an error carrying that status. The answer goes to the file when one is given.
        /// </summary>
        protected string Send(string method, string url, byte[] body, string contentType, string soapAction, out int status, string toFile)
        {
            // lastResponse is reset at once, so a request that fails before reading never shows
            // the previous answer.
            lastRequest = method + " " + url;
            lastResponse = "";
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            // The Timeout setting is in seconds and defaults to 60; for example, 60 becomes 60000
            // ms.
            request.Timeout = Utils.ParseInt(settings.GetValue("Timeout"), 60) * 1000;
            // A bearer token takes precedence over user and password. A missing password still
            // sends "user:" in UTF-8 Basic form.
            string token = settings.GetValue("OAuthAccessToken");
            if (!Utils.IsNullOrEmpty(token))
            {
                request.Headers["Authorization"] = "Bearer " + token;
            }
            else if (!Utils.IsNullOrEmpty(settings.GetValue("User")))
            {
                request.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(settings.GetValue("User") + ":" + (settings.GetValue("Password") ?? "")));
            }
            if (!Utils.IsNullOrEmpty(Config("HttpCookies")))
            {
                request.Headers["Cookie"] = Config("HttpCookies");
            }
            if (soapAction != null)
            {
                // The SOAP action header value goes in double quotes.
                request.Headers["SOAPAction"] = "\"" + soapAction + "\"";
            }
            if (body != null)
            {
                request.ContentType = contentType;
                // The length is set before the request stream is opened, because the body is
                // written in one piece.
                request.ContentLength = body.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
            }
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e)
            {
                // An HTTP error status also arrives as a WebException that still carries the
                // response. Its body is read so the fault text is available. Only failures without
                // any response become ProviderException.
                response = e.Response as HttpWebResponse;
                if (response == null)
                {
                    throw new ProviderException(e);
                }
            }
            using (response)
            {
                status = (int)response.StatusCode;
                using (Stream stream = response.GetResponseStream())
                {
                    // Only a successful answer is written to the file. An error body is read as
                    // text so the error below can carry it.
                    if (toFile != null && status < 400)
                    {
                        using (FileStream file = File.Create(toFile))
                        {
                            stream.CopyTo(file);
                        }
                        // After a file download the return value is "" and lastResponse stays "".
                        return "";
                    }
                    lastResponse = new StreamReader(stream, Encoding.UTF8).ReadToEnd();
                }
            }
            // This check comes after the body is read, so lastResponse holds the server's error
            // text when the exception is thrown.
            if (status >= 400)
            {
                throw new EvdeFenSharePointException(status, "The server answered " + status + " to " + lastRequest + ".");
            }
            return lastResponse;
        }

        /// <summary>
        /// With required false, text that is not XML yields null instead of error 910.
        /// </summary>
        private static XmlDocument ParseXml(string text, bool required)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(text);
                return doc;
            }
            catch (XmlException)
            {
                if (required)
                {
                    throw new EvdeFenSharePointException(910, "The response did not contain valid XML.");
                }
                return null;
            }
        }

        /// <summary>
        /// The search is depth first and returns the first element in document order whose local
        /// name matches, ignoring case. Prefixes therefore don't matter, and node itself is never
        /// compared. It returns null when nothing matches.
        /// </summary>
        protected static string FindText(XmlNode node, string localName)
        {
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.NodeType != XmlNodeType.Element)
                {
                    continue;
                }
                if (Utils.EqualsIgnoreCase(child.LocalName, localName))
                {
                    return child.InnerText;
                }
                string found = FindText(child, localName);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Reads the rows at the root path (the one set, else the given default): a path of
        /// element names, prefixes ignored, "*" for any element; a trailing "*" only says that
        /// the row's attributes and children are its columns. Each row's columns are its
        /// attributes and, for each child element, the child's attributes and its text.
        /// </summary>
        protected void ReadRows(XmlDocument doc, string defaultPath)
        {
            // Every read replaces the previous rows, so Results only holds the last call's answer.
            results.Clear();
            // Empty parts are dropped, so a leading or trailing '/' changes nothing.
            string[] parts = (rootXPath ?? defaultPath).Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            int count = parts.Length > 0 && parts[parts.Length - 1] == "*" ? parts.Length - 1 : parts.Length;
            System.Collections.Generic.List<XmlElement> current = new System.Collections.Generic.List<XmlElement>();
            current.Add(doc.DocumentElement);
            for (int index = 0; index < count; index++)
            {
                // A prefix is cut off: "soap:Body" becomes "Body".
                string name = parts[index].Substring(parts[index].IndexOf(':') + 1);
                System.Collections.Generic.List<XmlElement> next = new System.Collections.Generic.List<XmlElement>();
                foreach (XmlElement element in current)
                {
                    // The first part is matched against the document element itself, not against
                    // its children.
                    if (index == 0)
                    {
                        if (name == "*" || Utils.EqualsIgnoreCase(element.LocalName, name))
                        {
                            next.Add(element);
                        }
                        continue;
                    }
                    foreach (XmlNode child in element.ChildNodes)
                    {
                        if (child is XmlElement && (name == "*" || Utils.EqualsIgnoreCase(child.LocalName, name)))
                        {
                            next.Add((XmlElement)child);
                        }
                    }
                }
                // A part that matches nothing empties the list, and no rows follow.
                current = next;
            }
            foreach (XmlElement element in current)
            {
                ValueTable row = new ValueTable();
                // Within a row a later column of the same name overwrites an earlier one.
                // Attribute names keep their case, while a child's text column is lower-cased.
                PutAttributes(row, element);
                foreach (XmlNode child in element.ChildNodes)
                {
                    if (child is XmlElement)
                    {
                        PutAttributes(row, child);
                        // A child without attributes always adds its text, even when empty. A
                        // child with attributes adds its text only when there is some.
                        if (child.Attributes.Count == 0 || child.InnerText.Length > 0)
                        {
                            row.Put(child.LocalName.ToLowerInvariant(), child.InnerText);
                        }
                    }
                }
                results.AddRow(row);
                if (callback is IResultWriter && proc != null)
                {
                    IDataTable output = proc.GetOutputTable();
                    // The output row is replaced for each result row, so columns from the previous
                    // row don't carry over.
                    output.SetRow(new PropertyDictionary());
                    foreach (string name in row.GetColumnNames())
                    {
                        output.Put(name, row.GetValue(name));
                    }
                    ((IResultWriter)callback).Write(proc);
                }
            }
        }

        private static void PutAttributes(ValueTable row, XmlNode node)
        {
            foreach (System.Xml.XmlAttribute attribute in node.Attributes)
            {
                // Namespace declarations are not data and are skipped.
                if (attribute.Prefix != "xmlns" && attribute.Name != "xmlns")
                {
                    row.Put(attribute.LocalName, attribute.Value);
                }
            }
        }
    }
}
