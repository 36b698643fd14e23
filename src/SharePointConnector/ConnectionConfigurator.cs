/*
 * Shared configuration and transfer helpers for the storage clients. Small interfaces describe
 * what a client must expose: option strings, firewall, proxy, SSL and directory transfer. Static
 * methods read connection properties and push them into any client that implements those
 * interfaces. Other helpers list a remote directory into request descriptors, upload after
 * splitting a path into directory and file name, map verbosity numbers to engine log levels and
 * logger severities, and write log messages with request or response bodies hidden or sensitive
 * URL parameters masked according to connection properties.
 */
using System;

namespace SharePointConnector
{
	using EvdeFen.Sql;

	sealed class ConnectionConfigurator
	{
		/// <summary>
		/// The base option channel; IProxySettings and ISslSettings extend it so that the helpers
		/// below can also pass raw option strings such as "ProxyAuthorization=..." or
		/// "SSLIncludeCertChain=true".
		/// </summary>
		public interface IOptionSink
		{
			string AddOption(string p_setting);
		}

		public interface IFirewallSettings
		{
			void ClearFirewall();
			void SetFirewallHost(string p_name);
			void SetFirewallPort(int p_value);
			void SetFirewallUser(string p_value);
			void SetFirewallPassword(string p_value);
			void SetFirewallType(int p_value);
		}

		public interface IProxySettings : ConnectionConfigurator.IOptionSink
		{
			void SetProxyServer(string p_server, int p_port);
			void SetProxyType(string p_value);
			void SetProxyUser(string p_value);
			void SetProxyPassword(string p_value);
			void SetProxySslType(int p_value);
			void SetProxyAutoDetect(bool p_value);
		}

		/// <summary>
		/// The operations ListRemoteFiles, UploadFile and ChangeRemoteDirectory rely on: setting
		/// the directory and file name, refreshing and indexing a listing, and attaching an event
		/// target around transfers.
		/// </summary>
		public interface IDirectoryTransfer
		{
			// Commands
			void CommitUpload();
			void ResetTransfer();
			void SetUploadSource(ByteSource2 p_fileOutputStream);
			void SetDownloadTarget(ByteSource2 p_fileOutputStream);
			void SetEventTarget(object p_resourceMonitor);

			// Directory listings
			void RefreshListing();
			int GetListingCount();
			bool IsDirectoryAt(int p_index);
			string GetNameAt(int p_index);
			string GetModifiedAt(int p_index);
			string GetCreatedAt(int p_index);

			// Dir/file manipulation
			void SetRemoteDirectory(string p_path);
			void SetRemoteFileName(string p_path);

			// Connection closed
			void ResetState();

			// Supports using
			void Dispose();
		}

		public interface ISslSettings : ConnectionConfigurator.IOptionSink
		{
			void SetClientCertificate(int type, string cert_data, string password, string subject);
			void LoadServerCertificate(byte[] cert_data);
			void LoadServerCertificate(string pathToCert);
			void ImportCertificate(int type, string data, string password, string subject);
			void SetSslVersion(int type);
		}

		public static FilteredFileList ListRemoteFiles(ConnectionConfigurator.IDirectoryTransfer p_api, ConnectionSettings3 p_conn, ResponseHandler p_rm, string p_path)
		{
			// The event target is cleared for the listing and restored to p_rm in the finally
			// block, even when the listing throws.
			p_api.SetEventTarget(null);

			FilteredFileList nodeList;

			try
			{
				nodeList = ConnectionStringParser2.BuildFileFilter(p_conn);
				p_path = p_path.EndsWith("/") ? p_path : p_path + "/";
				// The client always receives a leading slash, while node paths keep p_path as
				// given. For example, "docs" is listed as "/docs/", yet its children become
				// "docs/name" and "docs/sub/".
				p_api.SetRemoteDirectory(p_path.StartsWith("/") ? p_path : "/" + p_path);
				p_api.RefreshListing();

				int count = p_api.GetListingCount();

				for (int i = 0; i < count; i++)
				{
					String name = p_api.GetNameAt(i);
					bool isDir = p_api.IsDirectoryAt(i);
					String path = p_path + name;

					if (isDir)
					{
						path += "/";
					}

					// A missing modified or created time becomes -1 instead of a parsed value.
					long lastModifiedDate = !AttributeMatcher.IsNullOrEmpty(p_api.GetModifiedAt(i)) ? DateTimeValue2.G(p_api.GetModifiedAt(i)).jv() : -1;
					long creationDate = !AttributeMatcher.IsNullOrEmpty(p_api.GetCreatedAt(i)) ? DateTimeValue2.G(p_api.GetCreatedAt(i)).jv() : -1;

					nodeList.Add(new RequestDescriptor(p_conn.GetStorageType(), path, name, !isDir, lastModifiedDate, creationDate));
				}
			}
			finally
			{
				p_api.SetEventTarget(p_rm);
			}

			return nodeList;
		}

