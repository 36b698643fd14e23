/*
 * Builds a SOAP envelope from a method name, a namespace URI, prefixes, attributes and parameters,
 * hands it to an HttpCall connection and collects the reply. Response chunks arrive through
 * OnChunk, which feeds a streaming decoder and a response buffer. Errors raised during a call are
 * parked in pendingError and rethrown as a ParseException once the call returns, and HandleFault
 * turns fault text in the buffered response into exceptions. A context and an HttpRequest must be
 * set first. ExecutePost creates the connection when missing, writes the envelope and then calls
 * ExecuteMethod with "post"; Reset rebuilds the connection and empties the parameters.
 */
using System;
using System.IO;
using System.Text;

namespace SharePointConnector
{
	internal class SoapRequest:ResultReceiver, TextParserBase,FileSource, CertificateSource, IChunkSink
	{
		/// <summary>
		/// Value returned by GetParamCount; a value of 1 switches the envelope namespace and
		/// content type to SOAP 1.2.
		/// </summary>
		private int paramCount;
		private bool aggregateResults;
		protected internal HttpRequest request;
		protected internal ConnectionContext context;
		protected internal HttpCall connection;
		protected internal FileSource innerHandler;
		protected internal IStreamListener bodyWriter;
		protected internal ResultReceiver fallbackSink;
		protected internal ItemList<string> pathList;
		protected internal JsonNodeBuilder pendingPart;
		protected internal ByteSource2 requestStream;
		protected internal ByteSource2 responseStream;
		protected internal object syncRoot;
		/// <summary>
		/// Recreated at the start of each call with the request charset; OnChunk writes response
		/// bytes into it while parsing is on.
		/// </summary>
		private StreamingDecoder svStreamWriter;
		/// <summary>
		/// When true, jjP collects output rows into attachments instead of pushing them to the
		/// context.
		/// </summary>
		private bool tracking_l = false;
		/// <summary>
		/// Error captured during a call by OnChunk, OnPair or the file save, and rethrown as a
		/// ParseException with code "400" after the call.
		/// </summary>
		protected internal System.Exception pendingError;
		private bool isDownload;
		private string svLocalFileName;
		/// <summary>
		/// Value 0 writes parameter values as escaped text; any other value writes raw bytes.
		/// Attributes are escaped only when the value is 1.
		/// </summary>
		private int version = 1;
		/// <summary>
		/// Forced back to true after each call, so turning parsing off lasts for one request only.
		/// </summary>
		protected internal bool shouldParseResponse = true;
		private string soap_encodingStyle = "http://schemas.xmlsoap.org/soap/encoding/";
		private string soap_header = "";
		private string soap_methodName = "";
		private string soap_methodUri = "";
		private string soap_action = "";
		private string soap_methodPrefix = "m";
		/// <summary>
		/// Local name of the encodingStyle attribute written on the envelope element.
		/// </summary>
		private string soap_methodEncStylePrefix = "encodingStyle";
		private string soap_methodAttrs="";
		private MessageList soap_methodParams = new MessageList();
		protected internal PropertyDictionary httpHeaders = new PropertyDictionary();
		public ItemList<JsonNodeBuilder> attachments = new ItemList<JsonNodeBuilder>();
		/// <summary>
		/// Replaced before each call. It holds the raw response, all of it when parsing is off and
		/// roughly the first 4 KB otherwise, for fault checks and file saving.
		/// </summary>
		protected internal ByteBuilder responseBuffer = new ByteBuilder();

		/// <summary>
		/// A null lock object is replaced by a fresh one.
		/// </summary>
		public SoapRequest(object lockObj)
		{
			pathList = new ItemList<string>();
			attachments = new ItemList<JsonNodeBuilder>();
			syncRoot = lockObj != null ? lockObj : new object();
		}//SoapRequest

		/// <summary>
		/// With aSvTransformObjects set, the writer reports to this object; otherwise it reports to
		/// fallbackSink when one is set. A null path list, or parsing turned off, resets the paths
		/// to the single root "/".
		/// </summary>
		public XmlStreamAggregate CreateWriter(bool aSvTransformObjects)
		{
			XmlStreamAggregate xmlWriter = new XmlStreamAggregate(context);
			if (aSvTransformObjects)
				xmlWriter.SetHandler(this);
			else
				xmlWriter.SetHandler(fallbackSink != null ? fallbackSink : this);
			xmlWriter.SetDepth(1);
			xmlWriter.SetAggregateMode(aggregateResults);
			if (pathList == null || !shouldParseResponse)
			{
				pathList = new ItemList<string>();
				pathList.Add("/");
			}
			if (this.httpHeaders.D() > 0)
				xmlWriter.SetPathMap(httpHeaders);
			xmlWriter.ConfigurePaths(pathList);
			return xmlWriter;
		}//CreateWriter

