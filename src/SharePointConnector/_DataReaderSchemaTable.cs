using System;

namespace SharePointConnector {
	/// <summary>
	/// Wraps one ConnectionStringBuilder, created with a null argument. The URL, offset and flags
	/// live here; every other setting is passed through to the builder.
	/// </summary>
	internal class ConnectionHandle {
		
		/// <summary>
		/// Set only by the constructor, so Open does not change what GetConnectionString returns.
		/// </summary>
		private string connectionUrl;
		/// <summary>
		/// Written only by ResetConnection, and only for a non-negative argument;
		/// GetTransferredBytes reads it.
		/// </summary>
		private long offset;
		private int authScheme;
		/// <summary>
		/// False until MarkFaulted sets it; nothing in this class clears it again.
		/// </summary>
		private bool faulted;
		/// <summary>
		/// Set to true only in ResetConnection when a Persistent-Auth entry matches "true". Nothing
		/// in this class sets it back to false, so a later reset without that entry leaves it true.
		/// </summary>
		private bool persistentAuthEnabled;
		
		private ConnectionStringBuilder builder;
		
		
		public ConnectionHandle(string url, int scheme) {
			connectionUrl = url;
			builder = new ConnectionStringBuilder(null);
			authScheme = scheme;
			// A null or empty URL skips both NZ calls, so the builder keeps its state from
			// construction.
			if (connectionUrl != null && connectionUrl.Length > 0) {
				builder.NZ("KeepAlive=True");
				builder.NZ("PreserveConnection=true");			
			}

			faulted = false;
		}
		
		public bool IsFaulted() {
			return faulted;
		}
		
		public string GetConnectionString() {
			return connectionUrl;
		}
		
		public long GetTransferredBytes() {
			return offset;
		}
		
		/// <summary>
		/// True only when builder.T() and builder.C() both return true; &amp;&amp; short-circuits,
		/// so C() is not called when T() is false.
		/// </summary>
		public bool IsReady() {
			return (builder.T() && builder.C());
		}
		
		
		/// <summary>
		/// Also needs persistentAuthEnabled, which only ResetConnection can set.
		/// </summary>
		public bool IsPersistentReady() {
			return (IsReady() && persistentAuthEnabled);
		}
		
		public string GetServerName() {
			return builder.yy();
		}
		
		public string GetDatabaseName() {
			
			return builder.yT();
		}
		
		public string GetUserName() {
			return builder.a();
		}
		
		/// <summary>
		/// ApplyUrl runs first and builds a System.Uri. A null URL throws ArgumentNullException and
		/// a relative or malformed one throws UriFormatException, so builder.NJ is then never
		/// reached.
		/// </summary>
		public void Open(string url) 
		{
			ApplyUrl(url);
			
			builder.NJ(url);
		}
		
		
		public void SetServerName(string value) {
			builder.NU(value);
		}
		
		public void SetAuthentication(string value) {
			builder.ge(value);
		}
		

		/// <summary>
		/// Passes the handler to builder.D and returns that same builder instance, so the caller
		/// can keep configuring it.
		/// </summary>
		public ConnectionStringBuilder ApplyCertificateSource(CertificateSource handler) 
		{
			builder.D(handler);
			return builder;
		}
		
		/// <summary>
		/// A negative v keeps the current offset: ResetConnection(-1) leaves an offset of 500 at
		/// 500, while ResetConnection(0) sets it to 0. After that, D(null) and the NZ call run
		/// whatever the value of v.
		/// </summary>
		public void ResetConnection(long v) {
			if (v >= 0) {
				offset = v;
			}
			
			builder.D(null);
			builder.NZ("ResetTransferredData");
			
			bool persistentAuth = false;
			// Checks every entry from index 0 up to builder.o(). The name must equal
			// "Persistent-Auth" exactly under ordinal, case-sensitive Equals. The loop does not
			// break, so with duplicate names the last entry wins.
			for (int i = 0; i < builder.o(); i++) {
				if (builder.gh(i).Equals("Persistent-Auth")) {
					persistentAuth = StringHelper.o(builder.gJ(i), "true");
				}
			}
			
			// These calls come after the scan, so the scan reads the entries as they were before
			// builder.G() and builder.yG() ran.
			builder.G();
			builder.yG();

			
			// The option string is added, and the flag set, only after G() and yG() have run.
			if (persistentAuth) {
				builder.NZ("PostDataAfterNegotiate=false");
				persistentAuthEnabled = true;
			}
		}
		
		/// <summary>
		/// Passes 0, so the offset is always zeroed.
		/// </summary>
		internal void ResetState() {
			ResetConnection(0);
		}
		
		internal void MarkFaulted() {
			faulted = true;
		}
		
		/// <summary>
		/// Only ConnectionCloseException is caught; other exceptions reach the caller. If D(null)
		/// throws, T(false) does not run.
		/// </summary>
		internal void TryResetOptions() {
			try {
				builder.D(null);
				builder.T(false);
			}
			catch (ConnectionCloseException e) {
			}
		}
		
		/// <summary>
		/// Uri.Host holds no port and Uri.Scheme is lower-case. For example, a URL with an
		/// upper-case HTTPS scheme and port 8443 sends "https" and the bare host name, and the port
		/// is dropped.
		/// </summary>
		private void ApplyUrl(string s) 
		{
			// fill in the other pieces from the URL			
			System.Uri url = new System.Uri(s);
			
			builder.Np(url.Host);
			
			builder.Ne(url.Scheme);
		
			
		}
	}
	

	
	
	/// <summary>
	/// A singleton validator that accepts whatever it is given: ValidateCertificate leaves
	/// verifyCert unchanged. It is the default CertificateValidator.Validator and is what both
	/// SslConfigurator.CreateValidator overloads return.
	/// </summary>
	internal class NoOpCertificateValidator : CertificateValidatorBase {
		private NoOpCertificateValidator() {
		}
		public void ValidateCertificate(EvdeFen.Sql.ILogger logger, byte[] acceptedCert, object state, bool[] verifyCert) {
			//empty method
		}

		/// <summary>
		/// Returning false makes OnCertificateValidation run the chain check whenever skip[0] is
		/// still false.
		/// </summary>
		public bool IsValidationDisabled() {
			return false;
		}
		public static NoOpCertificateValidator Instance = new NoOpCertificateValidator();
	}
	
	/// <summary>
	/// An instance collects client and server messages and reacts to certificate callbacks for one
	/// ConnectionContext. The static members parse, match and log certificates and never throw from
	/// their logging paths.
	/// </summary>
	internal class CertificateValidator {
		/// <summary>
		/// Values are looked up through zH and zR with keys such as "sslcert", "logger" and
		/// "connectionid".
		/// </summary>
		protected internal ConnectionContext Connection;
		/// <summary>
		/// Set only after ValidateConnectionCertificate returns without an exception.
		/// </summary>
		protected internal byte[] LastCertificate;
		/// <summary>
		/// Handed to Validator.ValidateCertificate without change on every certificate callback.
		/// </summary>
		public object ValidationState;
		protected internal MessageList ClientMessages = new MessageList();
		/// <summary>
		/// Every exception, including an InvalidCastException from a "logger" entry that is not an
		/// ILogger, is swallowed. The entry is logged with a null prefix.
		/// </summary>
		public static void LogServerCertificate(ConnectionContext context, string acceptedCert, byte[] certData, bool accepted) {
			try {
				CertificateValidator.LogCertificateResult((EvdeFen.Sql.ILogger)context.zR("logger"), acceptedCert, certData, accepted);
			} catch (System.Exception) {
			}
		}

