using System.Collections;
using System.Linq;
using System.Text;

namespace HubSpotConnector
{
    /// <summary>
    /// Exchanges an authorisation code (the Verifier input or the OAuthVerifier property) for
    /// tokens: a form POST of grant_type, client_id, client_secret, code and the fields
    /// BuildTokenParams adds to the token endpoint; one row with OAuthAccessToken,
    /// OAuthRefreshToken and ExpiresIn.
    /// </summary>
    internal abstract class OAuthTokenRequestBase : ConnectorBase2
    {
        public abstract void BuildTokenParams(IConnectionSettings c, HttpClientRequest d);

        public void Execute(IConnectionSettings d)
        {
            ConnectionSettings connection = (ConnectionSettings)d.GetObject("connection");
            HttpClientRequest request = new HttpClientRequest();
            FormParameters form = request.GetForm();
            form.Set("grant_type", "authorization_code");
            form.Set("client_id", StringUtil.Coalesce(d.GetProperty("OAuthClientId"), connection.GetConnectionProperty("OAuthClientId")));
            form.Set("client_secret", StringUtil.Coalesce(d.GetProperty("OAuthClientSecret"), connection.GetConnectionProperty("OAuthClientSecret")));
            form.Set("code", StringUtil.Coalesce(d.GetProperty("Verifier"), connection.GetConnectionProperty("OAuthVerifier")));
            BuildTokenParams(d, request);
            string answer = new HttpRequest2(d, false).Send("POST", "https://api.hubapi.com/oauth/v1/token", Encoding.UTF8.GetBytes(Encode(form)), "application/x-www-form-urlencoded");
            k reader = new k();
            reader.q(answer);
            reader.m();
            d.SetColumnValue("OAuthAccessToken", reader.a("/json/access_token") ? reader.N() : null);
            d.SetColumnValue("OAuthRefreshToken", reader.a("/json/refresh_token") ? reader.N() : null);
            d.SetColumnValue("ExpiresIn", reader.a("/json/expires_in") ? reader.N() : null);
            d.WriteRow();
        }

        /// <summary>The fields (without empty values) as an encoded query string, sorted by name.</summary>
        internal static string Encode(FormParameters form) =>
            string.Join("&", StringUtil.GetKeys(form, true).Where(key => !StringUtil.IsNullOrEmpty((string)form.Get(key))).Select(key => StringUtil.UrlEncode(key) + "=" + StringUtil.UrlEncode((string)form.Get(key))));
    }
}
