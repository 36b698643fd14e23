/*
 * Builds OAuth 1.0 and 2.0 requests, sends them over a REST connection, and turns the replies into
 * name/value parameters and stored tokens. Configuration lives in fields set through the setters.
 * The Parameters list is shared by every step: request methods add oauth_* or OAuth 2 fields to
 * it, GenerateAuthorizationHeader signs and serializes it, and HandleResponse clears it and
 * refills it from the reply. GetRequestToken, GetAccessToken and GetPasswordGrantAccessToken all
 * post through SendWebRequest, which for version 1 first attaches a signed header, then hands the
 * reply to HandleResponse. GetAuthorizationUrl and GetAuthorizationHeader build strings from the
 * same state without sending anything, so setters must run before the method that reads them.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace rxo220k
{
  /// <summary>
  /// Instances start from InitialSetup's defaults: OAuth 1.0, HMAC-SHA1, Authorization-header
  /// output and the authorization-code grant.
  /// </summary>
  internal class OAuthOpUtils
  {
    /// <summary>
    /// OAuthVersion holds one of these; SetOAuthVersion stores 1 for any string starting with "1"
    /// and 2 for everything else.
    /// </summary>
    private const int OAUTH_VERSION_1 = 1;
    private const int OAUTH_VERSION_2 = 2;

    /// <summary>
    /// Codes stored in OAuthSignatureMethod; GetSignatureMethod maps them to wire names and throws
    /// for any other number, which SetOAuthSignatureMethod does not reject.
    /// </summary>
    private const int OAUTH_SIGNATURE_METHOD_HMAC_SHA1 = 0;
    private const int OAUTH_SIGNATURE_METHOD_RSA_SHA1 = 1;
    private const int OAUTH_SIGNATURE_METHOD_PLAINTEXT = 2;
    private const int OAUTH_SIGNATURE_METHOD_HMAC_SHA256 = 3;

    /// <summary>
    /// Output formats for ReqMethod, also passed as headerFormat: quoted, comma-separated pairs
    /// after "OAuth ", or name=value pairs joined by '&amp;'.
    /// </summary>
    private const int OAUTH_REQ_METHOD_AUTH_HEADER = 0;
    private const int OAUTH_REQ_METHOD_QUERY_PARMS = 1;
    /// <summary>
    /// HTTP method that SendWebRequest posts with, and the method signed into the version 1 header
    /// it adds.
    /// </summary>
    private const String OAUTH_REQ_METHOD_POST = "POST";

    /// <summary>
    /// GetAuthorizationHeader writes a version 2 Bearer header only when
    /// OAuthAuthorizationHeaderMethodV1 equals this value.
    /// </summary>
    private const int OAUTH_AUTHORIZATION_HEADER_METHOD_DEFAULT = 0;

    /// <summary>
    /// Grant codes chosen by SetAuthorizationGrantType; they steer which fields GetAccessToken and
    /// GetAuthorizationUrl send.
    /// </summary>
    private const int OAUTH_GRANT_TYPE_AUTHORIZATION_CODE = 0;
    private const int OAUTH_GRANT_TYPE_PASSWORD = 1;
    private const int OAUTH_GRANT_TYPE_IMPLICIT = 2;
    private const int OAUTH_GRANT_TYPE_CLIENT_CREDENTIALS = 3;
    private const int OAUTH_GRANT_TYPE_REFRESH_TOKEN = 4;
    private const int OAUTH_GRANT_TYPE_WEB_SERVER = 5;
    private const int OAUTH_GRANT_TYPE_SAML_1 = 6;
    private const int OAUTH_GRANT_TYPE_SAML_2 = 7;

    /// <summary>
    /// Values written as grant_type in the token request, except web_server, which goes out under
    /// the name "type".
    /// </summary>
    private const String OAUTH_GRANT_TYPE_AUTHORIZATION_CODE_STRING = "authorization_code";
    private const String OAUTH_GRANT_TYPE_PASSWORD_STRING = "password";
    private const String OAUTH_GRANT_TYPE_CLIENT_CREDENTIALS_STRING = "client_credentials";
    private const String OAUTH_GRANT_TYPE_REFRESH_TOKEN_STRING = "refresh_token";
    private const String OAUTH_GRANT_TYPE_WEB_SERVER_STRING = "web_server";
    private const String OAUTH_GRANT_TYPE_SAML_1_STRING = "urn:ietf:params:oauth:grant-type:saml1_1-bearer";
    private const String OAUTH_GRANT_TYPE_SAML_2_STRING = "urn:ietf:params:oauth:grant-type:saml2-bearer";
    /// <summary>
    /// grant_type sent instead of the grant-specific value whenever UseJWT is set.
    /// </summary>
    private const String UrnOAuthGrantTypeJwt = "urn:ietf:params:oauth:grant-type:jwt-bearer";
    /// <summary>
    /// redirect_uri used when CredentialsInAuthorizationHeader is set and OAuthCallback is empty.
    /// </summary>
    private const String OAuthOutOfBandCode = "urn:ietf:wg:oauth:2.0:oob";
    /// <summary>
    /// An option named token or oauth_token with this value in GetAuthorizationUrl is replaced by
    /// the current OAuthToken.
    /// </summary>
    private const String OAuthAutoOptionValue = "fromresponse";
    /// <summary>
    /// Default code_challenge_method, sent alongside CodeChallenge.
    /// </summary>
    private const String PKCE_CODE_CHALLENGE_METHOD_S256 = "S256";

    private String OAuthCallback = "";
    private String OAuthClientId = "";
    private String OAuthClientSecret = "";
    /// <summary>
    /// 1 or 2 after SetOAuthVersion; EncodeData and every request method branch on it.
    /// </summary>
    private int OAuthVersion = 1;
    /// <summary>
    /// Sent as oauth_token or as the Bearer value, and overwritten by HandleResponse when a reply
    /// contains oauth_token or access_token.
    /// </summary>
    private String OAuthToken = "";
    /// <summary>
    /// Joined to the client secret to form the HMAC key or the PLAINTEXT signature; HandleResponse
    /// refreshes it from oauth_token_secret.
    /// </summary>
    private String OAuthTokenSecret = "";
    private int OAuthSignatureMethod = OAUTH_SIGNATURE_METHOD_HMAC_SHA1;
    /// <summary>
    /// Set only by the IDn constructor; GetRestConnection wraps it in a new WBS when restClient is
    /// null.
    /// </summary>
    private IDt restconnection = null;
    /// <summary>
    /// Set only by the WBS constructor and preferred by GetRestConnection over restconnection.
    /// </summary>
    private WBS restClient = null;
    /// <summary>
    /// Reused for each JSON reply (objConverter) or XML reply (fixmlConverter) in HandleResponse.
    /// </summary>
    private IQQ objConverter = null;
    private IDC fixmlConverter = null;
    /// <summary>
    /// Written as oauth_signature for RSA-SHA1; while null, GenerateAuthorizationHeader fills it
    /// from an IBm built on the certificate settings below.
    /// </summary>
    private byte[] oauthRsaPrivateKey = null;
    private String CertStoreType = null;
    private String CertStore = null;
    private String CertSubject = null;
    private String CertPassword = null;
    private String OAuthAuthorizationHeaderPrefix = null;
    private int OAuthAuthorizationHeaderMethodV1 = 0;
    /// <summary>
    /// Chooses query-string or header output in GetAuthorizationHeader and in the version 1
    /// parameter serialization.
    /// </summary>
    private int ReqMethod = OAUTH_REQ_METHOD_AUTH_HEADER;
    /// <summary>
    /// Read by GetAccessToken and GetAuthorizationUrl to pick grant fields and to reject grants
    /// they do not support.
    /// </summary>
    private int AuthorizationGrantType = OAUTH_GRANT_TYPE_AUTHORIZATION_CODE;
    /// <summary>
    /// UseJWT adds the JWT and sends the jwt-bearer grant_type, skipping the grant checks;
    /// UseJWTWithoutRequest adds the JWT but keeps the normal grant logic and suppresses the plain
    /// client_secret field.
    /// </summary>
    private bool UseJWT = false;
    private bool UseJWTWithoutRequest = false;
    private String JWT = null;
    /// <summary>
    /// When a JWT is sent, client_id and client_secret are added with it.
    /// </summary>
    private bool AssertionIncludeClientId = false;
    /// <summary>
    /// Only decides whether redirect_uri is added in GetAccessToken and GetAuthorizationUrl.
    /// </summary>
    private bool CredentialsInAuthorizationHeader = false;
    /// <summary>
    /// Parameter name under which the JWT is sent.
    /// </summary>
    private String OAuthGrantTypePropertyName = null;
    /// <summary>
    /// Used as the token request body when set; with content type application/x-www-form-urlencoded
    /// it also joins the query in the version 1 signature base string.
    /// </summary>
    private String TxtRequestPostBody = null;
    private String mRequestPostBodyContentType = null;
    /// <summary>
    /// Captured from the request body in a finally block after each send, so it is set even when
    /// the request throws.
    /// </summary>
    private String PreviousRequest = null;
    /// <summary>
    /// Raw reply text stored by SendWebRequest, on success and on failure.
    /// </summary>
    private String responseData = null;
    /// <summary>
    /// Entries added by AddParameter or SetCustomParameter use the two-argument JKt constructor,
    /// reply entries the three-argument one with false; the loops below select entries by e().
    /// </summary>
    private Jlf Parameters = new Jlf();

    //Added for PKCE support
    private String CodeChallenge = "";
    /// <summary>
    /// PKCE values: CodeChallenge goes to the authorization URL, CodeVerifier to the token request.
    /// </summary>
    private String CodeChallengeMethod = PKCE_CODE_CHALLENGE_METHOD_S256;
    private String CodeVerifier = "";


    /// <summary>
    /// Takes its connection from conn.nL() when conn is given; with a null conn both restconnection
    /// and restClient stay null, so GetRestConnection returns null.
    /// </summary>
    public OAuthOpUtils(IDn conn)
    {
      objConverter = new IQQ();
      fixmlConverter = new IDC();
      if (conn != null)
      {
        restconnection = conn.nL();
        WnC.LX(conn.nj(), restconnection, false);
      }
      // Resets configuration and clears Parameters; fields not listed there, such as the JWT and
      // PKCE settings, keep their initializer values.
      InitialSetup();
    }

    /// <summary>
    /// Uses conn directly for every request; restconnection stays null, so SetRESTAttribute and the
    /// log setters do nothing.
    /// </summary>
    public OAuthOpUtils(WBS conn)
    {
      objConverter = new IQQ();
      fixmlConverter = new IDC();
      restClient = conn;
      InitialSetup();
    }

    /// <summary>
    /// Forwards to restconnection.CR when it exists; otherwise nothing is stored.
    /// </summary>
    public void SetRESTAttribute(String name, String value)
    {
      if (restconnection != null)
        restconnection.CR(name, value);

    }

    public String GetClientId()
    {
      return OAuthClientId;
    }

    public void SetClientId(String OAuthClientId)
    {
      this.OAuthClientId = OAuthClientId;
    }

    public String GetClientSecret()
    {
      return OAuthClientSecret;
    }

    public void SetClientSecret(String OAuthClientSecret)
    {
      this.OAuthClientSecret = OAuthClientSecret;
    }

    public Jlf getParameters()
    {
      return Parameters;
    }

    public int GetParameterCount()
    {
      return Parameters.N();
    }

    /// <summary>
    /// idx indexes Parameters directly, counting both request entries and reply entries from
    /// HandleResponse.
    /// </summary>
    public String GetParameterName(int idx)
    {
      return ((JKt) Parameters.y(idx)).y();
    }

    public String GetParameterValue(int idx)
    {
      return ((JKt) Parameters.y(idx)).u();
    }

    public String GetResponseData()
    {
      return responseData;
    }

    public String GetPreviousRequest()
    {
      return PreviousRequest;
    }

    /// <summary>
    /// Called from GenerateAuthorizationHeader, so an out-of-range code set through
    /// SetOAuthSignatureMethod surfaces as a WSG there.
    /// </summary>
    public String GetSignatureMethod()
    {
      switch (OAuthSignatureMethod)
      {
        case OAUTH_SIGNATURE_METHOD_HMAC_SHA1:
          return "HMAC-SHA1";
        case OAUTH_SIGNATURE_METHOD_HMAC_SHA256:
          return "HMAC-SHA256";
        case OAUTH_SIGNATURE_METHOD_RSA_SHA1:
          return "RSA-SHA1";
        case OAUTH_SIGNATURE_METHOD_PLAINTEXT:
          return "PLAINTEXT";
        default:
          throw new WSG(JKP.d("Unknown signature method."));
      }
    }

    public void SetOAuthSignatureMethod(int OAuthSignatureMethod)
    {
      this.OAuthSignatureMethod = OAuthSignatureMethod;
    }

    public byte[] GetRsaPrivateKey()
    {
      return oauthRsaPrivateKey;
    }

    public void SetRsaPrivateKey(byte[] oauthRsaPrivateKey)
    {
      this.oauthRsaPrivateKey = oauthRsaPrivateKey;
    }

    public String GetCertStoreType()
    {
      return CertStoreType;
    }

    public void SetCertStoreType(String CertStoreType)
    {
      this.CertStoreType = CertStoreType;
    }

    public String GetCertStore()
    {
      return CertStore;
    }

    public void SetCertStore(String CertStore)
    {
      this.CertStore = CertStore;
    }

    public String GetCertSubject()
    {
      return CertSubject;
    }

    public void SetCertSubject(String CertSubject)
    {
      this.CertSubject = CertSubject;
    }

    public String GetCertPassword()
    {
      return CertPassword;
    }

    public void SetCertPassword(String CertPassword)
    {
      this.CertPassword = CertPassword;
    }

    public String GetOAuthToken()
    {
      return OAuthToken;
    }

    public void SetOAuthToken(String OAuthToken)
    {
      this.OAuthToken = OAuthToken;
    }

    public String GetOAuthTokenSecret()
    {
      return OAuthTokenSecret;
    }

    public void SetOAuthTokenSecret(String OAuthTokenSecret)
    {
      this.OAuthTokenSecret = OAuthTokenSecret;
    }

    /// <summary>
    /// Every value other than 1 reports "2.0".
    /// </summary>
    public String GetVersion()
    {
      if (OAuthVersion != OAUTH_VERSION_1)
      {
        return "2.0";
      }
      else
      {
        return "1.0";
      }
    }

    /// <summary>
    /// "1.0a" and "1" give version 1, while "2.0", "" and "v1" give 2; a null argument throws
    /// NullReferenceException.
    /// </summary>
    public void SetOAuthVersion(String OAuthVersion)
    {
      this.OAuthVersion = OAuthVersion.StartsWith("1") ? OAUTH_VERSION_1 : OAUTH_VERSION_2;
    }

    public void SetUseJWT(bool UseJWT)
    {
      this.UseJWT = UseJWT;
    }

    public void SetUseJWTWithoutRequest(bool UseJWTWithoutRequest)
    {
      this.UseJWTWithoutRequest = UseJWTWithoutRequest;
    }

    public void SetJWT(String JWT)
    {
      this.JWT = JWT;
    }

    public void SetCodeVerifier(String CodeVerifier)
    {
      this.CodeVerifier = CodeVerifier;
    }

    public void SetCodeChallenge(String CodeChallenge)
    {
      this.CodeChallenge = CodeChallenge;
    }

    public void SetCodeChallengeMethod(String CodeChallengeMethod)
    {
      this.CodeChallengeMethod = CodeChallengeMethod;
    }

    public void SetOAuthCallback(String OAuthCallback)
    {
      this.OAuthCallback = OAuthCallback;
    }

    /// <summary>
    /// Matching ignores case, so "CODE" selects the authorization code grant; an unknown keyword
    /// leaves the current grant unchanged, and null throws.
    /// </summary>
    public void SetAuthorizationGrantType(String GrantType)
    {
      GrantType = GrantType.ToLower();
      if (GrantType.Equals("code"))
      {
        this.AuthorizationGrantType = OAUTH_GRANT_TYPE_AUTHORIZATION_CODE;
      }
      else if (GrantType.Equals("implicit"))
      {
        this.AuthorizationGrantType = OAUTH_GRANT_TYPE_IMPLICIT;
      }
      else if (GrantType.Equals("password"))
      {
        this.AuthorizationGrantType = OAUTH_GRANT_TYPE_PASSWORD;
      }
      else if (GrantType.Equals("client"))
      {
        this.AuthorizationGrantType = OAUTH_GRANT_TYPE_CLIENT_CREDENTIALS;
      }
      else if (GrantType.Equals("refresh"))
      {
        this.AuthorizationGrantType = OAUTH_GRANT_TYPE_REFRESH_TOKEN;
      }
      else if (GrantType.Equals("web_server"))
      {
        this.AuthorizationGrantType = OAUTH_GRANT_TYPE_WEB_SERVER;
      }
      else if (GrantType.Equals("saml_1"))
      {
        this.AuthorizationGrantType = OAUTH_GRANT_TYPE_SAML_1;
      }
      else if (GrantType.Equals("saml_2"))
      {
        this.AuthorizationGrantType = OAUTH_GRANT_TYPE_SAML_2;
      }
    }

    public void SetOAuthAuthorizationHeaderPrefix(String OAuthAuthorizationHeaderPrefix)
    {
      this.OAuthAuthorizationHeaderPrefix = OAuthAuthorizationHeaderPrefix;
    }


    /// <summary>
    /// Failures from the connection are swallowed, and without restconnection the call does
    /// nothing.
    /// </summary>
    public void SetLogFile(String logFile)
    {
      if (restconnection != null)
      {
        try
        {
          restconnection.CR("logfile", logFile);
        }
        catch (Exception)
        {
        }
      }
    }

    public void SetLogVerbosity(String logVerbosity)
    {
      if (restconnection != null)
      {
        try
        {
          restconnection.CR("verbosity", logVerbosity);
        }
        catch (Exception)
        {
        }
      }
    }

    /// <summary>
    /// Sends "true" or "false" as text; errors are ignored as in SetLogFile.
    /// </summary>
    public void HideRequestFromLogFile(bool hide)
    {
      if (restconnection != null)
      {
        try
        {
          restconnection.CR("hiderequestfromlogfile", hide ? "true" : "false");
        }
        catch (Exception)
        {
        }
      }
    }

    /// <summary>
    /// Whole seconds since the Unix epoch in UTC, with the fraction dropped by the cast; 1.9
    /// seconds after the epoch gives 1.
    /// </summary>
    public long GetOAuthTimestamp()
    {
      return (long) (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
    }

    /// <summary>
    /// Exposes the base string that the HMAC signatures are computed over, built from the current
    /// Parameters.
    /// </summary>
    public String GetOAuthSignatureBaseString(String method, String value)
    {
      return GenerateOAuthSignatureBaseString(method, value);
    }

    private void InitialSetup()
    {
      OAuthCallback = "";
      OAuthClientId = "";
      OAuthClientSecret = "";
      Parameters.Clear();
      OAuthSignatureMethod = OAUTH_SIGNATURE_METHOD_HMAC_SHA1;
      OAuthToken = "";
      OAuthTokenSecret = "";
      OAuthVersion = OAUTH_VERSION_1;
      ReqMethod = OAUTH_REQ_METHOD_AUTH_HEADER;
      AuthorizationGrantType = OAUTH_GRANT_TYPE_AUTHORIZATION_CODE;
      OAuthAuthorizationHeaderMethodV1 = OAUTH_AUTHORIZATION_HEADER_METHOD_DEFAULT;
    }

    /// <summary>
    /// Lowercases the search name but compares it exactly against stored names, and considers only
    /// entries whose e() equals encoded; returns the first matching index or -1.
    /// </summary>
    private int GetParameterIndex(String parm, bool encoded)
    {
      parm = parm.ToLower();
      for (int i = 0; i < Parameters.N(); i++)
      {
        JKt op = (JKt) Parameters.y(i);
        if (op.e() == encoded)
        {
          if (op.y().Equals(parm))
          {
            return i;
          }
        }
      }
      return -1;
    }

    /// <summary>
    /// First value wins: a name already present is never changed here, so caller-set parameters
    /// take precedence over the defaults added by GenerateAuthorizationHeader and GetAccessToken.
    /// Values for which WnC.mU holds are not added.
    /// </summary>
    private void AddParameter(String pName, String pValue)
    {
      if (GetParameterIndex(pName, true) < 0)
      {
        if (!WnC.mU(pValue))
        {

          Parameters.Add(new JKt(pName, pValue));
        }
      }
    }

    /// <summary>
    /// Bubble sort of "key=value" strings by key, then by value, both ordinal, so "Z" sorts before
    /// "a". "b=1","a=2","a=1" ends as "a=1","a=2","b=1": the first pass carries "a=1" to the front
    /// and the second puts "a=2" before "b=1". An entry with no '=' has an empty value.
    /// </summary>
    private static void sortParameters(Jlf mParms)
    {
      for (int i = mParms.N(), j = 0; j < i; j++)
      {
        for (int k = i - 1; k > j; k--)
        {
          String lp = (String) mParms.y(k - 1);
          String rp = (String) mParms.y(k);
          int l_eql = lp.IndexOf('=');
          String l_key;
          String l_val;
          if (l_eql != -1)
          {
            l_key = JIt.o(lp, 0, l_eql);
            l_val = JIt.K(lp, l_eql + 1);
          }
          else
          {
            l_key = lp;
            l_val = "";
          }
          int r_eql = rp.IndexOf('=');
          String r_key;
          String r_val;
          if (r_eql != -1)
          {
            r_key = JIt.o(rp, 0, r_eql);
            r_val = JIt.K(rp, r_eql + 1);
          }
          else
          {
            r_key = rp;
            r_val = "";
          }
          if (l_eql == -1)
          {
            mParms.B(lp + "=", k - 1);
          }

          if (r_eql == -1)
          {
            mParms.B(rp + "=", k);
          }

          if (!l_key.Equals(r_key))
          {
            if (string.CompareOrdinal(l_key, r_key) > 0)
            {
              mParms.B(rp, k - 1);
              mParms.B(lp, k);
            }
          }
          else if (string.CompareOrdinal(l_val, r_val) > 0)
          {
            mParms.B(rp, k - 1);
            mParms.B(lp, k);
          }
        }
      }
    }

    /// <summary>
    /// Adds each element WnC.CH returns for paramString2 and delimiter; a null result adds nothing.
    /// </summary>
    private void paramStringToArray(String paramString2, String delimiter, Jlf mParms)
    {
      String[] p = WnC.CH(paramString2, delimiter);
      if (p != null)
      {
        for (int i = 0; i < p.Length; i++)
        {
          mParms.Add(p[i]);
        }
      }
    }

    /// <summary>
    /// Builds the uppercase method, '&amp;', the encoded scheme, authority and path written one
    /// after another, '&amp;', then the encoded, sorted, '&amp;'-joined parameter list.
    /// </summary>
    private String GenerateOAuthSignatureBaseString(String method, String requestUrl)
    {
      JWR txtSignatureBase = new JWR();
      txtSignatureBase.zj(method.ToUpper());
      txtSignatureBase.zj('&');
      int delimPos = requestUrl.IndexOf("://");
      if (delimPos < 0)
      {
        requestUrl = "http://" + requestUrl;
        delimPos = 4;
      }
      delimPos += 3;
      String scheme = JIt.o(requestUrl, 0, delimPos).ToLower();
      // Only http and https schemes are accepted, compared after lowercasing.
      if (!scheme.Equals("http://") && !scheme.Equals("https://"))
      {
        throw JKP.u("OAuthException", "Invalid URL.");
      }
      txtSignatureBase.zj(EncodeData(scheme, OAuthVersion));
      requestUrl = JIt.K(requestUrl, delimPos);
      // The authority ends at the first '/', otherwise at the first '?', otherwise at the end of
      // the string.
      delimPos = requestUrl.IndexOf('/');
      if (delimPos < 0)
      {
        delimPos = requestUrl.IndexOf('?');
      }
      if (delimPos < 0)
      {
        delimPos = requestUrl.Length;
      }
      String authority = JIt.o(requestUrl, 0, delimPos).ToLower();
      if (authority.Length <= 0)
      {
        throw JKP.u("OAuthException", "Invalid URL.");
      }
      requestUrl = delimPos < requestUrl.Length ? JIt.K(requestUrl, delimPos) : "";
      delimPos = authority.IndexOf(':');
      if (delimPos > 0)
      {
        if ((scheme.Equals("http://") && JIt.K(authority, delimPos + 1).Equals("80")) || (scheme.Equals("https://") && JIt.K(authority, delimPos + 1).Equals("443")))
        {
          authority = JIt.o(authority, 0, delimPos);
        }
      }
      txtSignatureBase.zj(EncodeData(authority, OAuthVersion));
      String query = "";
      // The path keeps its case; anything after the first '?' becomes the query merged into the
      // parameter list.
      if (requestUrl.Length > 0)
      {
        delimPos = requestUrl.IndexOf('?');
        if (delimPos < 0)
        {
          txtSignatureBase.zj(EncodeData(requestUrl, OAuthVersion));
        }
        else
        {
          txtSignatureBase.zj(EncodeData(JIt.o(requestUrl, 0, delimPos), OAuthVersion));
          query = JIt.K(requestUrl, delimPos + 1);
        }
      }
      txtSignatureBase.zj('&');
      Jlf eparms = new Jlf();
      // Only entries whose e() is true are signed, each name and value passed through EncodeData.
      for (int i = 0; i < Parameters.N(); ++i)
      {
        JKt op = (JKt) Parameters.y(i);
        if (op.e())
        {
          // realm and oauth_signature are left out of the signed string but are still written into the header.
          if (!op.y().Equals("realm") && !op.y().Equals("oauth_signature"))
          {
            eparms.Add(EncodeData(op.y(), OAuthVersion) + "=" + EncodeData(op.u(), OAuthVersion));
          }
        }
      }
      // A form-encoded body joins the query so its fields are signed; the content-type match
      // ignores case but must be exact, so a value with a charset suffix is not merged.
      if (!WnC.mU(TxtRequestPostBody) && !WnC.mU(mRequestPostBodyContentType) && mRequestPostBodyContentType.ToLower().Equals("application/x-www-form-urlencoded"))
      {
        if (query.Length > 0)
        {
          query = query + "&";
        }
        query = query + TxtRequestPostBody;
      }
      // Query and body pairs are added as they appear, without EncodeData; a pair with no value,
      // like "flag", becomes "flag=", and pieces that give an empty kvp are skipped.
      if (query.Length > 0)
      {
        Jlf qparms = new Jlf();
        paramStringToArray(query, "&", qparms);
        Jlf kvp = new Jlf();
        for (int i = 0; i < qparms.N(); ++i)
        {
          kvp.Clear();
          paramStringToArray((String) qparms.y(i), "=", kvp);
          if (kvp.N() >= 1)
          {
            eparms.Add((String)kvp.y(0) + "=" + (kvp.N() < 2 ? "" : (String) kvp.y(1)));
          }
        }
      }
      if (eparms.N() > 0)
      {
        JWR normParms = new JWR();
        // Sorting works on the encoded forms, so order follows encoded names and values.
        sortParameters(eparms);
        for (int i = 0; i < eparms.N(); ++i)
        {
          // WnC.iQ is called with "+" and "%20" on each entry before the joined list goes through
          // EncodeData as one field, so the parameter block is encoded twice in total.
          normParms.zj(WnC.iQ((String) eparms.y(i), "+", "%20"));
          if (i != eparms.N() - 1)
          {
            normParms.zj('&');
          }
        }
        txtSignatureBase.zj(EncodeData(normParms.ToString(), OAuthVersion));
      }
      return txtSignatureBase.ToString();
    }

    /// <summary>
    /// Fills the oauth_* parameters, computes oauth_signature with the configured method, then
    /// writes every request entry of Parameters in the format headerFormat selects.
    /// </summary>
    private String GenerateAuthorizationHeader(String method, String requestUrl, int headerFormat)
    {
      // AddParameter keeps caller-set values for these four, while timestamp and nonce go through
      // SetCustomParameter so each call refreshes them.
      AddParameter("oauth_token", OAuthToken);
      AddParameter("oauth_version", GetVersion());
      AddParameter("oauth_signature_method", GetSignatureMethod());
      AddParameter("oauth_consumer_key", GetClientId());
      SetCustomParameter("oauth_timestamp", String.Concat(GetOAuthTimestamp()));
      SetCustomParameter("oauth_nonce", WnC.B());
      // The token secret forms the second half of the signing key after '+' is replaced by "%2B"
      // and the result passes through WnC.mp and WnC.Ed.
      String encodedTokenSecret = WnC.Ed(WnC.mp(GetOAuthTokenSecret().Replace("+", "%2B")), true);
      if (OAuthSignatureMethod == OAUTH_SIGNATURE_METHOD_PLAINTEXT)
      {
        // PLAINTEXT uses the key itself as the signature (client secret, '&', encoded token
        // secret) and builds no base string.
        SetCustomParameter("oauth_signature", GetClientSecret() + "&" + encodedTokenSecret);
      }
      else
      {
        byte[] baseString = WnC.vq(GenerateOAuthSignatureBaseString(method, requestUrl));
        // The HMAC key is "clientSecret&tokenSecret" as bytes from WnC.vq, padded to the 64-byte
        // block by SigUtils.PadKey; any exception, including a null algorithm from
        // HashAlgorithm.Create, becomes an OAuthException.
        if (OAuthSignatureMethod == OAUTH_SIGNATURE_METHOD_HMAC_SHA1)
        {
          byte[] transKey = WnC.vq(GetClientSecret() + "&" + encodedTokenSecret);
          try
          {
            SetCustomParameter("oauth_signature", WnC.Nq(SigUtils.ComputeHmac(HashAlgorithm.Create("SHA1"), SigUtils.PadKey(HashAlgorithm.Create("SHA1"), transKey), baseString)));
          }
          catch (Exception)
          {
            throw JKP.u("OAuthException", "Cryptographic packages not available, unable to compute HMAC.");
          }
        }
        else if (OAuthSignatureMethod == OAUTH_SIGNATURE_METHOD_HMAC_SHA256)
        {
          byte[] transKey = WnC.vq(GetClientSecret() + "&" + encodedTokenSecret);
          try
          {
            SetCustomParameter("oauth_signature", WnC.Nq(SigUtils.ComputeHmac(HashAlgorithm.Create("SHA-256"), SigUtils.PadKey(HashAlgorithm.Create("SHA-256"), transKey), baseString)));
          }
          catch (Exception)
          {
            throw JKP.u("OAuthException", "Cryptographic packages not available, unable to compute HMAC.");
          }
        }
        else if (OAuthSignatureMethod == OAUTH_SIGNATURE_METHOD_RSA_SHA1)
        {
          // The result is stored in oauthRsaPrivateKey, so the IBm step runs only while that field
          // is null.
          if (GetRsaPrivateKey() == null)
          {
            IBm pki = new IBm();
            pki.u(GetOAuthSignatureBaseString(method, requestUrl));
            pki.y(0);
            pki.M();
            pki.d(GetCertStoreType());
            pki.o(GetCertStore());
            pki.g(GetCertSubject());
            pki.q(WnC.Es(GetCertPassword(), "*"));
            pki.N();
            SetRsaPrivateKey(pki.u());
          }
          try
          {
            AddParameter("oauth_signature", WnC.Nq(GetRsaPrivateKey()));
          }
          catch (Exception)
          {
            throw JKP.u("OAuthException", "Unable to set the oauth signature.");
          }
        }
      }
      JWR authorizationHeader = new JWR();
      String open = "=\"";
      String close = "\",";
      // Header format gives name="value", pairs after "OAuth "; query format gives name=value&
      // pairs with no prefix.
      if (headerFormat == OAUTH_REQ_METHOD_AUTH_HEADER)
      {
        authorizationHeader.zj("OAuth ");
      }
      else if (headerFormat == OAUTH_REQ_METHOD_QUERY_PARMS)
      {
        open = "=";
        close = "&";
      }
      // realm and oauth_signature are written here even though the base string leaves them out;
      // names are written as stored, values through EncodeData.
      for (int i = 0; i < Parameters.N(); ++i)
      {
        JKt op = (JKt) Parameters.y(i);
        if (op.e())
        {
          authorizationHeader.zj(op.y());
          authorizationHeader.zj(open);
          authorizationHeader.zj(EncodeData(op.u(), OAuthVersion));
          authorizationHeader.zj(close);
        }
      }
      return JIt.i(authorizationHeader, 0, authorizationHeader.w() - 1);
    }

    /// <summary>
    /// For version 1 the header is signed for POST and this URL just before sending, so its
    /// timestamp and nonce are fresh. A caught IDH is kept rather than thrown, so the reply text
    /// can still be parsed for error details.
    /// </summary>
    private void SendWebRequest(String requestURL, WBS restConnection, WQv restRequestBody)
    {
      IDH error = null;
      String restConnectionResponseData = null;
      WBD transport = new WBD();
      try
      {
        if (OAuthVersion == OAUTH_VERSION_1)
        {
          restConnection.N(GenerateAuthorizationHeader(OAUTH_REQ_METHOD_POST, requestURL, OAUTH_REQ_METHOD_AUTH_HEADER));
        }
        restConnection.mu(requestURL);
        restConnectionResponseData = transport.c(restRequestBody, OAUTH_REQ_METHOD_POST);
      }
      catch (IDH ex)
      {
        error = ex;
      }
      finally
      {
        // When the send returned no text, transport.e() supplies the reply; responseData is set
        // whether or not the send threw.
        if (restConnectionResponseData == null)
          restConnectionResponseData = transport.e();
        responseData = restConnectionResponseData;
      }
      // HandleResponse scans reply fields for error details only when restConnection.If() is null
      // or its H() is 0.
      JlH<String> Remove = restConnection.If();
      bool empty = Remove == null || Remove.H() == 0;
      HandleResponse(error, restConnectionResponseData, empty);

    }

    /// <summary>
    /// Rethrows error untouched when WnC.mU holds for the reply text; otherwise parses the reply
    /// and reports error with details gathered from its fields.
    /// </summary>
    private void HandleResponse(IDH error, String restConnectionResponseData, bool handleOAuthError)
    {
      if (error != null && WnC.mU(restConnectionResponseData))
      {
        throw error;
      }
      try
      {
        // Clearing drops the request's oauth_* and grant parameters, so after a reply Parameters
        // holds only reply fields.
        Parameters.Clear();
        // A null reply makes Trim throw; the catch below turns that into an IDH when there is no
        // transport error.
        restConnectionResponseData = restConnectionResponseData.Trim();
        // The format is chosen by the first character after trimming: '{' goes to the JSON
        // converter, '<' to the XML converter, anything else to WnC.r.
        if (restConnectionResponseData.StartsWith("{"))
        {
          objConverter.r();
          objConverter.V(true);
          objConverter.t("StringProcessingOptions=3");
          objConverter.N(restConnectionResponseData);
          ((IBS) objConverter).N("/");
          for (int i = 0; i < objConverter.i(); i++)
          {
            ((IBS) objConverter).N(objConverter.K() + "/" + objConverter.c(i));
            // Fields for which WnC.Ep(J(), "NULL") holds are skipped.
            if (!WnC.Ep(objConverter.J(), "NULL"))
            {
              String key = objConverter.S();
              String value = objConverter.V();
              Parameters.Add(new JKt(key, value, false));
            }

            ((IBS) objConverter).N("/");
          }

        }
        else if (restConnectionResponseData.StartsWith("<"))
        {
          fixmlConverter.u();
          fixmlConverter.p(true);
          fixmlConverter.pj("StringProcessingOptions=1");
          fixmlConverter.pN(restConnectionResponseData);
          fixmlConverter.pu("/");
          for (int i = 0; i < fixmlConverter.J(); i++)
          {
            String key = fixmlConverter.y(i);
            String value = fixmlConverter.x(i);
            Parameters.Add(new JKt(key, value, false));
          }
        }
        else
        {
          Jlf keys = new Jlf();
          Jlf values = new Jlf();
          WnC.r(restConnectionResponseData, keys, values, 3);
          for (int i = 0; i < keys.N(); ++i)
          {
            Parameters.Add(new JKt((String) keys.y(i), (String) values.y(i), false));
          }
        }
        // Token names match regardless of case; "access_token" and "oauth_token" both set
        // OAuthToken, so when both appear the later one in the list wins.
        for (int i = 0; i < Parameters.N(); ++i)
        {
          JKt nv = (JKt) Parameters.y(i);
          if (!nv.e())
          {
            String key = nv.y().ToLower();
            if (key.Equals("oauth_token") || key.Equals("access_token"))
            {
              SetOAuthToken(nv.u());
            }
            else if (key.Equals("oauth_token_secret"))
            {
              SetOAuthTokenSecret(nv.u());
            }
          }

        }
      }
      catch (Exception e)
      {
        // The first error is kept: a transport error is never replaced by a parse failure, and a
        // non-IDH exception is wrapped in an IDH.
        if (error == null)
        {
          if (e is IDH)
            error = (IDH)e;
          else error = new IDH("", WnC.vp(e), e);
        }
      }
      if (error != null)
      {
        String errId = "";
        String errDesc = "";
        String errUri = "";
        // Keys are checked in this order, so "error_description" counts as a description and
        // "error_uri" as a URI although both contain "error". Repeated matches are joined with
        // spaces, and error=invalid_grant sets errId to "invalid_grant".
        if (handleOAuthError)
        {
          for (int i = 0; i < Parameters.N(); ++i)
          {
            JKt nv = (JKt) Parameters.y(i);
            if (!nv.e())
            {
              String key = nv.y().ToLower();
              String value = nv.u();
              if (!WnC.mU(value))
              {
                if (key.Contains("description") || key.Contains("message"))
                {
                  errDesc = errDesc + (errDesc.Length == 0 ? "" : " ") + value;
                }
                else if (key.Contains("uri") || key.Contains("url"))
                {
                  errUri = errUri + (errUri.Length == 0 ? "" : " ") + value;
                }
                else if (key.Contains("error") || key.Contains("code"))
                {
                  errId = errId + (errId.Length == 0 ? "" : " ") + value;
                }
              }
            }
          }
        }
        JKn.e(error, errId, errDesc, errUri);
      }
    }
    /// <summary>
    /// Calls zU on an existing request entry rather than adding a duplicate, and adds new entries
    /// without AddParameter's value check.
    /// </summary>
    public void SetCustomParameter(String name, String value)
    {
      int idx = GetParameterIndex(name, true);
      if (idx >= 0)
      {
        ((JKt) Parameters.y(idx)).zU(value);
      }
      else
      {
        Parameters.Add(new JKt(name, value));
      }

    }

    /// <summary>
    /// Hashes the UTF-8 bytes and returns lowercase hex, two characters per byte (64 in all); any
    /// exception, including one from a null text, yields an empty string.
    /// </summary>
    public static String Sha256Hex(String text)
    {
      try
      {
        SHA256Managed crypt = new SHA256Managed();
        byte[] crypto = crypt.ComputeHash(Encoding.UTF8.GetBytes(text), 0, Encoding.UTF8.GetByteCount(text));
        JWR hash = new JWR();
        for (int i = 0; i < crypto.Length; i++)
        {
          String hex = crypto[i].ToString("x2");
          if (hex.Length == 1)
          {
            hash.zj('0');
          }

          hash.zj(hex);
        }
        return hash.ToString();
      }
      catch (Exception)
      {
        return "";
      }
    }
    /// <summary>
    /// Builds and posts a token request to accessTokenUrl. Version 1 adds oauth_verifier and relies
    /// on the signed header from SendWebRequest; version 2 gathers grant fields into Parameters and
    /// writes them as a form body. HandleResponse stores the reply's tokens.
    /// </summary>
    public void GetAccessToken(String accessTokenUrl, String authorizationCode, String refreshTokenOrPwd, bool useNonStandardParms, bool basicAuthHeader, bool sendClientCredentials, Jlz authorizationParameters, Jlz restAttributes, Jlz customParameters)
    {
      WBS restConnection = GetRestConnection(restconnection, restClient);
      restConnection.vt().Add("client_id");
      restConnection.vt().Add("client_secret");
      restConnection.vt().Add("refresh_token");
      restConnection.vt().Add("code");
      restConnection.vt().Add(OAuthGrantTypePropertyName);
      restConnection.Fr(true);
      if (!restConnection.vD().Contains("access_token"))
      {
        restConnection.vD().Add("access_token");
      }

      if (!restConnection.vD().Contains("refresh_token"))
      {
        restConnection.vD().Add("refresh_token");
      }

      restConnection.Fd(true);
      WQv restRequestBody = new WQv(restConnection);
      // With basicAuthHeader the header is "Basic " plus WnC.Ns of "clientId:secret", and the
      // version 2 body omits client_id and client_secret unless a JWT adds them.
      if (basicAuthHeader)
      {
        restConnection.N("Basic " + WnC.Ns(OAuthClientId + ":" + OAuthClientSecret));
      }
      restRequestBody.x(new NoOpEventHandler());
      // For version 2 this body is replaced by the form body built below.
      if (!WnC.mU(TxtRequestPostBody))
      {
        restRequestBody.K(TxtRequestPostBody);
        restConnection.Fc(mRequestPostBodyContentType);
      }
      if (authorizationParameters != null)
      {
        JlP e = authorizationParameters.S();
        while (e.PmQ())
        {
          String k = e.PmP().ToString();
          restConnection.g(k, authorizationParameters.J(k).ToString());
        }
      }
      if (WnC.mU(accessTokenUrl))
      {
        throw JKP.u("OAuthException", "No access token URL specified.");
      }
      // Version 1 requires both client credentials; the verifier is sent only when
      // authorizationCode is given.
      if (OAuthVersion == OAUTH_VERSION_1)
      {
        if (!WnC.mU(authorizationCode))
        {
          AddParameter("oauth_verifier", authorizationCode);
        }

        if (WnC.mU(OAuthClientId))
        {
          throw JKP.u("OAuthException", "No client Id specified in ClientId property.");
        }
        if (WnC.mU(OAuthClientSecret))
        {
          throw JKP.u("OAuthException", "No client secret specified in ClientSecret property.");
        }
      }
      else if (OAuthVersion == OAUTH_VERSION_2)
      {
        JWR authParameters = new JWR();
        // OAuthGrantTypePropertyName must be non-null here, since GetParameterIndex lowercases it.
        if (UseJWTWithoutRequest || UseJWT)
        {
          AddParameter(OAuthGrantTypePropertyName, JWT);
          if (AssertionIncludeClientId)
          {
            AddParameter("client_id", OAuthClientId);
            AddParameter("client_secret", OAuthClientSecret);
          }
        }
        // UseJWT skips every grant check below and sends only the jwt-bearer grant_type besides
        // the JWT fields.
        if (UseJWT)
        {
          AddParameter("grant_type", UrnOAuthGrantTypeJwt);
        }
        else
        {
          // The implicit grant is refused at the token endpoint, and the code grant needs a code.
          if (AuthorizationGrantType == OAUTH_GRANT_TYPE_IMPLICIT)
          {
            throw JKP.u("OAuthException", "Invalid authorization grant type.");
          }
          if (AuthorizationGrantType == OAUTH_GRANT_TYPE_AUTHORIZATION_CODE && WnC.mU(authorizationCode))
          {
            throw JKP.u("OAuthException", "No AuthorizationCode specified.");
          }
          // Client credentials go in the body only without Basic auth and when
          // sendClientCredentials is set. With useNonStandardParms the secret itself is not sent;
          // hash is the SHA-256 hex of "secret|code", or of "secret|refreshToken" for refresh
          // further down.
          if (!basicAuthHeader)
          {
            if (sendClientCredentials)
            {
              AddParameter("client_id", OAuthClientId);
              if (useNonStandardParms)
              {
                if (AuthorizationGrantType != OAUTH_GRANT_TYPE_REFRESH_TOKEN)
                {
                  AddParameter("hash", Sha256Hex(OAuthClientSecret + "|" + authorizationCode));
                }
              }
              else if (!UseJWTWithoutRequest)
              {
                AddParameter("client_secret", OAuthClientSecret);
              }
            }
          }

          // Every grant except refresh and the SAML grants sends code, including password and
          // client credentials, where AddParameter's value check decides whether it appears.
          if (AuthorizationGrantType != OAUTH_GRANT_TYPE_REFRESH_TOKEN && AuthorizationGrantType != OAUTH_GRANT_TYPE_SAML_1 && AuthorizationGrantType != OAUTH_GRANT_TYPE_SAML_2)
          {
            AddParameter("code", authorizationCode);
            if (CredentialsInAuthorizationHeader)
            {
              if (WnC.mU(OAuthCallback))
              {
                AddParameter("redirect_uri", OAuthOutOfBandCode);
              }
              else
              {
                AddParameter("redirect_uri", OAuthCallback);
              }
            }
            //Added for PKCE support
            if (!WnC.mU(CodeVerifier))
            {
              // PKCE verifier that pairs with the CodeChallenge sent by GetAuthorizationUrl.
              AddParameter("code_verifier", CodeVerifier);
            }
          }
          else if (AuthorizationGrantType == OAUTH_GRANT_TYPE_REFRESH_TOKEN)
          {
            // A refresh request without a refresh token fails before anything is sent.
            if (WnC.mU(refreshTokenOrPwd))
            {
              throw JKP.u("OAuthException", "RefreshToken is required to refresh the access token.");
            }
            AddParameter("refresh_token", refreshTokenOrPwd);
            if (useNonStandardParms)
            {
              AddParameter("hash", Sha256Hex(OAuthClientSecret + "|" + refreshTokenOrPwd));
            }
          }

          // Implicit has no case because it was rejected above; web_server is sent as
          // type=web_server instead of a grant_type.
          switch (AuthorizationGrantType)
          {
            case OAUTH_GRANT_TYPE_AUTHORIZATION_CODE:
              AddParameter("grant_type", OAUTH_GRANT_TYPE_AUTHORIZATION_CODE_STRING);
              break;
            case OAUTH_GRANT_TYPE_PASSWORD:
              AddParameter("grant_type", OAUTH_GRANT_TYPE_PASSWORD_STRING);
              break;
            case OAUTH_GRANT_TYPE_CLIENT_CREDENTIALS:
              AddParameter("grant_type", OAUTH_GRANT_TYPE_CLIENT_CREDENTIALS_STRING);
              break;
            case OAUTH_GRANT_TYPE_REFRESH_TOKEN:
              AddParameter("grant_type", OAUTH_GRANT_TYPE_REFRESH_TOKEN_STRING);
              break;
            case OAUTH_GRANT_TYPE_WEB_SERVER:
              AddParameter("type", OAUTH_GRANT_TYPE_WEB_SERVER_STRING);
              break;
            case OAUTH_GRANT_TYPE_SAML_1:
              {
                AddParameter("grant_type", OAUTH_GRANT_TYPE_SAML_1_STRING);
                // The assertion comes from WnC.Es with authorizationCode and the connection's
                // "verifier" attribute; restconnection is set only by the IDn constructor, which
                // this path needs.
                String secretAssert = WnC.Es(authorizationCode, restconnection.nk("verifier"));
                AddParameter("assertion", secretAssert);
                break;
              }
            case OAUTH_GRANT_TYPE_SAML_2:
              {
                AddParameter("grant_type", OAUTH_GRANT_TYPE_SAML_2_STRING);
                String secretAssert = WnC.Es(authorizationCode, restconnection.nk("verifier"));
                AddParameter("assertion", secretAssert);
                break;
              }
          }
        }
        // Each request entry is written as encodedName=value&. A customParameters entry keyed by
        // the encoded name replaces the value verbatim, and unmatched custom keys are appended
        // afterwards, also verbatim. customParameters must not be null for version 2.
        JlH<String> paramsUsed = new JlH<String>();
        for (int i = 0; i < Parameters.N(); ++i)
        {
          JKt op = (JKt) Parameters.y(i);
          if (op.e())
          {
            String k = EncodeData(op.y(), OAuthVersion);
            authParameters.zj(k);
            authParameters.zj('=');
            String v;
            if (customParameters.ContainsKey(k))
            {
              v = (String) customParameters.J(k);
              paramsUsed.Add(k);
            }
            else
            {
              v = EncodeData(op.u(), OAuthVersion);
            }
            authParameters.zj(v);
            authParameters.zj('&');
          }
        }
        JlP customKeys = customParameters.S();
        while (customKeys.PmQ())
        {
          String k = (String) customKeys.PmP();
          if (!paramsUsed.Contains(k))
          {
            authParameters.zj(k);
            authParameters.zj('=');
            authParameters.zj(customParameters.J(k));
            authParameters.zj('&');
          }
        }
        // The final '&' written by the loops is left out; with no fields the body is empty.
        if (authParameters.w() > 0)
        {
          restRequestBody.K(JIt.i(authParameters, 0, authParameters.w() - 1));
        }
        else
        {
          restRequestBody.K("");
        }
        // Set after the body, so the content type matches the form body even if
        // SetRequestPostBodyContentType chose another earlier.
        restConnection.Fc("application/x-www-form-urlencoded");
      }
      try
      {
        SendWebRequest(accessTokenUrl, restConnection, restRequestBody);
      }
      finally
      {
        // Runs even when sending throws: PreviousRequest is captured, a client-credentials request
        // clears the header set on the connection, and restRequestBody.S() runs last.
        PreviousRequest = restRequestBody.o();
        if (AuthorizationGrantType == OAUTH_GRANT_TYPE_CLIENT_CREDENTIALS)
        {
          restConnection.N("");
        }
        restRequestBody.S();
      }
    }

    public String GetAuthorizationHeader(String method, String requestURL)
    {
      JWR sb = new JWR();
      if (ReqMethod == OAUTH_REQ_METHOD_QUERY_PARMS && !WnC.mU(requestURL))
      {
        sb.zj(requestURL);
        sb.zj(requestURL.IndexOf('?') < 0 ? '?' : '&');
      }
      if (OAuthVersion == OAUTH_VERSION_1)
      {
        sb.zj(GenerateAuthorizationHeader(method, requestURL, ReqMethod));
      }
      else if (OAuthVersion == OAUTH_VERSION_2)
      {
        if (ReqMethod == OAUTH_REQ_METHOD_QUERY_PARMS)
        {
          sb.zj("access_token=");
          sb.zj(EncodeData(OAuthToken,OAuthVersion));
        }
        else if (ReqMethod == OAUTH_REQ_METHOD_AUTH_HEADER)
        {
          if (OAuthAuthorizationHeaderMethodV1 == OAUTH_AUTHORIZATION_HEADER_METHOD_DEFAULT)
          {
            sb = new JWR();
            sb.zj("Bearer ");
            sb.zj(OAuthToken);
          }
        }
      }
      return sb.ToString();
    }

    /// <summary>
    /// Needs client id, secret and URL, and posts an empty body, so the signed header carries
    /// everything, including oauth_callback "oob" when no callback is set.
    /// </summary>
    public void GetRequestToken(String requestTokenUrl)
    {
      if (WnC.mU(OAuthClientId))
      {
        throw JKP.u("OAuthException", "No client Id specified in ClientId property.");
      }
      if (WnC.mU(OAuthClientSecret))
      {
        throw JKP.u("OAuthException", "No client secret specified in ClientSecret property.");
      }
      if (WnC.mU(requestTokenUrl))
      {
        throw JKP.u("OAuthException", "No request token URL specified.");
      }
      if (WnC.mU(OAuthCallback))
      {
        AddParameter("oauth_callback", "oob");
      }
      else
      {
        AddParameter("oauth_callback", OAuthCallback);
      }

      WBS restConnection =
        GetRestConnection(restconnection, restClient);
      WQv restRequestBody = new WQv(restConnection);
      restRequestBody.x(new NoOpEventHandler());
      try
      {
        SendWebRequest(requestTokenUrl, restConnection, restRequestBody);
      }
      finally
      {
        PreviousRequest = restRequestBody.o();
        restRequestBody.S();
      }
    }

    /// <summary>
    /// Non-empty options replace all generated fields: only the option pairs are written, keys as
    /// given and values encoded, and the version checks are skipped. Otherwise version 1 writes
    /// oauth_token, and version 2 writes client_id, response_type, an optional redirect_uri, PKCE
    /// fields and every other request entry. options must not be null.
    /// </summary>
    public String GetAuthorizationUrl(String authorizationRequestUrl, Jlz options)
    {
      if (WnC.mU(authorizationRequestUrl))
      {
        throw JKP.u("OAuthException", "No authorization URL specified.");
      }
      JWR url = new JWR();
      url.zj(authorizationRequestUrl);
      url.zj(authorizationRequestUrl.IndexOf('?') < 0 ? '?' : '&');
      if (options.w() > 0)
      {
        JlP opts = options.S();
        while (opts.PmQ())
        {
          object key = opts.PmP();
          String value = (String) options.J(key);
          if (key.Equals("token") || key.Equals("oauth_token"))
          {
            if (value.Equals(OAuthAutoOptionValue))
            {
              value = OAuthToken;
            }

          }

          url.zj(key + "=");
          url.zj(EncodeData(value, OAuthVersion));
          url.zj('&');
        }
      }
      else if (OAuthVersion == OAUTH_VERSION_1)
      {
        if (WnC.mU(OAuthToken))
        {
          throw JKP.u("OAuthException", "No token specified in Token property.");
        }
        url.zj("oauth_token=");
        url.zj(EncodeData(OAuthToken, OAuthVersion));
      }
      else if (OAuthVersion == OAUTH_VERSION_2)
      {
        if (WnC.mU(OAuthClientId))
        {
          throw JKP.u("OAuthException", "No client Id specified in ClientId property.");
        }
        if (AuthorizationGrantType != OAUTH_GRANT_TYPE_AUTHORIZATION_CODE &&
            AuthorizationGrantType != OAUTH_GRANT_TYPE_IMPLICIT && AuthorizationGrantType !=
            OAUTH_GRANT_TYPE_WEB_SERVER)
        {
          throw JKP.u("OAuthException", "Invalid authorization grant type.");
        }
        AddParameter("client_id", OAuthClientId);
        // response_type is "code" for the authorization-code grant and "token" for implicit and
        // web_server.
        AddParameter("response_type", AuthorizationGrantType ==
                     OAUTH_GRANT_TYPE_AUTHORIZATION_CODE ? "code" : "token");
        if (CredentialsInAuthorizationHeader)
        {
          if (WnC.mU(OAuthCallback))
          {
            AddParameter("redirect_uri", OAuthOutOfBandCode);
          }
          else
          {
            AddParameter("redirect_uri", OAuthCallback);
          }
        }
        //Added for PKCE support
        if (!WnC.mU(CodeChallenge))
        {
          AddParameter("code_challenge", CodeChallenge);
          AddParameter("code_challenge_method", CodeChallengeMethod);
        }
        for (int i = 0; i < Parameters.N(); ++i)
        {
          JKt op = (JKt) Parameters.y(i);
          if (op.e())
          {
            url.zj(EncodeData(op.y(),OAuthVersion));
            url.zj('=');
            url.zj(EncodeData(op.u(), OAuthVersion));
            url.zj('&');
          }
        }
      }
      if (url.ToString().EndsWith("&"))
      {
        url.H(url.w() - 1);
      }

      return url.ToString();
    }


    /// <summary>
    /// Sends a password grant without touching Parameters; the body is built directly from the
    /// arguments. Scope goes into authorizationParameters, which must be non-null and is changed
    /// for the caller, only when that map has no usable scope.
    /// </summary>
    public void GetPasswordGrantAccessToken(String AccessTokenUrl, String Username, String Password, String Scope, Jlz authorizationParameters, bool BasicAuthHeader)
    {
      // Sets the connection's password and user attributes to null; does nothing without
      // restconnection.
      SetRESTAttribute("password", null);
      SetRESTAttribute("user", null);
      WBS restConnection = GetRestConnection(restconnection, restClient);
      restConnection.vt().Add("client_id");
      restConnection.vt().Add("client_secret");
      restConnection.Fr(true);
      if (!restConnection.vD().Contains("access_token"))
      {
        restConnection.vD().Add("access_token");
      }

      if (!restConnection.vD().Contains("refresh_token"))
      {
        restConnection.vD().Add("refresh_token");
      }

      restConnection.Fd(true);
      WQv restRequestBody = new WQv(restConnection);
      JWR postBody = new JWR();

      bool noScope = !authorizationParameters.ContainsKey("scope") || WnC.mU((String)authorizationParameters.J("scope"));
      if (!WnC.mU(Scope) && noScope)
      {
        authorizationParameters.M("scope", Scope);
      }

      postBody.zj("grant_type=password&username=" + WnC.mF(Username)
                  + "&password=" + WnC.mF(Password));
      // Basic auth replaces body credentials; without it, client_id and client_secret are each
      // added only when WnC.mU does not hold for them.
      if (BasicAuthHeader)
      {
        restConnection.N("Basic " + WnC.Ns(OAuthClientId + ":" + OAuthClientSecret));
      }
      else
      {
        if (!WnC.mU(OAuthClientId))
        {
          postBody.zj("&client_id=").zj(WnC.mF(OAuthClientId));
        }
        if (!WnC.mU(OAuthClientSecret))
        {
          postBody.zj("&client_secret=").zj(WnC.mF(OAuthClientSecret));
        }
      }
      // Extra fields, including scope, follow the credentials, with keys as given and values
      // passed through WnC.mF.
      JlP iter = authorizationParameters.S();
      while (iter.PmQ())
      {
        String k = (String) iter.PmP();
        postBody.zj("&" + k + "=" + WnC.mF((String) authorizationParameters.J(k)));
      }
      restRequestBody.K(postBody.ToString());
      restConnection.Fc("application/x-www-form-urlencoded");
      try
      {
        SendWebRequest(AccessTokenUrl, restConnection, restRequestBody);
      }
      finally
      {
        PreviousRequest = restRequestBody.o();
        restRequestBody.S();
      }

    }
    public void SetTxtRequestPostBody(String postBody)
    {
      this.TxtRequestPostBody = postBody;
    }

    public void SetRequestPostBodyContentType(String contentType)
    {
      this.mRequestPostBodyContentType = contentType;

    }

    public void SetAssertionIncludeClientId(bool AssertionIncludeClientId)
    {
      this.AssertionIncludeClientId = AssertionIncludeClientId;
    }

    public void SetOAuthGrantTypePropertyName(String OAuthGrantTypePropertyName)
    {
      this.OAuthGrantTypePropertyName = OAuthGrantTypePropertyName;
    }

    public void SetCredentialsInAuthorizationHeader(bool credentialsInAuthorizationHeader)
    {
      this.CredentialsInAuthorizationHeader = credentialsInAuthorizationHeader;
    }

    /// <summary>
    /// restClient wins. Otherwise the IDn-derived connection is wrapped in a new WBS on each call,
    /// after being given a connectionpoolkey when nn reports none; with neither, null is returned.
    /// </summary>
    private static WBS GetRestConnection(IDt conn, WBS client)
    {
      if (client != null)
      {
        return client;
      }
      else if (conn == null)
      {
        return null;
      }
      else
      {
        if (conn.nn("connectionpoolkey") <= 0)
        {
          conn.CR("connectionpoolkey", "OAuthOputils");
        }
        return new WBS(conn);
      }
    }
    /// <summary>
    /// Version 1 values go through WnC.mE and every other version through WnC.mF, so the same text
    /// can encode differently after SetOAuthVersion.
    /// </summary>
    private static String EncodeData(String value, int version)
    {
      if (version == OAUTH_VERSION_1)
        return WnC.mE(value);
      else return WnC.mF(value);
    }
  }

  /// <summary>
  /// Handler passed to restRequestBody.x by the request methods; its callbacks do nothing except
  /// PC, which sets storageAbort[0] and so needs an array of at least one element.
  /// </summary>
  internal sealed class NoOpEventHandler : IQB, IBa
  {
    public void Gk(int errorKind, String errorMsg)
    {
    }

    public void OT(String method, int responseStatus, String responseDescription)
    {
    }

    public void Gn(int errorKind, String errorMsg)
    {
    }

    public void RD(int eventKind)
    {
    }

    public void Gh(int errorKind, String errorMsg)
    {
    }

    public void GL(String direction, String data)
    {
    }

    public void OD(int state, String userData, String protocol)
    {
    }

    public void GF(String verb, bool[] canceling)
    {
    }

    public void R(String logType, String callbackIDOrServiceTypeOrServiceIDlorServiceSubIDOrServerName, String gssEvent, String gssMajorStatus, String gssMinorStatus, bool loggingOn)
    {
    }

    public void PC(byte[] storageData, String filenameOrServer, String pathOrPort, String storageParameters, bool[] storageAbort)
    {
      storageAbort[0] = true;
    }

    public void RT(String msg)
    {
    }

    public void Rb(int logLevel)
    {
    }

    public void Ob(String eventAction, int statusCode, String logDetail)
    {
    }

    public void QC(int severity, long eventCode, int subsys, byte[] msg)
    {
    }
  }

}
