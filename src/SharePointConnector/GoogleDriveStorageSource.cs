/*
 * Carries out storage operations on Google Drive on top of GoogleDriveResources, which maps paths
 * to Drive file IDs and builds listings. Operations on existing items first call ResolveNode to
 * obtain the GoogleDriveInternalId header, then send a Drive v3 request made by CreateRequest.
 * Folder copies create a new folder, copy its direct files in one multipart batch request and
 * recurse into subfolders, deleting the new folder when a ParseException occurs. Upload is
 * rejected, and Close and Release pass through to the response handler and the resources object.
 */
using SharePointConnector;

namespace SharePointConnector {
	internal class GoogleDriveStorageSource : IDocumentEditor, IStorage {
		private readonly ConnectionSettings3 settings;
		private readonly ResponseHandler responseHandler;
		private readonly GoogleDriveResources resources;
		public GoogleDriveStorageSource(ConnectionSettings3 connectionSettings, ResponseHandler handler) {
			settings = connectionSettings;
			responseHandler = handler;
			resources = new GoogleDriveResources(connectionSettings);
		}
		public static StorageKind[] GetSupportedTypes() {
			return new StorageKind[] { StorageKind.GoogleDrive };
		}
		public void OpenStream(RequestDescriptor node) {
			node = resources.ResolveNode(node, false);
			resources.Download(node.GetUri(), node.GetHeader("GoogleDriveInternalId"), responseHandler, settings.GetConnection());
		}
		public FilteredFileList ListChildren(RequestDescriptor node) {
			// With IncludeSubdirectories off only direct children are listed (depth 0); with it
			// on, DirectoryRetrievalDepth is used, with -1, meaning no limit in
			// GoogleDriveResources, as fallback.
			int depth = settings.GetBoolProperty("IncludeSubdirectories", false) ? settings.GetIntProperty("DirectoryRetrievalDepth", -1) : 0;
			return resources.ListNodes(node.GetUri(), depth);
		}
		/// <summary>
		/// A path that cannot be resolved throws inside ResolveNode and lands in the catch, so
		/// every failure yields false after logging.
		/// </summary>
		public bool DeleteNode(RequestDescriptor node) {
			try {
				string fileId = resources.ResolveNode(node, false).GetHeader("GoogleDriveInternalId");
				if (AttributeMatcher.IsNullOrEmpty(fileId)) {
					return false;
				}
				HttpCall call = new HttpCall(CreateRequest(settings.GetConnection(), "/files/" + fileId + "?supportsAllDrives=true", settings.GetProperties()));
				call.x();
				return ConnectionStringParser2.IsSuccessStatusCode(call.Z());
			} catch (System.Exception error) {
				ConnectionStringParser2.LogException(settings.GetLogger(), error);
			}
			return false;
		}
		public void MoveNode(RequestDescriptor source, RequestDescriptor target) {
			if (target.IsCachingEnabled()) {
				throw new ProviderException("[GDrive Storage][MOVE] The destination path, " + target.GetUri() + " must point to a folder.");
			}
			// Parents are needed because removeParents must name the item's current parents:
			// moving a file from folder A to folder B sends addParents B and removeParents A.
			source = resources.ResolveNode(source, true);
			string targetId = resources.ResolveNode(target, false).GetHeader("GoogleDriveInternalId");
			string path = "/files/" + source.GetHeader("GoogleDriveInternalId");
			ItemList<NameValuePair2> parameters = new ItemList<NameValuePair2>();
			parameters.Add(new NameValuePair2("supportsAllDrives", "true"));
			parameters.Add(new NameValuePair2("addParents", targetId));
			parameters.Add(new NameValuePair2("removeParents", source.GetHeader("Parents")));
			path += DataTypeConverter.un(parameters);
			HttpCall call = new HttpCall(CreateRequest(settings.GetConnection(), path, settings.GetProperties()));
			call.C();
		}
		public void UploadNode(RequestDescriptor node, ByteSource2 content) {
			throw new ProviderException("The 'UPLOAD' operation is not supported for this storage.");
		}
		public void CopyNode(RequestDescriptor source, RequestDescriptor target) {
			// Folder copy: a folder with the source's name is created in the target, the source's
			// direct files are copied in one batch request, and each subfolder is copied by
			// recursion with the new folder as target.
			if (source.IsCachingDisabled()) {
				if (target.IsCachingEnabled()) {
					throw new ProviderException("[GDrive Storage][COPY] The destination path, " + target.GetUri() + " must point to a folder.");
				}
				source = resources.ResolveNode(source, false);
				string targetId = resources.ResolveNode(target, false).GetHeader("GoogleDriveInternalId");
				RequestDescriptor folder = CreateFolder(source.GetFileName(), targetId);
				try {
					FilteredFileList children = resources.ListNodes(source.GetUri(), 0);
					ItemList<RequestDescriptor> files = new ItemList<RequestDescriptor>();
					ItemList<RequestDescriptor> folders = new ItemList<RequestDescriptor>();
					using (ItemEnumerator<RequestDescriptor> e = children.v()) {
						while (e.MoveNext()) {
							RequestDescriptor child = e.Current;
							if (child.IsCachingEnabled()) {
								files.Add(child);
							} else {
								folders.Add(child);
							}
						}
					}
					CopyFilesInBatch(folder, files);
					using (ItemEnumerator<RequestDescriptor> e = folders.v()) {
						while (e.MoveNext()) {
							RequestDescriptor child = e.Current;
							// The new folder's descriptor has no path, only its Drive ID header,
							// which is enough because ResolveNode returns such a node unchanged
							// when parents are not needed.
							CopyNode(child, folder);
						}
					}
				} catch (ParseException error) {
					DeleteNode(folder);
					throw new ProviderException("[GDrive Storage][COPY] Failed to copy from \"" + source.GetUri() + "\" to \"" + target.GetUri() + "\".\r\n" + AttributeMatcher.GetMessage(error));
				}
			} else {
				CopyFile(source, target);
			}
		}
		/// <summary>
		/// The reply's id field becomes the GoogleDriveInternalId header of the returned
		/// descriptor, which has no path.
		/// </summary>
		private RequestDescriptor CreateFolder(string name, string parentId) {
			HttpCall call = new HttpCall(CreateRequest(settings.GetConnection(), "/files?supportsAllDrives=true", settings.GetProperties()));
			JsonBodyBuilder body = new JsonBodyBuilder();
			body.h("json/name", name, JsonValueWriters<JsonConstants>.String);
			body.h("json/mimeType", "application/vnd.google-apps.folder", JsonValueWriters<JsonConstants>.String);
			body.h("json/parents[0]", parentId, JsonValueWriters<JsonConstants>.String);
			call.n(body.ToString());
			string response = new HttpResponseReader().h(call);
			JsonParser reader = new JsonParser();
			reader.L(true);
			reader.SetText(response);
			reader.U();
			reader.w("/json/id");
			string folderId = AttributeMatcher.DecodeEscapes(reader.p(), true);
			RequestDescriptor folder = new RequestDescriptor(StorageKind.GoogleDrive, null, name, false);
			folder.SetHeader("GoogleDriveInternalId", folderId);
			return folder;
		}
		/// <summary>
		/// Both ends are resolved to Drive IDs, and the target is used as the copy's parent folder.
		/// </summary>
		private void CopyFile(RequestDescriptor source, RequestDescriptor target) {
			string sourceId = resources.ResolveNode(source, false).GetHeader("GoogleDriveInternalId");
			string targetId = resources.ResolveNode(target, false).GetHeader("GoogleDriveInternalId");
			string path = "/files/" + sourceId + "/copy?supportsAllDrives=true";
			HttpCall call = new HttpCall(CreateRequest(settings.GetConnection(), path, settings.GetProperties()));
			call.n("{\"parents\":[\"" + targetId + "\"]}");
			call.Post();
		}
		/// <summary>
		/// Sends one multipart/mixed request to the Drive batch endpoint, with an embedded POST to
		/// files/{id}/copy per file, each naming the new folder as parent and numbered by
		/// content-id from 1. With no files the body holds only the closing boundary.
		/// </summary>
		private void CopyFilesInBatch(RequestDescriptor folder, ItemList<RequestDescriptor> files) {
			bool fixedBoundary = !AttributeMatcher.IsNullOrEmpty(AttributeMatcher.Coalesce(settings.GetConnectionProperty("HTTPTestFile"), settings.GetConnectionProperty("GenerateHTTPTestFile")));
			HttpRequest request = CreateRequest(settings.GetConnection(), "", settings.GetProperties());
			request.SetUrl("https://www.googleapis.com/batch/drive/v3");
			// With either HTTP test file property set, the boundary is the fixed text "guid", so
			// the request body is the same on every run.
			string boundary = fixedBoundary ? "guid" : AttributeMatcher.K();
			request.SetContentType("multipart/mixed; boundary=batch_" + boundary);
			string folderId = folder.GetHeader("GoogleDriveInternalId");
			int contentId = 1;
			string token = settings.GetProperties().jlu("token");
			TextBuffer batch = new TextBuffer();
			using (ItemEnumerator<RequestDescriptor> e = files.v()) {
				while (e.MoveNext()) {
					RequestDescriptor file = e.Current;
					string body = "{\"parents\":[\"" + folderId + "\"]}";
					batch.Append("--batch_").Append(boundary).Append("\r\n").Append("Content-Type: application/http\r\nContent-Transfer-Encoding: binary\r\ncontent-id: ").Append((contentId++).ToString()).Append("\r\n\r\n").Append("POST https://www.googleapis.com/drive/v3/files/").Append(file.GetHeader("GoogleDriveInternalId")).Append("/copy?supportsAllDrives=true\r\n").Append("Authorization: Bearer ").Append(token).Append("\r\n").Append("Content-Length: ").Append(AttributeMatcher.fA(body).Length.ToString()).Append("\r\n").Append("Content-Type: application/json; charset=UTF-8\r\n\r\n").Append(body).Append("\r\n");
				}
			}
			batch.Append("--batch_").Append(boundary).Append("--\r\n");
			HttpCall call = new HttpCall(request);
			call.n(batch.ToString());
			string response = new HttpResponseReader().h(call);
			MimeMultipartReader parts = new MimeMultipartReader();
			parts.J("Content-Type: " + call.y());
			parts.p(response);
			parts.J();
			// Each reply part is parsed from its first "{"; the first part holding both an error
			// code and a message stops the loop with a ParseException, which CopyNode's catch
			// turns into cleanup.
			for (int index = 0; index < parts.y(); index++) {
				string part = parts.v(index);
				string json = StringHelper.Substring(part, part.IndexOf("{"));
				JsonParser reader = new JsonParser();
				reader.L(true);
				reader.SetText(json);
				reader.U();
				if (reader.a("/json/error/code") && reader.a("/json/error/message")) {
					reader.w("/json/error/code");
					string code = AttributeMatcher.DecodeEscapes(reader.p(), true);
					reader.w("/json/error/message");
					string message = AttributeMatcher.DecodeEscapes(reader.p(), true);
					throw new ParseException(code, message);
				}
			}
		}
		public void Close() {
			if (responseHandler != null) {
				responseHandler.Abort();
			}
			resources.Close();
		}
		public void Release() {
			if (responseHandler != null) {
				responseHandler.Finish();
			}
			resources.Finish();
		}
		/// <summary>
		/// Used by this class, GoogleDriveResources and its query jobs: path is appended to the
		/// Drive v3 base URL, "Bearer " is joined to the token property, and the API's error
		/// message and code paths are registered.
		/// </summary>
		protected internal static HttpRequest CreateRequest(EvdeFen.Sql.IDataConnection connection, string path, JsonNodeBuilder properties) {
			HttpRequest request = new HttpRequest(properties, connection.GetLogger());
			request.SetUrl("https://www.googleapis.com/drive/v3" + path);
			request.s("Bearer " + properties.jlu("token"));
			request.SetContentType("application/json");
			request.AddErrorMessagePath("/json/error/message");
			request.AddErrorCodePath("/json/error/code");
			return request;
		}
	}
}