		public string GetPacket()
		{
			return ReadResponseText();
		}//GetPacket

		protected internal virtual string ProcessSetting(SettingPair setting)
		{
			// These four names are accepted but only return the buffered response as ASCII text,
			// whether or not a value was given.
			if (setting.NameIs("IgnoreBadAttributePrefixes") || setting.NameIs("IgnoreBadElementPrefixes") || setting.NameIs("CacheContent") || setting.NameIs("PreserveWhitespace"))
				return responseBuffer.GetAsciiString();
			// A name without a value reads the current setting, and a name with a value stores it
			// and returns "". For example, "MethodNamespacePrefix" returns "m" by default, while
			// "MethodNamespacePrefix=ns1" changes it.
			if (setting.NameIs("MethodNamespacePrefix"))
			{
				if (setting.HasNoValue())
					return this.soap_methodPrefix;
				this.soap_methodPrefix = setting.GetValueString();
			}
			else if (setting.NameIs("EncodingStyleNamespacePrefix"))
			{
				if (setting.HasNoValue())
					return this.soap_methodEncStylePrefix;
				this.soap_methodEncStylePrefix = setting.GetValueString();
			}
			else
			{
				// RequestPacket can only be read, and it returns the response text from the
				// connection.
				if (setting.NameIs("RequestPacket") && setting.HasNoValue())
					return this.GetPacket();
				if (setting.NameIs("MethodAttributes"))
				{
					if (setting.HasNoValue())
						return soap_methodAttrs;
					soap_methodAttrs = setting.GetValueString();
				}
				else if (setting.NameIs("ParseResponse"))
				{
					if (setting.HasNoValue())
						return shouldParseResponse.ToString();
					shouldParseResponse = setting.GetValueAsBool();
				}
				else
				{
					// Any other name must carry a value; the raw "name=value" text is then passed
					// to the request as an option.
					if (setting.HasNoValue())
						throw new ParseException("ExecuteRequest", "Cannot obtain '" + setting.GetName() + "' from HttpSettings");
					request.AddOption(setting.GetRawText());
				}
			}
			return "";
		}//ProcessSetting

		public void AddParameter(string n, string v)
		{
			soap_methodParams.Add(new SoapParameter(n,v));
		}//AddParameter

		public void AddBinaryParameter(string name, byte[] original, int datatype)
		{
			soap_methodParams.Add(new SoapParameter(name,original,datatype));
		}//AddBinaryParameter

		/// <summary>
		/// The SOAPAction header is added right away. The method name and URI setters only update
		/// the field, which GetContentType reads later.
		/// </summary>
		public void SetSoapAction(String action)
		{
			soap_action = action != null ? action : "";
			request.AddHeader("SOAPAction", soap_action);
		}//SetSoapAction

		public void SetMethodName(string t)
		{
			this.soap_methodName = t != null ? t : "";
			// The action is URI plus "#" plus name whenever either part is set: URI "U" with name
			// "GetList" gives "U#GetList", and a name alone gives "#GetList".
			if (this.soap_methodUri.Length > 0 || this.soap_methodName.Length > 0)
				soap_action = this.soap_methodUri + "#" + this.soap_methodName;
		}//SetMethodName

		public void SetMethodUri(string t)
		{
			soap_methodUri = t != null ? t : "";
			if (this.soap_methodUri.Length > 0 || this.soap_methodName.Length > 0)
				soap_action = this.soap_methodUri + "#" + this.soap_methodName;
		}//SetMethodUri

		public int GetParamCount()
		{
			return paramCount;
		}//GetParamCount

		private void SetParamCount(int pCount)
		{
			if (pCount < 0)
				throw new SoapException(202,"SOAPParamCount must be greater than or equal to 0.");
			soap_methodParams.D(pCount);
		}//SetParamCount

		internal void AddParameterEntry(SoapParameter dmParamInfoObj)
		{
			soap_methodParams.Add(dmParamInfoObj);
		}//AddParameterEntry

