/*
 * Sets the permission of the path with a SETPERMISSION PUT and pushes one record with Success
 * "True" once the call completes.
 */
namespace SharePointConnector
{
	class SetPermission : ICommand
	{
		/// <summary>
		/// Request parameters
		/// </summary>
		private readonly HdfsRequestParams parameters = new HdfsRequestParams();

		public void Execute(ConnectionContext context) 
		{
			// prepare the request
			parameters.Load(context, HdfsOperationNames.WebHdfsOperation.SETPERMISSION);
			// An empty Permission is dropped from the query, so the request then carries only op
			// and user.name.
			string[] scx = new[]{"Permission", "user.name"};
			string[] ssx = new[]{parameters.GetPermission(), parameters.GetUser()};
			parameters.AddParams(scx, ssx);
			HdfsRequest request = new HdfsRequest(context);
			request.ApplySettings("", parameters.BuildUrl());

			// send the request
			request.ExecuteWithHandling("put");

			// Success is always "True" here, because any failure from the request stops Execute
			// before this line.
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
