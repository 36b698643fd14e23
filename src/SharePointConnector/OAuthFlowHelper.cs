using System;
using System.Net;
using System.Text;

namespace SharePointConnector
{
    /// <summary>
    /// Runs the OAuth exchanges of a CodeChallengeSource: builds the authorization URL, gets a
    /// token with its grant (code, refresh, client credentials, password, JWT bearer) from the token
    /// endpoint, and in APP mode (1) first waits on the callback URL for the code the browser brings
    /// back. A failed exchange raises a ParseException; the reply's parameters stay readable from
    /// the source's GetResponse().
    /// </summary>
    internal static class OAuthFlowHelper
    {
        /// <summary>
        /// Appends the query to the authorization URL: client_id always (empty when unset),
        /// redirect_uri only when a return URL is set, response_type, the pairs from source.ua(),
        /// and the challenge pair under PKCE. Throws ParseException "500" when no authorization URL
        /// is set.
        /// </summary>
        public static string GetAuthorizationUrl(CodeChallengeSource source, ConnectionContext context, bool raiseErrors)
        {
            if (AttributeMatcher.IsNullOrEmpty(source.GetAuthorizationUrl()))
            {
                throw new ParseException("500", "The OAuth authorization URL is required.");
            }
            StringBuilder url = new StringBuilder(source.GetAuthorizationUrl());
            PropertyDictionary query = new PropertyDictionary();
            query.Put("client_id", source.GetClientId() ?? "");
            if (!AttributeMatcher.IsNullOrEmpty(source.GetReturnUrl()))
            {
                query.Put("redirect_uri", source.GetReturnUrl());
            }
            // Only the grant type "implicit", in any case, asks for a token straight back. Every
            // other grant asks for a code.
            query.Put("response_type", AttributeMatcher.EqualsIgnoreCase(source.GetGrantType(), "implicit") ? "token" : "code");
            // These pairs are added after the fixed parameters. Unlike RequestToken, no name is
            // skipped here, so "scope" is passed on too.
            query.PutAll(source.ua());
            if (source.IsPkce())
            {
                query.Put("code_challenge", source.CreateChallenge());
                // Only a ui() value of 1 selects S256. Any other value sends "plain".
                query.Put("code_challenge_method", source.ui() == 1 ? "S256" : "plain");
            }
            // A URL that already has a query gets '&' instead: "auth?tenant=a" becomes
            // "auth?tenant=a&client_id=...".
            char separator = source.GetAuthorizationUrl().IndexOf('?') < 0 ? '?' : '&';
            IDataValueProvider names = query.GetKeys();
            while (names.HasValue())
            {
                string name = (string) names.GetValue();
                // Convert.ToString turns a null value into an empty string, so every name is sent
                // with an "=" even when it has no value.
                url.Append(separator).Append(CodeChallengeSource.Encode(name)).Append('=').Append(CodeChallengeSource.Encode(Convert.ToString(query.Get(name))));
                separator = '&';
            }
            return url.ToString();
        }

        public static string T(CodeChallengeSource source, ConnectionContext context, bool raiseErrors)
        {
            return GetAuthorizationUrl(source, context, raiseErrors);
        }

        /// <summary>
        /// Gets a token. Mode 0 (WEB) exchanges the code already set; mode 1 (APP) opens the
        /// authorization URL (the launch_browser_cmd input, else the system's handler) and waits on
        /// the callback URL for the code before exchanging it.
        /// </summary>
        public static void Authorize(CodeChallengeSource source, ConnectionContext context, bool raiseErrors, int mode)
        {
            // JWT sources ignore the grant type and mode and always use the assertion grant.
            if (source.IsJwt())
            {
                o(source, context, raiseErrors);
                return;
            }
            PropertyDictionary form = new PropertyDictionary();
            string grant = source.GetGrantType();
            // The grant type must not be null, since Equals is called on it. Matching is exact and
            // case-sensitive.
            if (grant.Equals("refresh"))
            {
                form.Put("grant_type", "refresh_token");
                form.Put("refresh_token", source.GetRefreshToken() ?? "");
            }
            else if (grant.Equals("client"))
            {
                form.Put("grant_type", "client_credentials");
                // Only the client-credentials and password grants send a scope. The refresh and
                // code exchanges never do.
                AddScope(source, form);
            }
            else if (grant.Equals("password"))
            {
                form.Put("grant_type", "password");
                // Missing user or password inputs are sent as empty strings rather than left out.
                form.Put("username", context.GetInput("user") ?? "");
                form.Put("password", context.GetInput("password") ?? "");
                AddScope(source, form);
            }
            else
            {
                // Any grant type not matched above, "implicit" included, ends up in the code
                // exchange.
                if (mode == 1)
                {
                    // Runs before the form is built, so the code and return URL read below are the
                    // ones in effect after the callback was handled.
                    WaitForCode(source, context);
                }
                form.Put("grant_type", "authorization_code");
                form.Put("code", source.GetAuthCode() ?? "");
                if (!AttributeMatcher.IsNullOrEmpty(source.GetReturnUrl()))
                {
                    // Sent only under the same condition as in GetAuthorizationUrl, so both
                    // requests carry the same redirect_uri or both leave it out.
                    form.Put("redirect_uri", source.GetReturnUrl());
                }
                if (source.IsPkce())
                {
                    form.Put("code_verifier", source.uK() ?? "");
                }
            }
            RequestToken(source, form);
        }

