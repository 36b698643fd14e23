using System;
using EvdeFen.Sql;

namespace SharePointConnector
{
	/*
	 * This class can be used to retrieve temporary AWS credentials with a 
	 * role that is configured to the Amazon EC2 instance as a means of 
	 * authenticating the driver.
	 *
	 * By default, this will use the metadata endpoint to retrieve the names
	 * of the available IAM roles. We will send a request to the Security 
	 * Credentials endpoint to retrieve temporary credentials using the first
	 * available IAM role
	 * 
	 * In the case where IMDSv2 is enforced, we are also supporting an instance
	 * of authorizing using a token generated using a PUT request to the 
	 * metadata endpoint [1]
	 * 
	 * [1] - https://docs.aws.amazon.com/AWSEC2/latest/UserGuide/instancedata-data-retrieval.html
	 */
	class InstanceMetadataCredentials
	{
		// The Connection's Properties
		private readonly ConnectionContext2 connection;

		//An output object that can be used to configure our http request
		//This procedure assumes that a role has been configured to our EC2 instances
		private string accessKeyId;
		private string secretAccessKey;
		private string token;
		private string expiration;

		private readonly string tokenTtlHeader = "X-aws-ec2-metadata-token-ttl-seconds";
		private readonly string tokenHeader = "X-aws-ec2-metadata-token";

		public InstanceMetadataCredentials(ConnectionContext2 aConnection)
		{
			connection = aConnection;
		}

		public void LoadCredentials(JsonNodeBuilder aSettings)
		{
			HttpRequest requestCreator = new HttpRequest(aSettings, connection.GetLogger());
			HttpCall request = new HttpCall(requestCreator);

			requestCreator.SetMaskOutputs(true);
			requestCreator.SetMaskInputs(true);

			requestCreator.GetSensitiveInputs().Add(tokenHeader);
			//A role has been configured, need to retrieve the available IAM roles
			//To do so, we need to know if we are trying to implement IMDSv2 and if
			//connectivity to http://169.254.169.254/latest/meta-data is available

			//If so, we need to get a metadata token and send it with all subsequent attempts
			//otherwise, we will send the token request with whatever requests IMDSv1 data
			if (!IsMetadataAvailableWithoutToken(aSettings))
			{
				string aToken = GetMetadataToken(aSettings);
				if (aToken != null)
				{
					requestCreator.AddHeader(tokenHeader, aToken.Trim());
				}
			}

			string iAMroles;
			try
			{
				//Set our Url to the location where we retrieve credentials from an IAM Role
				requestCreator.SetUrl("http://169.254.169.254/latest/meta-data/iam/security-credentials");
				iAMroles = new HttpResponseReader().D(request, "GET");
			}
			catch (Exception)
			{
				//Some AWS services will try to connect to the metadata endpoint,
				//even if they aren't in an EC2 instance.
				try
				{
					requestCreator.SetUrl("http://169.254.169.254/latest/meta-data/iam/info");
					iAMroles = new HttpResponseReader().D(request, "GET");
				}
				catch (Exception) 
				{
					throw DynamoDbErrorMessages.CreateException("500", DynamoDbErrorMessages.FormatMessage("Unable to get Amazon EC2 credentials. Please make sure a Role is configured."));
				}

				//If the above request returned a 200 status code, check if the response
				//has an enabled IAM role with an InstanceProfileArn key present. If not,
				//terminate the operation
				if (!AttributeMatcher.IsNullOrEmpty(iAMroles) && iAMroles.Trim().StartsWith("{"))
				{
					JsonParser jsonParser = new JsonParser();
					jsonParser.SetText(iAMroles);
					jsonParser.U();

					if (jsonParser.y("/json/InstanceProfileArn"))
					{
						iAMroles = AttributeMatcher.DecodeEscapes(jsonParser.p(), true);
						iAMroles = StringHelper.Substring(iAMroles, iAMroles.LastIndexOf('/') + 1);
					}
					else
					{
						throw DynamoDbErrorMessages.CreateException("500", DynamoDbErrorMessages.FormatMessage("Unable to get Amazon EC2 credentials. Please make sure a Role is configured."));
					}
				}
				else
				{
					throw DynamoDbErrorMessages.CreateException("500", DynamoDbErrorMessages.FormatMessage("Unable to get Amazon EC2 credentials. Please make sure a Role is configured."));
				}
			}

			//If the above step is successful, we have at least an IAM role that we can fetch credentials from
			try
			{
				//Allow 404 status code from now, we'll want to handle this differently
				requestCreator.SetAcceptAnyStatus(true);
				requestCreator.SetUrl("http://169.254.169.254/latest/meta-data/iam/security-credentials/" + AttributeMatcher.yK(iAMroles));
				iAMroles = new HttpResponseReader().D(request, "GET");
			}
			catch (Exception)
			{
				throw DynamoDbErrorMessages.CreateException("500", DynamoDbErrorMessages.FormatMessage("Unable to get Amazon EC2 credentials. Please make sure a Role is configured."));
			}

			//if not empty, we have a response from our fetch for temporary credentails (200 status code)
			// this response has to start with { to be valid
			if (!AttributeMatcher.IsNullOrEmpty(iAMroles) && iAMroles.Trim().StartsWith("{"))
			{
				//Parse our response JSON
				JsonParser jsonParser = new JsonParser();
				jsonParser.L(true);
				jsonParser.SetText(iAMroles);
				jsonParser.U();

				//For some reason this operation can return a 200 status code with an
				//error message. Extract our credentials otherwise
				if (jsonParser.a("/json/Code")
					&& jsonParser.a("/json/Message"))
				{
					//Throw an error with the specified code text and error message
					jsonParser.w("/json/Code");
					string code = AttributeMatcher.DecodeEscapes(jsonParser.p(), true);

					jsonParser.w("/json/Message");
					string errorMessage = AttributeMatcher.DecodeEscapes(jsonParser.p(), true);

					throw DynamoDbErrorMessages.CreateException(code, errorMessage);
				}
				else
				{
					//If there was no error message, then this ouput is valid and can be set
					//in our connection 
					jsonParser.w("/json/AccessKeyId");
					accessKeyId = AttributeMatcher.DecodeEscapes(jsonParser.p(), true);

					jsonParser.w("/json/SecretAccessKey");
					secretAccessKey = AttributeMatcher.DecodeEscapes(jsonParser.p(), true);

					jsonParser.w("/json/Token");
					token = AttributeMatcher.DecodeEscapes(jsonParser.p(), true);

					jsonParser.w("/json/Expiration");
					expiration = AttributeMatcher.DecodeEscapes(jsonParser.p(), true);
				}
			}
			else
			{
				throw DynamoDbErrorMessages.CreateException("500", 
					DynamoDbErrorMessages.FormatMessage("Unable to get Amazon EC2 credentials. Please make sure a Role is configured."));
			}
		}

