using System;
using System.Security.Cryptography;
using System.Text;
using EvdeFen.Sql;

namespace SharePointConnector
{
    /// <summary>
    /// One OAuth client exchange: the settings of the authorization and token endpoints, the
    /// client, the grant (code, refresh, client credentials, password, JWT bearer), PKCE and the
    /// parameters sent with the authorization URL and the token request; after the exchange it
    /// holds the access token, the refresh token and every parameter of the token reply. It also
    /// signs OAuth 1.0 requests (HMAC-SHA1) and builds the JWT assertions of the JWT grant.
    /// OZ/Create take the client and endpoints from the inputs of an operation context.
    /// </summary>
    internal class CodeChallengeSource
    {
        private ConnectionContext context;
        private HttpRequest request;
        private string version = "2.0";
        private string clientId;
        private string clientSecret;
        private string authorizationUrl;
        private string tokenUrl;
        private string returnUrl;
        private string scope;
        private string grantType = "code";
        private string authCode;
        private string accessToken;
        private string accessTokenSecret;
        private string refreshToken;
        private string expiresIn;
        private string successMessage = "Authorization Successful!";
        private string failureMessage = "Authorization Failed!";
        private bool hideRequest;
        private readonly PropertyDictionary parameters = new PropertyDictionary();
        private PropertyDictionary response = new PropertyDictionary();
        private bool pkce;
        private int pkceMethod;
        private string pkceVerifier;
        private string signContentType;
        private string signMethod = "HMAC-SHA1";
        private string signBody;
        private bool jwt;
        private bool jwtId;
        private string jwtIssuer;
        private string jwtSubject;
        private string jwtAudience;
        private string jwtAlgorithm = "RS256";
        private int jwtValidity = 3600;
        private long jwtIssuedAt;
        private PropertyDictionary jwtClaims;
        private PropertyDictionary jwtHeaders;
        private string certStoreType;
        private string certStore;
        private string certPassword;
        private string certSubject;

        /// <summary>
        /// Each setting takes the first non-empty input among its names, in the order listed. A
        /// grant type is applied only when given, so "code" stays the default.
        /// </summary>
        public static CodeChallengeSource OZ(ConnectionContext context)
        {
            CodeChallengeSource source = new CodeChallengeSource();
            source.context = context;
            source.version = AttributeMatcher.Coalesce(First(context, "version", "OAuthVersion"), "2.0");
            source.clientId = First(context, "client_id", "OAuthClientId");
            source.clientSecret = First(context, "client_secret", "OAuthClientSecret");
            source.authorizationUrl = First(context, "authorization_url", "authorize_url", "OAuthAuthorizationURL");
            source.tokenUrl = First(context, "access_token_url", "token_url", "OAuthAccessTokenURL");
            source.returnUrl = First(context, "callback_url", "CallbackURL", "redirect_uri");
            source.scope = First(context, "scope", "OAuthScope");
            source.authCode = First(context, "code", "verifier", "OAuthVerifier");
            source.accessToken = First(context, "token", "OAuthAccessToken");
            source.accessTokenSecret = First(context, "token_secret", "OAuthAccessTokenSecret");
            source.refreshToken = First(context, "refresh_token", "OAuthRefreshToken");
            source.pkceVerifier = First(context, "pkceverifier");
            string grant = First(context, "GrantType", "grant_type", "OAuthGrantType");
            if (!AttributeMatcher.IsNullOrEmpty(grant))
            {
                source.SetGrantType(grant);
            }
            if (!AttributeMatcher.IsNullOrEmpty(source.scope))
            {
                // Scope also goes into the parameters so it is sent with the authorization URL and
                // the token request.
                source.parameters.Put("scope", source.scope);
            }
            return source;
        }

        public static CodeChallengeSource Create(ConnectionContext context)
        {
            return OZ(context);
        }

        /// <summary>
        /// Empty inputs count as absent; returns null when no name has a value.
        /// </summary>
        private static string First(ConnectionContext context, params string[] names)
        {
            foreach (string name in names)
            {
                string value = context.GetInput(name);
                if (!AttributeMatcher.IsNullOrEmpty(value))
                {
                    return value;
                }
            }
            return null;
        }

        public ConnectionContext GetContext()
        {
            return context;
        }

        public void SetRequest(HttpRequest value)
        {
            request = value;
        }