        /// <summary>
        /// Logs at Info whenever a logger is present. Unlike LogCertificateDetails, it does not ask
        /// IsEnabled first.
        /// </summary>
        public static void LogCertificateAccepted(string prefix, EvdeFen.Sql.ILogger logger, string certInfo, bool accepted)
        {
            try {
                if (logger != null) {
                    logger.Log(EvdeFen.Sql.LogLevel.Info, LogModules.E.L(prefix), "Certificate validation complete. Server Certificate: [{0}] Accepted: {1}", new object[] { certInfo, AttributeMatcher.Dy(accepted) });
                }
            } catch (System.Exception) {
            }
        }
        /// <summary>
        /// Same as LogCertificateDetails with a null prefix.
        /// </summary>
        public static void LogCertificateResult(EvdeFen.Sql.ILogger logger, string acceptedCert, byte[] certData, bool accepted) {
			CertificateValidator.LogCertificateDetails(null, logger, acceptedCert, certData, accepted);
		}
        

		/// <summary>
		/// Asks IsEnabled for Debug first, so AttributeMatcher.yI runs on the certificate bytes
		/// only when the entry would be written.
		/// </summary>
		public static void LogCertificateDetails(string prefix, EvdeFen.Sql.ILogger logger, string acceptedCert, byte[] certData, bool accepted) {
            try {
                if (logger != null && logger.IsEnabled(EvdeFen.Sql.LogLevel.Debug, LogModules.E))
                {
                    logger.Log(EvdeFen.Sql.LogLevel.Debug, LogModules.E.L(prefix), "Certificate validation complete. User Authorized SSL Cert: [{0}] Server Cert: [{1}] Accepted: {2}", new object[] { acceptedCert, AttributeMatcher.yI(certData), AttributeMatcher.Dy(accepted) });
                }
            } catch (System.Exception) {
            }
		}
		/// <summary>
		/// Writes one Verbose entry only when the level is enabled and certs is non-null. The entry
		/// starts with a "Server Certs:" or "Client Certs:" header line, and each certificate then
		/// adds the "Server Cert" or "Client Cert" prefix, followed by DX text built from its index
		/// and its yI rendering.
		/// </summary>
		public static void LogCertificateList(EvdeFen.Sql.ILogger logger, ItemList<byte[]> certs, bool isServer) {
            try {
                if (logger != null && logger.IsEnabled(EvdeFen.Sql.LogLevel.Verbose, LogModules.E)) {
                    if (certs != null)
                    {
                        TextBuffer text = new TextBuffer();
                        if(isServer) {
                            text.jFF("Server Certs:\r\n");
                        } else {
                            text.jFF("Client Certs:\r\n");
                        }

                        for (int d = 0; d < certs.uI(); d++)
                        {
                            if (isServer)
                            {
                                text.jFF("Server Cert");
							} else {
                                text.jFF("Client Cert");
							}
                            text.jFF(AttributeMatcher.DX("{0}: [{1}]\r\n", new string[] { "" + d, AttributeMatcher.yI(certs.Ic(d)) }));
                        }
                        logger.Log(EvdeFen.Sql.LogLevel.Verbose, LogModules.E, text.ToString());
                    }
                }
            }
            catch (System.Exception) {
            }
		}
		protected internal bool Enabled = true;
        /// <summary>
        /// A null context returns the incoming result unchanged. Otherwise "sslcert" and the logger
        /// are read from the context, and the chain check runs with a null log prefix. A failing
        /// cast here reaches the caller.
        /// </summary>
        public static bool ValidateConnectionCertificate(ConnectionContext context, byte[] certData, bool result) {
            if (context == null) {
                return result;
            }
            string sslCert = context.zH("sslcert");
            EvdeFen.Sql.ILogger logger = (EvdeFen.Sql.ILogger)context.zR("logger");
            return CertificateValidator.ValidateCertificateChain(null, sslCert, logger, certData, result);
        }
        /// <summary>
        /// The prefix argument is passed in the acceptedCert position, so it is matched as the
        /// accepted-certificate value, and the log prefix is null.
        /// </summary>
        public static bool ValidateTrustedCertificate(string prefix, EvdeFen.Sql.ILogger logger, byte[] certData, bool result)
        {
            return CertificateValidator.ValidateCertificateChain(null, prefix, logger, certData, result);
        }
        /// <summary>
        /// Decides by acceptedCert. Null, empty or "trusted" in any letter case returns the
        /// caller's result. "*" returns true. Any other value is matched against the certificates
        /// parsed from certData, first as a list of entries and then as PEM text. Only a match
        /// returns true; running out of matches, or any exception, returns false, whatever result
        /// was.
        /// </summary>
        public static bool ValidateCertificateChain(string prefix, string acceptedCert, EvdeFen.Sql.ILogger logger, byte[] certData, bool result)
        {
            bool result1 = false;

            string sslcert = acceptedCert;
            
            ItemList<byte[]> certsReceived = null;
            
            try {
                if (sslcert == null || sslcert.Length <= 0 || sslcert.ToLower().Equals("trusted"))
                {
                    // Only when the caller has already rejected the certificate are the received
                    // certificates parsed and each one logged at Info. If the collector saw no
                    // certificate, GetCertificates returns null, uI() throws, and the catch
                    // returns false.
                    if (!result) {
                        CertificateValidator.CertificateCollector collector = new CertificateValidator.CertificateCollector();
                        CertificateInspector inspector = new CertificateInspector(collector);
                        inspector.T(9);
                        inspector.s(certData);
                        inspector.b();
                        certsReceived = collector.GetCertificates();
                        for (int index = 0; index < certsReceived.uI(); index ++) {
                            inspector.G(certsReceived.Ic(index));
                            string certInfo = CertificateValidator.FormatCertificateInfo(inspector);
                            CertificateValidator.LogCertificateAccepted(prefix, logger, certInfo, result);
                        }
                    }

            		if (prefix == null) 
            		  CertificateValidator.LogCertificateDetails(null, logger, sslcert, certData, result);
            		else
            		  CertificateValidator.LogCertificateDetails(prefix, logger, sslcert, certData, result);
            		// In this mode the method returns the caller's verdict unchanged; it only
            		// logs.
            		return result;
            	}
            	else if (sslcert.Equals("*")) {
            	    
            		if (prefix == null) 
            		  CertificateValidator.LogCertificateDetails(null, logger, sslcert, certData, true);
            		else
            		  CertificateValidator.LogCertificateDetails(prefix, logger, sslcert, certData, true);
            		  
            		// Accepts any server certificate and logs it as accepted.
            		return true;
            	}
            	
            	
            	CertificateValidator.CertificateCollector collector1 = new CertificateValidator.CertificateCollector();
                CertificateInspector inspector1 = new CertificateInspector(collector1);
                inspector1.T(9);
                inspector1.s(certData);
                inspector1.b();
                // A null list, when no certificate reached the collector, makes the uI() calls
                // below throw, and the catch returns false.
                certsReceived = collector1.GetCertificates();
                
                
                string acceptedcerts = "";
                
                // Spaces and colons are removed, so "AB:CD EF" becomes "ABCDEF" before any
                // comparison.
                acceptedcerts = sslcert.Replace(" ", "").Replace(":", "");
                CertificateInspector checker = new CertificateInspector();

               
                string[] acceptedList;
                // Only a value containing ';' goes to StringHelper.D; any other value is one
                // entry.
                if (acceptedcerts.IndexOf(";") > -1)
                {
                	acceptedList = StringHelper.D(acceptedcerts, ";");
                }
                else
                {
                	acceptedList = new string[] {
						acceptedcerts
					};
                }

                // The outer loop runs over the accepted entries and the inner loop over the
                // received certificates, and the first match returns. When result is false, each
                // certificate is logged once for each entry it is checked against: two entries and
                // three certificates give six Info lines before a miss.
                foreach (string accepted in acceptedList)
                {
                	for (int index = 0; index < certsReceived.uI(); index++)
                	{
                		// The same checker is reused, so p() runs before each certificate is
                		// loaded with G.
                		checker.p();
                		checker.G(certsReceived.Ic(index));
                		string certInfo = CertificateValidator.FormatCertificateInfo(checker);
                		
                		if (!result) 
                          CertificateValidator.LogCertificateAccepted(prefix, logger, certInfo, result);
                		
                		// An entry matches when StringHelper.o accepts it against either
                		// checker.L() or checker.r().
                		if (StringHelper.o(accepted, checker.L())) {
                			if (prefix == null) 
                			  CertificateValidator.LogCertificateDetails(null, logger, sslcert, certData, true);
                			else
                			  CertificateValidator.LogCertificateDetails(prefix, logger, sslcert, certData, true);
                			return true;
                		}
                		else if (StringHelper.o(accepted, checker.r())) {
                			if (prefix == null) 
                			  CertificateValidator.LogCertificateDetails(null, logger, sslcert, certData, true);
                			else
                			  CertificateValidator.LogCertificateDetails(prefix, logger, sslcert, certData, true);
                			return true;
                		}
                	}
                }
                
                
                // Tested on the unstripped sslcert, so leading whitespace before the PEM header
                // skips this branch. PEM text has already gone through the list loop above as
                // entries, after stripping and splitting.
                if(sslcert.StartsWith("-----BEGIN RSA PUBLIC KEY-----") || sslcert.StartsWith("-----BEGIN CERTIFICATE-----"))                              
                {                        
                    CertificateValidator.CertificateCollector collector2 = new CertificateValidator.CertificateCollector();
                    checker.p();
                    // The checker is given a new collector, so userCerts holds only what the
                    // configured text produces and not the server's certificates.
                    checker.x(collector2);
                    checker.T(9);
                    checker.w(sslcert);
                    checker.b();
                    ItemList<byte[]> userCerts = collector2.GetCertificates();
                    for(int i = 0; i < certsReceived.uI(); i++)                          
                    {          
                        for(int j = 0; j < userCerts.uI(); j++)         
                        {                                                      
                            // Accepts on the first received and configured pair for which
                            // AttributeMatcher.yT returns true.
                            if(AttributeMatcher.yT(certsReceived.Ic(i), userCerts.Ic(j)))                                    
                            {                                            
                                // Logged through LogCertificateResult, which passes a null prefix,
                                // so the caller's prefix is not used on this path.
                                CertificateValidator.LogCertificateResult(logger, sslcert, certData, true);      
                                return true;                                     
                            }                    
                        }                
                    }  
                }    
                
            	
            }
            catch (System.Exception ex0) {
                // result1 is false already; any exception ends as a rejection.
                result1 = false;
            }

            // Reached only on a miss or after an exception; the early returns above skip this
            // Verbose list.
            if (certsReceived != null) {
            	CertificateValidator.LogCertificateList(logger, certsReceived, true);
            }

            // Always false at this point.
            return result1;
        }
        
