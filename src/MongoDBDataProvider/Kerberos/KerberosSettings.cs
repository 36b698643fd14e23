/*
 * Gathers the Kerberos options for one authentication. FromConnection reads connection properties
 * and the KRB5CCNAME variable, then fills in derived values: user with realm, realm from user,
 * service realm, resolved SPN, and service KDC from realm KDC. It also parses the intermediate
 * realm lists. Most methods just return stored values. GetKdcs, GetServiceKdcs,
 * GetConfiguredRealms and GetRealmKdcs read the krb5 configuration file through Krb5ConfigHandler
 * when no KDC host was given. Each such call reads the file again, since nothing from it is
 * cached.
 */
using System;
using System.Net;
using EvdeFen.Sql;
using dgp220t;

namespace MongoDBDataProvider.Kerberos
{
    internal class KerberosSettings
    {
        private bool useTcp;
        private bool forwardable;
        private int verbosity;
        private string user;
        private string password;
        private string kdcHost;
        private int kdcPort;
        private string realm;
        private string keytabFile;
        private string ticketCache;
        private string serviceKdcHost;
        private int serviceKdcPort;
        private string serviceRealm;
        private string spn;
        private string server;
        private bool usePlatformApi;
        private ItemList<IntermediateRealm> intermediateRealms;

        /// <summary>
        /// Values with a default are read through StringUtil.ww or StringUtil.ws with a fallback
        /// argument: port 88, verbosity 3, TCP true, forwardable true, platform API false.
        /// </summary>
        public static KerberosSettings FromConnection(IDataConnection connection)
        {
            KerberosSettings settings = new KerberosSettings();
            string kdc = connection.GetConnectionProperty("KerberosKDC");
            if (!StringUtil.pv(kdc))
            {
                string[] parts = StringUtil.ua(kdc, true, ":");
                // KerberosKDC may carry its own port. When StringUtil.ua yields two parts, the
                // second part gives the port and KerberosKDCPort is not read. Otherwise the whole
                // value is the host and KerberosKDCPort supplies the port.
                if (parts.Length == 2)
                {
                    settings.kdcHost = parts[0];
                    settings.kdcPort = StringUtil.ww(parts[1], 88);
                }
                else
                {
                    settings.kdcHost = kdc;
                    settings.kdcPort = StringUtil.ww(connection.GetConnectionProperty("KerberosKDCPort"), 88);
                }
            }

            string serviceKdc = connection.GetConnectionProperty("KerberosServiceKDC");
            if (!StringUtil.pv(serviceKdc))
            {
                string[] parts = StringUtil.ua(serviceKdc, true, ":");
                if (parts.Length == 2)
                {
                    settings.serviceKdcHost = parts[0];
                    settings.serviceKdcPort = StringUtil.ww(parts[1], 88);
                }
                else
                {
                    settings.serviceKdcHost = serviceKdc;
                    settings.serviceKdcPort = StringUtil.ww(connection.GetConnectionProperty("KerberosServiceKDCPort"), 88);
                }
            }
            else if (!StringUtil.pv(kdc))
            {
                settings.serviceKdcHost = settings.kdcHost;
                settings.serviceKdcPort = settings.kdcPort;
            }

            settings.server = connection.GetConnectionProperty("server");
            settings.verbosity = StringUtil.ww(connection.GetConnectionProperty("Verbosity"), 3);
            settings.useTcp = StringUtil.ws(connection.GetConnectionProperty("KerberosUseTCP"), true);
            settings.forwardable = StringUtil.ws(connection.GetConnectionProperty("kerberosforwardable"), true);
            settings.usePlatformApi = StringUtil.ws(connection.GetConnectionProperty("UsePlatformKerberosAPI"), false);
            settings.user = connection.GetConnectionProperty("user");
            settings.password = connection.GetConnectionProperty("password");
            settings.realm = connection.GetConnectionProperty("KerberosRealm");
            settings.keytabFile = connection.GetConnectionProperty("kerberoskeytabfile");
            // KRB5CCNAME takes precedence. The KerberosTicketCache property is read only when
            // StringUtil.pv is true for the environment value.
            settings.ticketCache = Environment.GetEnvironmentVariable("KRB5CCNAME");
            if (StringUtil.pv(settings.ticketCache))
            {
                settings.ticketCache = connection.GetConnectionProperty("KerberosTicketCache");
            }

            if (!StringUtil.pv(settings.realm) && !StringUtil.pv(settings.user) && settings.user.IndexOf('@') < 0)
            {
                settings.user = settings.user + "@" + settings.realm;
            }
            else if (StringUtil.pv(settings.realm) && !StringUtil.pv(settings.user) && settings.user.IndexOf('@') > 0)
            {
                settings.realm = settings.user.Substring(settings.user.IndexOf('@') + 1);
            }

            settings.spn = connection.GetConnectionProperty("kerberosspn");
            // Runs after the realm may have been taken from the user, so the service realm
            // fallback below copies that derived realm.
            settings.serviceRealm = connection.GetConnectionProperty("KerberosServiceRealm");
            if (StringUtil.pv(settings.serviceRealm))
            {
                settings.serviceRealm = settings.realm;
            }
            // ResolveSpn reads server, which was set above, to expand a _HOST host part.
            if (!StringUtil.pv(settings.spn))
            {
                settings.spn = settings.ResolveSpn(settings.spn);
            }

            string realms = connection.GetConnectionProperty("KerberosIntermediateRealms");
            string hosts = connection.GetConnectionProperty("KerberosIntermediateKDCHosts");
            string ports = connection.GetConnectionProperty("KerberosIntermediateKDCPorts");
            // The three lists are matched by index. Realms and hosts must have the same length, or
            // an xL is thrown. A missing or null port entry becomes 88. Example: when
            // StringUtil.ua yields two realms, two hosts and one port, the second realm gets port
            // 88.
            if (!StringUtil.pv(realms))
            {
                if (settings.intermediateRealms == null)
                {
                    settings.intermediateRealms = new ItemList<IntermediateRealm>();
                }
                string[] realmList = StringUtil.ua(realms, true, ",");
                string[] hostList = StringUtil.ua(hosts, true, ",");
                string[] portList = StringUtil.ua(ports, true, ",");
                if (realmList.Length != hostList.Length)
                {
                    throw new xL("CoreException", "The intermediate host/realm were not matched for Kerberos");
                }
                for (int i = 0; i < realmList.Length; i++)
                {
                    string intermediateRealm = realmList[i];
                    string intermediateHost = hostList[i];
                    int intermediatePort = portList == null || i >= portList.Length || portList[i] == null ? 88 : StringUtil.ww(portList[i], 88);
                    settings.intermediateRealms.Add(new IntermediateRealm(intermediateRealm, intermediateHost, intermediatePort));
                }
            }
            return settings;
        }

