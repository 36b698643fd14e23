using System;
using EvdeFen.Sql;

namespace SharePointConnector
{
	/*
	 * This class handles all the logic related to Cognito authentication.
	 * It is used specifically when we have a User Pool and/or an Identity Pool configured.
	 * It will generate temporary AWS credentials and return them which can then be used
	 * for an AWS request.
	 */
	class CognitoAuthenticator
	{
		private static LargeInteger LargePrime = new LargeInteger("FFFFFFFFFFFFFFFFC90FDAA22168C234C4C6628B80DC1CD129024E088A67CC74020BBEA63B139B22514A08798E3404DDEF9519B3CD3A431B302B0A6DF25F14374FE1356D6D51C245E485B576625E7EC6F44C42E9A637ED6B0BFF5CB6F406B7EDEE386BFB5A899FA5AE9F24117C4B1FE649286651ECE45B3DC2007CB8A163BF0598DA48361C55D39A69163FA8FD24CF5F83655D23DCA3AD961C62F356208552BB9ED529077096966D670C354E4ABC9804F1746C08CA18217C32905E462E36CE3BE39E772C180E86039B2783A2EC07A28FB5C55DF06F4C52C9DE2BCBF6955817183995497CEA956AE515D2261898FA051015728E5A8AAAC42DAD33170D04507A33A85521ABDF1CBA64ECFB850458DBEF0A8AEA71575D060C7DB3970F85A6E1E4C7ABF5AE8CDB0933D71E8C94E04A25619DCEE3D2261AD2EE6BF12FFA06D98A0864D87602733EC86A64521F2B18177B200CBBE117577A615D6C770988C0BAD946E208E24FA074E5AB3143DB5BFCE0FD108E4B82D120A93AD2CAFFFFFFFFFFFFFFFF", 16);
		private static LargeInteger Generator = LargeInteger.ValueOf(2L);

		// The Connection's Properties
		private readonly JsonNodeBuilder settings;
		private readonly ConnectionContext2 connection;

		// The OAuth Access Token received from the authorization step
		private string accessToken;
		// The expiration time of the access Token
		private string expiresIn;

		// The Id token received from the authorization step
		private string idToken;

		// The Refresh token received from the authorization step
		private string refreshToken;

		//The temporary credentials generated to be used in the request
		private string accessKeyId;
		private string secretKey;
		private string sessionToken;
		private string expiration;

		public CognitoAuthenticator(ConnectionContext2 anAwsConnection)
		{
			connection = anAwsConnection;
			settings = JsonObjectFactory.T();
			DataTypeConverter.J(this.settings, anAwsConnection);
			settings.cB("AwsUserPoolId", anAwsConnection.GetConnectionProperty("AwsUserPoolId"));
			settings.cB("AwsUserPoolClientAppId", anAwsConnection.GetConnectionProperty("AwsUserPoolClientAppId"));
			settings.cB("AwsUserPoolClientAppSecret", anAwsConnection.GetConnectionProperty("AwsUserPoolClientAppSecret"));
			settings.cB("AwsIdentityPoolId", anAwsConnection.GetConnectionProperty("AwsIdentityPoolId"));
			settings.cB("user", anAwsConnection.GetConnectionProperty("user"));
			settings.cB("password", anAwsConnection.GetConnectionProperty("password"));
			settings.cB("CognitoResolvedRegion", AwsRegionMapper.ResolveRegion(anAwsConnection.GetConnectionProperty("AwsCognitoRegion")));
			settings.cB("authscheme", anAwsConnection.GetConnectionProperty("authscheme"));

			string aUserPoolId = settings.jlu("AwsUserPoolId");
			string[] userPoolIdSplit = AttributeMatcher.Split(aUserPoolId, true, "_");
			if (userPoolIdSplit.Length < 2) {
				throw new ConnectorException("Connection", "User Pool Id must match the following format region_id, for example us-east-1_00000000");
			}
			settings.cB("UserPoolIdWithoutRegion", userPoolIdSplit[1]);

			//Compute a formatted User Pool Id to be used in IDP requests
			settings.cB("FormattedUserPoolId", AttributeMatcher.DX("cognito-idp.{0}.amazonaws.com/{1}", new string[] { settings.jlu("CognitoResolvedRegion"), aUserPoolId }));

			//Compute a Secret based on the Username, Client Id and Client Secret assigned to a User Pool. This Secret is 
			//used in every request during authentication
			String userPoolClientAppSecret = settings.jlu("AwsUserPoolClientAppSecret");
			if (!AttributeMatcher.IsNullOrEmpty(userPoolClientAppSecret))
			{
				//Compute concatenated data
				byte[] concatenatedData = AttributeMatcher.DW(settings.jlu("user") + settings.jlu("AwsUserPoolClientAppId"), "utf-8");

				settings.cB("SecretHashBase64Encoded", AttributeMatcher.yI(DataTypeConverter.ComputeHmac("HmacSHA256", AttributeMatcher.DW(userPoolClientAppSecret, "utf-8"), concatenatedData)));
			}
		}

