using EvdeFen.Sql;

namespace SharePointConnector
{
	///<summary>
	/// Initializes connection properties for IBM Cloud authentication, extends the <see cref="AuthenticationBase"/>.
	///</summary>
	internal class IbmCloudAuthSettings: AuthenticationBase
	{
		public override void Run(ConnectionContext context, EvdeFen.Sql.IDataConnection connection, JsonNodeBuilder settings)
		{
			AuthMode = AuthMode2.ApiKey;
			AccessTokenUrl = "https://iam.bluemix.net/identity/token";
			base.Run(context, connection, settings);
		}

		///<summary>
		/// Method used to set connection properties for authentication given by IBM Cloud.
		///</summary>
		public override void OnCompleted()
		{
			this.CheckProperty("ApiKey", true);
			CheckProperty("CloudObjectStorageCRN");
			CheckProperty("Location");
			CheckProperty("Region");
		}
	}
}
