/*
 * Copies connection settings onto an S3 request context and writes request traffic to the
 * configured log file. ApplyConnectionSettings reads UseManagedSecurityAPI from the connection
 * object and passes it, with the connection's input settings, to ApplyRequestOptions.
 * ApplyRequestOptions sets credentials, user agent, upload limit, firewall, proxy, hosting style,
 * certificates, FIPS, endpoint, provider, region, keep-alive and redirects. ApplyAccessPolicy and
 * GetContentType map text inputs to codes and MIME types. LogMessage and LogBinary write only when
 * a Logfile input is set, and they swallow ConnectorException so that logging does not fail an
 * operation.
 */
using System;
using EvdeFen.Sql;

namespace SharePointConnector
{
	/*
	 * This class configures S3 requests with the connection's settings
	 * and logs the traffic of those requests.
	 */
	class S3RequestHelper
	{
		// Cached value indicating if the Secure Token Service Should be used
		private static bool useManagedSecurityApi = false;

		public static void ApplyConnectionSettings(ConnectionContext aConnection, S3ConnectionBase anAWSContext)
		{
			// The static field is overwritten on every call, so it holds whatever the most recent
			// connection asked for.
			useManagedSecurityApi = ((ConnectionContext2)aConnection.GetObject("connection")).SN("UseManagedSecurityAPI", false);

			ApplyRequestOptions(aConnection.GetInput(), anAWSContext, useManagedSecurityApi);
		}