		/// <summary>
		/// Generates access and id tokens from the authenticated user.
		/// An access token is then used to generate temporary credentials 
		/// that can be then used to send AWS requests.
		/// </summary>
		public void Authenticate()
		{
			string password = settings.jlu("password");

			string response;
			if (AttributeMatcher.EqualsIgnoreCase(settings.jlu("authscheme"), "AwsCognitoSrp"))
			{
				//Go through SRP Authentication flow
				response = RunSrpAuthentication();
			}
			else
			{
				//Go through the regular username/password authentication flow
				response = InitiateAuth("USER_PASSWORD_AUTH", password);
			}
			//Process the access token and id token
			ProcessAuthenticationResult(null, response);
		}

		/// <summary>
		/// Generates the access and id tokens for the authenticated user. Then uses the id
		/// token to generate temporary credentials that can be used to send AWS requests.
		/// </summary>
		public void FetchCredentials()
		{
			Authenticate();

			//Using the perviously generated id token, get temporary credentials using the Identity Pool
			HttpCall getIdRequest = CreateRequest("AWSCognitoIdentityService.GetCredentialsForIdentity");
			getIdRequest.n("{\"IdentityId\": \"" + GetIdentityId() + "\"," +
				"\"Logins\":{\"" + settings.jlu("FormattedUserPoolId") + "\":\"" + idToken + "\"}}");
			string getIdResponse = new HttpResponseReader().h(getIdRequest);

			try
			{
				JsonParser jsonParser = CreateJsonParser(getIdResponse);

				jsonParser.w("/json/Credentials/AccessKeyId");
				accessKeyId = jsonParser.p();

				jsonParser.w("/json/Credentials/SecretKey");
				secretKey = jsonParser.p();

				jsonParser.w("/json/Credentials/SessionToken");
				sessionToken = jsonParser.p();

				jsonParser.w("/json/Credentials/Expiration");
				expiration = jsonParser.p();
			}
			catch (ParseException e)
			{
				throw DynamoDbErrorMessages.CreateException("500", AttributeMatcher.GetMessage(e));
			}
		}

		/// <summary>
		/// Gets the new id, access and refresh tokens. Requires a refresh token.
		/// </summary>
		public void RefreshTokens()
		{
			//Get our refresh token
			string refreshToken = GetStoredRefreshToken();

			JsonBodyBuilder jsonBody = new JsonBodyBuilder();
			jsonBody.h("/json/AuthFlow", "REFRESH_TOKEN_AUTH", JsonValueKind.String);
			jsonBody.h("/json/AuthParameters/REFRESH_TOKEN", refreshToken, JsonValueKind.String);
			if (!AttributeMatcher.IsNullOrEmpty(settings.jlu("AwsUserPoolClientAppSecret")))
			{
				jsonBody.h("/json/AuthParameters/SECRET_HASH",
					settings.jlu("SecretHashBase64Encoded"), JsonValueKind.String);
			}
			jsonBody.h("/json/ClientId", settings.jlu("AwsUserPoolClientAppId"), JsonValueKind.String);

			//Send the intitiate auth request
			HttpCall initiateAuthRequest = CreateRequest("AWSCognitoIdentityProviderService.InitiateAuth");
			initiateAuthRequest.n(jsonBody.ToString());
			ProcessAuthenticationResult(refreshToken, new HttpResponseReader().h(initiateAuthRequest));
		}

