/*
 * Reads and manages OneDrive items through Microsoft Graph with a bearer token. A path beginning
 * "SharedWithMe/" that has no DriveId header is resolved by listing the items shared with the user
 * and matching the first segment by name to find the drive id. BuildItemUrl then addresses an item
 * by drive and item id, by drive and path, or by path in the user's own drive. Listings follow the
 * next link page by page through FetchPage, with ItemCollector turning each JSON item into a
 * RequestDescriptor; the call field keeps the last call for Close and Release.
 */
namespace SharePointConnector
{
	using System;
	
	internal class OneDriveStorage : IDocumentEditor, IStorage
	{
		private readonly ConnectionSettings3 settings;
		private readonly ResponseHandler handler;
		private HttpCall call;
		
		public OneDriveStorage(ConnectionSettings3 settings, ResponseHandler handler)
		{
			this.settings = settings;
			this.handler = handler;
			
			if (this.settings != null) {
				// Gives AttributeMatcher.JT the Graph JSON paths of the error message and error
				// code, for every request built from these properties.
				AttributeMatcher.JT(this.settings.GetProperties(), new string[] { "/json/error/message" }, new string[] {"/json/error/code" });
			}
		}
		
		public void OpenStream(RequestDescriptor node)
		{
			node = ResolveSharedNode(node);
			
			HttpRequest request = new HttpRequest(settings.GetProperties(), settings.GetLogger());
			
			call = new HttpCall(request);
			
			request.s("Bearer " + settings.GetProperty("token"));
			request.SetTimeoutMillis(10000000);
			
			// The content is read from the item URL with "/content" appended.
			request.SetUrl(BuildItemUrl(node) + "/content");
			
			call.f(handler);
			call.L();
		}
		
		public FilteredFileList ListChildren(RequestDescriptor node)
		{
			FilteredFileList list = ConnectionStringParser2.BuildFileFilter(settings);
			
			// Both "SharedWithMe" with or without a trailing slash and an empty URI list the
			// shared items instead of a folder.
			if (AttributeMatcher.EqualsIgnoreCase(node.GetUri(), "SharedWithMe") || AttributeMatcher.EqualsIgnoreCase(node.GetUri(), "SharedWithMe/")) {
				list.AddAll(ListSharedWithMe());
			} else {
				if (AttributeMatcher.IsNullOrEmpty(node.GetUri())) {
					list.AddAll(ListSharedWithMe());
				} else if (node.GetUri().StartsWith("SharedWithMe/") && AttributeMatcher.IsNullOrEmpty(node.GetHeader("DriveId"))) {
					// "SharedWithMe/Reports/q1" becomes "Reports/q1" and "Reports" is looked up
					// among shared items; the new descriptor keeps none of the original node's
					// headers.
					node = new RequestDescriptor(StorageKind.OneDrive, StripFirstSegment(node.GetUri()));
					
					string driveId = FindSharedDriveId(node);
					
					node.SetHeader("DriveId", driveId);
					node.SetHeader("IsSharedResource", "true");
					
					// An unmatched shared name yields an empty list rather than an error.
					if (AttributeMatcher.IsNullOrEmpty(driveId)) {
						return ConnectionStringParser2.BuildFileFilter(settings);
					}
					
					node.SetHeader("DriveId", driveId);
					node.SetHeader("IsSharedResource", "true");
				}
				
				list.AddAll(this.ListFolder(node));
			}
			
			return list;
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
			try {
				node = ResolveSharedNode(node);
				HttpRequest request = new HttpRequest(settings.GetProperties(), settings.GetLogger());
				request.s("Bearer " + settings.GetProperty("token"));
				request.SetUrl(BuildItemUrl(node));
				call = new HttpCall(request);
				call.x();
				// Any exception is logged and reported as false.
				return ConnectionStringParser2.IsSuccessStatusCode(call.Z());
			} catch (Exception e) {
				ConnectionStringParser2.LogException(settings.GetLogger(), e);
				return false;
			}
		}
		
		public void CopyNode(RequestDescriptor source, RequestDescriptor target)
		{
			HttpRequest request = new HttpRequest(settings.GetProperties(), settings.GetLogger());
			request.s("Bearer " + settings.GetProperty("token"));
			request.SetUrl(BuildItemUrl(source) + "/copy");
			request.SetContentType("application/json");
			
			JsonBodyBuilder body = new JsonBodyBuilder();
			
			// Copy posts the target folder (or "/" when the target URI is empty) and the source
			// file name to the item's "/copy" URL; MoveNode sends the same body to the item URL
			// itself.
			body.h("/json/parentReference/path", (AttributeMatcher.IsNullOrEmpty(target.GetUri())) ? "/" : target.GetUri(), JsonValueWriters<JsonConstants>.String);
			body.h("/json/name", source.GetFileName(), JsonValueWriters<JsonConstants>.String);
			
			call = new HttpCall(request);
			call.n(body.ToString());
			call.Post();
		}
		
