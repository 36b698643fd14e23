/*
 * Builds a SOAP request envelope from a method name, a method URI and an ordered parameter list,
 * writes it into a WQv request (fxe) and sends it using the settings held in N. H needs N set,
 * because fxe is built from it, and also a method name and URI, or GM throws avI 171 or 172. While
 * the request runs, callbacks take the response: QC copies body bytes to a WnW writer and to v,
 * and kt and B later scan v's text for error words. A failure met during a callback is stored in
 * fxn, and sendRequest or B turns it into an IDH once the exchange returns. p builds the WXQ
 * parser from the response paths in fxh and the entries in fxi.
 */
using System;

namespace rxo220k
{
	internal class avQ : WBz, Wyo, IQB, IBa
	{
		/// <summary>
		/// Read through B; 1 selects the SOAP 1.2 namespace and content type in Go and GK, and any
		/// other value selects SOAP 1.1.
		/// </summary>
		private int soapVersion;
		/// <summary>
		/// Passed to the parser's vW in p; sendRequest resets it to false after each send.
		/// </summary>
		private bool parserOption;

		protected internal WBS N;
		protected internal IDn T;
		protected internal WQv fxe;
		protected internal WyP fxf;
		protected internal WBz fxg;
		protected internal JIa<string> fxh;
		protected internal IDt fxj;
		protected internal JWl fxk;
		protected internal JWl fxl;
		protected internal object E;

		/// <summary>
		/// With 1, parameter attribute lists are escaped and values are copied as raw byte chunks;
		/// with 0, values are written as escaped text (see GM).
		/// </summary>
		private int paramEncoding = 1;
		private string encodingStyle = "http://schemas.xmlsoap.org/soap/encoding/";
		private string soapHeader = "";
		private string soapMethod = "";
		private string methodUri = "";
		private string soapAction = "";
		/// <summary>
		/// With an empty prefix, the method element's opening and closing tags have no prefix.
		/// </summary>
		private string methodPrefix = "m";
		private string encodingStyleAttribute = "encodingStyle";

		/// <summary>
		/// SOAP Method Attributes
		/// </summary>
		private string methodAttributes = "";
		private WnW responseWriter = null;
		/// <summary>
		/// When true, QC streams response bytes to responseWriter; when false, all bytes go to v.
		/// When it is false, p also rebuilds fxh as only "/".
		/// </summary>
		protected internal bool X = true;
		private Jlf parameters = new Jlf();
		/// <summary>
		/// Set by GL or QC while a response arrives; sendRequest and B throw it as an IDH with code
		/// "400".
		/// </summary>
		protected internal System.Exception fxn = null;
		private bool keepElements = false;
		protected internal Jlz fxi = new Jlz();
		private bool isDocumentDownload = false;
		/// <summary>
		/// Empty array that kV sends in place of a null envelope.
		/// </summary>
		public static byte[] h = new byte[0];
		public JIa<IDt> k = new JIa<IDt>();
		protected internal WSB v = new WSB();

		/// <summary>
		/// Provides an element to be synchronized for all threads
		/// </summary>
		public avQ(object semaphore)
		{
			fxh = new JIa<string>();
			k = new JIa<IDt>();
			// A non-null argument is kept as E, so several instances can share one lock object;
			// null gets a private object.
			this.E = (semaphore != null ? semaphore : new object());
		}

		public WXQ p(bool ignoreFragments)
		{
			WXQ parser = new WXQ(T);

			// With true, this instance always handles start tags; otherwise a handler set by BB in
			// fxg takes precedence.
			if (ignoreFragments)
			{
				parser.c(this);
			}
			else
			{
				parser.c(fxg == null ? (WBz) this : fxg);
			}

			parser.M(1);
			parser.vW(parserOption);
			// A null fxh, or X false, resets the paths to the root "/" only, which drops any paths
			// added by BC.
			if (fxh == null || !X)
			{
				fxh = new JIa<string>();
				fxh.Add("/");
			}

			if (fxi.w() > 0)
			{
				parser.vj(fxi);
			}

			parser.vI(fxh);
			return parser;
		}