        public HttpRequest GetRequest()
        {
            // Built once on first use from the context's inputs and the connection's logger; a
            // request given to SetRequest is used instead.
            if (request == null)
            {
                IDataConnection connection = context == null ? null : context.GetObject("connection") as IDataConnection;
                request = new HttpRequest(context == null ? null : context.GetInput(), connection == null ? null : connection.GetLogger());
            }
            return request;
        }

        // Client and endpoints.
        public void L(string value)
        {
            version = value;
        }

        public string GetVersion()
        {
            return version;
        }

        public void b(string value)
        {
            clientId = value;
        }

        public string GetClientId()
        {
            return clientId;
        }

        public void r(string value)
        {
            clientSecret = value;
        }

        public string GetClientSecret()
        {
            return clientSecret;
        }

        public void v(string url)
        {
            authorizationUrl = url;
        }

        public string GetAuthorizationUrl()
        {
            return authorizationUrl;
        }

        /// <summary>
        /// p and J both set the token URL.
        /// </summary>
        public void p(string url)
        {
            tokenUrl = url;
        }

        public void J(string url)
        {
            tokenUrl = url;
        }

        public string GetTokenUrl()
        {
            return tokenUrl;
        }

        public void m(string url)
        {
            returnUrl = url;
        }

        public string GetReturnUrl()
        {
            return returnUrl;
        }

        public void Jf(string value)
        {
            scope = value;
            // Kept in step with the "scope" parameter, which carries it on the wire.
            parameters.Put("scope", value);
        }

        public string qS()
        {
            return scope;
        }

        public void Jn(string message)
        {
            successMessage = message;
        }

        public void Jc(string message)
        {
            failureMessage = message;
        }

        public string GetPageText(bool success)
        {
            return success ? successMessage : failureMessage;
        }

        public void JX(bool value)
        {
            hideRequest = value;
        }

        public bool IsRequestHidden()
        {
            return hideRequest;
        }

        // Grant.
        /// <summary>
        /// "code"/"authorization_code", "refresh"/"refresh_token", "client"/"client_credentials",
        /// "password" or "implicit".
        /// </summary>
        public void dL(string value)
        {
            SetGrantType(value);
        }

        public void SetGrantType(string value)
        {
            // Case is ignored and null acts as "". The exact code names map to "code", any
            // "refresh" or "client" prefix maps to its short form, and anything else, such as
            // "password", is stored lowercased.
            string grant = (value ?? "").ToLowerInvariant();
            if (grant.Equals("authorization_code") || grant.Equals("code") || grant.Equals("auth_code"))
            {
                grantType = "code";
            }
            else if (grant.StartsWith("refresh"))
            {
                grantType = "refresh";
            }
            else if (grant.StartsWith("client"))
            {
                grantType = "client";
            }
            else
            {
                grantType = grant;
            }
        }

        public string GetGrantType()
        {
            return grantType;
        }

        public void f(string code)
        {
            authCode = code;
        }

        public string GetAuthCode()
        {
            return authCode;
        }

        public void Jm(string token)
        {
            refreshToken = token;
        }

        public string qC()
        {
            return refreshToken;
        }

        public string GetRefreshToken()
        {
            return refreshToken;
        }

        public string v()
        {
            return accessToken;
        }

        public string GetAccessToken()
        {
            return accessToken;
        }

        public string GetExpiresIn()
        {
            return expiresIn;
        }

        /// <summary>
        /// Parameters: those sent with the authorization URL and the token request, and after an
        /// exchange also those of the token reply.
        /// </summary>
        public PropertyDictionary ua()
        {
            return parameters;
        }

        public PropertyDictionary GetParameters()
        {
            return parameters;
        }

        public void dr(PropertyDictionary values)
        {
            parameters.PutAll(values);
        }

        /// <summary>
        /// The parameters of the last token or callback reply.
        /// </summary>
        public PropertyDictionary GetResponse()
        {
            return response;
        }

        // PKCE.
        public void dJ(bool value)
        {
            pkce = value;
        }

        public bool IsPkce()
        {
            return pkce;
        }

        /// <summary>
        /// "SHA256" selects the S256 challenge (1); anything else the plain one (0).
        /// </summary>
        public void df(string method)
        {
            // 1 means S256 and 0 means plain; "SHA256" and "S256" match ignoring case.
            pkceMethod = AttributeMatcher.EqualsIgnoreCase(method, "SHA256") || AttributeMatcher.EqualsIgnoreCase(method, "S256") ? 1 : 0;
        }