		public static void UploadFile(ConnectionConfigurator.IDirectoryTransfer p_api, ResponseHandler p_workerTimeoutMonitor, RequestDescriptor p_sourceNode)
		{
			try
			{
				// The source URI loses one trailing slash before it is split, so "/a/b/" is
				// treated as directory "/a" and file "b".
				ChangeRemoteDirectory(p_api, StripTrailingSlash(p_sourceNode.GetUri()));

				p_api.SetEventTarget(p_workerTimeoutMonitor);
				p_api.CommitUpload();
			}
			catch (Exception x)
			{
				// The message is lowercased before matching, so this text maps to "Remote file was
				// not found." in any letter case; every other failure keeps its own message inside
				// a ParseException.
				if (AttributeMatcher.GetMessage(x).ToLower().Contains("please specify a remote file"))
				{
					throw new ParseException("", "Remote file was not found.");
				}

				throw new ParseException("", AttributeMatcher.GetMessage(x));
			}
		}

		public static void ChangeRemoteDirectory(ConnectionConfigurator.IDirectoryTransfer p_api, String p_remote_path)
		{
			// Splits at the last "/". "/a/b.txt" gives "/a" and "b.txt", a name with no slash such
			// as "b.txt" gives "/" and "b.txt", and "/x" gives an empty directory that the
			// leading-slash rule turns into "/". A trailing slash leaves the file name empty.
			String path = "/";
			String file = p_remote_path;

			if (p_remote_path.Contains("/"))
			{
				int pos = p_remote_path.LastIndexOf("/");

				path = StringHelper.Substring(p_remote_path, 0, pos);
				file = pos + 1 == p_remote_path.Length ? "" : StringHelper.Substring(p_remote_path, pos + 1);
			}

			if (!path.StartsWith("/"))
			{
				path = "/" + path;
			}

			p_api.SetRemoteDirectory(path);
			p_api.SetRemoteFileName(file);
		}

		public static void ApplyFirewall(ConnectionConfigurator.IFirewallSettings p_api, ConnectionSettings3 p_conn)
		{
			// Firewall
			String firewall_host = p_conn.GetProperty("firewall_server");

			// Nothing is changed unless firewall_server is set; otherwise the firewall is cleared
			// first and then rebuilt, with the port defaulting to 0.
			if (!AttributeMatcher.IsNullOrEmpty(firewall_host))
			{
				int firewall_port = p_conn.GetIntProperty("firewall_port", 0);
				String firewall_user = p_conn.GetProperty("firewall_user");
				String firewall_password = p_conn.GetProperty("firewall_password");
				String firewall_type = p_conn.GetStringOrDefault("firewall_type", "");

				p_api.ClearFirewall();
				p_api.SetFirewallHost(firewall_host);
				p_api.SetFirewallPort(firewall_port);

				// The password is applied only together with a user, so a password without a user
				// is ignored.
				if (!AttributeMatcher.IsNullOrEmpty(firewall_user))
				{
					p_api.SetFirewallUser(firewall_user);
					p_api.SetFirewallPassword(firewall_password);
				}

				// The names map to 0 to 3 ignoring case; any other value, including the empty
				// default, leaves the type as ClearFirewall left it.
				if (StringHelper.EqualsIgnoreCase(firewall_type, "none"))
				{
					p_api.SetFirewallType(0);
				}
				else if (StringHelper.EqualsIgnoreCase(firewall_type, "tunnel"))
				{
					p_api.SetFirewallType(1);
				}
				else if (StringHelper.EqualsIgnoreCase(firewall_type, "socks4"))
				{
					p_api.SetFirewallType(2);
				}
				else if (StringHelper.EqualsIgnoreCase(firewall_type, "socks5"))
				{
					p_api.SetFirewallType(3);
				}
			}
		}