		/// <summary>
		/// Returns the request packet.
		/// </summary>
		public string l()
		{
		return a();
		}


		/// <summary>
		/// For the prefix, attribute and ParseResponse settings, p.N() true returns the current
		/// value, and otherwise the value from p.d() or p.a() is stored. Names not listed go to
		/// N.FJ, unless p.N() is true, which throws IDH. A RequestPacket setting with p.N() false
		/// falls through to that final branch.
		/// </summary>
		protected internal virtual string zP(avR p)
		{
			if (p.N("IgnoreBadAttributePrefixes") || p.N("IgnoreBadElementPrefixes") || p.N("CacheContent") || p.N("PreserveWhitespace"))
			{
				return v.f();
			}
			else if (p.N("MethodNamespacePrefix"))
			{
				if (p.N())
				{
					return methodPrefix;
				}
				methodPrefix = p.d();
			}
			else if (p.N("EncodingStyleNamespacePrefix"))
			{
				if (p.N())
				{
					return encodingStyleAttribute;
				}
				encodingStyleAttribute = p.d();
			}
			else if (p.N("RequestPacket") && p.N())
			{
				return l();
			}
			else if (p.N("MethodAttributes"))
			{
				if (p.N())
				{
					return methodAttributes;
				}
				methodAttributes = p.d();
			}
			else if (p.N("ParseResponse"))
			{
				if (p.N())
				{
					// Bool concatenation gives "True" or "False".
					return (X + "");
				}
				X = p.a();
			}
			else
			{
				if (p.N())
				{
					throw new IDH("ExecuteRequest", "Cannot obtain '" + p.o() + "' from HttpSettings");
				}
				N.FJ(p.t());
			}
			return "";
		}

		/// <summary>
		/// Sets a SOAP method parameter.
		/// </summary>
		/// <param name="b">Parameter name</param>
		/// <param name="g">Parameter value</param>
		public void f(string b, string g)
		{
			parameters.Add(new avE(b, g));
		}

		/// <summary>
		/// Sets a SOAP method parameter.
		/// </summary>
		/// <param name="b">Parameter name</param>
		/// <param name="g">Parameter value</param>
		/// <param name="j">Type of the parameter</param>
		public void l(string b, byte[] g, int j)
		{
			parameters.Add(new avE(b, g, j));
		}

		/// <summary>
		/// Sets the SOAP action.
		/// </summary>
		/// <param name="b">action to be set</param>
		public void B(string b)
		{
			// A null action becomes "" and is also sent as the SOAPAction header through N.g.
			this.soapAction = b != null ? b : "";
			N.g("SOAPAction", this.soapAction);
		}

		/// <summary>
		/// Sets the SOAP method name.
		/// </summary>
		/// <param name="b">name value</param>
		public void a(string b)
		{
		this.soapMethod = b != null ? b : "";
		if (this.methodUri.Length > 0 || this.soapMethod.Length > 0)
		{
		// A URI "urn:x" and method "Get" give "urn:x#Get". This does not call N.g, and calling a
		// or M after B overwrites the action that B stored.
		this.soapAction = this.methodUri + "#" + this.soapMethod;
		}
		}

		/// <summary>
		/// Sets the SOAP method namespace URI.
		/// </summary>
		/// <param name="b">namespace to be set</param>
		public void M(string b)
		{
		this.methodUri = b != null ? b : "";
		if (this.methodUri.Length > 0 || soapMethod.Length > 0)
		{
		this.soapAction = this.methodUri + "#" + this.soapMethod;
		}
		}

		/// <summary>
		/// Returns the SOAP version in use.
		/// </summary>
		/// <returns>SOAP version selector</returns>
		public int B()
		{
		return this.soapVersion;
		}

		/// <summary>
		/// Initializes the param count in SOAP method
		/// </summary>
		/// <param name="b">Total number of params</param>
		private void setParamCount(int b)
		{
			// Negative counts throw avI 202; w calls this with 0 after it builds a new request.
			if (b < 0)
			{
				throw new avI(202, "SOAPParamCount must be greater than or equal to 0.");
			}
			parameters.K(b);
		}

		/// <summary>
		/// Adds a parameter to the SOAP method
		/// </summary>
		internal void V(avE b)
		{
			parameters.Add(b);
		}

