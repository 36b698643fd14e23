/*
 * Supplies commands that fetch Cognito user-pool tokens for a connection. CreateAuthHandler and
 * CreateRefreshHandler return the same nested command, which calls either Authenticate or
 * RefreshTokens depending on its flag. The command stores the three resulting tokens on the
 * connection as underscore-prefixed properties and also emits them as one output record.
 */
using System;

using EvdeFen.Sql;

namespace SharePointConnector {
  using System;
  using System.Web;

  class AwsCognitoAuthenticator : AuthenticationBase
  {
      public ICommand CreateAuthHandler()
      {
          return new CognitoTokenProvider();
      }
      public ICommand CreateRefreshHandler()
      {
          return new CognitoTokenProvider(true);
      }

      /// <summary>
      /// Holds when gc matches the connection's authscheme value against either of the two Cognito
      /// scheme names.
      /// </summary>
      public Boolean UsesCognitoAuth(EvdeFen.Sql.IDataConnection connection)
      {
        return AttributeMatcher.gc(new[] { "AwsCognitoBasic", "AwsCognitoSrp" }, connection.GetConnectionProperty("authscheme"));
      }

      sealed class CognitoTokenProvider : ICommand
      {
          private readonly bool refresh;

          public CognitoTokenProvider()
          {
              this.refresh = false;
          }
          public CognitoTokenProvider(bool refresh)
          {
              this.refresh = refresh;
          }
          /// <summary>
          /// The context must carry the connection under the key connection, typed as
          /// ConnectionContext2; any other object type fails the cast.
          /// </summary>
          public void Execute(ConnectionContext context)
          {
              ConnectionContext2 connection = (ConnectionContext2)context.GetObject("connection");

              CognitoAuthenticator cognito = new CognitoAuthenticator(connection);
              if (this.refresh == true)
              {
                  cognito.RefreshTokens();
              }
              else
              {
                  cognito.Authenticate();
              }

              // Each token is read from the same CognitoAuthenticator after the call above, and
              // goes both onto the connection and into the output record.
              connection.SetConnectionProperty("_accessToken", cognito.GetAccessToken());
              connection.SetConnectionProperty("_idToken", cognito.GetIdToken());
              connection.SetConnectionProperty("_refreshToken", cognito.GetRefreshToken());
              context.GetOutput().cB("credentialsexpiresin", cognito.GetExpiresIn());
              // credentialstoken repeats the three tokens in a key=value; layout whose keys are
              // the connection property names set just above.
              context.GetOutput().cB("credentialstoken", AttributeMatcher.DX("_accessToken={0};_idToken={1};_refreshToken={2};", cognito.GetAccessToken(), cognito.GetIdToken(), cognito.GetRefreshToken()));
              context.PushRecord();
          }

          public String GetPayload()
          {
              return null;
          }

      }
  }
}
