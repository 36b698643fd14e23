namespace SharePointConnector
{
    /// <summary>
    /// Base of the remote storage components (S3, Azure Blob and Files, FTP, SFTP): the
    /// "Name=Value" options, the timeout, the server and client certificates and the firewall.
    /// </summary>
    internal abstract class RemoteComponentBase
    {
        /// <summary>
        /// Option names are stored lower-cased, so a lookup with any casing finds them.
        /// </summary>
        protected readonly PropertyDictionary options = new PropertyDictionary();
        protected int timeoutSeconds = 60;
        protected string serverCert;
        protected byte[] serverCertData;
        protected int clientCertType;
        protected string clientCert;
        protected string clientCertPassword;
        protected string clientCertSubject;
        protected int firewallType;
        protected string firewallHost;
        protected int firewallPort;
        protected string firewallUser;
        protected string firewallPassword;

        // Settings.
        /// <summary>
        /// Sets "Name=Value" or, given a name alone, returns its value.
        /// </summary>
        public string AddOption(string setting)
        {
            return Config(setting);
        }

        /// <summary>
        /// Text with an '=' sets an option and returns ""; text without one is a lookup. Names are
        /// trimmed and lower-cased, so "KeepAlive=1" and " keepalive =1" set the same entry. The
        /// value is kept as given, untrimmed.
        /// </summary>
        public virtual string Config(string setting)
        {
            int equals = setting.IndexOf('=');
            if (equals < 0)
            {
                return Option(setting.Trim());
            }
            options.Put(setting.Substring(0, equals).Trim().ToLowerInvariant(), setting.Substring(equals + 1));
            return "";
        }

        /// <summary>
        /// The name is lower-cased to match how Config stored it.
        /// </summary>
        protected string Option(string name)
        {
            return (string) options.Get(name.ToLowerInvariant());
        }

        // TLS.
        public void LoadServerCertificate(string pathToCert)
        {
            serverCert = pathToCert;
        }

        public void LoadServerCertificate(byte[] certData)
        {
            serverCertData = certData;
        }

        public void ImportCertificate(int type, string data, string password, string subject)
        {
            serverCert = data;
        }

        public void uB(int storeType, string store, string storePassword, string subject)
        {
            clientCert = store;
            clientCertPassword = storePassword;
        }

        public void SetClientCertificate(int type, string certData, string password, string subject)
        {
            clientCertType = type;
            clientCert = certData;
            clientCertPassword = password;
            clientCertSubject = subject;
        }

        public void SetSslVersion(int type)
        {
        }

        // Firewall.
        public void ClearFirewall()
        {
            // Every firewall field goes back to its zero or null default.
            firewallType = 0;
            firewallHost = null;
            firewallPort = 0;
            firewallUser = null;
            firewallPassword = null;
        }

        public void SetFirewallHost(string value)
        {
            firewallHost = value;
        }

        public void SetFirewallPort(int value)
        {
            firewallPort = value;
        }

        public void SetFirewallUser(string value)
        {
            firewallUser = value;
        }

        public void SetFirewallPassword(string value)
        {
            firewallPassword = value;
        }

        public void SetFirewallType(int value)
        {
            firewallType = value;
        }
    }
}