		/// <summary>
		/// Gets the SOAP method tag used in the request.
		/// </summary>
		public string r()
		{
		// Falls back to the request packet text from a() when o() returns null or an empty string.
		string methodName = this.o();
		if (methodName == null || methodName.Length == 0)
		{
		return this.a();
		}
		return methodName;
		}

		internal int d(string g)
		{
		return g.Length;
		}

		internal int M(string g, string j)
		{
		return string.Compare(g, j, StringComparison.Ordinal);
		}

		internal int y(string g, string j)
		{
		// Case-insensitive ordinal compare, done by lowering both strings first.
		return this.M(g.ToLower(), j.ToLower());
		}

		internal int t(string g)
		{
		return WnC.EC(g, 0);
		}

		public string o()
		{
		return this.v.t();
		}

		internal int K()
		{
		return this.N.vo();
		}

		public void e(int b)
		{
		this.N.mr(b);
		}

		internal void y(int b)
		{
		string oAuthFlow = this.kp(b);
		this.N.t(oAuthFlow);
		}

		/// <summary>
		/// Maps scheme numbers 0 to 7 to names. i() checks N.f() against the same names in the same
		/// order, and both throw avI for any other value.
		/// </summary>
		internal string kp(int b)
		{
		switch (b)
		{
		case 0:
		return "BASIC";
		case 1:
		return "DIGEST";
		case 2:
		return "PROPRIETARY";
		case 3:
		return "NONE";
		case 4:
		return "NTLM";
		case 5:
		return "NEGOTIATE";
		case 6:
		return "FORM_BASED";
		case 7:
		return "SPONLINE";
		default:
		throw new avI("The AuthScheme value '" + b + "' is invalid.");
		}
		}

		internal int i()
		{
		string g = this.N.f();
		if (WnC.Ep(g, "BASIC"))
		{
		return 0;
		}
		if (WnC.Ep(g, "DIGEST"))
		{
		return 1;
		}
		if (WnC.Ep(g, "PROPRIETARY"))
		{
		return 2;
		}
		if (WnC.Ep(g, "NONE"))
		{
		return 3;
		}
		if (WnC.Ep(g, "NTLM"))
		{
		return 4;
		}
		if (WnC.Ep(g, "NEGOTIATE"))
		{
		return 5;
		}
		if (WnC.Ep(g, "FORM_BASED"))
		{
		return 6;
		}
		if (WnC.Ep(g, "SPONLINE"))
		{
		return 7;
		}
		throw new avI("The AuthScheme value '" + g + "' is invalid.");
		}

		internal void kB(string b)
		{
		this.N.mP(b);
		}

		internal void ka(string b)
		{
		this.N.SP(b);
		}

		internal void kM(string b)
		{
		this.N.mu(b);
		}

		internal string M()
		{
		return this.N.o();
		}

		internal void ku(string b)
		{
		this.N.Fc(b);
		}

		/// <summary>
		/// Writes the complete SOAP envelope request as a byte array to the request.
		/// </summary>
		/// <param name="b"> is a byte array that contains the complete SOAP envelope being sent
		/// to the SOAP agent. </param>
		protected internal void kV(byte[] b)
		{
			// A null envelope is replaced by the empty array h.
			if (b == null)
			{
				b = h;
			}

			// An IDH from fxe.J is caught and dropped, so a failed write does not reach the
			// caller.
			try
			{
				this.fxe.J(b);
			}
			catch (IDH)
			{
			}
		}

		protected internal string a()
		{
			return fxe.lR();
		}

		/// <summary>
		/// 1 sends with "get" and 2 with "post"; any other value does nothing.
		/// </summary>
		public void kd(int b)
		{
		if (b == 1)
		{
		sendRequest("get");
		return;
		}

		if (b != 2)
		{
		return;
		}

		sendRequest("post");
		}

		public string f()
		{
		return fxe.o();
		}

