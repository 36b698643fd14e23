/*
 * Uploads file content as a multipart request and records the created entry. UploadContent is
 * shared with UploadFileVersion, and isNewVersion selects which inputs are required and which
 * attributes and headers are sent. It builds an attributes JSON part and a file part, sends them
 * and clears the output. The reply then goes to the ErrorHandler, and the first entry's id,
 * version id, etag and sha1 are copied to the output before one record is pushed.
 */
namespace SharePointConnector {
	internal class UploadFile : ICommand, IAuthOperation {
		public void Execute(ConnectionContext context) {
			ConnectionContext2 connection = (ConnectionContext2)context.GetObject("connection");
			if (!AttributeMatcher.IsNullOrEmpty(context.GetInput("FilePath"))) {
				connection.f(EvdeFen.Sql.LogLevel.F, "UploadFile");
			}
			string url = "https://upload.box.com/api/2.0/files/content";
			ErrorHandler errorHandler = new ErrorHandler(context);
			errorHandler.ga(this);
			UploadContent(context, url, false, errorHandler);
		}
		public static void UploadContent(ConnectionContext context, string url, bool isNewVersion, ErrorHandler errorHandler) {
			JsonNodeBuilder input = context.CreateInput();
			AttributeMatcher.CopyAttributes(context.GetInput(), input, false);
			// timeout is set to "0" on the request input, and a Timeout header of 0 is also added
			// below.
			input.cB("timeout", "0");
			string filePath = context.GetInput("FilePath");
			ByteSource2 content = (ByteSource2)context.GetObject("stream:Content");
			string fileName;
			JsonXPathBuilder attributes = new JsonXPathBuilder();
			DateTimeValue2 modifiedAt;
			HttpRequest request;
			string asUserId, hash, ifMatch;
			HttpCall call;
			ByteSource2 stream;
			string response;
			// A new version needs FilePath or Content, and its name changes only when NewName is
			// given.
			if (isNewVersion) {
				if (AttributeMatcher.IsNullOrEmpty(filePath) && content == null) {
					throw SearchErrorFactory.CreateError("Box | UploadFile", "FilePath or Content must be specified to upload file.", System.Array.Empty<object>());
				}
				fileName = AttributeMatcher.Coalesce(context.GetInput("NewName"), "");
				if (!AttributeMatcher.IsNullOrEmpty(fileName)) {
					attributes.AddPath("/json/name", fileName, JsonTreeNode.A);
				}
			} else {
				fileName = AttributeMatcher.Coalesce(context.GetInput("FileName"), "");
				// A new file needs FilePath, or Content plus FileName. With FilePath set and no
				// FileName, the name comes from LocalFile.
				if (AttributeMatcher.IsNullOrEmpty(filePath)) {
					if (content == null || AttributeMatcher.IsNullOrEmpty(fileName)) {
						throw new ParseException("500", "FilePath, or FileName and Content must be specified to upload file.");
					}
				}
				if (AttributeMatcher.IsNullOrEmpty(fileName) && !AttributeMatcher.IsNullOrEmpty(filePath)) {
					fileName = new LocalFile(filePath).GetName();
				}
				// Without a ParentId, the parent id sent is "0".
				string parentId = AttributeMatcher.Coalesce(context.GetInput("ParentId"), "0");
				DateTimeValue2 createdAt = DateTimeValue2.y(context.GetInput("CreatedAt"), null);
				attributes.AddPath("/json/name", fileName, JsonTreeNode.A);
				attributes.AddPath("/json/parent/id", parentId, JsonTreeNode.A);
				if (createdAt != null) {
					attributes.AddPath("/json/content_created_at", createdAt.T((string)null, true), JsonTreeNode.A);
				}
			}
			modifiedAt = DateTimeValue2.y(context.GetInput("ModifiedAt"), null);
			if (modifiedAt != null) {
				attributes.AddPath("/json/content_modified_at", modifiedAt.T((string)null, true), JsonTreeNode.A);
			}
			request = new HttpRequest(input, DataTypeConverter.GetLogger(context));
			request.SetUrl(url);
			request.s("Bearer " + input.jlu("accesstoken"));
			request.f("*/*");
			request.AddHeader("Expect", "100-Continue");
			request.AddHeader("Timeout", "0");
			request.AddHeader("Proxy-Connection", "Keep-Alive");
			asUserId = context.GetInput("AsUserId");
			if (!AttributeMatcher.IsNullOrEmpty(asUserId)) {
				request.AddHeader("As-User", asUserId);
			}
			hash = context.GetInput("Hash");
			if (!AttributeMatcher.IsNullOrEmpty(hash)) {
				request.AddHeader("content-md5", hash);
			}
			ifMatch = context.GetInput("IfMatch");
			// if-match is sent only for new versions.
			if (isNewVersion && !AttributeMatcher.IsNullOrEmpty(ifMatch)) {
				request.AddHeader("if-match", ifMatch);
			}
			call = new HttpCall(request);
			call.D("attributes", attributes.ToString());
			// FilePath wins over Content when both are given.
			stream = AttributeMatcher.IsNullOrEmpty(filePath) ? content : (ByteSource2)FileSaver.o(context, filePath, 2);
			call.q("file", fileName, AttributeMatcher.T(stream));
			try {
				HttpResponseReader reader = new HttpResponseReader();
				response = reader.D(call, "upload");
			} finally {
				call.o();
			}
			// The output is cleared first, so the record holds only ID, VersionID, Etag, Hash and
			// Success.
			context.GetOutput().Remove("*");
			errorHandler.D(response, "/json/entries/");
			context.SetOutput("ID", errorHandler.L().Get(0).jlu("id"));
			context.SetOutput("VersionID", errorHandler.L().Get(0).jlu("file_version_id"));
			context.SetOutput("Etag", errorHandler.L().Get(0).jlu("etag"));
			context.SetOutput("Hash", errorHandler.L().Get(0).jlu("file_version_sha1"));
			context.SetOutput("Success", "true");
			context.PushRecord();
		}
		public void FilterResponseFields(ConnectionContext context) {
			// Keeps only the id field, matched case-insensitively.
			foreach (string name in context.GetOutput().GetNames()) {
				if (!AttributeMatcher.EqualsIgnoreCase(name, "id")) {
					context.GetOutput().Remove(name);
				}
			}
		}
		public void PrepareRows(ItemList<JsonNodeBuilder> rows) {
		}
		public string GetRequestSuffix() {
			return null;
		}
		public UploadFile() {
		}
	}
}