		public void MoveNode(RequestDescriptor source, RequestDescriptor target)
		{
			HttpRequest request = new HttpRequest(settings.GetProperties(), settings.GetLogger());
			request.s("Bearer " + settings.GetProperty("token"));
			request.SetUrl(BuildItemUrl(source));
			request.SetContentType("application/json");
			
			JsonBodyBuilder body = new JsonBodyBuilder();
			
			body.h("/json/parentReference/path", (AttributeMatcher.IsNullOrEmpty(target.GetUri())) ? "/" : target.GetUri(), JsonValueWriters<JsonConstants>.String);
			body.h("/json/name", source.GetFileName(), JsonValueWriters<JsonConstants>.String);
			
			call = new HttpCall(request);
			call.n(body.ToString());
			call.C();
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
			return new StorageKind[] { StorageKind.OneDrive };
		}
		
		/// <summary>
		/// Same lookup as in ListChildren, but an unmatched name throws, because a single item
		/// cannot be read or deleted without its drive.
		/// </summary>
		private RequestDescriptor ResolveSharedNode(RequestDescriptor node)
		{
			if (node.GetUri().StartsWith("SharedWithMe/") && AttributeMatcher.IsNullOrEmpty(node.GetHeader("DriveId")))	{
				node = new RequestDescriptor(StorageKind.OneDrive, StripFirstSegment(node.GetUri()));
				
				string driveId = FindSharedDriveId(node);
				
				if (AttributeMatcher.IsNullOrEmpty(driveId)) {
					throw new ProviderException("Unable to find the drive ID of the shared resource: " + node.GetUri());
				}
				
				node.SetHeader("DriveId", driveId);
			}
			
			return node;
		}
		
		private ItemList<RequestDescriptor> ListFolder(RequestDescriptor node)
		{
			string childrenUrl = BuildItemUrl(node) + "/children";
			
			ItemCollector collector = new ItemCollector(AttributeMatcher.ToBoolean(node.GetHeader("IsSharedResource"), false), node.GetUri());
			
			string nextLink = childrenUrl;
			
			// Each page adds its items to the same collector; the loop ends when FetchPage returns
			// an empty next link.
			while (! AttributeMatcher.IsNullOrEmpty(nextLink)) {
				nextLink = FetchPage(settings, nextLink, "/json/value", collector);
			}
			
			return collector.GetItems();
		}
		
		private ItemList<RequestDescriptor> ListSharedWithMe()
		{
			string url = MyDriveUrl + "sharedWithMe" ;
			
			ItemCollector collector = new ItemCollector(true, null);
			
			string nextLink = url;
			
			while (! AttributeMatcher.IsNullOrEmpty(nextLink)) {
				nextLink = FetchPage(settings, nextLink, "/json/value", collector);
			}
			
			return collector.GetItems();
		}
		
		private string FindSharedDriveId(RequestDescriptor node)
		{
			// Only the first path segment is matched, case-insensitively, against the names of the
			// shared items; the first match wins.
			string firstSegment = AttributeMatcher.Split(node.GetUri(), "/")[0];
			
			ItemList<RequestDescriptor> sharedItems = ListSharedWithMe();
			
			string driveId = null;
			
			using (ItemEnumerator<RequestDescriptor> en = sharedItems.v()) {
				while (en.MoveNext()) {
					RequestDescriptor item = en.Current;
					
					if (AttributeMatcher.EqualsIgnoreCase(item.GetFileName(), firstSegment)) {
						driveId = item.GetHeader("DriveId");
						break;
					}
				}
			}
			
			return driveId;
		}
		
		private static string FetchPage(ConnectionSettings3 settings, string url, string jsonPath, ResultReceiver receiver)
		{
			HttpRequest request = new HttpRequest(settings.GetProperties(), settings.GetLogger());
			
			request.SetUrl(url);
			request.s("Bearer " + settings.GetProperties().jlu("token"));
			request.f("application/json");
			request.SetContentType("application/json");
			
			string data = (new HttpResponseReader()).D(new HttpCall(request), "GET");
			
			JsonStream stream = new JsonStream(settings.GetContext());
			
			stream.SetTargetPath("/json/[@odata.nextLink]");
			stream.SetAutoPaging(false);
			stream.ReadPathInput(jsonPath);
			stream.SetResultHandler(receiver);
			stream.ParseMarkup(data);
			
			return stream.GetResult();
		}
		
