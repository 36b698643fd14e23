using System;
using EvdeFen.Sql;

namespace SharePointConnector
{
    /// <summary>
    /// What an HttpCall sends: URL, headers, authorization, timeouts, TLS, proxy and firewall
    /// settings, plus the JSON paths that locate the error message and code in an error reply and
    /// the names whose values are masked in logs. The settings constructor reads the transport
    /// settings of a settings node (proxy_*, firewall_*, SSLServerCert, SSLClientCert*, Timeout).
    /// </summary>
    internal class HttpRequest
    {
        protected internal string url = "";
        private string authorization;
        private string contentType;
        private string accept;
        private string userAgent;
        private string authScheme;
        /// <summary>
        /// Milliseconds; 60000 is 60 seconds.
        /// </summary>
        private int timeoutMillis = 60000;
        /// <summary>
        /// -1 marks that no redirect mode was set.
        /// </summary>
        private int redirectMode = -1;
        private int lastStatus;
        private string downloadFile;
        private bool keepAlive = true;
        private string charset = "utf-8";
        private readonly PropertyDictionary headers = new PropertyDictionary();
        private readonly PropertyDictionary cookies = new PropertyDictionary();
        private readonly ItemList<string> options = new ItemList<string>();
        private readonly ItemList<string> errorMessagePaths = new ItemList<string>();
        private readonly ItemList<string> errorCodePaths = new ItemList<string>();
        private readonly ItemList<string> sensitiveInputs = new ItemList<string>();
        private readonly ItemList<string> sensitiveOutputs = new ItemList<string>();
        private bool maskInputs;
        private bool maskOutputs;
        private bool acceptAnyStatus;
        private bool active;
        private ILogger logger;
        private string user;
        private string password;
        private string attachment;
        private string localFile;
        private string cookieFile;
        private string postType;
        private string proxyServer;
        private int proxyPort;
        private string proxyType;
        private string proxyUser;
        private string proxyPassword;
        private string proxyAutoDetect;
        private string proxySslType;
        private string firewallHost;
        private int firewallPort;
        private string firewallUser;
        private string firewallPassword;
        private string firewallType;
        private string sslServerCert;
        private int sslClientCertType;
        private string sslClientCert;
        private string sslClientCertPassword;
        private string sslClientCertSubject;
        private ByteSource2 uploadStream;
        private ByteSource2 outputStream;

        public HttpRequest()
        {
        }

        public HttpRequest(JsonNodeBuilder settings, ILogger logger)
        {
            Configure(settings, logger);
        }

        /// <summary>
        /// Takes the transport settings of the node; an absent node leaves the defaults.
        /// </summary>
        public void Configure(JsonNodeBuilder settings, ILogger logger)
        {
            // The logger is stored even when no settings node is given.
            this.logger = logger;
            if (settings == null)
            {
                return;
            }
            user = settings.jlu("user");
            password = settings.jlu("password");
            attachment = settings.jlu("attachment");
            localFile = settings.jlu("localfile");
            cookieFile = settings.jlu("cookiefile");
            postType = settings.jlu("posttype");
            // Without a charset setting, the current charset (utf-8 by default) is kept.
            charset = AttributeMatcher.Coalesce(settings.jlu("charset"), charset);
            // A missing or non-positive Timeout keeps the current value, which is 60000 ms unless
            // changed. For example, 30 gives 30000.
            int seconds = AttributeMatcher.ParseInt(settings.jlu("Timeout"), 0);
            if (seconds > 0)
            {
                timeoutMillis = seconds * 1000;
            }
            // With proxy_auto true, none of the explicit proxy settings is read, and any proxy
            // values set earlier stay as they were.
            if (!AttributeMatcher.ToBoolean(settings.jlu("proxy_auto"), false))
            {
                // The underscore spelling is tried first, and the CamelCase one is the alternative
                // passed to Coalesce.
                proxyServer = AttributeMatcher.Coalesce(settings.jlu("proxy_server"), settings.jlu("ProxyServer"));
                proxyPort = AttributeMatcher.ParseInt(AttributeMatcher.Coalesce(settings.jlu("proxy_port"), settings.jlu("ProxyPort")), 0);
                proxyUser = settings.jlu("proxy_user");
                proxyPassword = settings.jlu("proxy_password");
                proxySslType = settings.jlu("proxy_ssltype");
            }
            else
            {
                proxyAutoDetect = "true";
            }
            firewallHost = settings.jlu("firewall_server");
            firewallPort = AttributeMatcher.ParseInt(settings.jlu("firewall_port"), 0);
            firewallUser = settings.jlu("firewall_user");
            firewallPassword = settings.jlu("firewall_password");
            firewallType = settings.jlu("firewall_type");
            // SSLServerCert is tried first, and SSLCert is the alternative.
            sslServerCert = AttributeMatcher.Coalesce(settings.jlu("SSLServerCert"), settings.jlu("SSLCert"));
            sslClientCert = settings.jlu("SSLClientCert");
            sslClientCertPassword = settings.jlu("SSLClientCertPassword");
            sslClientCertSubject = settings.jlu("SSLClientCertSubject");
        }

