/*
 * Builds and parses connection strings for the JSON data provider on top of
 * DbConnectionStringBuilder. Each typed property keeps its value in a private backing field and
 * also passes it to SetValue under a spaced keyword such as "Auth Scheme", so one assignment feeds
 * both the getter and SetValue. The ConnectionString getter rebuilds text from the base keys that
 * pass ShouldSerialize, then appends listed undocumented keys. Its setter re-emits parsed pairs
 * through ConnectionStringWriter before handing the result to the base class. Attributes on each
 * property set its category, default, description, editor and candidate list for a property grid.
 */
using App.Licensing;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data.Common;
using System.Drawing.Design;
using System.Globalization;

namespace System.Data.CData.JSON {
  [DefaultProperty("AuthScheme")]
  [TypeConverter(typeof(JSONConnectionStringBuilderPropertySorter))]
  public partial class JSONConnectionStringBuilder : DbConnectionStringBuilder {
    #region ORM 
    /// <summary>
    /// Backing fields for the typed properties. Getters return these fields directly rather than
    /// reading the base keyword collection, so a property reports whatever was last written to its
    /// own field.
    /// </summary>
    private string _AccessKey;
    private string _ApiKey;
    private string _AuthKey;
    private string _AuthScheme;
    private string _AuthToken;
    private bool _AutoCache;
    private string _AWSAccessKey;
    private string _AWSCredentialsFile;
    private string _AWSCredentialsFileProfile;
    private string _AWSPrincipalARN;
    private string _AWSRegion;
    private string _AWSRoleARN;
    private string _AWSSecretKey;
    private string _AWSSessionToken;
    private string _AzureAccessKey;
    private string _AzureEnvironment;
    private string _AzureSharedAccessSignature;
    private string _AzureStorageAccount;
    private string _AzureTenant;
    private bool _BackwardsCompatibilityMode;
    private string _BrowsableSchemas;
    private string _CacheConnection;
    private string _CacheLocation;
    private bool _CacheMetadata;
    private string _CacheProvider;
    private int _CacheTolerance;
    private string _CallbackURL;
    private string _Charset;
    private int _ConnectionLifeTime;
    private string _ConnectionType;
    private string _Culture;
    private string _CustomHeaders;
    private string _CustomUrlParams;
    private string _DataModel;
    private string _ExcludeFiles;
    private string _FirewallPassword;
    private int _FirewallPort;
    private string _FirewallServer;
    private string _FirewallType;
    private string _FirewallUser;
    private string _FlattenArrays;
    private bool _FlattenObjects;
    private int _FlattenRowLimit;
    private string _GenerateSchemaFiles;
    private bool _IncludeDropboxTeamResources;
    private string _IncludeFiles;
    private string _InitiateOAuth;
    private string _JSONFormat;
    private string _JSONPath;
    private string _KerberosKDC;
    private string _KerberosKeytabFile;
    private string _KerberosRealm;
    private string _KerberosServiceKDC;
    private string _KerberosServiceRealm;
    private string _KerberosSPN;
    private string _KerberosTicketCache;
    private string _Location;
    private string _Logfile;
    private string _LogModules;
    private int _MaxLogFileCount;
    private string _MaxLogFileSize;
    private int _MaxRows;
    private string _MetadataDiscoveryURI;
    private string _MFASerialNumber;
    private string _MFAToken;
    private string _OAuthAccessToken;
    private string _OAuthAccessTokenSecret;
    private string _OAuthAccessTokenURL;
    private string _OAuthAuthorizationURL;
    private string _OAuthClientId;
    private string _OAuthClientSecret;
    private string _OAuthExpiresIn;
    private string _OAuthGrantType;
    private bool _OAuthIncludeCallbackURL;
    private string _OAuthJWTAudience;
    private string _OAuthJWTCert;
    private string _OAuthJWTCertPassword;
    private string _OAuthJWTCertSubject;
    private string _OAuthJWTCertType;
    private string _OAuthJWTIssuer;
    private string _OAuthJWTSubject;
    private int _OAuthJWTValidityTime;
    private string _OAuthParams;
    private string _OAuthPasswordGrantMode;
    private string _OAuthRefreshToken;
    private string _OAuthRefreshTokenURL;
    private string _OAuthRequestTokenURL;
    private string _OAuthSettingsLocation;
    private string _OAuthTokenTimestamp;
    private string _OAuthVerifier;
    private string _OAuthVersion;
    private bool _Offline;
    private string _OracleNamespace;
    private string _Other;
    private int _Pagesize;
    private string _Password;
    private string _PathSeparator;
    private int _PoolIdleTimeout;
    private int _PoolMaxSize;
    private int _PoolMinSize;
    private int _PoolWaitTime;
    private string _ProjectId;
    private string _ProxyAuthScheme;
    private bool _ProxyAutoDetect;
    private string _ProxyExceptions;
    private string _ProxyPassword;
    private int _ProxyPort;
    private string _ProxyServer;
    private string _ProxySSLType;
    private string _ProxyUser;
    private string _PseudoColumns;
    private string _QualifyColumns;
    private bool _Readonly;
    private string _Region;
    private string _RowScanDepth;
    private string _RTK;
    private string _Scope;
    private string _SecretKey;
    private string _SharePointEdition;
    private string _SimpleUploadLimit;
    private string _SSHAuthMode;
    private string _SSHClientCert;
    private string _SSHClientCertPassword;
    private string _SSHClientCertType;
    private string _SSHPassword;
    private string _SSHUser;
    private string _SSLClientCert;
    private string _SSLClientCertPassword;
    private string _SSLClientCertSubject;
    private string _SSLClientCertType;
    private string _SSLMode;
    private string _SSLServerCert;
    private string _SSOLoginURL;
    private string _SSOProperties;
    private string _StorageBaseURL;
    private string _Tables;
    private int _Timeout;
    private string _TypeDetectionScheme;
    private string _URI;
    private string _URISeparator;
    private bool _UseConnectionPooling;
    private string _User;
    private bool _UseVirtualHosting;
    private string _Verbosity;
    private string _Views;
    private Dictionary<string, string> _undocumentedProperties;
    private List<string> _providerUndocumentedPropertyList;
    #endregion 

