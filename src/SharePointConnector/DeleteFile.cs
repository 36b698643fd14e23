namespace SharePointConnector
{
	/// <summary>
	/// Deletes a path by handing the request to the connection. The server's boolean answer comes
	/// back through ReceiveRow.
	/// </summary>
	class DeleteFile : ICommand, IConnectionCommand
	{
		/// <summary>
		/// Request parameters
		/// </summary>
		private readonly HdfsRequestParams parameters = new HdfsRequestParams();

		public void Execute(ConnectionContext context) 
		{
			// prepare the request
			parameters.Load(context, HdfsOperationNames.WebHdfsOperation.DELETE);
			string[] scx = new[]{"Recursive", "user.name"};
			string[] ssx = new[]{parameters.GetRecursive(), parameters.GetUser()};
			parameters.AddParams(scx, ssx);

			// send the request
			JsonNodeBuilder json = context.CreateInput();
			AttributeMatcher.CopyAttributes(context.GetInput(), json, true);
			// The context is stored before FR is called because ReceiveRow uses it to write the
			// result.
			currentContext = context;
			HdfsRequest request = new HdfsRequest(context, true);
			json.cB("url", parameters.BuildUrl());
			json.cB("requesttype", "delete");
			// The request is the executor and this object is the callback. The url and requesttype
			// values in json tell FR what to send.
			currentContext.ExecuteCommand((ICommand)request, json, this);
		}
		public string GetDescription()
		{
			return "";
		}
		public void ReceiveRow(JsonNodeBuilder json)
		{
			// A missing or unreadable "boolean" in the reply counts as false.
			bool done = AttributeMatcher.ToBoolean(json.jlu("boolean"), false);
			currentContext.GetOutput().SetColumns(new PropertyDictionary());
			currentContext.SetOutput("Success", done.ToString());
			currentContext.PushRecord();
		}

		private ConnectionContext currentContext;
	}
}
