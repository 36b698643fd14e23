namespace SharePointConnector
{
	/// <summary>
	/// Runs a read-only GET, such as a status, listing or checksum call, for the operation given to
	/// the constructor.
	/// </summary>
	class ReadOperation : ICommand
	{
		/// <summary>
		/// Operation for the request.
		/// </summary>
		private readonly HdfsOperationNames.WebHdfsOperation operation;

		/// <summary>
		/// Indicates if we are writing to a file
		/// </summary>
		private bool writingToFile;

		/// <summary>
		/// Request parameters
		/// </summary>
		private readonly HdfsRequestParams parameters = new HdfsRequestParams();

		/// <param name="operation"> </param>
		public ReadOperation(HdfsOperationNames.WebHdfsOperation operation)
		{
			this.operation = operation;
		}
		public void Execute(ConnectionContext context) 
		{
			parameters.Load(context, operation);
			string[] scx = new[]{"user.name"};
			string[] ssx = new[]{parameters.GetUser()};
			parameters.AddParams(scx, ssx);

			// writingToFile is never set in this class, so it stays false and the path is always
			// kept.
			if (writingToFile)
			{
				// Clears the path so the URL uses only the base address.
				parameters.SetPath(null);
			}

			HdfsRequest request = new HdfsRequest(context);
			request.ApplySettings("", parameters.BuildUrl());
			request.ExecuteWithHandling("get");
		}
		public string GetDescription()
		{
			return "";
		}
	}
}