    #region Constructors 
    /// <summary>
    /// Delegates to the string constructor with an empty string, which takes the setter's
    /// empty-input branch, so a new builder starts with no keys.
    /// </summary>
    public JSONConnectionStringBuilder()
      : this("") {}
    private ReadOnlyCollection<string> _validKeyWords = null;
    private StringComparer _comparer = StringComparer.OrdinalIgnoreCase;

    /// <summary>
    /// Clear is called before the assignment so the given connection string is applied to an
    /// emptied builder; a null or empty argument goes straight to the base setter.
    /// </summary>
    public JSONConnectionStringBuilder(string connString) {
      Clear();
      ConnectionString = connString;
    }

    /// <summary>
    /// This property hides DbConnectionStringBuilder.ConnectionString instead of overriding it.
    /// Code that holds the object as a DbConnectionStringBuilder therefore reads and writes the
    /// base property and bypasses the logic here. Inside this property, the base version is reached
    /// explicitly through base.ConnectionString.
    /// </summary>
    public string ConnectionString {
      get {
        ConnectionStringWriter builder = new ConnectionStringWriter();
        foreach(string key in Keys) {
          // Each key is lowercased with the invariant culture, so output keywords are lowercase
          // whatever the thread culture; for example "Auth Scheme" is written as "auth scheme".
          // The base keyword lookup ignores case, so the lowered key still finds the entry.
          string keyword = key.ToLowerInvariant();
          // Only keys accepted by ShouldSerialize are written; other keys present in Keys are left
          // out of the output.
          if (ShouldSerialize(keyword)) {
            object value;
            // TryGetValue confirms the key can be read before the indexer is used, so a key that
            // cannot be read is skipped instead of throwing.
            if (TryGetValue(keyword,out value)) {
              // Values are converted with the invariant culture so numbers and booleans look the
              // same on every machine. For example, CacheTolerance 600 becomes "600" and AutoCache
              // true becomes "True". A null value is appended as null rather than converted.
              builder.Append(keyword,(this[keyword] == null) ? null : Convert.ToString(this[keyword],System.Globalization.CultureInfo.InvariantCulture));
            }
          }
        }
        // Undocumented keys are written after all regular keys. Only names in
        // ProviderUndocumentedPropertyList are considered, so an entry in UndocumentedProperties
        // whose name is not listed there is never written.
        foreach(string undocumentedKey in ProviderUndocumentedPropertyList) {
          string keyword=undocumentedKey.ToLowerInvariant();
          // The lookup uses the lowercased name, so a value is written only if the dictionary
          // finds it under that lowercase form.
          if (UndocumentedProperties.ContainsKey(keyword)) {
            builder.Append(keyword,UndocumentedProperties[keyword]);
          }
        }
        return builder.Build();
      }
      set {
        // Null or empty input skips parsing and goes straight to the base setter, which leaves the
        // builder with no keys.
        if (String.IsNullOrEmpty(value)) {
          base.ConnectionString=value;
          return;
        }
        // Non-empty input is read pair by pair and rewritten with ConnectionStringWriter, so the
        // base class parses the writer's output rather than the raw text. The loop ends when
        // ReadNext returns null.
        ConnectionKeyReader parser = new ConnectionKeyReader(value);
        ConnectionStringWriter builder = new ConnectionStringWriter();
        LicenseKeyEntry currPair;
        while ((currPair=parser.ReadNext()) != null) {
          // Pairs are appended in the order they are read, with their keys as given; lowercasing
          // happens only on output, in the getter.
          builder.Append(currPair.Key,currPair.Value);
        }
        // Assigning base.ConnectionString hands the rebuilt text to DbConnectionStringBuilder,
        // which replaces its existing keys with the parsed ones.
        base.ConnectionString=builder.Build();
      }
    }
    #endregion 

