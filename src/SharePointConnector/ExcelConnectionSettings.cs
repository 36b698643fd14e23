/*
 * Keeps 156 named connection settings in string, bool and int fields and lets the base class reach
 * them by name through eight parallel if-chains. TryResetSetting and GetSettingNames use the
 * spaced display name. IsKnownSetting and GetCanonicalSettingName accept either the spaced or the
 * joined form. TryReadSetting and TrySetSetting compare against lowercase joined keys, and
 * CollectSettings writes joined-name entries into a PropertyDictionary. ResetToDefaults and
 * TryResetSetting each hold their own copy of every default, so adding, renaming or retyping a
 * setting takes an edit in all eight methods. CollectSettings leaves any entry already in the
 * dictionary untouched.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace SharePointConnector {
  /// <summary>
  /// Every method below is a flat chain of NameComparer.Compare tests, one branch per setting, with
  /// no lookup table or reflection behind it. A lookup costs one or two comparisons for each branch
  /// passed, so a name near the end, such as Views, is found only after about 155 failed branches.
  /// The fields come in three kinds, string, bool and int, and the kind decides which Convert call
  /// TrySetSetting uses, what object TryReadSetting boxes and how CollectSettings turns the value
  /// into text. Because the class is sealed, these overrides are the final behaviour for this set
  /// of settings.
  /// </summary>
  sealed class ExcelConnectionSettings : ConnectionPropertiesBase {
    /// <summary>
    /// Overwrites every field with a literal starting value and reads none of the current state, so
    /// two calls in a row leave the same result and any value stored earlier through TrySetSetting
    /// is lost. The literals here are a separate copy of the values TryResetSetting assigns one at
    /// a time. If one copy is edited without the other, a full reset and a single-setting reset
    /// stop agreeing. Most defaults are empty strings or false. A minority are non-empty strings
    /// such as "Auto" or "ReadAsNull", true flags, or small integers.
    /// </summary>
    public override void ResetToDefaults() {
      // Text settings without a meaningful default start as the empty string, not null.
      // CollectSettings later calls ToString() on each field, and that call throws
      // NullReferenceException on a null reference. So after a reset every string field holds a
      // real instance and every key can be written.
      accessKey = "";
      this.aggregateFiles = false;
      // allowFormula is one of the flags whose default is true while most flags here start false.
      // After a reset, CollectSettings writes it through bool.ToString, so the AllowFormula entry
      // reads "True" with a capital letter.
      this.allowFormula = true;
      authKey = "";
      authScheme = "";
      authToken = "";
      autoCache = false;
      this.awsAccessKey = "";
      awsExternalId = "";
      awsPrincipalArn = "";
      // One of the few text settings with a non-empty default, held as an upper-case word.
      // TrySetSetting later stores whatever text it is given through Convert.ToString and checks
      // it against no list, so this literal is only the starting point, not a constraint on later
      // values.
      awsRegion = "NORTHERNVIRGINIA";
      awsRoleArn = "";
      awsSecretKey = "";
      awsSessionToken = "";
      azureAccessKey = "";
      // Like the previous non-empty default, this text is stored verbatim. Nothing in this class
      // compares it, or any replacement value, with an allowed set.
      azureEnvironment = "GLOBAL";
      this.azureSharedAccessSignature = "";
      azureStorageAccount = "";
      azureTenant = "";
      // batchSize is an int starting at 0. TrySetSetting fills it through Convert.ToInt32, so the
      // string "500" becomes 500, and a null argument also becomes 0, the same value as this
      // default.
      this.batchSize = 0;
      browsableSchemas = "";
      // bufferChanges starts true. TryResetSetting restores the same literal, so a reset of just
      // this setting and a full reset give the flag the same value.
      bufferChanges = true;
      cacheConnection = "";
      // The cache folder default is a literal path that begins with the %APPDATA% token. The token
      // is stored as written: no environment-variable expansion happens anywhere in this class.
      // TryReadSetting therefore returns the unexpanded text, and CollectSettings passes it on
      // unchanged.
      this.cacheLocation = "%APPDATA%\\EvdeFen\\Excel Data Provider";
      cacheMetadata = false;
      cacheProvider = "";
      // cacheTolerance is an int. When CollectSettings writes it through int.ToString, the
      // CacheTolerance entry holds the text "600" until TrySetSetting changes the field.
      cacheTolerance = 600;
      callbackUrl = "";
      // The default is plain text, not an encoding object. TrySetSetting stores any replacement
      // through Convert.ToString without checking that it names anything recognisable.
      charset = "UTF-8";
      clientCulture = "";
      connectionLifeTime = 0;
      // Each default keeps its own casing: "Auto" here, "NONE" for firewallType, "AUTOMATIC" for
      // sslMode, "ColumnFormat" for typeDetectionScheme. Nothing in this class normalises case, so
      // the exact text is what TryReadSetting and CollectSettings hand on, and a new default
      // should be written in whatever casing its readers compare against.
      connectionType = "Auto";
      // This file path repeats the root folder of cacheLocation and adds a .txt file name. Each
      // path is its own literal, so changing cacheLocation through TrySetSetting moves neither
      // this file, location nor oauthSettingsLocation. Each has to be set on its own.
      credentialsLocation = "%APPDATA%\\EvdeFen\\Excel Data Provider\\CredentialsFile.txt";
      culture = "";
      customHeaders = "";
      customUrlParams = "";
      defineTables = "";
      // emptyValueMode and nullValueMode further down are separate string fields with separate
      // defaults, "ReadAsEmpty" and "ReadAsNull". Setting one never changes the other.
      emptyValueMode = "ReadAsEmpty";
      enableOleDbCompatibility = false;
      excelFile = "";
      firewallPassword = "";
      // firewallPort is an int starting at 0, while firewallType beside it is a string starting at
      // "NONE". Port settings are ints and mode-like settings are strings, which decides how
      // TrySetSetting converts each of them.
      firewallPort = 0;
      firewallServer = "";
      firewallType = "NONE";
      firewallUser = "";
      folderId = "";
      // generateSchemaFiles is text even though its default reads like a choice from a fixed set.
      // TrySetSetting accepts any string for it.
      generateSchemaFiles = "Never";
      hasCrossSheetReferences = false;
      // header holds the string "true", not a bool, so it goes through Convert.ToString rather
      // than Convert.ToBoolean. A caller who later sets it with the bool true stores "True" with a
      // capital letter. The same logical value can therefore surface as "true" or "True" in
      // TryReadSetting and CollectSettings.
      header = "true";
      ignoreCalcError = false;
      includeCustomNames = true;
      this.includeDropboxTeamResources = false;
      includeItemsFromAllDrives = false;
      this.includeSubdirectories = false;
      // initiateOAuth is text in upper case, "OFF", unlike boolean settings such as offline.
      // Replacement values are stored as given, whatever their case.
      initiateOAuth = "OFF";
      kerberosKdc = "";
      kerberosKeytabFile = "";
      kerberosRealm = "";
      kerberosServiceKdc = "";
      kerberosServiceRealm = "";
      kerberosSpn = "";
      kerberosTicketCache = "";
      // This default reuses the same root folder as cacheLocation and credentialsLocation, with an
      // extra subfolder name. As with those, the %APPDATA% token is stored literally.
      location = "%APPDATA%\\EvdeFen\\Excel Data Provider\\Schema";
      logfile = "";
      logModules = "";
      // maxLogFileCount is an int with a negative default. CollectSettings writes it as "-1". No
      // conversion or check in this class rejects negative values for any int setting, so any sign
      // the caller passes is kept.
      maxLogFileCount = -1;
      // maxLogFileSize is text that carries a unit suffix, not a number, so TrySetSetting converts
      // with Convert.ToString. Passing the int 100 stores "100" with no suffix, while passing
      // "100MB" keeps the text as written.
      maxLogFileSize = "100MB";
      // maxRows shares the negative default of maxLogFileCount but is a separate field. Resetting
      // or setting one leaves the other as it was.
      maxRows = -1;
      metadataDiscoveryUri = "";
      mfaSerialNumber = "";
      mfaToken = "";
      // Counterpart of emptyValueMode. This field and nullValues are separate settings, and only
      // this one has a non-empty default.
      nullValueMode = "ReadAsNull";
      this.nullValues = "";
      oauthAccessToken = "";
      this.oauthAccessTokenSecret = "";
      this.oauthAccessTokenUrl = "";
      this.oauthAuthorizationUrl = "";
      oauthClientId = "";
      this.oauthClientSecret = "";
      oauthExpiresIn = "";
      // oauthGrantType defaults to the upper-case word "CODE". Like the other mode strings it is
      // stored verbatim and never compared with anything here.
      oauthGrantType = "CODE";
      // oauthIncludeCallbackUrl is a flag that starts true. TrySetSetting converts it with
      // Convert.ToBoolean, so the text "false" turns it off, while "0" throws FormatException.
      oauthIncludeCallbackUrl = true;
      oauthJwtCert = "";
      this.oauthJwtCertPassword = "";
      // Three certificate-subject settings default to "*": this one, sshClientCertSubject and
      // sslClientCertSubject. All other certificate-related text settings start empty or hold a
      // type word.
      this.oauthJwtCertSubject = "*";
      // oauthJwtCertType and sslClientCertType both default to "USER", while sshClientCertType
      // defaults to "PEMKEY_FILE". Each is a separate field with its own reset literal.
      oauthJwtCertType = "USER";
      oauthJwtIssuer = "";
      this.oauthJwtSubject = "";
      oauthParams = "";
      this.oauthPasswordGrantMode = "Post";
      oauthRefreshToken = "";
      this.oauthRefreshTokenUrl = "";
      this.oauthRequestTokenUrl = "";
      // The last of the path defaults built on the shared root folder, ending in a .txt file name
      // like credentialsLocation. It is stored unexpanded, like the others.
      this.oauthSettingsLocation = "%APPDATA%\\EvdeFen\\Excel Data Provider\\OAuthSettings.txt";
      this.oauthTokenTimestamp = "";
      oauthVerifier = "";
      // oauthVersion is text. Passing the double 2.0 to TrySetSetting would store "2", because
      // Convert.ToString drops the trailing zero, so the string "2.0" has to be passed to keep
      // this exact form.
      oauthVersion = "2.0";
      offline = false;
      oracleNamespace = "";
      // orientation is a mixed-case text default. A replacement such as "horizontal" is stored
      // with whatever case the caller used.
      orientation = "Vertical";
      other = "";
      password = "";
      // The four pool settings are ints: idle timeout 60, maximum 100, minimum 1 and wait time 60.
      // At reset the minimum is below the maximum, but TrySetSetting stores each one
      // independently, so nothing here keeps that order after later changes.
      poolIdleTimeout = 60;
      poolMaxSize = 100;
      poolMinSize = 1;
      poolWaitTime = 60;
      projectId = "";
      // proxyAuthScheme, proxySslType and the other proxy mode settings are text defaults stored
      // verbatim. Only proxyPort among the proxy settings is an int, and only proxyAutoDetect is a
      // flag.
      proxyAuthScheme = "BASIC";
      // proxyAutoDetect starts true while proxyServer starts empty. The two are separate fields,
      // and setting a server does not clear this flag.
      this.proxyAutoDetect = true;
      proxyExceptions = "";
      proxyPassword = "";
      // proxyPort is an int. TrySetSetting converts with Convert.ToInt32 and does not range-check,
      // so a value such as 70000 would be stored as is.
      proxyPort = 80;
      proxyServer = "";
      proxySslType = "AUTO";
      proxyUser = "";
      pseudoColumns = "";
      // The field is readOnly, but every name-based method spells the setting as the single word
      // Readonly, in both its joined and spaced forms.
      this.readOnly = false;
      // recalculate is another flag that starts true. A full reset and
      // TryResetSetting("Recalculate") both return it to true.
      this.recalculate = true;
      region = "";
      // rowScanDepth is an int starting at 15. TrySetSetting takes any value Convert.ToInt32
      // accepts, including 0 or negatives.
      rowScanDepth = 15;
      rtk = "";
      scope = "";
      secretKey = "";
      sharePointEdition = "SharePointOnline";
      showEmptyRows = false;
      skipTop = 0;
      // sshAuthMode defaults to the mixed-case word "Password", which is also the display name of
      // a separate setting further down. The two are unrelated fields: this one holds a mode word,
      // the other a credential.
      sshAuthMode = "Password";
      sshClientCert = "";
      sshClientCertPassword = "";
      sshClientCertSubject = "*";
      sshClientCertType = "PEMKEY_FILE";
      sshPassword = "";
      sshUser = "";
      sslClientCert = "";
      sslClientCertPassword = "";
      sslClientCertSubject = "*";
      sslClientCertType = "USER";
      // sslMode's default is upper-case text like firewallType and proxySslType, and it is stored
      // verbatim like them.
      this.sslMode = "AUTOMATIC";
      sslServerCert = "";
      this.ssoExchangeUrl = "";
      this.ssoLoginUrl = "";
      this.ssoProperties = "";
      storageBaseUrl = "";
      this.tables = "";
      // temporaryTokenDuration holds digits as a string, not an int, so TrySetSetting uses
      // Convert.ToString for it. Passing the int 3600 stores "3600", but a double is formatted
      // with the current culture, so 1.5 may become "1,5".
      temporaryTokenDuration = "3600";
      // timeout is an int, unlike the string-typed temporaryTokenDuration just above.
      // Convert.ToInt32 rounds doubles to the nearest integer with ties to even, so 30.7 becomes
      // 31 and 2.5 becomes 2.
      timeout = 60;
      typeDetectionScheme = "ColumnFormat";
      uri = "";
      // useConnectionPooling starts false even though the pool size and timeout fields above all
      // have non-zero defaults. Those values are stored regardless of this flag.
      useConnectionPooling = false;
      useFastInsert = false;
      useLakeFormation = false;
      this.user = "";
      this.userDefinedViews = "";
      useVirtualHosting = true;
      // verbosity is a digit kept as a string. Setting it with the int 3 stores "3", and
      // TryReadSetting hands back a string, not an int.
      verbosity = "1";
      // views is the last field assigned. After this line every setting named in GetSettingNames
      // has been given its starting value.
      views = "";

    }
    /// <summary>
    /// Restores one setting, found by its spaced display name, to a default written here a second
    /// time, apart from ResetToDefaults, and returns true. If no branch matches it returns false
    /// and changes nothing. Only the spaced form is tested, unlike IsKnownSetting, so a joined name
    /// such as "AccessKey" reaches a branch only if NameComparer treats it as equal to "Access
    /// Key". Passing the result of GetCanonicalSettingName first supplies the spaced form. The
    /// first matching branch returns at once, so no other field is touched.
    /// </summary>
    public override bool TryResetSetting(string name) {
      // A Compare result of 0 counts as a match. Each branch assigns and returns on one line, and
      // the return true is what tells the caller the name was recognised. A branch written without
      // it would fall through and keep testing later names.
      if (NameComparer.Compare(name, "Access Key") == 0) {
        // The empty-string default keeps accessKey non-null, so a later CollectSettings call can
        // call ToString() on it safely.
        accessKey = ""; return true;
      }
      // Flags reset to a literal of their own type: aggregateFiles goes back to false here,
      // allowFormula goes back to true on the next branch, and both agree with what
      // ResetToDefaults assigns.
      if (NameComparer.Compare(name, "Aggregate Files") == 0) {
        this.aggregateFiles = false; return true;
      }
      if (NameComparer.Compare(name, "Allow Formula") == 0) {
        this.allowFormula = true; return true;
      }
      if (NameComparer.Compare(name, "Auth Key") == 0) {
        authKey = ""; return true;
      }
      if (NameComparer.Compare(name, "Auth Scheme") == 0) {
        authScheme = ""; return true;
      }
      if (NameComparer.Compare(name, "Auth Token") == 0) {
        authToken = ""; return true;
      }
      if (NameComparer.Compare(name, "Auto Cache") == 0) {
        autoCache = false; return true;
      }
      if (NameComparer.Compare(name, "AWS Access Key") == 0) {
        this.awsAccessKey = ""; return true;
      }
      if (NameComparer.Compare(name, "AWS External Id") == 0) {
        awsExternalId = ""; return true;
      }
      if (NameComparer.Compare(name, "AWS Principal ARN") == 0) {
        awsPrincipalArn = ""; return true;
      }
      if (NameComparer.Compare(name, "AWS Region") == 0) {
        // This region literal has to stay equal to the one in ResetToDefaults by hand, because the
        // two methods share no constant. If only one is edited, "reset everything" and "reset this
        // setting" give different regions.
        awsRegion = "NORTHERNVIRGINIA"; return true;
      }
      if (NameComparer.Compare(name, "AWS Role ARN") == 0) {
        awsRoleArn = ""; return true;
      }
      if (NameComparer.Compare(name, "AWS Secret Key") == 0) {
        awsSecretKey = ""; return true;
      }
      if (NameComparer.Compare(name, "AWS Session Token") == 0) {
        awsSessionToken = ""; return true;
      }
      if (NameComparer.Compare(name, "Azure Access Key") == 0) {
        azureAccessKey = ""; return true;
      }
      if (NameComparer.Compare(name, "Azure Environment") == 0) {
        azureEnvironment = "GLOBAL"; return true;
      }
      if (NameComparer.Compare(name, "Azure Shared Access Signature") == 0) {
        this.azureSharedAccessSignature = ""; return true;
      }
      if (NameComparer.Compare(name, "Azure Storage Account") == 0) {
        azureStorageAccount = ""; return true;
      }
      if (NameComparer.Compare(name, "Azure Tenant") == 0) {
        azureTenant = ""; return true;
      }
      if (NameComparer.Compare(name, "Batch Size") == 0) {
        this.batchSize = 0; return true;
      }
      if (NameComparer.Compare(name, "Browsable Schemas") == 0) {
        browsableSchemas = ""; return true;
      }
      if (NameComparer.Compare(name, "Buffer Changes") == 0) {
        bufferChanges = true; return true;
      }
      if (NameComparer.Compare(name, "Cache Connection") == 0) {
        cacheConnection = ""; return true;
      }
      if (NameComparer.Compare(name, "Cache Location") == 0) {
        // The cache path literal is written here a second time. Editing the path in
        // ResetToDefaults alone leaves this branch restoring the old folder.
        this.cacheLocation = "%APPDATA%\\EvdeFen\\Excel Data Provider"; return true;
      }
      if (NameComparer.Compare(name, "Cache Metadata") == 0) {
        cacheMetadata = false; return true;
      }
      if (NameComparer.Compare(name, "Cache Provider") == 0) {
        cacheProvider = ""; return true;
      }
      if (NameComparer.Compare(name, "Cache Tolerance") == 0) {
        // cacheTolerance goes back to the int 600. Any value set since, including a negative one,
        // is discarded.
        cacheTolerance = 600; return true;
      }
      if (NameComparer.Compare(name, "Callback URL") == 0) {
        callbackUrl = ""; return true;
      }
      if (NameComparer.Compare(name, "Charset") == 0) {
        charset = "UTF-8"; return true;
      }
      if (NameComparer.Compare(name, "Client Culture") == 0) {
        clientCulture = ""; return true;
      }
      if (NameComparer.Compare(name, "Connection Life Time") == 0) {
        connectionLifeTime = 0; return true;
      }
      if (NameComparer.Compare(name, "Connection Type") == 0) {
        connectionType = "Auto"; return true;
      }
      if (NameComparer.Compare(name, "Credentials Location") == 0) {
        credentialsLocation = "%APPDATA%\\EvdeFen\\Excel Data Provider\\CredentialsFile.txt"; return true;
      }
      if (NameComparer.Compare(name, "Culture") == 0) {
        culture = ""; return true;
      }
      if (NameComparer.Compare(name, "Custom Headers") == 0) {
        customHeaders = ""; return true;
      }
      if (NameComparer.Compare(name, "Custom Url Params") == 0) {
        customUrlParams = ""; return true;
      }
      if (NameComparer.Compare(name, "Define Tables") == 0) {
        defineTables = ""; return true;
      }
      if (NameComparer.Compare(name, "Empty Value Mode") == 0) {
        emptyValueMode = "ReadAsEmpty"; return true;
      }
      if (NameComparer.Compare(name, "Enable Ole Db Compatibility") == 0) {
        enableOleDbCompatibility = false; return true;
      }
      if (NameComparer.Compare(name, "Excel File") == 0) {
        excelFile = ""; return true;
      }
      if (NameComparer.Compare(name, "Firewall Password") == 0) {
        firewallPassword = ""; return true;
      }
      if (NameComparer.Compare(name, "Firewall Port") == 0) {
        firewallPort = 0; return true;
      }
      if (NameComparer.Compare(name, "Firewall Server") == 0) {
        firewallServer = ""; return true;
      }
      if (NameComparer.Compare(name, "Firewall Type") == 0) {
        firewallType = "NONE"; return true;
      }
      if (NameComparer.Compare(name, "Firewall User") == 0) {
        firewallUser = ""; return true;
      }
      if (NameComparer.Compare(name, "Folder Id") == 0) {
        folderId = ""; return true;
      }
      if (NameComparer.Compare(name, "Generate Schema Files") == 0) {
        generateSchemaFiles = "Never"; return true;
      }
      if (NameComparer.Compare(name, "Has Cross Sheet References") == 0) {
        hasCrossSheetReferences = false; return true;
      }
      if (NameComparer.Compare(name, "Header") == 0) {
        // Restores the lowercase string "true" even if TrySetSetting had stored "True" from a
        // bool, so a reset can change the text form of what is logically the same value.
        header = "true"; return true;
      }
      if (NameComparer.Compare(name, "Ignore Calc Error") == 0) {
        ignoreCalcError = false; return true;
      }
      if (NameComparer.Compare(name, "Include Custom Names") == 0) {
        includeCustomNames = true; return true;
      }
      if (NameComparer.Compare(name, "Include Dropbox Team Resources") == 0) {
        this.includeDropboxTeamResources = false; return true;
      }
      if (NameComparer.Compare(name, "Include Items From All Drives") == 0) {
        includeItemsFromAllDrives = false; return true;
      }
      if (NameComparer.Compare(name, "Include Subdirectories") == 0) {
        this.includeSubdirectories = false; return true;
      }
      if (NameComparer.Compare(name, "Initiate OAuth") == 0) {
        initiateOAuth = "OFF"; return true;
      }
      if (NameComparer.Compare(name, "Kerberos KDC") == 0) {
        kerberosKdc = ""; return true;
      }
      if (NameComparer.Compare(name, "Kerberos Keytab File") == 0) {
        kerberosKeytabFile = ""; return true;
      }
      if (NameComparer.Compare(name, "Kerberos Realm") == 0) {
        kerberosRealm = ""; return true;
      }
      if (NameComparer.Compare(name, "Kerberos Service KDC") == 0) {
        kerberosServiceKdc = ""; return true;
      }
      if (NameComparer.Compare(name, "Kerberos Service Realm") == 0) {
        kerberosServiceRealm = ""; return true;
      }
      if (NameComparer.Compare(name, "Kerberos SPN") == 0) {
        kerberosSpn = ""; return true;
      }
      if (NameComparer.Compare(name, "Kerberos Ticket Cache") == 0) {
        kerberosTicketCache = ""; return true;
      }
      // For one-word settings such as Location, the spaced display name is the whole name, so this
      // branch matches the same text that IsKnownSetting tests in both of its operands.
      if (NameComparer.Compare(name, "Location") == 0) {
        location = "%APPDATA%\\EvdeFen\\Excel Data Provider\\Schema"; return true;
      }
      if (NameComparer.Compare(name, "Logfile") == 0) {
        logfile = ""; return true;
      }
      if (NameComparer.Compare(name, "Log Modules") == 0) {
        logModules = ""; return true;
      }
      if (NameComparer.Compare(name, "Max Log File Count") == 0) {
        // maxLogFileCount returns to -1, the same negative default as maxRows a few branches
        // later. The two are reset separately.
        maxLogFileCount = -1; return true;
      }
      if (NameComparer.Compare(name, "Max Log File Size") == 0) {
        maxLogFileSize = "100MB"; return true;
      }
      if (NameComparer.Compare(name, "Max Rows") == 0) {
        maxRows = -1; return true;
      }
      if (NameComparer.Compare(name, "Metadata Discovery URI") == 0) {
        metadataDiscoveryUri = ""; return true;
      }
      if (NameComparer.Compare(name, "MFA Serial Number") == 0) {
        mfaSerialNumber = ""; return true;
      }
      if (NameComparer.Compare(name, "MFA Token") == 0) {
        mfaToken = ""; return true;
      }
      if (NameComparer.Compare(name, "Null Value Mode") == 0) {
        nullValueMode = "ReadAsNull"; return true;
      }
      if (NameComparer.Compare(name, "Null Values") == 0) {
        this.nullValues = ""; return true;
      }
      if (NameComparer.Compare(name, "OAuth Access Token") == 0) {
        oauthAccessToken = ""; return true;
      }
      if (NameComparer.Compare(name, "OAuth Access Token Secret") == 0) {
        this.oauthAccessTokenSecret = ""; return true;
      }
      if (NameComparer.Compare(name, "OAuth Access Token URL") == 0) {
        this.oauthAccessTokenUrl = ""; return true;
      }
      if (NameComparer.Compare(name, "OAuth Authorization URL") == 0) {
        this.oauthAuthorizationUrl = ""; return true;
      }
      if (NameComparer.Compare(name, "OAuth Client Id") == 0) {
        oauthClientId = ""; return true;
      }
      if (NameComparer.Compare(name, "OAuth Client Secret") == 0) {
        this.oauthClientSecret = ""; return true;
      }
      if (NameComparer.Compare(name, "OAuth Expires In") == 0) {
        oauthExpiresIn = ""; return true;
      }
      if (NameComparer.Compare(name, "OAuth Grant Type") == 0) {
        oauthGrantType = "CODE"; return true;
      }
      if (NameComparer.Compare(name, "OAuth Include Callback URL") == 0) {
        oauthIncludeCallbackUrl = true; return true;
      }
      if (NameComparer.Compare(name, "OAuth JWT Cert") == 0) {
        oauthJwtCert = ""; return true;
      }
      if (NameComparer.Compare(name, "OAuth JWT Cert Password") == 0) {
        this.oauthJwtCertPassword = ""; return true;
      }
      if (NameComparer.Compare(name, "OAuth JWT Cert Subject") == 0) {
        this.oauthJwtCertSubject = "*"; return true;
      }
      if (NameComparer.Compare(name, "OAuth JWT Cert Type") == 0) {
        oauthJwtCertType = "USER"; return true;
      }
      if (NameComparer.Compare(name, "OAuth JWT Issuer") == 0) {
        oauthJwtIssuer = ""; return true;
      }
      if (NameComparer.Compare(name, "OAuth JWT Subject") == 0) {
        this.oauthJwtSubject = ""; return true;
      }
      if (NameComparer.Compare(name, "OAuth Params") == 0) {
        oauthParams = ""; return true;
      }
      if (NameComparer.Compare(name, "OAuth Password Grant Mode") == 0) {
        this.oauthPasswordGrantMode = "Post"; return true;
      }
      if (NameComparer.Compare(name, "OAuth Refresh Token") == 0) {
        oauthRefreshToken = ""; return true;
      }
      if (NameComparer.Compare(name, "OAuth Refresh Token URL") == 0) {
        this.oauthRefreshTokenUrl = ""; return true;
      }
      if (NameComparer.Compare(name, "OAuth Request Token URL") == 0) {
        this.oauthRequestTokenUrl = ""; return true;
      }
      if (NameComparer.Compare(name, "OAuth Settings Location") == 0) {
        this.oauthSettingsLocation = "%APPDATA%\\EvdeFen\\Excel Data Provider\\OAuthSettings.txt"; return true;
      }
      if (NameComparer.Compare(name, "OAuth Token Timestamp") == 0) {
        this.oauthTokenTimestamp = ""; return true;
      }
      if (NameComparer.Compare(name, "OAuth Verifier") == 0) {
        oauthVerifier = ""; return true;
      }
      if (NameComparer.Compare(name, "OAuth Version") == 0) {
        oauthVersion = "2.0"; return true;
      }
      if (NameComparer.Compare(name, "Offline") == 0) {
        offline = false; return true;
      }
      if (NameComparer.Compare(name, "Oracle Namespace") == 0) {
        oracleNamespace = ""; return true;
      }
      if (NameComparer.Compare(name, "Orientation") == 0) {
        orientation = "Vertical"; return true;
      }
      if (NameComparer.Compare(name, "Other") == 0) {
        other = ""; return true;
      }
      if (NameComparer.Compare(name, "Password") == 0) {
        password = ""; return true;
      }
      if (NameComparer.Compare(name, "Pool Idle Timeout") == 0) {
        poolIdleTimeout = 60; return true;
      }
      if (NameComparer.Compare(name, "Pool Max Size") == 0) {
        poolMaxSize = 100; return true;
      }
      if (NameComparer.Compare(name, "Pool Min Size") == 0) {
        poolMinSize = 1; return true;
      }
      if (NameComparer.Compare(name, "Pool Wait Time") == 0) {
        poolWaitTime = 60; return true;
      }
      if (NameComparer.Compare(name, "Project Id") == 0) {
        projectId = ""; return true;
      }
      if (NameComparer.Compare(name, "Proxy Auth Scheme") == 0) {
        proxyAuthScheme = "BASIC"; return true;
      }
      if (NameComparer.Compare(name, "Proxy Auto Detect") == 0) {
        this.proxyAutoDetect = true; return true;
      }
      if (NameComparer.Compare(name, "Proxy Exceptions") == 0) {
        proxyExceptions = ""; return true;
      }
      if (NameComparer.Compare(name, "Proxy Password") == 0) {
        proxyPassword = ""; return true;
      }
      if (NameComparer.Compare(name, "Proxy Port") == 0) {
        proxyPort = 80; return true;
      }
      if (NameComparer.Compare(name, "Proxy Server") == 0) {
        proxyServer = ""; return true;
      }
      if (NameComparer.Compare(name, "Proxy SSL Type") == 0) {
        proxySslType = "AUTO"; return true;
      }
      if (NameComparer.Compare(name, "Proxy User") == 0) {
        proxyUser = ""; return true;
      }
      if (NameComparer.Compare(name, "Pseudo Columns") == 0) {
        pseudoColumns = ""; return true;
      }
      // The display name is the single word "Readonly". A caller passing "Read Only" falls through
      // to false unless NameComparer ignores spaces, while the field behind it is readOnly.
      if (NameComparer.Compare(name, "Readonly") == 0) {
        this.readOnly = false; return true;
      }
      if (NameComparer.Compare(name, "Recalculate") == 0) {
        this.recalculate = true; return true;
      }
      if (NameComparer.Compare(name, "Region") == 0) {
        region = ""; return true;
      }
      if (NameComparer.Compare(name, "Row Scan Depth") == 0) {
        rowScanDepth = 15; return true;
      }
      if (NameComparer.Compare(name, "RTK") == 0) {
        rtk = ""; return true;
      }
      if (NameComparer.Compare(name, "Scope") == 0) {
        scope = ""; return true;
      }
      if (NameComparer.Compare(name, "Secret Key") == 0) {
        secretKey = ""; return true;
      }
      if (NameComparer.Compare(name, "Share Point Edition") == 0) {
        sharePointEdition = "SharePointOnline"; return true;
      }
      if (NameComparer.Compare(name, "Show Empty Rows") == 0) {
        showEmptyRows = false; return true;
      }
      if (NameComparer.Compare(name, "Skip Top") == 0) {
        skipTop = 0; return true;
      }
      if (NameComparer.Compare(name, "SSH Auth Mode") == 0) {
        sshAuthMode = "Password"; return true;
      }
      if (NameComparer.Compare(name, "SSH Client Cert") == 0) {
        sshClientCert = ""; return true;
      }
      if (NameComparer.Compare(name, "SSH Client Cert Password") == 0) {
        sshClientCertPassword = ""; return true;
      }
      if (NameComparer.Compare(name, "SSH Client Cert Subject") == 0) {
        sshClientCertSubject = "*"; return true;
      }
      if (NameComparer.Compare(name, "SSH Client Cert Type") == 0) {
        sshClientCertType = "PEMKEY_FILE"; return true;
      }
      if (NameComparer.Compare(name, "SSH Password") == 0) {
        sshPassword = ""; return true;
      }
      if (NameComparer.Compare(name, "SSH User") == 0) {
        sshUser = ""; return true;
      }
      if (NameComparer.Compare(name, "SSL Client Cert") == 0) {
        sslClientCert = ""; return true;
      }
      if (NameComparer.Compare(name, "SSL Client Cert Password") == 0) {
        sslClientCertPassword = ""; return true;
      }
      if (NameComparer.Compare(name, "SSL Client Cert Subject") == 0) {
        sslClientCertSubject = "*"; return true;
      }
      if (NameComparer.Compare(name, "SSL Client Cert Type") == 0) {
        sslClientCertType = "USER"; return true;
      }
      if (NameComparer.Compare(name, "SSL Mode") == 0) {
        this.sslMode = "AUTOMATIC"; return true;
      }
      if (NameComparer.Compare(name, "SSL Server Cert") == 0) {
        sslServerCert = ""; return true;
      }
      if (NameComparer.Compare(name, "SSO Exchange Url") == 0) {
        this.ssoExchangeUrl = ""; return true;
      }
      if (NameComparer.Compare(name, "SSO Login URL") == 0) {
        this.ssoLoginUrl = ""; return true;
      }
      if (NameComparer.Compare(name, "SSO Properties") == 0) {
        this.ssoProperties = ""; return true;
      }
      if (NameComparer.Compare(name, "Storage Base URL") == 0) {
        storageBaseUrl = ""; return true;
      }
      if (NameComparer.Compare(name, "Tables") == 0) {
        this.tables = ""; return true;
      }
      if (NameComparer.Compare(name, "Temporary Token Duration") == 0) {
        // The duration returns to the digit string "3600", not an int, matching the string kind
        // TrySetSetting keeps for this field.
        temporaryTokenDuration = "3600"; return true;
      }
      if (NameComparer.Compare(name, "Timeout") == 0) {
        timeout = 60; return true;
      }
      if (NameComparer.Compare(name, "Type Detection Scheme") == 0) {
        typeDetectionScheme = "ColumnFormat"; return true;
      }
      if (NameComparer.Compare(name, "URI") == 0) {
        uri = ""; return true;
      }
      if (NameComparer.Compare(name, "Use Connection Pooling") == 0) {
        useConnectionPooling = false; return true;
      }
      if (NameComparer.Compare(name, "Use Fast Insert") == 0) {
        useFastInsert = false; return true;
      }
      if (NameComparer.Compare(name, "Use Lake Formation") == 0) {
        useLakeFormation = false; return true;
      }
      if (NameComparer.Compare(name, "User") == 0) {
        this.user = ""; return true;
      }
      if (NameComparer.Compare(name, "User Defined Views") == 0) {
        this.userDefinedViews = ""; return true;
      }
      if (NameComparer.Compare(name, "Use Virtual Hosting") == 0) {
        useVirtualHosting = true; return true;
      }
      if (NameComparer.Compare(name, "Verbosity") == 0) {
        verbosity = "1"; return true;
      }
      if (NameComparer.Compare(name, "Views") == 0) {
        views = ""; return true;
      }
      // Reached only after all 156 branches fail. Nothing has been assigned on the way, so a false
      // result leaves the object exactly as before the call.
      return false;
    }

    /// <summary>
    /// Builds a new List&lt;string&gt; of the spaced display names on every call, so a caller may
    /// sort, filter or add to it without affecting the class or later calls. This is the same form
    /// that TryResetSetting tests and GetCanonicalSettingName returns, so each entry can go
    /// straight to TryResetSetting. Feeding entries to TryReadSetting or TrySetSetting instead
    /// relies on NameComparer equating, say, "Access Key" with "accesskey". The list has 156
    /// entries, one for each field ResetToDefaults assigns.
    /// </summary>
    public override System.Collections.Generic.List<string> GetSettingNames() {
      // A collection initializer calls Add once per literal, so the list's order is the written
      // order and its Count is the number of literals. Nothing removes duplicates, so a name typed
      // twice would appear twice.
      return new System.Collections.Generic.List<string>() {
        "Access Key",
        "Aggregate Files",
        "Allow Formula",
        "Auth Key",
        "Auth Scheme",
        "Auth Token",
        "Auto Cache",
        "AWS Access Key",
        "AWS External Id",
        "AWS Principal ARN",
        "AWS Region",
        "AWS Role ARN",
        "AWS Secret Key",
        "AWS Session Token",
        "Azure Access Key",
        "Azure Environment",
        "Azure Shared Access Signature",
        "Azure Storage Account",
        "Azure Tenant",
        "Batch Size",
        "Browsable Schemas",
        "Buffer Changes",
        "Cache Connection",
        "Cache Location",
        "Cache Metadata",
        "Cache Provider",
        "Cache Tolerance",
        "Callback URL",
        "Charset",
        "Client Culture",
        "Connection Life Time",
        "Connection Type",
        "Credentials Location",
        "Culture",
        "Custom Headers",
        "Custom Url Params",
        "Define Tables",
        "Empty Value Mode",
        "Enable Ole Db Compatibility",
        "Excel File",
        "Firewall Password",
        "Firewall Port",
        "Firewall Server",
        "Firewall Type",
        "Firewall User",
        "Folder Id",
        "Generate Schema Files",
        "Has Cross Sheet References",
        "Header",
        "Ignore Calc Error",
        "Include Custom Names",
        "Include Dropbox Team Resources",
        "Include Items From All Drives",
        "Include Subdirectories",
        "Initiate OAuth",
        "Kerberos KDC",
        "Kerberos Keytab File",
        "Kerberos Realm",
        "Kerberos Service KDC",
        "Kerberos Service Realm",
        "Kerberos SPN",
        "Kerberos Ticket Cache",
        "Location",
        "Logfile",
        "Log Modules",
        "Max Log File Count",
        "Max Log File Size",
        "Max Rows",
        "Metadata Discovery URI",
        "MFA Serial Number",
        "MFA Token",
        "Null Value Mode",
        "Null Values",
        "OAuth Access Token",
        "OAuth Access Token Secret",
        "OAuth Access Token URL",
        "OAuth Authorization URL",
        "OAuth Client Id",
        "OAuth Client Secret",
        "OAuth Expires In",
        "OAuth Grant Type",
        "OAuth Include Callback URL",
        "OAuth JWT Cert",
        "OAuth JWT Cert Password",
        "OAuth JWT Cert Subject",
        "OAuth JWT Cert Type",
        "OAuth JWT Issuer",
        "OAuth JWT Subject",
        "OAuth Params",
        "OAuth Password Grant Mode",
        "OAuth Refresh Token",
        "OAuth Refresh Token URL",
        "OAuth Request Token URL",
        "OAuth Settings Location",
        "OAuth Token Timestamp",
        "OAuth Verifier",
        "OAuth Version",
        "Offline",
        "Oracle Namespace",
        "Orientation",
        "Other",
        "Password",
        "Pool Idle Timeout",
        "Pool Max Size",
        "Pool Min Size",
        "Pool Wait Time",
        "Project Id",
        "Proxy Auth Scheme",
        "Proxy Auto Detect",
        "Proxy Exceptions",
        "Proxy Password",
        "Proxy Port",
        "Proxy Server",
        "Proxy SSL Type",
        "Proxy User",
        "Pseudo Columns",
        "Readonly",
        "Recalculate",
        "Region",
        "Row Scan Depth",
        "RTK",
        "Scope",
        "Secret Key",
        "Share Point Edition",
        "Show Empty Rows",
        "Skip Top",
        "SSH Auth Mode",
        "SSH Client Cert",
        "SSH Client Cert Password",
        "SSH Client Cert Subject",
        "SSH Client Cert Type",
        "SSH Password",
        "SSH User",
        "SSL Client Cert",
        "SSL Client Cert Password",
        "SSL Client Cert Subject",
        "SSL Client Cert Type",
        "SSL Mode",
        "SSL Server Cert",
        "SSO Exchange Url",
        "SSO Login URL",
        "SSO Properties",
        "Storage Base URL",
        "Tables",
        "Temporary Token Duration",
        "Timeout",
        "Type Detection Scheme",
        "URI",
        "Use Connection Pooling",
        "Use Fast Insert",
        "Use Lake Formation",
        "User",
        "User Defined Views",
        "Use Virtual Hosting",
        "Verbosity",
        "Views"
        };
    }

    /// <summary>
    /// Answers whether a name belongs to this set, accepting either the joined form ("AccessKey")
    /// or the spaced form ("Access Key") of each setting. It reads no field and changes nothing. A
    /// true result does not guarantee that TryReadSetting or TrySetSetting will match, since they
    /// compare against lowercase joined keys. For example, IsKnownSetting("Access Key") is true,
    /// but TrySetSetting("Access Key", x) matches only if NameComparer equates it with "accesskey".
    /// </summary>
    public override bool IsKnownSetting(string name) {
      // Each branch is an || of the joined and spaced spellings. Because || stops at the first
      // true operand, an input in joined form costs one comparison for that branch and an input in
      // spaced form costs two.
      if (NameComparer.Compare(name, "AccessKey") == 0 ||
          NameComparer.Compare(name, "Access Key") == 0
      )
        return true;
      if (NameComparer.Compare(name, "AggregateFiles") == 0 ||
          NameComparer.Compare(name, "Aggregate Files") == 0
      )
        return true;
      if (NameComparer.Compare(name, "AllowFormula") == 0 ||
          NameComparer.Compare(name, "Allow Formula") == 0
      )
        return true;
      if (NameComparer.Compare(name, "AuthKey") == 0 ||
          NameComparer.Compare(name, "Auth Key") == 0
      )
        return true;
      if (NameComparer.Compare(name, "AuthScheme") == 0 ||
          NameComparer.Compare(name, "Auth Scheme") == 0
      )
        return true;
      if (NameComparer.Compare(name, "AuthToken") == 0 ||
          NameComparer.Compare(name, "Auth Token") == 0
      )
        return true;
      if (NameComparer.Compare(name, "AutoCache") == 0 ||
          NameComparer.Compare(name, "Auto Cache") == 0
      )
        return true;
      // Joined forms keep acronyms in capitals, as with AWSAccessKey here and KerberosKDC or
      // CallbackURL further down, while the field is named awsAccessKey. The joined form is the
      // setting's name, not the field's, and the two are matched separately.
      if (NameComparer.Compare(name, "AWSAccessKey") == 0 ||
          NameComparer.Compare(name, "AWS Access Key") == 0
      )
        return true;
      if (NameComparer.Compare(name, "AWSExternalId") == 0 ||
          NameComparer.Compare(name, "AWS External Id") == 0
      )
        return true;
      if (NameComparer.Compare(name, "AWSPrincipalARN") == 0 ||
          NameComparer.Compare(name, "AWS Principal ARN") == 0
      )
        return true;
      if (NameComparer.Compare(name, "AWSRegion") == 0 ||
          NameComparer.Compare(name, "AWS Region") == 0
      )
        return true;
      if (NameComparer.Compare(name, "AWSRoleARN") == 0 ||
          NameComparer.Compare(name, "AWS Role ARN") == 0
      )
        return true;
      if (NameComparer.Compare(name, "AWSSecretKey") == 0 ||
          NameComparer.Compare(name, "AWS Secret Key") == 0
      )
        return true;
      if (NameComparer.Compare(name, "AWSSessionToken") == 0 ||
          NameComparer.Compare(name, "AWS Session Token") == 0
      )
        return true;
      if (NameComparer.Compare(name, "AzureAccessKey") == 0 ||
          NameComparer.Compare(name, "Azure Access Key") == 0
      )
        return true;
      if (NameComparer.Compare(name, "AzureEnvironment") == 0 ||
          NameComparer.Compare(name, "Azure Environment") == 0
      )
        return true;
      if (NameComparer.Compare(name, "AzureSharedAccessSignature") == 0 ||
          NameComparer.Compare(name, "Azure Shared Access Signature") == 0
      )
        return true;
      if (NameComparer.Compare(name, "AzureStorageAccount") == 0 ||
          NameComparer.Compare(name, "Azure Storage Account") == 0
      )
        return true;
      if (NameComparer.Compare(name, "AzureTenant") == 0 ||
          NameComparer.Compare(name, "Azure Tenant") == 0
      )
        return true;
      if (NameComparer.Compare(name, "BatchSize") == 0 ||
          NameComparer.Compare(name, "Batch Size") == 0
      )
        return true;
      if (NameComparer.Compare(name, "BrowsableSchemas") == 0 ||
          NameComparer.Compare(name, "Browsable Schemas") == 0
      )
        return true;
      if (NameComparer.Compare(name, "BufferChanges") == 0 ||
          NameComparer.Compare(name, "Buffer Changes") == 0
      )
        return true;
      if (NameComparer.Compare(name, "CacheConnection") == 0 ||
          NameComparer.Compare(name, "Cache Connection") == 0
      )
        return true;
      if (NameComparer.Compare(name, "CacheLocation") == 0 ||
          NameComparer.Compare(name, "Cache Location") == 0
      )
        return true;
      if (NameComparer.Compare(name, "CacheMetadata") == 0 ||
          NameComparer.Compare(name, "Cache Metadata") == 0
      )
        return true;
      if (NameComparer.Compare(name, "CacheProvider") == 0 ||
          NameComparer.Compare(name, "Cache Provider") == 0
      )
        return true;
      if (NameComparer.Compare(name, "CacheTolerance") == 0 ||
          NameComparer.Compare(name, "Cache Tolerance") == 0
      )
        return true;
      if (NameComparer.Compare(name, "CallbackURL") == 0 ||
          NameComparer.Compare(name, "Callback URL") == 0
      )
        return true;
      // For one-word names such as Charset, the joined and spaced spellings are the same text, so
      // both operands make the same comparison. The same holds for Culture, Header, Location,
      // Logfile, Offline and the other single-word settings.
      if (NameComparer.Compare(name, "Charset") == 0 ||
          NameComparer.Compare(name, "Charset") == 0
      )
        return true;
      if (NameComparer.Compare(name, "ClientCulture") == 0 ||
          NameComparer.Compare(name, "Client Culture") == 0
      )
        return true;
      if (NameComparer.Compare(name, "ConnectionLifeTime") == 0 ||
          NameComparer.Compare(name, "Connection Life Time") == 0
      )
        return true;
      if (NameComparer.Compare(name, "ConnectionType") == 0 ||
          NameComparer.Compare(name, "Connection Type") == 0
      )
        return true;
      if (NameComparer.Compare(name, "CredentialsLocation") == 0 ||
          NameComparer.Compare(name, "Credentials Location") == 0
      )
        return true;
      if (NameComparer.Compare(name, "Culture") == 0 ||
          NameComparer.Compare(name, "Culture") == 0
      )
        return true;
      if (NameComparer.Compare(name, "CustomHeaders") == 0 ||
          NameComparer.Compare(name, "Custom Headers") == 0
      )
        return true;
      if (NameComparer.Compare(name, "CustomUrlParams") == 0 ||
          NameComparer.Compare(name, "Custom Url Params") == 0
      )
        return true;
      if (NameComparer.Compare(name, "DefineTables") == 0 ||
          NameComparer.Compare(name, "Define Tables") == 0
      )
        return true;
      if (NameComparer.Compare(name, "EmptyValueMode") == 0 ||
          NameComparer.Compare(name, "Empty Value Mode") == 0
      )
        return true;
      // The spaced form splits the joined name at every capital, giving "Enable Ole Db
      // Compatibility". A caller writing "Enable OleDb Compatibility" matches neither operand
      // unless NameComparer ignores spaces.
      if (NameComparer.Compare(name, "EnableOleDbCompatibility") == 0 ||
          NameComparer.Compare(name, "Enable Ole Db Compatibility") == 0
      )
        return true;
      if (NameComparer.Compare(name, "ExcelFile") == 0 ||
          NameComparer.Compare(name, "Excel File") == 0
      )
        return true;
      if (NameComparer.Compare(name, "FirewallPassword") == 0 ||
          NameComparer.Compare(name, "Firewall Password") == 0
      )
        return true;
      if (NameComparer.Compare(name, "FirewallPort") == 0 ||
          NameComparer.Compare(name, "Firewall Port") == 0
      )
        return true;
      if (NameComparer.Compare(name, "FirewallServer") == 0 ||
          NameComparer.Compare(name, "Firewall Server") == 0
      )
        return true;
      if (NameComparer.Compare(name, "FirewallType") == 0 ||
          NameComparer.Compare(name, "Firewall Type") == 0
      )
        return true;
      if (NameComparer.Compare(name, "FirewallUser") == 0 ||
          NameComparer.Compare(name, "Firewall User") == 0
      )
        return true;
      if (NameComparer.Compare(name, "FolderId") == 0 ||
          NameComparer.Compare(name, "Folder Id") == 0
      )
        return true;
      if (NameComparer.Compare(name, "GenerateSchemaFiles") == 0 ||
          NameComparer.Compare(name, "Generate Schema Files") == 0
      )
        return true;
      if (NameComparer.Compare(name, "HasCrossSheetReferences") == 0 ||
          NameComparer.Compare(name, "Has Cross Sheet References") == 0
      )
        return true;
      if (NameComparer.Compare(name, "Header") == 0 ||
          NameComparer.Compare(name, "Header") == 0
      )
        return true;
      if (NameComparer.Compare(name, "IgnoreCalcError") == 0 ||
          NameComparer.Compare(name, "Ignore Calc Error") == 0
      )
        return true;
      if (NameComparer.Compare(name, "IncludeCustomNames") == 0 ||
          NameComparer.Compare(name, "Include Custom Names") == 0
      )
        return true;
      if (NameComparer.Compare(name, "IncludeDropboxTeamResources") == 0 ||
          NameComparer.Compare(name, "Include Dropbox Team Resources") == 0
      )
        return true;
      if (NameComparer.Compare(name, "IncludeItemsFromAllDrives") == 0 ||
          NameComparer.Compare(name, "Include Items From All Drives") == 0
      )
        return true;
      if (NameComparer.Compare(name, "IncludeSubdirectories") == 0 ||
          NameComparer.Compare(name, "Include Subdirectories") == 0
      )
        return true;
      // "OAuth" is treated as one word in both spellings, InitiateOAuth and "Initiate OAuth", so
      // the spaced form is not a mechanical split at each capital letter.
      if (NameComparer.Compare(name, "InitiateOAuth") == 0 ||
          NameComparer.Compare(name, "Initiate OAuth") == 0
      )
        return true;
      if (NameComparer.Compare(name, "KerberosKDC") == 0 ||
          NameComparer.Compare(name, "Kerberos KDC") == 0
      )
        return true;
      if (NameComparer.Compare(name, "KerberosKeytabFile") == 0 ||
          NameComparer.Compare(name, "Kerberos Keytab File") == 0
      )
        return true;
      if (NameComparer.Compare(name, "KerberosRealm") == 0 ||
          NameComparer.Compare(name, "Kerberos Realm") == 0
      )
        return true;
      if (NameComparer.Compare(name, "KerberosServiceKDC") == 0 ||
          NameComparer.Compare(name, "Kerberos Service KDC") == 0
      )
        return true;
      if (NameComparer.Compare(name, "KerberosServiceRealm") == 0 ||
          NameComparer.Compare(name, "Kerberos Service Realm") == 0
      )
        return true;
      if (NameComparer.Compare(name, "KerberosSPN") == 0 ||
          NameComparer.Compare(name, "Kerberos SPN") == 0
      )
        return true;
      if (NameComparer.Compare(name, "KerberosTicketCache") == 0 ||
          NameComparer.Compare(name, "Kerberos Ticket Cache") == 0
      )
        return true;
      if (NameComparer.Compare(name, "Location") == 0 ||
          NameComparer.Compare(name, "Location") == 0
      )
        return true;
      if (NameComparer.Compare(name, "Logfile") == 0 ||
          NameComparer.Compare(name, "Logfile") == 0
      )
        return true;
      if (NameComparer.Compare(name, "LogModules") == 0 ||
          NameComparer.Compare(name, "Log Modules") == 0
      )
        return true;
      if (NameComparer.Compare(name, "MaxLogFileCount") == 0 ||
          NameComparer.Compare(name, "Max Log File Count") == 0
      )
        return true;
      if (NameComparer.Compare(name, "MaxLogFileSize") == 0 ||
          NameComparer.Compare(name, "Max Log File Size") == 0
      )
        return true;
      if (NameComparer.Compare(name, "MaxRows") == 0 ||
          NameComparer.Compare(name, "Max Rows") == 0
      )
        return true;
      if (NameComparer.Compare(name, "MetadataDiscoveryURI") == 0 ||
          NameComparer.Compare(name, "Metadata Discovery URI") == 0
      )
        return true;
      if (NameComparer.Compare(name, "MFASerialNumber") == 0 ||
          NameComparer.Compare(name, "MFA Serial Number") == 0
      )
        return true;
      if (NameComparer.Compare(name, "MFAToken") == 0 ||
          NameComparer.Compare(name, "MFA Token") == 0
      )
        return true;
      if (NameComparer.Compare(name, "NullValueMode") == 0 ||
          NameComparer.Compare(name, "Null Value Mode") == 0
      )
        return true;
      if (NameComparer.Compare(name, "NullValues") == 0 ||
          NameComparer.Compare(name, "Null Values") == 0
      )
        return true;
      if (NameComparer.Compare(name, "OAuthAccessToken") == 0 ||
          NameComparer.Compare(name, "OAuth Access Token") == 0
      )
        return true;
      if (NameComparer.Compare(name, "OAuthAccessTokenSecret") == 0 ||
          NameComparer.Compare(name, "OAuth Access Token Secret") == 0
      )
        return true;
      if (NameComparer.Compare(name, "OAuthAccessTokenURL") == 0 ||
          NameComparer.Compare(name, "OAuth Access Token URL") == 0
      )
        return true;
      if (NameComparer.Compare(name, "OAuthAuthorizationURL") == 0 ||
          NameComparer.Compare(name, "OAuth Authorization URL") == 0
      )
        return true;
      if (NameComparer.Compare(name, "OAuthClientId") == 0 ||
          NameComparer.Compare(name, "OAuth Client Id") == 0
      )
        return true;
      if (NameComparer.Compare(name, "OAuthClientSecret") == 0 ||
          NameComparer.Compare(name, "OAuth Client Secret") == 0
      )
        return true;
      if (NameComparer.Compare(name, "OAuthExpiresIn") == 0 ||
          NameComparer.Compare(name, "OAuth Expires In") == 0
      )
        return true;
      if (NameComparer.Compare(name, "OAuthGrantType") == 0 ||
          NameComparer.Compare(name, "OAuth Grant Type") == 0
      )
        return true;
      if (NameComparer.Compare(name, "OAuthIncludeCallbackURL") == 0 ||
          NameComparer.Compare(name, "OAuth Include Callback URL") == 0
      )
        return true;
      if (NameComparer.Compare(name, "OAuthJWTCert") == 0 ||
          NameComparer.Compare(name, "OAuth JWT Cert") == 0
      )
        return true;
      if (NameComparer.Compare(name, "OAuthJWTCertPassword") == 0 ||
          NameComparer.Compare(name, "OAuth JWT Cert Password") == 0
      )
        return true;
      if (NameComparer.Compare(name, "OAuthJWTCertSubject") == 0 ||
          NameComparer.Compare(name, "OAuth JWT Cert Subject") == 0
      )
        return true;
      if (NameComparer.Compare(name, "OAuthJWTCertType") == 0 ||
          NameComparer.Compare(name, "OAuth JWT Cert Type") == 0
      )
        return true;
      if (NameComparer.Compare(name, "OAuthJWTIssuer") == 0 ||
          NameComparer.Compare(name, "OAuth JWT Issuer") == 0
      )
        return true;
      if (NameComparer.Compare(name, "OAuthJWTSubject") == 0 ||
          NameComparer.Compare(name, "OAuth JWT Subject") == 0
      )
        return true;
      if (NameComparer.Compare(name, "OAuthParams") == 0 ||
          NameComparer.Compare(name, "OAuth Params") == 0
      )
        return true;
      if (NameComparer.Compare(name, "OAuthPasswordGrantMode") == 0 ||
          NameComparer.Compare(name, "OAuth Password Grant Mode") == 0
      )
        return true;
      if (NameComparer.Compare(name, "OAuthRefreshToken") == 0 ||
          NameComparer.Compare(name, "OAuth Refresh Token") == 0
      )
        return true;
      if (NameComparer.Compare(name, "OAuthRefreshTokenURL") == 0 ||
          NameComparer.Compare(name, "OAuth Refresh Token URL") == 0
      )
        return true;
      if (NameComparer.Compare(name, "OAuthRequestTokenURL") == 0 ||
          NameComparer.Compare(name, "OAuth Request Token URL") == 0
      )
        return true;
      if (NameComparer.Compare(name, "OAuthSettingsLocation") == 0 ||
          NameComparer.Compare(name, "OAuth Settings Location") == 0
      )
        return true;
      if (NameComparer.Compare(name, "OAuthTokenTimestamp") == 0 ||
          NameComparer.Compare(name, "OAuth Token Timestamp") == 0
      )
        return true;
      if (NameComparer.Compare(name, "OAuthVerifier") == 0 ||
          NameComparer.Compare(name, "OAuth Verifier") == 0
      )
        return true;
      if (NameComparer.Compare(name, "OAuthVersion") == 0 ||
          NameComparer.Compare(name, "OAuth Version") == 0
      )
        return true;
      if (NameComparer.Compare(name, "Offline") == 0 ||
          NameComparer.Compare(name, "Offline") == 0
      )
        return true;
      if (NameComparer.Compare(name, "OracleNamespace") == 0 ||
          NameComparer.Compare(name, "Oracle Namespace") == 0
      )
        return true;
      if (NameComparer.Compare(name, "Orientation") == 0 ||
          NameComparer.Compare(name, "Orientation") == 0
      )
        return true;
      if (NameComparer.Compare(name, "Other") == 0 ||
          NameComparer.Compare(name, "Other") == 0
      )
        return true;
      if (NameComparer.Compare(name, "Password") == 0 ||
          NameComparer.Compare(name, "Password") == 0
      )
        return true;
      // The four pool settings are recognised by name only. Whether their stored values agree with
      // each other, such as a minimum above a maximum, is not this method's concern.
      if (NameComparer.Compare(name, "PoolIdleTimeout") == 0 ||
          NameComparer.Compare(name, "Pool Idle Timeout") == 0
      )
        return true;
      if (NameComparer.Compare(name, "PoolMaxSize") == 0 ||
          NameComparer.Compare(name, "Pool Max Size") == 0
      )
        return true;
      if (NameComparer.Compare(name, "PoolMinSize") == 0 ||
          NameComparer.Compare(name, "Pool Min Size") == 0
      )
        return true;
      if (NameComparer.Compare(name, "PoolWaitTime") == 0 ||
          NameComparer.Compare(name, "Pool Wait Time") == 0
      )
        return true;
      if (NameComparer.Compare(name, "ProjectId") == 0 ||
          NameComparer.Compare(name, "Project Id") == 0
      )
        return true;
      if (NameComparer.Compare(name, "ProxyAuthScheme") == 0 ||
          NameComparer.Compare(name, "Proxy Auth Scheme") == 0
      )
        return true;
      if (NameComparer.Compare(name, "ProxyAutoDetect") == 0 ||
          NameComparer.Compare(name, "Proxy Auto Detect") == 0
      )
        return true;
      if (NameComparer.Compare(name, "ProxyExceptions") == 0 ||
          NameComparer.Compare(name, "Proxy Exceptions") == 0
      )
        return true;
      if (NameComparer.Compare(name, "ProxyPassword") == 0 ||
          NameComparer.Compare(name, "Proxy Password") == 0
      )
        return true;
      if (NameComparer.Compare(name, "ProxyPort") == 0 ||
          NameComparer.Compare(name, "Proxy Port") == 0
      )
        return true;
      if (NameComparer.Compare(name, "ProxyServer") == 0 ||
          NameComparer.Compare(name, "Proxy Server") == 0
      )
        return true;
      if (NameComparer.Compare(name, "ProxySSLType") == 0 ||
          NameComparer.Compare(name, "Proxy SSL Type") == 0
      )
        return true;
      if (NameComparer.Compare(name, "ProxyUser") == 0 ||
          NameComparer.Compare(name, "Proxy User") == 0
      )
        return true;
      if (NameComparer.Compare(name, "PseudoColumns") == 0 ||
          NameComparer.Compare(name, "Pseudo Columns") == 0
      )
        return true;
      // Readonly is one word in both spellings, although the field is readOnly. Here the joined
      // and spaced operands are the same text, as with the other single-word names.
      if (NameComparer.Compare(name, "Readonly") == 0 ||
          NameComparer.Compare(name, "Readonly") == 0
      )
        return true;
      if (NameComparer.Compare(name, "Recalculate") == 0 ||
          NameComparer.Compare(name, "Recalculate") == 0
      )
        return true;
      if (NameComparer.Compare(name, "Region") == 0 ||
          NameComparer.Compare(name, "Region") == 0
      )
        return true;
      if (NameComparer.Compare(name, "RowScanDepth") == 0 ||
          NameComparer.Compare(name, "Row Scan Depth") == 0
      )
        return true;
      if (NameComparer.Compare(name, "RTK") == 0 ||
          NameComparer.Compare(name, "RTK") == 0
      )
        return true;
      if (NameComparer.Compare(name, "Scope") == 0 ||
          NameComparer.Compare(name, "Scope") == 0
      )
        return true;
      if (NameComparer.Compare(name, "SecretKey") == 0 ||
          NameComparer.Compare(name, "Secret Key") == 0
      )
        return true;
      if (NameComparer.Compare(name, "SharePointEdition") == 0 ||
          NameComparer.Compare(name, "Share Point Edition") == 0
      )
        return true;
      if (NameComparer.Compare(name, "ShowEmptyRows") == 0 ||
          NameComparer.Compare(name, "Show Empty Rows") == 0
      )
        return true;
      if (NameComparer.Compare(name, "SkipTop") == 0 ||
          NameComparer.Compare(name, "Skip Top") == 0
      )
        return true;
      if (NameComparer.Compare(name, "SSHAuthMode") == 0 ||
          NameComparer.Compare(name, "SSH Auth Mode") == 0
      )
        return true;
      if (NameComparer.Compare(name, "SSHClientCert") == 0 ||
          NameComparer.Compare(name, "SSH Client Cert") == 0
      )
        return true;
      if (NameComparer.Compare(name, "SSHClientCertPassword") == 0 ||
          NameComparer.Compare(name, "SSH Client Cert Password") == 0
      )
        return true;
      if (NameComparer.Compare(name, "SSHClientCertSubject") == 0 ||
          NameComparer.Compare(name, "SSH Client Cert Subject") == 0
      )
        return true;
      if (NameComparer.Compare(name, "SSHClientCertType") == 0 ||
          NameComparer.Compare(name, "SSH Client Cert Type") == 0
      )
        return true;
      if (NameComparer.Compare(name, "SSHPassword") == 0 ||
          NameComparer.Compare(name, "SSH Password") == 0
      )
        return true;
      if (NameComparer.Compare(name, "SSHUser") == 0 ||
          NameComparer.Compare(name, "SSH User") == 0
      )
        return true;
      if (NameComparer.Compare(name, "SSLClientCert") == 0 ||
          NameComparer.Compare(name, "SSL Client Cert") == 0
      )
        return true;
      if (NameComparer.Compare(name, "SSLClientCertPassword") == 0 ||
          NameComparer.Compare(name, "SSL Client Cert Password") == 0
      )
        return true;
      if (NameComparer.Compare(name, "SSLClientCertSubject") == 0 ||
          NameComparer.Compare(name, "SSL Client Cert Subject") == 0
      )
        return true;
      if (NameComparer.Compare(name, "SSLClientCertType") == 0 ||
          NameComparer.Compare(name, "SSL Client Cert Type") == 0
      )
        return true;
      if (NameComparer.Compare(name, "SSLMode") == 0 ||
          NameComparer.Compare(name, "SSL Mode") == 0
      )
        return true;
      if (NameComparer.Compare(name, "SSLServerCert") == 0 ||
          NameComparer.Compare(name, "SSL Server Cert") == 0
      )
        return true;
      // The joined form ends in "Url" here but in "URL" for the login setting on the next branch.
      // Each spelling is matched only as written, so how a caller's casing is treated is left to
      // NameComparer.
      if (NameComparer.Compare(name, "SSOExchangeUrl") == 0 ||
          NameComparer.Compare(name, "SSO Exchange Url") == 0
      )
        return true;
      // Upper-case "URL" here, in both forms. GetCanonicalSettingName returns the same casing for
      // this setting.
      if (NameComparer.Compare(name, "SSOLoginURL") == 0 ||
          NameComparer.Compare(name, "SSO Login URL") == 0
      )
        return true;
      if (NameComparer.Compare(name, "SSOProperties") == 0 ||
          NameComparer.Compare(name, "SSO Properties") == 0
      )
        return true;
      if (NameComparer.Compare(name, "StorageBaseURL") == 0 ||
          NameComparer.Compare(name, "Storage Base URL") == 0
      )
        return true;
      if (NameComparer.Compare(name, "Tables") == 0 ||
          NameComparer.Compare(name, "Tables") == 0
      )
        return true;
      if (NameComparer.Compare(name, "TemporaryTokenDuration") == 0 ||
          NameComparer.Compare(name, "Temporary Token Duration") == 0
      )
        return true;
      if (NameComparer.Compare(name, "Timeout") == 0 ||
          NameComparer.Compare(name, "Timeout") == 0
      )
        return true;
      if (NameComparer.Compare(name, "TypeDetectionScheme") == 0 ||
          NameComparer.Compare(name, "Type Detection Scheme") == 0
      )
        return true;
      if (NameComparer.Compare(name, "URI") == 0 ||
          NameComparer.Compare(name, "URI") == 0
      )
        return true;
      if (NameComparer.Compare(name, "UseConnectionPooling") == 0 ||
          NameComparer.Compare(name, "Use Connection Pooling") == 0
      )
        return true;
      if (NameComparer.Compare(name, "UseFastInsert") == 0 ||
          NameComparer.Compare(name, "Use Fast Insert") == 0
      )
        return true;
      if (NameComparer.Compare(name, "UseLakeFormation") == 0 ||
          NameComparer.Compare(name, "Use Lake Formation") == 0
      )
        return true;
      if (NameComparer.Compare(name, "User") == 0 ||
          NameComparer.Compare(name, "User") == 0
      )
        return true;
      if (NameComparer.Compare(name, "UserDefinedViews") == 0 ||
          NameComparer.Compare(name, "User Defined Views") == 0
      )
        return true;
      if (NameComparer.Compare(name, "UseVirtualHosting") == 0 ||
          NameComparer.Compare(name, "Use Virtual Hosting") == 0
      )
        return true;
      if (NameComparer.Compare(name, "Verbosity") == 0 ||
          NameComparer.Compare(name, "Verbosity") == 0
      )
        return true;
      if (NameComparer.Compare(name, "Views") == 0 ||
          NameComparer.Compare(name, "Views") == 0
      )
        return true;
      // Reached for a misspelled name or one outside this set, after every pair of comparisons has
      // failed.
      return false;
    }

    /// <summary>
    /// Looks up a setting by its lowercase joined key and hands back the field's current value as
    /// object: a string for text settings, a boxed bool or int otherwise. A caller has to cast or
    /// convert according to the setting's kind. It returns true at the first matching branch and
    /// false when none match, and it never changes any field.
    /// </summary>
    public override bool TryReadSetting(string name, out object value) {
      // An out parameter must be assigned on every path before the method returns, so null is
      // stored first. An unknown name therefore gives false with value still null, and a caller
      // should check the result before using value.
      value = null;
      // Keys here are all-lowercase joined names such as "accesskey", unlike the spaced names
      // GetSettingNames returns. Passing "Access Key" relies on NameComparer treating the two as
      // equal, because this method neither strips spaces nor folds case itself.
      if (NameComparer.Compare(name, "accesskey") == 0) {
        value = accessKey;
        return true;
      }
      if (NameComparer.Compare(name, "aggregatefiles") == 0) {
        // Assigning a bool field to the object parameter boxes it, so value holds a copy. Changing
        // the field afterwards does not alter the boxed value already handed out.
        value = this.aggregateFiles;
        return true;
      }
      if (NameComparer.Compare(name, "allowformula") == 0) {
        value = this.allowFormula;
        return true;
      }
      if (NameComparer.Compare(name, "authkey") == 0) {
        value = authKey;
        return true;
      }
      if (NameComparer.Compare(name, "authscheme") == 0) {
        value = authScheme;
        return true;
      }
      if (NameComparer.Compare(name, "authtoken") == 0) {
        value = authToken;
        return true;
      }
      if (NameComparer.Compare(name, "autocache") == 0) {
        value = autoCache;
        return true;
      }
      if (NameComparer.Compare(name, "awsaccesskey") == 0) {
        value = this.awsAccessKey;
        return true;
      }
      if (NameComparer.Compare(name, "awsexternalid") == 0) {
        value = awsExternalId;
        return true;
      }
      if (NameComparer.Compare(name, "awsprincipalarn") == 0) {
        value = awsPrincipalArn;
        return true;
      }
      if (NameComparer.Compare(name, "awsregion") == 0) {
        // Text settings come back as the string instance held in the field. After a reset this one
        // returns its upper-case default unchanged.
        value = awsRegion;
        return true;
      }
      if (NameComparer.Compare(name, "awsrolearn") == 0) {
        value = awsRoleArn;
        return true;
      }
      if (NameComparer.Compare(name, "awssecretkey") == 0) {
        value = awsSecretKey;
        return true;
      }
      if (NameComparer.Compare(name, "awssessiontoken") == 0) {
        value = awsSessionToken;
        return true;
      }
      if (NameComparer.Compare(name, "azureaccesskey") == 0) {
        value = azureAccessKey;
        return true;
      }
      if (NameComparer.Compare(name, "azureenvironment") == 0) {
        value = azureEnvironment;
        return true;
      }
      if (NameComparer.Compare(name, "azuresharedaccesssignature") == 0) {
        value = this.azureSharedAccessSignature;
        return true;
      }
      if (NameComparer.Compare(name, "azurestorageaccount") == 0) {
        value = azureStorageAccount;
        return true;
      }
      if (NameComparer.Compare(name, "azuretenant") == 0) {
        value = azureTenant;
        return true;
      }
      if (NameComparer.Compare(name, "batchsize") == 0) {
        // The int comes back boxed. Unboxing must use its exact type, so (int)value works, while
        // (long)value throws InvalidCastException and Convert.ToInt64(value) is needed instead.
        value = this.batchSize;
        return true;
      }
      if (NameComparer.Compare(name, "browsableschemas") == 0) {
        value = browsableSchemas;
        return true;
      }
      if (NameComparer.Compare(name, "bufferchanges") == 0) {
        value = bufferChanges;
        return true;
      }
      if (NameComparer.Compare(name, "cacheconnection") == 0) {
        value = cacheConnection;
        return true;
      }
      if (NameComparer.Compare(name, "cachelocation") == 0) {
        value = this.cacheLocation;
        return true;
      }
      if (NameComparer.Compare(name, "cachemetadata") == 0) {
        value = cacheMetadata;
        return true;
      }
      if (NameComparer.Compare(name, "cacheprovider") == 0) {
        value = cacheProvider;
        return true;
      }
      if (NameComparer.Compare(name, "cachetolerance") == 0) {
        value = cacheTolerance;
        return true;
      }
      if (NameComparer.Compare(name, "callbackurl") == 0) {
        value = callbackUrl;
        return true;
      }
      if (NameComparer.Compare(name, "charset") == 0) {
        value = charset;
        return true;
      }
      if (NameComparer.Compare(name, "clientculture") == 0) {
        value = clientCulture;
        return true;
      }
      if (NameComparer.Compare(name, "connectionlifetime") == 0) {
        // connectionLifeTime is a boxed int that starts at 0, the same kind as batchSize. A caller
        // converting it to text gets "0" after a reset.
        value = connectionLifeTime;
        return true;
      }
      if (NameComparer.Compare(name, "connectiontype") == 0) {
        value = connectionType;
        return true;
      }
      if (NameComparer.Compare(name, "credentialslocation") == 0) {
        value = credentialsLocation;
        return true;
      }
      if (NameComparer.Compare(name, "culture") == 0) {
        value = culture;
        return true;
      }
      if (NameComparer.Compare(name, "customheaders") == 0) {
        value = customHeaders;
        return true;
      }
      if (NameComparer.Compare(name, "customurlparams") == 0) {
        value = customUrlParams;
        return true;
      }
      if (NameComparer.Compare(name, "definetables") == 0) {
        value = defineTables;
        return true;
      }
      if (NameComparer.Compare(name, "emptyvaluemode") == 0) {
        value = emptyValueMode;
        return true;
      }
      if (NameComparer.Compare(name, "enableoledbcompatibility") == 0) {
        value = enableOleDbCompatibility;
        return true;
      }
      if (NameComparer.Compare(name, "excelfile") == 0) {
        value = excelFile;
        return true;
      }
      if (NameComparer.Compare(name, "firewallpassword") == 0) {
        value = firewallPassword;
        return true;
      }
      if (NameComparer.Compare(name, "firewallport") == 0) {
        value = firewallPort;
        return true;
      }
      if (NameComparer.Compare(name, "firewallserver") == 0) {
        value = firewallServer;
        return true;
      }
      if (NameComparer.Compare(name, "firewalltype") == 0) {
        value = firewallType;
        return true;
      }
      if (NameComparer.Compare(name, "firewalluser") == 0) {
        value = firewallUser;
        return true;
      }
      if (NameComparer.Compare(name, "folderid") == 0) {
        value = folderId;
        return true;
      }
      if (NameComparer.Compare(name, "generateschemafiles") == 0) {
        value = generateSchemaFiles;
        return true;
      }
      if (NameComparer.Compare(name, "hascrosssheetreferences") == 0) {
        value = hasCrossSheetReferences;
        return true;
      }
      if (NameComparer.Compare(name, "header") == 0) {
        // header is returned as a string ("true" after a reset, or "True" if set from a bool), so
        // (bool)value throws InvalidCastException. Convert.ToBoolean(value) or bool.Parse accepts
        // either spelling.
        value = header;
        return true;
      }
      if (NameComparer.Compare(name, "ignorecalcerror") == 0) {
        value = ignoreCalcError;
        return true;
      }
      if (NameComparer.Compare(name, "includecustomnames") == 0) {
        value = includeCustomNames;
        return true;
      }
      if (NameComparer.Compare(name, "includedropboxteamresources") == 0) {
        value = this.includeDropboxTeamResources;
        return true;
      }
      if (NameComparer.Compare(name, "includeitemsfromalldrives") == 0) {
        value = includeItemsFromAllDrives;
        return true;
      }
      if (NameComparer.Compare(name, "includesubdirectories") == 0) {
        value = this.includeSubdirectories;
        return true;
      }
      if (NameComparer.Compare(name, "initiateoauth") == 0) {
        value = initiateOAuth;
        return true;
      }
      if (NameComparer.Compare(name, "kerberoskdc") == 0) {
        value = kerberosKdc;
        return true;
      }
      if (NameComparer.Compare(name, "kerberoskeytabfile") == 0) {
        value = kerberosKeytabFile;
        return true;
      }
      if (NameComparer.Compare(name, "kerberosrealm") == 0) {
        value = kerberosRealm;
        return true;
      }
      if (NameComparer.Compare(name, "kerberosservicekdc") == 0) {
        value = kerberosServiceKdc;
        return true;
      }
      if (NameComparer.Compare(name, "kerberosservicerealm") == 0) {
        value = kerberosServiceRealm;
        return true;
      }
      if (NameComparer.Compare(name, "kerberosspn") == 0) {
        value = kerberosSpn;
        return true;
      }
      if (NameComparer.Compare(name, "kerberosticketcache") == 0) {
        value = kerberosTicketCache;
        return true;
      }
      if (NameComparer.Compare(name, "location") == 0) {
        value = location;
        return true;
      }
      if (NameComparer.Compare(name, "logfile") == 0) {
        value = logfile;
        return true;
      }
      if (NameComparer.Compare(name, "logmodules") == 0) {
        value = logModules;
        return true;
      }
      if (NameComparer.Compare(name, "maxlogfilecount") == 0) {
        // After a reset this returns a boxed -1. Any negative value set later comes back
        // unchanged, since TrySetSetting does not clamp it.
        value = maxLogFileCount;
        return true;
      }
      if (NameComparer.Compare(name, "maxlogfilesize") == 0) {
        // Returns text with its unit suffix, such as "100MB", not a number. A caller wanting a
        // size must parse the suffix itself.
        value = maxLogFileSize;
        return true;
      }
      if (NameComparer.Compare(name, "maxrows") == 0) {
        value = maxRows;
        return true;
      }
      if (NameComparer.Compare(name, "metadatadiscoveryuri") == 0) {
        value = metadataDiscoveryUri;
        return true;
      }
      if (NameComparer.Compare(name, "mfaserialnumber") == 0) {
        value = mfaSerialNumber;
        return true;
      }
      if (NameComparer.Compare(name, "mfatoken") == 0) {
        value = mfaToken;
        return true;
      }
      if (NameComparer.Compare(name, "nullvaluemode") == 0) {
        value = nullValueMode;
        return true;
      }
      if (NameComparer.Compare(name, "nullvalues") == 0) {
        value = this.nullValues;
        return true;
      }
      if (NameComparer.Compare(name, "oauthaccesstoken") == 0) {
        value = oauthAccessToken;
        return true;
      }
      if (NameComparer.Compare(name, "oauthaccesstokensecret") == 0) {
        value = this.oauthAccessTokenSecret;
        return true;
      }
      if (NameComparer.Compare(name, "oauthaccesstokenurl") == 0) {
        value = this.oauthAccessTokenUrl;
        return true;
      }
      if (NameComparer.Compare(name, "oauthauthorizationurl") == 0) {
        value = this.oauthAuthorizationUrl;
        return true;
      }
      if (NameComparer.Compare(name, "oauthclientid") == 0) {
        value = oauthClientId;
        return true;
      }
      if (NameComparer.Compare(name, "oauthclientsecret") == 0) {
        value = this.oauthClientSecret;
        return true;
      }
      if (NameComparer.Compare(name, "oauthexpiresin") == 0) {
        value = oauthExpiresIn;
        return true;
      }
      if (NameComparer.Compare(name, "oauthgranttype") == 0) {
        value = oauthGrantType;
        return true;
      }
      if (NameComparer.Compare(name, "oauthincludecallbackurl") == 0) {
        value = oauthIncludeCallbackUrl;
        return true;
      }
      if (NameComparer.Compare(name, "oauthjwtcert") == 0) {
        value = oauthJwtCert;
        return true;
      }
      if (NameComparer.Compare(name, "oauthjwtcertpassword") == 0) {
        value = this.oauthJwtCertPassword;
        return true;
      }
      if (NameComparer.Compare(name, "oauthjwtcertsubject") == 0) {
        value = this.oauthJwtCertSubject;
        return true;
      }
      if (NameComparer.Compare(name, "oauthjwtcerttype") == 0) {
        value = oauthJwtCertType;
        return true;
      }
      if (NameComparer.Compare(name, "oauthjwtissuer") == 0) {
        value = oauthJwtIssuer;
        return true;
      }
      if (NameComparer.Compare(name, "oauthjwtsubject") == 0) {
        value = this.oauthJwtSubject;
        return true;
      }
      if (NameComparer.Compare(name, "oauthparams") == 0) {
        value = oauthParams;
        return true;
      }
      if (NameComparer.Compare(name, "oauthpasswordgrantmode") == 0) {
        value = this.oauthPasswordGrantMode;
        return true;
      }
      if (NameComparer.Compare(name, "oauthrefreshtoken") == 0) {
        value = oauthRefreshToken;
        return true;
      }
      if (NameComparer.Compare(name, "oauthrefreshtokenurl") == 0) {
        value = this.oauthRefreshTokenUrl;
        return true;
      }
      if (NameComparer.Compare(name, "oauthrequesttokenurl") == 0) {
        value = this.oauthRequestTokenUrl;
        return true;
      }
      if (NameComparer.Compare(name, "oauthsettingslocation") == 0) {
        value = this.oauthSettingsLocation;
        return true;
      }
      if (NameComparer.Compare(name, "oauthtokentimestamp") == 0) {
        value = this.oauthTokenTimestamp;
        return true;
      }
      if (NameComparer.Compare(name, "oauthverifier") == 0) {
        value = oauthVerifier;
        return true;
      }
      if (NameComparer.Compare(name, "oauthversion") == 0) {
        // The version comes back as text such as "2.0". Comparing it numerically needs a parse,
        // and a value set from a double may read "2".
        value = oauthVersion;
        return true;
      }
      if (NameComparer.Compare(name, "offline") == 0) {
        value = offline;
        return true;
      }
      if (NameComparer.Compare(name, "oraclenamespace") == 0) {
        value = oracleNamespace;
        return true;
      }
      if (NameComparer.Compare(name, "orientation") == 0) {
        value = orientation;
        return true;
      }
      if (NameComparer.Compare(name, "other") == 0) {
        value = other;
        return true;
      }
      if (NameComparer.Compare(name, "password") == 0) {
        value = password;
        return true;
      }
      if (NameComparer.Compare(name, "poolidletimeout") == 0) {
        value = poolIdleTimeout;
        return true;
      }
      if (NameComparer.Compare(name, "poolmaxsize") == 0) {
        // poolMaxSize comes back as a boxed int on its own. A caller checking it against
        // poolMinSize has to read both keys and compare them.
        value = poolMaxSize;
        return true;
      }
      if (NameComparer.Compare(name, "poolminsize") == 0) {
        value = poolMinSize;
        return true;
      }
      if (NameComparer.Compare(name, "poolwaittime") == 0) {
        value = poolWaitTime;
        return true;
      }
      if (NameComparer.Compare(name, "projectid") == 0) {
        value = projectId;
        return true;
      }
      if (NameComparer.Compare(name, "proxyauthscheme") == 0) {
        value = proxyAuthScheme;
        return true;
      }
      if (NameComparer.Compare(name, "proxyautodetect") == 0) {
        value = this.proxyAutoDetect;
        return true;
      }
      if (NameComparer.Compare(name, "proxyexceptions") == 0) {
        value = proxyExceptions;
        return true;
      }
      if (NameComparer.Compare(name, "proxypassword") == 0) {
        value = proxyPassword;
        return true;
      }
      if (NameComparer.Compare(name, "proxyport") == 0) {
        value = proxyPort;
        return true;
      }
      if (NameComparer.Compare(name, "proxyserver") == 0) {
        value = proxyServer;
        return true;
      }
      if (NameComparer.Compare(name, "proxyssltype") == 0) {
        value = proxySslType;
        return true;
      }
      if (NameComparer.Compare(name, "proxyuser") == 0) {
        value = proxyUser;
        return true;
      }
      if (NameComparer.Compare(name, "pseudocolumns") == 0) {
        value = pseudoColumns;
        return true;
      }
      if (NameComparer.Compare(name, "readonly") == 0) {
        // The key "readonly" maps to the field readOnly. The two differ only in case, but the key
        // must match NameComparer's view of "readonly" to reach this branch.
        value = this.readOnly;
        return true;
      }
      if (NameComparer.Compare(name, "recalculate") == 0) {
        value = this.recalculate;
        return true;
      }
      if (NameComparer.Compare(name, "region") == 0) {
        value = region;
        return true;
      }
      if (NameComparer.Compare(name, "rowscandepth") == 0) {
        value = rowScanDepth;
        return true;
      }
      if (NameComparer.Compare(name, "rtk") == 0) {
        value = rtk;
        return true;
      }
      if (NameComparer.Compare(name, "scope") == 0) {
        value = scope;
        return true;
      }
      if (NameComparer.Compare(name, "secretkey") == 0) {
        value = secretKey;
        return true;
      }
      if (NameComparer.Compare(name, "sharepointedition") == 0) {
        value = sharePointEdition;
        return true;
      }
      if (NameComparer.Compare(name, "showemptyrows") == 0) {
        value = showEmptyRows;
        return true;
      }
      if (NameComparer.Compare(name, "skiptop") == 0) {
        value = skipTop;
        return true;
      }
      if (NameComparer.Compare(name, "sshauthmode") == 0) {
        value = sshAuthMode;
        return true;
      }
      if (NameComparer.Compare(name, "sshclientcert") == 0) {
        value = sshClientCert;
        return true;
      }
      if (NameComparer.Compare(name, "sshclientcertpassword") == 0) {
        value = sshClientCertPassword;
        return true;
      }
      if (NameComparer.Compare(name, "sshclientcertsubject") == 0) {
        value = sshClientCertSubject;
        return true;
      }
      if (NameComparer.Compare(name, "sshclientcerttype") == 0) {
        value = sshClientCertType;
        return true;
      }
      if (NameComparer.Compare(name, "sshpassword") == 0) {
        value = sshPassword;
        return true;
      }
      if (NameComparer.Compare(name, "sshuser") == 0) {
        value = sshUser;
        return true;
      }
      if (NameComparer.Compare(name, "sslclientcert") == 0) {
        value = sslClientCert;
        return true;
      }
      if (NameComparer.Compare(name, "sslclientcertpassword") == 0) {
        value = sslClientCertPassword;
        return true;
      }
      if (NameComparer.Compare(name, "sslclientcertsubject") == 0) {
        value = sslClientCertSubject;
        return true;
      }
      if (NameComparer.Compare(name, "sslclientcerttype") == 0) {
        value = sslClientCertType;
        return true;
      }
      if (NameComparer.Compare(name, "sslmode") == 0) {
        value = this.sslMode;
        return true;
      }
      if (NameComparer.Compare(name, "sslservercert") == 0) {
        value = sslServerCert;
        return true;
      }
      if (NameComparer.Compare(name, "ssoexchangeurl") == 0) {
        value = this.ssoExchangeUrl;
        return true;
      }
      if (NameComparer.Compare(name, "ssologinurl") == 0) {
        value = this.ssoLoginUrl;
        return true;
      }
      if (NameComparer.Compare(name, "ssoproperties") == 0) {
        value = this.ssoProperties;
        return true;
      }
      if (NameComparer.Compare(name, "storagebaseurl") == 0) {
        value = storageBaseUrl;
        return true;
      }
      if (NameComparer.Compare(name, "tables") == 0) {
        value = this.tables;
        return true;
      }
      if (NameComparer.Compare(name, "temporarytokenduration") == 0) {
        // Returns a string of digits, not an int, so (int)value throws InvalidCastException.
        // int.Parse or Convert.ToInt32 turns "3600" into 3600.
        value = temporaryTokenDuration;
        return true;
      }
      if (NameComparer.Compare(name, "timeout") == 0) {
        // timeout, unlike the duration just above, comes back as a boxed int, so the two time-like
        // settings need different handling by a caller.
        value = timeout;
        return true;
      }
      if (NameComparer.Compare(name, "typedetectionscheme") == 0) {
        value = typeDetectionScheme;
        return true;
      }
      if (NameComparer.Compare(name, "uri") == 0) {
        value = uri;
        return true;
      }
      if (NameComparer.Compare(name, "useconnectionpooling") == 0) {
        value = useConnectionPooling;
        return true;
      }
      if (NameComparer.Compare(name, "usefastinsert") == 0) {
        value = useFastInsert;
        return true;
      }
      if (NameComparer.Compare(name, "uselakeformation") == 0) {
        value = useLakeFormation;
        return true;
      }
      if (NameComparer.Compare(name, "user") == 0) {
        value = this.user;
        return true;
      }
      if (NameComparer.Compare(name, "userdefinedviews") == 0) {
        value = this.userDefinedViews;
        return true;
      }
      if (NameComparer.Compare(name, "usevirtualhosting") == 0) {
        value = useVirtualHosting;
        return true;
      }
      if (NameComparer.Compare(name, "verbosity") == 0) {
        // verbosity comes back as a string such as "1", not an int, matching the Convert.ToString
        // used when it is set.
        value = verbosity;
        return true;
      }
      if (NameComparer.Compare(name, "views") == 0) {
        value = views;
        return true;
      }
      // Reached only when no key matched. value is still the null assigned at the top, and the
      // return tells the caller not to use it.
      return false;
    }

    /// <summary>
    /// Stores a new value for one setting, found by its lowercase joined key, converting the object
    /// with System.Convert according to the field's kind: ToString for text, ToBoolean for flags,
    /// ToInt32 for numbers. An unknown name returns false and changes nothing. A value that cannot
    /// be converted makes Convert throw (FormatException, InvalidCastException or
    /// OverflowException) before the assignment, so the field keeps its old value and the caller
    /// gets an exception, not false. No range, list or cross-setting check is made.
    /// </summary>
    public override bool TrySetSetting(string name, object value) {
      if (NameComparer.Compare(name, "accesskey") == 0) {
        // Convert.ToString turns a null argument into the empty string, so
        // TrySetSetting("accesskey", null) leaves accessKey as "" rather than null. That keeps the
        // later ToString() call in CollectSettings from failing on this field.
        accessKey = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "aggregatefiles") == 0) {
        // Convert.ToBoolean accepts a bool, a number (0 is false, anything else true) or the
        // strings "True"/"False" in any case with surrounding white space, and null gives false.
        // Other text such as "yes" or "1" throws FormatException, leaving aggregateFiles as it
        // was.
        this.aggregateFiles = Convert.ToBoolean(value);
        return true;
      }
      if (NameComparer.Compare(name, "allowformula") == 0) {
        this.allowFormula = Convert.ToBoolean(value);
        return true;
      }
      if (NameComparer.Compare(name, "authkey") == 0) {
        authKey = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "authscheme") == 0) {
        authScheme = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "authtoken") == 0) {
        authToken = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "autocache") == 0) {
        // A string argument is parsed, not tested for being non-empty: "False" gives false, and
        // "0" throws FormatException instead of giving false. Pass the int 0 or the bool false to
        // switch the flag off.
        autoCache = Convert.ToBoolean(value);
        return true;
      }
      if (NameComparer.Compare(name, "awsaccesskey") == 0) {
        this.awsAccessKey = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "awsexternalid") == 0) {
        awsExternalId = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "awsprincipalarn") == 0) {
        awsPrincipalArn = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "awsregion") == 0) {
        // Any text is stored, including the empty string from a null argument. The upper-case
        // default is not re-applied if the caller passes nothing useful.
        awsRegion = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "awsrolearn") == 0) {
        awsRoleArn = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "awssecretkey") == 0) {
        awsSecretKey = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "awssessiontoken") == 0) {
        awsSessionToken = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "azureaccesskey") == 0) {
        azureAccessKey = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "azureenvironment") == 0) {
        azureEnvironment = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "azuresharedaccesssignature") == 0) {
        this.azureSharedAccessSignature = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "azurestorageaccount") == 0) {
        azureStorageAccount = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "azuretenant") == 0) {
        azureTenant = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "batchsize") == 0) {
        // Convert.ToInt32 accepts numeric types and digit strings: "500" gives 500, null gives 0,
        // 2.5 rounds to 2 and 3.5 to 4 (ties go to the even integer), true gives 1, "1,000" or
        // "abc" throws FormatException, and "3000000000" throws OverflowException.
        this.batchSize = Convert.ToInt32(value);
        return true;
      }
      if (NameComparer.Compare(name, "browsableschemas") == 0) {
        browsableSchemas = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "bufferchanges") == 0) {
        // bufferChanges accepts the same inputs as any other flag. Passing the string "true" and
        // passing the bool true store the same value.
        bufferChanges = Convert.ToBoolean(value);
        return true;
      }
      if (NameComparer.Compare(name, "cacheconnection") == 0) {
        cacheConnection = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "cachelocation") == 0) {
        this.cacheLocation = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "cachemetadata") == 0) {
        cacheMetadata = Convert.ToBoolean(value);
        return true;
      }
      if (NameComparer.Compare(name, "cacheprovider") == 0) {
        cacheProvider = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "cachetolerance") == 0) {
        // Negative numbers convert without complaint, so -5 is stored as -5. Whatever reads
        // cacheTolerance later sees the value exactly as given.
        cacheTolerance = Convert.ToInt32(value);
        return true;
      }
      if (NameComparer.Compare(name, "callbackurl") == 0) {
        callbackUrl = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "charset") == 0) {
        // Any text is stored verbatim. A non-string object is turned into text by
        // Convert.ToString, so an Encoding object would be stored as whatever its ToString
        // returns, not as an encoding name.
        charset = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "clientculture") == 0) {
        clientCulture = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "connectionlifetime") == 0) {
        // Converted like every other int setting. A string such as " 30 " with surrounding spaces
        // still parses to 30, because integer parsing allows leading and trailing white space.
        connectionLifeTime = Convert.ToInt32(value);
        return true;
      }
      if (NameComparer.Compare(name, "connectiontype") == 0) {
        connectionType = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "credentialslocation") == 0) {
        credentialsLocation = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "culture") == 0) {
        culture = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "customheaders") == 0) {
        customHeaders = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "customurlparams") == 0) {
        customUrlParams = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "definetables") == 0) {
        defineTables = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "emptyvaluemode") == 0) {
        emptyValueMode = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "enableoledbcompatibility") == 0) {
        enableOleDbCompatibility = Convert.ToBoolean(value);
        return true;
      }
      if (NameComparer.Compare(name, "excelfile") == 0) {
        excelFile = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "firewallpassword") == 0) {
        firewallPassword = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "firewallport") == 0) {
        // firewallPort accepts any int, including 0, the default, and values outside the usual
        // port range, since no bound is checked here.
        firewallPort = Convert.ToInt32(value);
        return true;
      }
      if (NameComparer.Compare(name, "firewallserver") == 0) {
        firewallServer = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "firewalltype") == 0) {
        firewallType = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "firewalluser") == 0) {
        firewallUser = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "folderid") == 0) {
        folderId = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "generateschemafiles") == 0) {
        generateSchemaFiles = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "hascrosssheetreferences") == 0) {
        hasCrossSheetReferences = Convert.ToBoolean(value);
        return true;
      }
      if (NameComparer.Compare(name, "header") == 0) {
        // header is stored through Convert.ToString, not parsed: TrySetSetting("header", true)
        // stores "True", TrySetSetting("header", "false") stores "false", and any other text such
        // as "maybe" is stored just as well.
        header = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "ignorecalcerror") == 0) {
        ignoreCalcError = Convert.ToBoolean(value);
        return true;
      }
      if (NameComparer.Compare(name, "includecustomnames") == 0) {
        includeCustomNames = Convert.ToBoolean(value);
        return true;
      }
      if (NameComparer.Compare(name, "includedropboxteamresources") == 0) {
        this.includeDropboxTeamResources = Convert.ToBoolean(value);
        return true;
      }
      if (NameComparer.Compare(name, "includeitemsfromalldrives") == 0) {
        includeItemsFromAllDrives = Convert.ToBoolean(value);
        return true;
      }
      if (NameComparer.Compare(name, "includesubdirectories") == 0) {
        this.includeSubdirectories = Convert.ToBoolean(value);
        return true;
      }
      if (NameComparer.Compare(name, "initiateoauth") == 0) {
        // initiateOAuth is text, so passing the bool false stores "False", not the upper-case
        // "OFF" the default uses.
        initiateOAuth = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "kerberoskdc") == 0) {
        kerberosKdc = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "kerberoskeytabfile") == 0) {
        kerberosKeytabFile = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "kerberosrealm") == 0) {
        kerberosRealm = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "kerberosservicekdc") == 0) {
        kerberosServiceKdc = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "kerberosservicerealm") == 0) {
        kerberosServiceRealm = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "kerberosspn") == 0) {
        kerberosSpn = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "kerberosticketcache") == 0) {
        kerberosTicketCache = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "location") == 0) {
        // The path is stored as given, with any %APPDATA% token or relative part left as it is.
        // Changing it does not move cacheLocation or the other paths.
        location = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "logfile") == 0) {
        logfile = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "logmodules") == 0) {
        logModules = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "maxlogfilecount") == 0) {
        // The string "-1" parses to -1, so the default can be restored by value as well as through
        // TryResetSetting.
        maxLogFileCount = Convert.ToInt32(value);
        return true;
      }
      if (NameComparer.Compare(name, "maxlogfilesize") == 0) {
        // Text settings accept numbers too: the int 100 becomes "100", losing the unit suffix the
        // default carries, so callers should pass the full text such as "250MB".
        maxLogFileSize = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "maxrows") == 0) {
        maxRows = Convert.ToInt32(value);
        return true;
      }
      if (NameComparer.Compare(name, "metadatadiscoveryuri") == 0) {
        metadataDiscoveryUri = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "mfaserialnumber") == 0) {
        mfaSerialNumber = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "mfatoken") == 0) {
        mfaToken = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "nullvaluemode") == 0) {
        nullValueMode = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "nullvalues") == 0) {
        this.nullValues = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "oauthaccesstoken") == 0) {
        oauthAccessToken = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "oauthaccesstokensecret") == 0) {
        this.oauthAccessTokenSecret = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "oauthaccesstokenurl") == 0) {
        this.oauthAccessTokenUrl = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "oauthauthorizationurl") == 0) {
        this.oauthAuthorizationUrl = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "oauthclientid") == 0) {
        oauthClientId = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "oauthclientsecret") == 0) {
        this.oauthClientSecret = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "oauthexpiresin") == 0) {
        oauthExpiresIn = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "oauthgranttype") == 0) {
        oauthGrantType = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "oauthincludecallbackurl") == 0) {
        // oauthIncludeCallbackUrl follows the same Convert.ToBoolean rules as every flag, so a
        // null argument turns it off, not back to its default of true.
        oauthIncludeCallbackUrl = Convert.ToBoolean(value);
        return true;
      }
      if (NameComparer.Compare(name, "oauthjwtcert") == 0) {
        oauthJwtCert = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "oauthjwtcertpassword") == 0) {
        this.oauthJwtCertPassword = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "oauthjwtcertsubject") == 0) {
        this.oauthJwtCertSubject = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "oauthjwtcerttype") == 0) {
        oauthJwtCertType = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "oauthjwtissuer") == 0) {
        oauthJwtIssuer = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "oauthjwtsubject") == 0) {
        this.oauthJwtSubject = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "oauthparams") == 0) {
        oauthParams = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "oauthpasswordgrantmode") == 0) {
        this.oauthPasswordGrantMode = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "oauthrefreshtoken") == 0) {
        oauthRefreshToken = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "oauthrefreshtokenurl") == 0) {
        this.oauthRefreshTokenUrl = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "oauthrequesttokenurl") == 0) {
        this.oauthRequestTokenUrl = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "oauthsettingslocation") == 0) {
        this.oauthSettingsLocation = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "oauthtokentimestamp") == 0) {
        this.oauthTokenTimestamp = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "oauthverifier") == 0) {
        oauthVerifier = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "oauthversion") == 0) {
        // A double such as 2.0 is turned into "2" by Convert.ToString, while the string "2.0" is
        // kept verbatim. Only the latter reproduces the default's text.
        oauthVersion = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "offline") == 0) {
        // offline is a bool, unlike the text setting initiateOAuth, so "OFF" would throw
        // FormatException here rather than being stored.
        offline = Convert.ToBoolean(value);
        return true;
      }
      if (NameComparer.Compare(name, "oraclenamespace") == 0) {
        oracleNamespace = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "orientation") == 0) {
        orientation = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "other") == 0) {
        other = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "password") == 0) {
        password = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "poolidletimeout") == 0) {
        // Each pool setting is written on its own. Setting poolMinSize to 50 and poolMaxSize to 10
        // stores both values, since no method here compares them.
        poolIdleTimeout = Convert.ToInt32(value);
        return true;
      }
      if (NameComparer.Compare(name, "poolmaxsize") == 0) {
        // poolMaxSize accepts 0 or negative values as well. Whether such a size makes sense is not
        // checked when it is stored.
        poolMaxSize = Convert.ToInt32(value);
        return true;
      }
      if (NameComparer.Compare(name, "poolminsize") == 0) {
        // poolMinSize converts like the other ints, and a null argument sets it to 0, below its
        // default of 1.
        poolMinSize = Convert.ToInt32(value);
        return true;
      }
      if (NameComparer.Compare(name, "poolwaittime") == 0) {
        poolWaitTime = Convert.ToInt32(value);
        return true;
      }
      if (NameComparer.Compare(name, "projectid") == 0) {
        projectId = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "proxyauthscheme") == 0) {
        proxyAuthScheme = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "proxyautodetect") == 0) {
        this.proxyAutoDetect = Convert.ToBoolean(value);
        return true;
      }
      if (NameComparer.Compare(name, "proxyexceptions") == 0) {
        proxyExceptions = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "proxypassword") == 0) {
        proxyPassword = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "proxyport") == 0) {
        // A port given as text, such as "8080", parses to 8080, while "8080/tcp" throws
        // FormatException and leaves proxyPort unchanged.
        proxyPort = Convert.ToInt32(value);
        return true;
      }
      if (NameComparer.Compare(name, "proxyserver") == 0) {
        proxyServer = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "proxyssltype") == 0) {
        proxySslType = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "proxyuser") == 0) {
        proxyUser = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "pseudocolumns") == 0) {
        pseudoColumns = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "readonly") == 0) {
        // The key "readonly" reaches the field readOnly. The string "true" gives true, and the
        // text "read-only" throws FormatException.
        this.readOnly = Convert.ToBoolean(value);
        return true;
      }
      if (NameComparer.Compare(name, "recalculate") == 0) {
        this.recalculate = Convert.ToBoolean(value);
        return true;
      }
      if (NameComparer.Compare(name, "region") == 0) {
        region = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "rowscandepth") == 0) {
        // rowScanDepth stores any int. For example, "0" gives 0 and -3 stays -3, since there is no
        // lower bound here.
        rowScanDepth = Convert.ToInt32(value);
        return true;
      }
      if (NameComparer.Compare(name, "rtk") == 0) {
        rtk = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "scope") == 0) {
        scope = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "secretkey") == 0) {
        secretKey = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "sharepointedition") == 0) {
        sharePointEdition = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "showemptyrows") == 0) {
        showEmptyRows = Convert.ToBoolean(value);
        return true;
      }
      if (NameComparer.Compare(name, "skiptop") == 0) {
        // skipTop follows the int rules above. A value too large for an int, such as 5000000000L,
        // throws OverflowException before the field changes.
        skipTop = Convert.ToInt32(value);
        return true;
      }
      if (NameComparer.Compare(name, "sshauthmode") == 0) {
        sshAuthMode = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "sshclientcert") == 0) {
        sshClientCert = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "sshclientcertpassword") == 0) {
        sshClientCertPassword = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "sshclientcertsubject") == 0) {
        sshClientCertSubject = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "sshclientcerttype") == 0) {
        sshClientCertType = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "sshpassword") == 0) {
        sshPassword = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "sshuser") == 0) {
        sshUser = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "sslclientcert") == 0) {
        sslClientCert = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "sslclientcertpassword") == 0) {
        sslClientCertPassword = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "sslclientcertsubject") == 0) {
        sslClientCertSubject = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "sslclientcerttype") == 0) {
        sslClientCertType = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "sslmode") == 0) {
        // sslMode is stored in the caller's casing, so "automatic" and the default "AUTOMATIC" are
        // different texts afterwards.
        this.sslMode = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "sslservercert") == 0) {
        sslServerCert = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "ssoexchangeurl") == 0) {
        this.ssoExchangeUrl = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "ssologinurl") == 0) {
        this.ssoLoginUrl = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "ssoproperties") == 0) {
        this.ssoProperties = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "storagebaseurl") == 0) {
        storageBaseUrl = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "tables") == 0) {
        this.tables = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "temporarytokenduration") == 0) {
        // The duration stays text: the int 3600 gives "3600", but a double is formatted with the
        // current culture, so 1.5 can become "1,5" where a comma is the decimal separator.
        temporaryTokenDuration = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "timeout") == 0) {
        // timeout, unlike the duration above, is converted to an int, so "60" parses to 60 while
        // "60s" throws FormatException.
        timeout = Convert.ToInt32(value);
        return true;
      }
      if (NameComparer.Compare(name, "typedetectionscheme") == 0) {
        typeDetectionScheme = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "uri") == 0) {
        uri = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "useconnectionpooling") == 0) {
        // Turning the flag on does not change any pool size field. Those keep their own values
        // until set separately.
        useConnectionPooling = Convert.ToBoolean(value);
        return true;
      }
      if (NameComparer.Compare(name, "usefastinsert") == 0) {
        useFastInsert = Convert.ToBoolean(value);
        return true;
      }
      if (NameComparer.Compare(name, "uselakeformation") == 0) {
        useLakeFormation = Convert.ToBoolean(value);
        return true;
      }
      if (NameComparer.Compare(name, "user") == 0) {
        // An empty or null argument stores "", the same as the default, so there is no way here to
        // tell "never set" from "set to empty".
        this.user = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "userdefinedviews") == 0) {
        this.userDefinedViews = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "usevirtualhosting") == 0) {
        useVirtualHosting = Convert.ToBoolean(value);
        return true;
      }
      if (NameComparer.Compare(name, "verbosity") == 0) {
        // Setting verbosity with the int 3 stores the string "3", keeping the field's text kind.
        verbosity = Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "views") == 0) {
        views = Convert.ToString(value);
        return true;
      }
      // Reached when no key matched. Nothing has been converted or assigned, so no exception can
      // come from the value in this case.
      return false;
    }

    /// <summary>
    /// Maps either spelling of a setting to its spaced display name, the form GetSettingNames lists
    /// and TryResetSetting expects. For example, "CacheTolerance" and "Cache Tolerance" both give
    /// "Cache Tolerance". It mirrors IsKnownSetting branch for branch, returning the spaced name
    /// where that method returns true. It reads no fields.
    /// </summary>
    public override string GetCanonicalSettingName(string name) {
      // An unknown name falls through every branch to an empty string, not null. A caller testing
      // the result has to check for "" or IsNullOrEmpty.
      if (NameComparer.Compare(name, "AccessKey") == 0 ||
          NameComparer.Compare(name, "Access Key") == 0
      )
        return "Access Key";
      if (NameComparer.Compare(name, "AggregateFiles") == 0 ||
          NameComparer.Compare(name, "Aggregate Files") == 0
      )
        return "Aggregate Files";
      if (NameComparer.Compare(name, "AllowFormula") == 0 ||
          NameComparer.Compare(name, "Allow Formula") == 0
      )
        return "Allow Formula";
      if (NameComparer.Compare(name, "AuthKey") == 0 ||
          NameComparer.Compare(name, "Auth Key") == 0
      )
        return "Auth Key";
      if (NameComparer.Compare(name, "AuthScheme") == 0 ||
          NameComparer.Compare(name, "Auth Scheme") == 0
      )
        return "Auth Scheme";
      if (NameComparer.Compare(name, "AuthToken") == 0 ||
          NameComparer.Compare(name, "Auth Token") == 0
      )
        return "Auth Token";
      if (NameComparer.Compare(name, "AutoCache") == 0 ||
          NameComparer.Compare(name, "Auto Cache") == 0
      )
        return "Auto Cache";
      if (NameComparer.Compare(name, "AWSAccessKey") == 0 ||
          NameComparer.Compare(name, "AWS Access Key") == 0
      )
        return "AWS Access Key";
      if (NameComparer.Compare(name, "AWSExternalId") == 0 ||
          NameComparer.Compare(name, "AWS External Id") == 0
      )
        return "AWS External Id";
      if (NameComparer.Compare(name, "AWSPrincipalARN") == 0 ||
          NameComparer.Compare(name, "AWS Principal ARN") == 0
      )
        return "AWS Principal ARN";
      if (NameComparer.Compare(name, "AWSRegion") == 0 ||
          NameComparer.Compare(name, "AWS Region") == 0
      )
        return "AWS Region";
      if (NameComparer.Compare(name, "AWSRoleARN") == 0 ||
          NameComparer.Compare(name, "AWS Role ARN") == 0
      )
        return "AWS Role ARN";
      if (NameComparer.Compare(name, "AWSSecretKey") == 0 ||
          NameComparer.Compare(name, "AWS Secret Key") == 0
      )
        return "AWS Secret Key";
      if (NameComparer.Compare(name, "AWSSessionToken") == 0 ||
          NameComparer.Compare(name, "AWS Session Token") == 0
      )
        return "AWS Session Token";
      if (NameComparer.Compare(name, "AzureAccessKey") == 0 ||
          NameComparer.Compare(name, "Azure Access Key") == 0
      )
        return "Azure Access Key";
      if (NameComparer.Compare(name, "AzureEnvironment") == 0 ||
          NameComparer.Compare(name, "Azure Environment") == 0
      )
        return "Azure Environment";
      if (NameComparer.Compare(name, "AzureSharedAccessSignature") == 0 ||
          NameComparer.Compare(name, "Azure Shared Access Signature") == 0
      )
        return "Azure Shared Access Signature";
      if (NameComparer.Compare(name, "AzureStorageAccount") == 0 ||
          NameComparer.Compare(name, "Azure Storage Account") == 0
      )
        return "Azure Storage Account";
      if (NameComparer.Compare(name, "AzureTenant") == 0 ||
          NameComparer.Compare(name, "Azure Tenant") == 0
      )
        return "Azure Tenant";
      if (NameComparer.Compare(name, "BatchSize") == 0 ||
          NameComparer.Compare(name, "Batch Size") == 0
      )
        return "Batch Size";
      if (NameComparer.Compare(name, "BrowsableSchemas") == 0 ||
          NameComparer.Compare(name, "Browsable Schemas") == 0
      )
        return "Browsable Schemas";
      if (NameComparer.Compare(name, "BufferChanges") == 0 ||
          NameComparer.Compare(name, "Buffer Changes") == 0
      )
        return "Buffer Changes";
      if (NameComparer.Compare(name, "CacheConnection") == 0 ||
          NameComparer.Compare(name, "Cache Connection") == 0
      )
        return "Cache Connection";
      if (NameComparer.Compare(name, "CacheLocation") == 0 ||
          NameComparer.Compare(name, "Cache Location") == 0
      )
        return "Cache Location";
      if (NameComparer.Compare(name, "CacheMetadata") == 0 ||
          NameComparer.Compare(name, "Cache Metadata") == 0
      )
        return "Cache Metadata";
      if (NameComparer.Compare(name, "CacheProvider") == 0 ||
          NameComparer.Compare(name, "Cache Provider") == 0
      )
        return "Cache Provider";
      if (NameComparer.Compare(name, "CacheTolerance") == 0 ||
          NameComparer.Compare(name, "Cache Tolerance") == 0
      )
        return "Cache Tolerance";
      // The spaced form keeps acronyms whole: "CallbackURL" becomes "Callback URL", not a name
      // split at every capital letter, so this canonical text cannot be rebuilt by a simple
      // camel-case split.
      if (NameComparer.Compare(name, "CallbackURL") == 0 ||
          NameComparer.Compare(name, "Callback URL") == 0
      )
        return "Callback URL";
      if (NameComparer.Compare(name, "Charset") == 0 ||
          NameComparer.Compare(name, "Charset") == 0
      )
        return "Charset";
      if (NameComparer.Compare(name, "ClientCulture") == 0 ||
          NameComparer.Compare(name, "Client Culture") == 0
      )
        return "Client Culture";
      if (NameComparer.Compare(name, "ConnectionLifeTime") == 0 ||
          NameComparer.Compare(name, "Connection Life Time") == 0
      )
        return "Connection Life Time";
      if (NameComparer.Compare(name, "ConnectionType") == 0 ||
          NameComparer.Compare(name, "Connection Type") == 0
      )
        return "Connection Type";
      if (NameComparer.Compare(name, "CredentialsLocation") == 0 ||
          NameComparer.Compare(name, "Credentials Location") == 0
      )
        return "Credentials Location";
      if (NameComparer.Compare(name, "Culture") == 0 ||
          NameComparer.Compare(name, "Culture") == 0
      )
        return "Culture";
      if (NameComparer.Compare(name, "CustomHeaders") == 0 ||
          NameComparer.Compare(name, "Custom Headers") == 0
      )
        return "Custom Headers";
      if (NameComparer.Compare(name, "CustomUrlParams") == 0 ||
          NameComparer.Compare(name, "Custom Url Params") == 0
      )
        return "Custom Url Params";
      if (NameComparer.Compare(name, "DefineTables") == 0 ||
          NameComparer.Compare(name, "Define Tables") == 0
      )
        return "Define Tables";
      if (NameComparer.Compare(name, "EmptyValueMode") == 0 ||
          NameComparer.Compare(name, "Empty Value Mode") == 0
      )
        return "Empty Value Mode";
      // Here the split does fall at every capital: "EnableOleDbCompatibility" gives "Enable Ole Db
      // Compatibility", so the canonical form has to be copied exactly, not derived from a rule.
      if (NameComparer.Compare(name, "EnableOleDbCompatibility") == 0 ||
          NameComparer.Compare(name, "Enable Ole Db Compatibility") == 0
      )
        return "Enable Ole Db Compatibility";
      if (NameComparer.Compare(name, "ExcelFile") == 0 ||
          NameComparer.Compare(name, "Excel File") == 0
      )
        return "Excel File";
      if (NameComparer.Compare(name, "FirewallPassword") == 0 ||
          NameComparer.Compare(name, "Firewall Password") == 0
      )
        return "Firewall Password";
      if (NameComparer.Compare(name, "FirewallPort") == 0 ||
          NameComparer.Compare(name, "Firewall Port") == 0
      )
        return "Firewall Port";
      if (NameComparer.Compare(name, "FirewallServer") == 0 ||
          NameComparer.Compare(name, "Firewall Server") == 0
      )
        return "Firewall Server";
      if (NameComparer.Compare(name, "FirewallType") == 0 ||
          NameComparer.Compare(name, "Firewall Type") == 0
      )
        return "Firewall Type";
      if (NameComparer.Compare(name, "FirewallUser") == 0 ||
          NameComparer.Compare(name, "Firewall User") == 0
      )
        return "Firewall User";
      if (NameComparer.Compare(name, "FolderId") == 0 ||
          NameComparer.Compare(name, "Folder Id") == 0
      )
        return "Folder Id";
      if (NameComparer.Compare(name, "GenerateSchemaFiles") == 0 ||
          NameComparer.Compare(name, "Generate Schema Files") == 0
      )
        return "Generate Schema Files";
      if (NameComparer.Compare(name, "HasCrossSheetReferences") == 0 ||
          NameComparer.Compare(name, "Has Cross Sheet References") == 0
      )
        return "Has Cross Sheet References";
      // Single-word names come back unchanged, so canonicalising "Header" returns "Header", in
      // this exact casing, whatever casing NameComparer accepted.
      if (NameComparer.Compare(name, "Header") == 0 ||
          NameComparer.Compare(name, "Header") == 0
      )
        return "Header";
      if (NameComparer.Compare(name, "IgnoreCalcError") == 0 ||
          NameComparer.Compare(name, "Ignore Calc Error") == 0
      )
        return "Ignore Calc Error";
      if (NameComparer.Compare(name, "IncludeCustomNames") == 0 ||
          NameComparer.Compare(name, "Include Custom Names") == 0
      )
        return "Include Custom Names";
      if (NameComparer.Compare(name, "IncludeDropboxTeamResources") == 0 ||
          NameComparer.Compare(name, "Include Dropbox Team Resources") == 0
      )
        return "Include Dropbox Team Resources";
      if (NameComparer.Compare(name, "IncludeItemsFromAllDrives") == 0 ||
          NameComparer.Compare(name, "Include Items From All Drives") == 0
      )
        return "Include Items From All Drives";
      if (NameComparer.Compare(name, "IncludeSubdirectories") == 0 ||
          NameComparer.Compare(name, "Include Subdirectories") == 0
      )
        return "Include Subdirectories";
      if (NameComparer.Compare(name, "InitiateOAuth") == 0 ||
          NameComparer.Compare(name, "Initiate OAuth") == 0
      )
        return "Initiate OAuth";
      if (NameComparer.Compare(name, "KerberosKDC") == 0 ||
          NameComparer.Compare(name, "Kerberos KDC") == 0
      )
        return "Kerberos KDC";
      if (NameComparer.Compare(name, "KerberosKeytabFile") == 0 ||
          NameComparer.Compare(name, "Kerberos Keytab File") == 0
      )
        return "Kerberos Keytab File";
      if (NameComparer.Compare(name, "KerberosRealm") == 0 ||
          NameComparer.Compare(name, "Kerberos Realm") == 0
      )
        return "Kerberos Realm";
      if (NameComparer.Compare(name, "KerberosServiceKDC") == 0 ||
          NameComparer.Compare(name, "Kerberos Service KDC") == 0
      )
        return "Kerberos Service KDC";
      if (NameComparer.Compare(name, "KerberosServiceRealm") == 0 ||
          NameComparer.Compare(name, "Kerberos Service Realm") == 0
      )
        return "Kerberos Service Realm";
      if (NameComparer.Compare(name, "KerberosSPN") == 0 ||
          NameComparer.Compare(name, "Kerberos SPN") == 0
      )
        return "Kerberos SPN";
      if (NameComparer.Compare(name, "KerberosTicketCache") == 0 ||
          NameComparer.Compare(name, "Kerberos Ticket Cache") == 0
      )
        return "Kerberos Ticket Cache";
      if (NameComparer.Compare(name, "Location") == 0 ||
          NameComparer.Compare(name, "Location") == 0
      )
        return "Location";
      if (NameComparer.Compare(name, "Logfile") == 0 ||
          NameComparer.Compare(name, "Logfile") == 0
      )
        return "Logfile";
      if (NameComparer.Compare(name, "LogModules") == 0 ||
          NameComparer.Compare(name, "Log Modules") == 0
      )
        return "Log Modules";
      if (NameComparer.Compare(name, "MaxLogFileCount") == 0 ||
          NameComparer.Compare(name, "Max Log File Count") == 0
      )
        return "Max Log File Count";
      if (NameComparer.Compare(name, "MaxLogFileSize") == 0 ||
          NameComparer.Compare(name, "Max Log File Size") == 0
      )
        return "Max Log File Size";
      if (NameComparer.Compare(name, "MaxRows") == 0 ||
          NameComparer.Compare(name, "Max Rows") == 0
      )
        return "Max Rows";
      if (NameComparer.Compare(name, "MetadataDiscoveryURI") == 0 ||
          NameComparer.Compare(name, "Metadata Discovery URI") == 0
      )
        return "Metadata Discovery URI";
      if (NameComparer.Compare(name, "MFASerialNumber") == 0 ||
          NameComparer.Compare(name, "MFA Serial Number") == 0
      )
        return "MFA Serial Number";
      if (NameComparer.Compare(name, "MFAToken") == 0 ||
          NameComparer.Compare(name, "MFA Token") == 0
      )
        return "MFA Token";
      if (NameComparer.Compare(name, "NullValueMode") == 0 ||
          NameComparer.Compare(name, "Null Value Mode") == 0
      )
        return "Null Value Mode";
      if (NameComparer.Compare(name, "NullValues") == 0 ||
          NameComparer.Compare(name, "Null Values") == 0
      )
        return "Null Values";
      if (NameComparer.Compare(name, "OAuthAccessToken") == 0 ||
          NameComparer.Compare(name, "OAuth Access Token") == 0
      )
        return "OAuth Access Token";
      if (NameComparer.Compare(name, "OAuthAccessTokenSecret") == 0 ||
          NameComparer.Compare(name, "OAuth Access Token Secret") == 0
      )
        return "OAuth Access Token Secret";
      if (NameComparer.Compare(name, "OAuthAccessTokenURL") == 0 ||
          NameComparer.Compare(name, "OAuth Access Token URL") == 0
      )
        return "OAuth Access Token URL";
      if (NameComparer.Compare(name, "OAuthAuthorizationURL") == 0 ||
          NameComparer.Compare(name, "OAuth Authorization URL") == 0
      )
        return "OAuth Authorization URL";
      if (NameComparer.Compare(name, "OAuthClientId") == 0 ||
          NameComparer.Compare(name, "OAuth Client Id") == 0
      )
        return "OAuth Client Id";
      if (NameComparer.Compare(name, "OAuthClientSecret") == 0 ||
          NameComparer.Compare(name, "OAuth Client Secret") == 0
      )
        return "OAuth Client Secret";
      if (NameComparer.Compare(name, "OAuthExpiresIn") == 0 ||
          NameComparer.Compare(name, "OAuth Expires In") == 0
      )
        return "OAuth Expires In";
      if (NameComparer.Compare(name, "OAuthGrantType") == 0 ||
          NameComparer.Compare(name, "OAuth Grant Type") == 0
      )
        return "OAuth Grant Type";
      if (NameComparer.Compare(name, "OAuthIncludeCallbackURL") == 0 ||
          NameComparer.Compare(name, "OAuth Include Callback URL") == 0
      )
        return "OAuth Include Callback URL";
      if (NameComparer.Compare(name, "OAuthJWTCert") == 0 ||
          NameComparer.Compare(name, "OAuth JWT Cert") == 0
      )
        return "OAuth JWT Cert";
      if (NameComparer.Compare(name, "OAuthJWTCertPassword") == 0 ||
          NameComparer.Compare(name, "OAuth JWT Cert Password") == 0
      )
        return "OAuth JWT Cert Password";
      if (NameComparer.Compare(name, "OAuthJWTCertSubject") == 0 ||
          NameComparer.Compare(name, "OAuth JWT Cert Subject") == 0
      )
        return "OAuth JWT Cert Subject";
      if (NameComparer.Compare(name, "OAuthJWTCertType") == 0 ||
          NameComparer.Compare(name, "OAuth JWT Cert Type") == 0
      )
        return "OAuth JWT Cert Type";
      if (NameComparer.Compare(name, "OAuthJWTIssuer") == 0 ||
          NameComparer.Compare(name, "OAuth JWT Issuer") == 0
      )
        return "OAuth JWT Issuer";
      if (NameComparer.Compare(name, "OAuthJWTSubject") == 0 ||
          NameComparer.Compare(name, "OAuth JWT Subject") == 0
      )
        return "OAuth JWT Subject";
      if (NameComparer.Compare(name, "OAuthParams") == 0 ||
          NameComparer.Compare(name, "OAuth Params") == 0
      )
        return "OAuth Params";
      if (NameComparer.Compare(name, "OAuthPasswordGrantMode") == 0 ||
          NameComparer.Compare(name, "OAuth Password Grant Mode") == 0
      )
        return "OAuth Password Grant Mode";
      if (NameComparer.Compare(name, "OAuthRefreshToken") == 0 ||
          NameComparer.Compare(name, "OAuth Refresh Token") == 0
      )
        return "OAuth Refresh Token";
      if (NameComparer.Compare(name, "OAuthRefreshTokenURL") == 0 ||
          NameComparer.Compare(name, "OAuth Refresh Token URL") == 0
      )
        return "OAuth Refresh Token URL";
      if (NameComparer.Compare(name, "OAuthRequestTokenURL") == 0 ||
          NameComparer.Compare(name, "OAuth Request Token URL") == 0
      )
        return "OAuth Request Token URL";
      if (NameComparer.Compare(name, "OAuthSettingsLocation") == 0 ||
          NameComparer.Compare(name, "OAuth Settings Location") == 0
      )
        return "OAuth Settings Location";
      if (NameComparer.Compare(name, "OAuthTokenTimestamp") == 0 ||
          NameComparer.Compare(name, "OAuth Token Timestamp") == 0
      )
        return "OAuth Token Timestamp";
      if (NameComparer.Compare(name, "OAuthVerifier") == 0 ||
          NameComparer.Compare(name, "OAuth Verifier") == 0
      )
        return "OAuth Verifier";
      if (NameComparer.Compare(name, "OAuthVersion") == 0 ||
          NameComparer.Compare(name, "OAuth Version") == 0
      )
        return "OAuth Version";
      if (NameComparer.Compare(name, "Offline") == 0 ||
          NameComparer.Compare(name, "Offline") == 0
      )
        return "Offline";
      if (NameComparer.Compare(name, "OracleNamespace") == 0 ||
          NameComparer.Compare(name, "Oracle Namespace") == 0
      )
        return "Oracle Namespace";
      if (NameComparer.Compare(name, "Orientation") == 0 ||
          NameComparer.Compare(name, "Orientation") == 0
      )
        return "Orientation";
      if (NameComparer.Compare(name, "Other") == 0 ||
          NameComparer.Compare(name, "Other") == 0
      )
        return "Other";
      if (NameComparer.Compare(name, "Password") == 0 ||
          NameComparer.Compare(name, "Password") == 0
      )
        return "Password";
      if (NameComparer.Compare(name, "PoolIdleTimeout") == 0 ||
          NameComparer.Compare(name, "Pool Idle Timeout") == 0
      )
        return "Pool Idle Timeout";
      if (NameComparer.Compare(name, "PoolMaxSize") == 0 ||
          NameComparer.Compare(name, "Pool Max Size") == 0
      )
        return "Pool Max Size";
      if (NameComparer.Compare(name, "PoolMinSize") == 0 ||
          NameComparer.Compare(name, "Pool Min Size") == 0
      )
        return "Pool Min Size";
      if (NameComparer.Compare(name, "PoolWaitTime") == 0 ||
          NameComparer.Compare(name, "Pool Wait Time") == 0
      )
        return "Pool Wait Time";
      if (NameComparer.Compare(name, "ProjectId") == 0 ||
          NameComparer.Compare(name, "Project Id") == 0
      )
        return "Project Id";
      if (NameComparer.Compare(name, "ProxyAuthScheme") == 0 ||
          NameComparer.Compare(name, "Proxy Auth Scheme") == 0
      )
        return "Proxy Auth Scheme";
      if (NameComparer.Compare(name, "ProxyAutoDetect") == 0 ||
          NameComparer.Compare(name, "Proxy Auto Detect") == 0
      )
        return "Proxy Auto Detect";
      if (NameComparer.Compare(name, "ProxyExceptions") == 0 ||
          NameComparer.Compare(name, "Proxy Exceptions") == 0
      )
        return "Proxy Exceptions";
      if (NameComparer.Compare(name, "ProxyPassword") == 0 ||
          NameComparer.Compare(name, "Proxy Password") == 0
      )
        return "Proxy Password";
      if (NameComparer.Compare(name, "ProxyPort") == 0 ||
          NameComparer.Compare(name, "Proxy Port") == 0
      )
        return "Proxy Port";
      if (NameComparer.Compare(name, "ProxyServer") == 0 ||
          NameComparer.Compare(name, "Proxy Server") == 0
      )
        return "Proxy Server";
      if (NameComparer.Compare(name, "ProxySSLType") == 0 ||
          NameComparer.Compare(name, "Proxy SSL Type") == 0
      )
        return "Proxy SSL Type";
      if (NameComparer.Compare(name, "ProxyUser") == 0 ||
          NameComparer.Compare(name, "Proxy User") == 0
      )
        return "Proxy User";
      if (NameComparer.Compare(name, "PseudoColumns") == 0 ||
          NameComparer.Compare(name, "Pseudo Columns") == 0
      )
        return "Pseudo Columns";
      // Returns the one-word "Readonly", which is what TryResetSetting matches for the field
      // readOnly.
      if (NameComparer.Compare(name, "Readonly") == 0 ||
          NameComparer.Compare(name, "Readonly") == 0
      )
        return "Readonly";
      if (NameComparer.Compare(name, "Recalculate") == 0 ||
          NameComparer.Compare(name, "Recalculate") == 0
      )
        return "Recalculate";
      if (NameComparer.Compare(name, "Region") == 0 ||
          NameComparer.Compare(name, "Region") == 0
      )
        return "Region";
      if (NameComparer.Compare(name, "RowScanDepth") == 0 ||
          NameComparer.Compare(name, "Row Scan Depth") == 0
      )
        return "Row Scan Depth";
      if (NameComparer.Compare(name, "RTK") == 0 ||
          NameComparer.Compare(name, "RTK") == 0
      )
        return "RTK";
      if (NameComparer.Compare(name, "Scope") == 0 ||
          NameComparer.Compare(name, "Scope") == 0
      )
        return "Scope";
      if (NameComparer.Compare(name, "SecretKey") == 0 ||
          NameComparer.Compare(name, "Secret Key") == 0
      )
        return "Secret Key";
      if (NameComparer.Compare(name, "SharePointEdition") == 0 ||
          NameComparer.Compare(name, "Share Point Edition") == 0
      )
        return "Share Point Edition";
      if (NameComparer.Compare(name, "ShowEmptyRows") == 0 ||
          NameComparer.Compare(name, "Show Empty Rows") == 0
      )
        return "Show Empty Rows";
      if (NameComparer.Compare(name, "SkipTop") == 0 ||
          NameComparer.Compare(name, "Skip Top") == 0
      )
        return "Skip Top";
      if (NameComparer.Compare(name, "SSHAuthMode") == 0 ||
          NameComparer.Compare(name, "SSH Auth Mode") == 0
      )
        return "SSH Auth Mode";
      if (NameComparer.Compare(name, "SSHClientCert") == 0 ||
          NameComparer.Compare(name, "SSH Client Cert") == 0
      )
        return "SSH Client Cert";
      if (NameComparer.Compare(name, "SSHClientCertPassword") == 0 ||
          NameComparer.Compare(name, "SSH Client Cert Password") == 0
      )
        return "SSH Client Cert Password";
      if (NameComparer.Compare(name, "SSHClientCertSubject") == 0 ||
          NameComparer.Compare(name, "SSH Client Cert Subject") == 0
      )
        return "SSH Client Cert Subject";
      if (NameComparer.Compare(name, "SSHClientCertType") == 0 ||
          NameComparer.Compare(name, "SSH Client Cert Type") == 0
      )
        return "SSH Client Cert Type";
      if (NameComparer.Compare(name, "SSHPassword") == 0 ||
          NameComparer.Compare(name, "SSH Password") == 0
      )
        return "SSH Password";
      if (NameComparer.Compare(name, "SSHUser") == 0 ||
          NameComparer.Compare(name, "SSH User") == 0
      )
        return "SSH User";
      if (NameComparer.Compare(name, "SSLClientCert") == 0 ||
          NameComparer.Compare(name, "SSL Client Cert") == 0
      )
        return "SSL Client Cert";
      if (NameComparer.Compare(name, "SSLClientCertPassword") == 0 ||
          NameComparer.Compare(name, "SSL Client Cert Password") == 0
      )
        return "SSL Client Cert Password";
      if (NameComparer.Compare(name, "SSLClientCertSubject") == 0 ||
          NameComparer.Compare(name, "SSL Client Cert Subject") == 0
      )
        return "SSL Client Cert Subject";
      if (NameComparer.Compare(name, "SSLClientCertType") == 0 ||
          NameComparer.Compare(name, "SSL Client Cert Type") == 0
      )
        return "SSL Client Cert Type";
      if (NameComparer.Compare(name, "SSLMode") == 0 ||
          NameComparer.Compare(name, "SSL Mode") == 0
      )
        return "SSL Mode";
      if (NameComparer.Compare(name, "SSLServerCert") == 0 ||
          NameComparer.Compare(name, "SSL Server Cert") == 0
      )
        return "SSL Server Cert";
      // The canonical form keeps "Url" in mixed case, while the login setting on the next branch
      // keeps "URL". Callers comparing canonical names with string.Equals should expect both
      // casings.
      if (NameComparer.Compare(name, "SSOExchangeUrl") == 0 ||
          NameComparer.Compare(name, "SSO Exchange Url") == 0
      )
        return "SSO Exchange Url";
      // "SSO Login URL" is returned with the acronym in capitals, matching the literal
      // TryResetSetting compares against.
      if (NameComparer.Compare(name, "SSOLoginURL") == 0 ||
          NameComparer.Compare(name, "SSO Login URL") == 0
      )
        return "SSO Login URL";
      if (NameComparer.Compare(name, "SSOProperties") == 0 ||
          NameComparer.Compare(name, "SSO Properties") == 0
      )
        return "SSO Properties";
      if (NameComparer.Compare(name, "StorageBaseURL") == 0 ||
          NameComparer.Compare(name, "Storage Base URL") == 0
      )
        return "Storage Base URL";
      if (NameComparer.Compare(name, "Tables") == 0 ||
          NameComparer.Compare(name, "Tables") == 0
      )
        return "Tables";
      if (NameComparer.Compare(name, "TemporaryTokenDuration") == 0 ||
          NameComparer.Compare(name, "Temporary Token Duration") == 0
      )
        return "Temporary Token Duration";
      if (NameComparer.Compare(name, "Timeout") == 0 ||
          NameComparer.Compare(name, "Timeout") == 0
      )
        return "Timeout";
      if (NameComparer.Compare(name, "TypeDetectionScheme") == 0 ||
          NameComparer.Compare(name, "Type Detection Scheme") == 0
      )
        return "Type Detection Scheme";
      if (NameComparer.Compare(name, "URI") == 0 ||
          NameComparer.Compare(name, "URI") == 0
      )
        return "URI";
      if (NameComparer.Compare(name, "UseConnectionPooling") == 0 ||
          NameComparer.Compare(name, "Use Connection Pooling") == 0
      )
        return "Use Connection Pooling";
      if (NameComparer.Compare(name, "UseFastInsert") == 0 ||
          NameComparer.Compare(name, "Use Fast Insert") == 0
      )
        return "Use Fast Insert";
      if (NameComparer.Compare(name, "UseLakeFormation") == 0 ||
          NameComparer.Compare(name, "Use Lake Formation") == 0
      )
        return "Use Lake Formation";
      if (NameComparer.Compare(name, "User") == 0 ||
          NameComparer.Compare(name, "User") == 0
      )
        return "User";
      if (NameComparer.Compare(name, "UserDefinedViews") == 0 ||
          NameComparer.Compare(name, "User Defined Views") == 0
      )
        return "User Defined Views";
      if (NameComparer.Compare(name, "UseVirtualHosting") == 0 ||
          NameComparer.Compare(name, "Use Virtual Hosting") == 0
      )
        return "Use Virtual Hosting";
      if (NameComparer.Compare(name, "Verbosity") == 0 ||
          NameComparer.Compare(name, "Verbosity") == 0
      )
        return "Verbosity";
      if (NameComparer.Compare(name, "Views") == 0 ||
          NameComparer.Compare(name, "Views") == 0
      )
        return "Views";
      // Empty string for any name outside the set, the same input for which IsKnownSetting returns
      // false.
      return "";
    }

    /// <summary>
    /// Copies every setting into a PropertyDictionary as text, under a key built from the joined
    /// name, but only where the dictionary has no entry for that setting yet. Existing entries win,
    /// so values the caller already placed there keep priority over the fields. Flags are written
    /// as "True"/"False", ints through int.ToString, and strings as they are. The method only adds
    /// entries: it never removes or overwrites one.
    /// </summary>
    public override void CollectSettings(PropertyDictionary properties) {
      // Presence is tested with AttributeMatcher.ToLookupKey, while the value is stored under
      // AttributeMatcher.ToEntryName, both computed from the joined name "AccessKey" rather than
      // the spaced display name. Each string field is read with ToString(), which throws on null,
      // and ResetToDefaults and TrySetSetting (through Convert.ToString, which turns null into "")
      // leave these fields non-null.
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("AccessKey")))
        properties.Set(AttributeMatcher.ToEntryName("AccessKey"), accessKey.ToString());
      // After a reset aggregateFiles is false, so the entry becomes "False" with a capital F,
      // which is how bool.ToString renders it and not the lowercase form header's default uses.
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("AggregateFiles")))
        properties.Set(AttributeMatcher.ToEntryName("AggregateFiles"), this.aggregateFiles.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("AllowFormula")))
        properties.Set(AttributeMatcher.ToEntryName("AllowFormula"), this.allowFormula.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("AuthKey")))
        properties.Set(AttributeMatcher.ToEntryName("AuthKey"), authKey.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("AuthScheme")))
        properties.Set(AttributeMatcher.ToEntryName("AuthScheme"), authScheme.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("AuthToken")))
        properties.Set(AttributeMatcher.ToEntryName("AuthToken"), authToken.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("AutoCache")))
        properties.Set(AttributeMatcher.ToEntryName("AutoCache"), autoCache.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("AWSAccessKey")))
        properties.Set(AttributeMatcher.ToEntryName("AWSAccessKey"), this.awsAccessKey.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("AWSExternalId")))
        properties.Set(AttributeMatcher.ToEntryName("AWSExternalId"), awsExternalId.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("AWSPrincipalARN")))
        properties.Set(AttributeMatcher.ToEntryName("AWSPrincipalARN"), awsPrincipalArn.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("AWSRegion")))
        properties.Set(AttributeMatcher.ToEntryName("AWSRegion"), awsRegion.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("AWSRoleARN")))
        properties.Set(AttributeMatcher.ToEntryName("AWSRoleARN"), awsRoleArn.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("AWSSecretKey")))
        properties.Set(AttributeMatcher.ToEntryName("AWSSecretKey"), awsSecretKey.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("AWSSessionToken")))
        properties.Set(AttributeMatcher.ToEntryName("AWSSessionToken"), awsSessionToken.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("AzureAccessKey")))
        properties.Set(AttributeMatcher.ToEntryName("AzureAccessKey"), azureAccessKey.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("AzureEnvironment")))
        properties.Set(AttributeMatcher.ToEntryName("AzureEnvironment"), azureEnvironment.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("AzureSharedAccessSignature")))
        properties.Set(AttributeMatcher.ToEntryName("AzureSharedAccessSignature"), this.azureSharedAccessSignature.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("AzureStorageAccount")))
        properties.Set(AttributeMatcher.ToEntryName("AzureStorageAccount"), azureStorageAccount.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("AzureTenant")))
        properties.Set(AttributeMatcher.ToEntryName("AzureTenant"), azureTenant.ToString());
      // Ints are written through int.ToString, so batchSize after a reset becomes "0". A
      // dictionary that already holds a BatchSize entry keeps its own text instead.
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("BatchSize")))
        properties.Set(AttributeMatcher.ToEntryName("BatchSize"), this.batchSize.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("BrowsableSchemas")))
        properties.Set(AttributeMatcher.ToEntryName("BrowsableSchemas"), browsableSchemas.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("BufferChanges")))
        properties.Set(AttributeMatcher.ToEntryName("BufferChanges"), bufferChanges.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("CacheConnection")))
        properties.Set(AttributeMatcher.ToEntryName("CacheConnection"), cacheConnection.ToString());
      // The cache folder is written with its %APPDATA% token still in place. Nothing on the way
      // here expands environment variables.
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("CacheLocation")))
        properties.Set(AttributeMatcher.ToEntryName("CacheLocation"), this.cacheLocation.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("CacheMetadata")))
        properties.Set(AttributeMatcher.ToEntryName("CacheMetadata"), cacheMetadata.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("CacheProvider")))
        properties.Set(AttributeMatcher.ToEntryName("CacheProvider"), cacheProvider.ToString());
      // cacheTolerance becomes "600" after a reset, or whatever int TrySetSetting stored, negative
      // values included.
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("CacheTolerance")))
        properties.Set(AttributeMatcher.ToEntryName("CacheTolerance"), cacheTolerance.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("CallbackURL")))
        properties.Set(AttributeMatcher.ToEntryName("CallbackURL"), callbackUrl.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("Charset")))
        properties.Set(AttributeMatcher.ToEntryName("Charset"), charset.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("ClientCulture")))
        properties.Set(AttributeMatcher.ToEntryName("ClientCulture"), clientCulture.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("ConnectionLifeTime")))
        properties.Set(AttributeMatcher.ToEntryName("ConnectionLifeTime"), connectionLifeTime.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("ConnectionType")))
        properties.Set(AttributeMatcher.ToEntryName("ConnectionType"), connectionType.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("CredentialsLocation")))
        properties.Set(AttributeMatcher.ToEntryName("CredentialsLocation"), credentialsLocation.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("Culture")))
        properties.Set(AttributeMatcher.ToEntryName("Culture"), culture.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("CustomHeaders")))
        properties.Set(AttributeMatcher.ToEntryName("CustomHeaders"), customHeaders.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("CustomUrlParams")))
        properties.Set(AttributeMatcher.ToEntryName("CustomUrlParams"), customUrlParams.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("DefineTables")))
        properties.Set(AttributeMatcher.ToEntryName("DefineTables"), defineTables.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("EmptyValueMode")))
        properties.Set(AttributeMatcher.ToEntryName("EmptyValueMode"), emptyValueMode.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("EnableOleDbCompatibility")))
        properties.Set(AttributeMatcher.ToEntryName("EnableOleDbCompatibility"), enableOleDbCompatibility.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("ExcelFile")))
        properties.Set(AttributeMatcher.ToEntryName("ExcelFile"), excelFile.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("FirewallPassword")))
        properties.Set(AttributeMatcher.ToEntryName("FirewallPassword"), firewallPassword.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("FirewallPort")))
        properties.Set(AttributeMatcher.ToEntryName("FirewallPort"), firewallPort.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("FirewallServer")))
        properties.Set(AttributeMatcher.ToEntryName("FirewallServer"), firewallServer.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("FirewallType")))
        properties.Set(AttributeMatcher.ToEntryName("FirewallType"), firewallType.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("FirewallUser")))
        properties.Set(AttributeMatcher.ToEntryName("FirewallUser"), firewallUser.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("FolderId")))
        properties.Set(AttributeMatcher.ToEntryName("FolderId"), folderId.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("GenerateSchemaFiles")))
        properties.Set(AttributeMatcher.ToEntryName("GenerateSchemaFiles"), generateSchemaFiles.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("HasCrossSheetReferences")))
        properties.Set(AttributeMatcher.ToEntryName("HasCrossSheetReferences"), hasCrossSheetReferences.ToString());
      // header is already a string, so its entry is the stored text: "true" after a reset, "True"
      // if TrySetSetting was given the bool true. The two spellings are not unified before
      // writing.
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("Header")))
        properties.Set(AttributeMatcher.ToEntryName("Header"), header.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("IgnoreCalcError")))
        properties.Set(AttributeMatcher.ToEntryName("IgnoreCalcError"), ignoreCalcError.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("IncludeCustomNames")))
        properties.Set(AttributeMatcher.ToEntryName("IncludeCustomNames"), includeCustomNames.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("IncludeDropboxTeamResources")))
        properties.Set(AttributeMatcher.ToEntryName("IncludeDropboxTeamResources"), this.includeDropboxTeamResources.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("IncludeItemsFromAllDrives")))
        properties.Set(AttributeMatcher.ToEntryName("IncludeItemsFromAllDrives"), includeItemsFromAllDrives.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("IncludeSubdirectories")))
        properties.Set(AttributeMatcher.ToEntryName("IncludeSubdirectories"), this.includeSubdirectories.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("InitiateOAuth")))
        properties.Set(AttributeMatcher.ToEntryName("InitiateOAuth"), initiateOAuth.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("KerberosKDC")))
        properties.Set(AttributeMatcher.ToEntryName("KerberosKDC"), kerberosKdc.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("KerberosKeytabFile")))
        properties.Set(AttributeMatcher.ToEntryName("KerberosKeytabFile"), kerberosKeytabFile.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("KerberosRealm")))
        properties.Set(AttributeMatcher.ToEntryName("KerberosRealm"), kerberosRealm.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("KerberosServiceKDC")))
        properties.Set(AttributeMatcher.ToEntryName("KerberosServiceKDC"), kerberosServiceKdc.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("KerberosServiceRealm")))
        properties.Set(AttributeMatcher.ToEntryName("KerberosServiceRealm"), kerberosServiceRealm.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("KerberosSPN")))
        properties.Set(AttributeMatcher.ToEntryName("KerberosSPN"), kerberosSpn.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("KerberosTicketCache")))
        properties.Set(AttributeMatcher.ToEntryName("KerberosTicketCache"), kerberosTicketCache.ToString());
      // location is written unexpanded and independently of cacheLocation, so the two paths can
      // point at unrelated folders if only one was changed.
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("Location")))
        properties.Set(AttributeMatcher.ToEntryName("Location"), location.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("Logfile")))
        properties.Set(AttributeMatcher.ToEntryName("Logfile"), logfile.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("LogModules")))
        properties.Set(AttributeMatcher.ToEntryName("LogModules"), logModules.ToString());
      // maxLogFileCount becomes "-1" after a reset. The sign is kept as it is in the text handed
      // to the dictionary.
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("MaxLogFileCount")))
        properties.Set(AttributeMatcher.ToEntryName("MaxLogFileCount"), maxLogFileCount.ToString());
      // maxLogFileSize is already text with its unit suffix, so the entry reads "100MB" after a
      // reset, not a plain number.
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("MaxLogFileSize")))
        properties.Set(AttributeMatcher.ToEntryName("MaxLogFileSize"), maxLogFileSize.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("MaxRows")))
        properties.Set(AttributeMatcher.ToEntryName("MaxRows"), maxRows.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("MetadataDiscoveryURI")))
        properties.Set(AttributeMatcher.ToEntryName("MetadataDiscoveryURI"), metadataDiscoveryUri.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("MFASerialNumber")))
        properties.Set(AttributeMatcher.ToEntryName("MFASerialNumber"), mfaSerialNumber.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("MFAToken")))
        properties.Set(AttributeMatcher.ToEntryName("MFAToken"), mfaToken.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("NullValueMode")))
        properties.Set(AttributeMatcher.ToEntryName("NullValueMode"), nullValueMode.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("NullValues")))
        properties.Set(AttributeMatcher.ToEntryName("NullValues"), this.nullValues.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("OAuthAccessToken")))
        properties.Set(AttributeMatcher.ToEntryName("OAuthAccessToken"), oauthAccessToken.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("OAuthAccessTokenSecret")))
        properties.Set(AttributeMatcher.ToEntryName("OAuthAccessTokenSecret"), this.oauthAccessTokenSecret.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("OAuthAccessTokenURL")))
        properties.Set(AttributeMatcher.ToEntryName("OAuthAccessTokenURL"), this.oauthAccessTokenUrl.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("OAuthAuthorizationURL")))
        properties.Set(AttributeMatcher.ToEntryName("OAuthAuthorizationURL"), this.oauthAuthorizationUrl.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("OAuthClientId")))
        properties.Set(AttributeMatcher.ToEntryName("OAuthClientId"), oauthClientId.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("OAuthClientSecret")))
        properties.Set(AttributeMatcher.ToEntryName("OAuthClientSecret"), this.oauthClientSecret.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("OAuthExpiresIn")))
        properties.Set(AttributeMatcher.ToEntryName("OAuthExpiresIn"), oauthExpiresIn.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("OAuthGrantType")))
        properties.Set(AttributeMatcher.ToEntryName("OAuthGrantType"), oauthGrantType.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("OAuthIncludeCallbackURL")))
        properties.Set(AttributeMatcher.ToEntryName("OAuthIncludeCallbackURL"), oauthIncludeCallbackUrl.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("OAuthJWTCert")))
        properties.Set(AttributeMatcher.ToEntryName("OAuthJWTCert"), oauthJwtCert.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("OAuthJWTCertPassword")))
        properties.Set(AttributeMatcher.ToEntryName("OAuthJWTCertPassword"), this.oauthJwtCertPassword.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("OAuthJWTCertSubject")))
        properties.Set(AttributeMatcher.ToEntryName("OAuthJWTCertSubject"), this.oauthJwtCertSubject.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("OAuthJWTCertType")))
        properties.Set(AttributeMatcher.ToEntryName("OAuthJWTCertType"), oauthJwtCertType.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("OAuthJWTIssuer")))
        properties.Set(AttributeMatcher.ToEntryName("OAuthJWTIssuer"), oauthJwtIssuer.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("OAuthJWTSubject")))
        properties.Set(AttributeMatcher.ToEntryName("OAuthJWTSubject"), this.oauthJwtSubject.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("OAuthParams")))
        properties.Set(AttributeMatcher.ToEntryName("OAuthParams"), oauthParams.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("OAuthPasswordGrantMode")))
        properties.Set(AttributeMatcher.ToEntryName("OAuthPasswordGrantMode"), this.oauthPasswordGrantMode.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("OAuthRefreshToken")))
        properties.Set(AttributeMatcher.ToEntryName("OAuthRefreshToken"), oauthRefreshToken.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("OAuthRefreshTokenURL")))
        properties.Set(AttributeMatcher.ToEntryName("OAuthRefreshTokenURL"), this.oauthRefreshTokenUrl.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("OAuthRequestTokenURL")))
        properties.Set(AttributeMatcher.ToEntryName("OAuthRequestTokenURL"), this.oauthRequestTokenUrl.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("OAuthSettingsLocation")))
        properties.Set(AttributeMatcher.ToEntryName("OAuthSettingsLocation"), this.oauthSettingsLocation.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("OAuthTokenTimestamp")))
        properties.Set(AttributeMatcher.ToEntryName("OAuthTokenTimestamp"), this.oauthTokenTimestamp.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("OAuthVerifier")))
        properties.Set(AttributeMatcher.ToEntryName("OAuthVerifier"), oauthVerifier.ToString());
      // oauthVersion is written exactly as stored, so "2.0" after a reset, or "2" if it was set
      // from a double.
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("OAuthVersion")))
        properties.Set(AttributeMatcher.ToEntryName("OAuthVersion"), oauthVersion.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("Offline")))
        properties.Set(AttributeMatcher.ToEntryName("Offline"), offline.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("OracleNamespace")))
        properties.Set(AttributeMatcher.ToEntryName("OracleNamespace"), oracleNamespace.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("Orientation")))
        properties.Set(AttributeMatcher.ToEntryName("Orientation"), orientation.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("Other")))
        properties.Set(AttributeMatcher.ToEntryName("Other"), other.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("Password")))
        properties.Set(AttributeMatcher.ToEntryName("Password"), password.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("PoolIdleTimeout")))
        properties.Set(AttributeMatcher.ToEntryName("PoolIdleTimeout"), poolIdleTimeout.ToString());
      // Each pool value is written on its own key. The dictionary receives whatever pair was
      // stored, even a minimum above the maximum.
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("PoolMaxSize")))
        properties.Set(AttributeMatcher.ToEntryName("PoolMaxSize"), poolMaxSize.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("PoolMinSize")))
        properties.Set(AttributeMatcher.ToEntryName("PoolMinSize"), poolMinSize.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("PoolWaitTime")))
        properties.Set(AttributeMatcher.ToEntryName("PoolWaitTime"), poolWaitTime.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("ProjectId")))
        properties.Set(AttributeMatcher.ToEntryName("ProjectId"), projectId.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("ProxyAuthScheme")))
        properties.Set(AttributeMatcher.ToEntryName("ProxyAuthScheme"), proxyAuthScheme.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("ProxyAutoDetect")))
        properties.Set(AttributeMatcher.ToEntryName("ProxyAutoDetect"), this.proxyAutoDetect.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("ProxyExceptions")))
        properties.Set(AttributeMatcher.ToEntryName("ProxyExceptions"), proxyExceptions.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("ProxyPassword")))
        properties.Set(AttributeMatcher.ToEntryName("ProxyPassword"), proxyPassword.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("ProxyPort")))
        properties.Set(AttributeMatcher.ToEntryName("ProxyPort"), proxyPort.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("ProxyServer")))
        properties.Set(AttributeMatcher.ToEntryName("ProxyServer"), proxyServer.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("ProxySSLType")))
        properties.Set(AttributeMatcher.ToEntryName("ProxySSLType"), proxySslType.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("ProxyUser")))
        properties.Set(AttributeMatcher.ToEntryName("ProxyUser"), proxyUser.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("PseudoColumns")))
        properties.Set(AttributeMatcher.ToEntryName("PseudoColumns"), pseudoColumns.ToString());
      // The key is built from "Readonly" while the value comes from readOnly. After a reset the
      // entry reads "False".
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("Readonly")))
        properties.Set(AttributeMatcher.ToEntryName("Readonly"), this.readOnly.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("Recalculate")))
        properties.Set(AttributeMatcher.ToEntryName("Recalculate"), this.recalculate.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("Region")))
        properties.Set(AttributeMatcher.ToEntryName("Region"), region.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("RowScanDepth")))
        properties.Set(AttributeMatcher.ToEntryName("RowScanDepth"), rowScanDepth.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("RTK")))
        properties.Set(AttributeMatcher.ToEntryName("RTK"), rtk.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("Scope")))
        properties.Set(AttributeMatcher.ToEntryName("Scope"), scope.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("SecretKey")))
        properties.Set(AttributeMatcher.ToEntryName("SecretKey"), secretKey.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("SharePointEdition")))
        properties.Set(AttributeMatcher.ToEntryName("SharePointEdition"), sharePointEdition.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("ShowEmptyRows")))
        properties.Set(AttributeMatcher.ToEntryName("ShowEmptyRows"), showEmptyRows.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("SkipTop")))
        properties.Set(AttributeMatcher.ToEntryName("SkipTop"), skipTop.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("SSHAuthMode")))
        properties.Set(AttributeMatcher.ToEntryName("SSHAuthMode"), sshAuthMode.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("SSHClientCert")))
        properties.Set(AttributeMatcher.ToEntryName("SSHClientCert"), sshClientCert.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("SSHClientCertPassword")))
        properties.Set(AttributeMatcher.ToEntryName("SSHClientCertPassword"), sshClientCertPassword.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("SSHClientCertSubject")))
        properties.Set(AttributeMatcher.ToEntryName("SSHClientCertSubject"), sshClientCertSubject.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("SSHClientCertType")))
        properties.Set(AttributeMatcher.ToEntryName("SSHClientCertType"), sshClientCertType.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("SSHPassword")))
        properties.Set(AttributeMatcher.ToEntryName("SSHPassword"), sshPassword.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("SSHUser")))
        properties.Set(AttributeMatcher.ToEntryName("SSHUser"), sshUser.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("SSLClientCert")))
        properties.Set(AttributeMatcher.ToEntryName("SSLClientCert"), sslClientCert.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("SSLClientCertPassword")))
        properties.Set(AttributeMatcher.ToEntryName("SSLClientCertPassword"), sslClientCertPassword.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("SSLClientCertSubject")))
        properties.Set(AttributeMatcher.ToEntryName("SSLClientCertSubject"), sslClientCertSubject.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("SSLClientCertType")))
        properties.Set(AttributeMatcher.ToEntryName("SSLClientCertType"), sslClientCertType.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("SSLMode")))
        properties.Set(AttributeMatcher.ToEntryName("SSLMode"), this.sslMode.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("SSLServerCert")))
        properties.Set(AttributeMatcher.ToEntryName("SSLServerCert"), sslServerCert.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("SSOExchangeUrl")))
        properties.Set(AttributeMatcher.ToEntryName("SSOExchangeUrl"), this.ssoExchangeUrl.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("SSOLoginURL")))
        properties.Set(AttributeMatcher.ToEntryName("SSOLoginURL"), this.ssoLoginUrl.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("SSOProperties")))
        properties.Set(AttributeMatcher.ToEntryName("SSOProperties"), this.ssoProperties.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("StorageBaseURL")))
        properties.Set(AttributeMatcher.ToEntryName("StorageBaseURL"), storageBaseUrl.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("Tables")))
        properties.Set(AttributeMatcher.ToEntryName("Tables"), this.tables.ToString());
      // The duration is a string field, so it is written as stored, "3600" after a reset, with no
      // culture-dependent number formatting at this point.
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("TemporaryTokenDuration")))
        properties.Set(AttributeMatcher.ToEntryName("TemporaryTokenDuration"), temporaryTokenDuration.ToString());
      // timeout is an int, written through int.ToString, so "60" after a reset.
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("Timeout")))
        properties.Set(AttributeMatcher.ToEntryName("Timeout"), timeout.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("TypeDetectionScheme")))
        properties.Set(AttributeMatcher.ToEntryName("TypeDetectionScheme"), typeDetectionScheme.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("URI")))
        properties.Set(AttributeMatcher.ToEntryName("URI"), uri.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("UseConnectionPooling")))
        properties.Set(AttributeMatcher.ToEntryName("UseConnectionPooling"), useConnectionPooling.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("UseFastInsert")))
        properties.Set(AttributeMatcher.ToEntryName("UseFastInsert"), useFastInsert.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("UseLakeFormation")))
        properties.Set(AttributeMatcher.ToEntryName("UseLakeFormation"), useLakeFormation.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("User")))
        properties.Set(AttributeMatcher.ToEntryName("User"), this.user.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("UserDefinedViews")))
        properties.Set(AttributeMatcher.ToEntryName("UserDefinedViews"), this.userDefinedViews.ToString());
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("UseVirtualHosting")))
        properties.Set(AttributeMatcher.ToEntryName("UseVirtualHosting"), useVirtualHosting.ToString());
      // verbosity is text, so the entry is the stored string, "1" after a reset.
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("Verbosity")))
        properties.Set(AttributeMatcher.ToEntryName("Verbosity"), verbosity.ToString());
      // Views is the last setting handled. Once this branch runs, each of the 156 keys either was
      // already present or has been added, and no entry present before the call has been changed.
      if (!properties.ContainsKey(AttributeMatcher.ToLookupKey("Views")))
        properties.Set(AttributeMatcher.ToEntryName("Views"), views.ToString());
    }

  }
}