        public static void T(CodeChallengeSource source, ConnectionContext context, bool raiseErrors, int mode)
        {
            Authorize(source, context, raiseErrors, mode);
        }

        /// <summary>
        /// The JWT bearer grant: a signed assertion sent to the token endpoint.
        /// </summary>
        public static void o(CodeChallengeSource source, ConnectionContext context, bool raiseErrors)
        {
            PropertyDictionary form = new PropertyDictionary();
            form.Put("grant_type", "urn:ietf:params:oauth:grant-type:jwt-bearer");
            // RequestToken still adds client_id, client_secret and the extra pairs to this form.
            form.Put("assertion", source.CreateAssertion());
            RequestToken(source, form);
        }

        /// <summary>
        /// The Authorization header value of a request signed by the source.
        /// </summary>
        public static string y(CodeChallengeSource source, string method, string url)
        {
            return source.Sign(method, url);
        }

        private static void AddScope(CodeChallengeSource source, PropertyDictionary form)
        {
            if (!AttributeMatcher.IsNullOrEmpty(source.qS()))
            {
                form.Put("scope", source.qS());
            }
        }

        /// <summary>
        /// Posts the form to the token URL. The reply is stored on the source before any check, so
        /// even a failed exchange leaves its parameters readable through GetResponse(). Failures
        /// raise ParseException carrying call.Z() as the code.
        /// </summary>
        private static void RequestToken(CodeChallengeSource source, PropertyDictionary form)
        {
            if (AttributeMatcher.IsNullOrEmpty(source.GetTokenUrl()))
            {
                throw new ParseException("500", "The OAuth access token URL is required.");
            }
            if (!AttributeMatcher.IsNullOrEmpty(source.GetClientId()))
            {
                form.Put("client_id", source.GetClientId());
            }
            if (!AttributeMatcher.IsNullOrEmpty(source.GetClientSecret()))
            {
                form.Put("client_secret", source.GetClientSecret());
            }
            IDataValueProvider extra = source.ua().GetKeys();
            while (extra.HasValue())
            {
                string name = (string) extra.GetValue();
                // Extra pairs only fill names the grant has not set, and "scope" is never taken
                // from them, so the scope comes only from AddScope.
                if (!form.ContainsKey(name) && !name.Equals("scope"))
                {
                    form.Put(name, Convert.ToString(source.ua().Get(name)));
                }
            }
            HttpRequest request = source.GetRequest();
            request.SetUrl(source.GetTokenUrl());
            request.f("application/json");
            request.SetContentType("application/x-www-form-urlencoded");
            // The status is checked below from call.Z(), after the body has been read and parsed.
            request.SetAcceptAnyStatus(true);
            request.SetMaskInputs(source.IsRequestHidden());
            // These are the secret fields that the grants above can put in the form.
            request.GetSensitiveInputs().Add("client_secret");
            request.GetSensitiveInputs().Add("refresh_token");
            request.GetSensitiveInputs().Add("code");
            request.GetSensitiveInputs().Add("password");
            request.GetSensitiveInputs().Add("assertion");
            HttpCall call = new HttpCall(request);
            IDataValueProvider names = form.GetKeys();
            while (names.HasValue())
            {
                string name = (string) names.GetValue();
                // The cast holds because every value put in the form is a string, including the
                // extra pairs converted above.
                call.D(name, (string) form.Get(name));
            }
            string text = new HttpResponseReader().h(call);
            PropertyDictionary reply = ParseReply(text);
            source.ReplyText = text;
            source.SetResponse(reply);
            string error = (string) reply.Get("error");
            // Any one of these fails the exchange: a call.Z() of 400 or more, a non-empty "error",
            // or a missing access_token even when the status is 200.
            if (call.Z() >= 400 || !AttributeMatcher.IsNullOrEmpty(error) || AttributeMatcher.IsNullOrEmpty((string) reply.Get("access_token")))
            {
                string description = (string) reply.Get("error_description");
                // For example, error "invalid_grant" with description "bad code" gives
                // "invalid_grant : bad code". A 200 reply without a token gives "No access token
                // was returned (HTTP 200)."
                string message = AttributeMatcher.IsNullOrEmpty(error) ? "No access token was returned (HTTP " + call.Z() + ")." : error + (AttributeMatcher.IsNullOrEmpty(description) ? "" : " : " + description);
                throw new ParseException(call.Z().ToString(), message);
            }
            // Reached only when the exchange succeeded.
            source.SetTokenReply(reply);
        }