		private void ProcessAuthenticationResult(String aPreviousRefreshToken, String aResponse)
		{
			//Once response is received, extract our tokens from it
			try
			{
				JsonParser jsonParser = CreateJsonParser(aResponse);

				jsonParser.w("/json/AuthenticationResult/AccessToken");
				accessToken = jsonParser.p();

				jsonParser.w("/json/AuthenticationResult/ExpiresIn");
				expiresIn = jsonParser.p();

				jsonParser.w("/json/AuthenticationResult/IdToken");
				idToken = jsonParser.p();

				if (jsonParser.a("/json/AuthenticationResult/RefreshToken"))
				{
					jsonParser.w("/json/AuthenticationResult/RefreshToken");
					refreshToken = jsonParser.p();
				}
				//This occurs on a Refresh Token flow. If the Refresh Token response isn't defined, set our 
				//Refresh Token to the one that we used initally (since it is still valid)
				else if (!AttributeMatcher.IsNullOrEmpty(aPreviousRefreshToken))
				{
					refreshToken = aPreviousRefreshToken;
				}
			}
			catch (ParseException e)
			{
				throw DynamoDbErrorMessages.CreateException("500", AttributeMatcher.GetMessage(e));
			}
		}

		private string InitiateAuth(string anAuthFlow, string anAuthChallengeResponse)
		{
			JsonBodyBuilder jsonBody = new JsonBodyBuilder();
			jsonBody.h("/json/AuthFlow", anAuthFlow, JsonValueKind.String);
			jsonBody.h("/json/AuthParameters/USERNAME", settings.jlu("user"), JsonValueKind.String);

			if (AttributeMatcher.EqualsIgnoreCase(anAuthFlow, "USER_PASSWORD_AUTH"))
			{
				jsonBody.h("/json/AuthParameters/PASSWORD", anAuthChallengeResponse, JsonValueKind.String);
			}
			else if (AttributeMatcher.EqualsIgnoreCase(anAuthFlow, "USER_SRP_AUTH"))
			{
				jsonBody.h("/json/AuthParameters/SRP_A", anAuthChallengeResponse, JsonValueKind.String);
			}

			if (!AttributeMatcher.IsNullOrEmpty(settings.jlu("AwsUserPoolClientAppSecret")))
			{
				jsonBody.h("/json/AuthParameters/SECRET_HASH",
					settings.jlu("SecretHashBase64Encoded"), JsonValueKind.String);
			}

			jsonBody.h("/json/ClientId", settings.jlu("AwsUserPoolClientAppId"), JsonValueKind.String);

			HttpCall initiateAuthRequest = CreateRequest("AWSCognitoIdentityProviderService.InitiateAuth");
			initiateAuthRequest.n(jsonBody.ToString());
			return new HttpResponseReader().h(initiateAuthRequest);
		}

