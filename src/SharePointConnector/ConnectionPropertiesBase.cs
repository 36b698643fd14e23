using System;
using System.Collections.Generic;

namespace SharePointConnector {
  /// <summary>
  /// The base of the connection settings holders: one field per connection property (the
  /// subclass sets, resets, reads and lists them by name), the typed properties the connection
  /// string builder exposes, and the by-name operations it calls.
  /// </summary>
  internal abstract class ConnectionPropertiesBase {
    protected internal string accessKey;
    protected internal bool aggregateFiles;
    protected internal bool allowFormula;
    protected internal string authKey;
    protected internal string authScheme;
    protected internal string authToken;
    protected internal bool autoCache;
    protected internal string awsAccessKey;
    protected internal string awsExternalId;
    protected internal string awsPrincipalArn;
    protected internal string awsRegion;
    protected internal string awsRoleArn;
    protected internal string awsSecretKey;
    protected internal string awsSessionToken;
    protected internal string azureAccessKey;
    protected internal string azureEnvironment;
    protected internal string azureSharedAccessSignature;
    protected internal string azureStorageAccount;
    protected internal string azureTenant;
    protected internal int batchSize;
    protected internal string browsableSchemas;
    protected internal bool bufferChanges;
    protected internal string cacheConnection;
    protected internal string cacheLocation;
    protected internal bool cacheMetadata;
    protected internal string cacheProvider;
    protected internal int cacheTolerance;
    protected internal string callbackUrl;
    protected internal string charset;
    protected internal string clientCulture;
    protected internal int connectionLifeTime;
    protected internal string connectionType;
    protected internal string credentialsLocation;
    protected internal string culture;
    protected internal string customHeaders;
    protected internal string customUrlParams;
    protected internal string defineTables;
    protected internal string emptyValueMode;
    protected internal bool enableOleDbCompatibility;
    protected internal string excelFile;
    protected internal string firewallPassword;
    protected internal int firewallPort;
    protected internal string firewallServer;
    protected internal string firewallType;
    protected internal string firewallUser;
    protected internal string folderId;
    protected internal string generateSchemaFiles;
    protected internal bool hasCrossSheetReferences;
    protected internal string header;
    protected internal bool ignoreCalcError;
    protected internal bool includeCustomNames;
    protected internal bool includeDropboxTeamResources;
    protected internal bool includeItemsFromAllDrives;
    protected internal bool includeSubdirectories;
    protected internal string initiateOAuth;
    protected internal string kerberosKdc;
    protected internal string kerberosKeytabFile;
    protected internal string kerberosRealm;
    protected internal string kerberosServiceKdc;
    protected internal string kerberosServiceRealm;
    protected internal string kerberosSpn;
    protected internal string kerberosTicketCache;
    protected internal string location;
    protected internal string logfile;
    protected internal string logModules;
    protected internal int maxLogFileCount;
    protected internal string maxLogFileSize;
    protected internal int maxRows;
    protected internal string metadataDiscoveryUri;
    protected internal string mfaSerialNumber;
    protected internal string mfaToken;
    protected internal string nullValueMode;
    protected internal string nullValues;
    protected internal string oauthAccessToken;
    protected internal string oauthAccessTokenSecret;
    protected internal string oauthAccessTokenUrl;
    protected internal string oauthAuthorizationUrl;
    protected internal string oauthClientId;
    protected internal string oauthClientSecret;
    protected internal string oauthExpiresIn;
    protected internal string oauthGrantType;
    protected internal bool oauthIncludeCallbackUrl;
    protected internal string oauthJwtCert;
    protected internal string oauthJwtCertPassword;
    protected internal string oauthJwtCertSubject;
    protected internal string oauthJwtCertType;
    protected internal string oauthJwtIssuer;
    protected internal string oauthJwtSubject;
    protected internal string oauthParams;
    protected internal string oauthPasswordGrantMode;
    protected internal string oauthRefreshToken;
    protected internal string oauthRefreshTokenUrl;
    protected internal string oauthRequestTokenUrl;
    protected internal string oauthSettingsLocation;
    protected internal string oauthTokenTimestamp;
    protected internal string oauthVerifier;
    protected internal string oauthVersion;
    protected internal bool offline;
    protected internal string oracleNamespace;
    protected internal string orientation;
    protected internal string other;
    protected internal string password;
    protected internal int poolIdleTimeout;
    protected internal int poolMaxSize;
    protected internal int poolMinSize;
    protected internal int poolWaitTime;
    protected internal string projectId;
    protected internal string proxyAuthScheme;
    protected internal bool proxyAutoDetect;
    protected internal string proxyExceptions;
    protected internal string proxyPassword;
    protected internal int proxyPort;
    protected internal string proxyServer;
    protected internal string proxySslType;
    protected internal string proxyUser;
    protected internal string pseudoColumns;
    protected internal bool readOnly;
    protected internal bool recalculate;
    protected internal string region;
    protected internal int rowScanDepth;
    protected internal string rtk;
    protected internal string scope;
    protected internal string secretKey;
    protected internal string sharePointEdition;
    protected internal bool showEmptyRows;
    protected internal int skipTop;
    protected internal string sshAuthMode;
    protected internal string sshClientCert;
    protected internal string sshClientCertPassword;
    protected internal string sshClientCertSubject;
    protected internal string sshClientCertType;
    protected internal string sshPassword;
    protected internal string sshUser;
    protected internal string sslClientCert;
    protected internal string sslClientCertPassword;
    protected internal string sslClientCertSubject;
    protected internal string sslClientCertType;
    protected internal string sslMode;
    protected internal string sslServerCert;
    protected internal string ssoExchangeUrl;
    protected internal string ssoLoginUrl;
    protected internal string ssoProperties;
    protected internal string storageBaseUrl;
    protected internal string tables;
    protected internal string temporaryTokenDuration;
    protected internal int timeout;
    protected internal string typeDetectionScheme;
    protected internal string uri;
    protected internal bool useConnectionPooling;
    protected internal bool useFastInsert;
    protected internal bool useLakeFormation;
    protected internal string user;
    protected internal string userDefinedViews;
    protected internal bool useVirtualHosting;
    protected internal string verbosity;
    protected internal string views;