		/// <summary>
		/// Validates if the EC2 instance can access the metadata endpoint without sending a session token
		/// </summary>
		/// <param name="aSettings">The deserialized connection string properties</param>
		/// <returns>Returns true or false depending on the availability of the status check</returns>
		private bool IsMetadataAvailableWithoutToken(JsonNodeBuilder aSettings)
		{
			//Configure our http request to validate a connection can be made to the metadata endpoint without a token
			HttpRequest requestCreator = new HttpRequest(aSettings, connection.GetLogger());

			//The base URL for IMDSv1 requests.
			requestCreator.SetUrl("");

			bool requestStatus;
			try
			{
				//Throw an exception if we got anything other than a 200 response
				new HttpCall(requestCreator).L();
				requestStatus = true;
			}
			catch (ConnectorException e)
			{
				string anErrorMessage = AttributeMatcher.GetMessage(e);
				connection.SH(AttributeMatcher.DM("Error retrieving instance metadata without a token: {0}.",
					anErrorMessage), 1);
				requestStatus = false;
			}

			return requestStatus;
		}

		private string GetMetadataToken(JsonNodeBuilder aSettings)
		{
			//Use a PUT request to this endpoint to retrieve a session token and set its timeout
			//to 300 seconds
			try
			{
				connection.SH("Attempting to retrieve an IMDSv2 Metadata Token.", 1);
				HttpRequest requestCreator = new HttpRequest(aSettings, connection.GetLogger());
				requestCreator.AddHeader(tokenTtlHeader, "300");
				requestCreator.SetAcceptAnyStatus(true);
				requestCreator.SetUrl("");

				//Send out our request and log the response
				return new HttpResponseReader().D(new HttpCall(requestCreator), "PUT");
			}
			catch (ConnectorException e)
			{
				connection.SH(("Error getting IMDSv2 Metadata Token: " + AttributeMatcher.GetMessage(e)), 1);
				return null;
			}
		}

		public string GetAccessKeyId()
		{
			return accessKeyId;
		}

		public string GetSecretKey()
		{
			return secretAccessKey;
		}

		public string GetToken()
		{
			return token;
		}

		public string GetExpiration()
		{
			return expiration;
		}
	}
}
