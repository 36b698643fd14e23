/*
 * Connects connection properties to command settings for several storage providers. Most Apply
 * methods fill a setting only where the command left it empty, trying one or more alternative
 * connection property names in a fixed order. The Run methods wrap a specific action or command
 * and pass it to the context with the given settings. AWS-style helpers delegate credentials to
 * AwsCredentialResolver before applying region rules, and the Azure helpers share
 * ApplyAzureStorageSettings before adding OAuth 2.0 markers.
 */
using System;
using EvdeFen.Sql;

namespace SharePointConnector
{
    internal class ConnectionAuthHelpers
    {
      /// <summary>
      /// First, check versioning in service command category.
      /// Second, check versioning in ADO.NET connection.
      /// </summary>
      /// <param name="settings">Command properties</param>
      /// <param name="connection">Connection Properties</param>
      public static void ApplyOAuthSettings(JsonNodeBuilder settings, EvdeFen.Sql.IDataConnection connection) {
        // A command-level OAuthVersion wins outright; the connection's OAuthVersion is used only
        // when version is empty or disabled and the connection value is not itself disabled,
        // compared case-insensitively.
        if(!AttributeMatcher.IsNullOrEmpty(settings.jlu("OAuthVersion"))) {
          settings.cB("version", settings.jlu("OAuthVersion"));
        } else if(AttributeMatcher.IsNullOrEmpty(settings.jlu("version")) || settings.jlu("version").ToLower().Equals("disabled")) {
           // Example: a command version of Disabled with a connection OAuthVersion of 2.0 gives
           // version 2.0, whereas a connection value of DISABLED leaves it as is.
           if(!AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("OAuthVersion")) && !connection.GetConnectionProperty("OAuthVersion").ToLower().Equals("disabled")) {
              settings.cB("version", connection.GetConnectionProperty("OAuthVersion"));
           }
        }

        // Each token, client and browser field below is filled from its OAuth-prefixed connection
        // property only when the command left it empty.
        if(AttributeMatcher.IsNullOrEmpty(settings.jlu("token")) && !AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("OAuthAccessToken"))) {
          settings.cB("token", connection.GetConnectionProperty("OAuthAccessToken"));
        }

