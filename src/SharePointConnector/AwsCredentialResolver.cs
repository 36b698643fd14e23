/*
 * Builds AWS credentials into a command's settings from connection properties and an optional
 * profile in an AWS credentials file. ApplyAwsCredentials first copies plain keys, then picks one
 * path by auth scheme or provider type: EC2 instance roles, a SAML identity provider, Cognito, or
 * static access keys. The temporary-credential paths cache their results on the connection as
 * _accesskey, _secretkey, _sessiontoken and _expires, and reuse them until IsExpired reports them
 * stale. The EC2 and Cognito refreshes share one static lock, while ApplyRoleCredentials runs an
 * STS command through the context and publishes its result as an output record.
 */
using System;
using System.IO;
using EvdeFen.Sql;

namespace SharePointConnector {
  /// <summary>
  /// AWS connection setting helper methods
  /// </summary>
  internal class AwsCredentialResolver
  {

   /// <summary>
   /// Initialize a setting object based on connect properties
   /// </summary>
   /// <param name="settings">test setting </param>
   /// <param name="connection">IDataConnection object connection info.</param>
    public static void ApplyAwsAuthentication(JsonNodeBuilder settings, ConnectionContext2 connection) {
      // DataTypeConverter.J runs on the same settings and connection first, and
      // ApplyAwsCredentials then works on whatever that leaves in settings.
      DataTypeConverter.J(settings, connection);
      ApplyAwsCredentials(settings, connection);
    }
    
    /// <summary>
    /// Initialize a setting object based on connect properties
    /// </summary>
    /// <param name="settings">destination setting object</param>
    /// <param name="connection">IDataConnection instance. Could not be null</param>
    public static void ApplyAwsCredentials(JsonNodeBuilder settings, ConnectionContext2 connection) {
      // authScheme is compared case-insensitively in the branch below, so AwsEC2Roles and
      // awsec2roles select the same path.
      string authScheme = connection.GetConnectionProperty("authscheme");
      // profile is null when no credentials file is configured or derived, and every lookup helper
      // below then falls back to connection properties alone.
      AwsConfigFileReader.ProfileSettings profile = LoadCredentialsProfile(connection);

      // For each credential name the AWS-prefixed connection property is tried first, e.g.
      // AWSAccessKey for AccessKey; passing a null profile makes CopyProperty consult only the
      // connection.
      foreach(string property in CredentialProperties) {
        CopyProperty(connection, null, settings, "AWS" + property, property);
        // Only when jlu still gives an empty value do the profile entry, and after it the
        // unprefixed connection property, get a chance.
        if(AttributeMatcher.IsNullOrEmpty(settings.jlu(property))) {
          CopyProperty(connection, profile, settings, property, property);
        }
      }

      // These names use one spelling in settings, the profile and the connection, and a non-empty
      // profile value wins over the connection value.
      foreach(string property in ProfileProperties) {
        CopyProperty(connection, profile, settings, property);
      }

      AttributeMatcher.f(settings, new string[]{}, new string[]{ }, new string[]{"/json/__type",}, new string[]{"ExpiredTokenException",}, "CONTAINS");
      // The provider type is read for every scheme, although only the SAML branch uses it.
      AuthMode authMode = ProviderSettings.GetProviderType(connection);
      // UseOriginalCredentials defaults to false; when true it makes the EC2 branch always run
      // ApplyEc2Credentials and skips the cached-key block at the end.
      bool useOriginalCredentials = AttributeMatcher.ToBoolean(settings.jlu("UseOriginalCredentials"), false);
      // EC2 roles apply through either the AwsEC2Roles scheme or a UseEC2Roles flag, with the flag
      // taken from the profile when present there, else from the connection.
      if(AttributeMatcher.EqualsIgnoreCase(authScheme, "AwsEC2Roles") || GetProfileBool(connection, profile, "UseEC2Roles", false)) {
       bool hasSessionToken = !AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("_sessiontoken"));

        // ApplyEc2Credentials is skipped only when a cached session token exists, original
        // credentials are off and NeedsTemporaryCredentials is true; the cached underscore keys
        // applied at the end are then used instead.
        if (useOriginalCredentials || !hasSessionToken || !NeedsTemporaryCredentials(connection))
        {
          settings.cB("Ec2Credentials", "true");
          ApplyEc2Credentials(connection, settings);
        }
      } else if(authMode == AuthMode.Okta || authMode == AuthMode.Adfs || authMode == AuthMode.AzureAd || authMode == AuthMode.PingFederate) {
        // For Okta, ADFS, Azure AD and PingFederate, TemporaryTokenDuration from the profile or
        // connection is passed on as Duration when non-empty.
        if(!AttributeMatcher.IsNullOrEmpty(GetProfileValue(connection, profile, "TemporaryTokenDuration"))) {
          settings.cB("Duration", GetProfileValue(connection, profile, "TemporaryTokenDuration"));
         }

        // The RoleARN value gathered by the credential loop is repeated under the RoleArn spelling
        // before ApplySamlCredentials runs.
        settings.cB("RoleArn", settings.jlu("RoleARN"));
        settings.cB("TemporaryCredentials", "true");
        ApplySamlCredentials(connection, settings);
      } else if(AttributeMatcher.EqualsIgnoreCase(authScheme, "AwsCognitoBasic") || AttributeMatcher.EqualsIgnoreCase(authScheme, "AwsCognitoSrp")) {
        // Cognito credentials are stored only on the connection; settings receive them through the
        // underscore-property block at the end, unless original credentials were requested.
        ApplyCognitoCredentials(connection);
      } else {
        // Static keys: the user property stands in for AccessKey when neither the profile nor the
        // AWS properties supplied one, and a missing key with no user fails the connection.
        if(AttributeMatcher.IsNullOrEmpty(settings.jlu("AccessKey")) && !AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("user"))) {
          settings.cB("AccessKey", connection.GetConnectionProperty("user"));
        }
        else if(AttributeMatcher.IsNullOrEmpty(settings.jlu("AccessKey"))) {
          throw DynamoDbErrorMessages.CreateException("Connection Exception", "An Access Key must be specified.");
        }

