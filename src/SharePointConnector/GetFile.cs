using EvdeFen.Sql;
namespace SharePointConnector
{
	/// <summary>
	/// Downloads a file with OPEN. The bytes go to WriteToFile, to an existing output stream or to
	/// FileStream. When none of these is set, the whole content is returned as the Output string.
	/// </summary>
	class GetFile : ICommand
	{
		/// <summary>
		/// Request parameters
		/// </summary>
		private readonly HdfsRequestParams parameters = new HdfsRequestParams();

		public GetFile()
		{
		}

		public void Execute(ConnectionContext context) 
		{
			parameters.Load(context, HdfsOperationNames.WebHdfsOperation.OPEN);
			string[] scx = new string[]{};
			string[] ssx = new string[]{};
			parameters.AddParams(scx, ssx);

			// authorize the account one time only, if we are trying to save the file content to a file or to a memory stream.
			if (!AttributeMatcher.IsNullOrEmpty(parameters.GetWriteToFile()))
			{
				((ConnectionContext2)context.GetObject("connection")).f(LogLevel.F, context.GetInput("operationName"));
			}

			// if the tempfileStream has already been initiated, no need to
			// redefine it.

			bool httpRequest = !AttributeMatcher.IsNullOrEmpty(parameters.GetWriteToFile()) || outputStream != null;

			HdfsRequest request;

			if (httpRequest)
			{
				if (!AttributeMatcher.IsNullOrEmpty(parameters.GetWriteToFile()))
				{
					try
					{
						// The file is opened again on every call that has WriteToFile set, and closed
						// again when that call's transfer ends.
						outputStream = StreamFactory.n(parameters.GetWriteToFile(), true);
					}
					catch (System.Exception e)
					{
						// Any failure while opening the file comes back as a ParseException with
						// code 300.
						throw ConnectionPropertyResolver.MapException(e);
					}
				}

				request = new HdfsRequest(context, outputStream);
			}
			else
			{
				request = new HdfsRequest(context);
			}
			// send the request
			request.ApplySettings("", parameters.BuildUrl());

			// Supplying a FileStream forces streaming even when no file is named, so no Output
			// string is produced.
			if (parameters.GetFileStream() != null)
			{ // was there an output stream provided
				request.settings.SetOutputStream(parameters.GetFileStream());
				httpRequest = true;
			}

			if (httpRequest)
			{
				try
				{
					request.ExecuteWithHandling("get");
				}
				finally
				{
					if (!AttributeMatcher.IsNullOrEmpty(parameters.GetWriteToFile()))
					{
						outputStream.CloseStream();
						outputStream = null;
					}
				}
			}
			else
			{
				byte[] response = request.ReadBytes("get");
				// Encoding defaults to NONE. Only BASE64 switches the Output to base64 text.
				string content = AttributeMatcher.EqualsIgnoreCase(parameters.GetEncoding(), "BASE64") ? AttributeMatcher.yI(response) : AttributeMatcher.fN(response);
				context.SetOutput("Output", content);
			}

			context.PushRecord();
		}

		public string GetDescription()
		{
			return "";
		}

		private IBinaryStream outputStream;
	}
}
