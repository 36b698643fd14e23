/*
 * Obtains a Kerberos token for a data connection. Authenticate rebuilds KerberosSettings from the
 * connection. Configure turns those settings into name=value strings and calls on the shared
 * KerberosClient. RequestTicket then tries the realm KDCs one at a time until kerberos.I()
 * completes, and returns kerberos.k(). The settings field is written by Authenticate and read by
 * every later step, so Configure and RequestTicket rely on Authenticate having run first. This
 * object is passed to kerberos.L as IKerberosEvents, and those methods forward messages to the
 * connection's logger when there is one.
 */
using System;
using EvdeFen.Sql;
using dgp220t;

namespace MongoDBDataProvider.Kerberos
{
    internal class KerberosAuthenticator : IKerberosEvents
    {
        /// <summary>
        /// Taken from the connection in the constructor. Every logging method checks it for null
        /// and skips the log call when it is null.
        /// </summary>
        private ILogger logger;
        private KerberosClient kerberos;
        /// <summary>
        /// Null until Authenticate assigns it. Configure and RequestTicket both dereference it, so
        /// they must run after Authenticate.
        /// </summary>
        private KerberosSettings settings;
        private IDataConnection connection;

        public KerberosAuthenticator(IDataConnection connection)
        {
            settings = null;
            kerberos = new KerberosClient();
            this.connection = connection;
            logger = connection.GetLogger();
        }

        /// <summary>
        /// Settings are rebuilt on each call, so changed connection properties take effect on the
        /// next authentication. Configure must come before RequestTicket, because the KDC attempts
        /// run on the client as Configure left it.
        /// </summary>
        public byte[] Authenticate()
        {
            if (connection != null)
            {
                settings = KerberosSettings.FromConnection(connection);
            }
            Configure();
            return RequestTicket();
        }

        public KerberosSettings GetSettings()
        {
            return settings;
        }

        public KerberosClient GetClient()
        {
            return kerberos;
        }

        public string Config(string setting)
        {
            return kerberos.U(setting);
        }

        /// <summary>
        /// Writes a level 0 entry. The parts are joined with no separator other than the literals:
        /// code 5 and message "bad" give " Error code: 5Error message: bad".
        /// </summary>
        public void iF(int code, string message)
        {
            if (logger != null)
            {
                object[] parts = new object[4];
                parts[0] = " Error code: ";
                parts[1] = code;
                parts[2] = "Error message: ";
                parts[3] = message;
                logger.Log(0, "[Kerberos Log] ", string.Concat(parts));
            }
        }

        public void hv(int level, string message, string type)
        {
            if (logger != null)
            {
                logger.Log(level, "[Kerberos Log] ", message);
            }
        }

        public void iJ(int level, string message)
        {
            if (logger != null)
            {
                logger.Log(3, "[Kerberos Log] ", message);
            }
        }