    #region Documented Properties 
    /// <summary>
    /// Every property here follows one pattern: the setter stores the value in its backing field,
    /// then passes the same value to SetValue under its DisplayName text. RefreshProperties.All
    /// tells a property grid to refresh all properties after this one changes.
    /// </summary>
    [DisplayName("Access Key")]
    [RefreshProperties(RefreshProperties.All)]
    [Category("Authentication")]
    [DefaultValue("")]
    [Description("Your  account access key. This value is accessible from your security credentials page.")]
    public string AccessKey {
      get {
        return this._AccessKey;
      }
      set {
        this._AccessKey=value;
        // The field is written before SetValue, so the getter already returns the new value even
        // if SetValue throws.
        SetValue("Access Key",value);
      }
    }

    [DefaultValue("")]
    [DisplayName("Api Key")]
    [RefreshProperties(RefreshProperties.All)]
    [Category("Authentication")]
    [Description("The API Key used to identify the user to IBM Cloud.")]
    public string ApiKey {
      get {
        return this._ApiKey;
      }
      set {
        this._ApiKey=value;
        SetValue("Api Key",value);
      }
    }

    /// <summary>
    /// CandidateValue lists the accepted scheme names as one comma-separated string, and
    /// JSONConnectionStringBuilderConverter is attached alongside it; the default "None" is one of
    /// the listed names. The setter does not check the value against the list, so any string
    /// assigned in code is stored and passed to SetValue unchanged.
    /// </summary>
    [CandidateValue("None,AwsRootKeys,Negotiate,AwsEC2Roles,Digest,OAuthJWT,AwsIAMRoles,Azure,ADFS,Okta,PingFederate,AwsMFA,AwsTempCredentials,AwsCredentialsFile,AzureAD,AzureMSI,AzureServicePrincipal,HMAC,OAuth,Basic,OneLogin,SFTP")]
    [DefaultValue("None")]
    [Category("Authentication")]
    [TypeConverter(typeof(JSONConnectionStringBuilderConverter))]
    [DisplayName("Auth Scheme")]
    [Description("The type of authentication to use when connecting to remote services.")]
    [RefreshProperties(RefreshProperties.All)]
    public string AuthScheme {
      get {
        return this._AuthScheme;
      }
      set {
        this._AuthScheme=value;
        SetValue("Auth Scheme",value);
      }
    }

