using System;
using System.ComponentModel;
using System.Data.CData.JSON;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;

namespace System.Data.CData.JSON
{
	/// <summary>
	/// The JSONConnectionStringBuilder facilitates the creation and management of the connection string used by the JSONConnection.
	/// </summary>
	public partial class JSONConnectionStringBuilder : DbConnectionStringBuilder
	{
		#region Properties
		/// <summary>
		/// The Unix epoch timestamp in milliseconds when the current Access Token was created.
		/// </summary>
		[DisplayName("OAuth Token Timestamp")]
		[Description("The Unix epoch timestamp in milliseconds when the current Access Token was created.")]
		[Category("OAuth")]
		[DefaultValue("")]
		[RefreshProperties(RefreshProperties.All)]
		public string OAuthTokenTimestamp
		{
			// The getter returns the backing field rather than reading the connection-string
			// dictionary, so the field and the key passed to SetValue must always be updated
			// together. Every setter in this class writes the field first and then calls SetValue.
			get { return _OAuthTokenTimestamp; }
			// The key passed to SetValue is the spaced display name, "OAuth Token Timestamp", not
			// the property name. Keep it identical to the DisplayName attribute so the grid label
			// and the connection-string key stay the same text. The value is kept as a string of
			// epoch milliseconds; no numeric check is made here.
			set { _OAuthTokenTimestamp = value; SetValue("OAuth Token Timestamp", value); }
		}

		/// <summary>
		/// The verifier code returned from the OAuth authorization URL.
		/// </summary>
		[DisplayName("OAuth Verifier")]
		[Description("The verifier code returned from the OAuth authorization URL.")]
		[Category("OAuth")]
		[DefaultValue("")]
		[RefreshProperties(RefreshProperties.All)]
		public string OAuthVerifier
		{
			get { return _OAuthVerifier; }
			// The verifier is stored as given. An empty string matches the DefaultValue, so the
			// grid does not show it as changed.
			set { _OAuthVerifier = value; SetValue("OAuth Verifier", value); }
		}

		/// <summary>
		/// The version of OAuth being used.
		/// </summary>
		[DisplayName("OAuth Version")]
		[Description("The version of OAuth being used.")]
		[TypeConverter(typeof(JSONConnectionStringBuilderConverter))]
		[CandidateValue("Disabled,1.0,2.0")]
		[Category("OAuth")]
		[DefaultValue("Disabled")]
		[RefreshProperties(RefreshProperties.All)]
		public string OAuthVersion
		{
			get { return _OAuthVersion; }
			// CandidateValue limits the grid's drop-down to "Disabled", "1.0" and "2.0" through
			// JSONConnectionStringBuilderConverter. The setter itself does not check the value, so
			// code can still assign any string.
			set { _OAuthVersion = value; SetValue("OAuth Version", value); }
		}

		/// <summary>
		/// Use offline mode to get the data from the cache instead of the live source.
		/// </summary>
		[DisplayName("Offline")]
		[Description("Use offline mode to get the data from the cache instead of the live source.")]
		[Category("Caching")]
		[DefaultValue(false)]
		[RefreshProperties(RefreshProperties.All)]
		public bool Offline
		{
			get { return _Offline; }
			// A bool is passed to SetValue as-is. Conversion to connection-string text is left to
			// SetValue.
			set { _Offline = value; SetValue("Offline", value); }
		}

		/// <summary>
		/// The Oracle Cloud Object Storage namespace to use.
		/// </summary>
		[DisplayName("Oracle Namespace")]
		[Description("The Oracle Cloud Object Storage namespace to use.")]
		[Category("Connection")]
		[DefaultValue("")]
		[RefreshProperties(RefreshProperties.All)]
		public string OracleNamespace
		{
			get { return _OracleNamespace; }
			set { _OracleNamespace = value; SetValue("Oracle Namespace", value); }
		}

		/// <summary>
		/// These hidden properties are used only in specific use cases.
		/// </summary>
		[DisplayName("Other")]
		[Description("These hidden properties are used only in specific use cases.")]
		[Category("")]
		[DefaultValue("")]
		[RefreshProperties(RefreshProperties.All)]
		public string Other
		{
			get { return _Other; }
			// This value sits under an empty Category, like several other properties here. The
			// grid groups all of those properties together.
			set { _Other = value; SetValue("Other", value); }
		}

