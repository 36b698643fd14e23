/*
 * Changes the owner and group of the path with a SETOWNER PUT and then pushes a record with
 * Success "True".
 */
namespace SharePointConnector
{
	class SetOwner : ICommand
	{
		/// <summary>
		/// Request parameters
		/// </summary>
		private readonly HdfsRequestParams parameters = new HdfsRequestParams();

		public void Execute(ConnectionContext context) 
		{
			// prepare the request
			parameters.Load(context, HdfsOperationNames.WebHdfsOperation.SETOWNER);
			// Owner or Group may be left empty; an empty value is not added to the query, so only
			// the given one is sent.
			string[] scx = new[]{"Owner", "Group", "user.name"};
			string[] ssx = new[]{parameters.GetOwner(), parameters.GetGroup(), parameters.GetUser()};
			parameters.AddParams(scx, ssx);
			HdfsRequest request = new HdfsRequest(context);
			request.ApplySettings("", parameters.BuildUrl());

			// send the request
			request.ExecuteWithHandling("put");

			// The response is not read, and reaching here only means the request did not throw.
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
