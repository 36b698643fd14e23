using System;
using System.Data.Common;

namespace System.Data.CData.JSON {
  public partial class JSONConnectionStringBuilder : DbConnectionStringBuilder {

    /// <summary>
    /// The protocol used by a proxy-based firewall.
    ///  </summary>
    [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
    [System.ComponentModel.DisplayName("Firewall Type")]
    [System.ComponentModel.TypeConverter(typeof(System.Data.CData.JSON.JSONConnectionStringBuilderConverter))]
    [CandidateValue(@"NONE,TUNNEL,SOCKS4,SOCKS5")]
    [System.ComponentModel.DefaultValue("NONE")]
    [System.ComponentModel.Category("Firewall")]
    [System.ComponentModel.Description("The protocol used by a proxy-based firewall.")]
    public string FirewallType {
      // Returns the backing field, not the keyword table entry written by SetValue.
      get {
        return _FirewallType;
      }
      set {
        // The setter does not check the value against the CandidateValue list. Any string, null
        // included, is stored as given.
        _FirewallType = value;
        // The keyword passed to SetValue matches the DisplayName, so the property grid and the
        // connection string use one name. Renaming either one splits them.
        SetValue("Firewall Type", value);
      }
    }


    /// <summary>
    /// The user name to use to authenticate with a proxy-based firewall.
    ///  </summary>
    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.Category("Firewall")]
    [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
    [System.ComponentModel.DisplayName("Firewall User")]
    [System.ComponentModel.Description("The user name to use to authenticate with a proxy-based firewall.")]
    public string FirewallUser {
      get {
        return _FirewallUser;
      }
      set {
        // The field is written before SetValue, so the getter already returns the new value when
        // SetValue runs.
        _FirewallUser = value;
        SetValue("Firewall User", value);
      }
    }


    /// <summary>
    /// By default, nested arrays are returned as strings of JSON. The FlattenArrays property can be used to flatten the elements of nested arrays into columns of their own. Set FlattenArrays to the number of elements you want to return from nested arrays.
    ///  </summary>
    [System.ComponentModel.DisplayName("Flatten Arrays")]
    [System.ComponentModel.Category("Schema")]
    [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
    [System.ComponentModel.Description("By default, nested arrays are returned as strings of JSON. The FlattenArrays property can be used to flatten the elements of nested arrays into columns of their own. Set FlattenArrays to the number of elements you want to return from nested arrays.")]
    [System.ComponentModel.DefaultValue("")]
    public string FlattenArrays {
      get {
        return _FlattenArrays;
      }
      set {
        // Stored as text, not as a number. Nothing here checks that it parses as an element count.
        _FlattenArrays = value;
        SetValue("Flatten Arrays", value);
      }
    }


    /// <summary>
    /// Set FlattenObjects to true to flatten object properties into columns of their own. Otherwise, objects nested in arrays are returned as strings of JSON.
    ///  </summary>
    [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
    [System.ComponentModel.DisplayName("Flatten Objects")]
    [System.ComponentModel.Category("Schema")]
    [System.ComponentModel.DefaultValue(true)]
    [System.ComponentModel.Description("Set FlattenObjects to true to flatten object properties into columns of their own. Otherwise, objects nested in arrays are returned as strings of JSON.")]
    public bool FlattenObjects {
      get {
        return _FlattenObjects;
      }
      set {
        // The bool goes to SetValue as a bool. Any conversion to connection string text happens
        // there.
        _FlattenObjects = value;
        SetValue("Flatten Objects", value);
      }
    }


    /// <summary>
    /// The maximum number of rows that can result from a single flattened element.
    ///  </summary>
    [System.ComponentModel.Category("")]
    [System.ComponentModel.DisplayName("Flatten Row Limit")]
    [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
    [System.ComponentModel.DefaultValue(250000)]
    [System.ComponentModel.Description("The maximum number of rows that can result from a single flattened element.")]
    public int FlattenRowLimit {
      get {
        return _FlattenRowLimit;
      }
      set {
        // Nothing here rejects zero or negative values. The default is 250000 rows for one
        // flattened element.
        _FlattenRowLimit = value;
        SetValue("Flatten Row Limit", value);
      }
    }


    /// <summary>
    /// Indicates the user preference as to when schemas should be generated and saved.
    ///  </summary>
    [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
    [System.ComponentModel.TypeConverter(typeof(System.Data.CData.JSON.JSONConnectionStringBuilderConverter))]
    [CandidateValue(@"Never,OnUse,OnStart,OnCreate")]
    [System.ComponentModel.DefaultValue("Never")]
    [System.ComponentModel.DisplayName("Generate Schema Files")]
    [System.ComponentModel.Category("")]
    [System.ComponentModel.Description("Indicates the user preference as to when schemas should be generated and saved.")]
    public string GenerateSchemaFiles {
      get {
        return _GenerateSchemaFiles;
      }
      set {
        // Accepts any string. Only Never, OnUse, OnStart and OnCreate appear as candidates.
        _GenerateSchemaFiles = value;
        SetValue("Generate Schema Files", value);
      }
    }


    /// <summary>
    /// Indicates if you want to include Dropbox team files and folders.
    ///  </summary>
    [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
    [System.ComponentModel.DisplayName("Include Dropbox Team Resources")]
    [System.ComponentModel.DefaultValue(false)]
    [System.ComponentModel.Category("")]
    [System.ComponentModel.Description("Indicates if you want to include Dropbox team files and folders.")]
    public bool IncludeDropboxTeamResources {
      get {
        return _IncludeDropboxTeamResources;
      }
      set {
        _IncludeDropboxTeamResources = value;
        SetValue("Include Dropbox Team Resources", value);
      }
    }


    /// <summary>
    /// Comma-separated list of file extensions to include into the set of the files modeled as tables.
    ///  </summary>
    [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
    [System.ComponentModel.DisplayName("Include Files")]
    [System.ComponentModel.Category("")]
    [System.ComponentModel.Description("Comma-separated list of file extensions to include into the set of the files modeled as tables.")]
    [System.ComponentModel.DefaultValue("JSON,TXT")]
    public string IncludeFiles {
      get {
        return _IncludeFiles;
      }
      set {
        // The list is kept as one comma-separated string, for example "JSON,TXT". It is not split
        // or trimmed here.
        _IncludeFiles = value;
        SetValue("Include Files", value);
      }
    }


    /// <summary>
    /// Set this property to initiate the process to obtain or refresh the OAuth access token when you connect.
    ///  </summary>
    [System.ComponentModel.DefaultValue("OFF")]
    [CandidateValue(@"OFF,GETANDREFRESH,REFRESH")]
    [System.ComponentModel.DisplayName("Initiate OAuth")]
    [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
    [System.ComponentModel.TypeConverter(typeof(System.Data.CData.JSON.JSONConnectionStringBuilderConverter))]
    [System.ComponentModel.Category("OAuth")]
    [System.ComponentModel.Description("Set this property to initiate the process to obtain or refresh the OAuth access token when you connect.")]
    public string InitiateOAuth {
      get {
        return _InitiateOAuth;
      }
      set {
        // OFF, GETANDREFRESH and REFRESH are offered as candidates, but other text is stored
        // unchanged.
        _InitiateOAuth = value;
        SetValue("Initiate OAuth", value);
      }
    }


    /// <summary>
    /// Specifies the format of the JSON document.
    ///  </summary>
    [System.ComponentModel.DefaultValue("JSON")]
    [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
    [System.ComponentModel.Category("Connection")]
    [System.ComponentModel.TypeConverter(typeof(System.Data.CData.JSON.JSONConnectionStringBuilderConverter))]
    [CandidateValue(@"JSON,JSONRows,LDJSON")]
    [System.ComponentModel.DisplayName("JSON Format")]
    [System.ComponentModel.Description("Specifies the format of the JSON document.")]
    public string JSONFormat {
      get {
        return _JSONFormat;
      }
      set {
        // The value is kept as typed. Case is not normalized against JSON, JSONRows or LDJSON.
        _JSONFormat = value;
        SetValue("JSON Format", value);
      }
    }


    /// <summary>
    /// The JSONPath of an array element that defines the separation of rows.
    ///  </summary>
    [System.ComponentModel.Description("The JSONPath of an array element that defines the separation of rows.")]
    [System.ComponentModel.DisplayName("JSON Path")]
    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
    [System.ComponentModel.Category("Connection")]
    public string JSONPath {
      get {
        return _JSONPath;
      }
      set {
        // The path text is stored without being parsed. Syntax errors only surface wherever the
        // value is read.
        _JSONPath = value;
        SetValue("JSON Path", value);
      }
    }


    /// <summary>
    /// The Kerberos Key Distribution Center (KDC) service used to authenticate the user.
    ///  </summary>
    [System.ComponentModel.DisplayName("Kerberos KDC")]
    [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.Category("Kerberos")]
    [System.ComponentModel.Description("The Kerberos Key Distribution Center (KDC) service used to authenticate the user.")]
    public string KerberosKDC {
      get {
        return _KerberosKDC;
      }
      set {
        // Each Kerberos setting is stored on its own. No setter here clears or checks the others.
        _KerberosKDC = value;
        SetValue("Kerberos KDC", value);
      }
    }


    /// <summary>
    /// The Keytab file containing your pairs of Kerberos principals and encrypted keys.
    ///  </summary>
    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.DisplayName("Kerberos Keytab File")]
    [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
    [System.ComponentModel.Description("The Keytab file containing your pairs of Kerberos principals and encrypted keys.")]
    [System.ComponentModel.Category("Kerberos")]
    public string KerberosKeytabFile {
      get {
        return _KerberosKeytabFile;
      }
      set {
        // Only the file path is stored. The setter does not open the file or check that it exists.
        _KerberosKeytabFile = value;
        SetValue("Kerberos Keytab File", value);
      }
    }


    /// <summary>
    /// The Kerberos Realm used to authenticate the user with.
    ///  </summary>
    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.Description("The Kerberos Realm used to authenticate the user with.")]
    [System.ComponentModel.DisplayName("Kerberos Realm")]
    [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
    [System.ComponentModel.Category("Kerberos")]
    public string KerberosRealm {
      get {
        return _KerberosRealm;
      }
      set {
        _KerberosRealm = value;
        SetValue("Kerberos Realm", value);
      }
    }


    /// <summary>
    /// The Kerberos KDC of the service.
    ///  </summary>
    [System.ComponentModel.Category("Kerberos")]
    [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.DisplayName("Kerberos Service KDC")]
    [System.ComponentModel.Description("The Kerberos KDC of the service.")]
    public string KerberosServiceKDC {
      get {
        return _KerberosServiceKDC;
      }
      set {
        _KerberosServiceKDC = value;
        SetValue("Kerberos Service KDC", value);
      }
    }


    /// <summary>
    /// The Kerberos realm of the service.
    ///  </summary>
    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.Category("Kerberos")]
    [System.ComponentModel.Description("The Kerberos realm of the service.")]
    [System.ComponentModel.DisplayName("Kerberos Service Realm")]
    [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
    public string KerberosServiceRealm {
      get {
        return _KerberosServiceRealm;
      }
      set {
        _KerberosServiceRealm = value;
        SetValue("Kerberos Service Realm", value);
      }
    }


    /// <summary>
    /// The service principal name (SPN) for the Kerberos Domain Controller.
    ///  </summary>
    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.Description("The service principal name (SPN) for the Kerberos Domain Controller.")]
    [System.ComponentModel.DisplayName("Kerberos SPN")]
    [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
    [System.ComponentModel.Category("Kerberos")]
    public string KerberosSPN {
      get {
        return _KerberosSPN;
      }
      set {
        _KerberosSPN = value;
        SetValue("Kerberos SPN", value);
      }
    }


    /// <summary>
    /// The full file path to an MIT Kerberos credential cache file.
    ///  </summary>
    [System.ComponentModel.Category("Kerberos")]
    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.Description("The full file path to an MIT Kerberos credential cache file.")]
    [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
    [System.ComponentModel.DisplayName("Kerberos Ticket Cache")]
    public string KerberosTicketCache {
      get {
        return _KerberosTicketCache;
      }
      set {
        _KerberosTicketCache = value;
        SetValue("Kerberos Ticket Cache", value);
      }
    }


    /// <summary>
    /// A path to the directory that contains the schema files defining tables, views, and stored procedures.
    ///  </summary>
    [System.ComponentModel.DefaultValue("%APPDATA%\\CData\\JSON Data Provider\\Schema")]
    [System.ComponentModel.DisplayName("Location")]
    [System.ComponentModel.Category("Schema")]
    [System.ComponentModel.Description("A path to the directory that contains the schema files defining tables, views, and stored procedures.")]
    [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
    [System.ComponentModel.Editor(typeof(FolderSelector), typeof(System.Drawing.Design.UITypeEditor))]
    public string Location {
      get {
        return _Location;
      }
      set {
        // The default still holds %APPDATA% unexpanded. This setter stores whatever path text it
        // receives and does not expand it.
        _Location = value;
        SetValue("Location", value);
      }
    }


    /// <summary>
    /// A filepath which designates the name and location of the log file.
    ///  </summary>
    [System.ComponentModel.Category("Logging")]
    [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
    [System.ComponentModel.DisplayName("Logfile")]
    [System.ComponentModel.Editor(typeof(FileSelector), typeof(System.Drawing.Design.UITypeEditor))]
    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.Description("A filepath which designates the name and location of the log file.")]
    public string Logfile {
      get {
        return _Logfile;
      }
      set {
        // An empty string is the default. The setter does not create the file or check its folder.
        _Logfile = value;
        SetValue("Logfile", value);
      }
    }


    /// <summary>
    /// Core modules to be included in the log file.
    ///  </summary>
    [System.ComponentModel.DisplayName("Log Modules")]
    [System.ComponentModel.Category("Logging")]
    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.Description("Core modules to be included in the log file.")]
    [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
    public string LogModules {
      get {
        return _LogModules;
      }
      set {
        // Stored as one string. Module names are not split or checked here.
        _LogModules = value;
        SetValue("Log Modules", value);
      }
    }


    /// <summary>
    /// A string specifying the maximum file count of log files.
    ///  </summary>
    [System.ComponentModel.Category("Logging")]
    [System.ComponentModel.DefaultValue(-1)]
    [System.ComponentModel.Description("A string specifying the maximum file count of log files.")]
    [System.ComponentModel.DisplayName("Max Log File Count")]
    [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
    public int MaxLogFileCount {
      get {
        return _MaxLogFileCount;
      }
      set {
        // Any int is accepted. The default is -1, and nothing here treats negatives specially.
        _MaxLogFileCount = value;
        SetValue("Max Log File Count", value);
      }
    }


    /// <summary>
    /// A string specifying the maximum size in bytes for a log file (for example, 10 MB).
    ///  </summary>
    [System.ComponentModel.DefaultValue("100MB")]
    [System.ComponentModel.DisplayName("Max Log File Size")]
    [System.ComponentModel.Category("Logging")]
    [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
    [System.ComponentModel.Description("A string specifying the maximum size in bytes for a log file (for example, 10 MB).")]
    public string MaxLogFileSize {
      get {
        return _MaxLogFileSize;
      }
      set {
        // The size stays text such as "100MB". It is not turned into a byte count here.
        _MaxLogFileSize = value;
        SetValue("Max Log File Size", value);
      }
    }


    /// <summary>
    /// Limits the number of rows returned rows when no aggregation or group by is used in the query. This helps avoid performance issues at design time.
    ///  </summary>
    [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
    [System.ComponentModel.Description("Limits the number of rows returned rows when no aggregation or group by is used in the query. This helps avoid performance issues at design time.")]
    [System.ComponentModel.DefaultValue(-1)]
    [System.ComponentModel.Category("")]
    [System.ComponentModel.DisplayName("Max Rows")]
    public int MaxRows {
      get {
        return _MaxRows;
      }
      set {
        // Any int is stored. The default is -1, and this setter does not enforce a lower bound.
        _MaxRows = value;
        SetValue("Max Rows", value);
      }
    }


    /// <summary>
    /// Used when aggregating multiple files into one table, this property specifies a specific file to read to determined the aggregated table schema.
    ///  </summary>
    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.Category("")]
    [System.ComponentModel.DisplayName("Metadata Discovery URI")]
    [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
    [System.ComponentModel.Description("Used when aggregating multiple files into one table, this property specifies a specific file to read to determined the aggregated table schema.")]
    public string MetadataDiscoveryURI {
      get {
        return _MetadataDiscoveryURI;
      }
      set {
        // Stored as text. The setter does not check that it is a well-formed URI.
        _MetadataDiscoveryURI = value;
        SetValue("Metadata Discovery URI", value);
      }
    }


    /// <summary>
    /// The serial number of the MFA device if one is being used.
    ///  </summary>
    [System.ComponentModel.Category("AWS Authentication")]
    [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
    [System.ComponentModel.Description("The serial number of the MFA device if one is being used.")]
    [System.ComponentModel.DefaultValue("")]
    [MyBrowsable]
    [System.ComponentModel.DisplayName("MFA Serial Number")]
    public string MFASerialNumber {
      get {
        return _MFASerialNumber;
      }
      set {
        // MyBrowsable is applied to this property and to MFAToken, but not to the other properties
        // shown.
        _MFASerialNumber = value;
        SetValue("MFA Serial Number", value);
      }
    }


    /// <summary>
    /// The temporary token available from your MFA device.
    ///  </summary>
    [System.ComponentModel.Category("AWS Authentication")]
    [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
    [System.ComponentModel.Description("The temporary token available from your MFA device.")]
    [System.ComponentModel.DefaultValue("")]
    [MyBrowsable]
    [System.ComponentModel.DisplayName("MFA Token")]
    public string MFAToken {
      get {
        return _MFAToken;
      }
      set {
        // The token is written into the keyword table like any other value, so it is part of the
        // connection string text.
        _MFAToken = value;
        SetValue("MFA Token", value);
      }
    }


    /// <summary>
    /// The access token for connecting using OAuth.
    ///  </summary>
    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.Category("OAuth")]
    [System.ComponentModel.DisplayName("OAuth Access Token")]
    [System.ComponentModel.Description("The access token for connecting using OAuth.")]
    [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
    public string OAuthAccessToken {
      get {
        return _OAuthAccessToken;
      }
      set {
        // Token values are stored in the keyword table like every other setting.
        _OAuthAccessToken = value;
        SetValue("OAuth Access Token", value);
      }
    }


    /// <summary>
    /// The OAuth access token secret for connecting using OAuth.
    ///  </summary>
    [System.ComponentModel.Category("OAuth")]
    [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.Description("The OAuth access token secret for connecting using OAuth.")]
    [System.ComponentModel.DisplayName("OAuth Access Token Secret")]
    public string OAuthAccessTokenSecret {
      get {
        return _OAuthAccessTokenSecret;
      }
      set {
        _OAuthAccessTokenSecret = value;
        SetValue("OAuth Access Token Secret", value);
      }
    }


    /// <summary>
    /// The URL to retrieve the OAuth access token from.
    ///  </summary>
    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.Category("OAuth")]
    [System.ComponentModel.Description("The URL to retrieve the OAuth access token from.")]
    [System.ComponentModel.DisplayName("OAuth Access Token URL")]
    [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
    public string OAuthAccessTokenURL {
      get {
        return _OAuthAccessTokenURL;
      }
      set {
        _OAuthAccessTokenURL = value;
        SetValue("OAuth Access Token URL", value);
      }
    }


    /// <summary>
    /// The authorization URL for the OAuth service.
    ///  </summary>
    [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
    [System.ComponentModel.DisplayName("OAuth Authorization URL")]
    [System.ComponentModel.Description("The authorization URL for the OAuth service.")]
    [System.ComponentModel.Category("OAuth")]
    [System.ComponentModel.DefaultValue("")]
    public string OAuthAuthorizationURL {
      get {
        return _OAuthAuthorizationURL;
      }
      set {
        _OAuthAuthorizationURL = value;
        SetValue("OAuth Authorization URL", value);
      }
    }


    /// <summary>
    /// The client Id assigned when you register your application with an OAuth authorization server.
    ///  </summary>
    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.Description("The client Id assigned when you register your application with an OAuth authorization server.")]
    [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
    [System.ComponentModel.DisplayName("OAuth Client Id")]
    [System.ComponentModel.Category("OAuth")]
    public string OAuthClientId {
      get {
        return _OAuthClientId;
      }
      set {
        _OAuthClientId = value;
        SetValue("OAuth Client Id", value);
      }
    }


    /// <summary>
    /// The client secret assigned when you register your application with an OAuth authorization server.
    ///  </summary>
    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.DisplayName("OAuth Client Secret")]
    [System.ComponentModel.Category("OAuth")]
    [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
    [System.ComponentModel.Description("The client secret assigned when you register your application with an OAuth authorization server.")]
    public string OAuthClientSecret {
      get {
        return _OAuthClientSecret;
      }
      set {
        _OAuthClientSecret = value;
        SetValue("OAuth Client Secret", value);
      }
    }


    /// <summary>
    /// The lifetime in seconds of the OAuth AccessToken.
    ///  </summary>
    [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.Description("The lifetime in seconds of the OAuth AccessToken.")]
    [System.ComponentModel.Category("OAuth")]
    [System.ComponentModel.DisplayName("OAuth Expires In")]
    public string OAuthExpiresIn {
      get {
        return _OAuthExpiresIn;
      }
      set {
        // The lifetime in seconds is kept as a string, not an int. A value such as "3600" is not
        // parsed or range-checked here.
        _OAuthExpiresIn = value;
        SetValue("OAuth Expires In", value);
      }
    }


    /// <summary>
    /// The grant type for the OAuth flow.
    ///  </summary>
    [System.ComponentModel.DefaultValue("CODE")]
    [CandidateValue(@"CODE,CLIENT,PASSWORD")]
    [System.ComponentModel.Category("OAuth")]
    [System.ComponentModel.TypeConverter(typeof(System.Data.CData.JSON.JSONConnectionStringBuilderConverter))]
    [System.ComponentModel.Description("The grant type for the OAuth flow.")]
    [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
    [System.ComponentModel.DisplayName("OAuth Grant Type")]
    public string OAuthGrantType {
      get {
        return _OAuthGrantType;
      }
      set {
        // CODE, CLIENT and PASSWORD are only editor candidates. The setter stores anything.
        _OAuthGrantType = value;
        SetValue("OAuth Grant Type", value);
      }
    }


    /// <summary>
    /// Whether to include the callback URL in an access token request.
    ///  </summary>
    [System.ComponentModel.Description("Whether to include the callback URL in an access token request.")]
    [System.ComponentModel.DisplayName("OAuth Include Callback URL")]
    [System.ComponentModel.DefaultValue(true)]
    [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
    [System.ComponentModel.Category("OAuth")]
    public bool OAuthIncludeCallbackURL {
      get {
        return _OAuthIncludeCallbackURL;
      }
      set {
        _OAuthIncludeCallbackURL = value;
        SetValue("OAuth Include Callback URL", value);
      }
    }


    /// <summary>
    /// A space-separated list of entities that may use the JWT.
    ///  </summary>
    [System.ComponentModel.Description("A space-separated list of entities that may use the JWT.")]
    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
    [System.ComponentModel.Category("JWT OAuth")]
    [System.ComponentModel.DisplayName("OAuth JWT Audience")]
    public string OAuthJWTAudience {
      get {
        return _OAuthJWTAudience;
      }
      set {
        // The space-separated audience list is stored as one string.
        _OAuthJWTAudience = value;
        SetValue("OAuth JWT Audience", value);
      }
    }


    /// <summary>
    /// The JWT Certificate store.
    ///  </summary>
    [System.ComponentModel.Description("The JWT Certificate store.")]
    [System.ComponentModel.DisplayName("OAuth JWT Cert")]
    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.Category("JWT OAuth")]
    [System.ComponentModel.Editor(typeof(System.ComponentModel.Design.MultilineStringEditor), typeof(System.Drawing.Design.UITypeEditor))]
    [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
    public string OAuthJWTCert {
      get {
        return _OAuthJWTCert;
      }
      set {
        // MultilineStringEditor allows multi-line text such as a blob. The text is stored
        // unchanged.
        _OAuthJWTCert = value;
        SetValue("OAuth JWT Cert", value);
      }
    }


    /// <summary>
    /// The password for the OAuth JWT certificate.
    ///  </summary>
    [System.ComponentModel.DisplayName("OAuth JWT Cert Password")]
    [System.ComponentModel.Description("The password for the OAuth JWT certificate.")]
    [System.ComponentModel.PasswordPropertyText(true)]
    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
    [System.ComponentModel.Category("JWT OAuth")]
    public string OAuthJWTCertPassword {
      get {
        return _OAuthJWTCertPassword;
      }
      set {
        // PasswordPropertyText only masks the value in the property editor. SetValue still stores
        // the plain text in the keyword table.
        _OAuthJWTCertPassword = value;
        SetValue("OAuth JWT Cert Password", value);
      }
    }


    /// <summary>
    /// The subject of the OAuth JWT certificate.
    ///  </summary>
    [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
    [System.ComponentModel.Category("JWT OAuth")]
    [System.ComponentModel.DefaultValue("*")]
    [System.ComponentModel.DisplayName("OAuth JWT Cert Subject")]
    [System.ComponentModel.Description("The subject of the OAuth JWT certificate.")]
    public string OAuthJWTCertSubject {
      get {
        return _OAuthJWTCertSubject;
      }
      set {
        // The default subject is "*". This setter passes the value on without reading it.
        _OAuthJWTCertSubject = value;
        SetValue("OAuth JWT Cert Subject", value);
      }
    }


    /// <summary>
    /// The type of key store containing the JWT Certificate.
    ///  </summary>
    [System.ComponentModel.Description("The type of key store containing the JWT Certificate.")]
    [System.ComponentModel.DisplayName("OAuth JWT Cert Type")]
    [CandidateValue(@"USER,MACHINE,PFXFILE,PFXBLOB,JKSFILE,JKSBLOB,PEMKEY_FILE,PEMKEY_BLOB,PUBLIC_KEY_FILE,PUBLIC_KEY_BLOB,SSHPUBLIC_KEY_FILE,SSHPUBLIC_KEY_BLOB,P7BFILE,PPKFILE,XMLFILE,XMLBLOB,GOOGLEJSON,GOOGLEJSONBLOB")]
    [System.ComponentModel.TypeConverter(typeof(System.Data.CData.JSON.JSONConnectionStringBuilderConverter))]
    [System.ComponentModel.Category("JWT OAuth")]
    [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
    [System.ComponentModel.DefaultValue("USER")]
    public string OAuthJWTCertType {
      get {
        return _OAuthJWTCertType;
      }
      set {
        // The type is checked neither against the candidate list nor against the form of
        // OAuthJWTCert.
        _OAuthJWTCertType = value;
        SetValue("OAuth JWT Cert Type", value);
      }
    }


    /// <summary>
    /// The issuer of the Java Web Token.
    ///  </summary>
    [System.ComponentModel.Description("The issuer of the Java Web Token.")]
    [System.ComponentModel.Category("JWT OAuth")]
    [System.ComponentModel.DisplayName("OAuth JWT Issuer")]
    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
    public string OAuthJWTIssuer {
      get {
        return _OAuthJWTIssuer;
      }
      set {
        _OAuthJWTIssuer = value;
        SetValue("OAuth JWT Issuer", value);
      }
    }


    /// <summary>
    /// The user subject for which the application is requesting delegated access.
    ///  </summary>
    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
    [System.ComponentModel.DisplayName("OAuth JWT Subject")]
    [System.ComponentModel.Category("JWT OAuth")]
    [System.ComponentModel.Description("The user subject for which the application is requesting delegated access.")]
    public string OAuthJWTSubject {
      get {
        return _OAuthJWTSubject;
      }
      set {
        _OAuthJWTSubject = value;
        SetValue("OAuth JWT Subject", value);
      }
    }


    /// <summary>
    /// How long the JWT should remain valid, in seconds.
    ///  </summary>
    [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
    [System.ComponentModel.Description("How long the JWT should remain valid, in seconds.")]
    [System.ComponentModel.DefaultValue(3600)]
    [System.ComponentModel.DisplayName("OAuth JWT Validity Time")]
    [System.ComponentModel.Category("JWT OAuth")]
    public int OAuthJWTValidityTime {
      get {
        return _OAuthJWTValidityTime;
      }
      set {
        // Any int is accepted, including zero or negative values. The default 3600 seconds equals
        // one hour.
        _OAuthJWTValidityTime = value;
        SetValue("OAuth JWT Validity Time", value);
      }
    }


    /// <summary>
    /// A comma-separated list of other parameters to submit in the request for the OAuth access token in the format paramname=value.
    ///  </summary>
    [System.ComponentModel.Description("A comma-separated list of other parameters to submit in the request for the OAuth access token in the format paramname=value.")]
    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
    [System.ComponentModel.DisplayName("OAuth Params")]
    [System.ComponentModel.Category("OAuth")]
    public string OAuthParams {
      get {
        return _OAuthParams;
      }
      set {
        // The paramname=value pairs stay as one comma-separated string. They are not split here.
        _OAuthParams = value;
        SetValue("OAuth Params", value);
      }
    }


    /// <summary>
    /// How to pass Client Id and Secret with OAuthGrantType is set to Password.
    ///  </summary>
    [System.ComponentModel.Category("OAuth")]
    [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
    [System.ComponentModel.TypeConverter(typeof(System.Data.CData.JSON.JSONConnectionStringBuilderConverter))]
    [CandidateValue(@"Post,Basic")]
    [System.ComponentModel.Description("How to pass Client Id and Secret with OAuthGrantType is set to Password.")]
    [System.ComponentModel.DefaultValue("Post")]
    [System.ComponentModel.DisplayName("OAuth Password Grant Mode")]
    public string OAuthPasswordGrantMode {
      get {
        return _OAuthPasswordGrantMode;
      }
      set {
        // Post and Basic are the only candidates. The value is stored without a check.
        _OAuthPasswordGrantMode = value;
        SetValue("OAuth Password Grant Mode", value);
      }
    }


    /// <summary>
    /// The OAuth refresh token for the corresponding OAuth access token.
    ///  </summary>
    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.Description("The OAuth refresh token for the corresponding OAuth access token.")]
    [System.ComponentModel.DisplayName("OAuth Refresh Token")]
    [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
    [System.ComponentModel.Category("OAuth")]
    public string OAuthRefreshToken {
      get {
        return _OAuthRefreshToken;
      }
      set {
        _OAuthRefreshToken = value;
        SetValue("OAuth Refresh Token", value);
      }
    }


    /// <summary>
    /// The URL to refresh the OAuth token from.
    ///  </summary>
    [System.ComponentModel.Description("The URL to refresh the OAuth token from.")]
    [System.ComponentModel.DisplayName("OAuth Refresh Token URL")]
    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
    [System.ComponentModel.Category("OAuth")]
    public string OAuthRefreshTokenURL {
      get {
        return _OAuthRefreshTokenURL;
      }
      set {
        _OAuthRefreshTokenURL = value;
        SetValue("OAuth Refresh Token URL", value);
      }
    }


    /// <summary>
    /// The URL the service provides to retrieve request tokens from. This is required in OAuth 1.0.
    ///  </summary>
    [System.ComponentModel.Category("OAuth")]
    [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.Description("The URL the service provides to retrieve request tokens from. This is required in OAuth 1.0.")]
    [System.ComponentModel.DisplayName("OAuth Request Token URL")]
    public string OAuthRequestTokenURL {
      get {
        return _OAuthRequestTokenURL;
      }
      set {
        _OAuthRequestTokenURL = value;
        // Stored on its own. Nothing here requires it when other OAuth settings are set.
        SetValue("OAuth Request Token URL", value);
      }
    }


    /// <summary>
    /// The location of the settings file where OAuth values are saved when InitiateOAuth is set to GETANDREFRESH or REFRESH. Alternatively, this can be held in memory by specifying a value starting with memory://.
    ///  </summary>
    [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
    [System.ComponentModel.Editor(typeof(FileSelector), typeof(System.Drawing.Design.UITypeEditor))]
    [System.ComponentModel.DisplayName("OAuth Settings Location")]
    [System.ComponentModel.Description("The location of the settings file where OAuth values are saved when InitiateOAuth is set to GETANDREFRESH or REFRESH. Alternatively, this can be held in memory by specifying a value starting with memory://.")]
    [System.ComponentModel.DefaultValue("%APPDATA%\\CData\\JSON Data Provider\\OAuthSettings.txt")]
    [System.ComponentModel.Category("OAuth")]
    public string OAuthSettingsLocation {
      get {
        return _OAuthSettingsLocation;
      }
      set {
        _OAuthSettingsLocation = value;
        SetValue("OAuth Settings Location", value);
      }
    }


  }
}
