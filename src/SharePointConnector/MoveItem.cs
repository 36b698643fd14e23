/*
 * Renames an item, moves it to another parent, or does both, by sending a JSON body to the item's
 * files or folders endpoint and handing the reply to ErrorHandler. FilterResponseFields then
 * replaces the output with Success, Id and ParentId, taken from the reply's id and parent_id, and
 * pushes one record.
 */
namespace SharePointConnector {
	internal class MoveItem : ICommand, IAuthOperation {
		public string GetRequestSuffix() {
			return null;
		}
		public void Execute(ConnectionContext context) {
			JsonNodeBuilder input = context.CreateInput();
			AttributeMatcher.CopyAttributes(context.GetInput(), input, false);
			AttributeMatcher.JT(input, ErrorPaths, StatusPaths);
			ErrorHandler errorHandler = new ErrorHandler(context);
			errorHandler.ga(this);
			string itemType = input.jlu("ItemType");
			string itemId = input.jlu("ItemId");
			string newName = input.jlu("newName");
			string newParentId = input.jlu("newParentId");
			// Only the fields that are given go into the body. body is an instance field, so paths
			// added here stay on it for the life of this object.
			if (!AttributeMatcher.IsNullOrEmpty(newName)) {
				body.y("/json/name", AttributeMatcher.DX(newName));
			}
			if (!AttributeMatcher.IsNullOrEmpty(newParentId)) {
				body.y("/json/parent/id", AttributeMatcher.DX(newParentId));
			}
			if (AttributeMatcher.IsNullOrEmpty(itemType) || !AttributeMatcher.Iw(new string[]{"files", "folders"}, itemType, true)) {
				throw SearchErrorFactory.CreateError("500", "ItemType is required and the allowed values are Files and Folders", System.Array.Empty<object>());
			}
			if (AttributeMatcher.IsNullOrEmpty(itemId)) {
				throw SearchErrorFactory.CreateError("500", "Column {0} is required", new object[]{"ItemId"});
			}
			// The item type is lowercased into the path, so ItemType "Folders" with ItemId "123"
			// gives a URL ending in folders/123.
			string url = "https://api.box.com/2.0/" + itemType.ToLower() + "/" + itemId;
			HttpRequest request = new HttpRequest(input, DataTypeConverter.GetLogger(context));
			request.s("Bearer " + input.jlu("accesstoken"));
			request.SetUrl(url);
			request.f("*/*");
			HttpClient client = new HttpClient();
			HttpCall call = new HttpCall(request);
			call.f(client);
			call.n(body.ToString());
			// o runs in the finally block, so it executes even when Post throws.
			try {
				call.Post();
			} finally {
				call.o();
			}
			errorHandler.D(client.T(), "/json");
		}
		public void FilterResponseFields(ConnectionContext context) {
			// id and parent_id are read before Remove("*") clears the row.
			JsonNodeBuilder row = context.GetOutput();
			string parentId = row.jlu("parent_id");
			string id = row.jlu("id");
			row.Remove("*");
			context.SetOutput("Success", "true");
			context.SetOutput("Id", id);
			context.SetOutput("ParentId", parentId);
			context.PushRecord();
		}
		public void PrepareRows(ItemList<JsonNodeBuilder> rows) {
		}
		private JsonBodyBuilder body = new JsonBodyBuilder();
		public MoveItem() {
		}
		public static string[] ErrorPaths = new string[]{"/json/message", "/json/context_info/errors/*/message"};
		public static string[] StatusPaths = new string[]{"/json/status"};
	}
}