    protected ConnectionPropertiesBase() { ResetToDefaults(); }

    /// <summary>The settings holder for a platform (every platform uses the Excel settings).</summary>
    public static ConnectionPropertiesBase Create(string platform) { return new ExcelConnectionSettings(); }

    public abstract void ResetToDefaults();
    public abstract bool TryResetSetting(string name);
    public abstract bool TrySetSetting(string name, object value);
    public abstract bool TryReadSetting(string name, out object value);
    public abstract string GetCanonicalSettingName(string name);
    public abstract void CollectSettings(PropertyDictionary properties);
    public abstract List<string> GetSettingNames();
    public abstract bool IsKnownSetting(string name);

    /// <summary>The compact key of a property name: lower case, without spaces.</summary>
    private static string CompactKey(string name) { return name == null ? null : name.Replace(" ", "").ToLowerInvariant(); }

    public void Reset() { ResetToDefaults(); }
    public List<string> GetKeywords() { return GetSettingNames(); }
    public bool HasProperty(string keyword) { return IsKnownSetting(keyword); }
    public string GetDisplayName(string key) { return GetCanonicalSettingName(key); }
    public bool RemoveProperty(string key) { return TryResetSetting(GetCanonicalSettingName(key)); }
    public bool TryGetProperty(string key, out object value) { return TryReadSetting(CompactKey(key), out value); }
    public bool TrySetProperty(string key, object value) { return TrySetSetting(CompactKey(key), value); }
    /// <summary>Writes every setting into properties, keeping entries already there.</summary>
    public void ApplyTo(PropertyDictionary properties) { CollectSettings(properties); }

    private object Read(string key) { object value; TryReadSetting(key, out value); return value; }