		public static void ApplyRequestOptions(JsonNodeBuilder aSettings, S3ConnectionBase anAWSContext, bool useManagedSecurityAPI)
		{
			//If the user has specified a security token, pass it as the session token.
			if (aSettings.jlu("securitytoken") != null)
			{
				// The check is against null only, so a present but empty securitytoken still sends
				// an empty SessionToken entry.
				anAWSContext.Config("SessionToken=" + aSettings.jlu("securitytoken"));
			}
			//Always pass the accesskey and the secretkey
			anAWSContext.SetSecretKey(aSettings.jlu("secretkey"));
			anAWSContext.y(aSettings.jlu("accesskey"));

			//Compression is accepted on all requests / responses
			anAWSContext.Config("UserAgent=EvdeFen Data Provider Engine - www.evdefen.com - Accepts: gzip");

			string sul = aSettings.jlu("SimpleUploadLimit");
			if (!AttributeMatcher.IsNullOrEmpty(sul))
			{
				anAWSContext.Config("SimpleUploadLimit=" + sul);
			}

			string firewallHost = aSettings.jlu("firewall_server");

			if (!AttributeMatcher.IsNullOrEmpty(firewallHost))
			{
				anAWSContext.ClearFirewall();
				// A missing firewall_type becomes "" through Coalesce. The mapping is tunnel=1,
				// socks4=2 and socks5=3, and any other value, including empty, selects 0.
				string firewallType = AttributeMatcher.Coalesce(aSettings.jlu("firewall_type"), "").ToLower();
				if (firewallType.Equals("tunnel"))
				{
					anAWSContext.SetFirewallType(1);
				}
				else if (firewallType.Equals("socks4"))
				{
					anAWSContext.SetFirewallType(2);
				}
				else if (firewallType.Equals("socks5"))
				{
					anAWSContext.SetFirewallType(3);
				}
				else
				{
					anAWSContext.SetFirewallType(0);
				}
				// The host, port, user and password are applied only when v() returns nonzero.
				if (anAWSContext.v() != 0)
				{
					if (!AttributeMatcher.IsNullOrEmpty(firewallHost))
					{
						anAWSContext.SetFirewallHost(firewallHost);
					}
					string firewallPort = aSettings.jlu("firewall_port");
					if (!AttributeMatcher.IsNullOrEmpty(firewallPort))
					{
						anAWSContext.SetFirewallPort(ValueParser.C(firewallPort));
					}
					string firewallUser = aSettings.jlu("firewall_user");
					if (!AttributeMatcher.IsNullOrEmpty(firewallUser))
					{
						anAWSContext.SetFirewallUser(firewallUser);
					}
					string firewallPassword = aSettings.jlu("firewall_password");
					if (!AttributeMatcher.IsNullOrEmpty(firewallPassword))
					{
						anAWSContext.SetFirewallPassword(firewallPassword);
					}
				}
			}

			// Both the snake-case and the camel-case keys are accepted for the proxy host and
			// port.
			string proxyHost = AttributeMatcher.Coalesce(aSettings.jlu("proxy_server"), aSettings.jlu("ProxyServer"));
			if (!AttributeMatcher.IsNullOrEmpty(proxyHost))
			{
				// The previous proxy is cleared first, so options left unset here are not kept
				// from an earlier configuration.
				anAWSContext.ClearProxy();

				anAWSContext.SetProxyHost(proxyHost);

				string proxyPort = AttributeMatcher.Coalesce(aSettings.jlu("proxy_port"), aSettings.jlu("ProxyPort"));
				if (!AttributeMatcher.IsNullOrEmpty(proxyPort))
				{
					anAWSContext.SetProxyPort(ValueParser.C(proxyPort));
				}
				string proxyUser = aSettings.jlu("proxy_user");
				if (!AttributeMatcher.IsNullOrEmpty(proxyUser))
				{
					anAWSContext.SetProxyUser(proxyUser);
				}
				string proxyExceptions = aSettings.jlu("proxy_exceptions");
				if (!AttributeMatcher.IsNullOrEmpty(proxyExceptions))
				{
					anAWSContext.Config("ProxyExceptionsList=" + proxyExceptions);
				}

				string proxyPassword = aSettings.jlu("proxy_password");
				if (!AttributeMatcher.IsNullOrEmpty(proxyPassword))
				{
					anAWSContext.SetProxyPassword(proxyPassword);
				}
				string proxyAuth = aSettings.jlu("proxy_auth");
				if (!AttributeMatcher.IsNullOrEmpty(proxyAuth))
				{
					anAWSContext.Config("ProxyAuthorization=" + proxyAuth);
				}
			}

			// The value true passed to ToBoolean is used when usevirtualhosting is absent.
			bool useVirtualHosting = AttributeMatcher.ToBoolean(aSettings.jlu("usevirtualhosting"), true);
			anAWSContext.SetVirtualHosting(useVirtualHosting);

			// The SSL type is forced to 3 only when proxy_ssltype is empty; a supplied value is
			// not read by this method.
			if (AttributeMatcher.IsNullOrEmpty(aSettings.jlu("proxy_ssltype")))
			{
				anAWSContext.SetProxySslType(3);
			}

			// sslcert takes precedence, and sslservercert is read only when sslcert is empty.
			string sslServerCert = aSettings.jlu("sslcert");
			if (AttributeMatcher.IsNullOrEmpty(sslServerCert))
			{
				sslServerCert = aSettings.jlu("sslservercert");
			}
			if (!AttributeMatcher.IsNullOrEmpty(sslServerCert))
			{
				// The value "*" accepts any server certificate. Any other value goes to
				// LoadServerCertificate, either as given or through fA, depending on the Z check.
				if (sslServerCert.Equals("*"))
				{
					anAWSContext.Config("AcceptAnyServerCert=true");
				}
				else if (AttributeMatcher.Z(sslServerCert))
				{
					anAWSContext.LoadServerCertificate(sslServerCert);
				}
				else
				{
					anAWSContext.LoadServerCertificate(AttributeMatcher.fA(sslServerCert));
				}
			}

			if (AttributeMatcher.ToBoolean(aSettings.jlu("forcefipscompliance"), false))
			{
				anAWSContext.Config("UseFipsCompliantAPI=true");
			}

			string url = aSettings.jlu("localhost");
			if (!AttributeMatcher.IsNullOrEmpty(url))
			{
				anAWSContext.e(url);
			}

			// A missing or unparsable ServiceProvider gives 0, and 0 leaves the context's provider
			// untouched.
			int serviceProvider = AttributeMatcher.ParseInt(aSettings.jlu("ServiceProvider"), 0);

			if (serviceProvider != 0)
			{
				anAWSContext.SetServiceProvider(serviceProvider);
			}

			string region = aSettings.jlu("Region");
			if (!AttributeMatcher.IsNullOrEmpty(region))
			{
				anAWSContext.SetRegion(region);
			}

			String c = aSettings.jlu("url");
			if (serviceProvider == 255 /* HTTP */)
			{
				// The url setting is passed as a raw Url only for provider 255.
				anAWSContext.Config("Url=" + c);
			}

			if (AttributeMatcher.IC(c, "", true))
			{
				anAWSContext.SetUseSsl(false);
			}

			string ka = aSettings.jlu("UseHTTPKeepAlive");
			if (AttributeMatcher.ToBoolean(ka, false))
			{
				anAWSContext.Config("KeepAlive=True");
			}

			// FollowRedirects defaults to 0 when missing or unparsable.
			anAWSContext.J(AttributeMatcher.ParseInt(aSettings.jlu("FollowRedirects"), 0));

			// Both branches write the setting, so a reused context never keeps a value from an
			// earlier call.
			if (useManagedSecurityAPI)
			{
				anAWSContext.Config("UseManagedSecurityAPI=true");
			}
			else
			{
				anAWSContext.Config("UseManagedSecurityAPI=false");
			}
		}