    /// <summary>
    /// AuthKey and AuthToken are placed in the OAuth category, while AccessKey, ApiKey and
    /// AuthScheme are under Authentication.
    /// </summary>
    [DefaultValue("")]
    [Description("The authentication secret used to request and obtain the OAuth Access Token.")]
    [DisplayName("Auth Key")]
    [RefreshProperties(RefreshProperties.All)]
    [Category("OAuth")]
    public string AuthKey {
      get {
        return this._AuthKey;
      }
      set {
        this._AuthKey=value;
        SetValue("Auth Key",value);
      }
    }

    [Category("OAuth")]
    [DefaultValue("")]
    [Description("The authentication token used to request and obtain the OAuth Access Token.")]
    [DisplayName("Auth Token")]
    [RefreshProperties(RefreshProperties.All)]
    public string AuthToken {
      get {
        return this._AuthToken;
      }
      set {
        this._AuthToken=value;
        SetValue("Auth Token",value);
      }
    }

    /// <summary>
    /// The description ties this flag to CacheLocation, or to CacheConnection plus CacheProvider,
    /// but the setter changes only this flag and none of those properties.
    /// </summary>
    [DefaultValue(false)]
    [DisplayName("Auto Cache")]
    [Description("Automatically caches the results of SELECT queries into a cache database specified by either CacheLocation or both of CacheConnection and CacheProvider .")]
    [Category("Caching")]
    [RefreshProperties(RefreshProperties.All)]
    public bool AutoCache {
      get {
        return this._AutoCache;
      }
      set {
        this._AutoCache=value;
        SetValue("Auto Cache",value);
      }
    }

    /// <summary>
    /// MyBrowsable marks this property, AWSRegion, AWSRoleARN and AWSSecretKey. AWSCredentialsFile,
    /// AWSCredentialsFileProfile, AWSPrincipalARN and AWSSessionToken, in the same category, do not
    /// carry it.
    /// </summary>
    [DefaultValue("")]
    [DisplayName("AWS Access Key")]
    [Description("Your AWS account access key. This value is accessible from your AWS security credentials page.")]
    [MyBrowsable]
    [RefreshProperties(RefreshProperties.All)]
    [Category("AWS Authentication")]
    public string AWSAccessKey {
      get {
        return this._AWSAccessKey;
      }
      set {
        this._AWSAccessKey=value;
        SetValue("AWS Access Key",value);
      }
    }

    /// <summary>
    /// FileSelector is offered as the editor for picking a path, but the stored value is a plain
    /// string and the setter does not check that the file exists.
    /// </summary>
    [DefaultValue("")]
    [DisplayName("AWS Credentials File")]
    [Description("The path to the AWS Credentials File to be used for authentication.")]
    [Editor(typeof(FileSelector),typeof(UITypeEditor))]
    [RefreshProperties(RefreshProperties.All)]
    [Category("AWS Authentication")]
    public string AWSCredentialsFile {
      get {
        return this._AWSCredentialsFile;
      }
      set {
        this._AWSCredentialsFile=value;
        SetValue("AWS Credentials File",value);
      }
    }

    /// <summary>
    /// The profile defaults to "default", one of the few non-empty string defaults in the AWS
    /// group.
    /// </summary>
    [DefaultValue("default")]
    [DisplayName("AWS Credentials File Profile")]
    [Description("The name of the profile to be used from the supplied AWSCredentialsFile.")]
    [RefreshProperties(RefreshProperties.All)]
    [Category("AWS Authentication")]
    public string AWSCredentialsFileProfile {
      get {
        return this._AWSCredentialsFileProfile;
      }
      set {
        this._AWSCredentialsFileProfile=value;
        SetValue("AWS Credentials File Profile",value);
      }
    }

    [DefaultValue("")]
    [DisplayName("AWS Principal ARN")]
    [Description("The ARN of the SAML Identity provider in your AWS account.")]
    [RefreshProperties(RefreshProperties.All)]
    [Category("AWS Authentication")]
    public string AWSPrincipalARN {
      get {
        return this._AWSPrincipalARN;
      }
      set {
        this._AWSPrincipalARN=value;
        SetValue("AWS Principal ARN",value);
      }
    }