        if(AttributeMatcher.IsNullOrEmpty(settings.jlu("token_secret")) && !AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("OAuthAccessTokenSecret"))) {
          settings.cB("token_secret", connection.GetConnectionProperty("OAuthAccessTokenSecret"));
        }

        if(AttributeMatcher.IsNullOrEmpty(settings.jlu("client_id")) && !AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("OAuthClientId"))) {
          settings.cB("client_id", connection.GetConnectionProperty("OAuthClientId"));
        }

        if(AttributeMatcher.IsNullOrEmpty(settings.jlu("client_secret")) && !AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("OAuthClientSecret"))) {
          settings.cB("client_secret", connection.GetConnectionProperty("OAuthClientSecret"));
        }

        if(AttributeMatcher.IsNullOrEmpty(settings.jlu("launch_browser_cmd")) && !AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("OAuthLaunchBrowserCmd"))) {
          settings.cB("launch_browser_cmd", connection.GetConnectionProperty("OAuthLaunchBrowserCmd"));
        }
      }

      /// <summary>
      /// Link the AmazonS3Region, AWSResolvedRegion, and Region connection properties.
      /// </summary>
     /// <param name="settings">STD.AST for the command</param>
    /// <param name="connection">Connection being used.</param>
      public static void ApplyRegionSettings(JsonNodeBuilder settings, EvdeFen.Sql.IDataConnection connection) {
         /* special processing for connection variations with AmazonS3Region */
         if(AttributeMatcher.IsNullOrEmpty(settings.jlu("AmazonS3Region")) && !AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("AmazonS3Region"))) {
           // AmazonS3Region on the connection is passed on as Region when the command has no
           // AmazonS3Region of its own.
           settings.cB("Region", connection.GetConnectionProperty("AmazonS3Region"));
         }
         // Credentials are applied between the two region steps, so the credential loop may still
         // replace Region with an AWSRegion or profile value before the final resolution.
         AwsCredentialResolver.ApplyAwsCredentials(settings, (ConnectionContext2)connection);
         /*set the client region to the S3 bucket locale*/
         if(!AttributeMatcher.IsNullOrEmpty(settings.jlu("AWSResolvedRegion"))) {
          // AWSResolvedRegion takes precedence; otherwise any Region is passed through
          // AwsRegionMapper.ResolveRegion.
          settings.cB("Region", settings.jlu("AWSResolvedRegion"));
        }
        else if(!AttributeMatcher.IsNullOrEmpty(settings.jlu("Region"))) {
          settings.cB("Region", AwsRegionMapper.ResolveRegion(settings.jlu("Region")));
        }
         
      }

      /// <summary>
      /// Apply the AWS credentials and the default region of the provider type.
      /// </summary>
      /// <param name="context">Current action context.</param>
      /// <param name="settings">STD.AST for the command</param>
      /// <param name="connection">Connection being used.</param>
      /// <param name="providerType">Provider type.</param>
      public static void ApplyOracleRegion(ConnectionContext context, JsonNodeBuilder settings, EvdeFen.Sql.IDataConnection connection, StorageKind providerType) {
        AwsCredentialResolver.ApplyAwsCredentials(settings, (ConnectionContext2)connection);
        // defaultRegion stays null for kinds other than Oracle and Amazon, and Region is then
        // written only when the connection has one.
        string defaultRegion = null;
        if(providerType == StorageKind.Oracle) {
          defaultRegion = "us-ashburn-1";
          // OracleNamespace is copied only for Oracle and only when the command lacks one.
          if(AttributeMatcher.IsNullOrEmpty(settings.jlu("OracleNamespace")) && !AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("OracleNamespace"))) {
              settings.cB("OracleNamespace", connection.GetConnectionProperty("OracleNamespace"));
          }
        }
        else if(providerType == StorageKind.Amazon) {
          defaultRegion = "us-east-1";
        }

        if(defaultRegion != null) {
          // The connection's Region is preferred over the default; e.g. Oracle with no Region
          // property gives us-ashburn-1.
          settings.cB("Region", AttributeMatcher.Coalesce(connection.GetConnectionProperty("Region"), defaultRegion));
        }
        else if(!AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("Region"))) {
          settings.cB("Region", connection.GetConnectionProperty("Region"));
        }
      
      // UseVirtualHosting defaults to true when neither the command nor the credential step
      // supplied it.
      if(AttributeMatcher.IsNullOrEmpty(settings.jlu("UseVirtualHosting"))) {
        settings.cB("UseVirtualHosting", AttributeMatcher.Coalesce(connection.GetConnectionProperty("UseVirtualHosting"), "true"));
      }
     }


      /// <summary>
      /// These thin wrappers pass settings and connection straight to the provider-specific
      /// builders.
      /// </summary>
      public static void ApplyGenericSettings(JsonNodeBuilder settings, EvdeFen.Sql.IDataConnection connection) {
        BoxConnectionBuilder.ApplyBoxConnection(connection, settings);
      }

      public static void ApplyProviderSettings(ConnectionContext context, JsonNodeBuilder settings) {
        BoxConnectionBuilder.ApplyBoxSettings(context, settings);
      }

      /// <summary>
      /// The Invoke-based runners take no calling command, unlike the ExecuteCommand-based ones
      /// further down, which pass it along.
      /// </summary>
      public static void RunGetAuthorizeUrlAction(ConnectionContext context, JsonNodeBuilder settings) {
         context.Invoke(new GetAuthorizeUrlAction(), settings);
      }

      public static void RunOAuthTokenAction(ConnectionContext context, JsonNodeBuilder settings) {
         context.Invoke(new OAuthTokenAction(), settings);
      }

      public static void RunRefreshTokenAction(ConnectionContext context, JsonNodeBuilder settings) {
        context.Invoke(new RefreshTokenAction(), settings);
      }

      public static void ApplyPrimarySettings(JsonNodeBuilder settings, EvdeFen.Sql.IDataConnection connection) {
         DriveConnectionBuilder.ApplySettings(connection, settings);
      }

      public static void ApplyPrimaryRequest(ConnectionContext context, JsonNodeBuilder settings) {
         DriveConnectionBuilder.ApplyDriveSettings(context, settings);
      }

      public static void RunGoogleAuthorizationSetup(ConnectionContext context, JsonNodeBuilder settings, IConnectionCommand command) {
         context.ExecuteCommand(new GoogleAuthorizationSetup(), settings, command);
      }
      
      public static void RunGetOAuthAccessToken(ConnectionContext context, JsonNodeBuilder settings, IConnectionCommand command) {
         context.ExecuteCommand(new GetOAuthAccessToken(), settings, command);
      }

      public static void ApplyDropboxTeamSettings(JsonNodeBuilder settings, EvdeFen.Sql.IDataConnection connection) {
         // DropboxAuth runs without a context here, and IncludeTeamResources then defaults to
         // false.
         new DropboxAuth().Run(null, connection, settings);
         settings.cB("IncludeTeamResources", AttributeMatcher.Coalesce(connection.GetConnectionProperty("IncludeDropboxTeamResources"), "false"));
      }

      public static void ApplyDropboxConnection(ConnectionContext context, JsonNodeBuilder settings) {
         // With a context, the connection is taken from the context object named connection
         // instead of being passed in.
         new DropboxAuth().Run(context, (EvdeFen.Sql.IDataConnection)context.GetObject("connection"), settings);
      }

      public static void RunOfflineTokenConfig(ConnectionContext context, JsonNodeBuilder settings, IConnectionCommand command) {
         context.ExecuteCommand(new OfflineTokenConfig(), settings, command);
      }

      public static void RunOfflineAccessTokenConfig(ConnectionContext context, JsonNodeBuilder settings, IConnectionCommand command) {
         context.ExecuteCommand(new OfflineAccessTokenConfig(), settings, command);
      }

      public static void RunJsonRequestConfig(ConnectionContext context, JsonNodeBuilder settings, IConnectionCommand command) {
         context.ExecuteCommand(new JsonRequestConfig(), settings, command);
      }

    /// <summary>
    /// Populate AST with connection properties related to Azure.
    /// </summary>
    /// <param name="settings"></param>
    /// <param name="connection"></param>
    private static void ApplyAzureStorageSettings(JsonNodeBuilder settings, EvdeFen.Sql.IDataConnection connection) {
        // account comes from the command, else AzureStorageAccount, AzureAccount, then Account;
        // the nested Coalesce calls fix that order.
        settings.cB("account", AttributeMatcher.Coalesce(settings.jlu("account"), AttributeMatcher.Coalesce(connection.GetConnectionProperty("AzureStorageAccount"), AttributeMatcher.Coalesce(connection.GetConnectionProperty("AzureAccount"), connection.GetConnectionProperty("Account")))));

        // accesskey and AzureSharedAccessSignature each prefer the Azure-prefixed connection
        // property over the generic one, and are left alone when the command set them.
        if(AttributeMatcher.IsNullOrEmpty(settings.jlu("accesskey"))) {
          if(!AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("AzureAccessKey"))) {
            settings.cB("accesskey", connection.GetConnectionProperty("AzureAccessKey"));
          }
          else if(!AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("accesskey"))) {
            settings.cB("accesskey", connection.GetConnectionProperty("accesskey"));
          }
        }

        if(AttributeMatcher.IsNullOrEmpty(settings.jlu("AzureSharedAccessSignature"))) {
          if(!AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("AzureSharedAccessSignature"))) {
            settings.cB("AzureSharedAccessSignature", connection.GetConnectionProperty("AzureSharedAccessSignature"));
          }
          else if(!AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("SharedAccessSignature"))) {
            settings.cB("AzureSharedAccessSignature", connection.GetConnectionProperty("SharedAccessSignature"));
          }
        }

        // AzureEnvironment comes from the connection alone, GLOBAL when it has none.
        settings.cB("AzureEnvironment", AttributeMatcher.Coalesce(connection.GetConnectionProperty("AzureEnvironment"), "GLOBAL"));
    }

    public static void RunDataLakeAuthUrlProvider(ConnectionContext context, JsonNodeBuilder settings, IConnectionCommand command) {
      context.ExecuteCommand(new DataLakeAuthUrlProvider(), settings, command);
    }
	
    public static void RunDataLakeTokenProvider(ConnectionContext context, JsonNodeBuilder settings, IConnectionCommand command) {
        context.ExecuteCommand((ICommand)new DataLakeTokenProvider(), settings, command);
    }
    
    /// <summary>
    /// Perform connection properties mapping to SAST Object model actions for Azure.
    /// </summary>
    /// <param name="settings"></param>
    /// <param name="connection"></param> 
    public static void ApplyAzureDataLakeSettings(JsonNodeBuilder settings, EvdeFen.Sql.IDataConnection connection) {      
        // Shares the account, key and signature mapping with ApplyOAuthBasicSettings, then adds
        // generation and filesystem with the same command-first, Azure-prefixed-next order.
        ApplyAzureStorageSettings(settings, connection); 
        if(AttributeMatcher.IsNullOrEmpty(settings.jlu("generation"))) {
          if(!AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("AzureDataLakeStoreGeneration"))) { 
            settings.cB("generation", connection.GetConnectionProperty("AzureDataLakeStoreGeneration"));
          }
          else if(!AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("generation"))) {
            settings.cB("generation", connection.GetConnectionProperty("generation"));
          }
      }
      if(AttributeMatcher.IsNullOrEmpty(settings.jlu("filesystem"))) {
          if(!AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("AzureFileSystem"))) {
            settings.cB("filesystem", connection.GetConnectionProperty("AzureFileSystem"));
          }
          else if(!AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("filesystem"))) {
            settings.cB("filesystem", connection.GetConnectionProperty("filesystem"));
          }
      }
      // OAuthVersion is fixed at 2.0, and GrantType takes grant_type, else oauthgranttype, from
      // the settings themselves.
      settings.cB("OAuthVersion", "2.0");
      settings.cB("GrantType", AttributeMatcher.Coalesce(settings.jlu("grant_type"), settings.jlu("oauthgranttype")));
    }

    public static void ApplyOAuthFromConnection(JsonNodeBuilder settings, ConnectionContext context) {
      // A new GraphAuthorizerBase builds the OAuth node from the context; its grant_type is
      // repeated as granttype before every attribute is copied into settings.
      JsonNodeBuilder oauthSettings = new GraphAuthorizerBase().GetConnection(context);
      oauthSettings.cB("oauthversion", "2.0");
      oauthSettings.cB("granttype", oauthSettings.jlu("grant_type"));
      AttributeMatcher.CopyAttributes(oauthSettings, settings, false);
    }

    public static void RunItemPostAction(ConnectionContext context, JsonNodeBuilder settings, IConnectionCommand command) {
      context.Invoke(new SharePointGraphStorage.ItemPostAction(), settings);
    }

    public static void RunItemGetAction(ConnectionContext context, JsonNodeBuilder settings, IConnectionCommand command) {
      context.Invoke(new SharePointGraphStorage.ItemGetAction(), settings);
    }

    /// <summary>
    /// Performs the same steps as ApplyOAuthFromConnection, with the arguments in the opposite
    /// order.
    /// </summary>
    public static void ApplyOAuthSessionSettings(ConnectionContext context, JsonNodeBuilder settings) {
      JsonNodeBuilder oauthSettings = new GraphAuthorizerBase().GetConnection(context);
      oauthSettings.cB("oauthversion", "2.0");
      oauthSettings.cB("granttype", oauthSettings.jlu("grant_type"));
      AttributeMatcher.CopyAttributes(oauthSettings, settings, false);
    }

    public static void RunGraphAuthUrlProvider(ConnectionContext context, JsonNodeBuilder settings, IConnectionCommand command) {
      context.ExecuteCommand(new GraphAuthUrlProvider(), settings, command);
    }

    public static void RunAccessTokenProvider(ConnectionContext context, JsonNodeBuilder settings, IConnectionCommand command) {
      context.ExecuteCommand(new AccessTokenProvider(), settings, command);
    }

    public static void ApplyOAuthConfiguratorSettings(ConnectionContext context, JsonNodeBuilder settings) {
      OAuthConfigurator.ApplyOAuthSettings(context, settings);
    }

    public static void RunSharePointAuthUrlProvider(ConnectionContext context, JsonNodeBuilder settings, IConnectionCommand command) {
      // OAuthVersion 2.0 is placed in settings before the command runs.
      settings.cB("OAuthVersion", "2.0");
      context.ExecuteCommand(new SharePointAuthUrlProvider(), settings, command);
    }
    
    public static void RunSharePointTokenProvider(ConnectionContext context, JsonNodeBuilder settings, IConnectionCommand command) {
      settings.cB("OAuthVersion", "2.0");
      // An explicit GrantType is kept, else grant_type is used, and the token provider is built
      // with true.
      settings.cB("GrantType", AttributeMatcher.Coalesce(settings.jlu("GrantType"), settings.jlu("grant_type")));
      context.ExecuteCommand(new SharePointTokenProvider(true), settings, command);
    }

    public static void ApplyOAuthBasicSettings(JsonNodeBuilder settings, EvdeFen.Sql.IDataConnection connection) {
      ApplyAzureStorageSettings(settings, connection);
        // Applies the same Azure mapping and OAuth markers as ApplyAzureDataLakeSettings, without
        // generation or filesystem.
        settings.cB("OAuthVersion", "2.0");
      settings.cB("GrantType", AttributeMatcher.Coalesce(settings.jlu("grant_type"), settings.jlu("oauthgranttype")));
    }

    public static void RunAuthorizationCodeFlow(ConnectionContext context, JsonNodeBuilder settings, IConnectionCommand command) {
      context.ExecuteCommand(new AuthorizationCodeFlow(), settings, command);
    }
    
    public static void RunClientCredentialsFlow(ConnectionContext context, JsonNodeBuilder settings, IConnectionCommand command) {
      context.ExecuteCommand(new ClientCredentialsFlow(), settings, command);
    }

    public static void ApplyIbmCloudAuthSettings(ConnectionContext context, JsonNodeBuilder settings, EvdeFen.Sql.IDataConnection connection) {
      new IbmCloudAuthSettings().Run(context, connection, settings);
  }
  public static void RunIbmTokenAction(ConnectionContext context, JsonNodeBuilder settings, IConnectionCommand command) {
    context.ExecuteCommand(new IbmTokenAction(), settings, command);
  }
	}
}