        public int GetVerbosity()
        {
            return verbosity;
        }

        public string GetUser()
        {
            return user;
        }

        public string GetPassword()
        {
            return password;
        }

        public string GetSpn()
        {
            return spn;
        }

        public string GetTicketCache()
        {
            return ticketCache;
        }

        public string GetKeytabFile()
        {
            return keytabFile;
        }

        public string GetServiceRealm()
        {
            return serviceRealm;
        }

        public string GetRealm()
        {
            return realm;
        }

        public bool UseTcp()
        {
            return useTcp;
        }

        public bool IsForwardable()
        {
            return forwardable;
        }

        public bool UsePlatformApi()
        {
            return usePlatformApi;
        }

        public ItemList<IntermediateRealm> GetIntermediateRealms()
        {
            return intermediateRealms;
        }

        /// <summary>
        /// Realm names are the names of the child sections under the root "realms" section. An
        /// empty list is returned when StringUtil.UU rejects the final path or the section has no
        /// children.
        /// </summary>
        public ItemList<string> GetConfiguredRealms()
        {
            ItemList<string> realms = new ItemList<string>();
            string configFile = Environment.GetEnvironmentVariable("KRB5_CONFIG");
            // KRB5_CONFIG wins when set and accepted by StringUtil.UU; otherwise the platform default path
            // is tried. On other systems the variable's value is kept.
            if (StringUtil.pv(configFile) || !StringUtil.UU(configFile))
            {
                string os = StringUtil.n();
                if (os.StartsWith("Windows"))
                {
                    configFile = "C:\\ProgramData\\MIT\\Kerberos5\\krb5.ini";
                }
                else if (os.StartsWith("Unix"))
                {
                    configFile = "/etc/krb5.conf";
                }
            }
            if (!StringUtil.UU(configFile))
            {
                return realms;
            }
            Krb5ConfigHandler handler = new Krb5ConfigHandler();
            UNq parser = new UNq(handler);
            parser.I(configFile);
            Krb5Section section = handler.GetSection("realms");
            if (section != null && section.HasChildren())
            {
                ItemList<Krb5Section> children = section.GetChildren();
                for (int i = 0; i < children.Mx(); i++)
                {
                    realms.Add(children.lb(i).GetName());
                }
            }
            return realms;
        }