        /// <summary>
        /// The template and the values of v(), U(), s() and m(), in that order, are passed to
        /// AttributeMatcher.DX.
        /// </summary>
        public static string FormatCertificateInfo(CertificateInspector c) {
            
            return AttributeMatcher.DX("Subject: {0} SubjectAltNames: {1} Issuer: {2} Expires: {3}", new string[] {
                c.v(),
                c.U(),
                c.s(),
                c.m()
            });
        }
        
        /// <summary>
        /// The status, phase-start and phase-end callbacks are accepted and ignored.
        /// </summary>
        public void OnStatusMessage(string prefix, string message) {
        }

        public void OnPhaseStart(int d) {
        }
        
        public void OnPhaseEnd(int b) {
        }

        /// <summary>
        /// The numeric argument is ignored; only the text is kept.
        /// </summary>
        public void RecordServerMessage(int d, string s) {
            this.ServerMessages.Add(s);
        }
        
        
        /// <summary>
        /// Field initializers run before the constructor, so this list exists even though it is
        /// declared after its first use.
        /// </summary>
        protected internal MessageList ServerMessages = new MessageList();

        
        /// <summary>
        /// skip is an in/out flag. When validation is active and skip[0] is false, the chain check
        /// runs with false as its incoming result, so "trusted" or empty sslcert leaves it false,
        /// while "*" or a match sets it true. Otherwise the certificate is only logged.
        /// Validator.ValidateCertificate then always runs and may change skip[0]. Every exception
        /// is swallowed.
        /// </summary>
        public void OnCertificateValidation(byte[] certData, string subject, string issuer, string status, bool[] skip) {
            if (!Validator.IsValidationDisabled() && !skip[0]) {
                try {
                    skip[0] = CertificateValidator.ValidateConnectionCertificate(this.Connection, certData, skip[0]);
                    LastCertificate = certData;
                }
                catch (System.Exception exc) {
                }
            }
            else {
                // Also taken when skip[0] is already true or the validator reports that validation
                // is disabled, as ConfigErrorCertificateValidator does.
                try {
                    
                    string sslCert = this.Connection.zH("sslcert");
                    CertificateValidator.LogServerCertificate(this.Connection, sslCert, certData, skip[0]);
                    
                }
                catch (System.Exception exc) {
                    
                }
            }
            
            try {
                // Runs on both branches. With ConfigErrorCertificateValidator this sets skip[0] to
                // false even after a successful match.
                Validator.ValidateCertificate((EvdeFen.Sql.ILogger)this.Connection.zR("logger"), certData, ValidationState, skip);
            }
            catch (System.Exception e7) {
                
            }
        }
        
        
        /// <summary>
        /// The message is stored before logging, so it is kept even if the lookup fails. Only
        /// ParseException is caught here; any other exception reaches the caller.
        /// </summary>
        public void RecordClientMessage(string s) {
            ClientMessages.Add(s);
            
            try {
                    EvdeFen.Sql.ILogger logger = (EvdeFen.Sql.ILogger)Connection.zR("logger");
                    if (logger != null) {
                        logger.Log(EvdeFen.Sql.LogLevel.Verbose, LogModules.E.L(Connection.zH("connectionid")), s);
                    }
            }
            catch (ParseException) {
            }
            
			
        }
        
        /// <summary>
        /// An empty hook that derived classes may override.
        /// </summary>
        protected virtual void OnConnected(ConnectionContext k) {
        }

        private bool pendingValidation = true;

        /// <summary>
        /// Holds the no-op singleton by default. Assigning ConfigErrorCertificateValidator.Instance
        /// turns off the chain check and forces a rejection.
        /// </summary>
        public CertificateValidatorBase Validator = NoOpCertificateValidator.Instance;

        public CertificateValidator() {
        }

        /// <summary>
        /// Gathers the certificates an inspector reports through OnCertificate, in arrival order
        /// and with duplicates kept. Every other callback is ignored.
        /// </summary>
        private sealed class CertificateCollector : CertificateHandlerBase {
			private ItemList<byte[]> certificates;
			/// <summary>
			/// Returns null until the first OnCertificate call, because the list is created lazily.
			/// </summary>
			public ItemList<byte[]> GetCertificates() {
				return certificates;
			}
			public void OnRecord(byte[] b, string s, string s2, string s3, int i, int i2) {
            }
			public void OnCertificate(byte[] certData, string subject, string issuer, string status, bool accepted) {
                if (certificates == null) {
                    certificates = new ItemList<byte[]>();
                }
                certificates.Add(certData);
            }
			public void OnAlert(int i, string s) {
            }
			public void OnFrame(string s, int i, string s2, int i2) {
            }
			public void OnNotice(string s) {
            }
			public void OnEvent(int i, string s, string s2) {
            }
		}
	}
	

	/// <summary>
	/// Declares no members; the protected constructor lets only derived types create instances.
	/// </summary>
	internal abstract class ConfigurationBase {
		protected ConfigurationBase() {
		}
	}
	

