namespace SharePointConnector
{
	///<summary>
	/// Handler class for the Access Token phase of the Azure Data Lake OAuth.
	///</summary>
	internal class DataLakeTokenProvider: GraphGetAction, ICommand
	{
		///<summary>
		/// Method to execute the Access Token phase.
		///</summary>
		public override void ConfigureConnection(ConnectionContext context)
		{
			p(context, new DataLakeOAuthSettings("AccessToken"));
		}
	}
}