		/// <summary>
		/// The maximum number of results to return per page from JSON.
		/// </summary>
		[DisplayName("Pagesize")]
		[Description("The maximum number of results to return per page from JSON.")]
		[Category("")]
		[DefaultValue(1000)]
		[RefreshProperties(RefreshProperties.All)]
		public int Pagesize
		{
			get { return _Pagesize; }
			// The setter does not check the range: zero or negative page sizes are stored
			// unchanged. The DefaultValue of 1000 must stay an int literal so it matches the int
			// property type. A string "1000" would never compare equal, and the grid would always
			// show the value as changed.
			set { _Pagesize = value; SetValue("Pagesize", value); }
		}

		/// <summary>
		/// The password used to authenticate the user.
		/// </summary>
		[DisplayName("Password")]
		[Description("The password used to authenticate the user.")]
		[PasswordPropertyText(true)]
		[MyBrowsable]
		[Category("Authentication")]
		[DefaultValue("")]
		[RefreshProperties(RefreshProperties.All)]
		public string Password
		{
			get { return _Password; }
			// PasswordPropertyText masks the value in the grid only. The plain text is still held
			// in the field and handed to SetValue.
			set { _Password = value; SetValue("Password", value); }
		}

		/// <summary>
		/// Determines the character which will be used to replace the file separator.
		/// </summary>
		[DisplayName("Path Separator")]
		[Description("Determines the character which will be used to replace the file separator.")]
		[Category("")]
		[DefaultValue("_")]
		[RefreshProperties(RefreshProperties.All)]
		public string PathSeparator
		{
			get { return _PathSeparator; }
			// The value is a string, so nothing here limits it to one character. The "_" default
			// is a one-character string.
			set { _PathSeparator = value; SetValue("Path Separator", value); }
		}

		/// <summary>
		/// The allowed idle time for a connection before it is closed.
		/// </summary>
		[DisplayName("Pool Idle Timeout")]
		[Description("The allowed idle time for a connection before it is closed.")]
		[Category("")]
		[DefaultValue(60)]
		[RefreshProperties(RefreshProperties.All)]
		public int PoolIdleTimeout
		{
			get { return _PoolIdleTimeout; }
			// The pool settings are stored independently. Nothing here ensures that PoolMinSize
			// does not exceed PoolMaxSize, or that timeouts are positive.
			set { _PoolIdleTimeout = value; SetValue("Pool Idle Timeout", value); }
		}

		/// <summary>
		/// The maximum connections in the pool.
		/// </summary>
		[DisplayName("Pool Max Size")]
		[Description("The maximum connections in the pool.")]
		[Category("")]
		[DefaultValue(100)]
		[RefreshProperties(RefreshProperties.All)]
		public int PoolMaxSize
		{
			get { return _PoolMaxSize; }
			// The default of 100 pairs with a PoolMinSize default of 1. Any check between the two
			// happens elsewhere.
			set { _PoolMaxSize = value; SetValue("Pool Max Size", value); }
		}

		/// <summary>
		/// The minimum number of connections in the pool.
		/// </summary>
		[DisplayName("Pool Min Size")]
		[Description("The minimum number of connections in the pool.")]
		[Category("")]
		[DefaultValue(1)]
		[RefreshProperties(RefreshProperties.All)]
		public int PoolMinSize
		{
			get { return _PoolMinSize; }
			// The default is 1, so the minimum and maximum do not conflict with their own
			// defaults.
			set { _PoolMinSize = value; SetValue("Pool Min Size", value); }
		}

		/// <summary>
		/// The max seconds to wait for an available connection.
		/// </summary>
		[DisplayName("Pool Wait Time")]
		[Description("The max seconds to wait for an available connection.")]
		[Category("")]
		[DefaultValue(60)]
		[RefreshProperties(RefreshProperties.All)]
		public int PoolWaitTime
		{
			get { return _PoolWaitTime; }
			// This value is a count of seconds, as the description says. The default of 60 matches
			// the PoolIdleTimeout default.
			set { _PoolWaitTime = value; SetValue("Pool Wait Time", value); }
		}

