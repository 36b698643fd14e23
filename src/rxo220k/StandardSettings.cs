namespace rxo220k
{
    using System;

	/// <summary>
	/// Provides common functions.
	/// </summary>
    internal sealed class StandardSettings
    {
        /// <summary>
        /// Function that gets the list of files for the supplied data connection
        /// </summary>
        /// <param name="inputStream">The input stream</param>
        /// <param name="configurationSettings">The connection properties</param>
        /// <param name="rootListener">The root listener</param>
        /// <param name="absolutePath">The absolute file path</param>
        /// <returns>A list of StorageNodes that point to the files</returns>
        public static JJy getFiles(IFileTransferClient inputStream, JKI configurationSettings, JKR rootListener, string absolutePath)
        {
            inputStream.zR(null);
            try
            {
                JJy nodes = JKW.J(configurationSettings);
                absolutePath = absolutePath.EndsWith("/") ? absolutePath : absolutePath + "/";
                inputStream.kR(absolutePath.StartsWith("/") ? absolutePath : "/" + absolutePath);
                inputStream.nC();

                int numFiles = inputStream.nP();
                string fileName;
                string path;
                int folderIndex = 0;
                for (; folderIndex < numFiles; folderIndex++)
                {
                    fileName = inputStream.kL(folderIndex);
                    bool folder = inputStream.ks(folderIndex);
                    path = absolutePath + fileName;
                    if (folder)
                    {
                        path += "/";
                    }
                    long lastModified = WnC.mU(inputStream.zk(folderIndex)) ? -1 : WSy.e(inputStream.zk(folderIndex)).nB();
                    long created = WnC.mU(inputStream.zn(folderIndex)) ? -1 : WSy.e(inputStream.zn(folderIndex)).nB();
                    JJz node = new JJz(configurationSettings.M(),
                        path,
                        fileName,
                        !folder,
                        lastModified,
                        created);
                    nodes.Add(node);
                }
                return nodes;
            }
            finally
            {
                inputStream.zR(rootListener);
            }   
        }

        /// <summary>
        /// Function that downloads the file from the remote path to the local file.
        /// </summary>
        /// <param name="inputStream">The input stream</param>
        /// <param name="rootlistener">The root listener</param>
        /// <param name="file">The file to download</param>
        public static void get(IFileTransferClient inputStream, JKR rootlistener,
            JJz file)
        {
            try
            {
                setClientRemotePath(inputStream,
                    getWorkingDirectory(file.g())
                    );
                inputStream.zR(rootlistener);
                inputStream.nQ();
            }
            catch (Exception err)
            {
                if (WnC.vp(err).ToLower().Contains("please specify a remote file"))
                {
                    throw new IDH("", "Remote file was not found.");
                }
                else
                {
                    throw new IDH("", WnC.vp(err));
                }
            }
        }

        /// <summary>
        /// Sets the remote folder and file name of the input stream from a remote path.
        /// </summary>
        /// <param name="inputStream">The input stream</param>
        /// <param name="working_directory">The remote path</param>
        public static void setClientRemotePath(IFileTransferClient inputStream, string working_directory)
        {
            string localFile = working_directory;
            string localPath = "/";
            if (working_directory.Contains("/"))
            {
                int ix = working_directory.LastIndexOf("/");
                // Get the 'folder'
                localPath = JIt.o(working_directory, 0, ix);
                localFile = (ix + 1) == working_directory.Length ? "" : JIt.K(working_directory, ix + 1);
            }
            if (!localPath.StartsWith("/"))
            {
                localPath = "/" + localPath;
            }
            inputStream.kR(localPath);
            inputStream.kA(localFile);
        }

        /// <summary>
        /// Configures the firewall if one is provided using the supplied inputStream.
        /// </summary>
        /// <param name="inputStream">The input stream to configure the firewall settings for</param>
        /// <param name="configurationSettings"> The configurationsettings holding the firewall properties</param>
        public static void configureFirewallSettings(IFirewallClient inputStream, JKI configurationSettings)
        {
            string server = configurationSettings.zD("firewall_server");
            if (!WnC.mU(server))
            {
                int port = configurationSettings.N("firewall_port", 0);
                string user = configurationSettings.zD("firewall_user");
                string password = configurationSettings.zD("firewall_password");

                string firewallType = configurationSettings.K("firewall_type", "");

                inputStream.nm();
                inputStream.km(server);
                inputStream.kQ(port);
                if (!WnC.mU(user))
                {
                    inputStream.kO(user);
                    inputStream.kP(password);
                }
                if (JIt.o(firewallType, "none"))
                {
                    inputStream.Rz(0);
                }
                else if (JIt.o(firewallType, "tunnel"))
                {
                    inputStream.Rz(1);
                }
                else if (JIt.o(firewallType, "socks4"))
                {
                    inputStream.Rz(2);
                }
                else if (JIt.o(firewallType, "socks5"))
                {
                    inputStream.Rz(3);
                }
            }
        }

        /// <summary>
        /// Sets some misc attributes that apply to lots of connections. Security API and verbosity
        /// setting can be set overriding the settings set on the inputStream.
        /// </summary>
        /// <param name="inputStream">the input stream to set settings on</param>
        /// <param name="configurationSettings">the configuration settings to read settings from</param>
        public static void configureTimeoutAndMiscSettings(IOptionClient inputStream, JKI configurationSettings)
        {
            if (WnC.Ef(configurationSettings.zD("UseInternalSecurityAPI"), false))
            {
                inputStream.kW("UseInternalSecurityAPI=true");
            }
            else if (WnC.Ef(configurationSettings.zD("UseManagedSecurityAPI"), false))
            {
                inputStream.kW("UseManagedSecurityAPI=true");
            }

            int verbosity = WnC.EC(configurationSettings.zD("Verbosity"), -1);
            if (verbosity > -1)
            {
                inputStream.kW("LogLevel=" + evdeFenVerbosityToWorkAgreementVerbosity(verbosity));
            }
        }

        public static void configureSSL(ISslClient inputStream, JKI configurationSettings)
        {
            string fileSSLServerCert = WnC.Es(configurationSettings.zD("SSLServerCert"), configurationSettings.zD("SSLCert"));
            if (!WnC.mU(fileSSLServerCert))
            {
                if (fileSSLServerCert.Equals("*"))
                {
                    inputStream.kW("AcceptAnyServerCert=true");
                }
                else
                {
                    bool useEncoded = true;
                    if (WnC.p(fileSSLServerCert))
                    {
                        // Load the certificate from the file system.
                        try
                        {
                            inputStream.kj(fileSSLServerCert);
                        }
                        catch (Exception e)
                        {
                            // Load the cert from its encoded form instead
                            useEncoded = false;
                            if (configurationSettings.J() != null)
                            {
                                configurationSettings.J().Log(4, "[FTP]", "[SSL |Certif] SSLServerCert File: " + WnC.vp(e), "SSL ", "Certif");
                            }
                        }
                    }
                    if (!useEncoded)
                    {
                        try
                        {
                            // Try Encoded Cert
                            inputStream.QI(9, WnC.d(fileSSLServerCert, false), "", "*");
                        }
                        catch (Exception e)
                        {
                            if (configurationSettings.J() != null)
                            {
                                configurationSettings.J().Log(4, "[FTP]", "[SSL |Certif] SSLServerCert Encoded: " + WnC.vp(e), "SSL ", "Certif");
                            }
                        }
                    }
                    // Add this as an Additional Cert
                    try
                    {
                        inputStream.kW("SSLServerCACerts=" + WnC.d(fileSSLServerCert, false));
                    }
                    catch (Exception e)
                    {
                        if (configurationSettings.J() != null)
                        {
                            configurationSettings.J().Log(4, "[FTP]", "[SSL |Certif] SSLServerCACert: " + WnC.vp(e), "SSL ", "Certif");
                        }
                    }
                }
            }
            // The client SSL setting can also be set on the connection.
            if (!WnC.mU(configurationSettings.zD("SSLClientCert")))
            {
                // The numerical store type is expected here.
                int certSettings = WnC.oo(configurationSettings.zD("SSLClientCertType"));
                if (certSettings == -1)
                {
                    throw new IDH("", "The SSLClientCertType value '" + configurationSettings.zD("SSLClientCertType") + "' is invalid.");
                }
                inputStream.Qj(certSettings, configurationSettings.zD("SSLClientCert"),
                    configurationSettings.K("SSLClientCertPassword", ""),
                    configurationSettings.K("SSLClientCertSubject", "*"));
            }
        }

        /// <summary>
        /// Sets the HTTP proxy settings based on the contents of the connection properties.
        /// </summary>
        /// <param name="inputStream">the input stream</param>
        /// <param name="configurationSettings">The configuration settings holding the proxy properties</param>
        public static void configureProxySettings(IProxyClient inputStream, JKI configurationSettings)
        {
            string proxyType = "auto";
            string proxyServer = configurationSettings.zD("proxy_server");
            string proxyAuto = configurationSettings.K("proxy_auto", "false").ToLower();

            if (!WnC.mU(proxyServer) && !proxyAuto.Equals("true"))
            {
                string proxyUser = configurationSettings.zD("proxy_user");
                string proxyPassword = configurationSettings.zD("proxy_password");
                string proxyAuthToken = configurationSettings.zD("proxy_authtoken");
                string proxyAuthScheme = configurationSettings.zD("proxy_authscheme");
                string optionalProxyType = configurationSettings.zD("proxy_ssltype");
                if (optionalProxyType != null)
                {
                    proxyType = optionalProxyType;
                }
                inputStream.Gs(proxyServer, configurationSettings.N("proxy_port", 0));
                if (!WnC.mU(proxyAuthScheme))
                {
                    inputStream.kX(proxyAuthScheme.ToUpper());
                }
                if (!WnC.mU(proxyUser))
                {
                    inputStream.kI(proxyUser);
                }
                if (!WnC.mU(proxyPassword))
                {
                    inputStream.kG(proxyPassword);
                }
                if (!WnC.mU(proxyAuthToken))
                {
                    inputStream.kW("ProxyAuthorization=" + proxyAuthToken);
                }
                inputStream.kC(SSLTypeToProxyType(proxyType));
            }
        }

        /// <summary>
		/// Function that maps a verbosity level into the log level of the connection components.
		/// </summary>
		/// <param name="evdeFenLevel"> The Verbosity level</param>
        /// <returns> The component log level</returns>
        public static int evdeFenVerbosityToWorkAgreementVerbosity(int evdeFenLevel)
        {
            if (evdeFenLevel <= 1)
            {
                return 0;
            }
            else if (evdeFenLevel == 2)
            {
                return 1;
            }
            return 3;
        }

        /// <summary>
		/// Function that maps a component log level into the level used by the log writer.
		/// </summary>
		/// <param name="level"> The component log level</param>
        /// <returns> The log writer level</returns>
        public static int workAgreeementVerbosityToCDExcelVerbosity(int level)
        {
            if (level <= 0)
            {
                return 1;
            }
            if (level == 1)
            {
                return 2;
            }
            return 3;
        }

        /// <summary>
        /// Function that writes an FTP log line.
        /// </summary>
        /// <param name="logFile">The log file to log to</param>
        /// <param name="source">0 for a client line, 1 for a server line, any other for info</param>
        /// <param name="message">The message to log</param>
        public static void ftpLog(string logFile, int source, string message)
        {
            string kind = "Info";
            if (source == 0)
            {
                kind = "Client";
            }
            else if (source == 1)
            {
                kind = "Server";
            }
            WXv.x(logFile).e(3, kind + ": " + message, "FTP", null);
        }

        /// <summary>
		/// Function that logs the request/response log only if the settings (such as hiding certain logs etc.)
		/// are set.
		/// </summary>
		/// <param name="configurationSettings"> The configuration settings</param>
		/// <param name="sensitiveUrlParams"> The secure url parameters</param>
		/// <param name="logFile"> The log file to log to</param>
		/// <param name="level"> The component log level</param>
		/// <param name="line"> The body to log</param>
        /// <param name="rec"> The type of log, e.g. Info</param>
        public static void httpLog(JKI configurationSettings, JIa<string> sensitiveUrlParams, string logFile, int level, string line, string rec)
        {
            try
            {
                bool hideRequest = WnC.Ef(configurationSettings.zb("hidingrequest"), false);
                bool hideResponse = WnC.Ef(configurationSettings.zb("hidingresponse"), false);

                if ((hideRequest && WnC.Ep(rec, "RequestBody")) ||
                    (hideResponse && WnC.Ep(rec, "ResponseBody")))
                {
                    return;
                }

                bool encodeSensitiveAttributes = WnC.Ef(configurationSettings.zb("encodingsensitiveattributes"), false);
                bool encodeSensitivePostData = WnC.Ef(configurationSettings.zb("encodingsensitivepostdata"), false);
                if (WnC.Ep(rec, "Info") ||
                    WnC.Ep(rec, "RequestHeaders") ||
                    WnC.Ep(rec, "ResponseHeaders") ||
                    (WnC.Ep(rec, "RequestBody") & encodeSensitivePostData) ||
                    (WnC.Ep(rec, "ResponseBody") & encodeSensitiveAttributes))
                {
                    line = WnC.K(sensitiveUrlParams, line, null, false);
                }
                WXv.x(logFile).e(workAgreeementVerbosityToCDExcelVerbosity(level), line, "HTTP", null);
            }
            catch (IDH)
            {
                // Do nothing with this.
            }
        }

        /// <summary>
        /// Function that gets the list of sensitive URL parameters from the configuration settings
        /// </summary>
        /// <param name="configurationSettings">The configurationSettings containing the properties</param>
        /// <returns>The list of sensitive url parameters</returns>
        public static JIa<string> getSensitiveUrlParams(JKI configurationSettings)
        {
            if (!WnC.mU(configurationSettings.zD("sensitiveurlparams")))
            {
                return WnC.vo(WnC.CH(configurationSettings.zD("sensitiveurlparams"), ","));
            }
            else
            {
                return new JIa<string>();
            }
        }

        /// <summary>
        /// Maps an SSLType into a Proxy Type.
        /// </summary>
        /// <param name="type">The SSLType value</param>
        /// <returns>The int proxy type</returns>
        private static int SSLTypeToProxyType(string type)
        {
            type = type.ToLower();
            if (type.Equals("auto"))
            {
                return 0;
            }
            else if (type.Equals("always"))
            {
                return 1;
            }
            else if (type.Equals("never"))
            {
                return 2;
            }
            else if (type.Equals("tunnel"))
            {
                return 3;
            }
            else
            {
                return 0;
            }
        }


        /// <summary>
		/// Function that gets the working directory of a remote resource on the server assuming 
		/// we already have the parent directory.
		/// </summary>
		/// <param name="path"> The remote path</param>
        /// <returns> The path at which the working directory points</returns>
        public static string getWorkingDirectory(string path)
        {
            if (!path.EndsWith("/"))
            {
                return path;
            }
            else
            {
                return JIt.o(path, 0, path.Length - 1);
            }
        }

        internal interface IFileTransferClient
        {
            void nQ();
            void nX();
            void zs(JWl localFile);
            void zA(JWl remoteFile);
            void zR(object listener);
            void nC();
            int nP();
            bool ks(int index);
            string kL(int index);
            string zk(int index);
            string zn(int index);
            void kR(string folderName);
            void kA(string fileName);
            void nO();
            void Dispose();
        }
        internal interface IFirewallClient
        {
            void nm();
            void km(string server);
            void kQ(int port);
            void kO(string user);
            void kP(string password);
            void Rz(int type);
        }
        internal interface ISslClient : IOptionClient
        {
            void Qj(int type, string cert, string password, string subject);
            void kj(byte[] cert);
            void kj(string cert);
            void QI(int type, string cert, string password, string subject);
        }
        internal interface IProxyClient : IOptionClient
        {
            void Gs(string server, int port);
            void kX(string scheme);
            void kI(string proxyUser);
            void kG(string proxyPassword);
            void kC(int type);
            void kY(bool firewallSettings);
        }
        internal interface IOptionClient
        {
            string kW(string option);
        }
    }
}
