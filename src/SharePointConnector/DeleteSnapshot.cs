/*
 * Sends a DELETESNAPSHOT request for the path and SnapshotName, using the HTTP delete method, and
 * pushes a single record with Success "True" once the call returns.
 */
namespace SharePointConnector
{
	class DeleteSnapshot : ICommand
	{
		/// <summary>
		/// Request parameters
		/// </summary>
		private readonly HdfsRequestParams parameters = new HdfsRequestParams();

		public void Execute(ConnectionContext context) 
		{
			// prepare the request
			parameters.Load(context, HdfsOperationNames.WebHdfsOperation.DELETESNAPSHOT);
			// SnapshotName and user.name follow op in the query, and an empty value is skipped.
			string[] scx = new[]{"SnapshotName", "user.name"};
			string[] ssx = new[]{parameters.GetSnapshotName(), parameters.GetUser()};
			parameters.AddParams(scx, ssx);
			HdfsRequest request = new HdfsRequest(context);
			request.ApplySettings("", parameters.BuildUrl());

			// send the request
			request.ExecuteWithHandling("delete");

			// Success does not depend on the response body; an error from the request leaves this
			// line unreached.
			context.GetOutput().Remove("*");
			context.SetOutput("Success", "True");
			context.PushRecord();
		}
		public string GetDescription()
		{
			return "";
		}
	}
}