	/// <summary>
	/// A singleton that always rejects. It reports validation as disabled, so
	/// OnCertificateValidation skips the chain check; then ValidateCertificate sets verifyCert[0]
	/// to false before logging an Error.
	/// </summary>
	internal class ConfigErrorCertificateValidator : CertificateValidatorBase {
		private ConfigErrorCertificateValidator() {
		}
		public void ValidateCertificate(EvdeFen.Sql.ILogger logger, byte[] acceptedCert, object state, bool[] verifyCert) {
            // This is set before the log call, so the rejection holds even if a null logger makes
            // the next line throw.
            verifyCert[0] = false;
            logger.Log(EvdeFen.Sql.LogLevel.Error, LogModules.E, "Cannot validate SSL connection due to configuration error. See " +
				    "the log for details.");
		}
		public bool IsValidationDisabled() {
			return true;
		}
		public static ConfigErrorCertificateValidator Instance = new ConfigErrorCertificateValidator();
	}
	internal class SslConfigurator {
		
		/// <summary>
		/// Writes two Error entries, the message and then the exception; a null logger makes it do
		/// nothing.
		/// </summary>
		public static void LogInitializationFailure(EvdeFen.Sql.ILogger logger, System.Exception m) {
			if(logger != null) {
				logger.Log(EvdeFen.Sql.LogLevel.Error, LogModules.E, "Failed to initialize platform SSL validator.");
				logger.Log(EvdeFen.Sql.LogLevel.Error, LogModules.E, m);
			}
			return;
		}
		/// <summary>
		/// Tests the component's runtime type against each listed type in order, and the first test
		/// that matches picks the method. The setting string is passed unchanged and that method's
		/// string is returned.
		/// </summary>
		public static string GetComponentSetting(object component, string setting) {
			if (component is ConnectionStringBuilder) {
				return ((ConnectionStringBuilder)component).NZ(setting);
			}
			else if (component is FipsConfigurator) {
				return ((FipsConfigurator)component).n(setting);
			}
			else if(component is SslComponentBravo) {
				return ((SslComponentBravo)component).b(setting);
			}
			else if (component is SslComponentCharlie) {
				return ((SslComponentCharlie)component).RB(setting);
			}
		    else if (component is SslComponentDelta) {
		        return ((SslComponentDelta)component).RB(setting);
			}
			else if (component is SslComponentEcho) {
				return ((SslComponentEcho)component).RB(setting);
			}
			else if (component is SslComponentFoxtrot) {
				return ((SslComponentFoxtrot)component).y(setting);
			}
			else if (component is SslComponentGolf) {
				return ((SslComponentGolf)component).y(setting);
			}
			else if (component is SslComponentHotel) {
				return ((SslComponentHotel)component).i(setting);
			}
			else if (component is SslComponentIndia) {
				return ((SslComponentIndia)component).y(setting);
			}
			else if (component is SslComponentJuliet) {
				return ((SslComponentJuliet)component).s(setting);
			}
			else if (component is SslComponentKilo) {
				return ((SslComponentKilo)component).o(setting);
			}
			else if (component is SslComponentLima) {
				return ((SslComponentLima)component).e(setting);
			}
			else if (component is SslComponentMike) {
				return ((SslComponentMike)component).f(setting);
			}
			else if (component is SslComponentNovember) {
				return ((SslComponentNovember)component).U(setting);
			}
			else if (component is SslComponentOscar) {
				return ((SslComponentOscar)component).T(setting);
			}
			else if (component is SslComponentPapa) {
				return ((SslComponentPapa)component).D(setting);
			}
			else if (component is SslComponentQuebec) {
				return ((SslComponentQuebec)component).y(setting);
			}
			else if (component is SslComponentRomeo) {
				return ((SslComponentRomeo)component).D(setting);
			}
			else if (component is CertificateInspector) {
				return ((CertificateInspector)component).r(setting);
			}
			else if (component is SslComponentSierra) {
				return ((SslComponentSierra)component).s(setting);
			}
			else if (component is SslComponentTango) {
				return ((SslComponentTango)component).T(setting);
			}
			else if (component is SslComponentUniform) {
				return ((SslComponentUniform)component).D(setting);
			}
			else if (component is SslComponentVictor) {
				return ((SslComponentVictor)component).D(setting);
			}
			else if (component is SslComponentWhiskey) {
				return ((SslComponentWhiskey)component).y(setting);
			}
			else if (component is SslComponentXray) {
				return ((SslComponentXray)component).D(setting);
			}
			else if (component is SslComponentYankee) {
				return ((SslComponentYankee)component).D(setting);
			}
			else if (component is SslComponentZulu) {
				return ((SslComponentZulu)component).K(setting);
			}
			else if (component is SslComponentAlphaTwo) {
				return ((SslComponentAlphaTwo)component).G(setting);
			}
			else if (component is SslComponentBravoTwo) {
				return ((SslComponentBravoTwo)component).p(setting);
			}
			else if (component is SslComponentCharlieTwo) {
				return ((SslComponentCharlieTwo)component).p(setting);
			}
			else if (component is SslComponentDeltaTwo) {
				return ((SslComponentDeltaTwo)component).s(setting);
			}
			else if (component is SslComponentEchoTwo) {
				return ((SslComponentEchoTwo)component).D(setting);
				}
			else if (component is SslComponentFoxtrotTwo) {
				return ((SslComponentFoxtrotTwo)component).D(setting);
			}
			else if (component is SslComponentGolfTwo) {
				return ((SslComponentGolfTwo)component).x(setting);
			}
			else if (component is SslComponentHotelTwo) {
				return ((SslComponentHotelTwo)component).y(setting);
			}
			else if (component is SslComponentIndiaTwo) {
				return ((SslComponentIndiaTwo)component).D(setting);
			}
			else if (component is SslComponentJulietTwo) {
				return ((SslComponentJulietTwo)component).x(setting);
			}
			else if (component is SslComponentKiloTwo) {
				return ((SslComponentKiloTwo)component).T(setting);
			}
			else if (component is SslComponentLimaTwo) {
				return ((SslComponentLimaTwo)component).G(setting);
			}
			else if (component is SslComponentMikeTwo) {
				return ((SslComponentMikeTwo)component).L(setting);
			}
			else if (component is SslComponentNovemberTwo) {
				return ((SslComponentNovemberTwo)component).q(setting);
			}
			else if (component is SslComponentOscarTwo) {
				return ((SslComponentOscarTwo)component).y(setting);
			}
			else if (component is SslComponentPapaTwo) {
				return ((SslComponentPapaTwo)component).x(setting);
			}
			else if (component is SslComponentQuebecTwo) {
				return ((SslComponentQuebecTwo)component).G(setting);
			}
			else if (component is SslComponentRomeoTwo) {
				return ((SslComponentRomeoTwo)component).q(setting);
			}
			else if (component is SslComponentSierraTwo) {
				return ((SslComponentSierraTwo)component).G(setting);
			}
			else if (component is SslComponentTangoTwo) {
				return ((SslComponentTangoTwo)component).f(setting);
			}
			else if (component is SslComponentUniformTwo) {
				return ((SslComponentUniformTwo)component).y(setting);
			}
			else if (component is SslComponentVictorTwo) {
				return ((SslComponentVictorTwo)component).D(setting);
			}
			else if (component is SslComponentWhiskeyTwo) {
				return ((SslComponentWhiskeyTwo)component).D(setting);
			}
			else if (component is SslComponentXrayTwo) {
				return ((SslComponentXrayTwo)component).e(setting);
			}
			else if (component is SslComponentYankeeTwo) {
				return ((SslComponentYankeeTwo)component).D(setting);
			}
			else if (component is SslComponentZuluTwo) {
				return ((SslComponentZuluTwo)component).v(setting);
			}
			else if (component is SslComponentAlphaThree) {
				return ((SslComponentAlphaThree)component).q(setting);
			}
			else if (component is SslComponentBravoThree) {
				return ((SslComponentBravoThree)component).D(setting);
			}
			else if (component is SslComponentCharlieThree) {
				return ((SslComponentCharlieThree)component).D(setting);
			}
			else if (component is SslComponentDeltaThree) {
				return ((SslComponentDeltaThree)component).p(setting);
			}
			else if (component is SslComponentEchoThree) {
				return ((SslComponentEchoThree)component).w(setting);
			}
			else if (component is SslComponentFoxtrotThree) {
				return ((SslComponentFoxtrotThree)component).L(setting);
			}
			else if (component is SslComponentGolfThree) {
				return ((SslComponentGolfThree)component).J(setting);
			}
			else if (component is SslComponentHotelThree) {
				return ((SslComponentHotelThree)component).m(setting);
			}
			else if (component is SslComponentIndiaThree) {
				return ((SslComponentIndiaThree)component).RB(setting);
			}
			else if (component is SslComponentJulietThree) {
				return ((SslComponentJulietThree)component).s(setting);
			}
			else if (component is SslComponentKiloThree) {
				return ((SslComponentKiloThree)component).D(setting);
			}
			else if (component is SslComponentLimaThree) {
				return ((SslComponentLimaThree)component).D(setting);
			}
			else if (component is SslComponentMikeThree) {
				return ((SslComponentMikeThree)component).o(setting);
			}
			else if (component is SslComponentNovemberThree) {
				return ((SslComponentNovemberThree)component).RB(setting);
			}
			else if (component is SslComponentOscarThree) {
				return ((SslComponentOscarThree)component).v(setting);
			}
			else if (component is SslComponentPapaThree) {
				return ((SslComponentPapaThree)component).i(setting);
			}
			else if (component is SslComponentQuebecThree) {
				return ((SslComponentQuebecThree)component).y(setting);
			}
			else if (component is SslComponentRomeoThree) {
				return ((SslComponentRomeoThree)component).D(setting);
			}
			else if (component is SslComponentSierraThree) {
				return ((SslComponentSierraThree)component).J(setting);
			}
			else if (component is SslComponentTangoThree) {
				return ((SslComponentTangoThree)component).D(setting);
			}
			else if (component is SslComponentUniformThree) {
				return ((SslComponentUniformThree)component).y(setting);
			}
			else if (component is SslComponentVictorThree) {
				return ((SslComponentVictorThree)component).K(setting);
			}
			else if (component is SslComponentWhiskeyThree) {
				return ((SslComponentWhiskeyThree)component).K(setting);
			}
			else if (component is SslComponentXrayThree) {
				return ((SslComponentXrayThree)component).D(setting);
			}
			else if (component is SslComponentYankeeThree) {
				return ((SslComponentYankeeThree)component).D(setting);
			}
			else if (component is SslComponentZuluThree) {
				return ((SslComponentZuluThree)component).s(setting);
			}
			else if (component is SslComponentAlphaFour) {
				return ((SslComponentAlphaFour)component).o(setting);
			}
			else if (component is SslComponentBravoFour) {
				return ((SslComponentBravoFour)component).U(setting);
			}
			else if (component is SslComponentCharlieFour) {
				return ((SslComponentCharlieFour)component).T(setting);
			}
			else if (component is SslComponentDeltaFour) {
				return ((SslComponentDeltaFour)component).y(setting);
			}
			else if (component is SslComponentEchoFour) {
				return ((SslComponentEchoFour)component).D(setting);
			}
			else if (component is SslComponentFoxtrotFour) {
				return ((SslComponentFoxtrotFour)component).q(setting);
			}
			else if (component is SslComponentGolfFour) {
				return ((SslComponentGolfFour)component).y(setting);
			}
			else if (component is SslComponentHotelFour) {
				return ((SslComponentHotelFour)component).J(setting);
			}
			else if (component is SslComponentIndiaFour) {
				return ((SslComponentIndiaFour)component).T(setting);
			}
			else if (component is SslComponentJulietFour) {
				return ((SslComponentJulietFour)component).w(setting);
			}
			else if (component is SslComponentKiloFour) {
				return ((SslComponentKiloFour)component).C(setting);
			}
			else if (component is SslComponentLimaFour) {
				return ((SslComponentLimaFour)component).y(setting);
			}
			else if (component is SslComponentMikeFour) {
				return ((SslComponentMikeFour)component).T(setting);
			}
			else if (component is SslComponentNovemberFour) {
				return ((SslComponentNovemberFour)component).o(setting);
			}
			else if (component is SslComponentOscarFour) {
				return ((SslComponentOscarFour)component).q(setting);
			}
			else if (component is SslComponentPapaFour) {
				return ((SslComponentPapaFour)component).m(setting);
			}
			else if (component is SslComponentQuebecFour) {
				return ((SslComponentQuebecFour)component).go(setting);
			}
			else if (component is SslComponentRomeoFour) {
				return ((SslComponentRomeoFour)component).D(setting);
			}
			else if (component is SslComponentSierraFour) {
				return ((SslComponentSierraFour)component).D(setting);
			}
			else if (component is SslComponentTangoFour) {
				return ((SslComponentTangoFour)component).w(setting);
			}
			else if (component is SslComponentUniformFour) {
				return ((SslComponentUniformFour)component).D(setting);
			}
			else if (component is SslComponentVictorFour) {
				return ((SslComponentVictorFour)component).h(setting);
			}
			else if (component is SslComponentWhiskeyFour) {
				return ((SslComponentWhiskeyFour)component).m(setting);
			}

			else {
				// Reached for any unlisted type and also for null, since a null component fails
				// every is test; null then gives the message "Object  is not a configurable
				// component".
				throw new System.Exception("Object " + component + " is not a configurable component");
			}		
		}
		/// <summary>
		/// Sends the setting to the method for the component's runtime type, discarding any return
		/// value. It handles fewer types than GetComponentSetting, so a component such as
		/// SslComponentHotel or CertificateInspector ends at the throw below.
		/// </summary>
		public static void SetComponentSetting(object component, string setting) {
			if (component is ConnectionStringBuilder) {
				((ConnectionStringBuilder)component).NT(setting);
			}
			else if (component is FipsConfigurator) {
				((FipsConfigurator)component).C(setting);
			}
			else if(component is SslComponentBravo) {
				((SslComponentBravo)component).q(setting);
			}
			else if (component is SslComponentCharlie) {
				((SslComponentCharlie)component).RY(setting);

			}
		    else if (component is SslComponentDelta) {
		        ((SslComponentDelta)component).RY(setting);
			}
			else if (component is SslComponentEcho) {
				((SslComponentEcho)component).RY(setting);
			}
			else if (component is SslComponentFoxtrot) {
				((SslComponentFoxtrot)component).D(setting);
			}
			else if (component is SslComponentGolf) {
				((SslComponentGolf)component).D(setting);
			}
			else if (component is SslComponentIndia) {
				((SslComponentIndia)component).D(setting);
			}
			else if (component is SslComponentJuliet) {
				((SslComponentJuliet)component).p(setting);
			}
			else if (component is SslComponentKilo) {
				((SslComponentKilo)component).w(setting);
			}
			else if (component is SslComponentLima) {
				((SslComponentLima)component).C(setting);
			}
			else if (component is SslComponentMike) {
				((SslComponentMike)component).q(setting);
			}
			else if (component is SslComponentNovember) {
				((SslComponentNovember)component).p(setting);
			}
			else if (component is SslComponentPapa) {
				((SslComponentPapa)component).J(setting);
			}
			else if (component is SslComponentQuebec) {
				((SslComponentQuebec)component).D(setting);
				
			}
            else if (component is SslComponentSierra) {
                ((SslComponentSierra)component).m(setting);
            }
			else if (component is SslComponentWhiskey) {
				((SslComponentWhiskey)component).D(setting);
			}
			else if (component is SslComponentGolfTwo) {
				((SslComponentGolfTwo)component).K(setting);
			}
			else if (component is SslComponentHotelTwo) {
				((SslComponentHotelTwo)component).D(setting);
			}
			else if (component is SslComponentUniformTwo) {
				((SslComponentUniformTwo)component).D(setting);
			}
			else if (component is SslComponentWhiskeyTwo) {
					((SslComponentWhiskeyTwo)component).J(setting);
				}
			else if (component is SslComponentZuluTwo) {
				((SslComponentZuluTwo)component).w(setting);
				}
			else if (component is SslComponentFoxtrotThree) {
				((SslComponentFoxtrotThree)component).D(setting);
			}
			else if (component is SslComponentHotelThree) {
				((SslComponentHotelThree)component).p(setting);
			}
			else if (component is SslComponentIndiaThree) {
				((SslComponentIndiaThree)component).RY(setting);
			}
			else if (component is SslComponentJulietThree) {
				((SslComponentJulietThree)component).q(setting);
			}
			else if (component is SslComponentPapaThree) {
				((SslComponentPapaThree)component).G(setting);
			}
			else if (component is SslComponentQuebecThree) {
				((SslComponentQuebecThree)component).D(setting);
			}
			else if (component is SslComponentSierraThree) {
				((SslComponentSierraThree)component).p(setting);
			}
			else if (component is SslComponentUniformThree) {
				((SslComponentUniformThree)component).L(setting);
			}
			else if (component is SslComponentWhiskeyThree) {
				((SslComponentWhiskeyThree)component).o(setting);
			}
			else if (component is SslComponentBravoFour) {
				((SslComponentBravoFour)component).D(setting);
			}
			else if (component is SslComponentCharlieFour) {
				((SslComponentCharlieFour)component).w(setting);
			}
			else if (component is SslComponentLimaFour) {
				((SslComponentLimaFour)component).D(setting);
			}
			else if (component is SslComponentTangoFour) {
				((SslComponentTangoFour)component).o(setting);
				
			}
			else {
				throw new System.Exception("Object " + component + " is not an SSL-enabled component");
			}

		}
		/// <summary>
		/// Passes the store type, store, password and subject unchanged to the component's method.
		/// It accepts the same set of types as SetComponentSetting and rejects all others with the
		/// same message.
		/// </summary>
		public static void ApplyComponentSslSetting(object component, int storeType, string store, string password, string subject) {
			if (component is ConnectionStringBuilder) {
				((ConnectionStringBuilder)component).D(storeType, store, password, subject);
			}
			else if (component is FipsConfigurator) {
				((FipsConfigurator)component).D(storeType, store, password, subject);
			}
			else if(component is SslComponentBravo) {
				((SslComponentBravo)component).q(storeType, store, password, subject);
			}
			else if (component is SslComponentCharlie) {
				((SslComponentCharlie)component).uB(storeType, store, password, subject);

			} 
		    else if (component is SslComponentDelta) {
		        ((SslComponentDelta)component).uB(storeType, store, password, subject);
			}
			else if (component is SslComponentEcho) {
				((SslComponentEcho)component).uB(storeType, store, password, subject);
			}
			else if (component is SslComponentFoxtrot) {
				((SslComponentFoxtrot)component).K(storeType, store, password, subject);
			}
			else if (component is SslComponentGolf) {
				((SslComponentGolf)component).L(storeType, store, password, subject);
			}
			else if (component is SslComponentIndia) {
				((SslComponentIndia)component).w(storeType, store, password, subject);
			}
			else if (component is SslComponentJuliet) {
				((SslComponentJuliet)component).h(storeType, store, password, subject);
			}
			else if (component is SslComponentKilo) {
				((SslComponentKilo)component).q(storeType, store, password, subject);
			}
			else if (component is SslComponentLima) {
				((SslComponentLima)component).K(storeType, store, password, subject);
			}
			else if (component is SslComponentMike) {
				((SslComponentMike)component).o(storeType, store, password, subject);
			}
			else if (component is SslComponentNovember) {
				((SslComponentNovember)component).uY(storeType, store, password, subject);
			}
			else if (component is SslComponentPapa) {
				((SslComponentPapa)component).o(storeType, store, password, subject);
			}
			else if (component is SslComponentQuebec) {
				((SslComponentQuebec)component).L(storeType, store, password, subject);
			}
            else if (component is SslComponentSierra) {
                ((SslComponentSierra)component).v(storeType, store, password, subject);
            }
			else if (component is SslComponentWhiskey) {
				((SslComponentWhiskey)component).D(storeType, store, password, subject);
			}
			else if (component is SslComponentGolfTwo) {
				((SslComponentGolfTwo)component).J(storeType, store, password, subject);
			}
			else if (component is SslComponentHotelTwo) {
				((SslComponentHotelTwo)component).y(storeType, store, password, subject);
			}
			else if (component is SslComponentUniformTwo) {
				((SslComponentUniformTwo)component).J(storeType, store, password, subject);
				}
			else if (component is SslComponentWhiskeyTwo) {
				((SslComponentWhiskeyTwo)component).K(storeType, store, password, subject);
				}
			else if (component is SslComponentZuluTwo) {
					((SslComponentZuluTwo)component).D(storeType, store, password, subject);
				}
			else if (component is SslComponentFoxtrotThree) {
				((SslComponentFoxtrotThree)component).G(storeType, store, password, subject);
			}
			else if (component is SslComponentHotelThree) {
				((SslComponentHotelThree)component).D(storeType, store, password, subject);
			}
			else if (component is SslComponentIndiaThree) {
				((SslComponentIndiaThree)component).uB(storeType, store, password, subject);
			}
			else if (component is SslComponentJulietThree) {
				((SslComponentJulietThree)component).p(storeType, store, password, subject);
			}
			else if (component is SslComponentPapaThree) {
				((SslComponentPapaThree)component).D(storeType, store, password, subject);
			}
			else if (component is SslComponentQuebecThree) {
				((SslComponentQuebecThree)component).p(storeType, store, password, subject);
			}
			else if (component is SslComponentSierraThree) {
				((SslComponentSierraThree)component).q(storeType, store, password, subject);
			}
			else if (component is SslComponentUniformThree) {
				((SslComponentUniformThree)component).T(storeType, store, password, subject);
			}
			else if (component is SslComponentWhiskeyThree) {
				((SslComponentWhiskeyThree)component).D(storeType, store, password, subject);
			}
			else if (component is SslComponentBravoFour) {
				((SslComponentBravoFour)component).s(storeType, store, password, subject);
			}
			else if (component is SslComponentCharlieFour) {
				((SslComponentCharlieFour)component).K(storeType, store, password, subject);
			}
			else if (component is SslComponentLimaFour) {
				((SslComponentLimaFour)component).r(storeType, store, password, subject);
			}
			else if (component is SslComponentTangoFour) {
				((SslComponentTangoFour)component).J(storeType, store, password, subject);
			}

			else {
				throw new System.Exception("Object " + component + " is not an SSL-enabled component");
			}
		}
		/// <summary>
		/// When AttributeMatcher.DT reports true for the SSLServerCert value, the SSLCert property
		/// is read instead. The chosen value and the connection's logger then go to
		/// ApplyServerCertificate.
		/// </summary>
		public static void ApplyConnectionCertificate(object component, EvdeFen.Sql.IDataConnection c) {
			
			string w = c.GetConnectionProperty("SSLServerCert");
			
			if (AttributeMatcher.DT(w)) {
			    // Back-off to original property
			    w = c.GetConnectionProperty("SSLCert");
			}
			
			
			EvdeFen.Sql.ILogger logger = c.GetLogger();
			SslConfigurator.ApplyServerCertificate(component, w, logger);
		}
		/// <summary>
		/// Returns at once when AttributeMatcher.DT is true for the value. Every later step catches
		/// its own exception and only logs it at Debug when a logger is present, so an unsupported
		/// component type never makes this method throw.
		/// </summary>
		public static void ApplyServerCertificate(object component, string certificate, EvdeFen.Sql.ILogger logger) {
			if (AttributeMatcher.DT(certificate)) {
				return;
			}
			
			bool acceptAll = AttributeMatcher.gh("*", certificate);
			
			bool bRead = false;
			// When gh("*", certificate) is true, both the file step and the encoded step are
			// skipped; the SSLServerCACerts step further down still runs.
			if (!acceptAll) {
                // When Z holds, the raw string is tried through SetComponentSetting. bRead is set
                // only if that call returns without an exception.
                if (AttributeMatcher.Z(certificate)) {
                    try {
                        SslConfigurator.SetComponentSetting(component, certificate);
                        bRead = true;
                    } catch (System.Exception fileError) {
                        // Ignore, just means it didn't work.
                        if (logger != null) {
                            logger.Log(EvdeFen.Sql.LogLevel.Debug, LogModules.E, "SSLServerCert File: {0}", AttributeMatcher.fy(fileError));
                        }
                    }
                }

                // Runs when Z was false or SetComponentSetting threw. The gN form of the
                // certificate goes to ApplyComponentSslSetting with store type 9, an empty
                // password and subject "*".
                if (!bRead) {
                    try {
                        // Assume "encoded"
                        SslConfigurator.ApplyComponentSslSetting(component, 9, AttributeMatcher.gN(certificate, false), "", "*");
                    } catch (System.Exception ex9) {
                        // Ignore, just means it didn't work.
                        if (logger != null) {
                            logger.Log(EvdeFen.Sql.LogLevel.Debug, LogModules.E, "SSLServerCert Encoded: {0}", AttributeMatcher.fy(ex9));
                        }
                    }
                }
            }
                
			try {
				// Runs in every case that reaches here. The "SSLServerCACerts=" string goes
				// through GetComponentSetting and the returned value is discarded.
				SslConfigurator.GetComponentSetting(component, "SSLServerCACerts=" + AttributeMatcher.gN(certificate, false));
			} catch (System.Exception ex9) {
				// Ignore, just means it didn't work.
				if (logger != null) {
					logger.Log(EvdeFen.Sql.LogLevel.Debug, LogModules.E, "SSLServerCACert: {0}", AttributeMatcher.fy(ex9));
				}
			}
		}
		