		protected internal void H()
		{
			// fxe is created from N only when it is missing; w replaces it every time.
			if (fxe == null)
			{
				fxe = new WQv(N);
			}

			GM(); // Method creates the request packet.
			try
			{
				// An IDH from sending goes to kt, which may rethrow it or throw an IDH built from
				// the response text.
				sendRequest("post");
			}
			catch (IDH b)
			{
				kt(b);
			}
		}

		public void kt(IDH b)
		{
		// Only an IDH for which WnC.mU holds on WnC.vp(b), or whose text matches
		// "SuccessWithError", is examined further; any other IDH is rethrown. A WBJ built from N
		// and v's text supplies a message. If the message is empty, the original IDH is rethrown
		// unless it was "SuccessWithError", in which case it is ignored. Otherwise a new IDH
		// carries response.p() and the message passed through WnC.iQ.
		if (WnC.mU(WnC.vp(b)) || WnC.Ep("SuccessWithError", WnC.vp(b)))
		{
		WBJ response = new WBJ(N.o(), N);
		response.f(true);
		response.l(WnC.vq(this.v.f()));
		string responseMessage = response.S();
		if (WnC.mU(responseMessage))
		{
		if (!WnC.Ep("SuccessWithError", WnC.vp(b)))
		{
			throw b;
		}
		}
		else
		{
		throw new IDH(response.p(), WnC.iQ(responseMessage, "\n", ""));
		}
		}
		else
		{
		throw b;
		}
		}

		/// <summary>
		/// Passes T and this to avf.N, then creates a new WQv and clears the parameters. Failures
		/// in either step are reported through avf.x instead of being thrown.
		/// </summary>
		protected internal void w()
		{
			try
			{
				avf.N(T, (avG)(object)this);
			}
			catch (IDH e)
			{
				avf.x(T, new IDH("ExecuteRequest", "Unexpected Http error: " + WnC.vp(e)));
			}
			try
			{
				fxe = new WQv(N);
			}
			catch (IDH e)
			{
				avf.x(T, new IDH("ExecuteRequest", "Unexpected Http error: " + WnC.vp(e)));
			}
			setParamCount(0);
		}

		private void sendRequest(string type)
		{
		// This flag is read by GL and by the error path below.
		isDocumentDownload = WnC.Ep(T.nO("operationName"), "spsDownloadDocument");
		k = new JIa<IDt>();
		responseWriter = new WnW(N.y(), this);
		fxe.x(this);
		// fxf and responseWriter are assigned before fxe.N(type), so Xn and QC find them in place
		// if they are called while it runs.
		fxf = p(false);
		fxe.N(type);
		// X and parserOption go back to their defaults after every send, so a change made through
		// Ce or ParseResponse affects only the request just made.
		X = true;
		parserOption = false;
		if (fxn != null)
		{
		// For a document download, WnC.Yq is applied to N.KL() when WnC.p holds for it, before the
		// stored error is thrown.
		if (isDocumentDownload && WnC.p(N.KL()))
		{
		WnC.Yq(N.KL());
		}
		throw new IDH("400", WnC.vp(fxn));
		}
		}
		/// <summary>
		/// Works like sendRequest but on a request c and settings p supplied by the caller, with
		/// fragments ignored in the parser. It leaves parserOption and isDocumentDownload
		/// unchanged.
		/// </summary>
		public void B(string a, WQv c, WBS p)
		{
		this.k = new JIa<IDt>();
		this.responseWriter = new WnW(p.y(), this);
		c.x(this);
		this.fxf = this.p(true);
		c.N(a);
		this.X = true;
		if (this.fxn != null)
		{
		throw new IDH("400", WnC.vp(this.fxn));
		}
		// This groups as (status 200 and "invalid") or "error", so an "error" match triggers kt
		// whatever the status, while "invalid" triggers it only with 200.
		if (c.t() == 200 && WnC.iG(this.v.f(), "invalid", true) || WnC.iG(this.v.f(), "error", true))
		{
		this.kt(new IDH("200", "SuccessWithError"));
		}
		}

		/// <summary>
		/// Makes the settings to be used.
		/// </summary>
		public WBS S()
		{
		// Builds fresh settings from T.nj(), the content type from GK and the error paths; N is
		// left untouched.
		WBS tempHttpSettings = new WBS();
		tempHttpSettings.i(this.T.nj());
		tempHttpSettings.Fc(this.GK());
		tempHttpSettings.Fu(this.getErrorPaths());
		return tempHttpSettings;
		}

