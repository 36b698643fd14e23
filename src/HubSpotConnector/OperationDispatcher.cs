namespace HubSpotConnector
{
    /// <summary>
    /// RequestManager class for other procedures.
    /// </summary>
    internal class OperationDispatcher : ConnectorBase, ConnectorBase2
    {
        /// <summary>The procedures dispatched below (the Procedures schema collection).</summary>
        internal static readonly string[] Procedures = { "GetOAuthAccessToken", "GetOAuthAuthorizationURL", "RefreshOAuthAccessToken", "GetTotalCountForQuery", "CreateSchema", "UploadFile",
            "CreateCustomObject", "UpdateCustomObject", "DeleteCustomObject", "CreateCustomProperty", "UpdateCustomProperty", "DeleteCustomProperty", "DeleteFile" };

        /// <summary>
        /// Prepare the request for all other procedures.
        /// </summary>
        /// <param name="d">Settings containing the configuration for this request.</param>
        public void Execute(IConnectionSettings d)
        {
            LoadSettings(d);

            string name = d.GetProperty("operationName");

            // An operation name not matched below is not found, and nothing is sent.
            DataConnection.CheckPermissions(d.GetProperty("constraintTypes"), name);

            if (StringUtil.EqualsIgnoreCase(name, "GetOAuthAccessToken"))
            {
                // OAuth GetOAuthAccessToken
                d.RunHandler(new OAuthTokenRequest(), Parameters);
            }
            else if (StringUtil.EqualsIgnoreCase(name, "GetOAuthAuthorizationURL"))
            {
                // Proceed GetOAuthAuthorizationURL
                d.RunHandler(new OAuthAuthorizationUrlRequest(), Parameters);
            }
            else if (StringUtil.EqualsIgnoreCase(name, "RefreshOAuthAccessToken"))
            {
                // Proceed RefreshOAuthAccessToken
                d.RunHandler(new StateCleanupFilter(), Parameters);
            }
            else if (StringUtil.EqualsIgnoreCase(name, "GetTotalCountForQuery"))
            {
                // Proceed to GetTotalCountForQuery
                d.RunHandler(new TotalCountOperation(), Parameters);
            }
            else if (StringUtil.EqualsIgnoreCase(name, "CreateSchema"))
            {
                // Proceed to CreateSchema
                d.RunHandler(new CreateSchemaOperation(), Parameters);
            }
            else if (StringUtil.EqualsIgnoreCase(name, "UploadFile"))
            {
                // Proceed to UploadFile
                d.RunHandler(new FileUploadHandler(), Parameters);
            }
            else if (StringUtil.ContainsItem(new string[] { "CreateCustomObject", "UpdateCustomObject", "DeleteCustomObject" }, name, true))
            {
                // Proceed to Manager Custom Objects
                d.RunHandler(new CustomObjectOperation(), Parameters);
            }
            else if (StringUtil.ContainsItem(new string[] { "CreateCustomProperty", "UpdateCustomProperty", "DeleteCustomProperty" }, name, true))
            {
                // Proceed to Manager Custom Properties
                d.RunHandler(new CustomPropertyOperation(), Parameters);
            }
            else if (StringUtil.EqualsIgnoreCase(name, "DeleteFile"))
            {
                // Proceed to delete files
                d.RunHandler(new FileGdprDeleteOperation(), Parameters);
            }
            else
            {
                throw new ConnectorException("404", "The procedure " + name + " was not found.");
            }
        }

        /// <summary>
        /// Returns the callback state.
        /// Not supported by this RequestManager.
        /// </summary>
        public string GetCallbackState()
        {
            string d = "";

            return d;
        }
    }
}