    /// <summary>
    /// Region candidates are upper-case names without spaces, such as "NORTHERNVIRGINIA", which is
    /// also the default. The setter keeps whatever casing it receives.
    /// </summary>
    [CandidateValue("OHIO,NORTHERNVIRGINIA,NORTHERNCALIFORNIA,OREGON,CAPETOWN,HONGKONG,MUMBAI,OSAKA,SEOUL,SINGAPORE,SYDNEY,TOKYO,CENTRAL,BEIJING,NINGXIA,FRANKFURT,IRELAND,LONDON,MILAN,PARIS,STOCKHOLM,BAHRAIN,SAOPAULO,GOVCLOUDEAST,GOVCLOUDWEST")]
    [DefaultValue("NORTHERNVIRGINIA")]
    [Category("AWS Authentication")]
    [MyBrowsable]
    [DisplayName("AWS Region")]
    [Description("The hosting region for your Amazon Web Services.")]
    [TypeConverter(typeof(JSONConnectionStringBuilderConverter))]
    [RefreshProperties(RefreshProperties.All)]
    public string AWSRegion {
      get {
        return this._AWSRegion;
      }
      set {
        this._AWSRegion=value;
        SetValue("AWS Region",value);
      }
    }

    [DefaultValue("")]
    [DisplayName("AWS Role ARN")]
    [Description("The Amazon Resource Name of the role to use when authenticating.")]
    [MyBrowsable]
    [RefreshProperties(RefreshProperties.All)]
    [Category("AWS Authentication")]
    public string AWSRoleARN {
      get {
        return this._AWSRoleARN;
      }
      set {
        this._AWSRoleARN=value;
        SetValue("AWS Role ARN",value);
      }
    }

    [DefaultValue("")]
    [DisplayName("AWS Secret Key")]
    [Description("Your AWS account secret key. This value is accessible from your AWS security credentials page.")]
    [MyBrowsable]
    [RefreshProperties(RefreshProperties.All)]
    [Category("AWS Authentication")]
    public string AWSSecretKey {
      get {
        return this._AWSSecretKey;
      }
      set {
        this._AWSSecretKey=value;
        SetValue("AWS Secret Key",value);
      }
    }

    /// <summary>
    /// Unlike the access and secret keys, the session token carries no MyBrowsable attribute.
    /// </summary>
    [DefaultValue("")]
    [DisplayName("AWS Session Token")]
    [Description("Your AWS session token.")]
    [RefreshProperties(RefreshProperties.All)]
    [Category("AWS Authentication")]
    public string AWSSessionToken {
      get {
        return this._AWSSessionToken;
      }
      set {
        this._AWSSessionToken=value;
        SetValue("AWS Session Token",value);
      }
    }

    [DefaultValue("")]
    [DisplayName("Azure Access Key")]
    [Description("The storage key associated with your JSON account.")]
    [MyBrowsable]
    [RefreshProperties(RefreshProperties.All)]
    [Category("Azure Authentication")]
    public string AzureAccessKey {
      get {
        return this._AzureAccessKey;
      }
      set {
        this._AzureAccessKey=value;
        SetValue("Azure Access Key",value);
      }
    }

    /// <summary>
    /// Follows the same converter-and-candidate pattern as AuthScheme, with four names and "GLOBAL"
    /// as the default.
    /// </summary>
    [CandidateValue("GLOBAL,CHINA,USGOVT,USGOVTDOD")]
    [DefaultValue("GLOBAL")]
    [Category("Azure Authentication")]
    [TypeConverter(typeof(JSONConnectionStringBuilderConverter))]
    [DisplayName("Azure Environment")]
    [Description("The Azure Environment to use when establishing a connection.")]
    [RefreshProperties(RefreshProperties.All)]
    public string AzureEnvironment {
      get {
        return this._AzureEnvironment;
      }
      set {
        this._AzureEnvironment=value;
        SetValue("Azure Environment",value);
      }
    }

    /// <summary>
    /// Holds the whole signature as one string; the setter does not parse or split it.
    /// </summary>
    [DefaultValue("")]
    [DisplayName("Azure Shared Access Signature")]
    [Description("A shared access key signature that may be used for authentication.")]
    [MyBrowsable]
    [RefreshProperties(RefreshProperties.All)]
    [Category("Azure Authentication")]
    public string AzureSharedAccessSignature {
      get {
        return this._AzureSharedAccessSignature;
      }
      set {
        this._AzureSharedAccessSignature=value;
        SetValue("Azure Shared Access Signature",value);
      }
    }

