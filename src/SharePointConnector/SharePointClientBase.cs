/*
 * Base for clients that call the SharePoint REST web API: it holds the connection settings, builds
 * HTTP requests with their authentication options and streams response bytes into an
 * ODataResponseParser. Initialize reads SiteURL, user and password, each required, plus the
 * optional SSO and edition settings. ExecuteRequest then creates the request through CreateRequest
 * and runs it as GET or POST. Data arriving through OnDataReceived is fed to the parser, and a
 * parser failure there is kept in pendingError so ExecuteRequest can rethrow it.
 */
using System;
using System.Net;

namespace SharePointConnector {
internal class SharePointClientBase : FileSource, IClientListener {
	protected internal ConnectionContext context;
	protected internal ODataResponseParser parser;
	private string siteUrl;
	private ByteBuilder responseBytes = new ByteBuilder();
	private string user;
	private string password;
	private string ssoDomain;
	private bool onlineEdition;
	private bool useSso;
    /// <summary>
    /// Set in OnDataReceived when the parser throws; read in ExecuteRequest when the failing call
    /// reports 400 with an empty error text.
    /// </summary>
    private ConnectorException pendingError;

	public SharePointClientBase(ConnectionContext context, ODataResponseParser parser) {
		this.parser = parser;
		this.context = context;
	}

	/// <summary>
	/// Must run before GetWebApiUrl. The three required values share one error message, so the
	/// message does not say which one is missing.
	/// </summary>
	public void Initialize() {
		String siteUrlValue = context.GetInput("SiteURL");
		if (AttributeMatcher.IsNullOrEmpty(siteUrlValue)) {
			throw SharePointErrorMessages.CreateException("SharePointBase", "The user, password, or site URL cannot be empty.");
		}
		SetSiteUrl(siteUrlValue);
		String userValue = context.GetInput("user");
		if (AttributeMatcher.IsNullOrEmpty(userValue)) {
			throw SharePointErrorMessages.CreateException("SharePointBase", "The user, password, or site URL cannot be empty.");
		}
		SetUserName(userValue);
		String passwordValue = context.GetInput("password");
		if (AttributeMatcher.IsNullOrEmpty(passwordValue)) {
			throw SharePointErrorMessages.CreateException("SharePointBase", "The user, password, or site URL cannot be empty.");
		}
		SetPassword(passwordValue);
		String domain = context.GetInput("SSODomain");
		if (!AttributeMatcher.IsNullOrEmpty(domain)) {
			SetSsoDomain(domain);
		}
		String edition = context.GetInput("edition");
		// Only the exact lowercase values sharepointonline and online select the online edition;
		// any other or missing value leaves it false.
		SetOnlineEdition(!AttributeMatcher.IsNullOrEmpty(edition) && (edition.Equals("sharepointonline") || edition.Equals("online")));
		SetUseSso(AttributeMatcher.ToBoolean(context.GetInput("UseSSO"), false));
	}

	public void SetSiteUrl(string url) {
		// One trailing slash is removed, so a/b/ is stored as a/b. A null or empty url is stored
		// unchanged.
		if (!AttributeMatcher.IsNullOrEmpty(url) && url.EndsWith("/")) {
			siteUrl = StringHelper.Substring(url, 0, url.Length - 1);
		} else {
			siteUrl = url;
		}
	}

	public void SetUserName(String value) {
		user = value;
	}

	public void SetPassword(String value) {
		password = value;
	}

	public void SetSsoDomain(String domain) {
		ssoDomain = domain;
	}

	public void SetOnlineEdition(bool value) {
		onlineEdition = value;
	}

	public void SetUseSso(bool value) {
		useSso = value;
	}

	/// <summary>
	/// The check keeps exactly one separator: a site URL that still ends in a slash, e.g. from an
	/// input ending in two slashes, gets _api/web appended directly.
	/// </summary>
	public String GetWebApiUrl() {
		if (siteUrl.EndsWith("/")) {
			return siteUrl + "_api/web";
		}
		return siteUrl + "/_api/web";
	}

