namespace SharePointConnector
{
	/// <summary>
	/// Access-token phase of the SharePoint REST sign-in: the token of the settings' grant from
	/// the connection's Microsoft identity profile; raiseErrors says whether a refused exchange
	/// throws.
	/// </summary>
	internal class SharePointTokenProvider : GraphGetAction
	{
		private readonly bool raiseErrors;

		public SharePointTokenProvider(bool raiseErrors)
		{
			this.raiseErrors = raiseErrors;
		}

		public override void ConfigureConnection(ConnectionContext context)
		{
			p(context, new GraphAuthorizerBase(), raiseErrors);
		}
	}
}
