namespace SharePointConnector
{
    sealed class AuthorizationCodeFlow : AuthUrlProviderBase
    {
        /// <summary>
        /// Copies the command's properties and runs the authorization with the Azure storage profile.
        /// </summary>
        /// <param name="context">Command whose OAuth 2.0 authorization to be completed.</param>
        public override void Execute(ConnectionContext context)
        {
            JsonNodeBuilder dest = context.CreateInput();
            AttributeMatcher.CopyAttributes(context.GetInput(), dest, false);
            this.T(context, new AzureStorageOAuthProfile(dest));
        }
    }
}