    public string AccessKey { get { return (string)Read("accesskey"); } set { TrySetSetting("accesskey", value); } }
    public bool AggregateFiles { get { return (bool)Read("aggregatefiles"); } set { TrySetSetting("aggregatefiles", value); } }
    public bool AllowFormula { get { return (bool)Read("allowformula"); } set { TrySetSetting("allowformula", value); } }
    public string AuthKey { get { return (string)Read("authkey"); } set { TrySetSetting("authkey", value); } }
    public string AuthScheme { get { return (string)Read("authscheme"); } set { TrySetSetting("authscheme", value); } }
    public string AuthToken { get { return (string)Read("authtoken"); } set { TrySetSetting("authtoken", value); } }
    public bool AutoCache { get { return (bool)Read("autocache"); } set { TrySetSetting("autocache", value); } }
    public string AWSAccessKey { get { return (string)Read("awsaccesskey"); } set { TrySetSetting("awsaccesskey", value); } }
    public string AWSExternalId { get { return (string)Read("awsexternalid"); } set { TrySetSetting("awsexternalid", value); } }
    public string AWSPrincipalARN { get { return (string)Read("awsprincipalarn"); } set { TrySetSetting("awsprincipalarn", value); } }
    public string AWSRegion { get { return (string)Read("awsregion"); } set { TrySetSetting("awsregion", value); } }
    public string AWSRoleARN { get { return (string)Read("awsrolearn"); } set { TrySetSetting("awsrolearn", value); } }
    public string AWSSecretKey { get { return (string)Read("awssecretkey"); } set { TrySetSetting("awssecretkey", value); } }
    public string AWSSessionToken { get { return (string)Read("awssessiontoken"); } set { TrySetSetting("awssessiontoken", value); } }
    public string AzureAccessKey { get { return (string)Read("azureaccesskey"); } set { TrySetSetting("azureaccesskey", value); } }
    public string AzureEnvironment { get { return (string)Read("azureenvironment"); } set { TrySetSetting("azureenvironment", value); } }
    public string AzureSharedAccessSignature { get { return (string)Read("azuresharedaccesssignature"); } set { TrySetSetting("azuresharedaccesssignature", value); } }
    public string AzureStorageAccount { get { return (string)Read("azurestorageaccount"); } set { TrySetSetting("azurestorageaccount", value); } }
    public string AzureTenant { get { return (string)Read("azuretenant"); } set { TrySetSetting("azuretenant", value); } }
    public int BatchSize { get { return (int)Read("batchsize"); } set { TrySetSetting("batchsize", value); } }
    public string BrowsableSchemas { get { return (string)Read("browsableschemas"); } set { TrySetSetting("browsableschemas", value); } }
    public bool BufferChanges { get { return (bool)Read("bufferchanges"); } set { TrySetSetting("bufferchanges", value); } }
    public string CacheConnection { get { return (string)Read("cacheconnection"); } set { TrySetSetting("cacheconnection", value); } }
    public string CacheLocation { get { return (string)Read("cachelocation"); } set { TrySetSetting("cachelocation", value); } }
    public bool CacheMetadata { get { return (bool)Read("cachemetadata"); } set { TrySetSetting("cachemetadata", value); } }
    public string CacheProvider { get { return (string)Read("cacheprovider"); } set { TrySetSetting("cacheprovider", value); } }
    public int CacheTolerance { get { return (int)Read("cachetolerance"); } set { TrySetSetting("cachetolerance", value); } }
    public string CallbackURL { get { return (string)Read("callbackurl"); } set { TrySetSetting("callbackurl", value); } }
    public string Charset { get { return (string)Read("charset"); } set { TrySetSetting("charset", value); } }
    public string ClientCulture { get { return (string)Read("clientculture"); } set { TrySetSetting("clientculture", value); } }
    public int ConnectionLifeTime { get { return (int)Read("connectionlifetime"); } set { TrySetSetting("connectionlifetime", value); } }
    public string ConnectionType { get { return (string)Read("connectiontype"); } set { TrySetSetting("connectiontype", value); } }
    public string CredentialsLocation { get { return (string)Read("credentialslocation"); } set { TrySetSetting("credentialslocation", value); } }
    public string Culture { get { return (string)Read("culture"); } set { TrySetSetting("culture", value); } }
    public string CustomHeaders { get { return (string)Read("customheaders"); } set { TrySetSetting("customheaders", value); } }
    public string CustomUrlParams { get { return (string)Read("customurlparams"); } set { TrySetSetting("customurlparams", value); } }
    public string DefineTables { get { return (string)Read("definetables"); } set { TrySetSetting("definetables", value); } }
    public string EmptyValueMode { get { return (string)Read("emptyvaluemode"); } set { TrySetSetting("emptyvaluemode", value); } }
    public bool EnableOleDbCompatibility { get { return (bool)Read("enableoledbcompatibility"); } set { TrySetSetting("enableoledbcompatibility", value); } }
    public string ExcelFile { get { return (string)Read("excelfile"); } set { TrySetSetting("excelfile", value); } }
    public string FirewallPassword { get { return (string)Read("firewallpassword"); } set { TrySetSetting("firewallpassword", value); } }
    public int FirewallPort { get { return (int)Read("firewallport"); } set { TrySetSetting("firewallport", value); } }
    public string FirewallServer { get { return (string)Read("firewallserver"); } set { TrySetSetting("firewallserver", value); } }
    public string FirewallType { get { return (string)Read("firewalltype"); } set { TrySetSetting("firewalltype", value); } }
    public string FirewallUser { get { return (string)Read("firewalluser"); } set { TrySetSetting("firewalluser", value); } }
    public string FolderId { get { return (string)Read("folderid"); } set { TrySetSetting("folderid", value); } }
    public string GenerateSchemaFiles { get { return (string)Read("generateschemafiles"); } set { TrySetSetting("generateschemafiles", value); } }
    public bool HasCrossSheetReferences { get { return (bool)Read("hascrosssheetreferences"); } set { TrySetSetting("hascrosssheetreferences", value); } }
    public string Header { get { return (string)Read("header"); } set { TrySetSetting("header", value); } }
    public bool IgnoreCalcError { get { return (bool)Read("ignorecalcerror"); } set { TrySetSetting("ignorecalcerror", value); } }
    public bool IncludeCustomNames { get { return (bool)Read("includecustomnames"); } set { TrySetSetting("includecustomnames", value); } }
    public bool IncludeDropboxTeamResources { get { return (bool)Read("includedropboxteamresources"); } set { TrySetSetting("includedropboxteamresources", value); } }
    public bool IncludeItemsFromAllDrives { get { return (bool)Read("includeitemsfromalldrives"); } set { TrySetSetting("includeitemsfromalldrives", value); } }
    public bool IncludeSubdirectories { get { return (bool)Read("includesubdirectories"); } set { TrySetSetting("includesubdirectories", value); } }
    public string InitiateOAuth { get { return (string)Read("initiateoauth"); } set { TrySetSetting("initiateoauth", value); } }
    public string KerberosKDC { get { return (string)Read("kerberoskdc"); } set { TrySetSetting("kerberoskdc", value); } }
    public string KerberosKeytabFile { get { return (string)Read("kerberoskeytabfile"); } set { TrySetSetting("kerberoskeytabfile", value); } }
    public string KerberosRealm { get { return (string)Read("kerberosrealm"); } set { TrySetSetting("kerberosrealm", value); } }
    public string KerberosServiceKDC { get { return (string)Read("kerberosservicekdc"); } set { TrySetSetting("kerberosservicekdc", value); } }
    public string KerberosServiceRealm { get { return (string)Read("kerberosservicerealm"); } set { TrySetSetting("kerberosservicerealm", value); } }
    public string KerberosSPN { get { return (string)Read("kerberosspn"); } set { TrySetSetting("kerberosspn", value); } }
    public string KerberosTicketCache { get { return (string)Read("kerberosticketcache"); } set { TrySetSetting("kerberosticketcache", value); } }
    public string Location { get { return (string)Read("location"); } set { TrySetSetting("location", value); } }
    public string Logfile { get { return (string)Read("logfile"); } set { TrySetSetting("logfile", value); } }
    public string LogModules { get { return (string)Read("logmodules"); } set { TrySetSetting("logmodules", value); } }
    public int MaxLogFileCount { get { return (int)Read("maxlogfilecount"); } set { TrySetSetting("maxlogfilecount", value); } }
    public string MaxLogFileSize { get { return (string)Read("maxlogfilesize"); } set { TrySetSetting("maxlogfilesize", value); } }
    public int MaxRows { get { return (int)Read("maxrows"); } set { TrySetSetting("maxrows", value); } }
    public string MetadataDiscoveryURI { get { return (string)Read("metadatadiscoveryuri"); } set { TrySetSetting("metadatadiscoveryuri", value); } }
    public string MFASerialNumber { get { return (string)Read("mfaserialnumber"); } set { TrySetSetting("mfaserialnumber", value); } }
    public string MFAToken { get { return (string)Read("mfatoken"); } set { TrySetSetting("mfatoken", value); } }
    public string NullValueMode { get { return (string)Read("nullvaluemode"); } set { TrySetSetting("nullvaluemode", value); } }
    public string NullValues { get { return (string)Read("nullvalues"); } set { TrySetSetting("nullvalues", value); } }
    public string OAuthAccessToken { get { return (string)Read("oauthaccesstoken"); } set { TrySetSetting("oauthaccesstoken", value); } }
    public string OAuthAccessTokenSecret { get { return (string)Read("oauthaccesstokensecret"); } set { TrySetSetting("oauthaccesstokensecret", value); } }
    public string OAuthAccessTokenURL { get { return (string)Read("oauthaccesstokenurl"); } set { TrySetSetting("oauthaccesstokenurl", value); } }
    public string OAuthAuthorizationURL { get { return (string)Read("oauthauthorizationurl"); } set { TrySetSetting("oauthauthorizationurl", value); } }
    public string OAuthClientId { get { return (string)Read("oauthclientid"); } set { TrySetSetting("oauthclientid", value); } }
    public string OAuthClientSecret { get { return (string)Read("oauthclientsecret"); } set { TrySetSetting("oauthclientsecret", value); } }
    public string OAuthExpiresIn { get { return (string)Read("oauthexpiresin"); } set { TrySetSetting("oauthexpiresin", value); } }
    public string OAuthGrantType { get { return (string)Read("oauthgranttype"); } set { TrySetSetting("oauthgranttype", value); } }
    public bool OAuthIncludeCallbackURL { get { return (bool)Read("oauthincludecallbackurl"); } set { TrySetSetting("oauthincludecallbackurl", value); } }
    public string OAuthJWTCert { get { return (string)Read("oauthjwtcert"); } set { TrySetSetting("oauthjwtcert", value); } }
    public string OAuthJWTCertPassword { get { return (string)Read("oauthjwtcertpassword"); } set { TrySetSetting("oauthjwtcertpassword", value); } }
    public string OAuthJWTCertSubject { get { return (string)Read("oauthjwtcertsubject"); } set { TrySetSetting("oauthjwtcertsubject", value); } }
    public string OAuthJWTCertType { get { return (string)Read("oauthjwtcerttype"); } set { TrySetSetting("oauthjwtcerttype", value); } }
    public string OAuthJWTIssuer { get { return (string)Read("oauthjwtissuer"); } set { TrySetSetting("oauthjwtissuer", value); } }
    public string OAuthJWTSubject { get { return (string)Read("oauthjwtsubject"); } set { TrySetSetting("oauthjwtsubject", value); } }
    public string OAuthParams { get { return (string)Read("oauthparams"); } set { TrySetSetting("oauthparams", value); } }
    public string OAuthPasswordGrantMode { get { return (string)Read("oauthpasswordgrantmode"); } set { TrySetSetting("oauthpasswordgrantmode", value); } }
    public string OAuthRefreshToken { get { return (string)Read("oauthrefreshtoken"); } set { TrySetSetting("oauthrefreshtoken", value); } }
    public string OAuthRefreshTokenURL { get { return (string)Read("oauthrefreshtokenurl"); } set { TrySetSetting("oauthrefreshtokenurl", value); } }
    public string OAuthRequestTokenURL { get { return (string)Read("oauthrequesttokenurl"); } set { TrySetSetting("oauthrequesttokenurl", value); } }
    public string OAuthSettingsLocation { get { return (string)Read("oauthsettingslocation"); } set { TrySetSetting("oauthsettingslocation", value); } }
    public string OAuthTokenTimestamp { get { return (string)Read("oauthtokentimestamp"); } set { TrySetSetting("oauthtokentimestamp", value); } }
    public string OAuthVerifier { get { return (string)Read("oauthverifier"); } set { TrySetSetting("oauthverifier", value); } }
    public string OAuthVersion { get { return (string)Read("oauthversion"); } set { TrySetSetting("oauthversion", value); } }
    public bool Offline { get { return (bool)Read("offline"); } set { TrySetSetting("offline", value); } }
    public string OracleNamespace { get { return (string)Read("oraclenamespace"); } set { TrySetSetting("oraclenamespace", value); } }
    public string Orientation { get { return (string)Read("orientation"); } set { TrySetSetting("orientation", value); } }
    public string Other { get { return (string)Read("other"); } set { TrySetSetting("other", value); } }
    public string Password { get { return (string)Read("password"); } set { TrySetSetting("password", value); } }
    public int PoolIdleTimeout { get { return (int)Read("poolidletimeout"); } set { TrySetSetting("poolidletimeout", value); } }
    public int PoolMaxSize { get { return (int)Read("poolmaxsize"); } set { TrySetSetting("poolmaxsize", value); } }
    public int PoolMinSize { get { return (int)Read("poolminsize"); } set { TrySetSetting("poolminsize", value); } }
    public int PoolWaitTime { get { return (int)Read("poolwaittime"); } set { TrySetSetting("poolwaittime", value); } }
    public string ProjectId { get { return (string)Read("projectid"); } set { TrySetSetting("projectid", value); } }
    public string ProxyAuthScheme { get { return (string)Read("proxyauthscheme"); } set { TrySetSetting("proxyauthscheme", value); } }
    public bool ProxyAutoDetect { get { return (bool)Read("proxyautodetect"); } set { TrySetSetting("proxyautodetect", value); } }
    public string ProxyExceptions { get { return (string)Read("proxyexceptions"); } set { TrySetSetting("proxyexceptions", value); } }
    public string ProxyPassword { get { return (string)Read("proxypassword"); } set { TrySetSetting("proxypassword", value); } }
    public int ProxyPort { get { return (int)Read("proxyport"); } set { TrySetSetting("proxyport", value); } }
    public string ProxyServer { get { return (string)Read("proxyserver"); } set { TrySetSetting("proxyserver", value); } }
    public string ProxySSLType { get { return (string)Read("proxyssltype"); } set { TrySetSetting("proxyssltype", value); } }
    public string ProxyUser { get { return (string)Read("proxyuser"); } set { TrySetSetting("proxyuser", value); } }
    public string PseudoColumns { get { return (string)Read("pseudocolumns"); } set { TrySetSetting("pseudocolumns", value); } }
    public bool Readonly { get { return (bool)Read("readonly"); } set { TrySetSetting("readonly", value); } }
    public bool Recalculate { get { return (bool)Read("recalculate"); } set { TrySetSetting("recalculate", value); } }
    public string Region { get { return (string)Read("region"); } set { TrySetSetting("region", value); } }
    public int RowScanDepth { get { return (int)Read("rowscandepth"); } set { TrySetSetting("rowscandepth", value); } }
    public string RTK { get { return (string)Read("rtk"); } set { TrySetSetting("rtk", value); } }
    public string Scope { get { return (string)Read("scope"); } set { TrySetSetting("scope", value); } }
    public string SecretKey { get { return (string)Read("secretkey"); } set { TrySetSetting("secretkey", value); } }
    public string SharePointEdition { get { return (string)Read("sharepointedition"); } set { TrySetSetting("sharepointedition", value); } }
    public bool ShowEmptyRows { get { return (bool)Read("showemptyrows"); } set { TrySetSetting("showemptyrows", value); } }
    public int SkipTop { get { return (int)Read("skiptop"); } set { TrySetSetting("skiptop", value); } }
    public string SSHAuthMode { get { return (string)Read("sshauthmode"); } set { TrySetSetting("sshauthmode", value); } }
    public string SSHClientCert { get { return (string)Read("sshclientcert"); } set { TrySetSetting("sshclientcert", value); } }
    public string SSHClientCertPassword { get { return (string)Read("sshclientcertpassword"); } set { TrySetSetting("sshclientcertpassword", value); } }
    public string SSHClientCertSubject { get { return (string)Read("sshclientcertsubject"); } set { TrySetSetting("sshclientcertsubject", value); } }
    public string SSHClientCertType { get { return (string)Read("sshclientcerttype"); } set { TrySetSetting("sshclientcerttype", value); } }
    public string SSHPassword { get { return (string)Read("sshpassword"); } set { TrySetSetting("sshpassword", value); } }
    public string SSHUser { get { return (string)Read("sshuser"); } set { TrySetSetting("sshuser", value); } }
    public string SSLClientCert { get { return (string)Read("sslclientcert"); } set { TrySetSetting("sslclientcert", value); } }
    public string SSLClientCertPassword { get { return (string)Read("sslclientcertpassword"); } set { TrySetSetting("sslclientcertpassword", value); } }
    public string SSLClientCertSubject { get { return (string)Read("sslclientcertsubject"); } set { TrySetSetting("sslclientcertsubject", value); } }
    public string SSLClientCertType { get { return (string)Read("sslclientcerttype"); } set { TrySetSetting("sslclientcerttype", value); } }
    public string SSLMode { get { return (string)Read("sslmode"); } set { TrySetSetting("sslmode", value); } }
    public string SSLServerCert { get { return (string)Read("sslservercert"); } set { TrySetSetting("sslservercert", value); } }
    public string SSOExchangeUrl { get { return (string)Read("ssoexchangeurl"); } set { TrySetSetting("ssoexchangeurl", value); } }
    public string SSOLoginURL { get { return (string)Read("ssologinurl"); } set { TrySetSetting("ssologinurl", value); } }
    public string SSOProperties { get { return (string)Read("ssoproperties"); } set { TrySetSetting("ssoproperties", value); } }
    public string StorageBaseURL { get { return (string)Read("storagebaseurl"); } set { TrySetSetting("storagebaseurl", value); } }
    public string Tables { get { return (string)Read("tables"); } set { TrySetSetting("tables", value); } }
    public string TemporaryTokenDuration { get { return (string)Read("temporarytokenduration"); } set { TrySetSetting("temporarytokenduration", value); } }
    public int Timeout { get { return (int)Read("timeout"); } set { TrySetSetting("timeout", value); } }
    public string TypeDetectionScheme { get { return (string)Read("typedetectionscheme"); } set { TrySetSetting("typedetectionscheme", value); } }
    public string URI { get { return (string)Read("uri"); } set { TrySetSetting("uri", value); } }
    public bool UseConnectionPooling { get { return (bool)Read("useconnectionpooling"); } set { TrySetSetting("useconnectionpooling", value); } }
    public bool UseFastInsert { get { return (bool)Read("usefastinsert"); } set { TrySetSetting("usefastinsert", value); } }
    public bool UseLakeFormation { get { return (bool)Read("uselakeformation"); } set { TrySetSetting("uselakeformation", value); } }
    public string User { get { return (string)Read("user"); } set { TrySetSetting("user", value); } }
    public string UserDefinedViews { get { return (string)Read("userdefinedviews"); } set { TrySetSetting("userdefinedviews", value); } }
    public bool UseVirtualHosting { get { return (bool)Read("usevirtualhosting"); } set { TrySetSetting("usevirtualhosting", value); } }
    public string Verbosity { get { return (string)Read("verbosity"); } set { TrySetSetting("verbosity", value); } }
    public string Views { get { return (string)Read("views"); } set { TrySetSetting("views", value); } }
  }
}
