/*
 * Updates a file's name, description, parent, download permission or tags with one PUT to
 * files/<FileID>. Execute checks the inputs, stores them in the fields that BuildBody reads, sends
 * the body through BoxRequest and keeps the status code. FilterResponseFields depends on that code
 * and so must run after Execute. Only after a 200 does it trim the output to id, add Success and
 * push a record.
 */
namespace SharePointConnector {
	internal class UpdateFile : ICommand, IAuthOperation {
		private int statusCode;
		private string newName;
		private string description;
		private string parentId;
		private string canDownload;
		private string tags;
		private string[] tagList;
		public void Execute(ConnectionContext context) {
			string fileId = context.GetInput("FileID");
			newName = context.GetInput("NewName");
			parentId = context.GetInput("Parent");
			description = context.GetInput("description");
			canDownload = context.GetInput("CanDownload");
			this.tags = context.GetInput("tags");
			if (AttributeMatcher.IsNullOrEmpty(fileId)) {
				throw SearchErrorFactory.CreateError("Box | UpdateResource", "Column {0} is required", new object[]{"FileID"});
			}
			// FileID alone is not enough: at least one of the five update fields must be set.
			if (AttributeMatcher.IsNullOrEmpty(newName) && AttributeMatcher.IsNullOrEmpty(parentId) && AttributeMatcher.IsNullOrEmpty(description) && AttributeMatcher.IsNullOrEmpty(canDownload) && AttributeMatcher.IsNullOrEmpty(this.tags)) {
				throw new ParseException("UpdateFile", "At least 1 parameter needs to be specified to execute this operation!");
			}
			if (!AttributeMatcher.IsNullOrEmpty(this.tags)) {
				// Tags are split on commas with no other cleanup.
				tagList = AttributeMatcher.Split(this.tags, ",");
			}
			BoxRequest request = new BoxRequest(context);
			request.SetMethod("PUT");
			request.SetEndpoint("files/" + fileId);
			request.SetRequestBody(BuildBody());
			request.Send();
			this.statusCode = request.GetStatusCode();
			ErrorHandler errorHandler = new ErrorHandler(context);
			errorHandler.ga(this);
			errorHandler.J(request.GetResponseBody());
		}
		private string BuildBody() {
			JsonBodyBuilder body = new JsonBodyBuilder();
			if (!AttributeMatcher.IsNullOrEmpty(newName)) {
				// Values are wrapped in quotes, with backslashes and double quotes escaped.
				body.h("/json/name", "\"" + EscapeJson(newName) + "\"", JsonTreeNode.A);
			}
			if (!AttributeMatcher.IsNullOrEmpty(description)) {
				body.h("/json/description", "\"" + EscapeJson(description) + "\"", JsonTreeNode.A);
			}
			if (!AttributeMatcher.IsNullOrEmpty(parentId)) {
				body.h("/json/parent/id", "\"" + parentId + "\"", JsonTreeNode.A);
			}
			if (!AttributeMatcher.IsNullOrEmpty(canDownload)) {
				body.h("/json/permissions/can_download", "\"" + canDownload + "\"", JsonTreeNode.A);
			}
			// Each tag gets its own indexed path, so "a,b" gives /json/tags[0] and /json/tags[1].
			if (tagList != null && tagList.Length != 0) {
				int index = 0;
				foreach (string tag in tagList) {
					body.h(string.Concat((object)"/json/tags[", (object)index, (object)"]"), "\"" + EscapeJson(tag) + "\"", JsonTreeNode.A);
					index++;
				}
			}
			return body.ToString();
		}
		/// <summary>
		/// Backslashes are doubled first; the reverse order would also double the backslashes just
		/// added before quotes. Example: a"b\c becomes a\"b\\c.
		/// </summary>
		private static string EscapeJson(string value) {
			return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
		}
		public string GetRequestSuffix() {
			return null;
		}
		public void FilterResponseFields(ConnectionContext context) {
			if (this.statusCode == 200) {
				string[] names = context.GetOutput().GetNames();
				for (int i = 0; i < names.Length; i++) {
					if (!AttributeMatcher.EqualsIgnoreCase(names[i], "id")) {
						context.GetOutput().Remove(names[i]);
					}
				}
				context.SetOutput("Success", "true");
				context.PushRecord();
			}
		}
		public void PrepareRows(ItemList<JsonNodeBuilder> rows) {
		}
		public UpdateFile() {
		}
	}
}