        /// <summary>
        /// Same as Configure.
        /// </summary>
        public void D(JsonNodeBuilder settings, ILogger logger)
        {
            Configure(settings, logger);
        }

        public ILogger GetLogger()
        {
            return logger;
        }

        /// <summary>
        /// The charset request bodies are written in and replies read with when they name none.
        /// </summary>
        public string GetCharset()
        {
            return charset;
        }

        // URL, method-independent headers and body description.
        public void SetUrl(string value)
        {
            // Null is stored as "", so GetUrl and h never return null.
            url = value ?? "";
        }

        public string GetUrl()
        {
            return url;
        }

        public string h()
        {
            return url;
        }

        public void s(string value)
        {
            authorization = value;
        }

        public void SetAuthorization(string value)
        {
            // Same as s.
            s(value);
        }

        public string GetAuthorization()
        {
            return authorization;
        }

        /// <summary>
        /// Adds a request header; an empty value removes it.
        /// </summary>
        public void AddHeader(string name, string value)
        {
            if (AttributeMatcher.IsNullOrEmpty(value))
            {
                headers.Remove(name);
                return;
            }
            headers.Put(name, value);
        }

        /// <summary>
        /// The redirect mode (0 never followed, 1 always, 2 within the same scheme).
        /// </summary>
        public void SetRedirectMode(int mode)
        {
            redirectMode = mode;
        }

        /// <summary>
        /// The redirect mode set with SetRedirectMode, -1 when none was set.
        /// </summary>
        public int GetRedirectMode()
        {
            return redirectMode;
        }

        /// <summary>
        /// The HTTP status of the last reply to this request.
        /// </summary>
        public int GetLastStatus()
        {
            return lastStatus;
        }

        public void SetLastStatus(int status)
        {
            lastStatus = status;
        }

        public void SetKeepAlive(bool value)
        {
            keepAlive = value;
        }

        public bool IsKeepAlive()
        {
            return keepAlive;
        }

        /// <summary>
        /// The request headers set so far (signers hash them).
        /// </summary>
        public PropertyDictionary GetHeaders()
        {
            return headers;
        }

        public void SetContentType(string value)
        {
            contentType = value;
        }

        public string GetContentType()
        {
            return contentType;
        }

        public void f(string value)
        {
            accept = value;
        }

        public void SetAccept(string value)
        {
            // Same as f.
            f(value);
        }

        public string GetAccept()
        {
            return accept;
        }

        public void SetUserAgent(string value)
        {
            userAgent = value;
        }

        public string GetUserAgent()
        {
            return userAgent;
        }

        /// <summary>
        /// The authentication scheme (Basic, Digest, NTLM, Negotiate) used with user and password.
        /// </summary>
        public void y(string scheme)
        {
            authScheme = scheme;
        }

