using EvdeFen.Sql;
using System;

namespace SharePointConnector
{
	/*
	 * This class can be used to configure our temporary AWS credentials
	 * with a role that is meant to be assumed with an SAML assertion and an
	 * Amazon Resource Number (ARN) can be assumed with an SAML assertion that
	 * is generated from the lakeformation.saml library in order to tag this
	 * connection as one coming from Lake Formation
	 * 
	 * https://github.com/awslabs/aws-lake-formation-saml-library
	 */
	class LakeFormationSamlCredentials : StsClientBase
	{
		//An output object that can be used to configure our http request
		private String accessKeyId;
		private String secretAccessKey;
		private String sessionToken;
		private String expiration;

		public void RequestCredentials(IDataConnection aConnection, JsonNodeBuilder aSettings)
		{
			//An SAMLAssertion and both ARNs are required to support the flow
			string anAssertion = aSettings.jlu("SamlAssertion");
			string aRoleArn = aSettings.jlu("RoleARN");
			string aPrincipleArn = aSettings.jlu("PrincipalARN");

			//Set up our request body with required values for an assume role operation
			//The RoleArn, and PrincipleArn will have specific values specified to the user
			JsonNodeBuilder metadataHeaders = JsonObjectFactory.T();
			AttributeMatcher.JT(metadataHeaders, AmazonErrorPaths.JsonMessageXPaths, null);

			var connectionSettings = new HttpRequest(aSettings, aConnection.GetLogger());
			connectionSettings.f("application/json");
			connectionSettings.SetContentType("application/json");
			connectionSettings.AddErrorPaths(metadataHeaders);

			JsonBodyBuilder jsonBody = new JsonBodyBuilder();
			jsonBody.p(true);
			jsonBody.h("/json/RoleArn", aRoleArn, JsonValueWriters<JsonConstants>.String);
			jsonBody.h("/json/PrincipalArn", aPrincipleArn, JsonValueWriters<JsonConstants>.String);
			jsonBody.h("/json/SAMLAssertion", anAssertion, JsonValueWriters<JsonConstants>.String);

			HttpCall request = new HttpCall(connectionSettings);
			try
			{
				request.n(jsonBody.ToString());

				//Set our request url and headers to use during the operation
				connectionSettings.AddHeader("x-amz-date", DateTimeValue2.D().jSI("yyyyMMdd'T'HHmmssZ"));

				//Set up the Service Authentication endpoint that is specific to AWS Lake Formation
				string configuredRegion = aSettings.jlu("Region");
				//If region is already resolved, we won't have to resolve it again
				if (AttributeMatcher.IsNullOrEmpty(AwsRegionMapper.ToRegionKey(configuredRegion))){configuredRegion = AwsRegionMapper.ResolveRegion(configuredRegion);}

				string serviceUrl = "https://lakeformation." + AwsRegionMapper.BuildEndpoint(configuredRegion) + 
					"/AssumeDecoratedRoleWithSAML";
				connectionSettings.SetUrl(serviceUrl);

				//Send the request needed to generate temporary credentials
				string response = new HttpResponseReader().D(request, "POST");

				//Parse our JSON response for our credentials
				JsonParser jsonParser = new JsonParser();
				jsonParser.L(true);
				jsonParser.SetText(response);
				jsonParser.U();

				// Parse the access key ID
				accessKeyId = GetRequiredValue(jsonParser, "/json/AccessKeyId", 
					"Unable to retrieve the AccessKeyID from AWS Lake Formation.");

				// Parse the secret access key
				secretAccessKey = GetRequiredValue(jsonParser, "/json/SecretAccessKey", 
					"Unable to retrieve the SecretAccessKey from AWS Lake Formation.");

				// Parse the session token
				sessionToken = GetRequiredValue(jsonParser, "/json/SessionToken", 
					"Unable to retrieve the SessionToken from AWS Lake Formation.");

				// Parse the expiration
				string expirationString = GetRequiredValue(jsonParser, "/json/Expiration", 
					"Unable to retrieve the Expiration time from AWS Lake Formation.");

				DateTimeValue2 expirationDate = DateTimeValue2.K((long)double.Parse(expirationString), true);
				expiration = expirationDate.ToString();
			}
			finally
			{
				request.o();
			}
		}

		private string GetRequiredValue(JsonParser aJSONParser, string aPath, string anErrorMessage)
		{
			if (aJSONParser.y(aPath))
			{
				aJSONParser.w(aPath);
				return (AttributeMatcher.DecodeEscapes(aJSONParser.p(), true));
			}

			throw new ConnectorException("500", anErrorMessage);
		}

		public string GetAccessKeyId()
		{
			return accessKeyId;
		}

		public string GetSecretAccessKey()
		{
			return secretAccessKey;
		}

		public string GetSessionToken()
		{
			return sessionToken;
		}

		public string GetExpiration()
		{
			return expiration;
		}
	}
}
