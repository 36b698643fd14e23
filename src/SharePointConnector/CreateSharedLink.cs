/*
 * Creates or changes a shared link on a file, folder or bookmark by sending a JSON body under
 * /json/shared_link to that item's endpoint. The reply goes to ErrorHandler, and a Success record
 * is pushed. Execute stores itemType and collaboratorsAccess in fields before it builds the body,
 * because AddLinkProperty reads both to decide where each field goes. The item id and the link
 * settings come from the output row, while ItemType and AsUserId come from the input.
 * FilterResponseFields then trims the output to resultFields.
 */
namespace SharePointConnector {
	internal class CreateSharedLink : ICommand, IAuthOperation {
		private string itemType;
		private bool collaboratorsAccess;
		/// <summary>
		/// Empty values are skipped. can_download and can_preview go under permissions, but for
		/// bookmarks can_download stays at the shared_link level. Example: a file with access
		/// "open" and can_download "true" yields /json/shared_link/access and
		/// /json/shared_link/permissions/can_download.
		/// </summary>
		private void AddLinkProperty(JsonXPathBuilder builder, string path, string value) {
			if (AttributeMatcher.IsNullOrEmpty(value)) {
				return;
			}
			string permission = null;
			if (path.Contains("can_download") && !AttributeMatcher.EqualsIgnoreCase(itemType, "bookmark") && !collaboratorsAccess) {
				permission = "can_download";
			} else if (path.Contains("can_preview")) {
				permission = "can_preview";
			}
			if (!AttributeMatcher.IsNullOrEmpty(permission)) {
				builder.AddPath("/json/shared_link/permissions/" + permission, value, JsonTreeNode.N);
				return;
			}
			builder.AddPath(path, value, JsonTreeNode.A);
		}
		public void Execute(ConnectionContext context) {
			JsonNodeBuilder input = context.CreateInput();
			AttributeMatcher.CopyAttributes(context.GetInput(), input, false);
			JsonXPathBuilder body = new JsonXPathBuilder();
			body.AddPath("/json", "shared_link", JsonTreeNode.y);
			HttpRequest request = new HttpRequest(input, DataTypeConverter.GetLogger(context));
			request.s("Bearer " + input.jlu("accesstoken"));
			string itemId = context.GetOutput().jlu("ItemId");
			string asUserId = context.GetInput("AsUserId");
			itemType = context.GetInput("ItemType");
			string url;
			// ItemType is compared case-insensitively. Any value other than folder or bookmark, an
			// empty one included, uses the files endpoint, and the item id is appended directly
			// after it.
			if (AttributeMatcher.EqualsIgnoreCase(itemType, "folder")) {
				url = FoldersUrl;
			} else if (AttributeMatcher.EqualsIgnoreCase(itemType, "bookmark")) {
				url = WebLinksUrl;
			} else {
				url = this.FilesUrl;
			}
			url += itemId;
			request.SetUrl(url);
			collaboratorsAccess = AttributeMatcher.EqualsIgnoreCase(context.GetOutput().jlu("access"), "collaborators");
			if (!AttributeMatcher.IsNullOrEmpty(asUserId)) {
				request.AddHeader("As-User", asUserId);
			}
			HttpClient client;
			HttpCall call;
			foreach (string field in linkFields) {
				// can_download is left out entirely when access is "collaborators".
				if (!AttributeMatcher.EqualsIgnoreCase(field, "can_download") || !collaboratorsAccess) {
					AddLinkProperty(body, "/json/shared_link/" + field, context.GetOutput().jlu(field));
				}
			}
			request.SetContentType("application/json");
			client = new HttpClient();
			call = new HttpCall(request);
			call.f(client);
			call.n(body.ToString());
			// o runs in the finally block, so it executes even when q throws.
			try {
				call.q();
			} finally {
				call.o();
			}
			ErrorHandler errorHandler = new ErrorHandler(context);
			errorHandler.ga(this);
			errorHandler.D(client.T(), "/json/shared_link");
			context.SetOutput("Success", "True");
			context.PushRecord();
		}
		public string GetRequestSuffix() {
			return null;
		}
		public void PrepareRows(ItemList<JsonNodeBuilder> rows) {
		}
		public void FilterResponseFields(ConnectionContext context) {
			// Names are matched case-insensitively against resultFields, and every other name is
			// removed from the output.
			foreach (string name in context.GetOutput().GetNames()) {
				bool keep = false;
				foreach (string resultField in resultFields) {
					if (AttributeMatcher.EqualsIgnoreCase(name, resultField)) {
						keep = true;
						break;
					}
				}
				if (!keep) {
					context.GetOutput().Remove(name);
				}
			}
		}
		private readonly string FilesUrl = "https://api.box.com/2.0/files/";
		private readonly string FoldersUrl = "https://api.box.com/2.0/folders/";
		private readonly string WebLinksUrl = "https://api.box.com/2.0/web_links/";
		private string[] linkFields = new string[]{"access", "password", "unshared_at", "permissions", "can_download", "can_preview"};
		private string[] resultFields = new string[]{"url", "download_url", "effective_access", "is_password_enabled", "unshared_at", "download_count", "preview_count"};
		public CreateSharedLink() {
		}
	}
}
