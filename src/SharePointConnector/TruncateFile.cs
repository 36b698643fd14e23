namespace SharePointConnector
{
	/// <summary>
	/// Truncates a file to NewLength with a TRUNCATE POST. The boolean answer comes back through
	/// ReceiveRow.
	/// </summary>
	class TruncateFile : ICommand, IConnectionCommand
	{
		/// <summary>
		/// Request parameters
		/// </summary>
		private readonly HdfsRequestParams parameters = new HdfsRequestParams();

		public void Execute(ConnectionContext context) 
		{
			// prepare the request
			parameters.Load(context, HdfsOperationNames.WebHdfsOperation.TRUNCATE);
			string[] scx = new[]{"NewLength", "user.name"};
			string[] ssx = new[]{parameters.GetNewLength(), parameters.GetUser()};
			parameters.AddParams(scx, ssx);

			// send the request
			currentContext = context;
			JsonNodeBuilder json = context.CreateInput();
			AttributeMatcher.CopyAttributes(context.GetInput(), json, true);
			HdfsRequest request = new HdfsRequest(context, true);
			json.cB("url", parameters.BuildUrl());
			json.cB("requesttype", "post");
			currentContext.ExecuteCommand((ICommand)request, json, this);
		}
		public string GetDescription()
		{
			return "";
		}
		public void ReceiveRow(JsonNodeBuilder json)
		{
			// The value is false when the reply has no boolean.
			bool done = AttributeMatcher.ToBoolean(json.jlu("boolean"), false);
			// The output row is cleared so that only Success is returned.
			currentContext.GetOutput().SetColumns(new PropertyDictionary());
			currentContext.SetOutput("Success", done.ToString());
			currentContext.PushRecord();
		}

		private ConnectionContext currentContext;
	}
}
