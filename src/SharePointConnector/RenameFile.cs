namespace SharePointConnector
{
	/// <summary>
	/// Renames the path to Destination with a RENAME PUT sent through the connection. The server's
	/// boolean answer comes back in ReceiveRow and is output as the Success column.
	/// </summary>
	class RenameFile : ICommand, IConnectionCommand
	{
		/// <summary>
		/// Request parameters
		/// </summary>
		private readonly HdfsRequestParams parameters = new HdfsRequestParams();

        public void Execute(ConnectionContext context) 
		{
			// prepare the request
			parameters.Load(context, HdfsOperationNames.WebHdfsOperation.RENAME);
			string[] scx = new[]{"Destination", "user.name"};
			string[] ssx = new[]{parameters.GetDestination(), parameters.GetUser()};
			parameters.AddParams(scx, ssx);

			// send the request
			currentContext = context;
			JsonNodeBuilder json = context.CreateInput();
			AttributeMatcher.CopyAttributes(context.GetInput(), json, true);
			// The true flag registers the request as an observer of its response dialect; the
			// target URL and the put method travel in the json input, not through ApplySettings.
			HdfsRequest request = new HdfsRequest(context, true);
			json.cB("url", parameters.BuildUrl());
			json.cB("requesttype", "put");
			currentContext.ExecuteCommand((ICommand)request, json, this);
		}
		public string GetDescription()
		{
			return "";
		}
		public void ReceiveRow(JsonNodeBuilder json)
		{
			// Success falls back to false when the reply has no usable "boolean" value.
			bool done = AttributeMatcher.ToBoolean(json.jlu("boolean"), false);
			currentContext.GetOutput().SetColumns(new PropertyDictionary());
			currentContext.SetOutput("Success", done.ToString());
			currentContext.PushRecord();
		}

		private ConnectionContext currentContext;
	}
}