	/// <summary>
	/// Only GET and POST are accepted, and POST also sends body. The unsupported-method exception
	/// is thrown inside the try, so it passes through the catch below.
	/// </summary>
	public void ExecuteRequest(ConnectionContext requestContext, String url, String method, String body) {
		HttpCall call = new HttpCall(CreateRequest(requestContext, url));
		call.f(this);
		
		try {
			if (AttributeMatcher.EqualsIgnoreCase("GET", method)) {
				call.y(method);
			} else if (AttributeMatcher.EqualsIgnoreCase("POST", method)) {
				call.n(body);
				call.y("POST");
			} else {
				throw SharePointErrorMessages.CreateException("SharePoint Exception", "The " + method + " method is not supported.");
			}
		}
		catch (ConnectorException error) {
			// When call.Z() equals 400, an error whose J() text is empty is replaced by the
			// pendingError captured during parsing; otherwise the error is rethrown.
			if (call.Z() == 400) {
				if (AttributeMatcher.IsNullOrEmpty(error.J()) && pendingError != null) {
					throw pendingError;
				}
				throw;
			}
			// When the parser has recorded an error, the exception is swallowed here, and the
			// caller can read that error through parser.GetError().
			if (parser == null || parser.GetError() == null) {
				throw;
			}
		}
		finally {
			if (call != null) {
				call.o();
			}
		}
	}

	/// <summary>
	/// Works in place: the given array is modified and returned, and null is returned as is. Every
	/// + in the result of AttributeMatcher.DS is replaced by %20.
	/// </summary>
	public string[] EncodeUrlParts(string[] parts) {
		if (parts == null) {
			return parts;
		}
		for (int index = 0; index < parts.Length; index++) {
			parts[index] = AttributeMatcher.Replace(AttributeMatcher.DS(parts[index]), "+", "%20");
		}
		return parts;
	}

	private HttpRequest CreateRequest(ConnectionContext requestContext, String url) {
		HttpRequest request = new HttpRequest(requestContext.GetInput(), DataTypeConverter.GetLogger(requestContext));
        request.AddOption("SSLIncludeCertChain=True");
		// The authentication scheme is read from the input named by an empty string and
		// lowercased. Without it the scheme is none, and no scheme options are added.
		String authScheme = !AttributeMatcher.IsNullOrEmpty(requestContext.GetInput("")) ? requestContext.GetInput("").ToLower() : "none";
		if (authScheme.Equals("negotiate")) {
			request.AddOption("AllowNTLMFallback=True");
			request.AddOption("PreAuthenticate=True");
			request.AddOption("RetryErrorCodes=415");
		} else if (authScheme.Equals("forms")) {
			request.AddOption("FormBasedAuth=True");
		}
		// Access and Kerberos tokens are passed as request options only when present, and the SPN
		// is wrapped in double quotes.
		if (!AttributeMatcher.IsNullOrEmpty(requestContext.GetInput("accesstoken"))) {
            request.AddOption("Authorization=" + requestContext.GetInput("accesstoken"));
		}
		if (!AttributeMatcher.IsNullOrEmpty(requestContext.GetInput("kerberostoken"))) {
            request.AddOption("KerberosToken=" + requestContext.GetInput("kerberostoken"));
		}
		string spn = requestContext.GetInput("kerberosspn");
		if (!AttributeMatcher.IsNullOrEmpty(spn)) {
            request.AddOption("KerberosSPN=\"" + spn + "\"");
		}
		String edition = requestContext.GetInput("edition");
		if (!AttributeMatcher.IsNullOrEmpty(edition)) {
			if (edition.Equals("sharepointonline") || edition.Equals("online")) {
				// FollowRedirects is enabled only for the online edition with usesso true.
				if (AttributeMatcher.ToBoolean(requestContext.GetInput("usesso"), false)) {
					request.AddOption("FollowRedirects=1");
				}
			}
		}
		String cookies = requestContext.GetInput("cookies");
		if (!AttributeMatcher.IsNullOrEmpty(cookies)) {
			// The value * means the cookies are taken from GetCookies for the siteurl input;
			// GetCookies returns an empty string when siteurl is empty.
			if (cookies.Equals("*")) {
				cookies = GetCookies(requestContext.GetInput("siteurl"));
			}
			CookieParser cookieParser = CookieParser.T(cookies);
			request.L(cookieParser.G(), cookieParser.o());
		}
		// Asks for the verbose OData JSON format, whose d and results wrappers are what
		// ODataResponseParser matches.
		request.AddHeader("Accept", "application/json; odata=verbose");
		request.SetUrl(url);
		return request;
	}