		/// <summary>
		/// Both overloads ignore their argument and return the no-op singleton.
		/// </summary>
		public static CertificateValidatorBase CreateValidator(JsonNodeBuilder u) {
			return NoOpCertificateValidator.Instance;
		}

		public static CertificateValidatorBase CreateValidator(EvdeFen.Sql.IDataConnection u) {
			return NoOpCertificateValidator.Instance;
		}
		public SslConfigurator() {
		}
	
	}
	
	/// <summary>
	/// A character state machine for sectioned configuration text. Top-level lines hold '[' tags,
	/// '#' comments or include and includedir commands. Section bodies hold name = value lines, '#'
	/// comments and '{' '}' nested blocks. Each event is forwarded to the ParserHandler. Any format
	/// error throws through Fail.
	/// </summary>
	internal sealed class ConfigFileParser : TextParserBase {
		
		/// <summary>
		/// 0 is top level, 1 a tag name, 2 waiting for an attribute, 3 an attribute name, 4 waiting
		/// for '=', 5 a value, 6 and 7 comments at top level and in a section, 8 a command word, 9
		/// an include file name, 10 an includedir name, and 11 the rest of an unknown command line.
		/// </summary>
		private int state;
		private ParserHandler handler;
		/// <summary>
		/// Constructed with this parser as its target; ParseStream writes raw bytes to it.
		/// </summary>
		private StreamingDecoder decoder;
		private TextBuffer buffer;
		/// <summary>
		/// -1 until the first ']' closes a tag. While it is above -1, the open '[' section is ended
		/// before the next tag and at end of input. Brace-opened sections do not change it.
		/// </summary>
		private int sectionIndex;
		/// <summary>
		/// Created on first use. CreateIncludeParser shares the same list instance with child
		/// parsers, so a directory added to it is seen by them too.
		/// </summary>
		private ItemList<string> includeDirectories;
		
		
		/// <summary>
		/// Set when '{' follows '%' inside a value, so the next '}' is kept as text. For "v =
		/// a%{b}" the value is "a%{b}" and no section events fire.
		/// </summary>
		private bool escaping;
		/// <summary>
		/// Used only in state 4's error message.
		/// </summary>
		private string currentAttribute = "";

