/*
 * Reads and lists objects in one bucket, with the region, keys and bucket name taken from the
 * settings when the instance is built. The auth scheme is resolved in the constructor, so a
 * missing region, token or key fails at construction. OpenStream requests one object and feeds the
 * response to the handler; ListChildren pages through the bucket under the node's prefix, using
 * continuation tokens collected by ObjectListCollector. Delete, copy, move and upload throw.
 */
namespace SharePointConnector
{
	using System;
	
	internal sealed partial class S3Storage : IDocumentEditor, IStorage
	{
		private HttpCall call;
		private readonly ConnectionSettings3 settings;
		private readonly ResponseHandler handler;
		private readonly string region;
		private readonly string accessKey;
		private readonly string secretKey;
		private readonly string evn;
		private readonly ConnectionContext context;
		private readonly string bucketName;
		private readonly AuthScheme authScheme;
		
		internal S3Storage(ConnectionSettings3 settings, ResponseHandler handler)
		{
			this.handler = handler;
			
			this.settings = settings;
			context = settings.GetContext();
			accessKey = this.settings.GetConnectionProperty("AccessKey");
			secretKey = this.settings.GetConnectionProperty("SecretKey");
			region = this.settings.GetConnectionProperty("Region");
			bucketName = this.settings.GetPathPart("BucketName");
			authScheme = ResolveAuthScheme();
		}
		
		public static StorageKind[] GetSupportedKinds()
		{
			return new StorageKind[] { StorageKind.IBMOBJECTSTORAGE };
		}
		
		public void OpenStream(RequestDescriptor node)
		{
			string url = RegionEndpointResolver.BuildEndpointUrl(region, bucketName, node.GetUri(), "");
			
			SendRequest(authScheme, url, handler);
		}
		
		public FilteredFileList ListChildren(RequestDescriptor node)
		{
			JsonNodeBuilder properties = context.CreateInput();
			
			AttributeMatcher.CopyAttributes(settings.GetProperties(), properties, false);
			
			ObjectListCollector collector = new ObjectListCollector(ConnectionStringParser2.BuildFileFilter(settings));
			
			string prefix = node.GetUri();
			// The prefix gets a trailing "/" so that "logs" matches "logs/a.csv" but not
			// "logs2/a.csv"; an empty URI lists the whole bucket.
			bool hasPrefix = ! AttributeMatcher.IsNullOrEmpty(prefix);
			
			if ((hasPrefix) && (! prefix.EndsWith("/"))) {
				prefix += "/";
			}
			
			string continuationToken = null;
			
			// At least one page is always requested; the loop repeats while the collector reports
			// a continuation token.
			do {
				ItemList<NameValuePair2> query = new ItemList<NameValuePair2>();
				
				query.Add(new NameValuePair2("list-type", "2"));
				
				if (hasPrefix) {
					query.Add(new NameValuePair2("prefix", prefix));
				}
				
				if (! AttributeMatcher.IsNullOrEmpty(continuationToken)) {
					query.Add(new NameValuePair2("continuation-token", continuationToken));
				}
				
				string url = RegionEndpointResolver.BuildEndpointUrl(region, bucketName, "", DataTypeConverter.T(query, true));
				
				properties.cB("url", url);
				properties.cB("disablePageProvider", "true");
				
				// Under HMAC the credentials and region are put into the properties for each page;
				// under OAuth nothing is added here.
				if (authScheme.Equals(AuthScheme.Hmac)) {
					properties.cB("AccessKey", accessKey);
					properties.cB("SecretKey", secretKey);
					properties.cB("Region", region);
				}
				
				context.ExecuteCommand(new ListBucketObjectsAction(), properties, collector);
				
				continuationToken = collector.GetNextToken();
			} while (! AttributeMatcher.IsNullOrEmpty(continuationToken));
			
			return collector.GetResults();
		}
		
		public void Close()
		{
			if (handler != null) {
				handler.Abort();
			}
			
			if (call != null) {
				call.D();
			}
		}
		
