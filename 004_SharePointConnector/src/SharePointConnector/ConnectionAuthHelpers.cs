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
      public static void ApplyOAuthSettings(ConnectionSettings settings, EvdeFen.Sql.IDataConnection connection) {
        if(!StringUtil.DT(settings.jlu("OAuthVersion"))) {
          settings.cB("version", settings.jlu("OAuthVersion"));
        } else if(StringUtil.DT(settings.jlu("version")) || settings.jlu("version").ToLower().Equals("disabled")) {
           if(!StringUtil.DT(connection.GetConnectionProperty("OAuthVersion")) && !connection.GetConnectionProperty("OAuthVersion").ToLower().Equals("disabled")) {
              settings.cB("version", connection.GetConnectionProperty("OAuthVersion"));
           }
        }

        if(StringUtil.DT(settings.jlu("token")) && !StringUtil.DT(connection.GetConnectionProperty("OAuthAccessToken"))) {
          settings.cB("token", connection.GetConnectionProperty("OAuthAccessToken"));
        }

        if(StringUtil.DT(settings.jlu("token_secret")) && !StringUtil.DT(connection.GetConnectionProperty("OAuthAccessTokenSecret"))) {
          settings.cB("token_secret", connection.GetConnectionProperty("OAuthAccessTokenSecret"));
        }

        if(StringUtil.DT(settings.jlu("client_id")) && !StringUtil.DT(connection.GetConnectionProperty("OAuthClientId"))) {
          settings.cB("client_id", connection.GetConnectionProperty("OAuthClientId"));
        }

        if(StringUtil.DT(settings.jlu("client_secret")) && !StringUtil.DT(connection.GetConnectionProperty("OAuthClientSecret"))) {
          settings.cB("client_secret", connection.GetConnectionProperty("OAuthClientSecret"));
        }

        if(StringUtil.DT(settings.jlu("launch_browser_cmd")) && !StringUtil.DT(connection.GetConnectionProperty("OAuthLaunchBrowserCmd"))) {
          settings.cB("launch_browser_cmd", connection.GetConnectionProperty("OAuthLaunchBrowserCmd"));
        }
      }

      /// <summary>
      /// Link the AmazonS3Region, AWSResolvedRegion, and Region connection properties.
      /// </summary>
     /// <param name="settings">STD.AST for the command</param>
    /// <param name="connection">Connection being used.</param>
      public static void ApplyRegionSettings(ConnectionSettings settings, EvdeFen.Sql.IDataConnection connection) {
         /* special processing for connection variations with AmazonS3Region */
         if(StringUtil.DT(settings.jlu("AmazonS3Region")) && !StringUtil.DT(connection.GetConnectionProperty("AmazonS3Region"))) {
           settings.cB("Region", connection.GetConnectionProperty("AmazonS3Region"));
         }
         AwsCredentialResolver.ApplyAwsCredentials(settings, (DataConnection)connection);
         /*set the client region to the S3 bucket locale*/
         if(!StringUtil.DT(settings.jlu("AWSResolvedRegion"))) {
          settings.cB("Region", settings.jlu("AWSResolvedRegion"));
        }
        else if(!StringUtil.DT(settings.jlu("Region"))) {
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
      public static void ApplyOracleRegion(ActionContext context, ConnectionSettings settings, EvdeFen.Sql.IDataConnection connection, ConnectionType providerType) {
        AwsCredentialResolver.ApplyAwsCredentials(settings, (DataConnection)connection);
        string defaultRegion = null;
        if(providerType == ConnectionType.Oracle) {
          defaultRegion = "us-ashburn-1";
          if(StringUtil.DT(settings.jlu("OracleNamespace")) && !StringUtil.DT(connection.GetConnectionProperty("OracleNamespace"))) {
              settings.cB("OracleNamespace", connection.GetConnectionProperty("OracleNamespace"));
          }
        }
        else if(providerType == ConnectionType.Amazon) {
          defaultRegion = "us-east-1";
        }

        if(defaultRegion != null) {
          settings.cB("Region", StringUtil.gB(connection.GetConnectionProperty("Region"), defaultRegion));
        }
        else if(!StringUtil.DT(connection.GetConnectionProperty("Region"))) {
          settings.cB("Region", connection.GetConnectionProperty("Region"));
        }
      
      if(StringUtil.DT(settings.jlu("UseVirtualHosting"))) {
        settings.cB("UseVirtualHosting", StringUtil.gB(connection.GetConnectionProperty("UseVirtualHosting"), "true"));
      }
     }


      public static void ApplyGenericSettings(ConnectionSettings settings, EvdeFen.Sql.IDataConnection connection) {
        BoxConnectionBuilder.ApplyBoxConnection(connection, settings);
      }

      public static void ApplyProviderSettings(ActionContext context, ConnectionSettings settings) {
        BoxConnectionBuilder.ApplyBoxSettings(context, settings);
      }

      public static void RunRujRequest(ActionContext context, ConnectionSettings settings) {
         context.cN(new GetAuthorizeUrlAction(), settings);
      }

      public static void RunRvzRequest(ActionContext context, ConnectionSettings settings) {
         context.cN(new OAuthTokenAction(), settings);
      }

      public static void RunRuBRequest(ActionContext context, ConnectionSettings settings) {
        context.cN(new RefreshTokenAction(), settings);
      }

      public static void ApplyPrimarySettings(ConnectionSettings settings, EvdeFen.Sql.IDataConnection connection) {
         DriveConnectionBuilder.ApplySettings(connection, settings);
      }

      public static void ApplyPrimaryRequest(ActionContext context, ConnectionSettings settings) {
         DriveConnectionBuilder.ApplyDriveSettings(context, settings);
      }

      public static void RunRtuRequest(ActionContext context, ConnectionSettings settings, IConnectionCommand command) {
         context.FR(new GoogleAuthorizationSetup(), settings, command);
      }
      
      public static void RunRttRequest(ActionContext context, ConnectionSettings settings, IConnectionCommand command) {
         context.FR(new GetOAuthAccessToken(), settings, command);
      }

      public static void ApplyDropboxTeamSettings(ConnectionSettings settings, EvdeFen.Sql.IDataConnection connection) {
         new DropboxAuth().Run(null, connection, settings);
         settings.cB("IncludeTeamResources", StringUtil.gB(connection.GetConnectionProperty("IncludeDropboxTeamResources"), "false"));
      }

      public static void ApplyDropboxConnection(ActionContext context, ConnectionSettings settings) {
         new DropboxAuth().Run(context, (EvdeFen.Sql.IDataConnection)context.zR("connection"), settings);
      }

      public static void RunRtFRequest(ActionContext context, ConnectionSettings settings, IConnectionCommand command) {
         context.FR(new OfflineTokenConfig(), settings, command);
      }

      public static void RunRtyRequest(ActionContext context, ConnectionSettings settings, IConnectionCommand command) {
         context.FR(new OfflineAccessTokenConfig(), settings, command);
      }

      public static void RunRVDRequest(ActionContext context, ConnectionSettings settings, IConnectionCommand command) {
         context.FR(new JsonRequestConfig(), settings, command);
      }

    /// <summary>
    /// Populate AST with connection properties related to Azure.
    /// </summary>
    /// <param name="settings"></param>
    /// <param name="connection"></param>
    private static void ApplyAzureStorageSettings(ConnectionSettings settings, EvdeFen.Sql.IDataConnection connection) {
        settings.cB("account", StringUtil.gB(settings.jlu("account"), StringUtil.gB(connection.GetConnectionProperty("AzureStorageAccount"), StringUtil.gB(connection.GetConnectionProperty("AzureAccount"), connection.GetConnectionProperty("Account")))));

        if(StringUtil.DT(settings.jlu("accesskey"))) {
          if(!StringUtil.DT(connection.GetConnectionProperty("AzureAccessKey"))) {
            settings.cB("accesskey", connection.GetConnectionProperty("AzureAccessKey"));
          }
          else if(!StringUtil.DT(connection.GetConnectionProperty("accesskey"))) {
            settings.cB("accesskey", connection.GetConnectionProperty("accesskey"));
          }
        }

        if(StringUtil.DT(settings.jlu("AzureSharedAccessSignature"))) {
          if(!StringUtil.DT(connection.GetConnectionProperty("AzureSharedAccessSignature"))) {
            settings.cB("AzureSharedAccessSignature", connection.GetConnectionProperty("AzureSharedAccessSignature"));
          }
          else if(!StringUtil.DT(connection.GetConnectionProperty("SharedAccessSignature"))) {
            settings.cB("AzureSharedAccessSignature", connection.GetConnectionProperty("SharedAccessSignature"));
          }
        }

        settings.cB("AzureEnvironment", StringUtil.gB(connection.GetConnectionProperty("AzureEnvironment"), "GLOBAL"));
    }

    public static void RunRPKRequest(ActionContext context, ConnectionSettings settings, IConnectionCommand command) {
      context.FR(new DataLakeAuthUrlProvider(), settings, command);
    }
	
    public static void RunRPuRequest(ActionContext context, ConnectionSettings settings, IConnectionCommand command) {
        context.FR((ICommand)new DataLakeTokenProvider(), settings, command);
    }
    
    /// <summary>
    /// Perform connection properties mapping to SAST Object model actions for Azure.
    /// </summary>
    /// <param name="settings"></param>
    /// <param name="connection"></param> 
    public static void ApplyAzureDataLakeSettings(ConnectionSettings settings, EvdeFen.Sql.IDataConnection connection) {      
        ApplyAzureStorageSettings(settings, connection); 
        if(StringUtil.DT(settings.jlu("generation"))) {
          if(!StringUtil.DT(connection.GetConnectionProperty("AzureDataLakeStoreGeneration"))) { 
            settings.cB("generation", connection.GetConnectionProperty("AzureDataLakeStoreGeneration"));
          }
          else if(!StringUtil.DT(connection.GetConnectionProperty("generation"))) {
            settings.cB("generation", connection.GetConnectionProperty("generation"));
          }
      }
      if(StringUtil.DT(settings.jlu("filesystem"))) {
          if(!StringUtil.DT(connection.GetConnectionProperty("AzureFileSystem"))) {
            settings.cB("filesystem", connection.GetConnectionProperty("AzureFileSystem"));
          }
          else if(!StringUtil.DT(connection.GetConnectionProperty("filesystem"))) {
            settings.cB("filesystem", connection.GetConnectionProperty("filesystem"));
          }
      }
      settings.cB("OAuthVersion", "2.0");
      settings.cB("GrantType", StringUtil.gB(settings.jlu("grant_type"), settings.jlu("oauthgranttype")));
    }

    public static void ApplyOAuthFromConnection(ConnectionSettings settings, ActionContext context) {
      ConnectionSettings oauthSettings = new GraphAuthorizerBase().GetConnection(context);
      oauthSettings.cB("oauthversion", "2.0");
      oauthSettings.cB("granttype", oauthSettings.jlu("grant_type"));
      StringUtil.JF(oauthSettings, settings, false);
    }

    public static void RunXoRequest(ActionContext context, ConnectionSettings settings, IConnectionCommand command) {
      context.cN(new SharePointGraphStorage.ItemPostAction(), settings);
    }

    public static void RunXcRequest(ActionContext context, ConnectionSettings settings, IConnectionCommand command) {
      context.cN(new SharePointGraphStorage.ItemGetAction(), settings);
    }

    public static void ApplyOAuthSessionSettings(ActionContext context, ConnectionSettings settings) {
      ConnectionSettings oauthSettings = new GraphAuthorizerBase().GetConnection(context);
      oauthSettings.cB("oauthversion", "2.0");
      oauthSettings.cB("granttype", oauthSettings.jlu("grant_type"));
      StringUtil.JF(oauthSettings, settings, false);
    }

    public static void RunRPLRequest(ActionContext context, ConnectionSettings settings, IConnectionCommand command) {
      context.FR(new GraphAuthUrlProvider(), settings, command);
    }

    public static void RunRPtRequest(ActionContext context, ConnectionSettings settings, IConnectionCommand command) {
      context.FR(new AccessTokenProvider(), settings, command);
    }

    public static void ApplyRKZSettings(ActionContext context, ConnectionSettings settings) {
      OAuthConfigurator.ApplyOAuthSettings(context, settings);
    }

    public static void RunTyZRequest(ActionContext context, ConnectionSettings settings, IConnectionCommand command) {
      settings.cB("OAuthVersion", "2.0");
      context.FR(new tyZ(), settings, command);
    }
    
    public static void RunTyFRequest(ActionContext context, ConnectionSettings settings, IConnectionCommand command) {
      settings.cB("OAuthVersion", "2.0");
      settings.cB("GrantType", StringUtil.gB(settings.jlu("GrantType"), settings.jlu("grant_type")));
      context.FR(new tyF(true), settings, command);
    }

    public static void ApplyOAuthBasicSettings(ConnectionSettings settings, EvdeFen.Sql.IDataConnection connection) {
      ApplyAzureStorageSettings(settings, connection);
        settings.cB("OAuthVersion", "2.0");
      settings.cB("GrantType", StringUtil.gB(settings.jlu("grant_type"), settings.jlu("oauthgranttype")));
    }

    public static void RunRMFRequest(ActionContext context, ConnectionSettings settings, IConnectionCommand command) {
      context.FR(new AuthorizationCodeFlow(), settings, command);
    }
    
    public static void RunRMyRequest(ActionContext context, ConnectionSettings settings, IConnectionCommand command) {
      context.FR(new ClientCredentialsFlow(), settings, command);
    }

    public static void ApplyRPASettings(ActionContext context, ConnectionSettings settings, EvdeFen.Sql.IDataConnection connection) {
      new IbmCloudAuthSettings().Run(context, connection, settings);
  }
  public static void RunRVuRequest(ActionContext context, ConnectionSettings settings, IConnectionCommand command) {
    context.FR(new IbmTokenAction(), settings, command);
  }
	}
}