		/// <summary>
		/// The Id of the project where your Google Cloud Storage instance resides.
		/// </summary>
		[DisplayName("Project Id")]
		[Description("The Id of the project where your Google Cloud Storage instance resides.")]
		[Category("Connection")]
		[DefaultValue("")]
		[RefreshProperties(RefreshProperties.All)]
		public string ProjectId
		{
			get { return _ProjectId; }
			set { _ProjectId = value; SetValue("Project Id", value); }
		}

		/// <summary>
		/// The authentication type to use to authenticate to the ProxyServer proxy.
		/// </summary>
		[DisplayName("Proxy Auth Scheme")]
		[Description("The authentication type to use to authenticate to the ProxyServer proxy.")]
		[TypeConverter(typeof(JSONConnectionStringBuilderConverter))]
		[CandidateValue("BASIC,DIGEST,NONE,NEGOTIATE,NTLM,PROPRIETARY")]
		[Category("Proxy")]
		[DefaultValue("BASIC")]
		[RefreshProperties(RefreshProperties.All)]
		public string ProxyAuthScheme
		{
			get { return _ProxyAuthScheme; }
			// The DefaultValue "BASIC" is one of the CandidateValue entries. Keep the two in step
			// so that resetting the value in the grid lands on a listed choice.
			set { _ProxyAuthScheme = value; SetValue("Proxy Auth Scheme", value); }
		}

		/// <summary>
		/// This indicates whether to use the system proxy settings or not. This takes precedence over other proxy settings, so you'll need to set ProxyAutoDetect to FALSE in order use custom proxy settings.
		/// </summary>
		[DisplayName("Proxy Auto Detect")]
		[Description("This indicates whether to use the system proxy settings or not. This takes precedence over other proxy settings, so you'll need to set ProxyAutoDetect to FALSE in order use custom proxy settings.")]
		[Category("Proxy")]
		[DefaultValue(true)]
		[RefreshProperties(RefreshProperties.All)]
		public bool ProxyAutoDetect
		{
			get { return _ProxyAutoDetect; }
			// Per the description, true takes precedence over ProxyServer, ProxyPort and the other
			// proxy fields. Those fields can be set, but they only matter once this is false. The
			// default is true.
			set { _ProxyAutoDetect = value; SetValue("Proxy Auto Detect", value); }
		}

		/// <summary>
		/// A semicolon separated list of destination hostnames or IPs that are exempt from connecting through the ProxyServer .
		/// </summary>
		[DisplayName("Proxy Exceptions")]
		[Description("A semicolon separated list of destination hostnames or IPs that are exempt from connecting through the ProxyServer .")]
		[Category("Proxy")]
		[DefaultValue("")]
		[RefreshProperties(RefreshProperties.All)]
		public string ProxyExceptions
		{
			get { return _ProxyExceptions; }
			// This is a semicolon-separated list kept as one string. Entries are not split or
			// trimmed here.
			set { _ProxyExceptions = value; SetValue("Proxy Exceptions", value); }
		}

		/// <summary>
		/// A password to be used to authenticate to the ProxyServer proxy.
		/// </summary>
		[DisplayName("Proxy Password")]
		[Description("A password to be used to authenticate to the ProxyServer proxy.")]
		[PasswordPropertyText(true)]
		[Category("Proxy")]
		[DefaultValue("")]
		[RefreshProperties(RefreshProperties.All)]
		public string ProxyPassword
		{
			get { return _ProxyPassword; }
			// This value is masked in the grid, but stored in plain text in the same way as
			// Password.
			set { _ProxyPassword = value; SetValue("Proxy Password", value); }
		}

		/// <summary>
		/// The TCP port the ProxyServer proxy is running on.
		/// </summary>
		[DisplayName("Proxy Port")]
		[Description("The TCP port the ProxyServer proxy is running on.")]
		[Category("Proxy")]
		[DefaultValue(80)]
		[RefreshProperties(RefreshProperties.All)]
		public int ProxyPort
		{
			get { return _ProxyPort; }
			// The default of 80 is an int literal that matches the int type. The setter does not
			// check that the port is within the valid TCP range.
			set { _ProxyPort = value; SetValue("Proxy Port", value); }
		}