		public string GetResultText()
		{
			// Falls back to the raw response text when nothing complete can be extracted from the
			// buffer.
			string epath = GetResponseBody();
			if (epath == null || epath.Length == 0)
				return ReadResponseText();	
			return epath;
		}//GetResultText

		internal int GetStringLength(string s)
		{
			return s.Length;
		}//GetStringLength

		internal int CompareOrdinal(string c1, string c2)
		{
			return String.CompareOrdinal(c1, c2);
		}//CompareOrdinal

		internal int CompareIgnoreCase(string s1, string s2)
		{
			// Both strings are lowercased with the current culture before the ordinal comparison;
			// a null argument throws.
			return this.CompareOrdinal(s1.ToLower(),s2.ToLower());
		}//CompareIgnoreCase

		internal int ParseInt(string s)
		{
			return AttributeMatcher.ParseInt(s,0);
		}//ParseInt

		public string GetResponseBody()
		{
			return responseBuffer.ExtractCompleteText();
		}//GetResponseBody

		internal int GetStatusValue()
		{
			return request.GetRedirectMode();
		}//GetStatusValue

		public void SetTimeout(int value)
		{
			request.SetTimeoutMillis(value);
		}//SetTimeout

		internal void SetAuthScheme(int value)
		{
			string schemeString=GetAuthSchemeName(value);
			request.y(schemeString);
		}//SetAuthScheme

		internal string GetAuthSchemeName(int value)
		{
			// Codes 0 to 7 map to scheme names, and GetAuthSchemeIndex reverses the mapping
			// without regard to case. Any other value throws a SoapException with code 0.
			switch (value)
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
					throw new SoapException("The AuthScheme value '"+ value +"' is invalid.");
			}
		}//GetAuthSchemeName

		internal int GetAuthSchemeIndex()
		{
			string schemeString=request.T();
			if (AttributeMatcher.EqualsIgnoreCase(schemeString, "BASIC"))
				return 0;
			if (AttributeMatcher.EqualsIgnoreCase(schemeString, "DIGEST"))
				return 1;
			if (AttributeMatcher.EqualsIgnoreCase(schemeString, "PROPRIETARY"))
				return 2;
			if (AttributeMatcher.EqualsIgnoreCase(schemeString, "NONE"))
				return 3;
			if (AttributeMatcher.EqualsIgnoreCase(schemeString, "NTLM"))
				return 4;
			if (AttributeMatcher.EqualsIgnoreCase(schemeString, "NEGOTIATE"))
				return 5;
			if (AttributeMatcher.EqualsIgnoreCase(schemeString, "FORM_BASED"))
				return 6;
			if (AttributeMatcher.EqualsIgnoreCase(schemeString, "SPONLINE"))
				return 7;
			throw new SoapException("The AuthScheme value '"+ schemeString +"' is invalid.");
		}//GetAuthSchemeIndex

		internal void SetUserName(string d1)
		{ 
			request.SetUser(d1);
		}//SetUserName

		internal void SetPassword(string p1)
		{
			request.SetPassword(p1);
		}//SetPassword

		internal void SetDomain(string d1)
		{
			request.SetUrl(d1);
		}//SetDomain

		internal string GetEndpoint()
		{ 
			return request.h();
		}//GetEndpoint

		internal void SetContentType(string c)
		{
			request.SetContentType(c);
		}//SetContentType

		protected internal void SendBytes(byte[] m)
		{
			// A null message is sent as an empty body. A ParseException from sending is swallowed,
			// so ExecutePost still goes on to run the request.
			if (m==null) m = EmptyBytes;
			try 
			{
				connection.T(m);
			} 
			catch (ParseException ignoree) 
			{}
		}//SendBytes

		protected internal string ReadResponseText()
		{
			return connection.GetResponseText();
		}//ReadResponseText

		protected internal void SetInnerHandler(object o)
		{
			if (o is FileSource)
				innerHandler = ((FileSource)o);
		}//SetInnerHandler

		/// <summary>
		/// The inner handler takes priority; this object serves when none was set.
		/// </summary>
		protected internal FileSource GetHandler()
		{
			if (innerHandler != null) return innerHandler;
			return this;
		}//GetHandler

