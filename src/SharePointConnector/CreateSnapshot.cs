/*
 * Sends a CREATESNAPSHOT PUT for the path, with SnapshotName and user.name as query parameters;
 * this Execute pushes no output record of its own.
 */
namespace SharePointConnector
{
	class CreateSnapshot : ICommand
	{
		/// <summary>
		/// Request parameters
		/// </summary>
		private readonly HdfsRequestParams parameters = new HdfsRequestParams();

		public void Execute(ConnectionContext context) 
		{
			// prepare the request
			parameters.Load(context, HdfsOperationNames.WebHdfsOperation.CREATESNAPSHOT);
			// Any empty value here is dropped from the query, so an empty SnapshotName sends only
			// op and user.name.
			string[] scx = new[]{"SnapshotName", "user.name"};
			string[] ssx = new[]{parameters.GetSnapshotName(), parameters.GetUser()};
			parameters.AddParams(scx, ssx);
			HdfsRequest request = new HdfsRequest(context);
			request.ApplySettings("", parameters.BuildUrl());

			// send the request
			request.ExecuteWithHandling("put");
		}
		public string GetDescription()
		{
			return "";
		}
	}
}