        /// <summary>Kerberos: the user and password are sent with the Negotiate scheme.</summary>
        public void SetKerberos(bool kerberos)
        {
            // Passing false leaves the scheme unchanged instead of resetting it.
            if (kerberos)
            {
                authScheme = "Negotiate";
            }
        }

        public string GetAuthScheme()
        {
            return authScheme;
        }

        /// <summary>
        /// Same as GetAuthScheme.
        /// </summary>
        public string T()
        {
            return authScheme;
        }

        public void L(string name, string value)
        {
            // Put on a name already present goes through PropertyDictionary.Put; no separate check
            // is made here.
            cookies.Put(name, value);
        }

        public PropertyDictionary GetCookies()
        {
            return cookies;
        }

        /// <summary>
        /// Timeout of one transfer in milliseconds.
        /// </summary>
        public void SetTimeoutMillis(int millis)
        {
            timeoutMillis = millis;
        }

        /// <summary>
        /// Timeout in seconds.
        /// </summary>
        public void SetTimeout(int seconds)
        {
            // Unlike Configure, this does not check the value, so zero or a negative number is
            // stored as given.
            timeoutMillis = seconds * 1000;
        }

        public int GetTimeoutMillis()
        {
            return timeoutMillis;
        }

        public int GetTimeout()
        {
            // Integer division rounds down, so 1500 ms reports 1 second.
            return timeoutMillis / 1000;
        }

        /// <summary>
        /// A configuration option "Name=Value".
        /// </summary>
        public void AddOption(string option)
        {
            options.Add(option);
        }

        public string GetOption(string name)
        {
            string value = null;
            for (int index = 0; index < options.GetCount(); index++)
            {
                string option = options.Get(index);
                int equals = option.IndexOf('=');
                // There is no break, so the last matching option wins: with "A=1" then "a=2",
                // GetOption("A") returns "2". Names are trimmed and compared without case, but the
                // value keeps its spaces. An option with no '=' or with '=' first never matches.
                if (equals > 0 && AttributeMatcher.EqualsIgnoreCase(option.Substring(0, equals).Trim(), name))
                {
                    value = option.Substring(equals + 1);
                }
            }
            // Null when no option matches.
            return value;
        }

        public void SetActive(bool value)
        {
            active = value;
        }

        /// <summary>The stream the reply body is written to as it arrives.</summary>
        public void SetOutputStream(ByteSource2 stream)
        {
            outputStream = stream;
        }

        /// <summary>The stream whose content is sent after the body.</summary>
        public void e(ByteSource2 stream)
        {
            uploadStream = stream;
        }

        public ByteSource2 GetUploadStream()
        {
            return uploadStream;
        }

        public ByteSource2 GetOutputStream()
        {
            return outputStream;
        }

        /// <summary>
        /// A local file the reply body is also written to; empty for none.
        /// </summary>
        public void SetDownloadFile(string path)
        {
            downloadFile = path;
        }

        public string GetDownloadFile()
        {
            return downloadFile;
        }

        // Reply handling.
        /// <summary>
        /// Replies with any status are returned to the caller instead of raising an error.
        /// </summary>
        public void SetAcceptAnyStatus(bool value)
        {
            acceptAnyStatus = value;
        }

        public bool AcceptsAnyStatus()
        {
            return acceptAnyStatus;
        }

        public void AddErrorMessagePath(string path)
        {
            // Empty paths are ignored so no blank path is ever looked up.
            if (!AttributeMatcher.IsNullOrEmpty(path))
            {
                errorMessagePaths.Add(path);
            }
        }

        public void AddErrorCodePath(string path)
        {
            if (!AttributeMatcher.IsNullOrEmpty(path))
            {
                errorCodePaths.Add(path);
            }
        }

        public ItemList<string> GetErrorPaths()
        {
            return errorMessagePaths;
        }

        public ItemList<string> GetErrorCodePaths()
        {
            return errorCodePaths;
        }