        /// <summary>
        /// Chooses the config path the same way as GetConfiguredRealms. When the file is rejected
        /// or has no kdc entries for realmName, the call to NoKdcError ends in an exception, so a
        /// non-empty list is the only normal result.
        /// </summary>
        public ItemList<string> GetRealmKdcs(string realmName)
        {
            ItemList<string> kdcs = new ItemList<string>();
            string configFile = Environment.GetEnvironmentVariable("KRB5_CONFIG");
            if (StringUtil.pv(configFile) || !StringUtil.UU(configFile))
            {
                string os = StringUtil.n();
                if (os.StartsWith("Windows"))
                {
                    configFile = "C:\\ProgramData\\MIT\\Kerberos5\\krb5.ini";
                }
                else if (os.StartsWith("Unix"))
                {
                    configFile = "/etc/krb5.conf";
                }
            }
            if (StringUtil.UU(configFile))
            {
                kdcs = ReadKdcs(realmName, configFile);
            }
            if (kdcs.Mx() == 0)
            {
                throw NoKdcError(realmName);
            }
            return kdcs;
        }

        /// <summary>
        /// When StringUtil.pv is true for kdcHost, the realm's entries from the krb5 file are
        /// returned, possibly several. Otherwise the result is a single entry built by
        /// StringUtil.Re from kdcHost and kdcPort with the pattern {0}:{1}, which SetKdc later
        /// reads back as host and port.
        /// </summary>
        public ItemList<string> GetKdcs()
        {
            ItemList<string> kdcs = new ItemList<string>();
            if (StringUtil.pv(kdcHost))
            {
                return GetRealmKdcs(realm);
            }
            string[] values = new string[2];
            values[0] = kdcHost;
            values[1] = kdcPort.ToString();
            kdcs.Add(StringUtil.Re("{0}:{1}", values));
            return kdcs;
        }

        /// <summary>
        /// Works like GetKdcs for the service KDC. The krb5 lookup uses serviceRealm, which
        /// FromConnection defaults to realm.
        /// </summary>
        public ItemList<string> GetServiceKdcs()
        {
            ItemList<string> kdcs = new ItemList<string>();
            if (StringUtil.pv(serviceKdcHost))
            {
                return GetRealmKdcs(serviceRealm);
            }
            string[] values = new string[2];
            values[0] = serviceKdcHost;
            values[1] = serviceKdcPort.ToString();
            kdcs.Add(StringUtil.Re("{0}:{1}", values));
            return kdcs;
        }

        /// <summary>
        /// name is the value itself or, when '@' appears after position 0, what SubstringUtil.X
        /// returns for 0 up to that index. A name with '/' after position 0 is rebuilt as
        /// service/host, with GetServerHostName() used when the host part is exactly _HOST. Any
        /// other name is kept as is. Any exception returns the input unchanged.
        /// </summary>
        private string ResolveSpn(string value)
        {
            string result = value;
            try
            {
                string name;
                if (result.IndexOf('@') > 0)
                {
                    name = SubstringUtil.X(result, 0, result.IndexOf('@'));
                }
                else
                {
                    name = result;
                }
                TextBuffer builder = new TextBuffer();
                int slash = name.IndexOf('/');
                if (slash > 0)
                {
                    string service = SubstringUtil.X(name, 0, slash);
                    string host = SubstringUtil.T(name, slash + 1);
                    if (host.Equals("_HOST"))
                    {
                        host = GetServerHostName();
                    }
                    builder.Append(service).Append("/").Append(host);
                }
                else
                {
                    builder.Append(name);
                }
                result = builder.ToString();
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// Dns.GetHostEntry looks up the server property. On any exception, including a null
        /// server, the raw server string is returned instead.
        /// </summary>
        private string GetServerHostName()
        {
            string hostName;
            try
            {
                hostName = Dns.GetHostEntry(server).HostName;
            }
            catch (Exception)
            {
                hostName = server;
            }
            return hostName;
        }

        /// <summary>
        /// Reads the file again on every call. It gathers every kdc value from any section named
        /// realmName below the root "realms" section. A missing "realms" section gives an empty
        /// list.
        /// </summary>
        private ItemList<string> ReadKdcs(string realmName, string configFile)
        {
            Krb5ConfigHandler handler = new Krb5ConfigHandler();
            UNq parser = new UNq(handler);
            parser.I(configFile);
            Krb5Section section = handler.GetSection("realms");
            ItemList<string> kdcs = new ItemList<string>();
            if (section != null)
            {
                section.FindValues(realmName, "kdc", kdcs);
            }
            return kdcs;
        }

        /// <summary>
        /// Builds a message naming the realm and throws it as a plain Exception from inside this
        /// method.
        /// </summary>
        private static Exception NoKdcError(string realmName)
        {
            TextBuffer message = new TextBuffer();
            message.Append("Kerberos Error: ").Append("Cannot find a valid KDC host for Kerberos Realm ").Append(realmName).Append(" from specified properties or krb5.conf/krb5.ini");
            throw new Exception(message.ToString());
        }
    }
}