		/// <summary>
		/// The hostname or IP address of a proxy to route HTTP traffic through.
		/// </summary>
		[DisplayName("Proxy Server")]
		[Description("The hostname or IP address of a proxy to route HTTP traffic through.")]
		[Category("Proxy")]
		[DefaultValue("")]
		[RefreshProperties(RefreshProperties.All)]
		public string ProxyServer
		{
			get { return _ProxyServer; }
			set { _ProxyServer = value; SetValue("Proxy Server", value); }
		}

		/// <summary>
		/// The SSL type to use when connecting to the ProxyServer proxy.
		/// </summary>
		[DisplayName("Proxy SSL Type")]
		[Description("The SSL type to use when connecting to the ProxyServer proxy.")]
		[TypeConverter(typeof(JSONConnectionStringBuilderConverter))]
		[CandidateValue("AUTO,ALWAYS,NEVER,TUNNEL")]
		[Category("Proxy")]
		[DefaultValue("AUTO")]
		[RefreshProperties(RefreshProperties.All)]
		public string ProxySSLType
		{
			get { return _ProxySSLType; }
			// The CandidateValue list "AUTO,ALWAYS,NEVER,TUNNEL" drives the drop-down. The default
			// "AUTO" is the first entry.
			set { _ProxySSLType = value; SetValue("Proxy SSL Type", value); }
		}

		/// <summary>
		/// A user name to be used to authenticate to the ProxyServer proxy.
		/// </summary>
		[DisplayName("Proxy User")]
		[Description("A user name to be used to authenticate to the ProxyServer proxy.")]
		[Category("Proxy")]
		[DefaultValue("")]
		[RefreshProperties(RefreshProperties.All)]
		public string ProxyUser
		{
			get { return _ProxyUser; }
			set { _ProxyUser = value; SetValue("Proxy User", value); }
		}

		/// <summary>
		/// This property indicates whether or not to include pseudo columns as columns to the table.
		/// </summary>
		[DisplayName("Pseudo Columns")]
		[Description("This property indicates whether or not to include pseudo columns as columns to the table.")]
		[Category("")]
		[DefaultValue("")]
		[RefreshProperties(RefreshProperties.All)]
		public string PseudoColumns
		{
			get { return _PseudoColumns; }
			// The description speaks of including columns, yet the value is a free string with an
			// empty default rather than a bool.
			set { _PseudoColumns = value; SetValue("Pseudo Columns", value); }
		}

		/// <summary>
		/// Controls whether the provider will use relative column names.
		/// </summary>
		[DisplayName("Qualify Columns")]
		[Description("Controls whether the provider will use relative column names.")]
		[TypeConverter(typeof(JSONConnectionStringBuilderConverter))]
		[CandidateValue("None,Parent,Full")]
		[Category("Schema")]
		[DefaultValue("None")]
		[RefreshProperties(RefreshProperties.All)]
		public string QualifyColumns
		{
			get { return _QualifyColumns; }
			// The choices are "None", "Parent" and "Full", and the default is "None".
			set { _QualifyColumns = value; SetValue("Qualify Columns", value); }
		}

		/// <summary>
		/// You can use this property to enforce read-only access to JSON from the provider.
		/// </summary>
		[DisplayName("Readonly")]
		[Description("You can use this property to enforce read-only access to JSON from the provider.")]
		[Category("")]
		[DefaultValue(false)]
		[RefreshProperties(RefreshProperties.All)]
		public bool Readonly
		{
			get { return _Readonly; }
			// Only the flag is stored here. The enforcement of read-only access is done elsewhere.
			set { _Readonly = value; SetValue("Readonly", value); }
		}

		/// <summary>
		/// The hosting region for your S3-like Web Services.
		/// </summary>
		[DisplayName("Region")]
		[Description("The hosting region for your S3-like Web Services.")]
		[Category("Connection")]
		[DefaultValue("")]
		[RefreshProperties(RefreshProperties.All)]
		public string Region
		{
			get { return _Region; }
			set { _Region = value; SetValue("Region", value); }
		}