		public void SetHttpMethod(int protocol)
		{
			// 1 selects GET, 2 selects POST, and any other value does nothing.
			if (protocol == 1)
				ExecuteMethod("get");
			else if (protocol == 2)
				ExecuteMethod("post");
		}//SetHttpMethod

		public string GetRawResponse()
		{
			return connection.y();
		}//GetRawResponse

		protected internal void ExecutePost()
		{
			// The connection is created only when missing. The envelope is written before the
			// request runs, and ParseExceptions from the run go to HandleFault.
			if (connection == null)
    			connection = new HttpCall(request);
					BuildEnvelope();
					try
					{
						ExecuteMethod("post");
					}
					catch (ParseException e)
					{
						HandleFault(e);
					}
		}//ExecutePost

		public void HandleFault(ParseException e)
		{
			// Only an empty message or "SuccessWithError" triggers the lookup; other exceptions
			// are rethrown unchanged. When the ErrorDetails built from the buffered response yield
			// non-empty text, that text becomes a new ParseException with newlines removed. When
			// the text is empty, "SuccessWithError" returns quietly and an empty message is
			// rethrown.
			if (AttributeMatcher.IsNullOrEmpty(AttributeMatcher.GetMessage(e)) || AttributeMatcher.EqualsIgnoreCase("SuccessWithError",AttributeMatcher.GetMessage(e)))
			{
				ErrorDetails soapfe = new ErrorDetails(request.h(),request);
				soapfe.x(true);
				soapfe.D(AttributeMatcher.fA(responseBuffer.GetAsciiString()));
				string testc = soapfe.D();
				if (AttributeMatcher.IsNullOrEmpty(testc))
				{
					if (AttributeMatcher.EqualsIgnoreCase("SuccessWithError",AttributeMatcher.GetMessage(e)))
						return;
					else
						throw e;
				}
				else
					throw new ParseException(soapfe.C(), AttributeMatcher.Replace(testc, "\n", ""));
			}
			throw e;
		}//HandleFault

		protected internal void Reset()
		{
			// This object is cast to SharePointOnlineConnection, so any other runtime type throws
			// InvalidCastException, which is not caught here. ParseExceptions from either step are
			// wrapped with an "Unexpected Http error" message and passed to ActionHelper.f. The
			// parameter list is emptied at the end.
			try
			{
				ActionHelper.D(context, (SharePointOnlineConnection)this);
			}
			catch(ParseException e)
			{
				ActionHelper.f(context, new ParseException("ExecuteRequest","Unexpected Http error: " + AttributeMatcher.GetMessage(e)));
			}
			try
			{
    			connection = new HttpCall(request);
			}
			catch(ParseException e)
			{
				ActionHelper.f(context, new ParseException("ExecuteRequest","Unexpected Http error: " + AttributeMatcher.GetMessage(e)));
			}
			SetParamCount(0);
		}//Reset

		private void ExecuteMethod(string type)
		{
			// Download operations are recognised from the operationName input so that OnPair can
			// flag a failed download.
			isDownload = AttributeMatcher.EqualsIgnoreCase(this.context.GetInput("operationName"),"spsDownloadDocument") || AttributeMatcher.EqualsIgnoreCase(this.context.GetInput("operationName"),"spsDownloadAttachment");
			// Per-call state is rebuilt before the connection is used: attachments, decoder, body
			// writer and response buffer.
			attachments = new ItemList<JsonNodeBuilder>();
			svStreamWriter = new StreamingDecoder(request.GetCharset(), this);
			connection.f(this.GetHandler());
			bodyWriter = CreateWriter(false);
			responseBuffer = new ByteBuilder();
			connection.y(type);
			try
			{
			// After the call, when no error is pending and a local file name is set, the buffered
			// response goes to DownloadOutputStreamToFile. When AttributeMatcher.U gives an empty
			// result for the name, the name is rebuilt from the localfile and remotefile inputs.
			if (pendingError == null && !AttributeMatcher.IsNullOrEmpty(svLocalFileName))
			{
				if (AttributeMatcher.IsNullOrEmpty(AttributeMatcher.U(svLocalFileName)))
					svLocalFileName = AttributeMatcher.h(context.GetInput("localfile"), AttributeMatcher.D(context.GetInput("remotefile")));
				DownloadOutputStreamToFile(svLocalFileName);
			}
			}
			catch(IOException e)
			{
				pendingError = e;
			}
			// Both flags return to their defaults before any pending error is raised.
			shouldParseResponse = true;
			aggregateResults = false;
			if (pendingError!=null)
				throw new ParseException("400", AttributeMatcher.GetMessage(pendingError));
		}//ExecuteMethod