		public static void ApplyAccessPolicy(ConnectionContext aConnection, S3ConnectionBase anAWSContext)
		{
			// Matching ignores case. For example, "PublicRead" becomes "publicread" and maps to 1,
			// while a missing or unrecognised policy maps to 4.
			string acl = AttributeMatcher.Coalesce(aConnection.GetInput("AccessPolicy"), "");
			acl = acl.ToLower();
			if (acl.Equals("private"))
			{
				anAWSContext.f(0);
			}
			else if (acl.Equals("publicread"))
			{
				anAWSContext.f(1);
			}
			else if (acl.Equals("publicreadwrite"))
			{
				anAWSContext.f(2);
			}
			else if (acl.Equals("authenticatedread"))
			{
				anAWSContext.f(3);
			}
			else
			{
				anAWSContext.f(4);
			}
		}

		/// <summary>
		/// The extension is uppercased, so ".png" and ".PNG" give the same built-in type. Unknown
		/// extensions keep binary/octet-stream unless a user entry matches.
		/// </summary>
		public static string GetContentType(string aFileName, string aContentTypesString)
		{
			string extension = AttributeMatcher.U(aFileName).ToUpper();
			string contentType = "binary/octet-stream";
			if (extension.Equals(".TXT"))
			{
				contentType = "text/plain";
			}
			else if (extension.Equals(".HTM") || extension.Equals(".HTML"))
			{
				contentType = "text/html";
			}
			else if (extension.Equals(".GIF"))
			{
				contentType = "image/gif";
			}
			else if (extension.Equals(".JPG") || extension.Equals(".JPEG"))
			{
				contentType = "image/jpeg";
			}
			else if (extension.Equals(".PNG"))
			{
				contentType = "image/png";
			}
			else if (extension.Equals(".CSV"))
			{
				contentType = "text/csv";
			}
			//preceed the list with wildcard (i.e., <ALL>, <UNKNOWN>)
			//and specific (i.e. .TXT, .JPG) values and allow for user specification
			//format would look like "<UNKNOWN>=text/csv,<ALL>=text/plain,.PNG=image/png,.HTML=image/jpeg(G),.JPG=image/jpeg(G),.JPEG=image/jpeg(G),.GIF=image/gif,.TXT=text/plain,.HTM=text/html,.HTML=text/html"
			if (!AttributeMatcher.IsNullOrEmpty(aContentTypesString))
			{
				// Entries are checked in order and none stops the loop, so the last matching entry
				// wins. For example, with extension ".PNG" and "*=text/plain", image/png is
				// replaced by text/plain.
				foreach (string aString in AttributeMatcher.Split(aContentTypesString, false, ","))
				{
					string[] tokens = StringHelper.Split(aString, "=");
					// Entries without "=" are skipped.
					if (tokens.Length >= 2)
					{
						if (extension.Equals(tokens[0].ToUpper()) || tokens[0].Equals("*") || tokens[0].Equals(".*"))
						{
							contentType = tokens[1];
						}
					}
				}
			}
			return contentType;
		}

		public static void LogBinary(ConnectionContext aConnection, int aSender, int aLevel, string aMessage, byte[] aBuffer)
		{
			try
			{
				// Returning before fN means the buffer is not converted at all when logging is
				// off.
				if (AttributeMatcher.IsNullOrEmpty(aConnection.GetInput("Logfile")))
				{
					return;
				}
				LogMessage(aConnection, aSender, aLevel, aMessage, AttributeMatcher.fN(aBuffer));
			}
			catch (ConnectorException)
			{
			}
		}

		public static void LogMessage(ConnectionContext aConnection, int aSender, int aLevel, string aMessage, string aString)
		{
			try
			{
				string theLogFile = aConnection.GetInput("Logfile");
				bool aHidingResponse = AttributeMatcher.ToBoolean(aConnection.GetInput("hidingresponse"), false);
				bool aHidingRequest = AttributeMatcher.ToBoolean(aConnection.GetInput("hidingrequest"), false);

				// A sender of 0 is a request and 1 is a response. The -1 used for server and
				// general messages is matched by neither hiding flag, so those messages are
				// written whenever a log file is set.
				if (AttributeMatcher.IsNullOrEmpty(theLogFile) || (aSender == 0 & aHidingRequest) || (aSender == 1 & aHidingResponse))
				{
					return;
				}

				LogManager aLog = LogManager.p(theLogFile);
				if (aLog != null)
				{
					// When no LogManager comes back for the file, the message is silently dropped.
					aLog.o(aLevel, "[" + aMessage + "]: " + aString);
				}
			}
			catch (ConnectorException)
			{
			}
		}

	}
}