		/// <summary>
		/// The number of rows to scan when dynamically determining columns for the table.
		/// </summary>
		[DisplayName("Row Scan Depth")]
		[Description("The number of rows to scan when dynamically determining columns for the table.")]
		[Category("")]
		[DefaultValue("100")]
		[RefreshProperties(RefreshProperties.All)]
		public string RowScanDepth
		{
			get { return _RowScanDepth; }
			// This value is a string even though it holds a row count. Its DefaultValue is the
			// string "100" to match the string type. Turning the property into an int would also
			// require the DefaultValue to become an int, or the grid would show a mismatch.
			set { _RowScanDepth = value; SetValue("Row Scan Depth", value); }
		}

		/// <summary>
		/// The runtime key used for licensing.
		/// </summary>
		[DisplayName("RTK")]
		[Description("The runtime key used for licensing.")]
		[Category("")]
		[DefaultValue("")]
		[RefreshProperties(RefreshProperties.All)]
		public string RTK
		{
			get { string value = _RTK; return value; }
			// The value is stored as given. Nothing in this class reads or checks it.
			set { _RTK = value; SetValue("RTK", value); }
		}

		/// <summary>
		/// Specify scope to obtain the initial access and refresh token.
		/// </summary>
		[DisplayName("Scope")]
		[Description("Specify scope to obtain the initial access and refresh token.")]
		[Category("OAuth")]
		[DefaultValue("")]
		[RefreshProperties(RefreshProperties.All)]
		public string Scope
		{
			get { return _Scope; }
			set { _Scope = value; SetValue("Scope", value); }
		}

		/// <summary>
		/// Your  account secret key. This value is accessible from your security credentials page.
		/// </summary>
		[DisplayName("Secret Key")]
		[Description("Your  account secret key. This value is accessible from your security credentials page.")]
		[Category("Authentication")]
		[DefaultValue("")]
		[RefreshProperties(RefreshProperties.All)]
		public string SecretKey
		{
			get { return _SecretKey; }
			// The text "Your  account" in the description is shown to users as written.
			set { _SecretKey = value; SetValue("Secret Key", value); }
		}

		/// <summary>
		/// The edition of SharePoint being used. Set either SharePointOnline or SharePointOnPremise.
		/// </summary>
		[DisplayName("Share Point Edition")]
		[Description("The edition of SharePoint being used. Set either SharePointOnline or SharePointOnPremise.")]
		[MyBrowsable]
		[TypeConverter(typeof(JSONConnectionStringBuilderConverter))]
		[CandidateValue("SharePointOnline,SharePointOnPremise")]
		[Category("Authentication")]
		[DefaultValue("SharePointOnline")]
		[RefreshProperties(RefreshProperties.All)]
		public string SharePointEdition
		{
			get { return _SharePointEdition; }
			// MyBrowsable is placed here, on Password and on SSLMode, so visibility may differ
			// from the other properties. The default "SharePointOnline" is the first candidate.
			set { _SharePointEdition = value; SetValue("Share Point Edition", value); }
		}

		/// <summary>
		/// This setting specifies the threshold, in bytes, above which the provider will choose to perform a multipart upload rather than uploading everything in one request.
		/// </summary>
		[DisplayName("Simple Upload Limit")]
		[Description("This setting specifies the threshold, in bytes, above which the provider will choose to perform a multipart upload rather than uploading everything in one request.")]
		[Category("Connection")]
		[DefaultValue("")]
		[RefreshProperties(RefreshProperties.All)]
		public string SimpleUploadLimit
		{
			get { return _SimpleUploadLimit; }
			// The threshold is held as a string of bytes with an empty default. No number is
			// parsed here.
			set { _SimpleUploadLimit = value; SetValue("Simple Upload Limit", value); }
		}

