using System.Net.Http;

namespace SharePointConnector
{
	///<summary>
	/// Handler class for the Access Token phase of the Microsoft Graph OAuth.
	///</summary>
	internal class AccessTokenProvider: GraphGetAction, ICommand
	{
		///<summary>
		/// Method to execute the Access Token phase.
		///</summary>
		public override void ConfigureConnection(ConnectionContext context)
		{
			p(context, new GraphOAuthProvider("AccessToken"));
		}
	}
}
