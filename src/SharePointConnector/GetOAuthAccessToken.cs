/*
 * Runs GoogleAccessTokenRequest through GoogleAuthBase.ConfigureCertStore, which maps the Google
 * JSON store types on a copy of the input.
 */
namespace SharePointConnector
{
	internal class GetOAuthAccessToken : ICommand
	{
		/*
		 * CApi Function entry point
		 */
		public string GetDescription()
		{
			return null;
		}

		/*
		 * procedure entry point
		 */
		public void Execute(ConnectionContext context)
		{
			GoogleAuthBase.ConfigureCertStore(context, new GoogleAccessTokenRequest());
		}

		public GetOAuthAccessToken()
		{
		}
	}
}
