/*
 * Sends a CREATESYMLINK PUT that links the path to Destination, with CreateParent passed through
 * as the caller gave it, and reports Success "True" after the request returns.
 */
namespace SharePointConnector
{
	class CreateSymlink : ICommand
	{
		/// <summary>
		/// Request parameters
		/// </summary>
		private readonly HdfsRequestParams parameters = new HdfsRequestParams();

		public void Execute(ConnectionContext context) 
		{
			// prepare the request
			parameters.Load(context, HdfsOperationNames.WebHdfsOperation.CREATESYMLINK);
			// Each value that is null or empty is left out of the query rather than sent blank.
			string[] scx = new[]{"Destination", "CreateParent", "user.name"};
			string[] ssx = new[]{parameters.GetDestination(), parameters.GetCreateParent(), parameters.GetUser()};
			parameters.AddParams(scx, ssx);
			HdfsRequest request = new HdfsRequest(context);
			request.ApplySettings("", parameters.BuildUrl());

			// send the request
			request.ExecuteWithHandling("put");

			// Success is set without reading the response; it is reached only when
			// ExecuteWithHandling returns without throwing.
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