		/// <summary>
		/// Runs the SRP authentication protocol flow
		/// </summary>
		private string RunSrpAuthentication()
		{
			int numBits = 128;

			//Compute SRP_A
			//The a value is suppose to be <= N (Large prime number) - https://tools.ietf.org/html/rfc2945
			//There's a very very small chance that this will break. We will check for it nonetheless
			LargeInteger a = new LargeInteger(1, DataTypeConverter.RandomBytes(numBits)).Mod(LargePrime);
			LargeInteger A = Generator.ModPow(a, LargePrime);
			if (A.Mod(LargePrime).Equals(LargeInteger.Zero))
			{
				throw new ConnectorException("500", "A % N cannot be zero");
			}

			string restOfResponse = InitiateAuth("USER_SRP_AUTH", A.ToString(16));

			//Update the data in our connection for use in subsequent requests. These are computed
			//during the response of our authentication request
			ProcessChallengeParameters(restOfResponse);

			//The official AWS SDK also uses this format. This will be incorporated in our 
			//signature
			string timestamp = DateTimeValue2.D().jSI("ddd MMM d HH:mm:ss UTC yyyy");

			//Initialize our data blocks for use in the signature
			string secretBlock = settings.jlu("SecretBlock");
			byte[] key = ComputePasswordAuthenticationKey(a, A);

			//Build out response data and create our message digest for use in the auth response
			byte[][] concatenateByteArray = new byte[][]
				{
					AttributeMatcher.DW(settings.jlu("UserPoolIdWithoutRegion"), "utf-8"),
					AttributeMatcher.DW(settings.jlu("UserIdForSrp"), "utf-8"),
					AttributeMatcher.yl(secretBlock),
					AttributeMatcher.DW(timestamp, "utf-8")
				};

			byte[] signature = DataTypeConverter.ComputeHmac("HmacSHA256", key, AttributeMatcher.ge(concatenateByteArray));

			//Build out our request in JSON format
			JsonBodyBuilder jsonBody = new JsonBodyBuilder();
			jsonBody.h("/json/ClientId", settings.jlu("AwsUserPoolClientAppId"), JsonValueKind.String);
			jsonBody.h("/json/ChallengeName", "PASSWORD_VERIFIER", JsonValueKind.String);
			jsonBody.h("/json/ChallengeResponses/PASSWORD_CLAIM_SECRET_BLOCK", secretBlock, JsonValueKind.String);
			jsonBody.h("/json/ChallengeResponses/PASSWORD_CLAIM_SIGNATURE", AttributeMatcher.yI(signature), JsonValueKind.String);
			jsonBody.h("/json/ChallengeResponses/TIMESTAMP", timestamp, JsonValueKind.String);
			jsonBody.h("/json/ChallengeResponses/USERNAME", settings.jlu("Username"), JsonValueKind.String);
			if (!AttributeMatcher.IsNullOrEmpty(settings.jlu("SecretHashBase64Encoded")))
			{
				jsonBody.h("/json/ChallengeResponses/SECRET_HASH", settings.jlu("SecretHashBase64Encoded"), JsonValueKind.String);
			}

			HttpCall authChallengeRequest = CreateRequest("AWSCognitoIdentityProviderService.RespondToAuthChallenge");
			authChallengeRequest.n(jsonBody.ToString());
			return new HttpResponseReader().h(authChallengeRequest);
		}

		//Update state using the results of the srp authentication response
		private void ProcessChallengeParameters(String anAuthChallengeResponse)
		{
			try
			{
				JsonParser jsonParser = CreateJsonParser(anAuthChallengeResponse);

				jsonParser.w("/json/ChallengeParameters/SALT");
				settings.cB("SaltHex", jsonParser.p());

				jsonParser.w("/json/ChallengeParameters/SECRET_BLOCK");
				settings.cB("SecretBlock", jsonParser.p());

				jsonParser.w("/json/ChallengeParameters/SRP_B");
				settings.cB("SRP_B", jsonParser.p());

				//Need to check if SRP_B % N = 0. If true, abort the auth
				LargeInteger B = new LargeInteger(settings.jlu("SRP_B"), 16);
				if (B.Mod(LargePrime).Equals(LargeInteger.Zero))
				{
					throw new ConnectorException("500", "SRP error, B % N cannot be zero");
				}

				jsonParser.w("/json/ChallengeParameters/USER_ID_FOR_SRP");
				settings.cB("UserIdForSrp", jsonParser.p());

				jsonParser.w("/json/ChallengeParameters/USERNAME");
				settings.cB("Username", jsonParser.p());
			}
			catch (ParseException e)
			{
				throw DynamoDbErrorMessages.CreateException("500", AttributeMatcher.GetMessage(e));
			}
		}

