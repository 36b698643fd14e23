using SharePointConnector;

namespace SharePointConnector
{
	/// <summary>
	/// Asks for an offline (refreshable) token in APP mode and requests JSON responses.
	/// </summary>
	internal class OfflineAccessTokenConfig : OAuthAuthCodeFlow
	{
		public override void ConfigureFlow(ActionContext context,CodeChallengeSource source)
		{
			if(StringUtil.EqualsIgnoreCase(context.GetAttribute("AuthMode"),"APP"))
			{
				source.GetParameters().Add("token_access_type","offline");
			}
			HttpRequest request=new HttpRequest(context.GetSettings(),ComparisonFormatter.Create(context));
			request.SetAccept("application/json");
			source.SetRequest(request);
		}
	}
}