		/// <summary>
		/// The authentication method to be used to log on to an SFTP server.
		/// </summary>
		[DisplayName("SSH Auth Mode")]
		[Description("The authentication method to be used to log on to an SFTP server.")]
		[TypeConverter(typeof(JSONConnectionStringBuilderConverter))]
		[CandidateValue("None,Password,Public_Key")]
		[Category("SSH")]
		[DefaultValue("Password")]
		[RefreshProperties(RefreshProperties.All)]
		public string SSHAuthMode
		{
			get { return _SSHAuthMode; }
			// The default "Password" is one of "None", "Password" and "Public_Key". It pairs with
			// SSHUser and SSHPassword.
			set { _SSHAuthMode = value; SetValue("SSH Auth Mode", value); }
		}

		/// <summary>
		/// A certificate to be used for authenticating the user.
		/// </summary>
		[DisplayName("SSH Client Cert")]
		[Description("A certificate to be used for authenticating the user.")]
		[Category("SSH")]
		[DefaultValue("")]
		[RefreshProperties(RefreshProperties.All)]
		public string SSHClientCert
		{
			get { return _SSHClientCert; }
			set { _SSHClientCert = value; SetValue("SSH Client Cert", value); }
		}

		/// <summary>
		/// The password of the SSHClientCert certificate if it has one.
		/// </summary>
		[DisplayName("SSH Client Cert Password")]
		[Description("The password of the SSHClientCert certificate if it has one.")]
		[PasswordPropertyText(true)]
		[Category("SSH")]
		[DefaultValue("")]
		[RefreshProperties(RefreshProperties.All)]
		public string SSHClientCertPassword
		{
			get { return _SSHClientCertPassword; }
			set { _SSHClientCertPassword = value; SetValue("SSH Client Cert Password", value); }
		}

		/// <summary>
		/// The type of SSHClientCert certificate.
		/// </summary>
		[DisplayName("SSH Client Cert Type")]
		[Description("The type of SSHClientCert certificate.")]
		[TypeConverter(typeof(JSONConnectionStringBuilderConverter))]
		[CandidateValue("USER,MACHINE,PFXFILE,PFXBLOB,JKSFILE,JKSBLOB,PEMKEY_FILE,PEMKEY_BLOB,PUBLIC_KEY_FILE,PUBLIC_KEY_BLOB,SSHPUBLIC_KEY_BLOB,P7BFILE,P7BBLOB,SSHPUBLIC_KEY_FILE,PPKFILE,PPKBLOB,XMLFILE,XMLBLOB")]
		[Category("SSH")]
		[DefaultValue("PUBLIC_KEY_FILE")]
		[RefreshProperties(RefreshProperties.All)]
		public string SSHClientCertType
		{
			get { return _SSHClientCertType; }
			// This candidate list differs from the SSLClientCertType list in both entries and
			// order. For example, it includes P7BBLOB, PPKBLOB and XMLBLOB. The two lists should
			// not be merged without care. The default is "PUBLIC_KEY_FILE".
			set { _SSHClientCertType = value; SetValue("SSH Client Cert Type", value); }
		}

		/// <summary>
		/// The SSH password.
		/// </summary>
		[DisplayName("SSH Password")]
		[Description("The SSH password.")]
		[PasswordPropertyText(true)]
		[Category("SSH")]
		[DefaultValue("")]
		[RefreshProperties(RefreshProperties.All)]
		public string SSHPassword
		{
			get { return _SSHPassword; }
			set { _SSHPassword = value; SetValue("SSH Password", value); }
		}

		/// <summary>
		/// The SSH user.
		/// </summary>
		[DisplayName("SSH User")]
		[Description("The SSH user.")]
		[Category("SSH")]
		[DefaultValue("")]
		[RefreshProperties(RefreshProperties.All)]
		public string SSHUser
		{
			get { return _SSHUser; }
			set { _SSHUser = value; SetValue("SSH User", value); }
		}

		/// <summary>
		/// The TLS/SSL client certificate store for SSL Client Authentication (2-way SSL).
		/// </summary>
		[DisplayName("SSL Client Cert")]
		[Description("The TLS/SSL client certificate store for SSL Client Authentication (2-way SSL).")]
		[Editor(typeof(System.ComponentModel.Design.MultilineStringEditor), typeof(UITypeEditor))]
		[Category("SSL")]
		[DefaultValue("")]
		[RefreshProperties(RefreshProperties.All)]
		public string SSLClientCert
		{
			get { return _SSLClientCert; }
			// MultilineStringEditor lets the grid accept pasted multi-line certificate text. Line
			// breaks are kept in the stored string.
			set { _SSLClientCert = value; SetValue("SSL Client Cert", value); }
		}

