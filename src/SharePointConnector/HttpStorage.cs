/*
 * Treats a plain HTTP or HTTPS URL as storage. OpenStream sends one request with the configured
 * method and hands the response to the handler, ListChildren reports a single entry for the URL
 * itself, and DeleteNode sends DELETE and reports whether the status was a success; copy, move and
 * upload throw. SendRequest builds query string or body, signing and form fields from the
 * settings, then stores the new HttpCall in a field that Close and Release act on.
 */
namespace SharePointConnector
{
using System;
using EvdeFen.Sql;
	
	internal class HttpStorage : IDocumentEditor, IStorage
	{
		/// <summary>
		/// Last call made by SendRequest; null until the first request, so Close and Release check
		/// it before use.
		/// </summary>
		private HttpCall call;
		private readonly ConnectionSettings3 settings;
		private readonly ResponseHandler handler;
		
		public HttpStorage(ConnectionSettings3 settings, ResponseHandler handler)
		{
			this.settings = settings;
			this.handler = handler;
		}
		
		public void OpenStream(RequestDescriptor node)
		{
			// The method setting defaults to GET and is uppercased, so "post" is matched as "POST"
			// in SendRequest.
			SendRequest(settings.GetStringOrDefault("method", "GET").ToUpper(), node.GetUri());
		}
		
		public FilteredFileList ListChildren(RequestDescriptor node)
		{
			FilteredFileList list = ConnectionStringParser2.BuildFileFilter(settings);
			
			// The list holds one entry, the URI's relative path under the name "streamedtable",
			// because an HTTP URL has no browsable children.
			list.Add(new RequestDescriptor(settings.GetStorageType(), StoragePathHelper.GetRelativePath(node.GetUri()), "streamedtable", true));
			
			return list;
		}
		
		public bool DeleteNode(RequestDescriptor node)
		{
			try {
				SendRequest("DELETE", node.GetUri());
				
				// Any exception, including one thrown while building the request, is logged and
				// reported as false.
				return ConnectionStringParser2.IsSuccessStatusCode(call.Z());
			} catch (Exception e) {
				ConnectionStringParser2.LogException(settings.GetLogger(), e);
				return false;
			}
		}
		
		public void Close()
		{
			// The handler is aborted before the call, so no further data is delivered while the
			// call is being stopped.
			if (handler != null) {
				handler.Abort();
			}
			
			if (call != null) {
				call.D();
			}
		}
		
		public void CopyNode(RequestDescriptor source, RequestDescriptor target)
		{
			throw new ProviderException("The 'COPY' operation is not supported for this storage.");
		}
		
		public void MoveNode(RequestDescriptor source, RequestDescriptor target)
		{
			throw new ProviderException("The 'MOVE' operation is not supported for this storage.");
		}
		
		public void UploadNode(RequestDescriptor source, ByteSource2 content)
		{
			throw new ProviderException("The 'UPLOAD' operation is not supported for this storage.");
		}
		
		public void Release()
		{
			if (handler != null) {
				handler.Finish();
			}
			
			if (call != null) {
				call.o();
			}
		}
		
		public static StorageKind[] GetSupportedKinds()
		{
			return new StorageKind[] { StorageKind.Http, StorageKind.Https };
		}
		
		/// <summary>
		/// True when the request draws on something on local disk: an attachment, a local file, a
		/// cookie file, or a client or server certificate that AttributeMatcher.Z also accepts.
		/// </summary>
		private bool HasLocalReference(HttpRequest request)
		{
			if (! AttributeMatcher.IsNullOrEmpty(settings.GetProperty(""))) {
				return true;
			}
			
			if (! AttributeMatcher.IsNullOrEmpty(request.GetAttachment())) {
				return true;
			}
			
			if (! AttributeMatcher.IsNullOrEmpty(request.GetLocalFile())) {
				return true;
			}
			
			if ((!AttributeMatcher.IsNullOrEmpty(request.GetClientCert())) && (AttributeMatcher.Z(request.GetClientCert()))) {
				return true;
			}
			
			if ((!AttributeMatcher.IsNullOrEmpty(request.GetServerCert())) && (AttributeMatcher.Z(request.GetServerCert()))) {
				return true;
			}
			
			if (! AttributeMatcher.IsNullOrEmpty(request.GetCookieFile())) {
				return true;
			}
			
			return false;
		}
		
