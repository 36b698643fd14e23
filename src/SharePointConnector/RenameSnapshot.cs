/*
 * Renames the snapshot OldSnapshotName to SnapshotName with a RENAMESNAPSHOT PUT, then pushes one
 * record with Success "True" once the request returns.
 */
namespace SharePointConnector
{
	class RenameSnapshot : ICommand
	{
		/// <summary>
		/// Request parameters
		/// </summary>
		private readonly HdfsRequestParams parameters = new HdfsRequestParams();

		public void Execute(ConnectionContext context) 
		{
			// prepare the request
			parameters.Load(context, HdfsOperationNames.WebHdfsOperation.RENAMESNAPSHOT);
			// The parameters are added in this order after op, and each one that is null or empty
			// is left out of the query.
			string[] scx = new[]{"SnapshotName", "OldSnapshotName", "user.name"};
			string[] ssx = new[]{parameters.GetSnapshotName(), parameters.GetOldSnapshotName(), parameters.GetUser()};
			parameters.AddParams(scx, ssx);
			HdfsRequest request = new HdfsRequest(context);
			request.ApplySettings("", parameters.BuildUrl());

			// send the request
			request.ExecuteWithHandling("put");

			// Success is fixed to "True"; a failing request never reaches this point.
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