        private void Configure()
        {
            // Passes this object, as IKerberosEvents, to kerberos.L before any option string is
            // sent.
            kerberos.L(this);
            // FromConnection uses 3 as the fallback when it reads the Verbosity property. A value
            // of 3 or more adds the two client logging options.
            if (settings.GetVerbosity() >= 3)
            {
                kerberos.U("LogLevel=3");
                kerberos.U("LogKerberosPackets=true");
            }

            // summary builds one readable description of the chosen options and is logged once at
            // level 2. For password credentials it records only the word Password, never the
            // value.
            TextBuffer summary = new TextBuffer();
            summary.Append("KerberosUser: ").Append(settings.GetUser()).Append(", ").Append("Kerberos AuthType: ");
            if (settings.UsePlatformApi())
            {
                kerberos.U("UsePlatformKerberosAPI=True");
                summary.Append("Platform").Append(", ");
            }

            string keytabFile = settings.GetKeytabFile();
            string ticketCache = settings.GetTicketCache();
            // Credentials come from the ticket cache first, then the keytab, then the password. A
            // path is used only when it is non-empty and StringUtil.UU accepts it.
            if (!StringUtil.pv(ticketCache) && StringUtil.UU(ticketCache))
            {
                kerberos.U("CredentialsCacheFile=" + ticketCache);
                summary.Append("Credentials Cache File [").Append(ticketCache).Append("], ");
            }
            else if (!StringUtil.pv(keytabFile) && StringUtil.UU(keytabFile))
            {
                kerberos.U("KerberosKeytabFile=" + keytabFile);
                summary.Append("Keytab File [").Append(keytabFile).Append("], ");
            }
            else
            {
                kerberos.B(settings.GetPassword());
                summary.Append("Password").Append(", ");
            }

            string realm = settings.GetRealm();
            string serviceRealm = settings.GetServiceRealm();
            string spn = settings.GetSpn();
            if (spn.IndexOf('@') < 0)
            {
                if (!StringUtil.pv(serviceRealm))
                {
                    spn = spn + "@" + serviceRealm;
                    kerberos.U("TGSRealm=" + serviceRealm);
                }
                else
                {
                    spn = spn + "@" + realm;
                }
            }
            // The summary shows the SPN with its realm. When '@' sits after position 0, the SPN is
            // cut with SubstringUtil.X at that index before kerberos.H receives it.
            summary.Append("KerberosServiceSPN: ").Append(spn).Append(", ");
            if (spn.IndexOf('@') > 0)
            {
                spn = SubstringUtil.X(spn, 0, spn.IndexOf('@'));
            }
            kerberos.H(spn);
            kerberos.C(settings.GetUser());

            // useTcp defaults to true in FromConnection. RequestTicket may overwrite USETCP after
            // a failed attempt without changing settings.
            if (settings.UseTcp())
            {
                kerberos.U("USETCP=True");
            }
            else
            {
                kerberos.U("USETCP=False");
            }
            if (settings.IsForwardable())
            {
                kerberos.U("KDCOptions=0x40000000");
            }
            // The encryption type list is fixed and is written identically to the client and to
            // the summary.
            kerberos.U("KerberosEncryptionTypes=aes256-cts-hmac-sha1-96,aes128-cts-hmac-sha1-96,rc4-hmac,des-cbc-md5");
            summary.Append("Kerberos encryption types: aes256-cts-hmac-sha1-96,aes128-cts-hmac-sha1-96,rc4-hmac,des-cbc-md5");
            if (logger != null)
            {
                logger.Log(2, "[Kerberos]", summary.ToString());
            }
            kerberos.U("MaxAuthRetryCount=3");

            // A non-empty explicit list from FromConnection is used as given. A list that exists
            // but has no entries falls back to realms from the krb5 file. A null list, the case
            // when FromConnection built none, sends no intermediate realm options at all.
            ItemList<IntermediateRealm> intermediateRealms = settings.GetIntermediateRealms();
            if (intermediateRealms != null)
            {
                if (intermediateRealms.Mx() > 0)
                {
                    kerberos.U("IntermediateTGSCount=" + intermediateRealms.Mx());
                    for (int i = 0; i < intermediateRealms.Mx(); i++)
                    {
                        IntermediateRealm intermediate = intermediateRealms.lb(i);
                        kerberos.U("IntermediateTGSRealms[" + i + "]=" + intermediate.Realm);
                        kerberos.U("IntermediateTGSKDCHosts[" + i + "]=" + intermediate.Host);
                        kerberos.U("IntermediateTGSKDCPorts[" + i + "]=" + intermediate.Port);
                    }
                }
                else
                {
                    // In the fallback, config realm i uses the first entry of its KDC list. With
                    // two parts from StringUtil.ua, the realm, host and port are sent; with one
                    // part, only the realm and host are sent.
                    ItemList<string> realms = settings.GetConfiguredRealms();
                    if (realms != null && realms.Mx() > 0)
                    {
                        kerberos.U("IntermediateTGSCount=" + realms.Mx());
                        for (int i = 0; i < realms.Mx(); i++)
                        {
                            // GetRealmKdcs rereads the krb5 file for each realm and throws when a
                            // realm has no kdc entry, which ends Configure.
                            ItemList<string> kdcs = settings.GetRealmKdcs(realms.lb(i));
                            if (kdcs == null || kdcs.Mx() <= 0)
                            {
                                continue;
                            }
                            string[] parts = StringUtil.ua(kdcs.lb(0), true, ":");
                            if (parts.Length == 2)
                            {
                                kerberos.U("IntermediateTGSRealms[" + i + "]=" + realms.lb(i));
                                kerberos.U("IntermediateTGSKDCHosts[" + i + "]=" + parts[0]);
                                kerberos.U("IntermediateTGSKDCPorts[" + i + "]=" + parts[1]);
                            }
                            else if (parts.Length == 1)
                            {
                                kerberos.U("IntermediateTGSRealms[" + i + "]=" + realms.lb(i));
                                kerberos.U("IntermediateTGSKDCHosts[" + i + "]=" + parts[0]);
                            }
                        }
                    }
                }
            }
        }

        private void Log(string message, int level)
        {
            if (logger != null)
            {
                logger.Log(level, "[Kerberos]", message);
            }
        }