		public void ReceiveResponse(string d_i, HttpCall o, HttpRequest stream)
		{
			// Same preparation as ExecuteMethod, except that the writer always reports to this
			// object.
			attachments = new ItemList<JsonNodeBuilder>();
			svStreamWriter = new StreamingDecoder(stream.GetCharset(), this);
			o.f(GetHandler());
			bodyWriter = CreateWriter(true);
			responseBuffer = new ByteBuilder();
			o.y(d_i);
			shouldParseResponse = true;
			if (pendingError!=null)
				throw new ParseException("400", AttributeMatcher.GetMessage(pendingError));
			// check for soap faults
			if ((o.Z()== 200 && AttributeMatcher.Ia(responseBuffer.GetAsciiString(), "invalid", true)) || AttributeMatcher.Ia(responseBuffer.GetAsciiString(), "error", true))
			{
				HandleFault(new ParseException("200", "SuccessWithError"));
			}
		}//ReceiveResponse

		public HttpRequest CreateRequest()
		{
			HttpRequest soap = new HttpRequest();
			// The request is configured from the context input and logger, given the content type
			// chosen by GetContentType, and told where fault codes and messages live.
			soap.D(context.GetInput(), DataTypeConverter.GetLogger(this.context));
			soap.SetContentType(GetContentType());
			soap.AddErrorPaths(GetFaultCodeAndMessagePath());
			return soap;
		}//CreateRequest

		public void SetContext(ConnectionContext d1)
		{
			this.context = d1;
		}//SetContext

		public ConnectionContext GetContext()
		{
			return context;
		}//GetContext

		public void SetHttpRequest(HttpRequest d1)
		{
			request = d1;
		}//SetHttpRequest

		public void ResetState()
		{
			if (connection != null)
				connection.D();
		}//ResetState

		public void Dispose()
		{
			if (connection != null)
				connection.Close();
		}//Dispose

		public void SetSslVersion (int aNetworkState)
		{
		} // SetSslVersion

		public void AddRequestHeader(string p_s, string d_s)
		{
			request.AddHeader(p_s,d_s);
		}//AddRequestHeader

		public int GetHttpStatusCode()
		{
			return request.GetLastStatus();
		}//GetHttpStatusCode

		internal void SetStatusValue(int d1)
		{
			request.SetRedirectMode(d1);
		}//SetStatusValue

		public virtual void SetTimeoutSeconds(int d1)
		{
			request.SetTimeout(d1);
		}//SetTimeoutSeconds

		public int GetTimeoutSeconds()
		{
			return request.GetTimeout();
		}//GetTimeoutSeconds

		public void SetRequestStream(ByteSource2 d1)
		{
			requestStream = d1;
		}//SetRequestStream

		public ByteSource2 GetRequestStreamValue()
		{
			return requestStream;
		}//GetRequestStreamValue

		public void SetKeepAlive(bool d1)
		{
			request.SetKeepAlive(d1);
		}//SetKeepAlive

		public void SetProxy(string d1)
		{
			request.U(d1);
		}//SetProxy

		public void SetRequestBody(ByteSource2 d1)
		{
			request.e(d1);
		}//SetRequestBody

		public void SetResponseStream(ByteSource2 d1)
		{
			responseStream = d1;
		}//SetResponseStream

		public ByteSource2 GetResponseStreamValue()
		{
			return responseStream;
		}//GetResponseStreamValue

		public void SetParseResponse(bool d1)
		{
			shouldParseResponse = d1;
		}//SetParseResponse
		
		/// <summary>
		/// The request's own download file is cleared, so saving happens in ExecuteMethod from the
		/// response buffer.
		/// </summary>
		public void SetLocalFilePath(string t)
		{
			request.SetDownloadFile("");
			svLocalFileName = t;
		}//SetLocalFilePath
		
		public void SetResponseSink(ByteSource2 d1)
		{
			request.SetOutputStream(d1);
		}//SetResponseSink

		public void SetSoapVersion(int aUseSoap11Or12)
		{
			version = aUseSoap11Or12;
		}//SetSoapVersion
		