        // password plays the same role for SecretKey, with its own error when both are empty.
        if(AttributeMatcher.IsNullOrEmpty(settings.jlu("SecretKey")) && !AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("password"))) {
          settings.cB("SecretKey", connection.GetConnectionProperty("password"));
        }
        else if(AttributeMatcher.IsNullOrEmpty(settings.jlu("SecretKey"))) {
          throw DynamoDbErrorMessages.CreateException("Connection Exception", "A Secret Key must be specified.");
        }

        // A SecurityToken in the profile or connection marks the keys as temporary, and the MFA
        // and duration settings are then not copied.
        if(!AttributeMatcher.IsNullOrEmpty(GetProfileValue(connection, profile, "SecurityToken"))) {
          settings.cB("SecurityToken", GetProfileValue(connection, profile, "SecurityToken"));
          settings.cB("TemporaryCredentials", "true");
        }
        else if(!AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("AwsSessionToken")))
        {
          // This branch is entered on the connection's AwsSessionToken, while the value is read
          // through GetProfileValue, where a profile entry of that name takes precedence.
          settings.cB("SecurityToken", GetProfileValue(connection, profile, "AwsSessionToken"));
          settings.cB("TemporaryCredentials", "true");
        }
        else {
          // Without any session token, MfaSerialNumber goes on as MfaSerial, MfaToken keeps its
          // name and TemporaryTokenDuration becomes Duration, each only when non-empty.
          if(!AttributeMatcher.IsNullOrEmpty(GetProfileValue(connection, profile, "MfaSerialNumber"))) {
            settings.cB("MfaSerial", GetProfileValue(connection, profile, "MfaSerialNumber"));
          }

          if(!AttributeMatcher.IsNullOrEmpty(GetProfileValue(connection, profile, "MfaToken"))) {
            settings.cB("MfaToken", GetProfileValue(connection, profile, "MfaToken"));
          }

          if(!AttributeMatcher.IsNullOrEmpty(GetProfileValue(connection, profile, "TemporaryTokenDuration"))) {
            settings.cB("Duration", GetProfileValue(connection, profile, "TemporaryTokenDuration"));
          }
        }
      }

      // These two properties are copied after the scheme branch, whichever path ran.
      if(!AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("ServerSideEncryption"))) {
        settings.cB("ServerSideEncryption", connection.GetConnectionProperty("ServerSideEncryption"));
      }

      if(!AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("_role_session_name"))) {
        settings.cB("_role_session_name", connection.GetConnectionProperty("_role_session_name"));
      }

      // Unless original credentials were requested, cached temporary keys on the connection
      // replace whatever the branches above placed in settings, each only when non-empty.
      if(!useOriginalCredentials)
      {
        if (!AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("_accesskey")))
        {
          settings.cB("AccessKey", connection.GetConnectionProperty("_accesskey"));
        }

        if (!AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("_secretkey")))
        {
          settings.cB("SecretKey", connection.GetConnectionProperty("_secretkey"));
        }

        if (!AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("_sessiontoken")))
        {
          settings.cB("SecurityToken", connection.GetConnectionProperty("_sessiontoken"));
        }
      }
    }
    
    /// <summary>
    /// Read credentials AWS credential file for the given connection properties
    /// </summary>
    /// <param name="connection">connection object</param>
    /// <returns>key-value map containing configurations</returns>
    public static AwsConfigFileReader.ProfileSettings LoadCredentialsProfile(ConnectionContext2 connection) {
      // An explicit AWSCredentialsFile always wins, and a default path is built only under the
      // AWSCredentialsFile auth scheme.
      String credentialsFile = connection.GetConnectionProperty("AWSCredentialsFile");
      string authScheme = connection.GetConnectionProperty("authscheme");
      if(AttributeMatcher.IsNullOrEmpty(credentialsFile) && AttributeMatcher.EqualsIgnoreCase(authScheme, "AWSCredentialsFile")) {
        credentialsFile = System.IO.Directory.GetParent(Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData)).FullName;
        if(Environment.OSVersion.Version.Major >= 6) {
          credentialsFile = System.IO.Directory.GetParent(credentialsFile).ToString();
        }

        if(!AttributeMatcher.IsNullOrEmpty(credentialsFile)) {
          // Any forward slash in the path selects the /.aws/credentials form, otherwise the
          // backslash form is used, and an existing trailing separator is not doubled.
          if(credentialsFile.IndexOf("/") > -1) {
            credentialsFile = credentialsFile + (credentialsFile.EndsWith("/") ? "" : "/") + ".aws/credentials";
          }
          else {
            credentialsFile = credentialsFile + (credentialsFile.EndsWith(@"\") ? "" : @"\") + @".aws\credentials";
          }
        }
      }

      if(!AttributeMatcher.IsNullOrEmpty(credentialsFile)) {
        // The profile name defaults to default; a file without that profile raises
        // ConnectorException instead of falling back to connection properties.
        string profileName = AttributeMatcher.Coalesce(connection.GetConnectionProperty("AWSCredentialsFileProfile"), "default");
        AwsConfigFileReader reader = new AwsConfigFileReader(credentialsFile);
        if(reader.GetProfiles().ContainsKey(profileName)) {
          return reader.GetProfiles().D(profileName);
        }
        else {
          throw new ConnectorException("AmazonadoUtilsV2", "Couldn't find any configurations for profile [" + profileName + "].");
        }
      }

      // null tells callers that no credentials file applies.
      return null;
    }
    
    /// <summary>
    /// Get property from a dictionary. Property specified in AWS credentials file overrides value set by connection or argument overriden list.
    /// </summary>
    /// <param name="connection"></param>
    /// <param name="config"></param>
    /// <param name="property"></param>
    /// <returns></returns>
    private static string GetProfileValue(ConnectionContext2 connection, AwsConfigFileReader.ProfileSettings config, string property) {
      // A profile entry that is present, even if empty, wins over the connection; only a null
      // profile value falls back.
      if(config != null && config.GetValue(property) != null) {
        return config.GetValue(property);
      }
      else {
        return connection.GetConnectionProperty(property);
      }
   }

    /// <summary>
    /// Uses the same precedence as GetProfileValue: profile text goes through ToBoolean with
    /// defaultValue, otherwise the connection's SN result is returned.
    /// </summary>
    private static bool GetProfileBool(ConnectionContext2 connection, AwsConfigFileReader.ProfileSettings config, string property, bool defaultValue) {
      if(config != null && config.GetValue(property) != null) {
        return AttributeMatcher.ToBoolean(config.GetValue(property), defaultValue);
      }
      else {
        return connection.SN(property, defaultValue);
      }
    }

    /// <summary>
    /// Set property in a setting instance using values from dictionary.  
    /// property specified in AWS credentials file overrides value set by connection or argument overriden list.
    /// </summary>
    /// <param name="connection"></param>
    /// <param name="config"></param>
    /// <param name="settings"></param>
    /// <param name="prop"></param>
    private static void CopyProperty(EvdeFen.Sql.IDataConnection connection, AwsConfigFileReader.ProfileSettings config, JsonNodeBuilder settings, string prop) {
      CopyProperty(connection, config, settings, prop, prop);
    }
    
    /// <summary>
    /// Unlike GetProfileValue, an empty profile value does not win here; the connection property is
    /// then tried, and when both are empty attr is left untouched.
    /// </summary>
    private static void CopyProperty(EvdeFen.Sql.IDataConnection connection, AwsConfigFileReader.ProfileSettings config, JsonNodeBuilder settings, string prop, string attr) {
      if(config != null && !AttributeMatcher.IsNullOrEmpty(config.GetValue(prop))) {
        settings.cB(attr, config.GetValue(prop));
        return;
      }

      if(!AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty(prop))) {
        settings.cB(attr, connection.GetConnectionProperty(prop));
      }
     }

    /// <summary>
    /// Retrieve temporary credentials from EC2 credential endpoint
    /// </summary>
    /// <param name="connection"></param>
    /// <param name="settings"></param>
    private static void ApplyEc2Credentials(ConnectionContext2 connection, JsonNodeBuilder settings) {
      // Double-checked expiry: the outer test skips the lock while cached keys are fresh, and the
      // inner test keeps a thread that waited on the lock from fetching again after another thread
      // already refreshed them.
      if(IsCredentialExpired(connection)) {
        lock(SyncRoot) {
          if(IsCredentialExpired(connection)) {
            // The value jlu returns for the empty name is saved here and, when non-empty, handed
            // back to cB after LoadCredentials, around a call made with usehttpkeepalive set to
            // false.
            string savedValue = settings.jlu("");

            settings.cB("usehttpkeepalive", "false");
            InstanceMetadataCredentials metadata = new InstanceMetadataCredentials(connection);
            metadata.LoadCredentials(settings);
            if(!AttributeMatcher.IsNullOrEmpty(savedValue)) {
              settings.cB("", savedValue);
            }

            // An empty token is the failure signal and is reported as a 500 error, leaving the
            // cached values as they were.
            if(!AttributeMatcher.IsNullOrEmpty(metadata.GetToken())) {
              connection.SetConnectionProperty("_accesskey", metadata.GetAccessKeyId());
              connection.SetConnectionProperty("_secretkey", metadata.GetSecretKey());
              connection.SetConnectionProperty("_sessiontoken", metadata.GetToken());
              connection.SetConnectionProperty("_expires", metadata.GetExpiration());
            }
            else {
              throw DynamoDbErrorMessages.CreateException("500", DynamoDbErrorMessages.FormatMessage("Unable to get Amazon EC2 credentials. Please make sure a Role is configured."));
            }
          }
        }
      }

      // Runs whether or not a refresh happened, so settings get the cached keys in both cases.
      settings.cB("AccessKey", connection.GetConnectionProperty("_accesskey"));
      settings.cB("SecretKey", connection.GetConnectionProperty("_secretkey"));
      settings.cB("SecurityToken", connection.GetConnectionProperty("_sessiontoken"));
    }

    /// <summary>
    /// Returns false for the root-key, Okta and ADFS schemes and for any provider type other than
    /// None; otherwise true when both MFA serial and token are set or a role ARN is found in the
    /// profile or connection.
    /// </summary>
    public static bool NeedsTemporaryCredentials(ConnectionContext2 connection) {
      string authScheme = AttributeMatcher.Coalesce(connection.GetConnectionProperty("authscheme"), "").ToLower();
      if("awsrootkeys".Equals(authScheme) || "awsokta".Equals(authScheme) || "awsadfs".Equals(authScheme)) {
        return false;
      }
      try {
          // A ConnectorException from the provider lookup is swallowed so the remaining checks
          // still run.
          if(ProviderSettings.GetProviderType(connection) != AuthMode.None) {
          return false;
        }
      }
      catch(ConnectorException) {
      }

      if(!AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("MfaSerialNumber")) && !AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("MfaToken"))) {
        return true;
      }
      // A missing profile is likewise ignored here, while ApplyAwsCredentials lets the same
      // exception propagate.
      try {
        AwsConfigFileReader.ProfileSettings profile = LoadCredentialsProfile(connection);
        if(profile != null && !AttributeMatcher.IsNullOrEmpty(profile.GetValue("RoleARN"))) {
          return true;
        }
      }
      catch(ConnectorException) {
      }

      // AWSRoleARN is preferred over RoleARN, and either one being non-empty makes the result
      // true.
      return !AttributeMatcher.IsNullOrEmpty(AttributeMatcher.Coalesce(connection.GetConnectionProperty("AWSRoleARN"), connection.GetConnectionProperty("RoleARN")));
    }

    /// <summary>
    /// Runs AwsAssumeRole when a role ARN is known and AwsGetSessionToken otherwise, caches the
    /// first result's keys on the connection, and pushes one output record describing them.
    /// </summary>
    public static void ApplyRoleCredentials(ConnectionContext context, ConnectionContext2 connection, JsonNodeBuilder settings) {
      JsonNodeBuilder request = context.CreateInput();
      AttributeMatcher.CopyAttributes(settings, request, false);

      // The role comes from the command first, then the connection, each preferring RoleARN over
      // AWSRoleARN.
      string commandRole = AttributeMatcher.Coalesce(request.jlu("RoleARN"), request.jlu("AWSRoleARN"));
      string connectionRole = AttributeMatcher.Coalesce(connection.GetConnectionProperty("RoleARN"), connection.GetConnectionProperty("AWSRoleARN"));
      string roleArn = AttributeMatcher.Coalesce(commandRole, connectionRole);

      /* Setting aws specific connection properties */
      request.cB("RoleArn", roleArn);
      /* Setting generalized connection properties */
      request.cB("TemporaryCredentials", "true");
      request.cB("encodingsensitiveattributes", "true");
      // Lists the three response fields as sensitive, next to the encodingsensitiveattributes
      // flag.
      request.cB("sensitiveresponseattributes", "AccessKeyId,SecretAccessKey,SessionToken");
      
      ICommand command = new AwsGetSessionToken();
      if(!AttributeMatcher.IsNullOrEmpty(roleArn)) {
        command = new AwsAssumeRole();
      }

      // Only results[0] is used; an empty result array raises a 500 error instead of pushing a
      // record.
      JsonNodeBuilder[] results = context.ExecuteForRecords(command, request);
      if(results.Length > 0) {
        string accessKey = results[0].jlu("accesskeyid");
        string secretKey = results[0].jlu("secretaccesskey");
        string sessionToken = results[0].jlu("sessiontoken");
        string expiration = results[0].jlu("expiration");
        connection.SetConnectionProperty("_accesskey", accessKey);
        connection.SetConnectionProperty("_secretkey", secretKey);
        connection.SetConnectionProperty("_sessiontoken", sessionToken);
        connection.SetConnectionProperty("_expires", expiration);
        if(!AttributeMatcher.IsNullOrEmpty(expiration)) {
          // credentialsexpiresin is the difference of the two ja values written as a string, and
          // is omitted when no expiration came back.
          long expiresAt = DateTimeValue2.y(expiration, "").ja();
          long now = DateTimeValue2.T().ja();
          context.GetOutput().cB("credentialsexpiresin", Convert.ToString(expiresAt - now));
        }
        // credentialstoken uses the connection property names as keys, so the record mirrors what
        // was cached on the connection above.
        context.GetOutput().cB("credentialstoken", AttributeMatcher.DX("_accesskey={0};_secretkey={1};_sessiontoken={2};_expires={3}", accessKey, secretKey, sessionToken, expiration));
        context.PushRecord();
      }
      else {
        throw DynamoDbErrorMessages.CreateException("500", DynamoDbErrorMessages.FormatMessage("Unable to retrieve temporary credentials with Role: [{0}]."), roleArn);
      }
    }

    /// <summary>
    /// Retrieve temporary credentials using SAML API
    /// </summary>
    /// <param name="connection"></param>
    /// <param name="settings"></param>
    private static void ApplySamlCredentials(ConnectionContext2 connection, JsonNodeBuilder settings) {
      // Only a stale cache triggers a new SAML assertion; otherwise the method goes straight to
      // copying the cached keys at the end.
      if(IsCredentialExpired(connection)) {
        ProviderSettings.LoadSsoProperties(connection, settings);
        // samlResponse stays null for any other provider type, which leads to the error at the end
        // naming the provider.
        string samlResponse = null;
        AuthMode authMode = ProviderSettings.GetProviderType(connection);
        if(authMode == AuthMode.Okta) {
          samlResponse = new OktaAuthenticator(connection).FormatValue(null);
        }
        else if(authMode == AuthMode.Adfs) {
          samlResponse = new AdfsAuthenticator(connection, "urn:amazon:webservices").FormatValue(null);
        }
        else if(authMode == AuthMode.AzureAd) {
          /* for OAuthv2 collection */
          OAuthHelper.p(connection, settings, null, null);
          // For Azure AD the OAuth result is read from Token, falling back to OAuthAccessToken.
          samlResponse = AttributeMatcher.Coalesce(settings.jlu("Token"), settings.jlu("OAuthAccessToken"));
        }
        else if(authMode == AuthMode.PingFederate) {
          samlResponse = new PingFederateAuthenticator(connection, connection.GetConnectionProperty("SSOExchangeUrl")).FormatValue(null);
        }
        if(!AttributeMatcher.IsNullOrEmpty(samlResponse)) {
          // The assertion is passed to cB under the empty name before RequestCredentials runs on
          // the same settings.
          settings.cB("", samlResponse);
          StsClientBase credentialsClient;

          // Only when either ARN is missing are both taken from the assertion's Role attribute,
          // replacing any one that was set.
          if(AttributeMatcher.IsNullOrEmpty(settings.jlu("RoleARN")) || AttributeMatcher.IsNullOrEmpty(settings.jlu("PrincipalARN"))) {
            if(connection.GetLogger() != null) {
              connection.GetLogger().Log(LogLevel.INFO, LogModules.j, "The AWSPrincipalARN or AWSRoleARN connection property is empty. Trying to extract them from the SAML response.");
            }
            // yS is applied to the response before parsing, and exactly one role and principal
            // pair is accepted; any other count ends in the exception below.
            ItemList<string[]> arns = ExtractRoleArns(AttributeMatcher.yS(samlResponse));
            if(arns.D() == 1) {
              settings.cB("RoleARN", arns.T(0)[0]);
              settings.cB("PrincipalARN", arns.T(0)[1]);
            } else {
              if(connection.GetLogger() != null) {
                connection.GetLogger().Log(LogLevel.INFO, LogModules.j, "Found more than one RoleARN/PrincipalARN pair in the SAML response. Please set AWSPrincipalARN and AWSRoleARN manually.");
              }
              throw new ConnectorException("AmazonAdoUtilsV2", "Found more than one RoleARN/PrincipalARN pair in the SAML response. Please set AWSPrincipalARN and AWSRoleARN manually.");
            }
          }

          // UseLakeFormation, default false, swaps in the Lake Formation SAML client; both clients
          // expose the getters used below.
          if (connection.SN("UseLakeFormation",false))
          {
            credentialsClient = new LakeFormationSamlCredentials();
          } else
          {
            credentialsClient = new AwsAssumeRoleWithSaml();
          }
          credentialsClient.RequestCredentials(connection, settings);

          // As in the EC2 path, an empty session token is the failure signal and leaves the cache
          // unchanged.
          if(!AttributeMatcher.IsNullOrEmpty(credentialsClient.GetSessionToken())) {
            connection.SetConnectionProperty("_accesskey", credentialsClient.GetAccessKeyId());
            connection.SetConnectionProperty("_secretkey", credentialsClient.GetSecretAccessKey());
            connection.SetConnectionProperty("_sessiontoken", credentialsClient.GetSessionToken());
            connection.SetConnectionProperty("_expires", credentialsClient.GetExpiration());
          }
          else {
            throw DynamoDbErrorMessages.CreateException("500", DynamoDbErrorMessages.FormatMessage("Unable to retrieve temporary credentials with Role: [{0}]."), settings.jlu("RoleARN"));
          }
        }
        else {
          throw DynamoDbErrorMessages.CreateException("500", DynamoDbErrorMessages.FormatMessage("Unable to retrieve the SAML response from the {0} identity provider."), ProviderSettings.GetProviderName(authMode));
        }
      }

      settings.cB("AccessKey", connection.GetConnectionProperty("_accesskey"));
      settings.cB("SecretKey", connection.GetConnectionProperty("_secretkey"));
      settings.cB("SecurityToken", connection.GetConnectionProperty("_sessiontoken"));
    }

    /// <summary>
    /// Uses the yyyy-MM-dd'T'HH:mm:ssZ pattern for _expires, while the Cognito path passes UNIX
    /// instead.
    /// </summary>
    public static bool IsCredentialExpired(ConnectionContext2 connection) {
      return IsExpired(connection, "yyyy-MM-dd'T'HH:mm:ssZ");
    }

    private static bool IsExpired(ConnectionContext2 connection, string format) {
      // An absent _expires counts as expired, so the first call on a fresh connection always
      // fetches credentials.
      if(AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("_expires")))
        return true;

      DateTimeValue2 expires = DateTimeValue2.y(connection.GetConnectionProperty("_expires"), format);
      DateTimeValue2 now = DateTimeValue2.T();
      // A gap under 120 between the two ja values, including any negative gap, counts as expired,
      // so renewal starts before the stored expiry is reached.
      return expires.ja() - now.ja() < 120;
    }

    /// <summary>
    /// Finds the AttributeStatement child whose Name is the AWS Role attribute URI, then splits
    /// each of its values at the comma into a role ARN and a SAML provider ARN.
    /// </summary>
    private static ItemList<string[]> ExtractRoleArns(String samlResponse) {
      ItemList<string[]> arns = new ItemList<string[]>();
      IncrementalXmlParser reader = new IncrementalXmlParser(null);
      reader.FeedText(samlResponse);

      string root = null;
      // Both the samlp and saml2p root prefixes are accepted, and the first one present is used.
      string[] roots = { "/samlp:Response","/saml2p:Response"};

      foreach(string candidate in roots) {
        if(reader.HasElement(candidate)) {
          root = candidate;
          break;
        }
      }
      if(AttributeMatcher.IsNullOrEmpty(root)) {
        throw new ConnectorException("AmazonAdoUtilsV2", "Getting Arn is failed. The XPath is not found.");
      }
      bool found = false;
      reader.Select(root + "/Assertion/AttributeStatement");
      int statementCount = reader.CountChildren();
      int statement = 0;
      for(; statement < statementCount; statement++) {
        // Selection positions count from 1, hence statement + 1 in every path built here.
        reader.Select(root + "/Assertion/AttributeStatement/[" + (statement + 1) + "]");
        int attributeCount = reader.v();
        for(int attribute = 0; attribute < attributeCount; attribute++) {
          // Attributes are matched by index, comparing the attribute name with Name and e of the
          // same index with the Role URI, both case-insensitively.
          if(AttributeMatcher.EqualsIgnoreCase("Name", reader.GetAttributeName(attribute)) && AttributeMatcher.EqualsIgnoreCase("https://aws.amazon.com/SAML/Attributes/Role", reader.e(attribute))) {
            found = true;
            break;
          }
        }
        // statement keeps the index of the matching child after the break and is reused to select
        // its values below.
        if(found)
          break;
      }

      if(!found) {
        throw new ConnectorException("AmazonAdoUtilsV2", "Getting Arn failed. The Arn Attribute was not found.");
      }

      reader.Select(root + "/Assertion/AttributeStatement/[" + (statement + 1) + "]");
      int valueCount = reader.CountChildren();
      for(int value = 0; value < valueCount; value++) {
        reader.Select(root + "/Assertion/AttributeStatement/[" + (statement + 1) + "]/[" + (value + 1) + "]");
        string text = reader.h();
        string[] parts = AttributeMatcher.Split(text, ",");
        // Each value must split into exactly two parts, such as
        // arn:aws:iam::1:role/R,arn:aws:iam::1:saml-provider/P; anything else throws.
        if(parts == null || parts.Length != 2) {
          throw new ConnectorException("AmazonAdoUtilsV2", "Getting Arn failed. The Arn format is incorrect. arns:" + text);
        }
        string[] pair = null;
        // Pairs are stored role first and provider second, whichever order they arrive in, and a
        // value matching neither order is skipped without error.
        if(parts[0].Contains(":role") && parts[1].Contains(":saml-provider")) {
          pair = parts;
        }
        else if(parts[1].Contains(":role") && parts[0].Contains(":saml-provider")) {
          pair = new string[] { parts[1], parts[0] };
        }
        if(pair != null) {
          arns.Add(pair);
        }
      }
      return arns;
    }

    /// <summary>
    /// Retrieve temporary credentials using Cognito API
    /// </summary>
    /// <param name="connection"></param>
    private static void ApplyCognitoCredentials(ConnectionContext2 connection) {
      // Cognito expiry is checked in the UNIX format under the same double-checked lock as the EC2
      // path, and the results go only to the connection.
      if(IsExpired(connection, "UNIX")) {
        lock(SyncRoot) {
          if(IsExpired(connection, "UNIX")) {
            CognitoAuthenticator cognito = new CognitoAuthenticator(connection);
            cognito.FetchCredentials();
            if(!AttributeMatcher.IsNullOrEmpty(cognito.GetSessionToken())) {
              connection.SetConnectionProperty("_accesskey", cognito.GetAccessKeyId());
              connection.SetConnectionProperty("_secretkey", cognito.GetSecretKey());
              connection.SetConnectionProperty("_sessiontoken", cognito.GetSessionToken());
              connection.SetConnectionProperty("_expires", cognito.GetExpiration());
            }
            else {
              throw DynamoDbErrorMessages.CreateException("500", DynamoDbErrorMessages.FormatMessage("Unable to retrieve the temporary AWS credentials from AWS Cognito."));
            }
          }
        }
      }
    }
  
    /// <summary>
    /// Copied under the same name in ApplyAwsCredentials, with a non-empty profile value winning.
    /// </summary>
    private static string[] ProfileProperties = new string[]{"MfaSerialNumber", "MfaToken", "TemporaryTokenDuration", "AwsExternalId", "PageSize", "Timeout", "Location", "hidingrequest", "hidingresponse"};
    /// <summary>
    /// Looked up first with an AWS prefix on the connection, then in the profile and unprefixed.
    /// </summary>
    private static string[] CredentialProperties = new string[]{"AccessKey", "SecretKey", "Region", "RoleARN", "PrincipalARN", "UseVirtualHosting"};
    /// <summary>
    /// Static, so EC2 and Cognito refreshes on different connections in the process also wait for
    /// each other.
    /// </summary>
    private static object SyncRoot = new object();

  }
}