		/// <summary>
		/// Using our Id Token from the authenticated OAuth user, get the corresponding ID from the Identity pool
		/// </summary>
		private string GetIdentityId()
		{
			try
			{
				HttpCall getIdRequest = CreateRequest("AWSCognitoIdentityService.GetId");
				getIdRequest.n("{\"IdentityPoolId\": \"" + settings.jlu("AwsIdentityPoolId") + "\"," +
					"\"Logins\":{\"" + settings.jlu("FormattedUserPoolId") + "\":\"" + idToken + "\"}}");
				string getIdResponse = new HttpResponseReader().h(getIdRequest);

				JsonParser jsonParser = CreateJsonParser(getIdResponse);
				jsonParser.w("/json/IdentityId");
				return jsonParser.p();
			}
			catch (Exception e)
			{
				throw DynamoDbErrorMessages.CreateException("500", AttributeMatcher.GetMessage(e));
			}
		}

		/// <summary>
		/// Computes the hkdf value needed for SRP
		/// </summary>
		/// <param name="aSmallAValue">The random a value used to compute A</param>
		/// <param name="aLargeAValue">The A value sent to Cognito</param>
		private byte[] ComputePasswordAuthenticationKey(LargeInteger aSmallAValue, LargeInteger aLargeAValue)
		{
			//Compute SRP_B
			LargeInteger bValue = new LargeInteger(settings.jlu("SRP_B"), 16);

			//Do the hashing for u
			byte[][] concatenateByteArray = new byte[][]
				{
					aLargeAValue.ToByteArray(),
					bValue.ToByteArray()
				};

			byte[] aTobHash = DataTypeConverter.db("SHA256", AttributeMatcher.ge(concatenateByteArray));
			LargeInteger u = new LargeInteger(1, aTobHash);

			//If u is 0, abort the operation
			if (u.Equals(LargeInteger.Zero))
			{
				throw new ConnectorException("500", "Hash of A and B cannot be zero");
			}

			//https://github.com/aws/amazon-cognito-identity-js/blob/master/src/AuthenticationHelper.js#L128
			byte[] initalHash = DataTypeConverter.db("SHA256", AttributeMatcher.DW(settings.jlu("UserPoolIdWithoutRegion")
				+ settings.jlu("UserIdForSrp") + ":" + settings.jlu("password"), "utf-8"));

			//Now hash the salt and our initial computed hash
			LargeInteger computedSalt = new LargeInteger(settings.jlu("SaltHex"), 16);

			//The official AWS SDK has us pad the values in order to compute the second hash. Early
			//testing has shown this is not necessary
			byte[][] concatenateByteArray3 = new byte[][]
				{
					computedSalt.ToByteArray(),
					initalHash
				};

			byte[] xValueToHash = DataTypeConverter.db("SHA256", AttributeMatcher.ge(concatenateByteArray3));
			LargeInteger xValue = new LargeInteger(1, xValueToHash);

			//Now compute the shared secret
			//https://github.com/aws/amazon-cognito-identity-js/blob/master/src/AuthenticationHelper.js#L189
			//https://github.com/aws/amazon-cognito-identity-js/blob/master/src/AuthenticationHelper.js#L271

			byte[] gToHash = DataTypeConverter.db("SHA256", AttributeMatcher.ge(new byte[][] { LargePrime.ToByteArray(), Generator.ToByteArray() }));
			LargeInteger g = new LargeInteger(1, gToHash);

			LargeInteger sValue = bValue.Subtract(
				g.Multiply(
					Generator.ModPow(xValue, LargePrime)
				)
			).ModPow(aSmallAValue.Add(u.Multiply(xValue)), LargePrime).Mod(LargePrime);

			//Generate our s value
			return ComputeHkdf(u.ToByteArray(), sValue.ToByteArray());
		}

