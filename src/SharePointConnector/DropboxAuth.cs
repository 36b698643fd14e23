/*
 * Fills Dropbox OAuth endpoints and provider values in the constructor and lists the properties to
 * check on completion. During Prepare, it turns on the callback when the settings flag
 * IsEvdeFenApp.
 */
namespace SharePointConnector
{
	///<summary>
	/// Initializes connection properties for Dropbox OAuth, extends the <see cref="AuthenticationBase"/>.
	///</summary>
	internal class DropboxAuth: AuthenticationBase
	{
		public DropboxAuth()
		{
			AccessTokenUrl = "https://www.dropbox.com/oauth2/token";
			this.AuthorizeUrl = "https://www.dropbox.com/oauth2/authorize";
			Provider = "9LAbvTT+wbz2+spFQi4FXw==";
			Domain = "Hx0S+mMlB0Q8OxmlQ9qTHg==";
		}

		public override void OnCompleted()
		{
			CheckProperty("IncludeSubDirectories");
			CheckProperty("ImpersonateUserMode");
			CheckProperty("ImpersonateUserId");
			CheckProperty("IncludeTeamResources");
		}

		public override void Prepare(ConnectionContext context, EvdeFen.Sql.IDataConnection connection, JsonNodeBuilder settings)
		{
			base.Prepare(context, connection, settings);
			// A missing IsEvdeFenApp value counts as false, so UseCallback is left unchanged.
			if (AttributeMatcher.ToBoolean(settings.jlu("IsEvdeFenApp"), false))
			{
				UseCallback = true;
			}
		}
	}
}
