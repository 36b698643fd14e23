using System.Net.Http;

namespace SharePointConnector
{
	///<summary>
	///<para>Handler class for the Auth URL phase of the Microsoft Graph OAuth.</para>
	///</summary>
	internal class GraphAuthUrlProvider: AuthUrlProviderBase, ICommand
	{
		///<summary>
		/// Method to continue the Auth URL phase when connected through OAuth.
		///</summary>
		///<param name="context">Parameter representing the request context.</param>
		public override void ConfigureConnection(ConnectionContext context)
		{
			T(context, new GraphOAuthProvider("AuthURL"));
		}
	}
}