    [DefaultValue("")]
    [DisplayName("Azure Storage Account")]
    [Description("The name of your Azure storage account.")]
    [MyBrowsable]
    [RefreshProperties(RefreshProperties.All)]
    [Category("Azure Authentication")]
    public string AzureStorageAccount {
      get {
        return this._AzureStorageAccount;
      }
      set {
        this._AzureStorageAccount=value;
        SetValue("Azure Storage Account",value);
      }
    }

    [DefaultValue("")]
    [DisplayName("Azure Tenant")]
    [Description("The Microsoft Online tenant being used to access data. If not specified, your default tentant will be used.")]
    [MyBrowsable]
    [RefreshProperties(RefreshProperties.All)]
    [Category("Azure Authentication")]
    public string AzureTenant {
      get {
        return this._AzureTenant;
      }
      set {
        this._AzureTenant=value;
        SetValue("Azure Tenant",value);
      }
    }

    /// <summary>
    /// Category("") gives this property an empty category name rather than a named group. Charset,
    /// ConnectionLifeTime, Culture, CustomHeaders, CustomUrlParams and ExcludeFiles use the same
    /// empty category.
    /// </summary>
    [DefaultValue(false)]
    [DisplayName("Backwards Compatibility Mode")]
    [Description("Set BackwardsCompatibilityMode to true to use the JSON functionality and features available in the 2017 version.")]
    [Category("")]
    [RefreshProperties(RefreshProperties.All)]
    public bool BackwardsCompatibilityMode {
      get {
        return this._BackwardsCompatibilityMode;
      }
      set {
        this._BackwardsCompatibilityMode=value;
        SetValue("Backwards Compatibility Mode",value);
      }
    }

    /// <summary>
    /// The schema subset is kept as one comma-separated string, for example "SchemaA,SchemaB";
    /// nothing here splits or validates it.
    /// </summary>
    [DefaultValue("")]
    [DisplayName("Browsable Schemas")]
    [Description("This property restricts the schemas reported to a subset of the available schemas. For example, BrowsableSchemas=SchemaA,SchemaB,SchemaC.")]
    [Category("Schema")]
    [RefreshProperties(RefreshProperties.All)]
    public string BrowsableSchemas {
      get {
        return this._BrowsableSchemas;
      }
      set {
        this._BrowsableSchemas=value;
        SetValue("Browsable Schemas",value);
      }
    }

    /// <summary>
    /// Setting this property does not set CacheProvider or clear CacheLocation, even though the
    /// description pairs them; each keeps its own field.
    /// </summary>
    [DefaultValue("")]
    [DisplayName("Cache Connection")]
    [Description("The connection string for the cache database. This property is always used in conjunction with CacheProvider . Setting both properties will override the value set for CacheLocation for caching data.")]
    [Category("Caching")]
    [RefreshProperties(RefreshProperties.All)]
    public string CacheConnection {
      get {
        return this._CacheConnection;
      }
      set {
        this._CacheConnection=value;
        SetValue("Cache Connection",value);
      }
    }

    /// <summary>
    /// The default is literal text with %APPDATA% left unexpanded, and each doubled backslash in
    /// the source is a single backslash in the value. This property does not expand the variable.
    /// </summary>
    [DefaultValue("%APPDATA%\\CData\\JSON Data Provider")]
    [DisplayName("Cache Location")]
    [Description("Specifies the path to the cache when caching to a file.")]
    [Editor(typeof(FolderSelector),typeof(UITypeEditor))]
    [RefreshProperties(RefreshProperties.All)]
    [Category("Caching")]
    public string CacheLocation {
      get {
        return this._CacheLocation;
      }
      set {
        this._CacheLocation=value;
        SetValue("Cache Location",value);
      }
    }

    [DefaultValue(false)]
    [DisplayName("Cache Metadata")]
    [Description("This property determines whether or not to cache the table metadata to a file store.")]
    [Category("Caching")]
    [RefreshProperties(RefreshProperties.All)]
    public bool CacheMetadata {
      get {
        return this._CacheMetadata;
      }
      set {
        this._CacheMetadata=value;
        SetValue("Cache Metadata",value);
      }
    }