		public static void ApplySecurityOptions(ConnectionConfigurator.IOptionSink p_api, ConnectionSettings3 p_conn)
		{
			// UseInternalSecurityAPI or UseManagedSecurityAPI
			if (AttributeMatcher.ToBoolean(p_conn.GetProperty("UseInternalSecurityAPI"), false))
			{
				p_api.AddOption("UseInternalSecurityAPI=true");
			}
			else if (AttributeMatcher.ToBoolean(p_conn.GetProperty("UseManagedSecurityAPI"), false))
			{
				p_api.AddOption("UseManagedSecurityAPI=true");
			}

			// EngineLogLevel
			int loglevel = AttributeMatcher.ParseInt(p_conn.GetProperty("Verbosity"), -1);
			// Verbosity is read once; a missing or unparsable value gives -1 and adds no LogLevel
			// option. For example, Verbosity 2 becomes LogLevel=1.
			if (loglevel > -1)
				p_api.AddOption("LogLevel=" + MapLogLevel(loglevel));
		}

		public static void ApplySslSettings(ConnectionConfigurator.ISslSettings p_api, ConnectionSettings3 p_conn)
		{
			// If the Engine requests the server's cert chain, pass it to it.
			p_api.AddOption("SSLIncludeCertChain=true");

			// SSLServerCert takes precedence over SSLCert; "*" accepts any server certificate and
			// skips all the loading below.
			string trustStore = AttributeMatcher.Coalesce(p_conn.GetProperty("SSLServerCert"), p_conn.GetProperty("SSLCert"));

			if (!AttributeMatcher.IsNullOrEmpty(trustStore))
			{
				if (trustStore.Equals("*"))
				{
					p_api.AddOption("AcceptAnyServerCert=true");
				}
				else
				{
					// The value may be a file (PEM, a Java Key Store, etc.), SHA1 hash, or simple string. Try to determine the input type.
					bool valid = true;

					/* Try if the input value defines an input file. */
					if (AttributeMatcher.Z(trustStore))
					{
						try
						{
							p_api.LoadServerCertificate(trustStore);
						}
						catch (Exception x)
						{
							valid = false;

							if (p_conn.GetLogger() != null)
							{
								p_conn.GetLogger().Log(4, LogModules.E, "[FTP] SSLServerCert File: " + AttributeMatcher.GetMessage(x));
							}
						}
					}

					if (!valid)
					{
						try
						{
							p_api.ImportCertificate(9, AttributeMatcher.gN(trustStore, false), "", "*");
						}
						catch (Exception x)
						{
							if (p_conn.GetLogger() != null)
							{
								p_conn.GetLogger().Log(4, "[FTP]", "[SSL |Certif] SSLServerCert Encoded: " + AttributeMatcher.GetMessage(x), "SSL ", "Certif");
							}
						}
					}

					// Save original user input as default (fallback) CA cert
					try
					{
						// This option is added whatever happened above, with its own failure only
						// logged.
						p_api.AddOption("SSLServerCACerts=" + AttributeMatcher.gN(trustStore, false));
					}
					catch (Exception x)
					{
						if (p_conn.GetLogger() != null)
						{
							p_conn.GetLogger().Log(4, "[FTP]", "[SSL |Certif] SSLServerCACert: " + AttributeMatcher.GetMessage(x), "SSL ", "Certif");
						}
					}
				}
			}

			string SSLClientCert = p_conn.GetProperty("SSLClientCert");
			if (!AttributeMatcher.IsNullOrEmpty(SSLClientCert))
			{
				int SSLClientCertType = AttributeMatcher.fl(p_conn.GetProperty("SSLClientCertType"));
				string SSLClientCertPassword = p_conn.GetStringOrDefault("SSLClientCertPassword", "");
				string SSLClientCertSubject = p_conn.GetStringOrDefault("SSLClientCertSubject", "*");

				// fl signals an unusable SSLClientCertType with -1, which aborts configuration
				// before the client certificate is set.
				if (SSLClientCertType == -1)
				{
					throw new ParseException("", "The SSLClientCertType value '" + p_conn.GetProperty("SSLClientCertType") + "' is invalid.");
				}

				p_api.SetClientCertificate(SSLClientCertType, SSLClientCert, SSLClientCertPassword, SSLClientCertSubject);
			}
		}