        public int ui()
        {
            return pkceMethod;
        }

        public void dv(string verifier)
        {
            pkceVerifier = verifier;
        }

        /// <summary>
        /// The PKCE verifier, made the first time it is needed.
        /// </summary>
        public string uK()
        {
            // Made once and then kept, so the challenge in the authorization URL and the verifier
            // posted later agree. 48 random bytes give a 64-character base64url verifier.
            if (pkce && AttributeMatcher.IsNullOrEmpty(pkceVerifier))
            {
                byte[] random = new byte[48];
                using (RandomNumberGenerator generator = RandomNumberGenerator.Create())
                {
                    generator.GetBytes(random);
                }
                pkceVerifier = Base64Url(random);
            }
            return pkceVerifier;
        }

        /// <summary>
        /// The PKCE code challenge of the verifier: base64url(SHA-256) for S256, else the verifier.
        /// </summary>
        public string CreateChallenge()
        {
            if (pkceMethod != 1)
            {
                return uK();
            }
            using (SHA256 sha = SHA256.Create())
            {
                // The hash runs over the ASCII bytes of the verifier; SHA-256 gives 32 bytes,
                // which is 43 base64url characters.
                return Base64Url(sha.ComputeHash(Encoding.ASCII.GetBytes(uK())));
            }
        }

        // OAuth 1.0 signing.
        public void dZ(string contentType)
        {
            signContentType = contentType;
        }

        public void dp(string method)
        {
            signMethod = method;
        }

        public void dh(string body)
        {
            signBody = body;
        }

        /// <summary>
        /// The value of the Authorization header for a request: the bearer token for OAuth 2.0,
        /// an HMAC-SHA1 signed OAuth header for OAuth 1.0.
        /// </summary>
        public string Sign(string method, string url)
        {
            // Any version not starting with "1" gets a bearer header; with no token the result is
            // "Bearer " alone.
            if (!version.StartsWith("1"))
            {
                return "Bearer " + accessToken;
            }
            PropertyDictionary oauth = new PropertyDictionary();
            oauth.Put("oauth_consumer_key", clientId ?? "");
            oauth.Put("oauth_nonce", Guid.NewGuid().ToString("N"));
            oauth.Put("oauth_signature_method", signMethod);
            // Seconds since the Unix epoch in UTC.
            oauth.Put("oauth_timestamp", ((long) (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString());
            oauth.Put("oauth_token", accessToken ?? "");
            oauth.Put("oauth_version", "1.0");
            System.Collections.Generic.List<string> pairs = new System.Collections.Generic.List<string>();
            AddPairs(pairs, oauth);
            int query = url.IndexOf('?');
            string baseUrl = query < 0 ? url : url.Substring(0, query);
            if (query >= 0)
            {
                // The query string is cut from the base URL and its pairs join the signed pairs.
                AddQueryPairs(pairs, url.Substring(query + 1));
            }
            // A body is signed only when it is form-encoded, as OAuth 1.0 requires.
            if (!AttributeMatcher.IsNullOrEmpty(signBody) && AttributeMatcher.EqualsIgnoreCase(signContentType, "application/x-www-form-urlencoded"))
            {
                AddQueryPairs(pairs, signBody);
            }
            // Pairs are sorted ordinally after percent-encoding.
            pairs.Sort(StringComparer.Ordinal);
            string baseString = method.ToUpperInvariant() + "&" + Encode(baseUrl) + "&" + Encode(string.Join("&", pairs.ToArray()));
            // The key always has the "&"; with no token secret it ends there, as in "secret&".
            string key = Encode(clientSecret ?? "") + "&" + Encode(accessTokenSecret ?? "");
            // The signature is always HMAC-SHA1; signMethod only fills oauth_signature_method.
            using (HMACSHA1 hmac = new HMACSHA1(Encoding.ASCII.GetBytes(key)))
            {
                // Added after the base string is built, so the signature never covers itself.
                oauth.Put("oauth_signature", Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString))));
            }
            StringBuilder header = new StringBuilder("OAuth ");
            IDataValueProvider names = oauth.GetKeys();
            bool first = true;
            while (names.HasValue())
            {
                string name = (string) names.GetValue();
                header.Append(first ? "" : ", ").Append(name).Append("=\"").Append(Encode((string) oauth.Get(name))).Append('"');
                first = false;
            }
            return header.ToString();
        }

