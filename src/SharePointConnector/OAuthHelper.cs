using System;
using EvdeFen.Sql;

namespace SharePointConnector
{
    /// <summary>
    /// Fills the parameters of an OAuth operation from the connection's OAuth properties
    /// (OAuthClientId, OAuthClientSecret, CallbackURL, OAuthAccessToken, OAuthRefreshToken,
    /// OAuthVerifier, Scope, OAuthSettingsLocation) and stores the tokens an operation returns in
    /// the settings file. The client of the connection is used; the application credentials the
    /// callers pass in their encoded form are not read.
    /// </summary>
    internal static class OAuthHelper
    {
        /// <summary>
        /// The callback port used when none is configured (empty: a free port is taken).
        /// </summary>
        public static string x
        {
            get { return ""; }
        }

        public static void U(IDataConnection connection, JsonNodeBuilder settings, string encodedClientId, string encodedClientSecret, string callbackPort)
        {
            Apply(connection, settings, callbackPort);
        }

        public static void p(IDataConnection connection, JsonNodeBuilder settings, string clientId, string clientSecret, string callbackPort)
        {
            Apply(connection, settings, callbackPort);
        }

        public static void p(IDataConnection connection, JsonNodeBuilder settings, string clientId, string clientSecret)
        {
            Apply(connection, settings, null);
        }

        private static void Apply(IDataConnection connection, JsonNodeBuilder settings, string callbackPort)
        {
            Copy(connection, settings, "client_id", "OAuthClientId");
            Copy(connection, settings, "client_secret", "OAuthClientSecret");
            Copy(connection, settings, "callback_url", "CallbackURL");
            Copy(connection, settings, "token", "OAuthAccessToken");
            Copy(connection, settings, "refresh_token", "OAuthRefreshToken");
            Copy(connection, settings, "verifier", "OAuthVerifier");
            Copy(connection, settings, "scope", "Scope");
            Copy(connection, settings, "settings_location", "OAuthSettingsLocation");
            if (!AttributeMatcher.IsNullOrEmpty(callbackPort) && AttributeMatcher.IsNullOrEmpty(settings.jlu("callback_url")))
            {
                settings.cB("callback_url", "http://127.0.0.1:" + callbackPort + "/");
            }
        }

        private static void Copy(IDataConnection connection, JsonNodeBuilder settings, string name, string property)
        {
            if (connection != null && AttributeMatcher.IsNullOrEmpty(settings.jlu(name)) && !AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty(property)))
            {
                settings.cB(name, connection.GetConnectionProperty(property));
            }
        }

        /// <summary>
        /// Takes the code of the connection's OAuthVerifier and the OAuth property names as the
        /// operation's parameter names.
        /// </summary>
        public static void b(JsonNodeBuilder settings)
        {
            Alias(settings, "code", "verifier");
            Alias(settings, "code", "OAuthVerifier");
            Alias(settings, "client_id", "OAuthClientId");
            Alias(settings, "client_secret", "OAuthClientSecret");
            Alias(settings, "callback_url", "CallbackURL");
            Alias(settings, "redirect_uri", "CallbackURL");
            Alias(settings, "refreshToken", "OAuthRefreshToken");
        }

        private static void Alias(JsonNodeBuilder settings, string name, string source)
        {
            if (AttributeMatcher.IsNullOrEmpty(settings.jlu(name)) && !AttributeMatcher.IsNullOrEmpty(settings.jlu(source)))
            {
                settings.cB(name, settings.jlu(source));
            }
        }

        /// <summary>
        /// Writes the tokens of an operation's result to the file named by settings_location
        /// (OAuthSettingsLocation), one "name=value" line each.
        /// </summary>
        public static void m(JsonNodeBuilder result)
        {
            string location = AttributeMatcher.Coalesce(result.jlu("settings_location"), result.jlu("OAuthSettingsLocation"));
            if (AttributeMatcher.IsNullOrEmpty(location) || AttributeMatcher.IsNullOrEmpty(result.jlu("OAuthAccessToken")))
            {
                return;
            }
            System.Text.StringBuilder text = new System.Text.StringBuilder();
            foreach (string name in new string[] { "OAuthAccessToken", "OAuthRefreshToken", "ExpiresIn" })
            {
                if (!AttributeMatcher.IsNullOrEmpty(result.jlu(name)))
                {
                    text.Append(name).Append('=').Append(result.jlu(name)).Append("\r\n");
                }
            }
            System.IO.File.WriteAllText(location, text.ToString());
        }
    }
}