		public static void ApplyProxy(ConnectionConfigurator.IProxySettings p_api, ConnectionSettings3 p_conn)
		{
			// If the Proxy settings have been set -- _AND_ the ProxyAutoDetect setting
			// is not true -- use the configured Proxy settings.
			String ssltype = "auto";
			String proxy_host = AttributeMatcher.Coalesce(p_conn.GetProperty("proxy_server"), p_conn.GetProperty("ProxyServer"));
			// Proxy settings are skipped only when proxy_auto is "true" in any letter case, or
			// when no proxy host is given under either property name.
			String proxy_auto = p_conn.GetStringOrDefault("proxy_auto", "false").ToLower();

			if (!AttributeMatcher.IsNullOrEmpty(proxy_host) && !proxy_auto.Equals("true"))
			{
				String proxy_user = p_conn.GetProperty("proxy_user");
				String proxy_password = p_conn.GetProperty("proxy_password");
				String proxy_authtoken = p_conn.GetProperty("proxy_authtoken");
				String proxy_scheme = p_conn.GetProperty(ConnectionPropertyNames.ProxyAuthScheme);
				String proxy_ssl = p_conn.GetProperty("proxy_ssltype");

				if (proxy_ssl != null)
				{
					ssltype = proxy_ssl;
				}

				// The port comes from proxy_port or ProxyPort, in that order, and falls back to 0.
				p_api.SetProxyServer(proxy_host, AttributeMatcher.ParseInt(AttributeMatcher.Coalesce(p_conn.GetProperty("proxy_port"), p_conn.GetProperty("ProxyPort")), 0));

				if (!AttributeMatcher.IsNullOrEmpty(proxy_scheme))
				{
					p_api.SetProxyType(proxy_scheme.ToUpper());
				}

				if (!AttributeMatcher.IsNullOrEmpty(proxy_user))
				{
					p_api.SetProxyUser(proxy_user);
				}

				if (!AttributeMatcher.IsNullOrEmpty(proxy_password))
				{
					p_api.SetProxyPassword(proxy_password);
				}

				if (!AttributeMatcher.IsNullOrEmpty(proxy_authtoken))
				{
					p_api.AddOption("ProxyAuthorization=" + proxy_authtoken);
				}

				// ssltype stays "auto" unless proxy_ssltype is present, so ParseSslType never
				// receives null from here.
				p_api.SetProxySslType(ParseSslType(ssltype));
			}
		}

		public static int MapLogLevel(int p_loglevel)
		{
			// Verbosity 0 or 1 (or any negative value) maps to 0, 2 maps to 1, and 3 or above maps
			// to 3; 2 is never produced.
			if (p_loglevel <= 1)
				return 0;
			else if (p_loglevel == 2)
				return 1;
			
			return 3;
		}

		public static int MapLogSeverity(int loglevel)
		{
			// Engine level 0 or below maps to severity 1, 1 maps to 2, and anything higher maps to
			// 3.
			if (loglevel <= 0)
				return 1;
			else if (loglevel == 1)
				return 2;
			
			return 3;
		}