		/// <summary>
		/// Computes the HKDF value given a 128 bit key and a random integer
		/// </summary>
		/// <param name="aKey">A 128bit key</param>
		/// <param name="anInfo">A non-zero integer</param>
		private byte[] ComputeHkdf(byte[] aKey, byte[] anInfo)
		{
			//Assumes a 128 bit key
			int hkdfLength = 16;
			byte[] prk = DataTypeConverter.ComputeHmac("HmacSHA256", aKey, anInfo);
			byte[] hkdf = new byte[hkdfLength];
			byte[] previous = new byte[0];
			for (int i = 0, countByte = 1; i < hkdfLength; countByte++)
			{
				//Rfc5869 https://tools.ietf.org/html/rfc5869

				//Concatenating our previous hash with the info string and the counter
				byte[][] concatenateByteArray = new byte[][]
				{
					previous,
					AttributeMatcher.DW("Caldera Derived Key", "utf-8"),
					new byte[]{(byte)countByte}
				};

				previous = DataTypeConverter.ComputeHmac("HmacSHA256", prk, AttributeMatcher.ge(concatenateByteArray));

				for (int j = 0; j < previous.Length && i < hkdfLength; i++, j++)
				{
					hkdf[i] = previous[j];
				}
			}
			return hkdf;
		}

		private JsonParser CreateJsonParser(string input)
		{
			JsonParser jsonParser = new JsonParser();
			jsonParser.L(true);
			jsonParser.x("StringProcessingOptions=3");
			jsonParser.SetText(input);
			jsonParser.U();

			return jsonParser;
		}

		//Extract our refresh token from the _persist_credentials connection property
		private string GetStoredRefreshToken()
		{
			string credsToken = connection.GetConnectionProperty("_persist_credentialstoken");
			if (credsToken.Length > 0)
			{
				string[] values = AttributeMatcher.Split(credsToken, true, ';');
				foreach(var v in values){
					string aKey = StringHelper.Substring(v, 0, v.IndexOf('='));
					string aValue = StringHelper.Substring(v, v.IndexOf('=') + 1);
					if (AttributeMatcher.EqualsIgnoreCase(aKey, "_refreshToken"))
					{
						return aValue;
					}
				}
			}
			return "";
		}

		/// <summary>
		/// Builds out a HTTPRequest object that can be sent to either the Cognito Identity Service
		/// or User Pool Service
		/// </summary>
		/// <param name="aTargetHeader">The header needed to route the request</param>
		private HttpCall CreateRequest(string aTargetHeader)
		{
			HttpRequest requestCreator = new HttpRequest(settings, connection.GetLogger());
			requestCreator.SetContentType("application/x-amz-json-1.1");
			if (AttributeMatcher.EqualsIgnoreCase(aTargetHeader, "AWSCognitoIdentityService.GetId") ||
				AttributeMatcher.EqualsIgnoreCase(aTargetHeader, "AWSCognitoIdentityService.GetCredentialsForIdentity"))
			{
				//We are making a call to the Identity Service, no need for a Secret value 
				requestCreator.s(null);

				//Url needs to have an extra identity value
				requestCreator.SetUrl(AttributeMatcher.DX("https://cognito-identity.{0}.amazonaws.com/", new string[] { settings.jlu("CognitoResolvedRegion") }));
			}
			else
			{
				requestCreator.SetUrl(AttributeMatcher.DX("https://cognito-idp.{0}.amazonaws.com/", new string[] { settings.jlu("CognitoResolvedRegion") }));
			}

			if (!AttributeMatcher.IsNullOrEmpty(aTargetHeader))
			{
				requestCreator.AddHeader("x-amz-target", aTargetHeader);
			}

			return new HttpCall(requestCreator);
		}

		public string GetAccessKeyId()
		{
			return accessKeyId;
		}

		public string GetSecretKey()
		{
			return secretKey;
		}

		public string GetSessionToken()
		{
			return sessionToken;
		}

		public string GetExpiration()
		{
			return expiration;
		}

		public string GetAccessToken()
		{
			return accessToken;
		}

		public string GetExpiresIn()
		{
			return expiresIn;
		}

		public string GetIdToken()
		{
			return idToken;
		}

		public string GetRefreshToken()
		{
			return refreshToken;
		}
	}
}