		public void ky(IDn a)
		{
		this.T = a;
		}

		public IDn y()
		{
			return T;
		}

		public void Cp(WBS a)
		{
		this.N = a;
		}

		public void t(string a, string b)
		{
			N.g(a, b);
		}

		public bool Z()
		{
			return N.Io();
		}

		internal void CB(int i)
		{
			// Any positive value gives true; zero or a negative value gives false.
			N.Gc(i > 0 ? true : false);
		}

		public virtual void Ca(int i)
		{
			N.mw(i);
		}

		public int Gl()
		{
			return N.vX();
		}

		public void CM(JWl a)
		{
			fxk = a;
		}

		public JWl GB()
		{
			return fxk;
		}

		public void Cu(bool a)
		{
			N.mE(a);
		}

		public void CV(string a)
		{
			N.w(a);
		}

		public void Cd(JWl a)
		{
			N.u(a);
		}

		public void Ct(JWl a)
		{
			fxl = a;
		}

		public JWl Gr()
		{
			return fxl;
		}

		public void Ce(bool a)
		{
			X = a;
		}

		public void Cy(string a)
		{
			N.Sr(a);
		}

		public void Bp(JWl a)
		{
			N.Sd(a);
		}

		public void Bk(int a)
		{
			this.paramEncoding = a;
		}

		public string Go()
		{
		int serviceClass = this.B();
		if (serviceClass == 1)
		{
		return "http://www.w3.org/2003/05/soap-envelope";
		}
		return "http://schemas.xmlsoap.org/soap/envelope/";
		}

		public string GK()
		{
		int serviceClass = this.B();
		if (serviceClass == 1)
		{
		// SOAP 1.2 carries the action in the content type, for example action="urn:x#Get".
		return "application/soap+xml; action=\"" + this.soapAction + "\";charset=UTF-8";
		}

		return "text/xml;charset=UTF-8";
		}

		/// <summary>
		/// Replaces &lt;, &gt; and &amp; with entities, and " only when isAttribute is true;
		/// everything else passes through. For example, a&lt;b&amp;"c" as text becomes
		/// a&amp;lt;b&amp;amp;"c".
		/// </summary>
		private static string escapeXml(string a, bool isAttribute)
		{
		JWR buffer = new JWR();
		int n = a.Length;

		for (int i = 0; i < n; i++)
		{
		char c = a[i];

			switch (c)
			{
			case '\t':
			case '\n':
			case '\r':
			case ' ':
			buffer.zj(c);
			break;
			case '<':
			buffer.zj("&lt;");
			break;
			case '>':
			buffer.zj("&gt;");
			break;
			case '&':
			buffer.zj("&amp;");
			break;
			case '"':
			if (isAttribute)
			{
				buffer.zj("&quot;");
			}
			else
			{
				buffer.zj(c);
			}
			break;
			default:
				buffer.zj(c);
				break;
			}
		}

		return buffer.ToString();
		}

		/// <summary>
		/// Always returns "SOAP-ENV" as the envelope prefix.
		/// </summary>
		private string envelopePrefix()
		{
			this.Go();
		return "SOAP-ENV";
		}

		protected internal void r(string b, string c, string d)
		{
			V(new avE(b, d, c));
		}

