/*
 * Stores and reads objects in one Google Cloud Storage bucket, named by the BucketName path part,
 * through the Cloud Storage JSON API. Each request here is built with "Bearer " plus the token
 * property and, for writes and listings, the ProjectId property. Listing calls FetchPage page by
 * page, and ObjectListCollector turns each returned item into a RequestDescriptor; copying goes
 * through RewriteObject, which repeats the rewrite call until the service reports it is done. The
 * httpCall field keeps the most recent call, so Close and Release act on that call and on the
 * shared response handler. Moving is rejected.
 */
using SharePointConnector;

namespace SharePointConnector {
	internal class GoogleCloudStorage : IDocumentEditor, IStorage {
		private readonly ConnectionSettings3 settings;
		private readonly ResponseHandler responseHandler;
		private readonly string bucketName;
		/// <summary>
		/// Replaced by each OpenStream, DeleteNode and RewriteObject call; FetchPage builds its own
		/// call and leaves this field alone, so Close and Release reach only the most recent of the
		/// former.
		/// </summary>
		private HttpCall httpCall;
		public GoogleCloudStorage(ConnectionSettings3 connectionSettings, ResponseHandler handler) {
			settings = connectionSettings;
			responseHandler = handler;
			bucketName = connectionSettings.GetPathPart("BucketName");
			AttributeMatcher.JT(settings.GetProperties(), new string[] { "/json/error/message" }, new string[] { "/json/error/code" });
		}
		public void OpenStream(RequestDescriptor node) {
			// The object name is the node's URI within the bucket, and alt=media asks the API for
			// the object's content rather than its metadata.
			string url = "https://storage.googleapis.com/storage/v1/b/" + AttributeMatcher.DB(bucketName) + "/o/" + AttributeMatcher.DB(node.GetUri()) + "?alt=media";
			HttpRequest request = new HttpRequest(settings.GetProperties(), settings.GetLogger());
			httpCall = new HttpCall(request);
			request.s("Bearer " + settings.GetProperty("token"));
			request.SetTimeoutMillis(10000000);
			request.SetUrl(url);
			// Nothing is returned: the response handler given at construction is handed to the
			// call, and that same handler is what Close aborts and Release finishes.
			httpCall.f(responseHandler);
			httpCall.L();
		}
		public FilteredFileList ListChildren(RequestDescriptor node) {
			string path = node.GetUri();
			// A trailing slash makes the prefix select only keys inside the folder: "docs" becomes
			// "docs/", so "docs2/a.txt" is not listed. An empty URI stays empty, no prefix
			// parameter is sent, and the whole bucket is listed.
			if (path.Length > 0 && !path.EndsWith("/")) {
				path += "/";
			}
			string prefix = path;
			GoogleCloudStorage.ObjectListCollector collector = new GoogleCloudStorage.ObjectListCollector(settings);
			string pageToken = null;
			// pageToken starts null, so the first request has no pageToken parameter; the loop
			// ends when a page returns no token or an empty one.
			do {
				ItemList<NameValuePair2> parameters = new ItemList<NameValuePair2>();
				parameters.Add(new NameValuePair2("prettyPrint", "false"));
				parameters.Add(new NameValuePair2("fields", "items(name,updated,timeCreated),nextPageToken"));
				parameters.Add(new NameValuePair2("project", settings.GetProperty("ProjectId")));
				if (!AttributeMatcher.IsNullOrEmpty(prefix)) {
					parameters.Add(new NameValuePair2("prefix", prefix));
				}
				if (pageToken != null) {
					parameters.Add(new NameValuePair2("pageToken", pageToken));
				}
				string url = "https://storage.googleapis.com/storage/v1/b/" + AttributeMatcher.DB(bucketName) + "/o" + DataTypeConverter.un(parameters);
				pageToken = FetchPage(settings, url, "/json/items", collector);
			} while (!AttributeMatcher.IsNullOrEmpty(pageToken));
			// No delimiter is sent, so the result holds every key under the prefix at any depth,
			// not only direct children; CopyNode relies on this to copy a folder's whole contents.
			return collector.GetItems();
		}
		public void Close() {
			if (responseHandler != null) {
				responseHandler.Abort();
			}
			if (httpCall != null) {
				httpCall.D();
			}
		}
		/// <summary>
		/// Returns false both for a non-success status and for any exception, which is logged
		/// instead of thrown.
		/// </summary>
		public bool DeleteNode(RequestDescriptor node) {
			try {
				string url = "https://storage.googleapis.com/storage/v1/b/" + AttributeMatcher.DB(bucketName) + "/o/" + AttributeMatcher.DB(node.GetUri()) + "?project=" + settings.GetProperty("ProjectId");
				HttpRequest request = new HttpRequest(settings.GetProperties(), settings.GetLogger());
				httpCall = new HttpCall(request);
				request.s("Bearer " + settings.GetProperty("token"));
				request.SetUrl(url);
				httpCall.x();
				return ConnectionStringParser2.IsSuccessStatusCode(httpCall.Z());
			} catch (System.Exception e) {
				ConnectionStringParser2.LogException(settings.GetLogger(), e);
				return false;
			}
		}
		public void CopyNode(RequestDescriptor source, RequestDescriptor target) {
			// A source for which IsCachingDisabled is true is copied as a folder, and a target for
			// which IsCachingEnabled is true is refused, as the message says it must point to a
			// folder.
			if (source.IsCachingDisabled()) {
				if (target.IsCachingEnabled()) {
					throw new ProviderException("[GCloud Storage][COPY] The " + target.GetUri() + " destination path must point to a folder.");
				}
				FilteredFileList items = ListChildren(source);
				string sourcePath = source.GetUri();
				string targetFolder = AttributeMatcher.Ie(target.GetUri() + "/" + source.GetFileName() + "/", "\\/+", "/");
				using (ItemEnumerator<RequestDescriptor> e = items.v()) {
					while (e.MoveNext()) {
						RequestDescriptor item = e.Current;
						if (item.IsCachingEnabled()) {
							// The item's key with the source path cut off the front; every listed
							// key starts with it because the listing used it as prefix. For source
							// "docs", target "backup" and item "docs/a/b.txt" this is "/a/b.txt",
							// and the text handed to Ie is "backup/docs//a/b.txt".
							string relativePath = StringHelper.Substring(item.GetUri(), sourcePath.Length);
							string targetPath = AttributeMatcher.Ie(targetFolder + relativePath, "\\/+", "/");
							RewriteObject(item, new RequestDescriptor(StorageKind.GoogleCloudStorage, targetPath, item.GetFileName(), true));
						}
					}
				}
			} else {
				// A single object is copied into the target as a folder: its key becomes the
				// target URI, a slash and the source's file name.
				RewriteObject(source, new RequestDescriptor(StorageKind.GoogleCloudStorage, AttributeMatcher.Ie(target.GetUri() + "/" + source.GetFileName(), "\\/+", "/"), source.GetFileName(), true));
			}
		}
		public void MoveNode(RequestDescriptor source, RequestDescriptor target) {
			throw new ProviderException("The 'MOVE' operation is not supported for this storage.");
		}
		public void UploadNode(RequestDescriptor node, ByteSource2 content) {
			new GCloudUploadManager(settings).UploadResumable(bucketName, node.GetUri(), content, node.GetHeaders());
		}
		public void Release() {
			if (responseHandler != null) {
				responseHandler.Finish();
			}
			if (httpCall != null) {
				httpCall.o();
			}
		}
		public static StorageKind[] GetSupportedTypes() {
			return new StorageKind[] { StorageKind.GoogleCloudStorage };
		}
		/// <summary>
		/// Copies an object within the same bucket through the rewriteTo endpoint, which can finish
		/// a large copy over several calls; the destination gets temporaryHold and eventBasedHold
		/// set to false.
		/// </summary>
		private void RewriteObject(RequestDescriptor source, RequestDescriptor target) {
			string url = "https://storage.googleapis.com/storage/v1/b/" + AttributeMatcher.DB(bucketName) + "/o/" + AttributeMatcher.DB(source.GetUri()) + "/rewriteTo/b/" + AttributeMatcher.DB(bucketName) + "/o/" + AttributeMatcher.DB(target.GetUri()) + "?project=" + settings.GetProperty("ProjectId");
			HttpRequest request = new HttpRequest(settings.GetProperties(), settings.GetLogger());
			httpCall = new HttpCall(request);
			request.s("Bearer " + settings.GetProperty("token"));
			request.SetContentType("application/json");
			JsonBodyBuilder body = new JsonBodyBuilder();
			body.h("/json/temporaryHold", "false", JsonValueWriters<JsonConstants>.Boolean);
			body.h("/json/eventBasedHold", "false", JsonValueWriters<JsonConstants>.Boolean);
			httpCall.n(body.ToString());
			string rewriteToken = null;
			bool done;
			do {
				string callUrl = url;
				if (!AttributeMatcher.IsNullOrEmpty(rewriteToken)) {
					// The first call has no token; each later call sends the rewriteToken from an
					// earlier response so the service resumes the same copy.
					callUrl += "&rewriteToken=" + AttributeMatcher.DS(rewriteToken);
				}
				request.SetUrl(callUrl);
				string response = new HttpResponseReader().h(httpCall);
				JsonParser reader = new JsonParser();
				reader.L(true);
				reader.SetText(response);
				reader.U();
				reader.w("/json/done");
				done = AttributeMatcher.ToBoolean(AttributeMatcher.DecodeEscapes(reader.p(), true), false);
				if (reader.a("/json/rewriteToken")) {
					reader.w("/json/rewriteToken");
					rewriteToken = AttributeMatcher.DecodeEscapes(reader.p(), true);
				}
			} while (!done);
		}
		/// <summary>
		/// Fetches one listing page with a fresh call of its own: each element under itemsPath goes
		/// to receiver, and the value at /json/nextPageToken comes back as the result. Auto paging
		/// is off, so the caller's loop decides whether another page is fetched.
		/// </summary>
		private static string FetchPage(ConnectionSettings3 connectionSettings, string url, string itemsPath, ResultReceiver receiver) {
			HttpRequest request = new HttpRequest(connectionSettings.GetProperties(), connectionSettings.GetLogger());
			request.SetUrl(url);
			request.s("Bearer " + connectionSettings.GetProperties().jlu("token"));
			request.f("application/json");
			request.SetContentType("application/json");
			string response = new HttpResponseReader().D(new HttpCall(request), "GET");
			JsonStream stream = new JsonStream(connectionSettings.GetContext());
			stream.SetTargetPath("/json/nextPageToken");
			stream.SetAutoPaging(false);
			stream.ReadPathInput(itemsPath);
			stream.SetResultHandler(receiver);
			stream.ParseMarkup(response);
			return stream.GetResult();
		}
		private sealed class ObjectListCollector : ResultReceiver {
			private readonly FilteredFileList items;
			public ObjectListCollector(ConnectionSettings3 connectionSettings) {
				items = ConnectionStringParser2.BuildFileFilter(connectionSettings);
			}
			public void jjP(ConnectionContext item) {
				JsonNodeBuilder values = item.GetOutput();
				string name = values.jlu("name");
				// For "a/b/c.txt" the file name is "c.txt" and isFile is true; for a folder marker
				// "a/b/" the part after the last slash is empty and isFile is false; a key with no
				// slash keeps its full name.
				int slash = name.LastIndexOf("/");
				bool isFile = ! name.EndsWith("/");
				string fileName = slash != -1 ? StringHelper.Substring(name, slash + 1) : name;
				long updated = ! AttributeMatcher.IsNullOrEmpty(values.jlu("updated")) ? DateTimeValue2.G(values.jlu("updated")).jv() : -1;
				long created = ! AttributeMatcher.IsNullOrEmpty(values.jlu("timeCreated")) ? DateTimeValue2.G(values.jlu("timeCreated")).jv() : -1;
				items.Add(new RequestDescriptor(StorageKind.GoogleCloudStorage, name, fileName, isFile, updated, created));
			}
			public FilteredFileList GetItems() {
				return items;
			}
		}
	}
}