		public ConfigFileParser(
			ParserHandler parserHandler	
		) {
		
			// May be null; all four event helpers then drop their events.
			handler = parserHandler;

			decoder = new StreamingDecoder(1024, this);

			state = 0;
			sectionIndex = -1;
			buffer = new TextBuffer(100);
		}
		
		public void AddIncludeDirectory(string s) {
			if (includeDirectories == null) {
				includeDirectories = new ItemList<string>();
			}
			
			includeDirectories.Add(s);
		}

		public void ParseFile(string path) {
			ConfigFile file = new ConfigFile(path);

			// If either check on the file fails, Fail throws and nothing is parsed.
			if (!file.o() || !file.gf()) {

				Fail("Unable to open the file '" + path + "'");
			}

			file = new ConfigFile(path).Z();
			string directory = file.D();

			// The directory is registered before parsing, so IncludeFile can search it for bare
			// include names.
			if (directory != null && directory.Length > 0) {
				AddIncludeDirectory(directory);
			}

			ParseFromPath(path);
		}
		public void ParseStream(ByteSource2 source) {

			byte[] chunk = new byte[1024];
			int read;
			// The loop ends only when y returns a negative count; a count of 0 writes nothing and
			// reads again.
			while (((read = source.y(chunk)) > -1)) {
				
				decoder.Write(chunk, 0, read);
			}

			// Flushes a value left open at end of input with no final line break. Leftover text in
			// any other state, such as an include name with no line break after it, is not
			// processed.
			if (buffer.m() > 0) {

				int current = state;
				if (current == 5) {

                    SetAttributeValue(buffer.ToString());
					buffer.K(0);
					state = 2;
				}
			}
			
			
			// Closes the last '[' section; brace sections left open are not closed here.
			if (sectionIndex > -1) {
				EndSection();
			}

		}
		public void ParseFromPath(string path) {

			FileByteSource source = new FileByteSource(path);

			try {
				ParseStream(source);
			}
			finally {
				// Runs in finally, so jkk is called on the source even when parsing throws.
				source.jkk();
			}
		}
		
