/*
 * Holds the state of a SOAP connection to a SharePoint site and drives each call through the base
 * SoapRequest. Settings arrive through ProcessSetting or ApplySettings; BuildSoapEnvelope then
 * sets the method, action and result path, and ExecuteRequest resolves the target URL, adds any
 * cookies the mode needs and posts. Besides the base auth schemes, two cookie sign-ins exist: a
 * form login posted to the site's authentication service, and an online token exchange with a
 * security token service whose cookies then go on each request. The cookie builders act as caches:
 * filled on first need, reused, and cleared when their mode is switched off. File and stream
 * helpers copy upload data into a byte buffer in fixed-size blocks.
 */
using System;
using System.IO;

namespace SharePointConnector {

	/// <summary>
	/// Extends SoapRequest with site endpoints, credentials and cookie sign-in; the IActionClient
	/// members at the end let an operation's context configure it and read back the last exchange.
	/// </summary>
	internal class SharePointOnlineConnection : SoapRequest, IActionClient {

		protected internal bool IsInitialized;

		/// <summary>
		/// IsFormBasedAuth and IsOnlineAuth are changed through SetFormBasedAuth and SetOnlineAuth,
		/// so the base auth scheme and the cached cookies move with them; SetAuthMode leaves at
		/// most one of them set.
		/// </summary>
		protected internal bool IsFormBasedAuth;

		protected internal bool IsOnlineAuth;

		/// <summary>
		/// Selects the federated branch of AcquireOnlineCookies; set through the SPOnlineSSO
		/// setting and cleared by InitializeEndpoints.
		/// </summary>
		protected internal bool IsSsoEnabled;

		/// <summary>
		/// Stored and reported through the SPOnlineADFSAuthScheme setting; starts at 4.
		/// </summary>
		protected internal int AdfsAuthScheme;

		private bool parseCustomResponse;

		/// <summary>
		/// Passes k to SoapRequest unchanged and sets defaults. Endpoint paths are not filled here,
		/// so AuthenticationEndpoint stays empty until InitializeEndpoints runs.
		/// </summary>
		public SharePointOnlineConnection(object k) : base(k) {
			AdfsAuthScheme = 4;
			parseCustomResponse = false;
			IsFormBasedAuth = false;
			// Field initializers run before this body, so StsEndpoint exists; leaving it empty
			// lets AcquireOnlineCookies choose an STS URL from the site host.
			StsEndpoint.Clear();
			// GetTimestamps applies tokenLifetime to the current time to form the Expires stamp.
			tokenLifetime = 5;
			transferredDataLimit = 0;
		}

		/// <summary>
		/// Token service URL. Once set, by the SPOnlineSTS setting or by the first
		/// AcquireOnlineCookies, it is kept for later sign-ins.
		/// </summary>
		protected internal TextBuilder StsEndpoint = new TextBuilder();

		/// <summary>
		/// When non-empty, the realm lookup sends "dummy@" plus this domain instead of the user
		/// name.
		/// </summary>
		protected internal TextBuilder SsoDomain = new TextBuilder();

		/// <summary>
		/// Read and written only as the RecordToString setting; InitializeEndpoints clears it.
		/// </summary>
		protected internal TextBuilder RecordBuffer = new TextBuilder();

		/// <summary>
		/// Comma-separated field names that BuildViewFields turns into FieldRef elements.
		/// </summary>
		protected internal TextBuilder IncludedFieldNames = new TextBuilder();

		/// <summary>
		/// The endpoint builders hold service paths relative to the site with no leading slash, so
		/// they join SiteRoot, which SetSoapAction ends with a slash.
		/// </summary>
		protected internal TextBuilder ListsEndpoint = new TextBuilder();

		protected internal TextBuilder ViewsEndpoint = new TextBuilder();

		protected internal TextBuilder WebsEndpoint = new TextBuilder();

		protected internal TextBuilder UserGroupEndpoint = new TextBuilder();

		protected internal TextBuilder AdminEndpoint = new TextBuilder();

		protected internal TextBuilder WorkflowEndpoint = new TextBuilder();

		protected internal TextBuilder SpSearchEndpoint = new TextBuilder();

		protected internal TextBuilder SearchEndpoint = new TextBuilder();

		protected internal TextBuilder CopyEndpoint = new TextBuilder();

		protected internal TextBuilder VersionsEndpoint = new TextBuilder();

		protected internal TextBuilder PermissionsEndpoint = new TextBuilder();

		protected internal TextBuilder AuthenticationEndpoint = new TextBuilder();

		/// <summary>
		/// Raw credentials. ApplyCredentials and BuildSoapEnvelope copy them into the base request,
		/// and the sign-in envelopes read them back through GetUsername and GetEndpoint.
		/// </summary>
		protected internal TextBuilder Username = new TextBuilder();

		protected internal TextBuilder Password = new TextBuilder();

		/// <summary>
		/// Base site URL with a trailing slash; ExecuteRequest uses it only when SiteUrl is empty.
		/// </summary>
		protected internal TextBuilder SiteRoot = new TextBuilder();

		/// <summary>
		/// Full request URL from the SiteURL setting; when set, ExecuteRequest posts to it as is
		/// and ignores its path argument.
		/// </summary>
		protected internal TextBuilder SiteUrl = new TextBuilder();

		/// <summary>
		/// name=value pairs joined by ';' from the online sign-in, sent as HttpCookies on each
		/// request while IsOnlineAuth is set.
		/// </summary>
		protected internal TextBuilder SecurityCookies = new TextBuilder();

		/// <summary>
		/// Expiry text from the token response, or a time computed from now in offline tests.
		/// </summary>
		protected internal TextBuilder SecurityCookiesExpiry = new TextBuilder();

		/// <summary>
		/// A single name=value pair copied from the form login response.
		/// </summary>
		protected internal TextBuilder FormBasedCookies = new TextBuilder();

		/// <summary>
		/// Set by SetMethodName and returned by GetResponseBody.
		/// </summary>
		protected internal TextBuilder Realm = new TextBuilder();

		private int tokenLifetime;

		/// <summary>
		/// Returns to plain, non-cookie mode by assigning the flags directly, not through
		/// SetOnlineAuth or SetFormBasedAuth, so the base auth scheme is left as it was. It also
		/// drops every cached cookie and restores the default field list "Title,ID,Created".
		/// </summary>
		public virtual void InitializeEndpoints() {
			IsInitialized = true;
			IsOnlineAuth = false;
			IsSsoEnabled = false;
			IsFormBasedAuth = false;
			IncludedFieldNames.Set("Title,ID,Created");
			WebsEndpoint.Set("_vti_bin/Webs.asmx");
			ListsEndpoint.Set("_vti_bin/Lists.asmx");
			ViewsEndpoint.Set("_vti_bin/Views.asmx");
			UserGroupEndpoint.Set("_vti_bin/UserGroup.asmx");
			AdminEndpoint.Set("_vti_adm/Admin.asmx");
			WorkflowEndpoint.Set("_vti_bin/Workflow.asmx");
			SpSearchEndpoint.Set("_vti_bin/spsearch.asmx");
			SearchEndpoint.Set("_vti_bin/search.asmx");
			CopyEndpoint.Set("_vti_bin/copy.asmx");
			VersionsEndpoint.Set("_vti_bin/versions.asmx");
			PermissionsEndpoint.Set("_vti_bin/permissions.asmx");
			AuthenticationEndpoint.Set("_vti_bin/authentication.asmx");
			SecurityCookies.Clear();
			SecurityCookiesExpiry.Clear();
			FormBasedCookies.Clear();
			RecordBuffer.Clear();
		}