        /// <summary>
        /// Error paths from a map with the keys "errormessagepath" and "errorcodepath".
        /// </summary>
        public void AddErrorPaths(ValueMap<string, string[]> paths)
        {
            if (paths == null)
            {
                return;
            }
            // Paths are added to those already present. A missing key or null array adds nothing,
            // and empty entries are skipped.
            AddAll(errorMessagePaths, paths.D("errormessagepath"));
            AddAll(errorCodePaths, paths.D("errorcodepath"));
        }

        /// <summary>
        /// Error paths from the values of a settings node.
        /// </summary>
        public void AddErrorPaths(JsonNodeBuilder settings)
        {
            if (settings == null)
            {
                return;
            }
            // Each value goes through AddErrorMessagePath, so empty entries are dropped here too.
            for (int index = 0; index < settings.jlk("errormessagepath"); index++)
            {
                AddErrorMessagePath(settings.Get("errormessagepath", index));
            }
            for (int index = 0; index < settings.jlk("errorcodepath"); index++)
            {
                AddErrorCodePath(settings.Get("errorcodepath", index));
            }
        }

        private static void AddAll(ItemList<string> list, string[] values)
        {
            if (values == null)
            {
                return;
            }
            foreach (string value in values)
            {
                if (!AttributeMatcher.IsNullOrEmpty(value))
                {
                    list.Add(value);
                }
            }
        }

        // Masking of sensitive values in logs.
        public void SetMaskInputs(bool value)
        {
            maskInputs = value;
        }

        public ItemList<string> GetSensitiveInputs()
        {
            return sensitiveInputs;
        }

        public void SetMaskOutputs(bool value)
        {
            maskOutputs = value;
        }

        public ItemList<string> GetSensitiveOutputs()
        {
            return sensitiveOutputs;
        }

        public void xs(string names)
        {
            // Each call replaces the whole list, and a null or empty argument leaves it empty. For
            // example, " a, ,b" gives [a, b].
            sensitiveOutputs.Clear();
            if (AttributeMatcher.IsNullOrEmpty(names))
            {
                return;
            }
            foreach (string name in names.Split(','))
            {
                if (name.Trim().Length > 0)
                {
                    sensitiveOutputs.Add(name.Trim());
                }
            }
        }