		/// <summary>
		/// The password for the TLS/SSL client certificate.
		/// </summary>
		[DisplayName("SSL Client Cert Password")]
		[Description("The password for the TLS/SSL client certificate.")]
		[PasswordPropertyText(true)]
		[Category("SSL")]
		[DefaultValue("")]
		[RefreshProperties(RefreshProperties.All)]
		public string SSLClientCertPassword
		{
			get { return _SSLClientCertPassword; }
			set { _SSLClientCertPassword = value; SetValue("SSL Client Cert Password", value); }
		}

		/// <summary>
		/// The subject of the TLS/SSL client certificate.
		/// </summary>
		[DisplayName("SSL Client Cert Subject")]
		[Description("The subject of the TLS/SSL client certificate.")]
		[Category("SSL")]
		[DefaultValue("*")]
		[RefreshProperties(RefreshProperties.All)]
		public string SSLClientCertSubject
		{
			get { return _SSLClientCertSubject; }
			// The default "*" is a one-character string, not an empty string. Resetting the value
			// therefore yields "*".
			set { _SSLClientCertSubject = value; SetValue("SSL Client Cert Subject", value); }
		}

		/// <summary>
		/// The type of key store containing the TLS/SSL client certificate.
		/// </summary>
		[DisplayName("SSL Client Cert Type")]
		[Description("The type of key store containing the TLS/SSL client certificate.")]
		[TypeConverter(typeof(JSONConnectionStringBuilderConverter))]
		[CandidateValue("USER,MACHINE,PFXFILE,PFXBLOB,JKSFILE,JKSBLOB,PEMKEY_FILE,PEMKEY_BLOB,PUBLIC_KEY_FILE,PUBLIC_KEY_BLOB,SSHPUBLIC_KEY_FILE,SSHPUBLIC_KEY_BLOB,P7BFILE,PPKFILE,XMLFILE,XMLBLOB")]
		[Category("SSL")]
		[DefaultValue("USER")]
		[RefreshProperties(RefreshProperties.All)]
		public string SSLClientCertType
		{
			get { return _SSLClientCertType; }
			// The default "USER" is the first candidate in this list, while SSHClientCertType
			// defaults to "PUBLIC_KEY_FILE".
			set { _SSLClientCertType = value; SetValue("SSL Client Cert Type", value); }
		}

		/// <summary>
		/// The authentication mechanism to be used when connecting to the FTP or FTPS server.
		/// </summary>
		[DisplayName("SSL Mode")]
		[Description("The authentication mechanism to be used when connecting to the FTP or FTPS server.")]
		[MyBrowsable]
		[TypeConverter(typeof(JSONConnectionStringBuilderConverter))]
		[CandidateValue("AUTOMATIC,NONE,IMPLICIT,EXPLICIT")]
		[Category("SSL")]
		[DefaultValue("AUTOMATIC")]
		[RefreshProperties(RefreshProperties.All)]
		public string SSLMode
		{
			get { return _SSLMode; }
			set { _SSLMode = value; SetValue("SSL Mode", value); }
		}

		/// <summary>
		/// The certificate to be accepted from the server when connecting using TLS/SSL.
		/// </summary>
		[DisplayName("SSL Server Cert")]
		[Description("The certificate to be accepted from the server when connecting using TLS/SSL.")]
		[Editor(typeof(System.ComponentModel.Design.MultilineStringEditor), typeof(UITypeEditor))]
		[Category("SSL")]
		[DefaultValue("")]
		[RefreshProperties(RefreshProperties.All)]
		public string SSLServerCert
		{
			get { return _SSLServerCert; }
			// This is edited as multi-line text, like SSLClientCert.
			set { _SSLServerCert = value; SetValue("SSL Server Cert", value); }
		}