		/// <summary>
		/// Reset runs first; then the stored Username reaches base.SetUserName through
		/// ApplyUsername, and the stored Password reaches SetPassword through SetUserName.
		/// </summary>
		public void ApplyCredentials() {
			Reset();
			ApplyUsername(Username.GetText());
			SetUserName(Password.GetText());
		}

		/// <summary>
		/// Holds the last value given to SetTimeout; GetHandler returns it.
		/// </summary>
		private long transferredDataLimit = 0;

		public long GetHandler() {
			return transferredDataLimit;
		}

		/// <summary>
		/// Keeps the full long but hands the base an int cast; the unchecked cast keeps only the
		/// low 32 bits, so 3000000000 reaches the base as -1294967296.
		/// </summary>
		public void SetTimeout(long k) {
			transferredDataLimit = k;
			base.SetTimeout((int)k);
		}

		public void SetUsername(string k) {
			Username.Set(k);
		}

		/// <summary>
		/// Stores the password text that GetEndpoint later returns.
		/// </summary>
		public void SetPassword2(string k) {
			Password.Set(k);
		}

		public void SetMethodName(string k) {
			Realm.Set(k);
		}

		public void SetSoapAction(string k) {
			SiteRoot.Set(k);
			if (!SiteRoot.EndsWith("/")) {
				SiteRoot.AppendText("/");
			}
		}

		/// <summary>
		/// 6 selects form login, 7 online sign-in, and any other value goes to the base scheme with
		/// both cookie modes off. The disabling call comes first because each setter rewrites the
		/// base scheme: for 6, SetOnlineAuth(false) sets it to 4, then SetFormBasedAuth(true)
		/// leaves it at 0.
		/// </summary>
		public void SetAuthMode(int k) {
			if (k == 6) {
				SetOnlineAuth(false);
				SetFormBasedAuth(true);
			}
			else if (k == 7) {
				SetFormBasedAuth(false);
				SetOnlineAuth(true);
			}
			else {
				SetFormBasedAuth(false);
				SetOnlineAuth(false);
				base.SetAuthScheme(k);
			}
		}

		/// <summary>
		/// Inverse of SetAuthMode: form mode reports 6 and is checked before online mode's 7;
		/// otherwise the base value is returned.
		/// </summary>
		public int GetAuthSchemeIndex() {
			if (IsFormBasedAuth) {
				return 6;
			}
			else if (IsOnlineAuth) {
				return 7;
			}
			else {
				return base.GetAuthSchemeIndex();
			}
		}

		protected internal void ApplyUsername(string k) {
			base.SetUserName(k);
		}

		/// <summary>
		/// Forwards k to SetPassword; its callers pass the password text.
		/// </summary>
		protected internal void SetUserName(string k) {
			SetPassword(k);
		}

		/// <summary>
		/// ExecuteRequest passes the resolved target URL here, and it goes to base.SetDomain.
		/// </summary>
		protected internal void ApplySiteRoot(string k) {
			base.SetDomain(k);
		}

		/// <summary>
		/// Enabling sets base scheme 0; disabling sets 4 and drops the cached cookies and expiry,
		/// so enabling again later starts a new sign-in.
		/// </summary>
		protected internal void SetOnlineAuth(bool k) {
			if (k) {
				IsOnlineAuth = true;
				base.SetAuthScheme(0);
			}
			else {
				IsOnlineAuth = false;
				SecurityCookies.Clear();
				SecurityCookiesExpiry.Clear();
				base.SetAuthScheme(4);
			}
		}

		/// <summary>
		/// Same pattern as SetOnlineAuth: scheme 0 on enable; on disable, scheme 4 and the form
		/// cookie is dropped.
		/// </summary>
		protected internal void SetFormBasedAuth(bool k) {
			if (k) {
				IsFormBasedAuth = true;
				base.SetAuthScheme(0);
			}
			else {
				IsFormBasedAuth = false;
				FormBasedCookies.Clear();
				base.SetAuthScheme(4);
			}
		}

		internal string GetUsername() {
			return Username.GetText();
		}

		/// <summary>
		/// Returns the stored password text.
		/// </summary>
		internal string GetEndpoint() {
			return Password.GetText();
		}

		internal string GetResponseBody() {
			return Realm.GetText();
		}

		/// <summary>
		/// Returns SiteRoot, not SiteUrl.
		/// </summary>
		internal string GetSiteUrl() {
			return SiteRoot.GetText();
		}

		/// <summary>
		/// Leaves t untouched when k is null or empty. Otherwise it clears t and adds each piece
		/// LineReader yields for k and separator m, trimmed, skipping empty ones; " a , ,b" on ","
		/// gives a and b.
		/// </summary>
		internal void SplitTokens(string k,string m,StringList t) {
			if (!AttributeMatcher.IsNullOrEmpty(k)) {
				TextBuilder z = new TextBuilder();
				LineReader aa = new LineReader(k,m);
				t.Clear(); 
				while (aa.a()) {
					z.Set(aa.v()); 
					z.TrimSpaces();
					if (z.GetLength() > 0) {
						t.Add(z.GetText());
					}
				}
			}
		}

		/// <summary>
		/// Either SiteRoot or SiteUrl is enough. With both empty there is no target, so code 905 is
		/// thrown before any network call.
		/// </summary>
		protected internal void ValidateSiteUrl() {
			if (SiteRoot.GetLength() == 0 && SiteUrl.GetLength() == 0) {
				throw new SoapException(905,"Please provide a URL for the SharePoint server.");
			}
		}

		/// <summary>
		/// Clears m, then copies k with space, &amp;, apostrophe, hyphen and both braces replaced
		/// by _x followed by the character's four-digit hex code and _; all other characters are
		/// kept. For example "Due Date" becomes "Due_x0020_Date".
		/// </summary>
		protected internal void EncodeFieldName(TextBuilder k,TextBuilder m) {
			m.Clear(); 
			for (int t = 0; t < k.GetLength(); t++) {
				if (k.CharAt(t) == ' ') {
					m.AppendText("_x0020_");
				}
				else if (k.CharAt(t) == '&') {
					m.AppendText("_x0026_");
				}
				else if (k.CharAt(t) == '\'') {
					m.AppendText("_x0027_");
				}
				else if (k.CharAt(t) == '-') {
					m.AppendText("_x002d_");
				}
				else if (k.CharAt(t) == '{') {
					m.AppendText("_x007b_");
				}
				else if (k.CharAt(t) == '}') {
					m.AppendText("_x007d_");
				}
				else {
					m.AppendChar(k.CharAt(t)); 	
				}
			}
		}

		/// <summary>
		/// Same as BuildSoapEnvelope with no namespace suffix.
		/// </summary>
		protected internal void BuildSoapRequest(string k, TextBuilder m) {
			BuildSoapEnvelope(k, "", m);
		}

		/// <summary>
		/// Sets the method name, the method URI (base namespace plus m) and the SOAPAction
		/// (namespace plus m plus k), then writes into t the path of the result element. For k
		/// "GetListItems" and empty m, the action ends in "soap/GetListItems" and t is
		/// "/soap:Envelope/soap:Body/GetListItemsResponse/GetListItemsResult".
		/// </summary>
		protected internal void BuildSoapEnvelope(string k, string m, TextBuilder t) {
			TextBuilder z = new TextBuilder();
			TextBuilder aa = new TextBuilder();
			// No branch here handles this name, so ProcessSetting hands it with its empty value to
			// the base class.
			ProcessSetting(new SettingPair("MethodNamespacePrefix="));
			base.SetMethodName(k);
			z.Set("http://schemas.microsoft.com/sharepoint/soap/");
			z.AppendText(m);
			// Reapplied on every envelope, so each request carries the current Username and
			// Password even if ApplyCredentials was never called.
			SetUserName(GetEndpoint());
			ApplyUsername(GetUsername());
			aa.Set("http://schemas.microsoft.com/sharepoint/soap/");
			aa.AppendText(m);
			aa.AppendText(k);
			SetMethodUri(z.GetText());
			base.SetSoapAction(aa.GetText());
			t.Set("/soap:Envelope/soap:Body/");
			t.AppendText(k);
			t.AppendText("Response/");
			t.AppendText(k);
			t.AppendText("Result");
		}

