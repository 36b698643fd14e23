/*
 * Supplies the MariaDB provider's connection-property catalogue as one flat array of strings,
 * where each property is a fixed run of 19 consecutive fields. GetPropertyDefinitions builds that
 * array from literals and returns it; it reads no state, so it needs no setup and no prior call.
 * The table comes in two blocks. The first block holds rows with a description, a category such as
 * Authentication, Firewall, SSH, SSL, Logging or Schema, and "true" in the ninth field. The second
 * block holds rows with an empty description and "false" there. Any reader has to step through the
 * array 19 entries at a time, so that record width is the contract between this table and whatever
 * consumes it.
 */
using System;

namespace EvdeFen.MariaDb.Provider {
/// <summary>
/// Sealed and internal, so no subclass can change the table and it is visible only inside its
/// assembly. It declares no fields, so every instance returns the same data. Boolean defaults are
/// written with mixed capitalisation, for example "false" for Readonly but "False" for
/// ZeroDatesToNull and "True" for BooleanAsBit.
/// </summary>
internal sealed class MariaDbPropertyMetadata: PropertyCatalogBase {
  /// <summary>
  /// Each record holds these fields in order: the identifier, a spaced display label, and a type
  /// name (bool, string or int). Next come the default value, comma-separated allowed values
  /// (FirewallType lists NONE,TUNNEL,SOCKS4,SOCKS5), the description, and a true/false field that
  /// is "true" only for Database, Password, Port, Server and User. Then come the category, a second
  /// true/false field, a PASSWORD or SENSITIVE mark, a number within the category (the five
  /// Firewall rows use 1 to 5), and a number shared by all rows of one category (25 for Firewall,
  /// 99 for uncategorised documented rows). After those are two empty fields, an editor hint such
  /// as FILESELECTOR or MULTILINE, and the identifier again. Last come a RequiredBasic or
  /// UnRequiredBasic tag, an empty field, and a final field that is "true" only for Password and
  /// User.
  /// </summary>
  public string[] GetPropertyDefinitions() {
    // Each call allocates a new array, so a caller that edits the result changes only its own
    // copy. Record i starts at index i*19, and field k of it sits at i*19+k. For example, Database
    // is the third record, so it starts at 38 and its description is at 43. Defaults are always
    // stored as text whatever the type field says: Port is typed string with default "3306", and
    // Timeout is typed int with default "30". A new row needs exactly 19 entries, because one
    // missing or extra string shifts every record after it.
    return new string[] {
      //AllowUserVariables
      "AllowUserVariables","Allow User Variables","bool","false","","When set to True, user variables (prefixed by an @) can be used in SQL queries.","false","","true","","","99","","","","AllowUserVariables","","","",
      //BrowsableSchemas
      "BrowsableSchemas","Browsable Schemas","string","","","This property restricts the schemas reported to a subset of the available schemas. For example, BrowsableSchemas=SchemaA,SchemaB,SchemaC.","false","Schema","true","","2","35","","","","BrowsableSchemas","","","",
      //Database
      "Database","Database","string","","","The name of the MariaDB database.","true","Authentication","true","","7","1","","","","Database","UnRequiredBasic","","",
      //FirewallPassword
      "FirewallPassword","Firewall Password","string","","","A password used to authenticate to a proxy-based firewall.","false","Firewall","true","PASSWORD","5","25","","","","FirewallPassword","","","",
      //FirewallPort
      "FirewallPort","Firewall Port","int","0","","The TCP port for a proxy-based firewall.","false","Firewall","true","","3","25","","","","FirewallPort","","","",
      //FirewallServer
      "FirewallServer","Firewall Server","string","","","The name or IP address of a proxy-based firewall.","false","Firewall","true","","2","25","","","","FirewallServer","","","",
      //FirewallType
      "FirewallType","Firewall Type","string","NONE","NONE,TUNNEL,SOCKS4,SOCKS5","The protocol used by a proxy-based firewall.","false","Firewall","true","","1","25","","","","FirewallType","","","",
      //FirewallUser
      "FirewallUser","Firewall User","string","","","The user name to use to authenticate with a proxy-based firewall.","false","Firewall","true","","4","25","","","","FirewallUser","","","",
      //Location
      "Location","Location","string","","","A path to the directory that contains the schema files defining tables, views, and stored procedures.","false","Schema","true","","1","35","","","DEFAULT FOLDERSELECTOR","Location","","","",
      //Logfile
      "Logfile","Logfile","string","","","A filepath which designates the name and location of the log file.","false","Logging","true","","1","30","","","FILESELECTOR","Logfile","","","",
      //LogModules
      "LogModules","Log Modules","string","","","Core modules to be included in the log file.","false","Logging","true","","6","30","","","","LogModules","","","",
      //MaxLogFileCount
      "MaxLogFileCount","Max Log File Count","int","-1","","A string specifying the maximum file count of log files.","false","Logging","true","","11","30","","","","MaxLogFileCount","","","",
      //MaxLogFileSize
      "MaxLogFileSize","Max Log File Size","string","100MB","","A string specifying the maximum size in bytes for a log file (for example, 10 MB).","false","Logging","true","","10","30","","","","MaxLogFileSize","","","",
      //MaxRows
      "MaxRows","Max Rows","int","-1","","Limits the number of rows returned rows when no aggregation or group by is used in the query. This helps avoid performance issues at design time.","false","","true","","","99","","","","MaxRows","","","",
      //Other
      "Other","Other","string","","","These hidden properties are used only in specific use cases.","false","","true","","","99","","","","Other","","","",
      //Password
      "Password","Password","string","","","The password used to authenticate the user.","true","Authentication","true","PASSWORD","6","1","","","","Password","RequiredBasic","","true",
      //Port
      "Port","Port","string","3306","","The port of the MariaDB server.","true","Authentication","true","","3","1","","","","Port","RequiredBasic","","",
      //QueryPassthrough
      "QueryPassthrough","Query Passthrough","bool","true","","This option passes the query to the MariaDB server as is.","false","","true","","","99","","","","QueryPassthrough","","","",
      //Readonly
      "Readonly","Readonly","bool","false","","You can use this property to enforce read-only access to MariaDB from the provider.","false","","true","","","99","","","","Readonly","","","",
      //RTK
      "RTK","RTK","string","","","The runtime key used for licensing.","false","","true","","","99","","","","RTK","","","",
      //Server
      "Server","Server","string","","","The host name or IP address of the server.","true","Authentication","true","","2","1","","","","Server","RequiredBasic","","",
      //ServerTimeZone
      "ServerTimeZone","Server Time Zone","string","","","Specify a specific server time zone id of current platform(.Net or Java) by user.","false","","true","","","99","","","","ServerTimeZone","","","",
      //SSHAuthMode
      "SSHAuthMode","SSH Auth Mode","string","Password","None,Password,Public_Key","The authentication method to be used to log on to an SFTP server.","false","SSH","true","","1","21","","","","SSHAuthMode","","","",
      //SSHClientCert
      "SSHClientCert","SSH Client Cert","string","","","A certificate to be used for authenticating the user.","false","SSH","true","","2","21","","","","SSHClientCert","","","",
      //SSHClientCertPassword
      "SSHClientCertPassword","SSH Client Cert Password","string","","","The password of the SSHClientCert certificate if it has one.","false","SSH","true","PASSWORD","3","21","","","","SSHClientCertPassword","","","",
      //SSHClientCertSubject
      "SSHClientCertSubject","SSH Client Cert Subject","string","*","","The subject of the SSH client certificate.","false","SSH","true","","4","21","","","","SSHClientCertSubject","","","",
      //SSHClientCertType
      "SSHClientCertType","SSH Client Cert Type","string","PUBLIC_KEY_FILE","USER,MACHINE,PFXFILE,PFXBLOB,JKSFILE,JKSBLOB,PEMKEY_FILE,PEMKEY_BLOB,PUBLIC_KEY_FILE,PUBLIC_KEY_BLOB,SSHPUBLIC_KEY_BLOB,P7BFILE,P7BBLOB,SSHPUBLIC_KEY_FILE,PPKFILE,PPKBLOB,XMLFILE,XMLBLOB","The type of SSHClientCert certificate.","false","SSH","true","","5","21","","","","SSHClientCertType","","","",
      //SSHPassword
      "SSHPassword","SSH Password","string","","","The SSH password.","false","SSH","true","PASSWORD","9","21","","","","SSHPassword","","","",
      //SSHPort
      "SSHPort","SSH Port","string","22","","The SSH port.","false","SSH","true","","7","21","","","","SSHPort","","","",
      //SSHServer
      "SSHServer","SSH Server","string","","","The SSH server.","false","SSH","true","","6","21","","","","SSHServer","","","",
      //SSHServerFingerprint
      "SSHServerFingerprint","SSH Server Fingerprint","string","","","The SSH server fingerprint.","false","SSH","true","","10","21","","","","SSHServerFingerprint","","","",
      //SSHUser
      "SSHUser","SSH User","string","","","The SSH user.","false","SSH","true","","8","21","","","","SSHUser","","","",
      //SSLClientCert
      "SSLClientCert","SSL Client Cert","string","","","The TLS/SSL client certificate store for SSL Client Authentication (2-way SSL).","false","SSL","true","SENSITIVE","1","20","","","MULTILINE","SSLClientCert","","","",
      //SSLClientCertPassword
      "SSLClientCertPassword","SSL Client Cert Password","string","","","The password for the TLS/SSL client certificate.","false","SSL","true","PASSWORD","3","20","","","","SSLClientCertPassword","","","",
      //SSLClientCertSubject
      "SSLClientCertSubject","SSL Client Cert Subject","string","*","","The subject of the TLS/SSL client certificate.","false","SSL","true","","4","20","","","","SSLClientCertSubject","","","",
      //SSLClientCertType
      "SSLClientCertType","SSL Client Cert Type","string","USER","USER,MACHINE,PFXFILE,PFXBLOB,JKSFILE,JKSBLOB,PEMKEY_FILE,PEMKEY_BLOB,PUBLIC_KEY_FILE,PUBLIC_KEY_BLOB,SSHPUBLIC_KEY_FILE,SSHPUBLIC_KEY_BLOB,P7BFILE,PPKFILE,XMLFILE,XMLBLOB","The type of key store containing the TLS/SSL client certificate.","false","SSL","true","","2","20","","","","SSLClientCertType","","","",
      //SSLServerCert
      "SSLServerCert","SSL Server Cert","string","","","The certificate to be accepted from the server when connecting using TLS/SSL.","false","SSL","true","","11","20","","","MULTILINE","SSLServerCert","","","",
      //Tables
      "Tables","Tables","string","","","This property restricts the tables reported to a subset of the available tables. For example, Tables=TableA,TableB,TableC.","false","Schema","true","","3","35","","","","Tables","","","",
      //Timeout
      "Timeout","Timeout","int","30","","The value in seconds until the connection timeout error is thrown.","false","","true","","","99","","","","Timeout","","","",
      //User
      "User","User","string","","","The MariaDB user account used to authenticate.","true","Authentication","true","","5","1","","","","User","RequiredBasic","","true",
      //UseSSH
      "UseSSH","Use SSH","bool","false","","Whether to tunnel the MariaDB connection over SSH. Use SSH.","false","SSH","true","","15","21","","","","UseSSH","","","",
      //UseSSL
      "UseSSL","Use SSL","bool","false","","This field sets whether SSL is enabled.","false","Authentication","true","","8","1","","","","UseSSL","UnRequiredBasic","","",
      //Verbosity
      "Verbosity","Verbosity","string","1","","The verbosity level that determines the amount of detail included in the log file.","false","Logging","true","","5","30","","","","Verbosity","","","",
      //Views
      "Views","Views","string","","","Restricts the views reported to a subset of the available tables. For example, Views=ViewA,ViewB,ViewC.","false","Schema","true","","4","35","","","","Views","","","",
      //ZeroDatesToNull
      "ZeroDatesToNull","Zero Dates To Null","bool","False","","Whether or not to return Date and DateTime values consisting of all zeros as NULL.","false","","true","","","99","","","","ZeroDatesToNull","","","",
      //AllowLoadLocalInfile
      "AllowLoadLocalInfile","Allow Load Local Infile","string","","","","false","","false","","","","","","","AllowLoadLocalInfile","","","",
      //AllowLocalInfile
      "AllowLocalInfile","Allow Local Infile","string","","","","false","","false","","","","","","","AllowLocalInfile","","","",
      //AllowNormalizeBitAsBool
      "AllowNormalizeBitAsBool","Allow Normalize Bit As Bool","bool","false","","","false","","false","","","","","","","AllowNormalizeBitAsBool","","","",
      //AllowReadOnlyColumnsInUpdate
      "AllowReadOnlyColumnsInUpdate","Allow Read Only Columns In Update","bool","false","","","false","","false","","","","","","","AllowReadOnlyColumnsInUpdate","","","",
      //AutoCache
      "AutoCache","Auto Cache","bool","false","","","false","Caching","false","","1","40","","","","AutoCache","","","",
      //BooleanAsBit
      "BooleanAsBit","Boolean As Bit","bool","True","","","false","","false","","","","","","","BooleanAsBit","","","",
      //BooleanColumnSize
      "BooleanColumnSize","Boolean Column Size","string","","","","false","","false","","","","","","","BooleanColumnSize","","","",
      //CacheCommandTimeout
      "CacheCommandTimeout","Cache Command Timeout","string","300","","","false","Caching","false","","50","40","","","","CacheCommandTimeout","","","",
      //CacheConnection
      "CacheConnection","Cache Connection","string","","","","false","Caching","false","","5","40","","","","CacheConnection","","","",
      //CacheDriver
      "CacheDriver","Cache Driver","string","","","","false","Caching","false","","3","40","","","","CacheDriver","","","",
      //CacheLocation
      "CacheLocation","Cache Location","string","","","","false","Caching","false","","10","40","","","FOLDERSELECTOR","CacheLocation","","","",
      //CacheMetadata
      "CacheMetadata","Cache Metadata","bool","false","","","false","Caching","false","","20","40","","","","CacheMetadata","","","",
      //CacheOptions
      "CacheOptions","Cache Options","string","","","","false","Caching","false","","53","40","","","","CacheOptions","","","",
      //CacheProvider
      "CacheProvider","Cache Provider","string","","","","false","Caching","false","","2","40","","","","CacheProvider","","","",
      //CacheSchema
      "CacheSchema","Cache Schema","string","","","","false","Caching","false","","25","40","","","","CacheSchema","","","",
      //CacheStatusConnection
      "CacheStatusConnection","Cache Status Connection","string","","","","false","Caching","false","","54","40","","","","CacheStatusConnection","","","",
      //CacheStatusProvider
      "CacheStatusProvider","Cache Status Provider","string","","","","false","Caching","false","","55","40","","","","CacheStatusProvider","","","",
      //CacheTolerance
      "CacheTolerance","Cache Tolerance","int","600","","","false","Caching","false","","15","40","","","","CacheTolerance","","","",
      //CacheTransactionSize
      "CacheTransactionSize","Cache Transaction Size","string","","","","false","Caching","false","","56","40","","","","CacheTransactionSize","","","",
      //Charset
      "Charset","Charset","string","","","","false","","false","","","","","","","Charset","","","",
      //CheckPromptMode
      "CheckPromptMode","Check Prompt Mode","bool","True","","","false","","false","","","","","","","CheckPromptMode","","","",
      //Class
      "Class","Class","string","","","","false","","false","","","","","","","Class","","","",
      //ClientCulture
      "ClientCulture","Client Culture","string","","","","false","","false","","","","","","","ClientCulture","","","",
      //ConnectTimeout
      "ConnectTimeout","Connect Timeout","string","","","","false","","false","","","","","","","ConnectTimeout","","","",
      //ContentBidiFormatStr
      "ContentBidiFormatStr","Content Bidi Format Str","string","","","","false","","false","","","","","","","ContentBidiFormatStr","","","",
      //ConvertDatetimeToGMT
      "ConvertDatetimeToGMT","Convert Datetime To GMT","bool","","","","false","","false","","","","","","","ConvertDatetimeToGMT","","","",
      //Culture
      "Culture","Culture","string","","","","false","","false","","","","","","","Culture","","","",
      //CustomizedLog
      "CustomizedLog","Customized Log","string","","","","false","","false","","","","","","","CustomizedLog","","","",
      //DateStringFormat
      "DateStringFormat","Date String Format","string","","","","false","","false","","","","","","","DateStringFormat","","","",
      //DateTimeStringFormat
      "DateTimeStringFormat","Date Time String Format","string","","","","false","","false","","","","","","","DateTimeStringFormat","","","",
      //DbTable
      "DbTable","Db Table","string","","","","false","Spark","false","","1","51","","","","DbTable","","","",
      //DefaultColumnSize
      "DefaultColumnSize","Default Column Size","string","","","","false","","false","","","","","","","DefaultColumnSize","","","",
      //DefaultDecimalPrecision
      "DefaultDecimalPrecision","Default Decimal Precision","string","","","","false","","false","","","","","","","DefaultDecimalPrecision","","","",
      //DefaultDecimalScale
      "DefaultDecimalScale","Default Decimal Scale","string","","","","false","","false","","","","","","","DefaultDecimalScale","","","",
      //DefaultLongVarcharColumnSize
      "DefaultLongVarcharColumnSize","Default Long Varchar Column Size","string","","","","false","","false","","","","","","","DefaultLongVarcharColumnSize","","","",
      //DefaultTimestampScale
      "DefaultTimestampScale","Default Timestamp Scale","string","","","","false","","false","","","","","","","DefaultTimestampScale","","","",
      //DisableTelemetry
      "DisableTelemetry","Disable Telemetry","string","","","","false","","false","","","","","","","DisableTelemetry","","","",
      //Driver
      "Driver","Driver","string","","","","false","","false","","","","","","","Driver","","","",
      //EmptyDateValue
      "EmptyDateValue","Empty Date Value","string","","","","false","","false","","","","","","","EmptyDateValue","","","",
      //EnabledScriptTypes
      "EnabledScriptTypes","Enabled Script Types","string","","","","false","","false","","","99","","","","EnabledScriptTypes","","","",
      //EnableLooseCriteriaEvaluation
      "EnableLooseCriteriaEvaluation","Enable Loose Criteria Evaluation","bool","false","","","false","","false","","","","","","","EnableLooseCriteriaEvaluation","","","",
      //EnableMultipeSyncs
      "EnableMultipeSyncs","Enable Multipe Syncs","bool","false","","","false","","false","","","","","","","EnableMultipeSyncs","","","",
      //EnablePowerBICriteriaModifier
      "EnablePowerBICriteriaModifier","Enable Power BI Criteria Modifier","bool","false","","","false","","false","","","","","","","EnablePowerBICriteriaModifier","","","",
      //EncAlgo
      "EncAlgo","Enc Algo","string","","","","false","","false","","","","","","","EncAlgo","","","",
      //EncIV
      "EncIV","Enc IV","string","","","","false","","false","","","","","","","EncIV","","","",
      //EncKey
      "EncKey","Enc Key","string","","","","false","","false","","","","","","","EncKey","","","",
      //EncKeyLen
      "EncKeyLen","Enc Key Len","string","","","","false","","false","","","","","","","EncKeyLen","","","",
      //ExcludeEmbeddedSchemas
      "ExcludeEmbeddedSchemas","Exclude Embedded Schemas","string","False","","","false","","false","","","","","","","ExcludeEmbeddedSchemas","","","",
      //ExecuteStoredProcForSchema
      "ExecuteStoredProcForSchema","Execute Stored Proc For Schema","string","True","","","false","","false","","","","","","","ExecuteStoredProcForSchema","","","",
      //FetchSize
      "FetchSize","Fetch Size","int","","","","false","Spark","false","","3","51","","","","FetchSize","","","",
      //FullTextSearchMode
      "FullTextSearchMode","Full Text Search Mode","string","","","","false","","false","","","99","","","","FullTextSearchMode","","","",
      //HideConnectionStringInLog
      "HideConnectionStringInLog","Hide Connection String In Log","bool","false","","","false","","false","","","","","","","HideConnectionStringInLog","","","",
      //HideCustomerDataInExceptions
      "HideCustomerDataInExceptions","Hide Customer Data In Exceptions","bool","false","","","false","","false","","","","","","","HideCustomerDataInExceptions","","","",
      //HideProperties
      "HideProperties","Hide Properties","string","","","","false","","false","","","99","","","","HideProperties","","","",
      //IdentifierQuoteString
      "IdentifierQuoteString","Identifier Quote String","string","","","","false","","false","","","","","","","IdentifierQuoteString","","","",
      //IgnoreTypeErrors
      "IgnoreTypeErrors","Ignore Type Errors","string","","","","false","","false","","","","","","","IgnoreTypeErrors","","","",
      //IgnoreTypes
      "IgnoreTypes","Ignore Types","string","","","","false","","false","","","","","","","IgnoreTypes","","","",
      //IncludeSynonyms
      "IncludeSynonyms","Include Synonyms","string","","","","false","","false","","","","","","","IncludeSynonyms","","","",
      //IntegratedSecurity
      "IntegratedSecurity","Integrated Security","bool","False","","","false","","false","","","99","","","RSBN","IntegratedSecurity","","","",
      //InvariantDecimalString
      "InvariantDecimalString","Invariant Decimal String","bool","False","","","false","","false","","","","","","","InvariantDecimalString","","","",
      //Jar
      "Jar","Jar","string","","","","false","","false","","","","","","","Jar","","","",
      //JdbcDriverClassName
      "JdbcDriverClassName","Jdbc Driver Class Name","string","","","","false","","false","","","","","","","JdbcDriverClassName","","","",
      //JdbcURL
      "JdbcURL","Jdbc URL","string","","","","false","","false","","","","","","","JdbcURL","","","",
      //LogPrefix
      "LogPrefix","Log Prefix","string","","","","false","Logging","false","","20","30","","","","LogPrefix","","","",
      //MaxKeyColumnSize
      "MaxKeyColumnSize","Max Key Column Size","string","","","","false","","false","","","","","","","MaxKeyColumnSize","","","",
      //MaxPrecision
      "MaxPrecision","Max Precision","string","","","","false","","false","","","","","","","MaxPrecision","","","",
      //MaxThreads
      "MaxThreads","Max Threads","string","5","","","false","","false","","","","","","","MaxThreads","","","",
      //MetadataBidiFormatStr
      "MetadataBidiFormatStr","Metadata Bidi Format Str","string","","","","false","","false","","","","","","","MetadataBidiFormatStr","","","",
      //MinimumDateTime
      "MinimumDateTime","Minimum Date Time","bool","","","","false","","false","","","","","","","MinimumDateTime","","","",
      //OAuthEncryptKey
      "OAuthEncryptKey","OAuth Encrypt Key","string","","","","false","OAuth","false","SENSITIVE","60","10","","","","OAuthEncryptKey","","","",
      //OdaDriverClass
      "OdaDriverClass","Oda Driver Class","string","","","","false","","false","","","","","","","OdaDriverClass","","","",
      //OdaJndiName
      "OdaJndiName","Oda Jndi Name","string","","","","false","","false","","","","","","","OdaJndiName","","","",
      //OdaPassword
      "OdaPassword","Oda Password","string","","","","false","","false","PASSWORD","","","","","","OdaPassword","","","",
      //OdaPropertyConfigId
      "OdaPropertyConfigId","Oda Property Config Id","string","","","","false","","false","","","","","","","OdaPropertyConfigId","","","",
      //OdaURL
      "OdaURL","Oda URL","string","","","","false","","false","","","","","","","OdaURL","","","",
      //OdaUser
      "OdaUser","Oda User","string","","","","false","","false","","","","","","","OdaUser","","","",
      //OEMKey
      "OEMKey","OEM Key","string","","","","false","","false","SENSITIVE","","","","","","OEMKey","","","",
      //Offline
      "Offline","Offline","bool","false","","","false","Caching","false","","16","40","","","","Offline","","","",
      //PLI
      "PLI","PLI","string","","","","false","","false","SENSITIVE","","","","","","PLI","","","",
      //PreferredDateFormats
      "PreferredDateFormats","Preferred Date Formats","string","","","","false","","false","","","","","","","PreferredDateFormats","","","",
      //PreloadDataLocation
      "PreloadDataLocation","Preload Data Location","string","","","","false","","false","","","","","","FILESELECTOR","PreloadDataLocation","","","",
      //Prompt
      "Prompt","Prompt","string","","","","false","","false","","","","","","","Prompt","","","",
      //ProviderPermissions
      "ProviderPermissions","Provider Permissions","string","All","","","false","","false","","","","","","","ProviderPermissions","","","",
      //PWD
      "PWD","PWD","string","","","","false","","false","PASSWORD","","","","","","PWD","","","",
      //Query
      "Query","Query","string","","","","false","Spark","false","","2","51","","","","Query","","","",
      //QueryCache
      "QueryCache","Query Cache","string","","","","false","Caching","false","","57","40","","","","QueryCache","","","",
      //RemarksReporting
      "RemarksReporting","Remarks Reporting","string","","","","false","","false","","","","","","","RemarksReporting","","","",
      //ReplaceInvalidDatesWithNull
      "ReplaceInvalidDatesWithNull","Replace Invalid Dates With Null","bool","false","","","false","","false","","","","","","","ReplaceInvalidDatesWithNull","","","",
      //ReplaceInvalidTypesWithNull
      "ReplaceInvalidTypesWithNull","Replace Invalid Types With Null","bool","false","","","false","","false","","","","","","","ReplaceInvalidTypesWithNull","","","",
      //ReplicateIgnoreDeletedErrors
      "ReplicateIgnoreDeletedErrors","Replicate Ignore Deleted Errors","bool","false","","","false","Caching","false","","58","40","","","","ReplicateIgnoreDeletedErrors","","","",
      //ReplicateInterval
      "ReplicateInterval","Replicate Interval","string","","","","false","Caching","false","","59","40","","","","ReplicateInterval","","","",
      //ReplicateStartDate
      "ReplicateStartDate","Replicate Start Date","string","","","","false","Caching","false","","60","40","","","","ReplicateStartDate","","","",
      //ReportMetadataExceptions
      "ReportMetadataExceptions","Report Metadata Exceptions","bool","False","","","false","","false","","","","","","","ReportMetadataExceptions","","","",
      //ReturnCatalog
      "ReturnCatalog","Return Catalog","bool","","","","false","","false","","","","","","","ReturnCatalog","","","",
      //ReturnSchema
      "ReturnSchema","Return Schema","bool","true","","","false","","false","","","99","","","","ReturnSchema","","","",
      //ReturnViewsAsTables
      "ReturnViewsAsTables","Return Views As Tables","string","","","","false","","false","","","","","","","ReturnViewsAsTables","","","",
      //RewriteBatchedStatements
      "RewriteBatchedStatements","Rewrite Batched Statements","bool","true","","","false","","false","","","99","","","","RewriteBatchedStatements","","","",
      //SchemaCacheDuration
      "SchemaCacheDuration","Schema Cache Duration","string","3600","","","false","","false","","","","","","","SchemaCacheDuration","","","",
      //SelectMethod
      "SelectMethod","Select Method","string","","","","false","","false","","","","","","","SelectMethod","","","",
      //SetBigStringTryClob
      "SetBigStringTryClob","Set Big String Try Clob","bool","","","","false","","false","","","","","","","SetBigStringTryClob","","","",
      //SSLCert
      "SSLCert","SSL Cert","string","","","","false","","false","","","","","","MULTILINE","SSLCert","","","",
      //SSLEnabledProtocols
      "SSLEnabledProtocols","SSL Enabled Protocols","int","4032","","","false","","false","","","99","","","","SSLEnabledProtocols","","","",
      //SupportAccessLinkedMode
      "SupportAccessLinkedMode","Support Access Linked Mode","bool","True","","","false","","false","","","","","","","SupportAccessLinkedMode","","","",
      //SupportNativeDataType
      "SupportNativeDataType","Support Native Data Type","bool","False","","","false","","false","","","","","","","SupportNativeDataType","","","",
      //SupportsCatalogsInTableDefinitions
      "SupportsCatalogsInTableDefinitions","Supports Catalogs In Table Definitions","bool","False","","","false","","false","","","","","","","SupportsCatalogsInTableDefinitions","","","",
      //SupportsSchemasInTableDefinitions
      "SupportsSchemasInTableDefinitions","Supports Schemas In Table Definitions","bool","False","","","false","","false","","","","","","","SupportsSchemasInTableDefinitions","","","",
      //TestPooledConnection
      "TestPooledConnection","Test Pooled Connection","bool","false","","","false","","false","","","99","","","","TestPooledConnection","","","",
      //ThrowsKeyNotFound
      "ThrowsKeyNotFound","Throws Key Not Found","bool","","","","false","","false","","","","","","","ThrowsKeyNotFound","","","",
      //TimeStringFormat
      "TimeStringFormat","Time String Format","string","","","","false","","false","","","","","","","TimeStringFormat","","","",
      //TransactionAsBatch
      "TransactionAsBatch","Transaction As Batch","bool","false","","","false","","false","","","","","","","TransactionAsBatch","","","",
      //UID
      "UID","UID","string","","","","false","","false","","","","","","","UID","","","",
      //URL
      "URL","URL","string","","","","false","","false","","","","","","","URL","","","",
      //UseCacheInAccessLinkedMode
      "UseCacheInAccessLinkedMode","Use Cache In Access Linked Mode","string","","","","false","","false","","","","","","","UseCacheInAccessLinkedMode","","","",
      //UseInternalSecurityAPI
      "UseInternalSecurityAPI","Use Internal Security API","bool","","","","false","","false","","","","","","","UseInternalSecurityAPI","","","",
      //Username
      "Username","Username","string","","","","false","","false","","","","","","","Username","","","",
      //ValidateStoredProcedureParameters
      "ValidateStoredProcedureParameters","Validate Stored Procedure Parameters","string","False","","","false","","false","","","","","","","ValidateStoredProcedureParameters","","","",
      //YearIsDateType
      "YearIsDateType","Year Is Date Type","bool","true","","","false","","false","","","99","","","","YearIsDateType","","",""
    };
  }
}
}
