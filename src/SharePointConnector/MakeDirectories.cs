namespace SharePointConnector
{
	/// <summary>
	/// Sends an MKDIRS PUT through the connection with Permission and user.name as query
	/// parameters. The server's boolean reply arrives in ReceiveRow, which writes it as the Success
	/// column.
	/// </summary>
	class MakeDirectories : ICommand, IConnectionCommand
	{
		/// <summary>
		/// Request parameters
		/// </summary>
		private readonly HdfsRequestParams parameters = new HdfsRequestParams();

		public void Execute(ConnectionContext context) 
		{
			// prepare the request
			parameters.Load(context, HdfsOperationNames.WebHdfsOperation.MKDIRS);
			string[] scx = new[]{"Permission", "user.name"};
			string[] ssx = new[]{parameters.GetPermission(), parameters.GetUser()};
			parameters.AddParams(scx, ssx);

			// send the request
			currentContext = context;
			JsonNodeBuilder json = context.CreateInput();
			AttributeMatcher.CopyAttributes(context.GetInput(), json, true);
			// The true flag makes this request register itself as an observer on its response
			// dialect; its URL and method come from the url and requesttype entries set below.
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
			// A missing or non-boolean "boolean" value falls back to false, so Success is reported
			// as "False".
			bool done = AttributeMatcher.ToBoolean(json.jlu("boolean"), false);
			currentContext.GetOutput().SetColumns(new PropertyDictionary());
			currentContext.SetOutput("Success", done.ToString());
			currentContext.PushRecord();
		}

		private ConnectionContext currentContext;
	}
}
