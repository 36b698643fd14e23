/*
 * Operation classes read their inputs from an IDn context and pass result names and values to CO,
 * then call ns or CX. Ify, IfS and Ifn each build a service request, pass it to avf.N, run it,
 * copy its fields to the output, and send failures to avf.y and avf.w. Iff turns parser callbacks
 * into IfH entries: GI computes a numeric state from the parent state and the element name, GC
 * hands the element's collected text to S, and finished entries go to the IfG listener. IfE sends
 * GET or POST requests and feeds the response bytes to an Iff. IfP, Ifo, Ift, IfU, Ifv and Ifz
 * each set up IHK options for one operation and send IHl requests.
 */
using System;
using System.Xml;

namespace rxo220k
{
	internal class Ify : IXl, avB
	{
		private avm request;
		private IDn context;
		public void FI(IDn a)
		{
			this.context = a;
			this.request = new avm(this);
			avf.N(a, this.request);
			// When WnC.r() is true, WnC.Wu runs on the context and the request is switched to the
			// platform HTTP client through a configuration string.
			if (WnC.r())
			{
				WnC.Wu(a, null);
				this.request.gl("UsePlatformHTTPClient=true");
			}
			try
			{
				this.request.e();
				// Only non-empty inputs are passed, each at index 0.
				if (!WnC.mU(a.nO("name")))
				{
					this.request.l(0, a.nO("name"));
				}
				if (!WnC.mU(a.nO("loginname")))
				{
					this.request.r(0, a.nO("loginname"));
				}
				if (!WnC.mU(a.nO("email")))
				{
					this.request.Sh(0, a.nO("email"));
				}
				if (!WnC.mU(a.nO("notes")))
				{
					this.request.SS(0, a.nO("notes"));
				}
				this.request.q();
			}
			catch (avI ex)
			{
				avf.y(a, this.request, ex);
				// An avI whose message contains "SoapServerException" clears succeeded, so no
				// result row is written; for any other avI the row below is still written if avf.w
				// returns.
				if (WnC.iG(WnC.vp(ex), "SoapServerException", true))
				{
					this.succeeded = false;
				}
				avf.w(a, ex);
			}
			catch (IDH ex)
			{
				avf.y(a, this.request, ex);
				// An IDH is logged through avf.y and rethrown, which skips both the output and the
				// avf.i call.
				throw;
			}
			if (this.succeeded)
			{
				a.CO("@affectedrows", "1");
				a.CO("name", this.request.t(0));
				a.CO("loginname", this.request.d(0));
				// A null email, notes or groupname becomes an empty string; name and loginname are
				// written as returned.
				a.CO("email", this.request.e(0) ?? "");
				a.CO("notes", this.request.N(0) ?? "");
				a.CO("groupname", a.nO("groupname") ?? "");
				a.ns();
			}
			avf.i(a, this.request);
		}
		public string FY()
		{
			return "";
		}
		public void IX(int a, string b)
		{
		}
		public void PR(string a, string b, string c, string d, string e)
		{
		}
		public void v(string a, bool b, string c, string d, long e, string g)
		{
		}
		public void O(string a, string b, bool c, bool d, string e, string g, string h, string i)
		{
		}
		private bool succeeded = true;
	}
	internal class IfS : IXl, avn
	{
		private IDn context;
		public void FI(IDn a)
		{
			this.context = a;
			azK request = new azK(this);
			avf.N(a, request);
			if (WnC.r())
			{
				WnC.Wu(a, null);
				request.gl("UsePlatformHTTPClient=true");
			}
			avf.M("viewid", a);
			avf.M("type", a);
			request.S(a.nO("list"));
			request.e(a.nO("name"));
			request.w(a.nO("viewid"));
			request.f(a.nO("fields"));
			// isdefault is parsed as a boolean, with false as the default passed to Ef.
			request.H(WnC.Ef(a.nO("isdefault"), false));
			request.q(a.nO("query"));
			request.y(a.nO("type"));
			try
			{
				// Any exception from Iw or from the output steps is logged and passed to avf.w
				// instead of escaping, so the success message is written only when every step
				// completes.
				request.Iw();
				avf.i(a, request);
				a.CO("result", "true");
				a.CO("viewid", request.e());
				a.CO("name", request.x());
				a.CO("list", request.u());
				a.CO("fields", request.w());
				a.CO("isdefault", request.q().ToString() ?? "");
				a.CO("query", request.M());
				a.CO("type", request.o());
				a.CX("Successfully updated the view.", null);
			}
			catch (Exception e)
			{
				avf.y(a, request, e);
				avf.w(a, e);
			}
		}
		public string FY()
		{
			return "";
		}
		public void IY(int a, string b)
		{
		}
		public void Pk(string a, string b, string c, string d, bool e)
		{
		}
	}
	internal class Ifn : IXl, avD
	{
		private IDn context;
		public void FI(IDn a)
		{
			this.context = a;
			avt request = new avt(this);
			avf.N(a, request);
			if (WnC.r())
			{
				WnC.Wu(a, null);
				request.gl("UsePlatformHTTPClient=true");
			}
			avf.M("library", a);
			// Upload content comes from the first available source: a JWl in FileUploadStream,
			// then non-empty filecontent converted by Np into a JWW, then the file path handed to
			// t.
			string file = a.nO("file");
			string fileContent = a.nO("filecontent");
			object uploadStream = a.nj("FileUploadStream");
			avK location = avf.u(a.nO("siteurl"), a.nO("library"), a.nO("name"));
			// When avf.u yields no name, file.service derives one from the file path; an
			// IOException from it is rethrown wrapped in WSG.
			if (WnC.mU(location.u))
			{
				IDm fileService = (IDm)a.nI("file.service");
				try
				{
					location.u = fileService.ns(file);
				}
				catch (global::System.IO.IOException ex)
				{
					throw new WSG(ex);
				}
			}
			try
			{
				((avG)request).u(location.g);
				request.e(location.e);
				if (uploadStream is JWl)
				{
					request.CM((JWl)uploadStream);
				}
				else if (!WnC.mU(fileContent))
				{
					JWl stream = new JWW(WnC.Np(fileContent));
					request.CM(stream);
				}
				else
				{
					request.t(file);
				}
				request.Bn(true);
				request.BC("soap:Envelope/soap:Body/GetListItemsResponse/*/listitems/rs:data/z:row/*/");
				request.w(location.u);
				avf.i(a, request);
				a.CO("result", "true");
				// With ReturnID "true", every column of the first returned row is copied to the
				// output, and a document_name column is also written as FileRef.
				if (!WnC.mU(a.nO("ReturnID")) && WnC.Ep(a.nO("ReturnID"), "true"))
				{
					if (request.k.XD() > 0)
					{
						IDt row = request.k.XG(0);
						foreach (string name in row.nn())
						{
							if (WnC.Ep("document_name", name))
							{
								a.CO("FileRef", row.nk(name));
							}
							a.CO(name, row.nk(name));
						}
					}
					try
					{
						// A second lookup runs against the list by name, using the derived name
						// when none was given, and ows_id becomes ID; if it fails, ID is written
						// empty and the error is only logged, so the upload still reports success.
						avK itemLocation = avf.u(a.nO("siteurl"), a.nO("list"), WnC.mU(a.nO("name")) ? location.u : a.nO("name"));
						request.e(itemLocation.e);
						request.J(itemLocation.u);
						if (request.k.XD() > 0)
						{
							a.CO("ID", request.k.XG(0).nk("ows_id"));
						}
					}
					catch (Exception lookupEx)
					{
						a.CO("ID", "");
						avf.y(a, request, lookupEx);
					}
					avf.i(a, request);
				}
				a.CX("Successfully uploaded the document to document library " + a.nO("library"), null);
			}
			catch (Exception uploadEx)
			{
				avf.y(a, request, uploadEx);
				avf.w(a, uploadEx);
			}
		}
		public string FY()
		{
			return "";
		}
		public void Q(string a, string b, string c, string d, string e, string g, string h, bool i)
		{
		}
		public void U(string a, string b, string c, long d, string e, string g)
		{
		}
	}
	internal class Iff
	{
		private JIX stateStack;
		private IQQ parser;
		private string currentName;
		private JWR textBuffer;
		private IfG listener;
		private IfH currentEntry;
		private IfH currentProperty;
		private IfH currentResult;
		/// <summary>
		/// When true, the whole body under the root is one entry: any child of the root begins it,
		/// and closing the root hands it to the listener.
		/// </summary>
		private bool singleEntry;
		/// <summary>
		/// errorCode and errorMessage collect the error element's code and message; a non-empty
		/// errorMessage also makes g reject further input.
		/// </summary>
		private string errorCode;
		private string errorMessage;
		public Iff(IfG b, bool d)
		{
			this.singleEntry = d;
			this.listener = b;
			this.CreateParser();
			this.Reset();
		}
		/// <summary>
		/// Once an error message has been recorded, further input is rejected with that message
		/// before it reaches the parser.
		/// </summary>
		public void g(string b)
		{
			if (!WnC.mU(this.errorMessage))
			{
				throw new IDH("", this.errorMessage);
			}
			this.parser.a(b);
			this.parser.c();
		}
		/// <summary>
		/// Returns an IfK error when either part of an error was recorded, and null otherwise;
		/// IfE.B uses this to decide whether a failed request is dropped.
		/// </summary>
		public IDH t()
		{
			if (!WnC.mU(this.errorCode) || !WnC.mU(this.errorMessage))
			{
				return IfK.M(this.errorCode, this.errorMessage);
			}
			return null;
		}
		/// <summary>
		/// Pairs of parent state and name that match no case give 255, and a child of 255 also gets
		/// 255, so that whole subtree is ignored by S. For elements json &gt; d &gt; results &gt;
		/// item &gt; __metadata &gt; id the states are 1, 17, 33, 49, 65, 81; a sibling Title under
		/// item gets 66.
		/// </summary>
		protected internal int a(int parent, string name)
		{
			int state = 255;
			switch (parent)
			{
			case 0:
				if (WnC.Ep(name, "json"))
				{
					state = 1;
				}
				break;
			case 1:
				if (WnC.Ep(name, "error"))
				{
					state = 18;
				}
				else
				{
					if (WnC.Ep(name, "d"))
					{
						state = 17;
					}
					// In single-entry mode any child of the root other than "error" becomes the
					// entry, overriding the "d" match.
					if (this.singleEntry)
					{
						state = 49;
						this.currentEntry = new IfH();
					}
				}
				break;
			default:
				switch (parent)
				{
				case 17:
					if (WnC.Ep(name, "results"))
					{
						state = 33;
					}
					break;
				case 18:
					if (WnC.Ep(name, "message"))
					{
						state = 34;
					}
					else if (WnC.Ep(name, "code"))
					{
						state = 35;
					}
					break;
				case 33:
					// Every child of results starts a fresh entry, whatever its name.
					this.currentEntry = new IfH();
					state = 49;
					break;
				case 34:
					// The message element's child gets state 50, so its "value" text lands in
					// errorMessage; currentEntry is replaced as well.
					this.currentEntry = new IfH();
					state = 50;
					break;
				case 49:
					if (WnC.Ep(name, "__metadata"))
					{
						state = 65;
					}
					else
					{
						state = 66;
					}
					break;
				case 65:
					state = 81;
					break;
				case 66:
					if (WnC.Ep(name, "__metadata"))
					{
						state = 82;
						if (this.currentProperty == null)
						{
							this.currentProperty = new IfH();
						}
					}
					else if (WnC.Ep(name, "__deferred"))
					{
						state = 84;
						if (this.currentProperty == null)
						{
							this.currentProperty = new IfH();
						}
					}
					else if (WnC.Ep(name, "results"))
					{
						if (this.currentProperty == null)
						{
							this.currentProperty = new IfH();
						}
						// X marks the property as a collection; each item under results (state
						// 100) collects its fields at state 113 into currentResult.
						this.currentProperty.X = true;
						state = 85;
					}
					else
					{
						if (this.currentProperty == null)
						{
							this.currentProperty = new IfH();
						}
						state = 83;
					}
					break;
				case 82:
					state = 97;
					break;
				case 84:
					state = 98;
					break;
				case 83:
					state = 99;
					break;
				case 85:
					state = 100;
					break;
				case 100:
					if (this.currentResult == null)
					{
						this.currentResult = new IfH();
					}
					state = 113;
					break;
				}
				break;
			}
			return state;
		}
		protected internal void S(int state, string name, string value)
		{
			// Called when an element closes, with its state and collected text; the literal text
			// "null" becomes a null value, and other text goes through Cf.
			if (WnC.Ep("null", value))
			{
				value = null;
			}
			else
			{
				value = WnC.Cf(value, true);
			}
			switch (state)
			{
			case 1:
				// Closing the root in single-entry mode delivers the one entry and clears the
				// working objects.
				if (this.singleEntry)
				{
					this.l(this.currentEntry);
					this.currentEntry = null;
					this.currentProperty = null;
					return;
				}
				break;
			default:
				switch (state)
				{
				case 35:
					if (!WnC.Ep("code", name))
					{
						break;
					}
					this.errorCode = value;
					return;
				case 50:
					if (!WnC.Ep("value", name))
					{
						break;
					}
					this.errorMessage = value;
					return;
				case 49:
					// Closing an entry delivers it to the listener and clears the entry, property
					// and result, so the next sibling starts fresh.
					if (!this.singleEntry)
					{
						this.l(this.currentEntry);
						this.currentEntry = null;
						this.currentProperty = null;
						this.currentResult = null;
						return;
					}
					break;
				case 81:
					if (WnC.Ep("id", name))
					{
						this.currentEntry.w = value;
						return;
					}
					if (WnC.Ep("uri", name))
					{
						this.currentEntry.S = value;
						return;
					}
					if (!WnC.Ep("type", name))
					{
						break;
					}
					this.currentEntry.l = value;
					return;
				case 66:
					if (name.StartsWith("_metadata"))
					{
						break;
					}
					// The name goes into k and the value into F at the same index; when the
					// property had __metadata, __deferred, results or plain children, the IfH
					// built from them is stored instead of the text.
					this.currentEntry.k.Add(name);
					if (this.currentProperty != null)
					{
						this.currentEntry.F.Add(this.currentProperty);
						this.currentProperty = null;
						return;
					}
					this.currentEntry.F.Add(value);
					return;
				case 83:
					if (name.StartsWith("_metadata"))
					{
						break;
					}
					this.currentProperty.k.Add(name);
					this.currentProperty.F.Add(value);
					return;
				case 97:
					if (WnC.Ep("id", name))
					{
						this.currentProperty.w = value;
						return;
					}
					if (WnC.Ep("uri", name))
					{
						// A property's uri goes to O, while an entry's uri goes to S.
						this.currentProperty.O = value;
						return;
					}
					if (!WnC.Ep("type", name))
					{
						break;
					}
					this.currentProperty.l = value;
					return;
				case 98:
					if (!WnC.Ep("uri", name))
					{
						break;
					}
					this.currentProperty.O = value;
					return;
				case 100:
					if (this.currentResult != null)
					{
						// Each finished result item is appended with an empty name, which keeps k
						// and F the same length.
						this.currentProperty.k.Add("");
						this.currentProperty.F.Add(this.currentResult);
						this.currentResult = null;
						return;
					}
					break;
				case 113:
					this.currentResult.k.Add(name);
					this.currentResult.F.Add(value);
					return;
				}
				break;
			}
		}
		protected internal void r(int b, string d)
		{
		}
		protected internal void l(IfH b)
		{
			if (this.listener != null)
			{
				this.listener.UI(b);
			}
		}
		private void CreateParser()
		{
			this.parser = new IQQ(new Iff.ParserCallbacks(this));
		}
		private void Reset()
		{
			this.stateStack = new JIX();
			this.textBuffer = new JWR();
			this.currentName = "";
			this.errorMessage = "";
		}
		private sealed class ParserCallbacks : IQX, IBy
		{
			private Iff owner;
			public ParserCallbacks(Iff owner)
			{
				this.owner = owner;
			}
			public void GG(string text)
			{
				// Text can arrive in several pieces and accumulates until the element closes.
				this.owner.textBuffer.zj(text);
			}
			public void GC(string name)
			{
				try
				{
					// S receives the state from stateStack.J() and the collected text; a parse
					// failure becomes errorMessage only if none was recorded, so the first error
					// is kept.
					this.owner.S((int)this.owner.stateStack.J(), name, this.owner.textBuffer.ToString());
					this.owner.stateStack.d();
				}
				catch (IDH ex)
				{
					if (WnC.mU(this.owner.errorMessage))
					{
						this.owner.errorMessage = WnC.Wy("The XML could not be parsed: {0}", new string[]
						{
							WnC.vp(ex)
						});
					}
				}
				// The buffer is cleared after every close, even after an error, so an element's
				// text never carries into the next one.
				this.owner.textBuffer.d(0);
			}
			public void QC(int d, string i)
			{
			}
			public void Gj(string d)
			{
			}
			public void GW(string d)
			{
			}
			public void CA()
			{
			}
			public void CR()
			{
			}
			public void GI(string name)
			{
				try
				{
					this.owner.currentName = name;
					// When stateStack.i() is 0 the element is the root, so the parent state passed
					// to a is 0.
					int state = this.owner.a((this.owner.stateStack.i() == 0) ? 0 : ((int)this.owner.stateStack.J()), this.owner.currentName);
					this.owner.r(state, this.owner.currentName);
					this.owner.stateStack.y(state);
				}
				catch (IDH ex)
				{
					if (WnC.mU(this.owner.errorMessage))
					{
						this.owner.errorMessage = WnC.Wy("The XML could not be parsed: {0}", new string[]
						{
							WnC.vp(ex)
						});
					}
				}
			}
		}
	}
	/// <summary>
	/// Holds one entry, property or result: w, l, S and O take the id, type, entry uri and property
	/// uri; X flags a results collection; k and F are parallel lists of names and values, where a
	/// value is a string or a nested IfH.
	/// </summary>
	internal class IfH
	{
		public string w;
		public string l;
		public string S;
		public string O;
		public bool X;
		public Jlf k = new Jlf();
		public Jlf F = new Jlf();
	}
	internal class IfE : IQB, IBa
	{
		protected internal IDn duh;
		protected internal Iff g;
		private string siteUrl;
		private string user;
		private string password;
		private string ssoDomain;
		private bool isOnline;
		private bool useSso;
		private IDH lastError;
		private WSB responseBuffer = new WSB();
		public IfE(IDn a, Iff b)
		{
			this.g = b;
			this.duh = a;
		}
		public void y()
		{
			// SiteURL, user and password must all be non-empty and fail with the same message;
			// SSODomain is optional, and online mode is set from either of the two online edition
			// strings.
			string source = this.duh.nO("SiteURL");
			if (WnC.mU(source))
			{
				throw IfK.M("SharePointBase", "The user, password, or site URL cannot be empty.");
			}
			this.w(source);
			string source2 = this.duh.nO("user");
			if (WnC.mU(source2))
			{
				throw IfK.M("SharePointBase", "The user, password, or site URL cannot be empty.");
			}
			this.r(source2);
			string source3 = this.duh.nO("password");
			if (WnC.mU(source3))
			{
				throw IfK.M("SharePointBase", "The user, password, or site URL cannot be empty.");
			}
			this.H(source3);
			string source4 = this.duh.nO("SSODomain");
			if (!WnC.mU(source4))
			{
				this.S(source4);
			}
			string source5 = this.duh.nO("edition");
			this.N(!WnC.mU(source5) && (source5.Equals("sharepointonline") || source5.Equals("online")));
			this.f(WnC.Ef(this.duh.nO("UseSSO"), false));
		}
		public void w(string a)
		{
			if (!WnC.mU(a) && a.EndsWith("/"))
			{
				this.siteUrl = JIt.o(a, 0, a.Length - 1);
				return;
			}
			this.siteUrl = a;
		}
		public void r(string a)
		{
			this.user = a;
		}
		public void H(string a)
		{
			this.password = a;
		}
		public void S(string a)
		{
			this.ssoDomain = a;
		}
		public void N(bool a)
		{
			this.isOnline = a;
		}
		public void f(bool a)
		{
			this.useSso = a;
		}
		public string u()
		{
			// A site URL ending in /sites/a gives /sites/a/_api/web, and a trailing slash is not
			// doubled.
			if (this.siteUrl.EndsWith("/"))
			{
				return this.siteUrl + "_api/web";
			}
			return this.siteUrl + "/_api/web";
		}
		public void B(IDn a, string b, string c, string e)
		{
			WQv client = new WQv(this.CreateRequest(a, b));
			client.x(this);
			try
			{
				// Only GET and POST are supported; for POST, e is passed to K before the request
				// runs.
				if (WnC.Ep("GET", c))
				{
					client.N(c);
				}
				else if (WnC.Ep("POST", c))
				{
					client.K(e);
					client.N("POST");
				}
				else
				{
					throw IfK.M("SharePoint Exception", "The " + c + " method is not supported.");
				}
			}
			catch (IDH ex)
			{
				// On status 400 with an empty ex.y(), the lastError recorded while parsing the
				// response is thrown instead when one exists; on other statuses the exception is
				// dropped when the parser has recorded an error.
				if (client.t() == 400)
				{
					if (WnC.mU(ex.y()) && this.lastError != null)
					{
						throw this.lastError;
					}
					throw ex;
				}
				if (this.g == null || this.g.t() == null)
				{
					throw ex;
				}
			}
			finally
			{
				if (client != null)
				{
					// S() runs on the client whether or not the request succeeds.
					client.S();
				}
			}
		}
		public string[] J(string[] a)
		{
			if (a == null)
			{
				return a;
			}
			for (int i = 0; i < a.Length; i++)
			{
				// Each element is passed through mF and every "+" then becomes "%20"; the array is
				// changed in place and returned, and null comes back as null.
				a[i] = WnC.iQ(WnC.mF(a[i]), "+", "%20");
			}
			return a;
		}
		private WBS CreateRequest(IDn a, string b)
		{
			WBS request = new WBS(a.nj());
			request.FJ("SSLIncludeCertChain=True");
			string authScheme = (!WnC.mU(a.nO("")) ? a.nO("").ToLower() : "none");
			if (authScheme.Equals("negotiate"))
			{
				// Negotiate adds NTLM fallback, pre-authentication and a retry on 415; forms turns
				// on form-based auth.
				request.FJ("AllowNTLMFallback=True");
				request.FJ("PreAuthenticate=True");
				request.FJ("RetryErrorCodes=415");
			}
			else if (authScheme.Equals("forms"))
			{
				request.FJ("FormBasedAuth=True");
			}
			if (!WnC.mU(a.nO("accesstoken")))
			{
				request.FJ("Authorization=" + a.nO("accesstoken"));
			}
			if (!WnC.mU(a.nO("kerberostoken")))
			{
				request.FJ("KerberosToken=" + a.nO("kerberostoken"));
			}
			string spn = a.nO("kerberosspn");
			if (!WnC.mU(spn))
			{
				request.FJ("KerberosSPN=\"" + spn + "\"");
			}
			string edition = a.nO("edition");
			// Redirects are followed only for an online edition with usesso true.
			if (!WnC.mU(edition) && (edition.Equals("sharepointonline") || edition.Equals("online")) && WnC.Ef(a.nO("usesso"), false))
			{
				request.FJ("FollowRedirects=1");
			}
			string cookies = a.nO("cookies");
			if (!WnC.mU(cookies))
			{
				// "*" means the cookies come from GetCookies for siteurl, which gives "" when
				// siteurl is empty; the string is then parsed by WBW.M.
				if (cookies.Equals("*"))
				{
					cookies = GetCookies(a.nO("siteurl"));
				}
				WBW cookie = WBW.M(cookies);
				request.w(cookie.p(), cookie.B());
			}
			// The verbose JSON shape, with d, results and __metadata, is what Iff's states expect.
			request.g("Accept", "application/json; odata=verbose");
			request.mu(b);
			return request;
		}
		private static string GetCookies(string a)
		{
			if (WnC.mU(a))
			{
				return "";
			}
			return avH.o(a);
		}
		public void Gk(int a, string b)
		{
		}
		public void OT(string a, int b, string c)
		{
		}
		public void Gn(int a, string b)
		{
		}
		public void RD(int a)
		{
		}
		public void Gh(int a, string b)
		{
		}
		public void GL(string a, string b)
		{
		}
		public void OD(int a, string b, string c)
		{
		}
		public void GF(string a, bool[] b)
		{
		}
		public void PC(byte[] a, string b, string c, string e, bool[] h)
		{
		}
		public void RT(string a)
		{
		}
		public void R(string a, string b, string c, string e, string h, bool i)
		{
		}
		public void Rb(int a)
		{
		}
		public void Ob(string a, int b, string c)
		{
		}
		public void QC(int a, long b, int c, byte[] e)
		{
			// Only chunks with a equal to 1 are buffered; after each append the buffer's t() is
			// handed to g.g, and an IDH from it is kept as lastError for B.
			if (a == 1)
			{
				try
				{
					this.responseBuffer.x(e);
					if (this.g != null)
					{
						this.g.g(this.responseBuffer.t());
					}
				}
				catch (IDH ex)
				{
					this.lastError = ex;
				}
			}
		}
	}
	internal class Ifm
	{
		public static string M(string a)
		{
			// XmlConvert.DecodeName turns _xHHHH_ escapes back into characters, so My_x0020_Field
			// becomes My Field.
			return XmlConvert.DecodeName(a);
		}
		public static string K(int a)
		{
			// Maps a numeric field type code to its name, e.g. 4 gives datetime; 0, 2 and codes
			// outside 0 to 33 all give text.
			switch (a)
			{
			case 0:
				return "text";
			case 1:
				return "integer";
			case 2:
				return "text";
			case 3:
				return "note";
			case 4:
				return "datetime";
			case 5:
				return "counter";
			case 6:
				return "choice";
			case 7:
				return "lookup";
			case 8:
				return "boolean";
			case 9:
				return "number";
			case 10:
				return "currency";
			case 11:
				return "url";
			case 12:
				return "computed";
			case 13:
				return "threading";
			case 14:
				return "guid";
			case 15:
				return "multichoice";
			case 16:
				return "gridchoice";
			case 17:
				return "calculated";
			case 18:
				return "file";
			case 19:
				return "attachments";
			case 20:
				return "user";
			case 21:
				return "recurrence";
			case 22:
				return "crossprojectlink";
			case 23:
				return "modstat";
			case 24:
				return "error";
			case 25:
				return "contenttypeid";
			case 26:
				return "pageseparator";
			case 27:
				return "threadindex";
			case 28:
				return "workflowstatus";
			case 29:
				return "alldayevent";
			case 30:
				return "workfloweventtype";
			case 31:
				return "geolocation";
			case 32:
				return "outcomechoice";
			case 33:
				return "maxitems";
			default:
				return "text";
			}
		}
	}
	internal class IfP : IXl
	{
		private JWl inputStream;
		private IHK options = new IHK();
		public void FI(IDn a)
		{
			// ChunkSize is in megabytes with a default of 64, giving 64 * 1024 * 1024 = 67,108,864
			// bytes per chunk.
			int chunkSize = WnC.EC(a.nO("ChunkSize"), 64) * 1024 * 1024;
			this.options.w(a, IHW.DI.__APPEND);
			string[] names = new string[]
			{
				"user.name"
			};
			string[] values = new string[]
			{
				this.options.iE()
			};
			this.options.r(names, values);
			if (!WnC.mU(this.options.S()))
			{
				((WEK)a.nj("connection")).p(WPR.e, a.nO("operationName"));
			}
			// Input can come from a fileinputstream object, from a JWa opened on the path from
			// S(), or from g(); a missing file becomes an IDH naming the path.
			JWl stream = (JWl)a.nj("fileinputstream");
			if (stream != null)
			{
				this.inputStream = stream;
			}
			if (this.inputStream == null && this.options.S() != null)
			{
				try
				{
					this.inputStream = new JWa(this.options.S());
				}
				catch (global::System.IO.FileNotFoundException)
				{
					throw new IDH("", "File not found: " + this.options.S());
				}
			}
			else if (this.options.g() != null)
			{
				this.inputStream = this.options.g();
			}
			bool success = false;
			if (this.inputStream != null)
			{
				try
				{
					for (;;)
					{
						byte[] chunk = new byte[chunkSize];
						int read = this.inputStream.y(chunk, 0, chunkSize);
						if (read <= 0)
						{
							break;
						}
						// A short read is copied into an array of exactly read bytes, so no
						// padding is sent; with 64 MB chunks, a 100 MB input read in full-size
						// pieces goes out as 64 MB, then 36 MB.
						if (read != chunkSize)
						{
							WSB buffer = new WSB();
							buffer.c(chunk, 0, read);
							chunk = buffer.J();
						}
						// success reflects only the last chunk's upload; an IOException ends the
						// loop silently and keeps the value reached so far.
						success = this.Upload(a, this.options, chunk);
					}
					this.inputStream.zQ();
				}
				catch (global::System.IO.IOException)
				{
				}
			}
			else
			{
				// Without any stream, the whole content from a() is sent in one upload.
				byte[] fileContents = WnC.vq(this.options.a());
				success = this.Upload(a, this.options, fileContents);
			}
			a.nW().nU("*");
			a.CO("Success", WnC.mH(success));
			a.ns();
		}
		/// <summary>
		/// Sends in two steps: a post to the options URL, where an IDH is tolerated only for status
		/// 307, then a second post carrying the data to the location header. Returns true only when
		/// that header was present; without it no data is sent.
		/// </summary>
		private bool Upload(IDn a, IHK b, byte[] c)
		{
			IHl request = new IHl(a);
			request.r("", b.i());
			request.I.Gc(false);
			Jlz headers;
			try
			{
				request.o("post");
			}
			catch (IDH ex)
			{
				if (request.X.t() != 307)
				{
					throw ex;
				}
			}
			headers = request.X.H();
			bool redirected = headers.ContainsKey("location");
			if (redirected)
			{
				string location = (string)headers.J("location");
				request = new IHl(a);
				request.r("", location);
				request.X.J(c);
				request.o("post");
			}
			return redirected;
		}
		public string FY()
		{
			return "";
		}
		public IfP()
		{
		}
		public IfP(JWl a)
		{
			this.inputStream = a;
		}
	}
	internal class Ifo : IXl
	{
		public void FI(IDn a)
		{
			this.options.w(a, IHW.DI.__CONCAT);
			string[] names = new string[]
			{
				"Sources",
				"user.name"
			};
			string[] values = new string[]
			{
				this.options.iL(),
				this.options.iE()
			};
			this.options.r(names, values);
			IHl request = new IHl(a);
			request.r("", this.options.i());
			// Success is written as "True" once o returns; any failure from o propagates.
			request.o("post");
			a.nW().nU("*");
			a.CO("Success", "True");
			a.ns();
		}
		public string FY()
		{
			return "";
		}
		private IHK options = new IHK();
	}
	internal class Ift : IXl
	{
		public void FI(IDn a)
		{
			this.options.w(a, IHW.DI.__CREATESNAPSHOT);
			string[] names = new string[]
			{
				"SnapshotName",
				"user.name"
			};
			string[] values = new string[]
			{
				this.options.ii(),
				this.options.iE()
			};
			this.options.r(names, values);
			IHl request = new IHl(a);
			request.r("", this.options.i());
			// No output values are written for this operation.
			request.o("put");
		}
		public string FY()
		{
			return "";
		}
		private IHK options = new IHK();
	}
	internal class IfU : IXl
	{
		public void FI(IDn a)
		{
			this.options.w(a, IHW.DI.__CREATESYMLINK);
			string[] names = new string[]
			{
				"Destination",
				"CreateParent",
				"user.name"
			};
			string[] values = new string[]
			{
				this.options.d(),
				this.options.H(),
				this.options.iE()
			};
			// Destination, CreateParent and user.name pair by index with d(), H() and iE().
			this.options.r(names, values);
			IHl request = new IHl(a);
			request.r("", this.options.i());
			request.o("put");
			a.nW().nU("*");
			a.CO("Success", "True");
			a.ns();
		}
		public string FY()
		{
			return "";
		}
		private IHK options = new IHK();
	}
	internal class Ifv : IXl, IDy
	{
		private IDn context;
		public void FI(IDn a)
		{
			this.options.w(a, IHW.DI.__DELETE);
			string[] names = new string[]
			{
				"Recursive",
				"user.name"
			};
			string[] values = new string[]
			{
				this.options.iF(),
				this.options.iE()
			};
			this.options.r(names, values);
			IDt row = a.nL();
			WnC.LX(a.nj(), row, true);
			this.context = a;
			IHl request = new IHl(a, true);
			row.CR("url", this.options.i());
			row.CR("requesttype", "delete");
			// As in IHJ, the row with url and requesttype "delete" goes to XI, and nP turns the
			// "boolean" column into Success.
			this.context.XI(request, row, this);
		}
		public string FY()
		{
			return "";
		}
		public void nP(IDt a)
		{
			bool success = WnC.Ef(a.nk("boolean"), false);
			this.context.nW().nE(new Jlz());
			this.context.CO("Success", success.ToString() ?? "");
			this.context.ns();
		}
		private IHK options = new IHK();
	}
	internal class Ifz : IXl
	{
		public void FI(IDn a)
		{
			this.options.w(a, IHW.DI.__DELETESNAPSHOT);
			string[] names = new string[]
			{
				"SnapshotName",
				"user.name"
			};
			string[] values = new string[]
			{
				this.options.ii(),
				this.options.iE()
			};
			this.options.r(names, values);
			IHl request = new IHl(a);
			request.r("", this.options.i());
			request.o("delete");
			a.nW().nU("*");
			a.CO("Success", "True");
			a.ns();
		}
		public string FY()
		{
			return "";
		}
		private IHK options = new IHK();
	}
}