		/// <summary>
		/// The identity provider's login URL.
		/// </summary>
		[DisplayName("SSO Login URL")]
		[Description("The identity provider's login URL.")]
		[Category("SSO")]
		[DefaultValue("")]
		[RefreshProperties(RefreshProperties.All)]
		public string SSOLoginURL
		{
			get { return _SSOLoginURL; }
			set { _SSOLoginURL = value; SetValue("SSO Login URL", value); }
		}

		/// <summary>
		/// Additional properties required to connect to the identity provider in a semicolon-separated list.
		/// </summary>
		[DisplayName("SSO Properties")]
		[Description("Additional properties required to connect to the identity provider in a semicolon-separated list.")]
		[Category("SSO")]
		[DefaultValue("")]
		[RefreshProperties(RefreshProperties.All)]
		public string SSOProperties
		{
			get { return _SSOProperties; }
			// This is a semicolon-separated list kept as a single string. Entries are not parsed
			// here.
			set { _SSOProperties = value; SetValue("SSO Properties", value); }
		}

		/// <summary>
		/// The URL of a cloud storage service provider.
		/// </summary>
		[DisplayName("Storage Base URL")]
		[Description("The URL of a cloud storage service provider.")]
		[Category("Connection")]
		[DefaultValue("")]
		[RefreshProperties(RefreshProperties.All)]
		public string StorageBaseURL
		{
			get { return _StorageBaseURL; }
			set { _StorageBaseURL = value; SetValue("Storage Base URL", value); }
		}

		/// <summary>
		/// This property restricts the tables reported to a subset of the available tables. For example, Tables=TableA,TableB,TableC.
		/// </summary>
		[DisplayName("Tables")]
		[Description("This property restricts the tables reported to a subset of the available tables. For example, Tables=TableA,TableB,TableC.")]
		[Category("Schema")]
		[DefaultValue("")]
		[RefreshProperties(RefreshProperties.All)]
		public string Tables
		{
			get { return _Tables; }
			// The description shows a comma-separated form such as "TableA,TableB,TableC". The
			// string is stored unchanged.
			set { _Tables = value; SetValue("Tables", value); }
		}

		/// <summary>
		/// The value in seconds until the timeout error is thrown, canceling the operation.
		/// </summary>
		[DisplayName("Timeout")]
		[Description("The value in seconds until the timeout error is thrown, canceling the operation.")]
		[Category("")]
		[DefaultValue(60)]
		[RefreshProperties(RefreshProperties.All)]
		public int Timeout
		{
			get { return _Timeout; }
			// The value is in seconds, with a default of 60. The setter accepts zero and negative
			// values.
			set { _Timeout = value; SetValue("Timeout", value); }
		}

		/// <summary>
		/// Determines how to determine the data types of columns.
		/// </summary>
		[DisplayName("Type Detection Scheme")]
		[Description("Determines how to determine the data types of columns.")]
		[TypeConverter(typeof(JSONConnectionStringBuilderConverter))]
		[CandidateValue("None,RowScan")]
		[Category("")]
		[DefaultValue("RowScan")]
		[RefreshProperties(RefreshProperties.All)]
		public string TypeDetectionScheme
		{
			get { return _TypeDetectionScheme; }
			// The default "RowScan" relates to RowScanDepth, which sets how many rows are scanned.
			// With "None", RowScanDepth is still stored.
			set { _TypeDetectionScheme = value; SetValue("Type Detection Scheme", value); }
		}

		/// <summary>
		/// The Uniform Resource Identifier (URI) for the JSON resource location.
		/// </summary>
		[DisplayName("URI")]
		[Description("The Uniform Resource Identifier (URI) for the JSON resource location.")]
		[Editor(typeof(FileSelector), typeof(UITypeEditor))]
		[Category("Connection")]
		[DefaultValue("")]
		[RefreshProperties(RefreshProperties.All)]
		public string URI
		{
			get { return _URI; }
			// FileSelector provides the grid editor for choosing a file. The value can still be
			// typed directly, and any URI text is stored unchanged.
			set { _URI = value; SetValue("URI", value); }
		}
		#endregion //Properties
	}
}