		protected internal void GM()
		{
		if (this.soapMethod.Length == 0)
		{
		throw new avI(171, "No method name. Please specify a valid MethodName.");
		}
		if (this.methodUri.Length == 0)
		{
		throw new avI(172, "No method URI. Please specify a valid MethodURI.");
		}
		// When WnC.mU holds for the value from M(), GK's content type is stored through ku.
		if (WnC.mU(this.M()))
		{
		this.ku(this.GK());
		}
		string envelopeName = this.envelopePrefix();
		string serviceNamespace = this.Go();

		avW envelope = new avW();
		envelope.e("UTF-8");
		envelope.l("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
		envelope.l("<" + envelopeName + ":Envelope xmlns:" + envelopeName + "=\"" + serviceNamespace + "\"");
		if (this.encodingStyle.Length > 0)
		{
		envelope.l(" " + envelopeName + ":" + encodingStyleAttribute + "=\"" + this.encodingStyle + "\"");
		}
		envelope.l(">");
		if (this.soapHeader.Length > 0)
		{
		envelope.l("<" + envelopeName + ":Header>" + this.soapHeader + "</" + envelopeName + ":Header>");
		}
		// The Body start tag and the method element's "<" are written together, and the prefix and
		// name follow: <SOAP-ENV:Body><m:Get.
		envelope.l("<" + envelopeName + ":Body><");
		if (this.methodPrefix.Length > 0)
		{
		envelope.l(this.methodPrefix + ":");
		}
		envelope.l(this.soapMethod);
		if (this.methodUri.Length > 0)
		{
		envelope.l("");
		if (this.methodPrefix.Length > 0)
		{
		envelope.l(":" + this.methodPrefix);
		}
		envelope.l("=\"" + this.methodUri + "\"");
		}
		if (this.methodAttributes != null && this.methodAttributes.Length > 0)
		{
		// A space is inserted only when methodAttributes does not already begin with one, so the
		// attributes stay apart from what comes before.
		if (!this.methodAttributes.StartsWith(" "))
		{
		envelope.l(" ");
		}
		envelope.l(this.methodAttributes);
		}
		envelope.l(">");

		// Null entries are skipped; each other entry becomes <name attrs>value</name>, and a null
		// name is treated as empty.
		for (int i = 0; i < this.parameters.N(); i++)
		{
		avE param = ((avE) this.parameters.J(i));
		if (param != null)
		{
		string paramName = param.f();
		if (paramName == null)
		{
		paramName = "";
		}
		string paramAttrList = param.i();
		if (paramAttrList == null)
		{
		paramAttrList = "";
		}
		else if (paramAttrList.Length > 0)
		{
		if (this.paramEncoding == 1)
		{
		paramAttrList = escapeXml(paramAttrList, true);
		}
		paramAttrList = " " + paramAttrList;
		}

		envelope.l("<" + paramName + paramAttrList + ">");
		// K() decides the value: 0 writes nothing; otherwise it is the total count copied in
		// chunks when paramEncoding is not 0.
		int paramNameLength = param.K();
		if (paramNameLength == 0)
		{
		envelope.l("");
		}
		else
		{
		if (this.paramEncoding == 0)
		{
		string value = param.p();
		string encoded = escapeXml(value, false);
		envelope.l(encoded);
		}
		else
		{
		int sourceCount = paramNameLength;
		int sourceOffset = 0;
		while (sourceCount > 0)
		{
		// Chunks are at most 65536 long: 150000 is copied as 65536, 65536 and 18928.
		int buffer = (sourceCount > 65536 ? 65536 : sourceCount);
		envelope.d(param.p(sourceOffset, buffer));
		sourceCount -= buffer;
		sourceOffset += buffer;
		}
		}
		}
		envelope.l("</" + paramName + ">");
		}
		}

		if (this.methodPrefix.Length != 0)
		{
		envelope.l("</" + this.methodPrefix + ":");
		}
		else
		{
		envelope.l("</");
		}
		envelope.l(this.soapMethod + "></" + envelopeName + ":Body>");
		envelope.l("</" + envelopeName + ":Envelope>");

		// The encoded bytes are copied out of the avW and handed to kV, which writes them to fxe.
		this.kV(envelope.M());
		}

		/// <summary>
		/// Without keepElements the element goes to a.ns(). With keepElements, the element from nL
		/// gets nD(true), passes through WnC.LX with a.nW() and is added to k, which each send
		/// resets.
		/// </summary>
		public void UG(IDn a)
		{
			if (!keepElements)
			{
				a.ns();
			}
			else
			{
				IDt elem = a.nL();
				elem.nD(true);
				WnC.LX(a.nW(), elem, false);
				k.Add(elem);
			}
		}

		public void Xn(char[] a, int i, int i1)
		{
			if (this.fxf != null)
			{
				this.fxf.Xv(a, i, i1);
			}
		}

		public void Gk(int a, string e)
		{
		}

		public void OT(string a, int b, string c)
		{
		}

		public void Gn(int a, string e)
		{
		}

		public void RD(int a)
		{
		}

		public void Gh(int a, string e)
		{
		}

		public void GL(string a, string e)
		{
		// int.Parse runs only when the first two tests pass, and it throws FormatException on
		// non-numeric text. A value of 0 during a download stores fxn, so sendRequest then throws
		// with code 400.
		if (isDocumentDownload && WnC.Ep(a, "sharepointerror") && int.Parse(e) == 0)
		{
		fxn = new avI("Unable to download the document");
		}
		}

		public void OD(int a, string e, string f)
		{
		}

		public void GF(string a, bool[] e)
		{
		}

		public void R(string a, string e, string f, string g, string h, bool i)
		{
		}

		public void PC(byte[] a, string e, string f, string g, bool[] h)
		{
			try
			{
				// h[0] is replaced only when WBm.K returns; any exception leaves it unchanged.
				h[0] = WBm.K(T, a, h[0]);
			}
			catch (Exception)
			{
			}
		}

		public void RT(string a)
		{
		}

		public void Rb(int a)
		{
		}

		public void Ob(string a, int i1, string e)
		{
		}

		public void QC(int a, long b, int i2, byte[] bytes)
		{
			// Only a == 1 is handled. With X true, bytes go to responseWriter and also to v while
			// v.S() is at most 4096; with X false, all bytes go to v. An exception is kept in fxn
			// instead of propagating.
			if (a == 1)
			{
				try
				{
					if (X)
					{
						responseWriter.e(bytes, 0, bytes.Length);
						if (v.S() <= 4096) // 4K
						{
							v.c(bytes, 0, bytes.Length);
						}
					}
					else
					{
						v.c(bytes, 0, bytes.Length);
					}
				}
				catch (Exception e)
				{
					fxn = e;
				}
			}
		}

		/// <summary>
		/// Adds a response path for the parser.
		/// </summary>
		public void BC(string path)
		{
			// Paths for which WnC.mU holds are skipped.
			if (!WnC.mU(path))
			{
				fxh.Add(path);
			}
		}

		/// <summary>
		/// Sets the START tag handler.
		/// </summary>
		/// <param name="a"> handler object. </param>
		public void BB(WBz a)
		{
			fxg = a;
		}

		public void w(string a, string b)
		{
			fxi.M(a, b);
		}

		public void Bn(bool a)
		{
			keepElements = a;
		}

		/// <summary>
		/// Lists response paths for error codes and messages, covering both the SOAP 1.2 fault
		/// layout (Code/Value, Reason/Text) and the 1.1 layout (faultcode, faultstring), plus
		/// list-update results; S hands them to the settings through Fu.
		/// </summary>
		private JIR<string, string[]> getErrorPaths()
		{
			JIR<string, string[]> errorPaths = new JIR<string, string[]>();
			errorPaths.hn("errorcodepath", new string[]{"/Envelope/Body/Fault/Detail/errorcode", "/Envelope/Body/Fault/detail/errorcode", "/Envelope/Body/UpdateListResponse/UpdateListResult/Results/NewFields/Method/errorcode", "/Envelope/Body/UpdateListItemsResponse/UpdateListItemsResult/Results/Result/ErrorCode"});
			errorPaths.hn("errormessagepath", new string[]{"/Envelope/Body/Fault/Code/Value", "/Envelope/Body/Fault/faultcode", "/Envelope/Body/Fault/Reason/Text", "/Envelope/Body/Fault/faultstring", "/Envelope/Body/Fault/Role", "/Envelope/Body/Fault/faultactor", "/Envelope/Body/Fault/Detail/error/internalerror/text", "/Envelope/Body/Fault/Detail/errorstring", "/Envelope/Body/Fault/detail/errorstring", "/Envelope/Body/Fault/detail/[1]/errorstring", "/Envelope/Body/UpdateListResponse/UpdateListResult/Results/NewFields/Method/errortext", "/Envelope/Body/UpdateListItemsResponse/UpdateListItemsResult/Results/Result/ErrorText"});
			return errorPaths;
		}
	}

}
