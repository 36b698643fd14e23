namespace SharePointConnector
{
	///<summary>
	/// Handler class for the Auth URL phase of the Azure Data Lake OAuth.
	///</summary>
	internal class DataLakeAuthUrlProvider: AuthUrlProviderBase, ICommand
	{
		///<summary>
		/// Method to execute the Auth URL phase.
		///</summary>
		public override void ConfigureConnection(ConnectionContext context)
		{
			T(context, new DataLakeOAuthSettings("AuthURL"));
		}
	}
}