		public void ParseChar(char ch) {

			switch (state) {
				// Whitespace is skipped. '[' starts a tag and '#' a comment. Any other character
				// is kept as the first letter of a command word.
				case 0:
					// = "PARSE_BLANK";
					if (!IsWhitespace(ch)) {
						if ('[' == ch) {
							
							state = 1;

						} else if ('#' == ch) {
							state = 6;
						}
						else {
							buffer.jFF(ch);
							state = 8;
						}
					}
					break;
				// Every character, including spaces and line breaks, is kept until ']'. For
				// example "[ main ]" begins a section named " main ". The previous '[' section is
				// ended first.
				case 1:
					// = "PARSE_TAG";
					if (']' == ch) {
						if (sectionIndex > -1) {
							EndSection();
						}
					    
						sectionIndex ++;
						BeginSection(buffer.ToString());
						buffer.K(0);
						state = 2;
					} else {
						buffer.jFF(ch);
					}

					break;
				// Top-level commands are not recognised here. "include x" inside a section reports
				// attribute name "include" and then fails in state 4 on 'x'. A '[' does not end
				// the current section; the ']' that completes the tag does. '}' ends a
				// brace-opened section.
				case 2:
					// = "PARSE_ATTROBUT";
					if (!IsWhitespace(ch)) {
						// '#' starts a comment only while no attribute text is buffered.
						if ('#' == ch && buffer.m() == 0) {
							state = 7;
						}
						else if ('[' == ch) {
							
							state = 1;
						} else if ('}' == ch) {
							
							EndSection();
							state = 2;
						}
						else {
							buffer.jFF(ch);
							state = 3;
						}
					}
					break;

				// A line break inside a name throws. '=' right after the name goes straight to the
				// value; a blank goes first to state 4.
				case 3:
					// = "PARSE_ATTROBUT_NAME";
					if (IsLineBreak(ch)) {
						Fail("Invalid format. It expects no EOL in tag name.");
					}
					if ('=' == ch) {
						this.SetAttributeName(buffer.ToString());
						buffer.K(0);
						state = 5;
					} else if (IsBlank(ch)) {
						this.SetAttributeName(buffer.ToString());
						buffer.K(0);
						state = 4;
					} else {
						buffer.jFF(ch);
					}

					break;
				// Blanks are skipped, and any other character but '=' throws. A line break is not
				// a blank, so "key \n" fails with the line break as the found character.
				case 4:
					// = "PARSE_ATTROBUT_NAME_EQ";
					if (!IsBlank(ch)) {
						if ('=' == ch) {
							state = 5;
						} else {
							Fail("Invalid format. It expects a '=' but found '" + ch + "'. Tag is: " + currentAttribute);
						}
					}
					break;
				// Blanks are skipped only while the buffer is empty, so leading blanks are trimmed
				// but trailing ones stay: "k =  v  \n" gives "v  ". With CRLF endings, '\r' sends
				// the value and '\n' is skipped in state 2.
				case 5:
					// = "PARSE_ATTROBUT_NAME_EQ_VALUE";
					if (IsBlank(ch) && buffer.m() == 0) {
					
					
						// trim, so do nothing
					} else {
						// A '{' that does not follow '%' opens an unnamed nested section after the
						// name has already been sent: "opts = {" calls jWQ("opts") and then
						// jWt(null).
						if ('{' == ch) {
							if (buffer.m() > 0) {
								char cp = buffer.U(buffer.m() - 1);
								if ('%' == cp) {
									escaping = true;
									buffer.jFF(ch);
								} else {
									BeginSection(null);
									state = 2;
								}
							} else {
								BeginSection(null);
								state = 2;
							}
						} else if ('}' == ch) {
							// A '}' that is not escaped ends the nested section and returns to
							// attribute parsing.
							if (escaping) {
								
								// escape
								buffer.jFF(ch);
								escaping = false;
							} else {
								EndSection();
								state = 2;
							}
						} else if (IsLineBreak(ch)) {
						
						    // EOL
							SetAttributeValue(buffer.ToString());
							buffer.K(0);
							state = 2;
						} else {
							buffer.jFF(ch);
						}
					}
					break;
				// A top-level comment runs to the line end and returns to state 0.
				case 6:

					if (IsLineBreak(ch)) {
					
					
						state = 0;
						
					}
					
					break;
				// A comment inside a section returns to state 2, so parsing continues inside the
				// section.
				case 7:

					if (IsLineBreak(ch)) {
					
					
						state = 2;

                    }
                    
					break;
				// The word ends at the first blank. "includedir" is checked before "include". A
				// line break before any blank throws, so a bare word such as "foo" on its own line
				// fails with the include message.
				case 8:
					if (IsBlank(ch)) {

						string command = buffer.ToString();
						buffer.K(0);
						if (StringHelper.o(command, "includedir")) {
							state = 10;
						} else if (StringHelper.o(command, "include")) {
							state = 9;
						} else {
							// An unknown command's line is skipped. State 11 then moves to state
							// 2, not state 0, so later lines are read as attributes.
							state = 11;
						}
                    }
					else if (IsLineBreak(ch)) {
						Fail("Invalid 'include' command. It expects a filename.");
					}
					else{
						buffer.jFF(ch);
					}
					break;
				// Everything after the separating blank is kept until the line end, including
				// extra blanks: "include  a.conf" with two spaces asks for " a.conf".
				case 9:
					// name
					if (IsLineBreak(ch)) {

						string fileName = buffer.ToString();
						buffer.K(0);
						IncludeFile(fileName);

						state = 0;
					}else {
						buffer.jFF(ch);
					}
					break;
				// Collects the directory name exactly as state 9 collects a file name, then lists
				// that directory.
				case 10:
					// directory
					if (IsLineBreak(ch)) {
					
						
						string directoryName = buffer.ToString();
						buffer.K(0);
						IncludeDirectory(directoryName);

						
						state = 0;
					}else {
						buffer.jFF(ch);
					}
					break;
				case 11:
					if (IsLineBreak(ch)) {
						state = 2;
					}
					break;
			}

		}

