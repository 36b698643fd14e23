/*
 * Gets a SAML response in two JSON calls on one shared HttpRequest. GetAccessToken posts a
 * client_credentials grant, authenticated by Basic clientId:clientSecret, to tokenUrl and reads
 * /json/access_token. GetSamlResponse then posts the user's name, password, app id and subdomain
 * to loginUrl with that token and returns /json/data. CreateRequest configures masking and
 * error-path lookup once, so both calls inherit it. The access token must be fetched first,
 * because the second call's bearer value depends on it.
 */
namespace SharePointConnector
{
	internal class JsonTokenAuthenticator : IFormatter
	{
		private readonly string loginUrl;
		private readonly string tokenUrl;
		private readonly string user;
		private readonly string password;
		private readonly string subdomain;
		private readonly string appId;
		private readonly string clientId;
		private readonly string clientSecret;
		private readonly ConnectionContext2 connection;

		public string FormatValue(ConnectionContext context)
		{
			var requestPacket = this.CreateRequest();
			var text = this.GetAccessToken(requestPacket);
			return this.GetSamlResponse(requestPacket, text);
		}

		// <summary>
		// Construct an HTTP request packet from connection properties.
		// </summary>
		// <returns></returns>
		private HttpRequest CreateRequest()
		{
			var request = DataTypeConverter.uD(this.connection);
			// access_token and refresh_token are listed as sensitive outputs. Output masking is
			// switched on just below.
			request.GetSensitiveOutputs().L(AttributeMatcher.yX(new string[]
			{
				"access_token",
				"refresh_token"
			}));
			request.SetMaskInputs(true);
			request.SetMaskOutputs(true);
			// Each error key lists two JSON locations, a flat one and one nested under status.
			// Either response shape can then supply the error message and code.
			var errorPaths = new ValueMap<string, string[]>();
			errorPaths.MI("errormessagepath", new string[]
			{
				"/json/message",
				"/json/status/message"
			});
			errorPaths.MI("errorcodepath", new string[]
			{
				"/json/statusCode",
				"/json/status/code"
			});
			request.AddErrorPaths(errorPaths);
			return request;
		}

		private string GetSamlResponse(HttpRequest request, string accessToken)
		{
			request.SetUrl(this.loginUrl);
			request.SetContentType("application/json");
			request.f("application/json");
			// The bearer string replaces the Basic string GetAccessToken passed to s on this same
			// request object.
			request.s("bearer:" + accessToken);
			var call = new HttpCall(request);
			string result;
			try
			{
				var body = new JsonBodyBuilder();
				body.p(false);
				body.h("/json/username_or_email", this.user, JsonValueWriters<JsonConstants>.String);
				body.h("/json/password", this.password, JsonValueWriters<JsonConstants>.String);
				body.h("/json/app_id", this.appId, JsonValueWriters<JsonConstants>.String);
				body.h("/json/subdomain", this.subdomain, JsonValueWriters<JsonConstants>.String);
				call.n(body.ToString());
				var text = new HttpResponseReader().h(call);
				var reader = new JsonParser();
				reader.L(true);
				reader.SetText(text);
				reader.U();
				reader.w("/json/data");
				// The /json/data value is unescaped and returned whole. No SAML extraction runs
				// here, unlike the other authenticators in this namespace.
				result = AttributeMatcher.DecodeEscapes(reader.p(), true);
			}
			finally
			{
				call.o();
			}

			return result;
		}

		private string GetAccessToken(HttpRequest request)
		{
			// Runs first in FormatValue. The URL, content types and credential string it sets are
			// all overwritten by GetSamlResponse afterwards.
			request.s("Basic " + AttributeMatcher.yR(this.clientId + ":" + this.clientSecret));
			request.SetContentType("application/json");
			request.f("application/json");
			request.SetUrl(this.tokenUrl);
			var call = new HttpCall(request);
			string result;
			try
			{
				// The request body is a fixed literal, so only the Basic client credentials vary
				// between calls.
				call.n("{\"grant_type\":\"client_credentials\"}");
				var text = new HttpResponseReader().h(call);
				var reader = new JsonParser();
				reader.L(true);
				reader.SetText(text);
				reader.U();
				reader.w("/json/access_token");
				result = AttributeMatcher.DecodeEscapes(reader.p(), true);
			}
			finally
			{
				call.o();
			}

			return result;
		}
	}
}
