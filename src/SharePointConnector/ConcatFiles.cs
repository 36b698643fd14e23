/*
 * Sends a CONCAT POST for the given path, with Sources and user.name as query parameters, and
 * pushes one record whose Success column is "True" once the request returns without throwing.
 */
namespace SharePointConnector
{
	class ConcatFiles : ICommand
	{
		/// <summary>
		/// Request parameters
		/// </summary>
		private readonly HdfsRequestParams parameters = new HdfsRequestParams();

		public void Execute(ConnectionContext context) 
		{
			// prepare the request
			parameters.Load(context, HdfsOperationNames.WebHdfsOperation.CONCAT);
			// AddParams puts op first; a Sources or user.name value that is null or empty is left
			// out of the query.
			string[] scx = new[]{"Sources", "user.name"};
			string[] ssx = new[]{parameters.GetSources(), parameters.GetUser()};
			parameters.AddParams(scx, ssx);

			HdfsRequest request = new HdfsRequest(context);
			request.ApplySettings("", parameters.BuildUrl());

			// send the request
			request.ExecuteWithHandling("post");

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
