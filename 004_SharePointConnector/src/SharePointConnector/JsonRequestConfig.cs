using EvdeFen.Sql;
using SharePointConnector;

namespace SharePointConnector
{
	/// <summary>
	/// Refresh flow that requests JSON responses.
	/// </summary>
	internal class JsonRequestConfig : OAuthRefreshFlow
	{
		public override void ConfigureFlow(ActionContext context,CodeChallengeSource source)
		{
			HttpRequest request=new HttpRequest(context.GetSettings(),ComparisonFormatter.Create(context));
			request.SetAccept("application/json");
			source.SetRequest(request);
		}
	}
}