        /// <summary>
        /// Replaces the values of the sensitive names in a form body, JSON text or header line.
        /// </summary>
        public string Mask(string text, bool input)
        {
            ItemList<string> names = input ? sensitiveInputs : sensitiveOutputs;
            // The list is chosen before the null check, but the text comes back unchanged when it
            // is null or masking is off for that direction.
            if (text == null || !(input ? maskInputs : maskOutputs))
            {
                return text;
            }
            for (int index = 0; index < names.GetCount(); index++)
            {
                // Escaping makes a name with regex metacharacters, such as "a.b", match only
                // literally.
                string name = System.Text.RegularExpressions.Regex.Escape(names.Get(index));
                // Only quoted JSON string values are masked: {"password": "abc"} becomes
                // {"password": "[HIDDEN]"}, while a number or boolean value stays visible. The
                // match stops at the first quote, so a value holding an escaped quote is masked
                // only up to that quote. This pattern and the form pattern below are
                // case-sensitive; only the header pattern ignores case.
                text = System.Text.RegularExpressions.Regex.Replace(text, "(\"" + name + "\"\\s*:\\s*\")[^\"]*", "$1[HIDDEN]");
                // A form field matches at the start of the text or after & or ?, so
                // "user=a&password=b" becomes "user=a&password=[HIDDEN]". A field named
                // "xpassword" is not touched.
                text = System.Text.RegularExpressions.Regex.Replace(text, "((^|[&?])" + name + "=)[^&]*", "$1[HIDDEN]");
                // Multiline lets ^ and $ match each line, so only lines starting with "Name:" are
                // masked, up to the end of that line.
                text = System.Text.RegularExpressions.Regex.Replace(text, "(^" + name + ":\\s*).*$", "$1[HIDDEN]", System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            }
            return text;
        }

        // Values of the settings that name local files.
        public string GetAttachment()
        {
            return attachment;
        }

        public string GetLocalFile()
        {
            return localFile;
        }

        public string GetClientCert()
        {
            return sslClientCert;
        }

        public string GetCookieFile()
        {
            return cookieFile;
        }

        public string a()
        {
            return postType;
        }

        public void SetUser(string value)
        {
            user = value;
        }

        public void SetPassword(string value)
        {
            password = value;
        }

        public string GetUser()
        {
            return user;
        }

        public string GetPassword()
        {
            return password;
        }

        // TLS.
        public void SetServerCert(string certificate)
        {
            sslServerCert = certificate;
        }

        public void SetClientCertType(int storeType)
        {
            sslClientCertType = storeType;
        }

        public void SetClientCert(string store)
        {
            sslClientCert = store;
        }

        public void SetClientCertPassword(string value)
        {
            sslClientCertPassword = value;
        }

        public void SetClientCertSubject(string subject)
        {
            sslClientCertSubject = subject;
        }

        /// <summary>The client certificate's store type by name (USER, PFXFILE, ...; see AttributeMatcher.fl).</summary>
        public void SetClientCertType(string storeType)
        {
            // Converted with AttributeMatcher.fl and stored as the integer store type.
            SetClientCertType(AttributeMatcher.fl(storeType));
        }

        public string GetServerCert()
        {
            return sslServerCert;
        }

        public string GetClientCertPassword()
        {
            return sslClientCertPassword;
        }

        // Proxy.
        public void SetProxyServer(string server)
        {
            proxyServer = server;
        }

        public void SetProxyPort(int port)
        {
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

        public void xf(string value)
        {
            proxyPassword = value;
        }

        public void SetProxySslType(string sslType)
        {
            proxySslType = sslType;
        }

        public void SetProxyAutoDetect(string autoDetect)
        {
            proxyAutoDetect = autoDetect;
        }

        /// <summary>
        /// The proxy as "host:port" or as a URL.
        /// </summary>
        public void U(string proxy)
        {
            if (AttributeMatcher.IsNullOrEmpty(proxy))
            {
                // Only the server is cleared; the previous port stays.
                proxyServer = null;
                return;
            }
            string text = proxy.Contains("://") ? new System.Uri(proxy).Authority : proxy;
            // The last colon splits host from port, so "host:8080" gives "host" and 8080.
            int colon = text.LastIndexOf(':');
            proxyServer = colon > 0 ? text.Substring(0, colon) : text;
            proxyPort = colon > 0 ? AttributeMatcher.ParseInt(text.Substring(colon + 1), 80) : 80;
        }

        public string GetProxySslType()
        {
            return proxySslType;
        }

        public string GetProxyServer()
        {
            return proxyServer;
        }

        public int GetProxyPort()
        {
            return proxyPort;
        }

        public string GetProxyUser()
        {
            return proxyUser;
        }

        public string GetProxyPassword()
        {
            return proxyPassword;
        }

        public bool IsProxyAutoDetect()
        {
            // A null or unset value counts as false; Configure stores "true" when proxy_auto is
            // set.
            return AttributeMatcher.ToBoolean(proxyAutoDetect, false);
        }

        // Firewall (a tunnel or SOCKS host in front of the connection).
        public void SetFirewallHost(string host)
        {
            firewallHost = host;
        }

        public void SetFirewallPort(int port)
        {
            firewallPort = port;
        }

        public void SetFirewallUser(string value)
        {
            firewallUser = value;
        }

        public void SetFirewallPassword(string value)
        {
            firewallPassword = value;
        }

        public void SetFirewallType(string type)
        {
            firewallType = type;
        }

        public string GetFirewallHost()
        {
            return firewallHost;
        }

        public int GetFirewallPort()
        {
            return firewallPort;
        }

        public string GetFirewallType()
        {
            return firewallType;
        }
    }
}