        private static void AddPairs(System.Collections.Generic.List<string> pairs, PropertyDictionary values)
        {
            IDataValueProvider names = values.GetKeys();
            while (names.HasValue())
            {
                string name = (string) names.GetValue();
                pairs.Add(Encode(name) + "=" + Encode((string) values.Get(name)));
            }
        }

        private static void AddQueryPairs(System.Collections.Generic.List<string> pairs, string query)
        {
            foreach (string pair in query.Split('&'))
            {
                if (pair.Length == 0)
                {
                    continue;
                }
                int equals = pair.IndexOf('=');
                // '+' is read as a space, as in form encoding, and then everything is re-encoded
                // with Encode, so query, body and oauth pairs share one encoding.
                string name = Uri.UnescapeDataString((equals < 0 ? pair : pair.Substring(0, equals)).Replace('+', ' '));
                string value = equals < 0 ? "" : Uri.UnescapeDataString(pair.Substring(equals + 1).Replace('+', ' '));
                pairs.Add(Encode(name) + "=" + Encode(value));
            }
        }

        public static string Encode(string value)
        {
            // Null encodes as "".
            return Uri.EscapeDataString(value ?? "");
        }

        // JWT bearer grant.
        public void Jp(bool value)
        {
            jwt = value;
        }

        public bool IsJwt()
        {
            return jwt;
        }

        public void dm(bool value)
        {
            jwtId = value;
        }

        public void Jd(string issuer)
        {
            jwtIssuer = issuer;
        }

        public void JJ(string subject)
        {
            jwtSubject = subject;
        }

        public void JQ(string audience)
        {
            jwtAudience = audience;
        }

        public void JL(string algorithm)
        {
            jwtAlgorithm = algorithm;
        }

        public void Jk(int seconds)
        {
            jwtValidity = seconds;
        }

        public void JW(long issuedAt)
        {
            jwtIssuedAt = issuedAt;
        }

        public void JO(PropertyDictionary claims)
        {
            jwtClaims = claims;
        }

        public void Jg(PropertyDictionary headers)
        {
            jwtHeaders = headers;
        }

        public void Ja(string storeType)
        {
            certStoreType = storeType;
        }

        public void SetCertStoreType(string storeType)
        {
            Ja(storeType);
        }

        public void Jh(string store)
        {
            certStore = store;
        }

        public void SetCertStore(string store)
        {
            Jh(store);
        }

        public void Jb(string password)
        {
            certPassword = password;
        }

        public void Jr(string subject)
        {
            certSubject = subject;
        }

        public void SetCertSubject(string subject)
        {
            Jr(subject);
        }