		private static string BuildItemUrl(RequestDescriptor node)
		{
			string url;
			
			string path = node.GetUri();
			
			// Drive and item id give "drives/{drive}/items/{item}"; a drive id alone gives
			// "drives/{drive}/" plus the root path, or "root" for an empty path; without a drive
			// id the same path form is built on the user's own drive, and a trace is written.
			if ((!AttributeMatcher.IsNullOrEmpty(node.GetHeader("DriveId"))) && (!AttributeMatcher.IsNullOrEmpty(node.GetHeader("ResourceId"))))	{
				url = "https://graph.microsoft.com/v1.0/drives/" + node.GetHeader("DriveId") + "/items/" + node.GetHeader("ResourceId");
			} else if (! AttributeMatcher.IsNullOrEmpty(node.GetHeader("DriveId"))) {
				url = "https://graph.microsoft.com/v1.0/drives/" + node.GetHeader("DriveId") + "/" + ((!AttributeMatcher.IsNullOrEmpty(path)) ? (BuildRootPath(path) + ":") : "root");
			} else {
				ConnectionSettings3.Trace("OneDriveStorageSource.DRIVE_ID_EXTRA_INFO or/and OneDriveStorageSource.RESOURCE_ID_EXTRA_INFO is missing. Ensure that you are using StorageNode(Storage storageSourceType, String absolutePath, Hashtable extraInfo) as the StorageNode's constructor") ;
				url = MyDriveUrl + ((!AttributeMatcher.IsNullOrEmpty(path)) ? (BuildRootPath(path) + ":") : "root");
			}
			
			return url;
		}
		
		/// <summary>
		/// Lowercases the whole path and drops empty segments, so "/Docs//x/" becomes "root:" +
		/// "/docs" + "/x", each segment passed through DV; the caller appends ":".
		/// </summary>
		private static string BuildRootPath(string path)
		{
			TextBuffer buffer = new TextBuffer().Append("root:");
			
			foreach (string str in AttributeMatcher.Split(path.ToLower(), "/")) {
				if (! AttributeMatcher.IsNullOrEmpty(str)) {
					buffer.Append("/").Append(AttributeMatcher.DV(str));
				}
			}
			
			return buffer.ToString();
		}
		
		private string StripFirstSegment(string path)
		{
			// Returns the text after the first "/"; with no slash IndexOf gives -1, so the whole
			// string is returned.
			return StringHelper.Substring(path, path.IndexOf("/") + 1);
		}
		
		private static readonly string MyDriveUrl = "https://graph.microsoft.com/v1.0/me/drive/";
		
		private sealed class ItemCollector : ResultReceiver
		{
			/// <summary>
			/// Normalized to end in "/", so "Docs" and "Docs/" give the same child paths.
			/// </summary>
			private string parentPath;
			private readonly bool shared;
			private readonly ItemList<RequestDescriptor> items = new ItemList<RequestDescriptor>();
			
			public ItemCollector(bool shared, string path)
			{
				this.shared = shared;
				parentPath = AttributeMatcher.Coalesce(path, "");
				
				if (! parentPath.EndsWith("/")) {
					parentPath = parentPath + "/";
				}
			}
			
			public void jjP(ConnectionContext context)
			{
				JsonNodeBuilder item = context.GetOutput();
				
				string name = item.jlu("name");
				
				// Shared items carry the drive id under remoteItem, so that is used when
				// parentReference has none.
				string driveId = AttributeMatcher.Coalesce(item.jlu("parentReference.driveId"), item.jlu("remoteItem.parentReference.driveId"));
				
				// At the root only the name is used; otherwise parent "Docs/" and name "a.txt"
				// give "Docs/a.txt".
				string path = ! AttributeMatcher.EqualsIgnoreCase(this.parentPath, "/") ? parentPath + name : name;
				// An item with no folder.childCount is treated as a file.
				bool isFile = AttributeMatcher.IsNullOrEmpty(item.jlu("folder.childCount"));
				
				// Files from a shared listing are prefixed with "SharedWithMe/", which
				// ListChildren and ResolveSharedNode recognize.
				if (shared && isFile) {
					path = "SharedWithMe/" + path;
				}
				
				// Missing timestamps become -1.
				long modificationTime = (! AttributeMatcher.IsNullOrEmpty(item.jlu("lastModifiedDateTime"))) ? DateTimeValue2.G(item.jlu("lastModifiedDateTime")).jv() : - 1L;
				long creationTime = (!AttributeMatcher.IsNullOrEmpty(item.jlu("createdDateTime"))) ? DateTimeValue2.G(item.jlu("createdDateTime")).jv() : - 1L;
				
				RequestDescriptor node = new RequestDescriptor(StorageKind.OneDrive, path, name, isFile, modificationTime, creationTime);
				
				node.SetHeader("DriveId", driveId);
				// The item "Id" lets BuildItemUrl address the item directly by drive and item id.
				node.SetHeader("ResourceId", item.jlu("Id"));
				
				if (shared) {
					node.SetHeader("IsSharedResource", "true");
				}
				
				this.items.Add(node);
			}
			
			public ItemList<RequestDescriptor> GetItems()
			{
				return this.items;
			}
			
		}
		
	}
	
}
