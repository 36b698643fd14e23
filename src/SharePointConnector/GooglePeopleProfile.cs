namespace SharePointConnector
{
	/// <summary>
	/// Reads the signed-in user's emails, display name and photo URL from the Google People API,
	/// using the token stored on the context.
	/// </summary>
	internal class GooglePeopleProfile : ICommand, ResultReceiver
	{
		/*
		 * CApi Function entry point
		 */
		public string GetDescription()
		{
			return null;
		}

		/*
		 * procedure entry point
		 */
		public void Execute(ConnectionContext context)
		{
			// Create an HTTP request with the connection settings
			HttpRequest domTreeDriver = new HttpRequest(context.GetInput(), DataTypeConverter.GetLogger(context));

			// Set the authorization and the content type
			domTreeDriver.s("Bearer " + context.GetInput("token"));
			domTreeDriver.SetContentType("application/json");

			// Set the doc json path to find error message
			domTreeDriver.GetErrorPaths().Add("/json/error/message");

			//Set the request endpoint
			domTreeDriver.SetUrl(url_of_get_authenticated_user_info + AttributeMatcher.DS("emailAddresses,names,photos"));

			HttpCall dom_tree_request = new HttpCall(domTreeDriver);

			HttpClient response_stream = new HttpClient();

			string json_to_parse = response_stream.D(dom_tree_request, "GET");

			// create a new content object from our retrieved JSON
			JsonStream rpc_content = new JsonStream(context);

			// set the Json path that you want to extract
			rpc_content.ReadPathInput("/json");

			// identify the handler to add the results to
			rpc_content.SetResultHandler(this);

			// parse the content into the collection with "/json" as the root path.
			rpc_content.ProcessWithKey(json_to_parse, "/json");
		}

		/*
		 * ResultReceiver interface for handling the results
		 */
		public void jjP(ConnectionContext context)
		{
			// Get the json document as string
			JsonNodeBuilder json = context.CreateInput();
			json.SetTabular(true);
			// The current record is copied before the reader and output are cleared, because
			// clearing them would lose it.
			AttributeMatcher.CopyAttributes(context.GetOutput(), json, false);

			// Clear the record currently stored with reader
			context.GetOutput().SetRow(new ObjectList());

			// Clear the output that is auto-created
			context.GetOutput().SetColumns(new PropertyDictionary());

			string emails = "";
			// The count is read again on each pass. A profile with no emails gives an empty
			// string.
			for (int i = 0; i < json.jlk("emailAddresses.value"); i++)
			{
				if (i != (json.jlk("emailAddresses.value") - 1))
				{
					emails += json.Get("emailAddresses.value", i) + ",";
				}
				else
				{
					emails += json.Get("emailAddresses.value", i);
				}
			}


			context.SetOutput("Emails", emails);
			context.SetOutput("Name", json.jlu("names.displayName"));
			context.SetOutput("PhotoUrl", json.jlu("photos.url"));

			// Set the status for the results
			context.PushRecord();

		}

		private string url_of_get_authenticated_user_info = "https://people.googleapis.com/v1/people/me?personFields=";

		public GooglePeopleProfile()
		{
		}
	}
}
