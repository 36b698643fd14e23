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
			K("IncludeSubDirectories");
			K("ImpersonateUserMode");
			K("ImpersonateUserId");
			K("IncludeTeamResources");
		}

		public override void Prepare(ActionContext context, EvdeFen.Sql.IDataConnection connection, ConnectionSettings settings)
		{
			base.Prepare(context, connection, settings);
			if (StringUtil.gS(settings.jlu("IsEvdeFenApp"), false))
			{
				UseCallback = true;
			}
		}
	}
}