    [DefaultValue("")]
    [DisplayName("Cache Provider")]
    [Description("The name of the provider to be used to cache data.")]
    [Category("Caching")]
    [RefreshProperties(RefreshProperties.All)]
    public string CacheProvider {
      get {
        return this._CacheProvider;
      }
      set {
        this._CacheProvider=value;
        SetValue("Cache Provider",value);
      }
    }

    /// <summary>
    /// The description gives seconds, so the default of 600 means ten minutes. The int setter
    /// accepts any value, including zero or negative numbers.
    /// </summary>
    [DefaultValue(600)]
    [DisplayName("Cache Tolerance")]
    [Description("The tolerance for stale data in the cache specified in seconds when using AutoCache .")]
    [Category("Caching")]
    [RefreshProperties(RefreshProperties.All)]
    public int CacheTolerance {
      get {
        return this._CacheTolerance;
      }
      set {
        this._CacheTolerance=value;
        SetValue("Cache Tolerance",value);
      }
    }

    [DefaultValue("")]
    [DisplayName("Callback URL")]
    [Description("The OAuth callback URL to return to when authenticating. This value must match the callback URL you specify in your app settings.")]
    [Category("OAuth")]
    [RefreshProperties(RefreshProperties.All)]
    public string CallbackURL {
      get {
        return this._CallbackURL;
      }
      set {
        this._CallbackURL=value;
        SetValue("Callback URL",value);
      }
    }

    /// <summary>
    /// The default is "UTF-8", stored as a name string; no Encoding object is created or checked
    /// here.
    /// </summary>
    [DefaultValue("UTF-8")]
    [DisplayName("Charset")]
    [Description("Specifies the session character set for encoding and decoding character data transferred to and from the JSON file. The default value is UTF-8.")]
    [Category("")]
    [RefreshProperties(RefreshProperties.All)]
    public string Charset {
      get {
        return this._Charset;
      }
      set {
        this._Charset=value;
        SetValue("Charset",value);
      }
    }

    /// <summary>
    /// The default of 0 is stored like any other int, and the setter puts no range on the value.
    /// </summary>
    [DefaultValue(0)]
    [DisplayName("Connection Life Time")]
    [Description("The maximum lifetime of a connection in seconds. Once the time has elapsed, the connection object is disposed.")]
    [Category("")]
    [RefreshProperties(RefreshProperties.All)]
    public int ConnectionLifeTime {
      get {
        return this._ConnectionLifeTime;
      }
      set {
        this._ConnectionLifeTime=value;
        SetValue("Connection Life Time",value);
      }
    }

    /// <summary>
    /// Some candidate names contain spaces, such as "Amazon S3" and "Azure Data Lake Storage Gen2
    /// SSL", so only commas separate the entries. The default is "Auto".
    /// </summary>
    [CandidateValue("Auto,Local,Amazon S3,Azure Blob Storage,Azure Data Lake Storage Gen1,Azure Data Lake Storage Gen2,Azure Data Lake Storage Gen2 SSL,Azure Files,Box,Dropbox,FTP,FTPS,Google Cloud Storage,Google Drive,HDFS,HDFS Secure,HTTP,HTTPS,IBM Object Storage Source,OneDrive,Oracle Cloud Storage,SFTP,Sharepoint REST,Sharepoint SOAP,Wasabi")]
    [DefaultValue("Auto")]
    [TypeConverter(typeof(JSONConnectionStringBuilderConverter))]
    [DisplayName("Connection Type")]
    [Description("The type of connection to use.")]
    [RefreshProperties(RefreshProperties.All)]
    [Category("Connection")]
    public string ConnectionType {
      get {
        return this._ConnectionType;
      }
      set {
        this._ConnectionType=value;
        SetValue("Connection Type",value);
      }
    }

    /// <summary>
    /// The culture is kept as a string such as "de-DE". The setter does not build a CultureInfo, so
    /// an unknown name is not caught here.
    /// </summary>
    [DefaultValue("")]
    [DisplayName("Culture")]
    [Description("This setting can be used to specify culture settings that determine how the provider interprets certain data types that are passed into the provider. For example, setting Culture='de-DE' will output German formats even on an American machine.")]
    [Category("")]
    [RefreshProperties(RefreshProperties.All)]
    public string Culture {
      get {
        return this._Culture;
      }
      set {
        this._Culture=value;
        SetValue("Culture",value);
      }
    }