		public bool DeleteNode(RequestDescriptor node)
		{
			throw new ProviderException("The 'DELETE' operation is not supported for this storage.");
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
		
		private void SendRequest(AuthScheme scheme, string url, ResponseHandler responseHandler)
		{
			HttpRequest request = new HttpRequest(settings.GetProperties(), settings.GetLogger());
			request.f("application/json");
			
			ValueMap<string, string[]> errorPaths = new ValueMap<string, string[]>();
			errorPaths.MI("errormessagepath", new string[] { "/json/message" });
			errorPaths.MI("errorcodepath", new string[] { "/json/code" });
			request.AddErrorPaths(errorPaths);
			
			request.SetUrl(url);
			
			// HMAC signs the request with the keys and region; OAuth adds the bearer token.
			if (scheme.Equals(AuthScheme.Hmac)) {
				RegionEndpointResolver.SignRequest(request, url, accessKey, secretKey, region);
			} else if (scheme.Equals(AuthScheme.OAuth)) {
				request.s("Bearer " + settings.GetProperty("token"));
			}
			
			call = new HttpCall(request);
			
			// call.o() runs in the finally block even when sending throws.
			try {
				if (responseHandler != null) {
					call.f(responseHandler);
				}
				
				call.L();
			} finally {
				call.o();
			}
		}
		
		/// <summary>
		/// Checks run in order: a region is required first, then "OAUTH" (any case) needs a token
		/// and "HMAC" needs both keys; any other or missing authscheme throws.
		/// </summary>
		private AuthScheme ResolveAuthScheme()
		{
			if (AttributeMatcher.IsNullOrEmpty(region)) {
				throw new ParseException("500", "A region could not be resolved for this bucket.");
			}
			
			if (AttributeMatcher.EqualsIgnoreCase(settings.GetConnectionProperty("authscheme"), "OAUTH")) {
				if (AttributeMatcher.IsNullOrEmpty(settings.GetProperty("token"))) {
					throw new ParseException("500", "Access Token is null.");
				}
				
				return AuthScheme.OAuth;
			}
			
			if (AttributeMatcher.EqualsIgnoreCase(settings.GetConnectionProperty("authscheme"), "HMAC")) {
				if (AttributeMatcher.IsNullOrEmpty(accessKey)) {
					throw DynamoDbErrorMessages.CreateException("500", "An Access Key must be specified.", System.Array.Empty<object>());
				}
				
				if (AttributeMatcher.IsNullOrEmpty(secretKey)) {
					throw DynamoDbErrorMessages.CreateException("500", "A Secret Key must be specified.", System.Array.Empty<object>());
				}
				
				return AuthScheme.Hmac;
			}
			
			throw new ParseException("500", "Please select an auth scheme in order to authenticate. Check documentation for more info.");
		}
		
		private sealed class ObjectListCollector : IConnectionCommand
		{
			private readonly FilteredFileList files;
			private string nextToken;
			
			public ObjectListCollector(FilteredFileList files)
			{
				this.files = files;
			}
			
			public void ReceiveRow(JsonNodeBuilder entry)
			{
				// An unparseable or missing date leaves the time at -1.
				long modificationTime = -1L;
				
				try {
					modificationTime = DateTimeValue2.G(entry.jlu("lastmodified")).jv();
				} catch (Exception) {}
				
				string key = entry.jlu("key");
				
				// The name is the text after the last "/": "logs/a/b.csv" gives "b.csv"; a key
				// without a slash is its own name.
				string fileName = (key.LastIndexOf("/") != -1) ? StringHelper.Substring(key, key.LastIndexOf("/") + 1) : key;
				
				RequestDescriptor file = new RequestDescriptor(StorageKind.AmazonS3, key, fileName, true, modificationTime);
				// Overwritten by every row, so the last row of a page decides the token.
				nextToken = entry.jlu("rows@next");
				
				files.Add(file);
			}
			
			public FilteredFileList GetResults()
			{
				return files;
			}
			
			/// <summary>
			/// Clearing the token after reading means a page with no rows ends the paging loop.
			/// </summary>
			public string GetNextToken()
			{
				string token = nextToken;
				nextToken = null;
				return token;
			}
		}
		
	}
	
}