		/// <summary>
		/// Runs only in online mode. It signs in when no cookies are cached and throws 909 if that
		/// still yields none. The cookies then go through the HttpCookies setting, which splits
		/// them on ';' and sets each name and value on the request.
		/// </summary>
		protected internal void EnsureOnlineCookies() {
			if (IsOnlineAuth) {
				if (SecurityCookies.GetLength() == 0) {
					AcquireOnlineCookies();
				}
				if (SecurityCookies.GetLength() == 0) {
					throw new SoapException(909,"Failed to get security cookies of SPOnline.");
				}
				string k = "HttpCookies=" + SecurityCookies.GetText();
				ProcessSetting(new SettingPair(k));
			}
		}

		/// <summary>
		/// Form-mode counterpart of EnsureOnlineCookies: one sign-in when nothing is cached, 909 if
		/// the cookie is still empty, then the same HttpCookies route.
		/// </summary>
		protected internal void EnsureFormCookies() {
			if (IsFormBasedAuth) {
				if (FormBasedCookies.GetLength() == 0) {
					AcquireFormCookies();
				}
				if (FormBasedCookies.GetLength() == 0) {
					throw new SoapException(909,"Failed to get Form-based cookies.");
				}
				string k = "HttpCookies=" + FormBasedCookies.GetText();
				ProcessSetting(new SettingPair(k));
			}
		}

		/// <summary>
		/// Reads the source in 30720-byte blocks and appends only the first z bytes of each. It
		/// stops at the first result of zero or less; an IOException becomes code 901.
		/// </summary>
		protected internal void CopyUploadStream(ByteSource2 k, ByteBufferHolder m) {
			byte[] t = new byte[30720];
			try {
				int z = k.D(t, 0, t.Length);
				while (z > 0) {
					m.Append(ByteArrayHelper2.ConvertSegment(t, 0, z));
					t = new byte[30720];
					z = k.D(t, 0, t.Length);
				}
			}
			catch(IOException) {
				throw new SoapException(901,"Could not read data from upload stream.");
			}
		}

		/// <summary>
		/// Reads exactly the file's length in blocks of at most 30720 bytes, so a 70000-byte file
		/// gives 30720, 30720 and 8560. The FileNotFoundException handler must stay first: it
		/// derives from IOException, and C# rejects a catch that an earlier one already covers.
		/// </summary>
		protected internal void CopyFileToStream(string k, ByteBufferHolder m) {
			try {
				LocalFile aa = new LocalFile(k);
				FileByteSource t = new FileByteSource(aa);
				long z = aa.Length();
				byte[] ab = null;
				while (z > 0) {
					int ac = ((
					                        z > 30720)?30720:
						(int)(z));
					ab = new byte[ac];
					t.D(ab, 0, ac);
					z -= ac;
					m.Append(ByteArrayHelper2.ConvertSegment(ab, 0, ac));
				}
				t.jkk();
			}
			catch(FileNotFoundException) {
				throw new SoapException(901,"The file " + k + " could not be found.");
			}
			catch(IOException) {
				throw new SoapException(901,"The file " + k + " could not be opened.");
			}
		}

		/// <summary>
		/// Runs ExecuteRequest for path k without the extra empty send.
		/// </summary>
		protected internal void SetDomain(string k) {
			ExecuteRequest(k, false);
		}

		/// <summary>
		/// Registers each ';'-separated entry of m through AddPath, or "/" when m is empty, before
		/// posting; "A/;B/" adds "A/" and "B/".
		/// </summary>
		protected internal void SendRequestWithPaths(string k,string m) {
			if (!AttributeMatcher.IsNullOrEmpty(m)) {
				foreach (string af in AttributeMatcher.Split(m,";")) {
					AddPath(af);
				}
			}
			else {
				AddPath("/");
			}
			ExecuteRequest(k, false);
		}

		protected internal void ExecuteRequest(string k, bool m) {		
			TextBuilder t = new TextBuilder();
			TextBuilder z = new TextBuilder();
			TextBuilder aa = new TextBuilder();
			try {
				ValidateSiteUrl();
				if (SiteUrl.GetLength() > 0) {
					ApplySiteRoot(SiteUrl.GetText());
				}
				else {
					t.Set(SiteRoot.GetText());
					t.AppendText(k);
					ApplySiteRoot(t.GetText());
				}
				EnsureFormCookies();
				EnsureOnlineCookies();
				SetSoapVersion(1);
				base.ExecutePost();
				if (m) {
					SendBytes(SoapRequest.EmptyBytes);
				}
			}
			catch(Exception ab) {
				z.Set(GetRawResponse());
				if (z.IndexOf("xml") > -1) {
					aa.Set(AttributeMatcher.GetMessage(ab));
					if (aa.Contains("Guid should contain 32 digits with 4 dashes (xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx).")) {
						aa.AppendText("  Please check the list name.");
					}
					throw new SoapException(909,aa.GetText());
				}
				else if (!AttributeMatcher.IsNullOrEmpty(base.GetResponseBody()) && ab is SoapException && ((SoapException) ab).GetErrorCode() == 201) {
					throw new SoapException(910,"The response did not contain valid XML.");
				}
				else {
					throw;
				}
			}
		}


		/// <summary>
		/// Takes the first attachment as pendingPart the first time a value is asked for and keeps
		/// it for later calls; returns empty text when there is none.
		/// </summary>
		public string GetResponseValue(string k) {
			string m = "";
			if (pendingPart == null && attachments.GetCount() > 0) {
				pendingPart = attachments.Get(0);
			}
			if (pendingPart != null) {
				m = pendingPart.jlu(k);
			}
			return m;
		}

		/// <summary>
		/// Replaces k's text with the result of AttributeMatcher.Dh.
		/// </summary>
		protected internal void EncodeValue(TextBuilder k) {
			string m = AttributeMatcher.Dh(k.GetText());
			k.Set(m);
		}

		/// <summary>
		/// Passes m through EncodeValue before AddParameter adds it under name k.
		/// </summary>
		protected internal void AddHttpHeader(string k,string m) {
			TextBuilder t = new TextBuilder();
			t.Set(m);
			EncodeValue(t);
			AddParameter(k, t.GetText());
		}

		protected internal void UploadBytes(string k, byte[] m, int t) {
			AddBinaryParameter(k, m, t);
		}

		protected internal void SetProperty(string k,string m) {
			AddParameter(k, m);
		}

		/// <summary>
		/// Appends to k without clearing it. When m is false each name is encoded with
		/// EncodeFieldName first. The default list yields "&lt;ViewFields&gt;&lt;FieldRef
		/// Name="Title" /&gt;&lt;FieldRef Name="ID" /&gt;&lt;FieldRef Name="Created"
		/// /&gt;&lt;/ViewFields&gt;".
		/// </summary>
		protected internal void BuildViewFields(TextBuilder k,bool m) {
			LineReader t = new LineReader(IncludedFieldNames.GetText(),",");
			k.AppendText("<ViewFields>");
			while (t.a()) {
				string z = t.v();
				TextBuilder aa = new TextBuilder();
				if (!m) {
					TextBuilder ab = new TextBuilder();
					ab.Set(z);
					EncodeFieldName(ab,aa);
					z = aa.GetText();
				}
				k.AppendText("<FieldRef Name=\"");
				k.AppendText(z);
				k.AppendText("\" />");
			}
			k.AppendText("</ViewFields>");
		}