		/// <summary>
		/// len is used as an end index and not as a count: idx 2 and len 5 parse buf[2] to buf[4].
		/// A null buffer is ignored.
		/// </summary>
		public void ParseChars(
			char[] buf,
			int idx,
			int len
		){

			if (buf != null) {


				for (int i = idx; i < len; i++) {

					ParseChar(buf[i]);
				}
			}
		}

		private void BeginSection(string s) {
			if (handler != null) {
				handler.jWt(s);
			}
		}

		private void EndSection() {
			if (handler != null) {
				handler.jlg();
			}
		}

		/// <summary>
		/// currentAttribute is updated only when a handler is present.
		/// </summary>
		private void SetAttributeName(string s) {
			if (handler != null) {
				handler.jWQ(s);
				currentAttribute = s;
			}
		}
		private void SetAttributeValue(string s) {
			if (handler != null) {
				handler.jWV(s);
			}
		}
		
		/// <summary>
		/// When AttributeMatcher.DT is true for file.D() and include directories exist, each
		/// directory is joined with the file's y() value in list order, and the first candidate for
		/// which o() is true is used. If o() is false for the final file, nothing is parsed and no
		/// error is raised.
		/// </summary>
		private void IncludeFile(string s) {
			ConfigFile file = new ConfigFile(s);
			
			string fileName = file.y();

			if (AttributeMatcher.DT(file.D()) && includeDirectories != null) {
			
				for (int i = 0; i < includeDirectories.uI(); i++) {
					ConfigFile candidate = new ConfigFile(AttributeMatcher.h(includeDirectories.Ic(i), fileName));
					if (candidate.o()) {
						file = candidate;
						break;
					}
				}
			}

			if (file.o()) {
			
			
				// Entries for which gy() is true are skipped. A child parser sends its events to
				// the same handler, so included sections appear in line with the outer ones.
				if (!file.gy()) {
					try {
						CreateIncludeParser().ParseFromPath(file.f());
					}
					finally {
						// Set in finally, so the parser is back at top level even if the child
						// parse throws.
						state = 0;
					}
					
				}
			}

		}
		/// <summary>
		/// Only when o() and gy() both hold does IncludeFile run on each name from gT(), in the
		/// order returned; a null list does nothing.
		/// </summary>
		private void IncludeDirectory(string s) {
			
			ConfigFile directory = new ConfigFile(s);
			
			
			if (directory.o() && directory.gy()) {
				string[] y = directory.gT();
				
				if (y != null) {
					for (int i = 0; i < y.Length; i++) {
						IncludeFile(y[i]);
					}
				}
				
				
			}
			
		}

		/// <summary>
		/// The child shares the handler and the include-directory list. It starts with its own
		/// state 0, sectionIndex -1, buffer and escaping flag.
		/// </summary>
		private ConfigFileParser CreateIncludeParser() {

			ConfigFileParser g = new ConfigFileParser(handler);
	        g.includeDirectories = includeDirectories;
			return g;
		}

		/// <summary>
		/// Throws a plain System.Exception; the parser is left in whatever state it reached.
		/// </summary>
		private static void Fail(string a) {
			throw new System.Exception(a);
		}

		private static bool IsWhitespace(char ch) {

			return IsBlank(ch)||IsLineBreak(ch);
		}
		/// <summary>
		/// Only space and tab count as blanks; other whitespace such as form feed is an ordinary
		/// character.
		/// </summary>
		private static bool IsBlank(char ch) {

			return ' ' == ch || '\t' == ch;
		}
		/// <summary>
		/// Only CR and LF end a line, so a lone CR also counts as a line end.
		/// </summary>
		private static bool IsLineBreak(char ch) {

			return '\r' == ch || '\n' == ch;
		}
	}
}