		public static void WriteLog(ILogger logger, int p_level, String p_msg)
		{
			// Log the query for debugging
			if (logger != null)
			{
				// Always logs at level 3 under LogModules.DM; p_level does not affect the call.
				logger.Log(3, LogModules.DM, p_msg);
			}
		}

		public static void WriteSanitizedLog(ConnectionSettings3 p_conn, ItemList<string> p_SensitiveURLParams, ILogger p_logger,
			int p_level, String p_msg, String p_category)
		{
			if (p_logger == null)
			{
				return;
			}

			try
			{
				// Hiding is checked first, so a hidden body is dropped entirely and never reaches
				// masking.
				bool hidereq = AttributeMatcher.ToBoolean(p_conn.GetConnectionProperty("hidingrequest"), false);
				bool hideres = AttributeMatcher.ToBoolean(p_conn.GetConnectionProperty("hidingresponse"), false);

				// Do not log hidden requests / responses
				if (hidereq && AttributeMatcher.EqualsIgnoreCase(p_category, "RequestBody") ||
					hideres && AttributeMatcher.EqualsIgnoreCase(p_category, "ResponseBody"))
				{
					return;
				}

				bool sensitive = AttributeMatcher.ToBoolean(p_conn.GetConnectionProperty("encodingsensitiveattributes"), false);
				bool postdata = AttributeMatcher.ToBoolean(p_conn.GetConnectionProperty("encodingsensitivepostdata"), false);

				// Info and both header categories are always masked; RequestBody is masked only
				// when encodingsensitivepostdata is set, and ResponseBody only when
				// encodingsensitiveattributes is set. Other categories are logged unmasked.
				if (AttributeMatcher.EqualsIgnoreCase(p_category, "Info") ||
					AttributeMatcher.EqualsIgnoreCase(p_category, "RequestHeaders") ||
					AttributeMatcher.EqualsIgnoreCase(p_category, "ResponseHeaders") ||
					(AttributeMatcher.EqualsIgnoreCase(p_category, "RequestBody") & postdata) ||
					(AttributeMatcher.EqualsIgnoreCase(p_category, "ResponseBody") & sensitive))
				{
					p_msg = AttributeMatcher.gy(p_SensitiveURLParams, p_msg, null, false);
				}

				// The engine level passes through MapLogSeverity, so level 2 is written at
				// severity 3.
				p_logger.Log(MapLogSeverity(p_level), LogModules.M, p_msg);
			}
			catch (ParseException)
			{
				//do not log response
			}
		}

		public static ItemList<string> GetSensitiveUrlParams(ConnectionSettings3 p_conn)
		{
			ItemList<string> SensitiveURLParams;
			if (!AttributeMatcher.IsNullOrEmpty(p_conn.GetProperty("sensitiveurlparams")))
			{
				// A comma-separated property value is split into the list; when it is absent or
				// empty, the result is an empty list rather than null.
				SensitiveURLParams = AttributeMatcher.yX(AttributeMatcher.Split(p_conn.GetProperty("sensitiveurlparams"), ","));
			}
			else
			{
				SensitiveURLParams = new ItemList<string>();
			}

			return SensitiveURLParams;
		}

		// Converts the SSLTYPE connection setting to a valid integer.
		static int ParseSslType(String p_ssltype)
		{
			// Matching ignores case; any unrecognized name returns 0, the same value as "auto".
			p_ssltype = p_ssltype.ToLower();

			if (p_ssltype.Equals("auto"))
				return 0;
			else if (p_ssltype.Equals("always"))
				return 1;
			else if (p_ssltype.Equals("never"))
				return 2;
			else if (p_ssltype.Equals("tunnel"))
				return 3;

			return 0;
		}

		public static String StripTrailingSlash(String p_path)
		{
			// Removes only one trailing '/'; unlike TrimTrailingSlash, a trailing backslash is
			// kept.
			if (p_path.EndsWith("/"))
				return StringHelper.Substring(p_path, 0, p_path.Length - 1);
			return p_path;
		}
	}
}