		/// <summary>
		/// Both stamps use the pattern yyyy-MM-dd'T'HH:mm:ss'Z'; the second is taken from the same
		/// value after tokenLifetime is applied. In offline tests both are empty, so the envelope
		/// text does not depend on the clock.
		/// </summary>
		private void GetTimestamps(TextBuilder k,TextBuilder m) {
			if (DataTypeConverter.IsOfflineTest(context)) {
				k.Set("");
				m.Set("");
			}
			else {
				string t = "yyyy-MM-dd'T'HH:mm:ss'Z'";
				DateTimeValue2 z = DateTimeValue2.T();
				k.Set(z.T(t,true));
				z.D(tokenLifetime);
				m.Set(z.T(t,true));
			}
		}

		/// <summary>
		/// Returns a fixed string in offline tests, so the envelope stays the same between runs;
		/// otherwise a new value from AttributeMatcher.K.
		/// </summary>
		private string NewMessageId() {
			if (DataTypeConverter.IsOfflineTest(context)) {
				return "XXXXXXXX-XXXX-XXXX-XXXX-XXXXXXXXXXXX";
			}
			else {
				return AttributeMatcher.K();
			}
		}

		/// <summary>
		/// Online sign-in in three stages. An unauthenticated GET to SiteRoot returns a
		/// www-authenticate header naming the token type, endpoint, root domain and policy. A token
		/// request then goes to the STS, directly with username and password or, in SSO mode,
		/// through a realm lookup and a federated assertion. Last, a GET to the site's endpoint
		/// with the token fills SecurityCookies from the response cookies. Any missing value along
		/// the way throws 913.
		/// </summary>
		protected internal void AcquireOnlineCookies() {
			HttpRequest k = CreateRequest();
			k.SetMaskInputs(true);
			HttpCall m = new HttpCall(k);
			TextBuilder t = new TextBuilder();
			TextBuilder z = new TextBuilder();
			TextBuilder aa = new TextBuilder();
			TextBuilder ab = new TextBuilder();
			TextBuilder ac = new TextBuilder();
			TextBuilder af = new TextBuilder();
			TextBuilder aj = new TextBuilder();
			k.SetTimeout(GetTimeoutSeconds());
			k.SetUrl(SiteRoot.GetText());
			k.SetRedirectMode(1);
			t.Set(SiteRoot.GetText());
			// The exception from the first GET is kept, not thrown, because the header is read
			// either way; it only appears in the 913 message.
			Exception ak = null;
			try {
				k.AddHeader("X-IDCRL_ACCEPTED","t");
				ReceiveResponse("get", m, k); 
			}
			catch(Exception ce) {
				ak = ce;
			}
			string al = (string) m.GetHeaders().Get("www-authenticate");
			StringList am = new StringList();
			// Splits the header on ',' and each part on '=' into a key and a value whose quotes
			// are trimmed, e.g. IDCRL Type="BPOSIDCRL" gives key "IDCRL Type" and value BPOSIDCRL.
			// Keys compare case-insensitively, and parts that don't split into exactly two pieces
			// are skipped.
			SplitTokens(al,",",am);
			if (am.Count() > 0) {
				for (int ba = 0; ba < am.Count(); ba++) {
					StringList bb = new StringList();
					SplitTokens(am.GetItemText(ba),"=",bb);
					if (bb.Count() == 2) {
						TextBuilder bc = new TextBuilder();
						TextBuilder bf = new TextBuilder();
						bc.Set(bb.GetItemText(1));
						bc.TrimChar('"');
						bf.Set(bb.GetItemText(0));
						if (bf.EqualsIgnoreCase("IDCRL TYPE")) {
							ab.AppendText(bc.GetText());
						}
						else if (bf.EqualsIgnoreCase("ENDPOINT")) {
							aj.AppendText(bc.GetText());
						}
						else if (bf.EqualsIgnoreCase("ROOTDOMAIN")) {
							af.AppendText(bc.GetText());
						}
						else if (bf.EqualsIgnoreCase("POLICY")) {
							ac.AppendText(bc.GetText());
						}
					}
				}
			}
			// The type must be BPOSIDCRL and endpoint, root domain and policy must all be present;
			// the error text lists what was found.
			if (!ab.EqualsIgnoreCase("BPOSIDCRL") || aj.GetLength() == 0 || af.GetLength() == 0 || ac.GetLength() == 0) {
				TextBuilder bj = new TextBuilder();
				bj.Set("Cannot extract required information from IDCRL header. Header=");
				bj.AppendText(al);
				bj.AppendText(", IdcrlType=");
				bj.AppendText(ab.GetText());
				bj.AppendText(", ServicePolicy=");
				bj.AppendText(ac.GetText());
				bj.AppendText(", ServiceTarget=");
				bj.AppendText(af.GetText());
				bj.AppendText(", Endpoint=");
				bj.AppendText(aj.GetText());
				if (ak != null) {
					bj.AppendText(" InnerException:");
					bj.AppendText(SoapException.MessageOf(ak));
				}
				throw new SoapException(913,bj.GetText());
			}
			// A SiteRoot that can't be parsed as a URI becomes a ParseException.
			UriParts an = null;
			try {
				an = new UriParts(SiteRoot.GetText()); 
			}
			catch(Exception bk) {
				throw new ParseException("SPBase",AttributeMatcher.GetMessage(bk),bk);
			}
			string ao = an.GetAbsolutePath();
			if (ao.Length > 0 && !ao.Equals("/")) {
				int bl = t.IndexOf(ao);
				if (bl > 0) {
					t.Substring(0,bl);
				}
			}
			if (t.EndsWith("/")) {
				t.TrimChar('/');
			}
			z.Set(t.GetText());
			z.AppendText(aj.GetText());
			// The URL and the cookie cache are cleared before the token request, so a failed
			// sign-in leaves no earlier cookies behind.
			k.SetUrl("");
			SecurityCookies.Clear();
			SecurityCookiesExpiry.Clear();
			// The host chooses the regional STS and realm URLs. With a proxy whose SSL type isn't
			// TUNNEL and that has no proxy user, the proxy server name is used in its place.
			string ap = an.GetHost();
			if (!AttributeMatcher.IsNullOrEmpty(base.request.GetProxyServer())) {
				if (!AttributeMatcher.EqualsIgnoreCase(base.request.GetProxySslType(),"TUNNEL")) {
					if (AttributeMatcher.IsNullOrEmpty(base.request.GetProxyUser())) {
						ap = base.request.GetProxyServer();
					}
				}
			}
			string aq = GetRealmUrl(ap);
			// A preset StsEndpoint, from SPOnlineSTS or an earlier sign-in, wins over the
			// host-based choice.
			if (StsEndpoint.GetLength() == 0) {
				StsEndpoint.AppendText(GetStsUrl(ap));
			}
			// Direct sign-in: one WS-Trust Issue request to StsEndpoint carrying the username,
			// password and timestamps, plus the service target and policy from the header.
			if (!IsSsoEnabled) {
				TextBuilder bm = new TextBuilder();
				TextBuilder bn = new TextBuilder();
				GetTimestamps(bm,bn);
				aa.AppendText("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
				aa.AppendText("\r\n<S:Envelope xmlns:S=\"http://www.w3.org/2003/05/soap-envelope\" ");
				aa.AppendText("\r\n    xmlns:wsse=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd\" ");
				aa.AppendText("\r\n    xmlns:wsp=\"http://schemas.xmlsoap.org/ws/2004/09/policy\" ");
				aa.AppendText("\r\n    xmlns:wsu=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd\" ");
				aa.AppendText("\r\n    xmlns:wsa=\"http://www.w3.org/2005/08/addressing\" ");
				aa.AppendText("\r\n    xmlns:wst=\"http://schemas.xmlsoap.org/ws/2005/02/trust\">");
				aa.AppendText("\r\n  <S:Header>");
				aa.AppendText("\r\n    <wsa:Action S:mustUnderstand=\"1\">http://schemas.xmlsoap.org/ws/2005/02/trust/RST/Issue</wsa:Action>");
				aa.AppendText("\r\n    <wsa:To S:mustUnderstand=\"1\">PARAM_STSENDPOINT</wsa:To>");
				aa.AppendText("\r\n    <ps:AuthInfo xmlns:ps=\"http://schemas.microsoft.com/LiveID/SoapServices/v1\" Id=\"PPAuthInfo\">");
				aa.AppendText("\r\n      <ps:BinaryVersion>5</ps:BinaryVersion>");
				aa.AppendText("\r\n      <ps:HostingApp>Managed IDCRL</ps:HostingApp>");
				aa.AppendText("\r\n    </ps:AuthInfo>");
				aa.AppendText("\r\n    <wsse:Security>");
				aa.AppendText("\r\n      <wsse:UsernameToken wsu:Id=\"user\">");
				aa.AppendText("\r\n         <wsse:Username>PARAM_USERNAME</wsse:Username>");
				aa.AppendText("\r\n         <wsse:Password>");
				// The password is added with AppendNormalized, while the username goes through
				// AttributeMatcher.Dh in the replacement below.
				aa.AppendNormalized(GetEndpoint());
				aa.AppendText("</wsse:Password>");
				aa.AppendText("\r\n      </wsse:UsernameToken>");
				aa.AppendText("\r\n      <wsu:Timestamp Id=\"Timestamp\">");
				aa.AppendText("\r\n        <wsu:Created>PARAM_CREATEDTIME</wsu:Created>");
				aa.AppendText("\r\n        <wsu:Expires>PARAM_EXPIREDTIME</wsu:Expires>");
				aa.AppendText("\r\n      </wsu:Timestamp>");
				aa.AppendText("\r\n    </wsse:Security>");
				aa.AppendText("\r\n  </S:Header>");
				aa.AppendText("\r\n  <S:Body>");
				aa.AppendText("\r\n    <wst:RequestSecurityToken xmlns:wst=\"http://schemas.xmlsoap.org/ws/2005/02/trust\" Id=\"RST0\">");
				aa.AppendText("\r\n      <wst:RequestType>http://schemas.xmlsoap.org/ws/2005/02/trust/Issue</wst:RequestType>");
				aa.AppendText("\r\n      <wsp:AppliesTo>");
				aa.AppendText("\r\n        <wsa:EndpointReference>");
				aa.AppendText("\r\n          <wsa:Address>PARAM_IDCRL_SERVICE_TARGET</wsa:Address>");
				aa.AppendText("\r\n        </wsa:EndpointReference>");
				aa.AppendText("\r\n      </wsp:AppliesTo>");
				aa.AppendText("\r\n      <wsp:PolicyReference URI=\"PARAM_IDCRL_POLICY\"></wsp:PolicyReference>");
				aa.AppendText("\r\n    </wst:RequestSecurityToken>");
				aa.AppendText("\r\n  </S:Body>");
				aa.AppendText("\r\n</S:Envelope>");
				// ReplaceFirst changes only the first occurrence, and each marker appears once in
				// the template.
				aa.ReplaceFirst("PARAM_STSENDPOINT",StsEndpoint.GetText());
				aa.ReplaceFirst("PARAM_CREATEDTIME",bm.GetText());
				aa.ReplaceFirst("PARAM_EXPIREDTIME",bn.GetText());
				aa.ReplaceFirst("PARAM_USERNAME",AttributeMatcher.Dh(GetUsername()));
				aa.ReplaceFirst("PARAM_IDCRL_SERVICE_TARGET",af.GetText());
				aa.ReplaceFirst("PARAM_IDCRL_POLICY",ac.GetText());
				k.y(GetAuthSchemeName(0));
				k.SetContentType("application/soap+xml; charset=utf-8");
				k.SetUrl(StsEndpoint.GetText());
				m.n(aa.GetText());
				// The response is read as an attachment under the RequestSecurityTokenResponse
				// path; the shared check after both branches reads the token from attachment 0.
				SetAttachmentsEnabled(true);
				AddPath("/Envelope/Body/RequestSecurityTokenResponse/"); 
				ReceiveResponse("post", m, k); 
			}
			else {
				// Federated sign-in. The user name, or the default user, is sent to the realm URL
				// to learn the federation service's auth URL; an assertion is requested there, and
				// that assertion replaces the password in the final token request to StsEndpoint.
				TextBuilder bo = new TextBuilder();
				if (GetUsername().Length == 0) {
					TextBuilder bt = new TextBuilder();
					GetDefaultUser(bt);
					if (bt.GetLength() == 0) {
						throw new SoapException(913,"Username is empty, please check your credentials.");
					}
					bo.CopyFrom(bt);
				}
				else {
					bo.Set(GetUsername());
				}
				aa.Clear(); 
				aa.AppendText("login=");
				// With SsoDomain set, the lookup sends "dummy@" plus the domain instead of the
				// user's own name.
				if (SsoDomain.GetText().Length == 0) {
					aa.AppendNormalized(bo.GetText());
				}
				else {
					aa.AppendNormalized("dummy@");
					aa.AppendNormalized(SsoDomain.GetText());
				}
				aa.AppendText("");
				k.SetContentType("application/x-www-form-urlencoded");
				k.SetUrl(aq);
				m.n(aa.GetText());
				SetAttachmentsEnabled(true);
				AddPath("/RealmInfo/");
				ReceiveResponse("post", m, k); 
				// Without an stsauthurl value there is nowhere to send the federated request, so
				// 913 is thrown.
				if (AttributeMatcher.IsNullOrEmpty(attachments.Get(0).jlu("stsauthurl"))) {
					throw new SoapException(913,"Unrecognized response when getting SharePoint online SSO authentication URL, please check your credentials.");
				}
				TextBuilder bp = new TextBuilder();
				bp.Set(attachments.Get(0).jlu("stsauthurl"));
				// Only when a username is given and the password is empty: a stored user found for
				// the site host must match the given name under MatchUsers, or 913 is thrown.
				if (GetUsername().Length != 0 && GetEndpoint().Length == 0) {
					TextBuilder bu = new TextBuilder();
					TextBuilder bv = new TextBuilder();
					bool by = false;
					k.SetUrl(bp.GetText());
					bu.Set(an.GetHost());
					LookupStoredUser(bu.GetText(),bv);
					if (bv.GetLength() != 0) {
						bool[] ca = new bool[1];
						ca[0] = false;
						MatchUsers(bo.GetText(),bv.GetText(),ca);
						if (!ca[0]) {
							by = true;
						}
					}
					if (by) {
						throw new SoapException(913,"Found another user in credential manager, please check your credentials.");
					}
				}
				k.SetContentType("application/soap+xml");
				TextBuilder bq = new TextBuilder();
				TextBuilder br = new TextBuilder();
				GetTimestamps(bq,br);
				aa.Clear(); 
				aa.AppendText("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
				aa.AppendText("\r\n<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:a=\"http://www.w3.org/2005/08/addressing\" xmlns:u=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd\">");
				aa.AppendText("\r\n  <s:Header>");
				aa.AppendText("\r\n    <a:Action s:mustUnderstand=\"1\">http://schemas.xmlsoap.org/ws/2005/02/trust/RST/Issue</a:Action>");
				aa.AppendText("\r\n    <a:ReplyTo>");
				aa.AppendText("\r\n      <a:Address>http://www.w3.org/2005/08/addressing/anonymous</a:Address>");
				aa.AppendText("\r\n    </a:ReplyTo>");
				aa.AppendText("\r\n    <a:To s:mustUnderstand=\"1\">TOURL</a:To>");
				aa.AppendText("\r\n    <a:MessageID>urn:uuid:" + NewMessageId() + "</a:MessageID>");
				aa.AppendText("\r\n    <o:Security s:mustUnderstand=\"1\" xmlns:o=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd\">");
				aa.AppendText("\r\n      <u:Timestamp Id=\"Timestamp\">");
				aa.AppendText("\r\n        <u:Created>PARAM_CREATEDTIME</u:Created>");
				aa.AppendText("\r\n        <u:Expires>PARAM_EXPIREDTIME</u:Expires>");
				aa.AppendText("\r\n      </u:Timestamp>");
				aa.AppendText("\r\n      <o:UsernameToken>");
				aa.AppendText("\r\n        <o:Username>USERNAME</o:Username>");
				aa.AppendText("\r\n        <o:Password>");
				aa.AppendNormalized(GetEndpoint());
				aa.AppendText("</o:Password>");
				aa.AppendText("\r\n      </o:UsernameToken>");
				aa.AppendText("\r\n    </o:Security>");
				aa.AppendText("\r\n  </s:Header>");
				aa.AppendText("\r\n  <s:Body>");
				aa.AppendText("\r\n    <t:RequestSecurityToken xmlns:t=\"http://schemas.xmlsoap.org/ws/2005/02/trust\">");
				aa.AppendText("\r\n      <wsp:AppliesTo xmlns:wsp=\"http://schemas.xmlsoap.org/ws/2004/09/policy\">");
				aa.AppendText("\r\n        <a:EndpointReference>");
				aa.AppendText("\r\n          <a:Address>urn:federation:MicrosoftOnline</a:Address>");
				aa.AppendText("\r\n        </a:EndpointReference>");
				aa.AppendText("\r\n      </wsp:AppliesTo>");
				aa.AppendText("\r\n      <t:KeyType>http://schemas.xmlsoap.org/ws/2005/05/identity/NoProofKey</t:KeyType>");
				aa.AppendText("\r\n      <t:RequestType>http://schemas.xmlsoap.org/ws/2005/02/trust/Issue</t:RequestType>");
				aa.AppendText("\r\n    </t:RequestSecurityToken>");
				aa.AppendText("\r\n  </s:Body>");
				aa.AppendText("\r\n</s:Envelope>");
				aa.ReplaceFirst("USERNAME",AttributeMatcher.Dh(bo.GetText()));
				aa.ReplaceFirst("TOURL",bp.GetText());
				aa.ReplaceFirst("PARAM_CREATEDTIME",bq.GetText());
				aa.ReplaceFirst("PARAM_EXPIREDTIME",br.GetText());
				m.n(aa.GetText());
				k.SetUrl(bp.GetText());
				// Path parsing is turned off because ReadAssertion reads the assertion from the
				// raw packet.
				shouldParseResponse = false;
				ReceiveResponse("post", m, k); 
				string bs = ReadAssertion();
				if (AttributeMatcher.IsNullOrEmpty(bs)) {
					throw new SoapException(913,"0 Unrecognized response when getting Federated Active Directory authentication, please check your credentials.");
				}
				aa.Clear();
				aa.AppendText("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
				aa.AppendText("\r\n<S:Envelope xmlns:S=\"http://www.w3.org/2003/05/soap-envelope\" ");
				aa.AppendText("\r\n    xmlns:wsse=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd\" ");
				aa.AppendText("\r\n    xmlns:wsp=\"http://schemas.xmlsoap.org/ws/2004/09/policy\" ");
				aa.AppendText("\r\n    xmlns:wsu=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd\" ");
				aa.AppendText("\r\n    xmlns:wsa=\"http://www.w3.org/2005/08/addressing\" ");
				aa.AppendText("\r\n    xmlns:wst=\"http://schemas.xmlsoap.org/ws/2005/02/trust\">");
				aa.AppendText("\r\n  <S:Header>");
				aa.AppendText("\r\n    <wsa:Action S:mustUnderstand=\"1\">http://schemas.xmlsoap.org/ws/2005/02/trust/RST/Issue</wsa:Action>");
				aa.AppendText("\r\n    <wsa:To S:mustUnderstand=\"1\">PARAM_STSENDPOINT</wsa:To>");
				aa.AppendText("\r\n    <ps:AuthInfo xmlns:ps=\"http://schemas.microsoft.com/LiveID/SoapServices/v1\" Id=\"PPAuthInfo\">");
				aa.AppendText("\r\n      <ps:BinaryVersion>5</ps:BinaryVersion>");
				aa.AppendText("\r\n      <ps:HostingApp>Managed IDCRL</ps:HostingApp>");
				aa.AppendText("\r\n    </ps:AuthInfo>");
				aa.AppendText("\r\n    <wsse:Security>PARAM_ASSERTION</wsse:Security>");
				aa.AppendText("\r\n  </S:Header>");
				aa.AppendText("\r\n  <S:Body>");
				aa.AppendText("\r\n    <wst:RequestSecurityToken xmlns:wst=\"http://schemas.xmlsoap.org/ws/2005/02/trust\" Id=\"RST0\">");
				aa.AppendText("\r\n      <wst:RequestType>http://schemas.xmlsoap.org/ws/2005/02/trust/Issue</wst:RequestType>");
				aa.AppendText("\r\n      <wsp:AppliesTo>");
				aa.AppendText("\r\n        <wsa:EndpointReference>");
				aa.AppendText("\r\n          <wsa:Address>PARAM_IDCRL_SERVICE_TARGET</wsa:Address>");
				aa.AppendText("\r\n        </wsa:EndpointReference>");
				aa.AppendText("\r\n      </wsp:AppliesTo>");
				aa.AppendText("\r\n      <wsp:PolicyReference URI=\"PARAM_IDCRL_POLICY\"></wsp:PolicyReference>");
				aa.AppendText("\r\n      <wst:KeyType>http://schemas.xmlsoap.org/ws/2005/05/identity/NoProofKey</wst:KeyType>\r\n");
				aa.AppendText("\r\n      <wst:TokenType>urn:oasis:names:tc:SAML:1.0:assertion</wst:TokenType>\r\n");
				aa.AppendText("\r\n    </wst:RequestSecurityToken>");
				aa.AppendText("\r\n  </S:Body>");
				aa.AppendText("\r\n</S:Envelope>");
				aa.ReplaceFirst("PARAM_STSENDPOINT",StsEndpoint.GetText());
				// The whole Assertion element text becomes the content of the Security header.
				aa.ReplaceFirst("PARAM_ASSERTION",bs);
				aa.ReplaceFirst("PARAM_IDCRL_SERVICE_TARGET",af.GetText());
				aa.ReplaceFirst("PARAM_IDCRL_POLICY",ac.GetText());
				k.y(GetAuthSchemeName(0));
				k.SetContentType("application/soap+xml; charset=utf-8");
				k.SetUrl(StsEndpoint.GetText());
				m.n(aa.GetText());
				SetAttachmentsEnabled(true);
				// pathList is cleared so the "/RealmInfo/" path added earlier does not also apply
				// to this response.
				pathList.Clear();
				AddPath("/Envelope/Body/RequestSecurityTokenResponse/"); 
				ReceiveResponse("post", m, k); 
			}
			// Both branches end here: the binary security token must be present, and it is sent as
			// "BPOSIDCRL " plus the token in the next request.
			if (AttributeMatcher.IsNullOrEmpty(attachments.Get(0).jlu("requestedsecuritytoken.binarysecuritytoken"))) {
				throw new SoapException(913,"Unrecognized response when getting SharePoint online security cookies, please check your credentials.");
			}
			TextBuilder cf = new TextBuilder();
			cf.AppendText("BPOSIDCRL ");
			cf.AppendText(attachments.Get(0).jlu("requestedsecuritytoken.binarysecuritytoken"));
			if (!AttributeMatcher.IsNullOrEmpty(attachments.Get(0).jlu("lifetime.expires"))) {
				SecurityCookiesExpiry.AppendText(attachments.Get(0).jlu("lifetime.expires"));
			}
			// Offline tests replace the expiry with a time computed from now, so the value does
			// not depend on the service's reply.
			if (AttributeMatcher.ToBoolean(context.GetInput("isofflinetestrequest"),false)) {
				DateTimeValue2 cg = DateTimeValue2.T();
				cg.r(1);
				SecurityCookiesExpiry.Clear(); 
				SecurityCookiesExpiry.AppendText(cg.jSI("yyyy-MM-dd'T'HH:mm:ssZ"));
			}
			// A new HttpCall on the same request goes to the site endpoint built earlier, with no
			// content type and the token text given to k.s. Exceptions from the call are ignored,
			// so any cookies it received are still read.
			m = new HttpCall(k);
			k.SetContentType("");
			k.s(cf.GetText());
			k.SetUrl(z.GetText());
			k.SetRedirectMode(GetHttpStatusCode());
			try {
				m.L();
			}
			catch(Exception) {
			}
			// Each returned cookie is reduced to name=value by cutting its value at the first ';'
			// when that is past index 0, and the pairs are joined with ';': "a" with "1; path=/"
			// and "b" with "2" give "a=1;b=2".
			PropertyDictionary au = m.i();
			IDataValueProvider av = au.GetKeys();
			while (av.HasValue()) {
				string cc = (string) av.GetValue();
				string cd = (string) au.Get(cc);
				if (cd.IndexOf(";") > 0) {
					cd = StringHelper.Substring(cd,0,cd.IndexOf(";"));
				}
				if (SecurityCookies.GetLength() > 0) {
					SecurityCookies.AppendText(";");
				}
				SecurityCookies.AppendText(cc);
				SecurityCookies.AppendText("=");
				SecurityCookies.AppendText(cd);
			}
			m.o();
		}

		/// <summary>
		/// Parses the last raw packet and, when the Assertion path under RequestedSecurityToken
		/// exists, selects it and returns k.f(); otherwise returns null.
		/// </summary>
		private string ReadAssertion() {
			XmlDocumentReader k = new XmlDocumentReader();
			k.v(true);
			k.f(GetPacket());
			k.T();
			string m = "/Envelope/Body/RequestSecurityTokenResponse/RequestedSecurityToken/Assertion";
			if (k.n(m)) {
				k.Select(m);
				return k.f();
			}
			return null;
		}

		/// <summary>
		/// Sets t[0] true only when the user parts of k and m pass AttributeMatcher.gJ and m's
		/// domain part, uppercased, occurs inside k's uppercased domain part; "CORP\bob" against
		/// "corp\bob" compares domains "CORP" and "CORP".
		/// </summary>
		private void MatchUsers(string k, string m, bool[] t) {
			TextBuilder z = new TextBuilder();
			TextBuilder aa = new TextBuilder();
			TextBuilder ab = new TextBuilder();
			TextBuilder ac = new TextBuilder();
			SplitAccount(k, aa, z);
			SplitAccount(m, ac, ab);
			if (!AttributeMatcher.gJ(z.GetText(), ab.GetText())) {
				t[0] = false;
				return;
			}
			aa.ToUpperText();
			ac.ToUpperText();
			if (aa.IndexOf(ac.GetText()) == -1) {
				t[0] = false;
				return;
			}
			t[0] = true;
		}

		/// <summary>
		/// With neither '@' nor '\', the whole text goes to t and m is left untouched. With '@', t
		/// gets the text cut at that index and m is cut with KeepLeft(index+1); otherwise m gets
		/// the text before the backslash and t is cut with KeepLeft(index+1). '@' is checked first,
		/// so "A\b@c" splits at '@'.
		/// </summary>
		private void SplitAccount(string k, TextBuilder m, TextBuilder t) {
			TextBuilder z = new TextBuilder();
			z.Set(k);
			if (z.IndexOf("@") == -1 && z.IndexOf("\\") == -1) {
				t.CopyFrom(z);
				return;
			}
			if (z.IndexOf("@") != -1) {
				int aa = z.IndexOf("@");
				m.CopyFrom(z);
				t.CopyFrom(z);
				t.Substring(0, aa);
				m.KeepLeft(aa + 1);
				return;
			}
			int ab = z.IndexOf("\\");
			m.CopyFrom(z);
			t.CopyFrom(z);
			m.Substring(0, ab);
			t.KeepLeft(ab + 1);
		}

		private void LookupStoredUser(string k, TextBuilder m) {
		}

		private void GetDefaultUser(TextBuilder k) {
		}

		/// <summary>
		/// Posts a Login SOAP call with the username and password to SiteRoot plus
		/// AuthenticationEndpoint and reads the cookie name between the CookieName tags of the
		/// reply. It then copies the first response header entry with that name, compared
		/// case-insensitively, into FormBasedCookies as name=value. If no entry matches, nothing is
		/// added and EnsureFormCookies reports 909.
		/// </summary>
		protected internal void AcquireFormCookies() {
			HttpRequest ao = CreateRequest();
			HttpCall k = new HttpCall(ao);
			HttpResponseReader m = new HttpResponseReader();
			string t = null;
			TextBuilder z = new TextBuilder();
			TextBuilder aa = new TextBuilder();
			TextBuilder ab = new TextBuilder();
			ao.SetTimeout(GetTimeoutSeconds());
			z.AppendText(GetSiteUrl());
			aa.AppendText("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
			aa.AppendText("<soap:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">");
			aa.AppendText("<soap:Body><Login xmlns=\"http://schemas.microsoft.com/sharepoint/soap/\">");
			aa.AppendText("<username>");
			aa.AppendNormalized(GetUsername());
			aa.AppendText("</username>");
			aa.AppendText("<password>");
			aa.AppendNormalized(GetEndpoint());
			aa.AppendText("</password>");
			aa.AppendText("</Login></soap:Body></soap:Envelope>");
			if (!z.EndsWith("/")) {
				z.AppendText("/");
			}
			z.AppendText(AuthenticationEndpoint.GetText());
			ao.SetUrl(z.GetText());
			ao.SetContentType("text/xml; charset='UTF-8'");
			ao.AddHeader("SOAPAction","http://schemas.microsoft.com/sharepoint/soap/Login");
			k.n(aa.GetText());
			t = m.h(k);
			ab.Set(t);
			// Both the opening and the closing CookieName tag must be present, else 909.
			int ac = ab.IndexOf("<CookieName>");
			if (ac == -1) {
				throw new SoapException(909,"Failed to get Form-based cookies.");
			}
			int af = ab.IndexOfFrom("</CookieName>", ac);
			if (af == -1) {
				throw new SoapException(909,"Failed to get Form-based cookies.");
			}
			ab.Substring(ac + "<CookieName>".Length, af);
			PropertyDictionary aj = k.i();
			IDataValueProvider ak = aj.GetKeys();
			while (ak.HasValue()) {
				string al = (string) ak.GetValue();
				if (ab.EqualsIgnoreCase(al)) {
					object am = aj.Get(al);
					string an;
					// A header with several values arrives as a MessageList, and its T(0) item is
					// used.
					if (am is MessageList) {
						an = (string) ((MessageList) am).T(0);
					}
					else {
						an = (string) am;
					}
					FormBasedCookies.AppendText(al);
					FormBasedCookies.AppendText("=");
					FormBasedCookies.AppendText(an);
					return;
				}
			}
		}

		/// <summary>
		/// Picks the sign-in host by the site host's ending: ".us", ".de" and ".cn" each map to
		/// their own service, and everything else, including an empty host, maps to the global one;
		/// "tenant.example.de" gets the ".de" URL.
		/// </summary>
		private static string GetStsUrl(string k) {
			TextBuilder m = new TextBuilder();
			m.AppendText(k);
			if (m.GetLength() == 0) {
				return "https://login.microsoftonline.com/rst2.srf";
			}
			else if (m.EndsWith(".us")) {
				return "https://login.microsoftonline.us/RST2.srf";
			}
			else if (m.EndsWith(".de")) {
				return "https://login.microsoftonline.de/RST2.srf";
			}
			else if (m.EndsWith(".cn")) {
				return "https://login.chinacloudapi.cn/RST2.srf";
			}
			else {
				return "https://login.microsoftonline.com/rst2.srf";
			}
		}

		/// <summary>
		/// Same suffix mapping as GetStsUrl, pointing at the realm lookup page instead of the token
		/// service.
		/// </summary>
		private static string GetRealmUrl(string k) {
			TextBuilder m = new TextBuilder();
			m.AppendText(k);
			if (m.GetLength() == 0) {
				return "https://login.microsoftonline.com/GetUserRealm.srf";
			}
			else if (m.EndsWith(".us")) {
				return "https://login.microsoftonline.us/GetUserRealm.srf";
			}
			else if (m.EndsWith(".de")) {
				return "https://login.microsoftonline.de/GetUserRealm.srf";
			}
			else if (m.EndsWith(".cn")) {
				return "https://login.chinacloudapi.cn/GetUserRealm.srf";
			}
			else {
				return "https://login.microsoftonline.com/GetUserRealm.srf";
			}
		}

		/// <summary>
		/// Wraps k in a SettingPair and runs it: a bare name reads the current value, while
		/// "name=value" applies it and returns empty text.
		/// </summary>
		public string GetOptionValue(string k) {
			SettingPair m = new SettingPair(k);
			return ProcessSetting(m);
		}

		/// <summary>
		/// Handles this class's names and defers all others to the base. A name with no value
		/// reads; with a value it writes and returns empty text. Reading SPOnlineSecurityCookies or
		/// FormBasedCookies runs a new sign-in each time.
		/// </summary>
		protected internal override string ProcessSetting(SettingPair k) {
			if (k.NameIs("SoapResponse")) {
				if (k.HasNoValue()) {
					return GetResultText();
				}
			}
			else if (k.NameIs("SoapRequest")) {
				if (k.HasNoValue()) {
					return GetPacket();
				}
			}
			else if (k.NameIs("SiteURL")) {
				if (k.HasNoValue()) {
					return SiteUrl.GetText();
				}
				SiteUrl.Set(k.GetValueString());
			}
			else if (k.NameIs("IncludedFields")) {
				if (k.HasNoValue()) {
					return IncludedFieldNames.GetText();
				}
				IncludedFieldNames.Set(k.GetValueString());
			}
			else if (k.NameIs("SPOnlineSecurityCookies")) {
				if (k.HasNoValue()) {
					AcquireOnlineCookies();
					return SecurityCookies.GetText();
				}
				SecurityCookies.Set(k.GetValue());
			}
			else if (k.NameIs("SPOnlineSecurityExpires")) {
				if (k.HasNoValue()) {
					return SecurityCookiesExpiry.GetText();
				}
				SecurityCookiesExpiry.Set(k.GetValue());
			}
			else if (k.NameIs("SPOnlineAuth")) {
				if (k.HasNoValue()) {
					return IsOnlineAuth + "";
				}
				// SPOnlineAuth and FormBasedAuth go through their setters, so the cookie caches
				// and the base scheme change with the flag.
				SetOnlineAuth(k.GetValueAsBool());
			}
			else if (k.NameIs("SPOnlineSSO")) {
				if (k.HasNoValue()) {
					return IsSsoEnabled + "";
				}
				IsSsoEnabled = k.GetValueAsBool();
			}
			else if (k.NameIs("SPOnlineADFSAuthScheme")) {
				if (k.HasNoValue()) {
					return AdfsAuthScheme + "";
				}
				AdfsAuthScheme = k.GetValueAsInt();
			}
			else if (k.NameIs("ParseCustomResponse")) {
				if (k.HasNoValue()) {
					return parseCustomResponse + "";
				}
				parseCustomResponse = k.GetValueAsBool();
			}
			else if (k.NameIs("SPOnlineSTS")) {
				if (k.HasNoValue()) {
					return StsEndpoint.GetText();
				}
				StsEndpoint.Set(k.GetValue());
			}
			else if (k.NameIs("FormBasedAuth")) {
				if (k.HasNoValue()) {
					return IsFormBasedAuth + "";
				}
				SetFormBasedAuth(k.GetValueAsBool());
			}
			else if (k.NameIs("FormBasedCookies") && k.HasNoValue()) {
				AcquireFormCookies();
				return FormBasedCookies.GetText();
			}
			else if (k.NameIs("SSODomain")) {
				if (k.HasNoValue()) {
					return SsoDomain.GetText();
				}
				SsoDomain.Set(k.GetValue());
			}
			else if (k.NameIs("RecordToString")) {
				if (k.HasNoValue()) {
					return RecordBuffer + "";
				}
				RecordBuffer.Set(k.GetValue());
			}
			else if (k.NameIs("TransferredDataLimit")) {
				if (k.HasNoValue()) {
					return GetStatusValue() + "";
				}
				// Writing goes through SetTimeout, which also sets the base timeout.
				SetTimeout(k.GetValueAsLong());
			}
			else if (k.NameIs("HttpCookies")) {
				if (k.HasNoValue()) {
					return SecurityCookies.GetText();
				}
				foreach (string m in AttributeMatcher.Split(k.GetValueString(),";")) {
					int t = m.IndexOf('=');
					if (t > 0) {
						base.request.L(StringHelper.Substring(m,0,t),StringHelper.Substring(m,t + 1));	
					}
				}
			}
			else {
				return base.ProcessSetting(k);
			}
			return "";
		}

		// The connection settings of an operation's context: its own input first, then the
		// connection's properties (SiteURL or URL, User, Password). What the context
		// doesn't give stays as set on the client (Reset applies them before every request).
		void IActionClient.ApplySettings(ConnectionContext context) {
			if (context == null) {
				return;
			}
			SetContext(context);
			if (request == null) {
				SetHttpRequest(CreateRequest());
			}
			// SiteURL wins over URL. Either one goes through SetSoapAction, so it lands in
			// SiteRoot with a trailing slash, not in SiteUrl.
			string url = AttributeMatcher.IsNullOrEmpty(Setting(context, "SiteURL")) ? Setting(context, "URL") : Setting(context, "SiteURL");
			if (!AttributeMatcher.IsNullOrEmpty(url)) {
				SetSoapAction(url);
			}
			// The password is applied only together with a non-empty User, and then even when it
			// is empty.
			if (!AttributeMatcher.IsNullOrEmpty(Setting(context, "User"))) {
				SetUsername(Setting(context, "User"));
				SetPassword2(Setting(context, "Password"));
			}
		}

		private static string Setting(ConnectionContext context, string name) {
			string value = context.GetInput(name);
			return AttributeMatcher.IsNullOrEmpty(value) ? context.ConnProps().jlu(name) : value;
		}

		/// <summary>
		/// Null until a connection exists; otherwise the last packet from GetPacket.
		/// </summary>
		string IActionClient.GetLastRequest() {
			return connection == null ? null : GetPacket();
		}

		/// <summary>
		/// Null until a connection exists; otherwise the text from GetResultText.
		/// </summary>
		string IActionClient.GetLastResponse() {
			return connection == null ? null : GetResultText();
		}

	}
}