        /// <summary>
        /// Each pass of the loop uses up one realm KDC through Login, so retries stop once the
        /// realm KDC list is exhausted.
        /// </summary>
        private byte[] RequestTicket()
        {
            bool succeeded = false;
            // Both lists are built once, before any attempt. Either call can throw from the krb5
            // lookup when no KDC host was configured and none is found.
            KdcCursor kdcs = new KdcCursor(settings.GetKdcs());
            KdcCursor serviceKdcs = new KdcCursor(settings.GetServiceKdcs());
            // Trace with realm KDCs a and b: Login sets a, and kerberos.I() throws an xRS with
            // code 201 and a message starting "Timeout". The catch keeps it, HasNext is true, so
            // the next pass sets b. If b succeeds, the loop ends with succeeded true. If b also
            // times out, HasNext is false and the xL below is thrown.
            do
            {
            try
            {
                Login(kdcs, serviceKdcs);
                succeeded = true;
            }
            catch (Exception ex)
            {
                // Any exception that is not an xRS propagates at once, and no further KDC is
                // tried.
                if (!(ex is xRS))
                {
                    throw;
                }
                string message = StringUtil.dY(ex);
                int code = ((xRS)ex).p();
                // With TCP on, any code but 952 sets USETCP to False. With TCP off, a
                // reply-too-big message sets it to True. Both cases try the next KDC, if any,
                // before the generic failure below.
                if (settings.UseTcp() && code != 952)
                {
                    kerberos.U("USETCP=False");
                }
                else if (!settings.UseTcp() && (StringUtil.r(message, "KRB_ERR_REP_TOO_BIG", true) || StringUtil.r(message, "KRB_ERR_RESPONSE_TOO_BIG", true)))
                {
                    kerberos.U("USETCP=True");
                }
                else
                {
                    // Timeouts (code 201) and unknown hosts (code 11001) also try the next KDC,
                    // then the generic failure. Every other xRS error is rethrown as is.
                    bool timedOut = code == 201 && message.StartsWith("Timeout");
                    bool hostNotFound = code == 11001 && (message.StartsWith("System error") && message.EndsWith("No such host is known"));
                    if (!timedOut && !hostNotFound)
                    {
                        throw;
                    }
                }
            }
            } while (!succeeded && kdcs.HasNext());
            // Reached only after every realm KDC was tried and each failure matched one of the
            // kept cases above.
            if (!succeeded)
            {
                throw new xL("CoreException", "Kerberos authentication failed.");
            }
            // On success, the value of kerberos.k() is what Authenticate returns.
            return kerberos.k();
        }

        private void Login(KdcCursor kdcs, KdcCursor serviceKdcs)
        {
            // Only the next realm KDC is used, and every service KDC is applied before
            // kerberos.I() runs.
            if (kdcs.HasNext())
            {
                SetKdc(kdcs.Next());
                while (serviceKdcs.HasNext())
                {
                    SetServiceKdc(serviceKdcs.Next());
                }
                kerberos.I();
            }
        }

        /// <summary>
        /// A KDC string that StringUtil.ua turns into two parts gives a trimmed host and a port
        /// from StringUtil.ww, with 88 as the fallback. A one-part string is used whole as the
        /// host, with port 88. Any port of zero or less is also replaced by 88. Example: kdc1 sends
        /// kdc1 to kerberos.m and 88 to kerberos.n.
        /// </summary>
        private void SetKdc(string kdc)
        {
            int port = 0;
            string[] parts = StringUtil.ua(kdc, true, ":");
            if (parts.Length == 2)
            {
                kdc = parts[0].Trim();
                port = StringUtil.ww(parts[1].Trim(), 88);
            }
            if (port <= 0)
            {
                port = 88;
            }
            kerberos.m(kdc);
            kerberos.n(port);
            Log("KDC for Realm " + settings.GetRealm() + ": " + kdc, 2);
        }

        /// <summary>
        /// Parses the string the same way as SetKdc, but the host and port go out as TGSKDCHost and
        /// TGSKDCPort strings, and the log line names the service realm.
        /// </summary>
        private void SetServiceKdc(string kdc)
        {
            int port = 0;
            string[] parts = StringUtil.ua(kdc, true, ":");
            if (parts.Length == 2)
            {
                kdc = parts[0].Trim();
                port = StringUtil.ww(parts[1].Trim(), 88);
            }
            if (port <= 0)
            {
                port = 88;
            }
            kerberos.U("TGSKDCHost=" + kdc);
            kerberos.U("TGSKDCPort=" + port);
            Log("KDC for Realm " + settings.GetServiceRealm() + ": " + kdc, 2);
        }

        /// <summary>
        /// A forward-only position over an ItemList. HasNext compares position with items.Mx(), and
        /// Next returns items.lb(position) and then advances. Next does not check HasNext itself,
        /// so callers check first, as Login does. The cursor is never rewound, which is how each
        /// retry moves to the next realm KDC. It also means service KDCs are applied only during
        /// the first Login.
        /// </summary>
        private sealed class KdcCursor
        {
            private int position;
            private ItemList<string> items;

            public KdcCursor(ItemList<string> items)
            {
                position = 0;
                this.items = items;
            }

            public bool HasNext()
            {
                return position < items.Mx();
            }

            public string Next()
            {
                string item = items.lb(position);
                position++;
                return item;
            }
        }
    }
}
