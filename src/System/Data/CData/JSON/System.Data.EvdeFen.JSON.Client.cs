/*
 * Builds connection strings for a JSON data provider by exposing settings as typed properties,
 * each backed by a private field, and mirroring every assignment into the builder's keyword store
 * through SetValue under the property's display name. The string indexer sends keyword reads and
 * writes through TryGetValue and TrySetValue, and turns a false result into the exception returned
 * by InvalidKeyword. Clear empties the base store and then resets the backing fields it lists to
 * their default values. Keys builds the list of accepted keyword names on first use and caches it.
 * For each setting, the display name, the SetValue key, the Keys entry and the Clear default are
 * kept in step by hand, so adding a setting means touching all four places.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Common;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace System.Data.CData.JSON {
  #region JSONConnectionStringBuilder
  public partial class JSONConnectionStringBuilder : DbConnectionStringBuilder {
    #region Properties
    /// <summary>
    /// The DefaultValue of "," matches what Clear assigns to _URISeparator, so a property grid
    /// shows a freshly cleared builder as unchanged. The keyword "URI Separator" is spelled exactly
    /// as in DisplayName and in Keys.
    /// </summary>
    [DisplayName(@"URI Separator")]
    [RefreshPropertiesAttribute(RefreshProperties.All)]
    [Category(@"")]
    [DefaultValue(",")]
    [Description(@"A delimiter used to separate different values in the URI property.")]
    public string URISeparator {
      get {
        return _URISeparator;
      }
      // The setter stores whatever it receives, including null or an empty string, without
      // checking it here. It then forwards the same value to SetValue so the field and the keyword
      // store agree.
      set {
        _URISeparator = value;
        SetValue(@"URI Separator", value);
      }
    }

    /// <summary>
    /// The empty Category string puts this property in an unnamed group in a property grid, unlike
    /// the named groups such as "Authentication" or "Logging" used below.
    /// </summary>
    [Category(@"")]
    [RefreshPropertiesAttribute(RefreshProperties.All)]
    [DisplayName(@"Use Connection Pooling")]
    [DefaultValue(false)]
    [Description(@"This property enables connection pooling.")]
    public bool UseConnectionPooling {
      get {
        return _UseConnectionPooling;
      }
      // The bool is boxed to object before SetValue, so the keyword store receives a boolean
      // rather than the text "True" or "False". The default false here agrees with the
      // DefaultValue attribute and with Clear.
      set {
        _UseConnectionPooling = value;
        SetValue(@"Use Connection Pooling", (object)value);
      }
    }

    /// <summary>
    /// The default is an empty string, not null, both in DefaultValue and in Clear. An unset user
    /// therefore reads back as "".
    /// </summary>
    [DefaultValue(@"")]
    [Category(@"Authentication")]
    [MyBrowsable]
    [Description(@"The JSON user account used to authenticate.")]
    [DisplayName(@"User")]
    [RefreshPropertiesAttribute(RefreshProperties.All)]
    public string User {
      get {
        return _User;
      }
      set {
        _User = value;
        SetValue(@"User", value);
      }
    }

    /// <summary>
    /// The description says this value can be switched to false when a custom URL is used. This
    /// setter does not do that: it stores exactly the value it is given and passes it on under "Use
    /// Virtual Hosting".
    /// </summary>
    [DisplayName(@"Use Virtual Hosting")]
    [Description(@"If true (default), buckets will be referenced in the request using the hosted-style request: http://yourbucket.s3.amazonaws.com/yourobject. If set to false, the bean will use the path-style request: http://s3.amazonaws.com/yourbucket/yourobject. Note that this property will be set to false, in case of an S3 based custom service when the CustomURL is specified.")]
    [RefreshPropertiesAttribute(RefreshProperties.All)]
    [Category(@"Connection")]
    [DefaultValue(true)]
    public bool UseVirtualHosting {
      get {
        return _UseVirtualHosting;
      }
      set {
        _UseVirtualHosting = value;
        SetValue(@"Use Virtual Hosting", (object)value);
      }
    }

    /// <summary>
    /// Verbosity is held as a string, so the default is the text "1" and not the number 1. No range
    /// or format check happens in this setter, and the text reaches SetValue unchanged.
    /// </summary>
    [DefaultValue(@"1")]
    [DisplayName(@"Verbosity")]
    [RefreshPropertiesAttribute(RefreshProperties.All)]
    [Description(@"The verbosity level that determines the amount of detail included in the log file.")]
    [Category(@"Logging")]
    public string Verbosity {
      get {
        return _Verbosity;
      }
      set {
        _Verbosity = value;
        SetValue(@"Verbosity", value);
      }
    }

    /// <summary>
    /// The comma-separated list, such as ViewA,ViewB,ViewC, is kept as one string. It is not split
    /// or validated in this property.
    /// </summary>
    [DisplayName(@"Views")]
    [DefaultValue(@"")]
    [Category(@"Schema")]
    [RefreshPropertiesAttribute(RefreshProperties.All)]
    [Description(@"Restricts the views reported to a subset of the available tables. For example, Views=ViewA,ViewB,ViewC.")]
    public string Views {
      get {
        return _Views;
      }
      set {
        _Views = value;
        SetValue(@"Views", value);
      }
    }

    /// <summary>
    /// Every keyword access, typed or by name, funnels through this indexer. Unknown keywords fail
    /// loudly instead of being added silently, because a false result from TryGetValue or
    /// TrySetValue becomes the InvalidKeyword exception.
    /// </summary>
    public override object this[string key] {
      get {
        // The variable needs a value only because it is an out argument. Its null is overwritten
        // by TryGetValue, or never returned when that call fails.
        object value = null;
        if (!TryGetValue(key, out value)) throw InvalidKeyword(key);
        return value;
      }
      set {
        // There is no fallback to base storage. A keyword that TrySetValue rejects throws, and
        // nothing is stored.
        if (!TrySetValue(key, value)) throw InvalidKeyword(key);
      }
    }

    /// <summary>
    /// Clear resets two layers. The base call empties the keyword store, then each listed backing
    /// field returns to its default.
    /// </summary>
    public override void Clear() {
      // The base store is emptied before the fields are reset. The fields are assigned directly
      // rather than through the property setters, so SetValue is not called and no keywords are
      // re-added. After Clear the store is empty while the properties report their defaults, for
      // example URISeparator reads "," with no "URI Separator" entry stored.
      base.Clear();
      _AccessKey = @"";
      _ApiKey = @"";
      _AuthKey = @"";
      _AuthScheme = @"None";
      _AuthToken = @"";
      _AutoCache = false;
      _AWSAccessKey = @"";
      _AWSCredentialsFile = @"";
      _AWSCredentialsFileProfile = @"default";
      _AWSPrincipalARN = @"";
      _AWSRegion = @"NORTHERNVIRGINIA";
      _AWSRoleARN = @"";
      _AWSSecretKey = @"";
      _AWSSessionToken = @"";
      _AzureAccessKey = @"";
      _AzureEnvironment = @"GLOBAL";
      _AzureSharedAccessSignature = @"";
      _AzureStorageAccount = @"";
      _AzureTenant = @"";
      _BackwardsCompatibilityMode = false;
      _BrowsableSchemas = @"";
      _CacheConnection = @"";
      // The %APPDATA% token is kept as literal text. No environment expansion happens in this
      // assignment.
      _CacheLocation = @"%APPDATA%\CData\JSON Data Provider";
      _CacheMetadata = false;
      _CacheProvider = @"";
      _CacheTolerance = 600;
      _CallbackURL = @"";
      _Charset = @"UTF-8";
      _ConnectionLifeTime = 0;
      _ConnectionType = @"Auto";
      _Culture = @"";
      _CustomHeaders = @"";
      _CustomUrlParams = @"";
      _DataModel = @"Document";
      _ExcludeFiles = @"";
      _FirewallPassword = @"";
      _FirewallPort = 0;
      _FirewallServer = @"";
      _FirewallType = @"NONE";
      _FirewallUser = @"";
      _FlattenArrays = @"";
      _FlattenObjects = true;
      _FlattenRowLimit = 250000;
      // Several defaults are enumeration-like strings, such as "Never", "OFF" and "Document", held
      // as plain text. Their case must match what the consumers of these fields compare against.
      _GenerateSchemaFiles = @"Never";
      _IncludeDropboxTeamResources = false;
      _IncludeFiles = @"JSON,TXT";
      _InitiateOAuth = @"OFF";
      _JSONFormat = @"JSON";
      _JSONPath = @"";
      _KerberosKDC = @"";
      _KerberosKeytabFile = @"";
      _KerberosRealm = @"";
      _KerberosServiceKDC = @"";
      _KerberosServiceRealm = @"";
      _KerberosSPN = @"";
      _KerberosTicketCache = @"";
      _Location = @"%APPDATA%\CData\JSON Data Provider\Schema";
      _Logfile = @"";
      _LogModules = @"";
      _MaxLogFileCount = -1;
      _MaxLogFileSize = @"100MB";
      _MaxRows = -1;
      _MetadataDiscoveryURI = @"";
      _MFASerialNumber = @"";
      _MFAToken = @"";
      _OAuthAccessToken = @"";
      _OAuthAccessTokenSecret = @"";
      _OAuthAccessTokenURL = @"";
      _OAuthAuthorizationURL = @"";
      _OAuthClientId = @"";
      _OAuthClientSecret = @"";
      _OAuthExpiresIn = @"";
      _OAuthGrantType = @"CODE";
      _OAuthIncludeCallbackURL = true;
      _OAuthJWTAudience = @"";
      _OAuthJWTCert = @"";
      _OAuthJWTCertPassword = @"";
      _OAuthJWTCertSubject = @"*";
      _OAuthJWTCertType = @"USER";
      _OAuthJWTIssuer = @"";
      _OAuthJWTSubject = @"";
      _OAuthJWTValidityTime = 3600;
      _OAuthParams = @"";
      _OAuthPasswordGrantMode = @"Post";
      _OAuthRefreshToken = @"";
      _OAuthRefreshTokenURL = @"";
      _OAuthRequestTokenURL = @"";
      _OAuthSettingsLocation = @"%APPDATA%\CData\JSON Data Provider\OAuthSettings.txt";
      _OAuthTokenTimestamp = @"";
      _OAuthVerifier = @"";
      _OAuthVersion = @"Disabled";
      _Offline = false;
      _OracleNamespace = @"";
      _Other = @"";
      // Numeric settings such as the page size and the pool limits are typed ints. String settings
      // such as _RowScanDepth keep even numeric defaults as text, for example "100".
      _Pagesize = 1000;
      _Password = @"";
      _PathSeparator = @"_";
      _PoolIdleTimeout = 60;
      _PoolMaxSize = 100;
      _PoolMinSize = 1;
      _PoolWaitTime = 60;
      _ProjectId = @"";
      _ProxyAuthScheme = @"BASIC";
      _ProxyAutoDetect = true;
      _ProxyExceptions = @"";
      _ProxyPassword = @"";
      _ProxyPort = 80;
      _ProxyServer = @"";
      _ProxySSLType = @"AUTO";
      _ProxyUser = @"";
      _PseudoColumns = @"";
      _QualifyColumns = @"None";
      _Readonly = false;
      _Region = @"";
      _RowScanDepth = @"100";
      _RTK = @"";
      _Scope = @"";
      _SecretKey = @"";
      _SharePointEdition = @"SharePointOnline";
      _SimpleUploadLimit = @"";
      _SSHAuthMode = @"Password";
      _SSHClientCert = @"";
      _SSHClientCertPassword = @"";
      _SSHClientCertType = @"PUBLIC_KEY_FILE";
      _SSHPassword = @"";
      _SSHUser = @"";
      _SSLClientCert = @"";
      _SSLClientCertPassword = @"";
      _SSLClientCertSubject = @"*";
      _SSLClientCertType = @"USER";
      _SSLMode = @"AUTOMATIC";
      _SSLServerCert = @"";
      _SSOLoginURL = @"";
      _SSOProperties = @"";
      _StorageBaseURL = @"";
      _Tables = @"";
      _Timeout = 60;
      _TypeDetectionScheme = @"RowScan";
      _URI = @"";
      // These last six defaults are the ones that the DefaultValue attributes on the properties
      // above also declare. Changing a value here without changing its attribute would make a
      // cleared builder look modified in a designer.
      _URISeparator = @",";
      _UseConnectionPooling = false;
      _User = @"";
      _UseVirtualHosting = true;
      _Verbosity = @"1";
      _Views = @"";
      // The field is reset to null, not to an empty collection, so code reading it must treat null
      // as "none set".
      _undocumentedProperties = null;
    }

    /// <summary>
    /// The list is built on the first read and reused afterwards. Clear does not reset
    /// _validKeyWords, so every later call returns the same instance.
    /// </summary>
    public override System.Collections.ICollection Keys {
      get {
        // The null check is the only guard. The list is created once per builder instance and
        // never rebuilt, so a keyword added to the source needs no cache invalidation but does
        // need an entry below.
        if (_validKeyWords == null) {
          var keywords = new List<string>();
            // The entries use the spaced display-name spelling, such as "Access Key", not the
            // field or property name. This matches the keys passed to SetValue, for example "Use
            // Connection Pooling" for UseConnectionPooling.
            keywords.Add(@"Access Key");
            keywords.Add(@"Api Key");
            keywords.Add(@"Auth Key");
            keywords.Add(@"Auth Scheme");
            keywords.Add(@"Auth Token");
            keywords.Add(@"Auto Cache");
            keywords.Add(@"AWS Access Key");
            keywords.Add(@"AWS Credentials File");
            keywords.Add(@"AWS Credentials File Profile");
            keywords.Add(@"AWS Principal ARN");
            keywords.Add(@"AWS Region");
            keywords.Add(@"AWS Role ARN");
            keywords.Add(@"AWS Secret Key");
            keywords.Add(@"AWS Session Token");
            keywords.Add(@"Azure Access Key");
            keywords.Add(@"Azure Environment");
            keywords.Add(@"Azure Shared Access Signature");
            keywords.Add(@"Azure Storage Account");
            keywords.Add(@"Azure Tenant");
            keywords.Add(@"Backwards Compatibility Mode");
            keywords.Add(@"Browsable Schemas");
            keywords.Add(@"Cache Connection");
            keywords.Add(@"Cache Location");
            keywords.Add(@"Cache Metadata");
            keywords.Add(@"Cache Provider");
            keywords.Add(@"Cache Tolerance");
            keywords.Add(@"Callback URL");
            keywords.Add(@"Charset");
            keywords.Add(@"Connection Life Time");
            keywords.Add(@"Connection Type");
            keywords.Add(@"Culture");
            keywords.Add(@"Custom Headers");
            keywords.Add(@"Custom Url Params");
            keywords.Add(@"Data Model");
            keywords.Add(@"Exclude Files");
            keywords.Add(@"Firewall Password");
            keywords.Add(@"Firewall Port");
            keywords.Add(@"Firewall Server");
            keywords.Add(@"Firewall Type");
            keywords.Add(@"Firewall User");
            keywords.Add(@"Flatten Arrays");
            keywords.Add(@"Flatten Objects");
            keywords.Add(@"Flatten Row Limit");
            keywords.Add(@"Generate Schema Files");
            keywords.Add(@"Include Dropbox Team Resources");
            keywords.Add(@"Include Files");
            keywords.Add(@"Initiate OAuth");
            keywords.Add(@"JSON Format");
            keywords.Add(@"JSON Path");
            keywords.Add(@"Kerberos KDC");
            keywords.Add(@"Kerberos Keytab File");
            keywords.Add(@"Kerberos Realm");
            keywords.Add(@"Kerberos Service KDC");
            keywords.Add(@"Kerberos Service Realm");
            keywords.Add(@"Kerberos SPN");
            keywords.Add(@"Kerberos Ticket Cache");
            keywords.Add(@"Location");
            keywords.Add(@"Logfile");
            keywords.Add(@"Log Modules");
            keywords.Add(@"Max Log File Count");
            keywords.Add(@"Max Log File Size");
            keywords.Add(@"Max Rows");
            keywords.Add(@"Metadata Discovery URI");
            keywords.Add(@"MFA Serial Number");
            keywords.Add(@"MFA Token");
            keywords.Add(@"OAuth Access Token");
            keywords.Add(@"OAuth Access Token Secret");
            keywords.Add(@"OAuth Access Token URL");
            keywords.Add(@"OAuth Authorization URL");
            keywords.Add(@"OAuth Client Id");
            keywords.Add(@"OAuth Client Secret");
            keywords.Add(@"OAuth Expires In");
            keywords.Add(@"OAuth Grant Type");
            keywords.Add(@"OAuth Include Callback URL");
            keywords.Add(@"OAuth JWT Audience");
            keywords.Add(@"OAuth JWT Cert");
            keywords.Add(@"OAuth JWT Cert Password");
            keywords.Add(@"OAuth JWT Cert Subject");
            keywords.Add(@"OAuth JWT Cert Type");
            keywords.Add(@"OAuth JWT Issuer");
            keywords.Add(@"OAuth JWT Subject");
            keywords.Add(@"OAuth JWT Validity Time");
            keywords.Add(@"OAuth Params");
            keywords.Add(@"OAuth Password Grant Mode");
            keywords.Add(@"OAuth Refresh Token");
            keywords.Add(@"OAuth Refresh Token URL");
            keywords.Add(@"OAuth Request Token URL");
            keywords.Add(@"OAuth Settings Location");
            keywords.Add(@"OAuth Token Timestamp");
            keywords.Add(@"OAuth Verifier");
            keywords.Add(@"OAuth Version");
            keywords.Add(@"Offline");
            keywords.Add(@"Oracle Namespace");
            keywords.Add(@"Other");
            keywords.Add(@"Pagesize");
            keywords.Add(@"Password");
            keywords.Add(@"Path Separator");
            keywords.Add(@"Pool Idle Timeout");
            keywords.Add(@"Pool Max Size");
            keywords.Add(@"Pool Min Size");
            keywords.Add(@"Pool Wait Time");
            keywords.Add(@"Project Id");
            keywords.Add(@"Proxy Auth Scheme");
            keywords.Add(@"Proxy Auto Detect");
            keywords.Add(@"Proxy Exceptions");
            keywords.Add(@"Proxy Password");
            keywords.Add(@"Proxy Port");
            keywords.Add(@"Proxy Server");
            keywords.Add(@"Proxy SSL Type");
            keywords.Add(@"Proxy User");
            keywords.Add(@"Pseudo Columns");
            keywords.Add(@"Qualify Columns");
            keywords.Add(@"Readonly");
            keywords.Add(@"Region");
            keywords.Add(@"Row Scan Depth");
            keywords.Add(@"RTK");
            keywords.Add(@"Scope");
            keywords.Add(@"Secret Key");
            keywords.Add(@"Share Point Edition");
            keywords.Add(@"Simple Upload Limit");
            keywords.Add(@"SSH Auth Mode");
            keywords.Add(@"SSH Client Cert");
            keywords.Add(@"SSH Client Cert Password");
            keywords.Add(@"SSH Client Cert Type");
            keywords.Add(@"SSH Password");
            keywords.Add(@"SSH User");
            keywords.Add(@"SSL Client Cert");
            keywords.Add(@"SSL Client Cert Password");
            keywords.Add(@"SSL Client Cert Subject");
            keywords.Add(@"SSL Client Cert Type");
            keywords.Add(@"SSL Mode");
            keywords.Add(@"SSL Server Cert");
            keywords.Add(@"SSO Login URL");
            keywords.Add(@"SSO Properties");
            keywords.Add(@"Storage Base URL");
            keywords.Add(@"Tables");
            keywords.Add(@"Timeout");
            keywords.Add(@"Type Detection Scheme");
            // "URI" and "URI Separator" are separate entries. A consumer matching by prefix
            // instead of by whole string would confuse them.
            keywords.Add(@"URI");
            keywords.Add(@"URI Separator");
            keywords.Add(@"Use Connection Pooling");
            keywords.Add(@"User");
            keywords.Add(@"Use Virtual Hosting");
            keywords.Add(@"Verbosity");
            keywords.Add(@"Views");
          // ToArray copies the working list, and the ReadOnlyCollection wrapper stops callers from
          // adding or removing keywords through the returned ICollection. The temporary list is
          // then discarded.
          _validKeyWords = new ReadOnlyCollection<string>(keywords.ToArray());
        }
        return _validKeyWords;
      }
    }
    #endregion
  }
  #endregion
}
