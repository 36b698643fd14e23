using System.Collections;
using System.Linq;

namespace HubSpotConnector
{
    /// <summary>
    /// Gives the URL a user opens to authorise the application: the authorisation page (beside
    /// the connection's URL property when set) with client_id and the form fields
    /// BuildAuthorizationParams adds; one row with URL.
    /// </summary>
    internal abstract class OAuthAuthorizationUrlBase : ConnectorBase2
    {
        public abstract void BuildAuthorizationParams(IConnectionSettings c, HttpClientRequest d);

        public void Execute(IConnectionSettings d)
        {
            ConnectionSettings connection = (ConnectionSettings)d.GetObject("connection");
            HttpClientRequest request = new HttpClientRequest();
            request.GetForm().Set("client_id", StringUtil.Coalesce(d.GetProperty("OAuthClientId"), connection.GetConnectionProperty("OAuthClientId")));
            BuildAuthorizationParams(d, request);
            string baseUrl = connection.GetConnectionProperty("URL");
            string page = (StringUtil.IsNullOrEmpty(baseUrl) ? "https://app.hubspot.com" : baseUrl.TrimEnd('/')) + "/oauth/authorize";
            d.SetColumnValue("URL", page + "?" + OAuthTokenRequestBase.Encode(request.GetForm()));
            d.WriteRow();
        }
    }
}