	private static string GetCookies(string url) {
		if (AttributeMatcher.IsNullOrEmpty(url)) {
			return "";
		}
		return CookieHelper.s(url);
	}

	/// <summary>
	/// These listener callbacks are empty; OnDataReceived is the only one that acts on its event.
	/// </summary>
	public void OnListOpened(int index, string name) { }

	public void OnFieldReferenced(string name, int index, string value) { }

	public void OnStringPart(int index, string text) { }

	public void OnCodeReceived(int code) { }

	public void OnHeaderReceived(int index, string header) { }

	public void OnPropertySet(string name, string value) { }

	public void OnRecordAdded(int index, string name, string value) { }

	public void OnFlagsRead(string name, bool[] flags) { }

	public void OnBinaryRead(byte[] data, string name, string type, string encoding, bool[] flags) { }

	public void OnErrorReported(string message) { }

	public void OnRequestSent(string method, string url, string headers, string encoding, string name, bool completed) { }

	public void OnStatusChanged(int status) { }

	public void OnValueRecorded(string key, int index, string value) { }

	public void OnDataReceived(int kind, long offset, int length, byte[] data) {
		// Only transfers of kind 1 are handled. Bytes accumulate in responseBytes, and on each
		// chunk the parser receives what ExtractCompleteText returns.
		if (kind == 1) {
			try {
				responseBytes.AppendBytes(data);
				if (parser != null) {
					parser.FeedChunk(responseBytes.ExtractCompleteText());
				}
			} catch (ConnectorException error) {
                // The exception is not rethrown here; ExecuteRequest decides later whether to
                // raise it.
                pendingError = error;
			}
		}
	}

	void IClientListener.OnConnected(int index, string name) {
		OnListOpened(index, name);
	}

	void IClientListener.OnConnectionStatus(string name, int index, string value) {
		OnFieldReferenced(name, index, value);
	}

	void IClientListener.OnDisconnected(int index, string text) {
		OnStringPart(index, text);
	}

	void IClientListener.OnEndTransfer(int code) {
		OnCodeReceived(code);
	}

	void IClientListener.OnError(int index, string header) {
		OnHeaderReceived(index, header);
	}

	void IClientListener.OnHeader(string name, string value) {
		OnPropertySet(name, value);
	}

	void IClientListener.OnLog(int index, string name, string value) {
		OnRecordAdded(index, name, value);
	}

	void IClientListener.OnRedirect(string name, bool[] flags) {
		OnFlagsRead(name, flags);
	}

	void IClientListener.OnServerCertificate(byte[] data, string name, string type, string encoding, bool[] flags) {
		OnBinaryRead(data, name, type, encoding, flags);
	}

	void IClientListener.OnTlsStatus(string message) {
		OnErrorReported(message);
	}

	void IClientListener.OnCookie(string method, string url, string headers, string encoding, string name, bool completed) {
		OnRequestSent(method, url, headers, encoding, name, completed);
	}

	void IClientListener.OnStartTransfer(int status) {
		OnStatusChanged(status);
	}

	void IClientListener.OnStatus(string key, int index, string value) {
		OnValueRecorded(key, index, value);
	}

	void IClientListener.OnTransfer(int kind, long offset, int length, byte[] data) {
		OnDataReceived(kind, offset, length, data);
	}
}
}