		private void SendRequest(string method, string url)
		{
			// Stays null for DELETE and for GET without data; the signing step below then signs an
			// empty body.
			string body = null;
			
			string contentType = settings.GetProperty("contenttype");
			
			string version = settings.GetStringOrDefault("version", "Disabled");
			string token = settings.GetProperty("token");
			
			string data = settings.GetProperty("data");
			
			bool encodePostData = AttributeMatcher.ToBoolean(settings.GetProperty("encodepostdata"), true);
			
			HttpRequest request = new HttpRequest(settings.GetProperties(), settings.GetLogger());
			request.SetTimeoutMillis(10000000);
			request.SetUrl(url);
			request.f(settings.GetStringOrDefault("accept", ""));
			request.AddErrorMessagePath(settings.GetIndexedProperty("errormsgxpath", 0));
			
			TextBuffer parameters = new TextBuffer();
			
			// Query parameters are only built when no "data" setting is given: customurlparams
			// goes in raw first, then each paramname/paramvalue pair, joined by "&". For
			// customurlparams "a=1" and names x, y this gives "a=1&x=…&y=…".
			if (AttributeMatcher.IsNullOrEmpty(data)) {
				if (! AttributeMatcher.IsNullOrEmpty(settings.GetProperty("customurlparams"))) {
					parameters.Append(settings.GetProperty("customurlparams"));
				}
				
				if (settings.GetPropertyCount("paramname") > 0) {
					int nameCount = settings.GetPropertyCount("paramname");
					int valueCount = settings.GetPropertyCount("paramvalue");
					
					// Names and values are paired by index, so unequal counts are rejected before
					// any request is sent.
					if (nameCount != valueCount) {
						throw new ProviderException("Mismatch between paramname and paramvalue parameters.");
					}
					
					for (int k = 0; k < nameCount; k++) {
						string name = settings.GetIndexedProperty("paramname", k);
						string value = settings.GetIndexedProperty("paramvalue", k);
						
						if (parameters.Length() > 0) {
							parameters.Append("&");
						}
						
						parameters.Append(name);
						parameters.Append("=");
						
						// Version "1.0" passes each value through DB; any other version, including
						// the default "Disabled", uses DS.
						if ((!AttributeMatcher.IsNullOrEmpty(version)) && (version.Equals("1.0"))) {
							parameters.Append(AttributeMatcher.DB(value));
						} else {
							parameters.Append(AttributeMatcher.DS(value));
						}
					}
				}
			}
			
			if (method.Equals("GET") || method.Equals("DELETE")) {
				if (parameters.Length() > 0) {
					if (url.IndexOf('?') > 0) {
						url = url + "&" + parameters.ToString();
					} else {
						url = url + "?" + parameters.ToString();
					}
				}
				
				request.SetUrl(url);
				
				// Data and URL parameters are exclusive: a GET with data sends that data as the
				// body and adds nothing to the URL.
				if (method.Equals("GET") && (! AttributeMatcher.IsNullOrEmpty(data))) {
					body = data;
				}
			} else if (method.Equals("POST") || method.Equals("PUT") || (method.Equals("PATCH"))) {
				if (AttributeMatcher.IsNullOrEmpty(contentType)) {
					contentType = "application/x-www-form-urlencoded";
				}
				
				if (! AttributeMatcher.IsNullOrEmpty(data)) {
					if (encodePostData && contentType.Equals("application/x-www-form-urlencoded")) {
						if ((! AttributeMatcher.IsNullOrEmpty(version)) && (version.Equals("1.0"))) {
							parameters.Append(AttributeMatcher.DB(data));
						} else {
							parameters.Append(AttributeMatcher.DS(data));
						}
					} else {
						parameters.Append(data);
					}
				}
				
				body = parameters.ToString();
			}
			
			request.SetContentType(contentType);
			
			bool signedWithOAuth = false;
			
			// Signing by OAuthFlowHelper happens only for version "1.0" or "2.0" with a non-empty
			// token; sign_method defaults to "HMAC-SHA1".
			if (! AttributeMatcher.IsNullOrEmpty(version)) {
				if ((version.Equals("1.0")) || (version.Equals("2.0"))) {
					if (! AttributeMatcher.IsNullOrEmpty(token)) {
						CodeChallengeSource signer = CodeChallengeSource.OZ(settings.GetContext());
						
						signer.dZ(contentType);
						signer.dp(AttributeMatcher.Coalesce(settings.GetProperty("sign_method"), "HMAC-SHA1"));
						signer.dZ(contentType);
						
						if (parameters.Length() > 0) {
							signer.dh(body);
						}
						
						request.s(OAuthFlowHelper.y(signer, method, url));
						
						signedWithOAuth = true;
					}
				}
			}
			
			// Key-based signing is the fallback: it runs only when OAuth did not sign and both
			// AccessKey and SecretKey are set, with "" standing in for a null body.
			if ((! signedWithOAuth) && !AttributeMatcher.IsNullOrEmpty(settings.GetProperty("AccessKey")) && !AttributeMatcher.IsNullOrEmpty(settings.GetProperty("SecretKey"))) {
				if (body != null) {
					AwsRegionMapper.SignRequest(request, settings.GetProperty("AccessKey"), settings.GetProperty("SecretKey"), url, method, body);
				} else {
					AwsRegionMapper.SignRequest(request, settings.GetProperty("AccessKey"), settings.GetProperty("SecretKey"), url, method, "");
				}
			}
			
			if ((! AttributeMatcher.IsNullOrEmpty(body)) && (body.StartsWith("file://")) || HasLocalReference(request)) {
				settings.GetConnection().f(LogLevel.F, "ReadFromLocalFile");
			}
			
			// Each request replaces the stored call, and the handler is attached before anything
			// is sent.
			call = new HttpCall(request);
			call.f(handler);
			
			// A non-empty body wins; form variables are sent only when there is no body,
			// request.a() is "multipartformdata" and at least one formvarname is set, with names
			// and values paired by index.
			if (! AttributeMatcher.IsNullOrEmpty(body)) {
				call.n(body);
			} else if ((request.a() != null) && request.a().Equals("multipartformdata") && (settings.GetPropertyCount("formvarname") > 0)) {
				int nameCount = settings.GetPropertyCount("formvarname");
				int valueCount = settings.GetPropertyCount("formvarvalue");
				
				if (nameCount != valueCount) {
					throw new ProviderException("Mismatch between formvarname and formvarvalue parameters.");
				}
				
				for (int k = 0; k < nameCount; k++) {
					string name = settings.GetIndexedProperty("formvarname", k);
					string value = settings.GetIndexedProperty("formvarvalue", k);
					
					call.D(name, value);
				}
			}
			
			call.y(method);
		}
		
	}
	
}