    /// <summary>
    /// MultilineStringEditor lets a grid user enter several lines, so the stored value may contain
    /// line breaks.
    /// </summary>
    [DefaultValue("")]
    [DisplayName("Custom Headers")]
    [Description("Other headers as determined by the user (optional).")]
    [Editor(typeof(MultilineStringEditor),typeof(UITypeEditor))]
    [Category("")]
    [RefreshProperties(RefreshProperties.All)]
    public string CustomHeaders {
      get {
        return this._CustomHeaders;
      }
      set {
        this._CustomHeaders=value;
        SetValue("Custom Headers",value);
      }
    }

    [DefaultValue("")]
    [DisplayName("Custom Url Params")]
    [Description("The custom query string to be included in the request.")]
    [Category("")]
    [RefreshProperties(RefreshProperties.All)]
    public string CustomUrlParams {
      get {
        return this._CustomUrlParams;
      }
      set {
        this._CustomUrlParams=value;
        SetValue("Custom Url Params",value);
      }
    }

    /// <summary>
    /// Three candidates are offered through the shared converter; the default is "Document".
    /// </summary>
    [CandidateValue("Document,FlattenedDocuments,Relational")]
    [DefaultValue("Document")]
    [DisplayName("Data Model")]
    [Description("Specifies the data model to use when parsing JSON documents and generating the database metadata.")]
    [TypeConverter(typeof(JSONConnectionStringBuilderConverter))]
    [RefreshProperties(RefreshProperties.All)]
    [Category("Connection")]
    public string DataModel {
      get {
        return this._DataModel;
      }
      set {
        this._DataModel=value;
        SetValue("Data Model",value);
      }
    }

    /// <summary>
    /// File extensions are held as one comma-separated string; the setter does not split or
    /// normalize them.
    /// </summary>
    [DefaultValue("")]
    [DisplayName("Exclude Files")]
    [Description("Comma-separated list of file extensions to exclude from the set of the files modeled as tables.")]
    [Category("")]
    [RefreshProperties(RefreshProperties.All)]
    public string ExcludeFiles {
      get {
        return this._ExcludeFiles;
      }
      set {
        this._ExcludeFiles=value;
        SetValue("Exclude Files",value);
      }
    }

    /// <summary>
    /// PasswordPropertyText(true) makes a property grid mask the value on screen. The field and
    /// SetValue still receive the plain text, and the ConnectionString getter writes it like any
    /// other key that passes ShouldSerialize.
    /// </summary>
    [DefaultValue("")]
    [DisplayName("Firewall Password")]
    [Description("A password used to authenticate to a proxy-based firewall.")]
    [PasswordPropertyText(true)]
    [RefreshProperties(RefreshProperties.All)]
    [Category("Firewall")]
    public string FirewallPassword {
      get {
        return this._FirewallPassword;
      }
      set {
        this._FirewallPassword=value;
        SetValue("Firewall Password",value);
      }
    }

    /// <summary>
    /// The default is 0, and the int setter accepts any value, including ones outside the TCP port
    /// range of 0 to 65535.
    /// </summary>
    [DefaultValue(0)]
    [DisplayName("Firewall Port")]
    [Description("The TCP port for a proxy-based firewall.")]
    [RefreshProperties(RefreshProperties.All)]
    [Category("Firewall")]
    public int FirewallPort {
      get {
        return this._FirewallPort;
      }
      set {
        this._FirewallPort=value;
        SetValue("Firewall Port",value);
      }
    }

    /// <summary>
    /// A server name or IP address is kept as text; the setter does no lookup and no format check.
    /// </summary>
    [DefaultValue("")]
    [DisplayName("Firewall Server")]
    [Description("The name or IP address of a proxy-based firewall.")]
    [RefreshProperties(RefreshProperties.All)]
    [Category("Firewall")]
    public string FirewallServer {
      get {
        return this._FirewallServer;
      }
      set {
        this._FirewallServer=value;
        SetValue("Firewall Server",value);
      }
    }
    #endregion 
  } 
} 
