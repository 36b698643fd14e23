/*
 * Exchanges either an API key or a refresh token for an OAuth token. It posts a form-encoded body
 * to the IAM token endpoint, parses the JSON reply and emits one output record carrying the access
 * token, refresh token and expiry. Both sensitive inputs and sensitive outputs are registered for
 * masking before the call is made.
 */
using EvdeFen.Sql;

#nullable disable
namespace SharePointConnector
{
  internal class IbmTokenAction : ICommand
  {
    public void Execute(ConnectionContext context)
    {
        HttpRequest request = new HttpRequest(context.GetInput(), DataTypeConverter.GetLogger(context));
        request.SetUrl("https://iam.bluemix.net/identity/token");
        request.s("Basic " + AttributeMatcher.yR(""));
        request.SetContentType("application/x-www-form-urlencoded");
        request.SetMaskInputs(true);
        request.GetSensitiveInputs().Add("refresh_token");
        request.SetMaskOutputs(true);
        request.GetSensitiveOutputs().Add("access_token");
        request.GetSensitiveOutputs().Add("refresh_token");
        request.GetErrorPaths().Add("/json/errorMessage");
        request.GetErrorCodePaths().Add("/json/errorCode");
        HttpCall call = new HttpCall(request);
        // The isRefreshToken input, false when absent, picks the grant. True sends the
        // oauthrefreshtoken value with grant_type=refresh_token; otherwise the apikey grant is
        // sent.
        if (AttributeMatcher.ToBoolean(context.GetInput("isRefreshToken"), false))
          call.n("refresh_token=" + context.GetInput("oauthrefreshtoken") + "&grant_type=refresh_token");
        else
          call.n("apikey=" + context.GetInput("apikey") + "&grant_type=urn:ibm:params:oauth:grant-type:apikey");
        string responseText = new HttpResponseReader().h(call);
        ErrorHandler handler = new ErrorHandler(context);
        handler.D((PropertyDictionary) null, "/json", true);
        handler.a(responseText);
        ItemList<JsonNodeBuilder> rows = handler.L();
        // When the reply parses to no rows, no output record is pushed at all.
        if (rows.GetCount() <= 0)
          return;
        string accessToken = rows.Get(0).jlu("access_token");
        string refreshToken = rows.Get(0).jlu("refresh_token");
        string expiresIn = rows.Get(0).jlu("expires_in");
        context.SetOutput("OAuthAccessToken", accessToken);
        context.SetOutput("OAuthRefreshToken", refreshToken);
        context.SetOutput("ExpiresIn", expiresIn);
        context.PushRecord();
    }

    public string GetDefaultValue() => null;
  }
}
