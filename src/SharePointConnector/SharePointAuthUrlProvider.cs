namespace SharePointConnector
{
	/// <summary>
	/// Authorization-URL phase of the SharePoint REST sign-in: the Microsoft identity profile of
	/// the connection (its client, tenant and endpoints) with the operation's inputs.
	/// </summary>
	internal class SharePointAuthUrlProvider : AuthUrlProviderBase
	{
		public override void ConfigureConnection(ConnectionContext context)
		{
			T(context, new GraphAuthorizerBase());
		}
	}
}