		public string GetEnvelopeNamespace()
		{
			// The namespace follows GetParamCount: 1 selects the SOAP 1.2 envelope namespace, and
			// any other value selects SOAP 1.1.
			int pver = GetParamCount();
			if (pver == 1)
				return "http://www.w3.org/2003/05/soap-envelope";
			else
				return "http://schemas.xmlsoap.org/soap/envelope/";
		}//GetEnvelopeNamespace

		public string GetContentType()
		{
			// With 1, the SOAP 1.2 media type carries the current action, so action "U#GetList"
			// appears as action="U#GetList"; otherwise text/xml is used.
			int pver = GetParamCount();
			if (pver == 1)
				return "application/soap+xml; action=\"" + soap_action + "\";charset=UTF-8";
			else
				return "text/xml;charset=UTF-8";
		}//GetContentType

		/// <summary>
		/// Always escapes &lt;, &gt; and &amp;, and escapes double quotes only when useQuotes is
		/// set, so "a&lt;b" becomes "a&amp;lt;b". Other characters, whitespace included, pass
		/// through unchanged.
		/// </summary>
		private static string Escape(string d1, bool useQuotes)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < d1.Length; i++)
			{
				char c=d1[i];
				switch (c)
				{
					case '\t':
					case '\n':
					case '\r':
					case ' ':
						sb.Append(c);
						break;
					case '<':
						sb.Append("&lt;");
						break;
					case '>':
						sb.Append("&gt;");
						break;
					case '&':
						sb.Append("&amp;");
						break;
					case '"':
						if (useQuotes)
							sb.Append("&quot;");
						else 
							sb.Append(c);
						break;
					default:
						sb.Append(c);
						break;
				}   //switch
			}   //for
			return sb.ToString();
		}//Escape

		/// <summary>
		/// The prefix is fixed as SOAP-ENV whichever namespace applies.
		/// </summary>
		private string GetSoapPrefix()
		{
			string env = GetEnvelopeNamespace();
			return "SOAP-ENV";
		}//GetSoapPrefix

		protected internal void AddTypedParameter(string name, string datatype, string value)
		{
			AddParameterEntry(new SoapParameter(name,value,datatype));
		}//AddTypedParameter

		protected internal void BuildEnvelope()
		{	
      		// Method name and URI are both required, failing with codes 171 and 172. The content
      		// type is set here only when GetEndpoint returns null or empty.
      		if (soap_methodName.Length == 0)
				throw new SoapException(171,"No method name. Please specify a valid MethodName.");
        	if (this.soap_methodUri.Length == 0)
				throw new SoapException(172,"No method URI. Please specify a valid MethodURI.");
			 if (AttributeMatcher.IsNullOrEmpty(GetEndpoint()))
         		this.SetContentType(this.GetContentType());

			string soap_prefix = this.GetSoapPrefix();
			string soap_env = this.GetEnvelopeNamespace();

			ByteBuffer2 outstream = new ByteBuffer2();
			outstream.SetEncoding("UTF-8");
				
			// start packet
			outstream.AppendText("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
				
			// begin envelope
			outstream.AppendText("<" + soap_prefix  + ":Envelope xmlns:" + soap_prefix + "=\""+ soap_env + "\"");

			// Written as SOAP-ENV:encodingStyle by default, since the prefix field starts as
			// "encodingStyle".
			if (this.soap_encodingStyle.Length  > 0)
				outstream.AppendText(" " + soap_prefix + ":" + this.soap_methodEncStylePrefix +"=\"" + soap_encodingStyle + "\"");

			// close soap envelope
			outstream.AppendText(">");

			// A header section is written only when header text is present.
			if (soap_header.Length > 0)
				outstream.AppendText("<" + soap_prefix + ":Header>" + this.soap_header + "</" + soap_prefix + ":Header>");

			// Start soap body
			outstream.AppendText("<" + soap_prefix + ":Body>");

			// Start the method with parameters
			outstream.AppendText("<");
			// Add method prefix
			if (this.soap_methodPrefix.Length > 0)
				outstream.AppendText(this.soap_methodPrefix + ":");
			outstream.AppendText(soap_methodName );
			
			// Add method ns uri
			if (this.soap_methodUri.Length > 0)
			{
				outstream.AppendText(" xmlns");
				if(this.soap_methodPrefix.Length > 0)
					outstream.AppendText(":" + this.soap_methodPrefix);
				outstream.AppendText("=\"" + this.soap_methodUri + "\"");
			}

			// Extra method attributes are separated by a space unless they already begin with one.
			if ((this.soap_methodAttrs != null) && (this.soap_methodAttrs.Length > 0))
			{
				if (!this.soap_methodAttrs.StartsWith(" "))
					outstream.AppendText(" ");
				outstream.AppendText(soap_methodAttrs);
			}
			outstream.AppendText(">");

			// add params
			for (int i = 0; i < this.soap_methodParams.o(); i++)
			{
				SoapParameter pnode = (SoapParameter)this.soap_methodParams.o(i);
				if (pnode != null)
				{
					string pn = pnode.h();
					if (pn == null)pn="";
					string pa = pnode.b();
					// Parameter attributes are escaped, quotes included, only when version is 1.
					if (pa == null)
						pa = "";
					else if (pa.Length > 0)
					{
						if (this.version == 1)
							pa = Escape(pa,true);
						pa = " " + pa;
					}
					outstream.AppendText("<" + pn + pa + ">");
					int pnlength = pnode.f();
					// An empty value writes nothing, version 0 writes the escaped string, and any
					// other version copies the raw bytes unescaped.
					if (pnlength == 0)
					{
						outstream.AppendText("");
					}
					else if (this.version == 0)
					{
						string buf = pnode.L();
						buf = Escape(buf, false);
						outstream.AppendText(buf);
					}
					else
					{
						int soffset = 0;
						int nleft = pnlength;
						while (nleft > 0)
						{
							// Bytes are copied in pieces of at most 64 KB, so a 150,000-byte value
							// goes as 65,536, 65,536 and 18,928 bytes. The second argument is the
							// piece length.
							int end = nleft > 64 * 1024 ? 64 * 1024 : nleft;
							outstream.AppendBytes(pnode.p(soffset, end));
							nleft -= end;
							soffset += end;
						}
					}
					outstream.AppendText("</" + pn + ">");
				}
			}

			// Resume method
			if (this.soap_methodPrefix.Length > 0)
				outstream.AppendText("</" + this.soap_methodPrefix + ":");
			else
				outstream.AppendText("</");
			// Body and envelope
			outstream.AppendText(this.soap_methodName + "></" + soap_prefix + ":Body>");
			outstream.AppendText("</" + soap_prefix + ":Envelope>");
			// The envelope goes out through SendBytes, so a ParseException while sending does not
			// stop ExecutePost.
			this.SendBytes(outstream.ToArray());
		}//BuildEnvelope
		
		/// <summary>
		/// Without attachment tracking, the current record is pushed to the context. With tracking,
		/// the output is copied into a new tabular input and kept in attachments, which is emptied
		/// at the start of each call.
		/// </summary>
		public void jjP(ConnectionContext d1)
		{
			if (!this.tracking_l)
			{
				d1.PushRecord();
			}
			else
			{
				JsonNodeBuilder dataChanges = d1.CreateInput();
				dataChanges.SetTabular(true);
				AttributeMatcher.CopyAttributes(d1.GetOutput(), dataChanges, false);
				attachments.Add(dataChanges);
			}
		}//jjP

		public void WriteChars(char[] c, int idxStart, int l)
		{
			if (bodyWriter != null)
				bodyWriter.Write(c, idxStart, l);
		}//WriteChars

		public void OnElementStart(int d1, string tag)
		{
		}//OnElementStart

		public void OnElementEnd(string codeBase, int depth, string d2)
		{
		}//OnElementEnd

		public void OnAttributeStart(int depth, string tag)
		{
		}//OnAttributeStart

		public void OnIndex(int depth)
		{
		}//OnIndex

		public void OnElementNamed(int depth, string tag)
		{
		}//OnElementNamed

		public void OnPair(string t, string v)
		{
			// During downloads, a sharepointerror pair with value 0 marks the download as failed;
			// int.Parse throws on text that is not a number.
			if (isDownload && AttributeMatcher.EqualsIgnoreCase(t,"sharepointerror")&&int.Parse(v)==0) {
				pendingError = new SoapException("Unable to download the document.");
			}
		}//OnPair

		public void WriteBlobIndex(int depth, string d1, string d2)
		{
		}//WriteBlobIndex

		public void OnNullValue(string name, bool[] mixed)
		{
		}//OnNullValue

		public void OnEntity(string d2, string name, string chardata, string d3, string d4, bool mixed)
		{
		}//OnEntity

		public void WriteBytes(byte[] d1, string d2, string d3, string d4, bool[] spare)
		{
			try
			{
				// The validator's result replaces spare[0]; any exception leaves spare[0]
				// unchanged.
				spare[0] = CertificateValidator.ValidateConnectionCertificate(this.context, d1,spare[0]);
			}
			catch(Exception e)
			{
			}
		}//WriteBytes

		public void OnComment(string d1)
		{
		}//OnComment

		public void OnSectionStart(int d1)
		{
		}//OnSectionStart

		public void OnNamedIndex(string d1, int depth, string d2)
		{
		}//OnNamedIndex

		public void OnChunk(int aElementType, long aDataLength, int aTotalCopied, byte[] d2)
		{
		  // Only element type 1 is handled. With parsing on, bytes go to the decoder and are also
		  // buffered while the buffer holds at most 4096 bytes, so it can exceed that by one
		  // chunk: with 3000-byte chunks the first two are kept, reaching 6000. With parsing off,
		  // every byte is buffered. Exceptions are stored in pendingError.
		  if (aElementType == 1)
		  {
			try
			{
				if (shouldParseResponse)
				{
					svStreamWriter.Write(d2, 0, d2.Length);
					if (responseBuffer.GetLength() <= 4096)
						responseBuffer.AppendRange(d2, 0, d2.Length);
				}
				else
					responseBuffer.AppendRange(d2, 0, d2.Length);
			}
			catch (Exception e)
			{
				pendingError = e;
			}
		  }
		}//OnChunk

		public void AddPath(string d1)
		{
			// Null or empty paths are ignored.
			if (!AttributeMatcher.IsNullOrEmpty(d1)){this.pathList.Add(d1);}
		}//AddPath

		public void ClearPaths()
		{
			pathList.Clear();
		}//ClearPaths

		public void SetFallbackSink(ResultReceiver d1)
		{
			fallbackSink = d1;
		}//SetFallbackSink

		public void AddHttpHeader(string name, string value)
		{
			httpHeaders.J(name, value);
		}//AddHttpHeader

		public void SetAttachmentsEnabled(bool d1)
		{
			tracking_l = d1;
		}//SetAttachmentsEnabled

		private ValueMap<string, string[]> GetFaultCodeAndMessagePath()
		{
			ValueMap<string, string[]> sParse = new ValueMap<string, string[]>();
			// Fault code and message locations cover the SOAP 1.1 and 1.2 fault layouts and the
			// results of list and list-item updates.
			sParse.MI("errorcodepath",new string[]{"/Envelope/Body/Fault/Detail/errorcode",
			"/Envelope/Body/Fault/detail/errorcode",
			"/Envelope/Body/UpdateListResponse/UpdateListResult/Results/NewFields/Method/errorcode",
			"/Envelope/Body/UpdateListItemsResponse/UpdateListItemsResult/Results/Result/ErrorCode"});
			sParse.MI("errormessagepath",new string[]{
			"/Envelope/Body/Fault/Code/Value",
			"/Envelope/Body/Fault/faultcode",
			"/Envelope/Body/Fault/Reason/Text",
			"/Envelope/Body/Fault/faultstring",
			"/Envelope/Body/Fault/Role",
			"/Envelope/Body/Fault/faultactor",
			"/Envelope/Body/Fault/Detail/error/internalerror/text",
			"/Envelope/Body/Fault/Detail/errorstring",
			"/Envelope/Body/Fault/detail/errorstring",
			"/Envelope/Body/Fault/detail/[1]/errorstring",
			"/Envelope/Body/UpdateListResponse/UpdateListResult/Results/NewFields/Method/errortext",
			"/Envelope/Body/UpdateListItemsResponse/UpdateListItemsResult/Results/Result/ErrorText"
			});
			return sParse;
		}//GetFaultCodeAndMessagePath

		private void DownloadOutputStreamToFile(string fileName)
		{
  			// The whole response buffer is passed, which with parsing on holds only about the
  			// first 4 KB of the response.
  			FileSaver.T(this.context, responseBuffer.ToArray(), fileName, 2);
	  }//DownloadOutputStreamToFile

		/// <summary>
		/// Shared empty array sent in place of a null message.
		/// </summary>
		public static byte[] EmptyBytes=new byte[0];
	}//SoapRequest
}