        /// <summary>
        /// A signed JWT (RS256) from the client or issuer, subject, audience, scope and extra
        /// claims, with the key of the certificate store (a PFX file or blob, or a PEM key).
        /// </summary>
        public string CreateAssertion()
        {
            // A set issued-at above 0 makes the assertion repeatable; otherwise the current Unix
            // time is used.
            long now = jwtIssuedAt > 0 ? jwtIssuedAt : (long) (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            // The header always names RS256, matching the SHA-256 PKCS#1 signature below;
            // jwtAlgorithm is not read here.
            StringBuilder header = new StringBuilder("{\"alg\":\"RS256\",\"typ\":\"JWT\"");
            // Extra header entries follow alg and typ.
            AppendJson(header, jwtHeaders);
            header.Append('}');
            StringBuilder claims = new StringBuilder("{");
            // The issuer falls back to the certificate subject, then to the client id.
            claims.Append("\"iss\":").Append(Quote(AttributeMatcher.Coalesce(jwtIssuer, AttributeMatcher.Coalesce(certSubject, clientId))));
            if (!AttributeMatcher.IsNullOrEmpty(jwtSubject))
            {
                claims.Append(",\"sub\":").Append(Quote(jwtSubject));
            }
            if (!AttributeMatcher.IsNullOrEmpty(scope))
            {
                claims.Append(",\"scope\":").Append(Quote(scope));
            }
            // The audience defaults to the token URL.
            claims.Append(",\"aud\":").Append(Quote(AttributeMatcher.Coalesce(jwtAudience, tokenUrl)));
            // Example: iat 1000 with the default validity of 3600 gives exp 4600.
            claims.Append(",\"iat\":").Append(now).Append(",\"exp\":").Append(now + jwtValidity);
            if (jwtId)
            {
                // A new GUID on every call.
                claims.Append(",\"jti\":").Append(Quote(Guid.NewGuid().ToString("N")));
            }
            // Extra claims come last and are written as JSON strings, numbers included.
            AppendJson(claims, jwtClaims);
            claims.Append('}');
            string unsigned = Base64Url(Encoding.UTF8.GetBytes(header.ToString())) + "." + Base64Url(Encoding.UTF8.GetBytes(claims.ToString()));
            using (RSA key = LoadKey())
            {
                // ASCII is enough because the signing input is only base64url text and dots.
                byte[] signature = key.SignData(Encoding.ASCII.GetBytes(unsigned), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                return unsigned + "." + Base64Url(signature);
            }
        }

        /// <summary>
        /// The RSA key of the certificate store: a PEM key (PKCS#1 or PKCS#8) given as text
        /// ("PEMKEY_BLOB") or as a file ("PEMKEY_FILE"), or else a PFX file or base64 blob.
        /// </summary>
        private RSA LoadKey()
        {
            if (AttributeMatcher.IsNullOrEmpty(certStore))
            {
                throw new ParseException("500", "A certificate store is required for the JWT grant.");
            }
            // The store type is matched ignoring case. "PEMKEY...FILE" reads the key from a file;
            // any other "PEMKEY" type takes the store text itself.
            string type = (certStoreType ?? "").ToUpperInvariant();
            if (type.StartsWith("PEMKEY"))
            {
                string pem = type.EndsWith("FILE") ? System.IO.File.ReadAllText(certStore) : certStore;
                return FromPem(pem);
            }
            // Otherwise a path to an existing file is read as PFX, and anything else is decoded as
            // base64.
            byte[] pfx = System.IO.File.Exists(certStore) ? System.IO.File.ReadAllBytes(certStore) : Convert.FromBase64String(certStore);
            System.Security.Cryptography.X509Certificates.X509Certificate2 certificate = new System.Security.Cryptography.X509Certificates.X509Certificate2(pfx, certPassword ?? "", System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.Exportable);
            return System.Security.Cryptography.X509Certificates.RSACertificateExtensions.GetRSAPrivateKey(certificate);
        }

        private static RSA FromPem(string pem)
        {
            // Turns literal backslash-n sequences into newlines, so a key given on one escaped
            // line still splits into lines.
            pem = pem.Replace("\\n", "\n");
            // PKCS#8 wraps the PKCS#1 key in a sequence holding a version, the algorithm sequence
            // and an octet string whose content is the PKCS#1 RSAPrivateKey.
            bool pkcs8 = pem.Contains("BEGIN PRIVATE KEY");
            StringBuilder base64 = new StringBuilder();
            foreach (string line in pem.Split('\n'))
            {
                string text = line.Trim();
                if (text.Length > 0 && !text.StartsWith("-----"))
                {
                    base64.Append(text);
                }
            }
            byte[] der = Convert.FromBase64String(base64.ToString());
            int position = 0;
            if (pkcs8)
            {
                ReadHeader(der, ref position, 0x30);
                ReadInteger(der, ref position);
                int algorithmLength = ReadHeader(der, ref position, 0x30);
                // The algorithm sequence is skipped whole, by its length.
                position += algorithmLength;
                ReadHeader(der, ref position, 0x04);
            }
            // PKCS#1 RSAPrivateKey: a version, then n, e, d, p, q, dp, dq and qinv in that order.
            ReadHeader(der, ref position, 0x30);
            ReadInteger(der, ref position);
            RSAParameters key = new RSAParameters();
            key.Modulus = ReadInteger(der, ref position);
            key.Exponent = ReadInteger(der, ref position);
            key.D = ReadInteger(der, ref position);
            key.P = ReadInteger(der, ref position);
            key.Q = ReadInteger(der, ref position);
            key.DP = ReadInteger(der, ref position);
            key.DQ = ReadInteger(der, ref position);
            key.InverseQ = ReadInteger(der, ref position);
            // RSAParameters needs D as long as the modulus and the other private values half that
            // length, rounded up. DER drops leading zeros, so they are padded back. For a 2048-bit
            // key the modulus and D are 256 bytes and the rest 128.
            int size = key.Modulus.Length;
            key.D = Pad(key.D, size);
            key.P = Pad(key.P, (size + 1) / 2);
            key.Q = Pad(key.Q, (size + 1) / 2);
            key.DP = Pad(key.DP, (size + 1) / 2);
            key.DQ = Pad(key.DQ, (size + 1) / 2);
            key.InverseQ = Pad(key.InverseQ, (size + 1) / 2);
            RSA rsa = new RSACryptoServiceProvider();
            rsa.ImportParameters(key);
            return rsa;
        }

        /// <summary>
        /// Reads a tag and a DER length, leaving position on the content. The short form is one
        /// byte under 0x80; the long form gives in its low 7 bits the count of big-endian length
        /// bytes, so 0x82 0x01 0x0A is 266.
        /// </summary>
        private static int ReadHeader(byte[] der, ref int position, int tag)
        {
            // A wrong tag fails with a ParseException instead of reading on.
            if (der[position++] != tag)
            {
                throw new ParseException("500", "The private key is not a valid PEM RSA key.");
            }
            int length = der[position++];
            if ((length & 0x80) != 0)
            {
                int count = length & 0x7f;
                length = 0;
                for (int index = 0; index < count; index++)
                {
                    length = (length << 8) | der[position++];
                }
            }
            return length;
        }

        private static byte[] ReadInteger(byte[] der, ref int position)
        {
            int length = ReadHeader(der, ref position, 0x02);
            int start = position;
            // Position moves past the whole integer before the leading zeros are dropped. At least
            // one byte is kept, so a zero stays one byte.
            position += length;
            while (length > 1 && der[start] == 0)
            {
                start++;
                length--;
            }
            byte[] value = new byte[length];
            Buffer.BlockCopy(der, start, value, 0, length);
            return value;
        }

        /// <summary>
        /// Left-pads with zeros, which keeps the big-endian value; a value already long enough is
        /// returned as is.
        /// </summary>
        private static byte[] Pad(byte[] value, int size)
        {
            if (value.Length >= size)
            {
                return value;
            }
            byte[] padded = new byte[size];
            Buffer.BlockCopy(value, 0, padded, size - value.Length, value.Length);
            return padded;
        }

        /// <summary>
        /// A null dictionary adds nothing. Each entry starts with a comma, so entries can only
        /// follow members already written, and each value goes through Convert.ToString.
        /// </summary>
        private static void AppendJson(StringBuilder json, PropertyDictionary values)
        {
            if (values == null)
            {
                return;
            }
            IDataValueProvider names = values.GetKeys();
            while (names.HasValue())
            {
                string name = (string) names.GetValue();
                json.Append(',').Append(Quote(name)).Append(':').Append(Quote(Convert.ToString(values.Get(name))));
            }
        }

        private static string Quote(string value)
        {
            // Backslashes are escaped before quotes, so the backslashes added for quotes are not
            // doubled.
            return "\"" + (value ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        public static string Base64Url(byte[] data)
        {
            // Base64url: padding dropped, '+' becomes '-' and '/' becomes '_'.
            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        // Token reply.
        /// <summary>
        /// Takes the token reply's parameters: access_token, refresh_token (kept when the reply
        /// has none) and expires_in; all of them are added to the parameters.
        /// </summary>
        public void SetTokenReply(PropertyDictionary reply)
        {
            // Reply keys overwrite same-named parameters. Each token keeps its earlier value when
            // the reply lacks it; the reply values must be strings, because the casts throw
            // otherwise.
            response = reply;
            parameters.PutAll(reply);
            accessToken = (string) reply.Get("access_token") ?? accessToken;
            refreshToken = (string) reply.Get("refresh_token") ?? refreshToken;
            expiresIn = (string) reply.Get("expires_in") ?? expiresIn;
        }

        public void SetResponse(PropertyDictionary reply)
        {
            // Only the response changes; tokens and parameters stay as they are.
            response = reply;
        }

        /// <summary>The text of the last token reply, as it came (set by OAuthFlowHelper).</summary>
        internal string ReplyText;

        public string uw()
        {
            return ReplyText;
        }
    }
}