        /// <summary>
        /// The top-level values of a JSON reply, or the pairs of a form-encoded one.
        /// </summary>
        private static PropertyDictionary ParseReply(string text)
        {
            PropertyDictionary values = new PropertyDictionary();
            // Null or blank text gives an empty dictionary. Text that does not start with '{' is
            // read as form-encoded pairs.
            text = (text ?? "").Trim();
            if (text.StartsWith("{"))
            {
                System.Xml.XmlDocument document = new System.Xml.XmlDocument();
                try
                {
                    // The JSON reader maps each top-level member to a child element of the root. A
                    // name that cannot be an XML element name is kept in an "item" attribute,
                    // which is read back below.
                    using (System.Xml.XmlReader reader = System.Runtime.Serialization.Json.JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(text), new System.Xml.XmlDictionaryReaderQuotas()))
                    {
                        document.Load(reader);
                    }
                }
                catch (System.Xml.XmlException)
                {
                    // Malformed JSON gives an empty dictionary instead of an exception, and
                    // RequestToken then reports that no access token was returned.
                    return values;
                }
                foreach (System.Xml.XmlNode node in document.DocumentElement.ChildNodes)
                {
                    System.Xml.XmlAttribute item = node.Attributes == null ? null : node.Attributes["item"];
                    // Numbers and booleans become text ({"expires_in":3600} gives "3600"). Nested
                    // objects and arrays collapse to their concatenated InnerText.
                    values.Put(item != null ? item.Value : node.LocalName, node.InnerText);
                }
                return values;
            }
            foreach (string pair in text.Split('&'))
            {
                int equals = pair.IndexOf('=');
                // Pairs with no '=' or with an empty name are dropped.
                if (equals > 0)
                {
                    // '+' is turned into a space in values only, not in names.
                    values.Put(Uri.UnescapeDataString(pair.Substring(0, equals)), Uri.UnescapeDataString(pair.Substring(equals + 1).Replace('+', ' ')));
                }
            }
            return values;
        }

        /// <summary>
        /// Listens on the callback URL, opens the authorization URL and takes the code (or the
        /// error) from the first request that reaches the callback.
        /// </summary>
        private static void WaitForCode(CodeChallengeSource source, ConnectionContext context)
        {
            string callback = source.GetReturnUrl();
            if (AttributeMatcher.IsNullOrEmpty(callback))
            {
                System.Net.Sockets.TcpListener probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint) probe.LocalEndpoint).Port;
                probe.Stop();
                callback = "http://127.0.0.1:" + port + "/";
                source.m(callback);
            }
            // HttpListener prefixes must end in '/', so a callback ending in "/auth/cb" listens on
            // the prefix ending "/auth/".
            string prefix = callback.EndsWith("/") ? callback : callback.Substring(0, callback.LastIndexOf('/') + 1);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            // The listener starts before the browser opens, so the redirect cannot arrive before
            // anything is listening.
            listener.Start();
            try
            {
                string url = GetAuthorizationUrl(source, context, true);
                string command = context.GetInput("launch_browser_cmd");
                if (!AttributeMatcher.IsNullOrEmpty(command))
                {
                    // The command is split at its first space: the program name, then its
                    // remaining text followed by the quoted URL. For example, "browser -private"
                    // runs "browser" with -private "<url>".
                    int space = command.IndexOf(' ');
                    string arguments = (space < 0 ? "" : command.Substring(space + 1) + " ") + "\"" + url + "\"";
                    System.Diagnostics.Process.Start(space < 0 ? command : command.Substring(0, space), arguments);
                }
                else
                {
                    System.Diagnostics.Process.Start(url);
                }
                // The timeout input is in seconds, with 60 passed as the default; "90" waits 90000
                // ms.
                int timeout = AttributeMatcher.ParseInt(context.GetInput("timeout"), 60) * 1000;
                // Only the first request to reach the prefix is taken and answered.
                IAsyncResult pending = listener.BeginGetContext(null, null);
                if (!pending.AsyncWaitHandle.WaitOne(timeout))
                {
                    throw new ParseException("500", "Timeout. Please try again.");
                }
                HttpListenerContext callbackContext = listener.EndGetContext(pending);
                PropertyDictionary reply = new PropertyDictionary();
                foreach (string name in callbackContext.Request.QueryString.AllKeys)
                {
                    // NameValueCollection files a query item that has no '=' under a null key;
                    // such items are skipped.
                    if (name != null)
                    {
                        reply.Put(name, callbackContext.Request.QueryString[name]);
                    }
                }
                // The whole callback query, any error parameter included, becomes the response
                // before the code is checked.
                source.SetResponse(reply);
                source.f((string) reply.Get("code"));
                // The browser gets its page and the response is closed before the missing-code
                // exception, so the user always sees an answer.
                byte[] page = Encoding.UTF8.GetBytes(source.GetPageText(!AttributeMatcher.IsNullOrEmpty(source.GetAuthCode())));
                callbackContext.Response.ContentType = "text/plain; charset=utf-8";
                callbackContext.Response.OutputStream.Write(page, 0, page.Length);
                callbackContext.Response.Close();
                if (AttributeMatcher.IsNullOrEmpty(source.GetAuthCode()))
                {
                    throw new ParseException("500", AttributeMatcher.Coalesce((string) reply.Get("error"), "No authorization code was returned."));
                }
            }
            finally
            {
                // Also closes the listener after a timeout or a failed callback.
                listener.Close();
            }
        }
    }
}
