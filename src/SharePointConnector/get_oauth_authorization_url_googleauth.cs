/*
 * Builds Google OAuth authorization URLs. GoogleAuthorizationSetup.Execute runs
 * GetOAuthAuthorizationUrl through ConfigureCertStore. That command validates the inputs,
 * optionally enables PKCE with SHA256, fills the driver through ApplyAuthorizationParams and
 * outputs the URL, plus the PKCE verifier when PKCE is used. ApplyAuthorizationParams is also
 * called by GoogleAccessTokenRequest in APP mode.
 */
using System;
using System.Collections.Generic;

namespace SharePointConnector
{
	internal class GoogleAuthorizationSetup : ICommand
	{
		public string GetDescription()
		{
			return null;
		}

		public void Execute(ConnectionContext context)
		{
			GoogleAuthBase.ConfigureCertStore(context, new GetOAuthAuthorizationUrl());
		}

		public static void ApplyAuthorizationParams(CodeChallengeSource jWTMessageBuildingDriver, ConnectionContext context)
		{

			ConnectionContext2 conn = (ConnectionContext2)context.GetObject("connection");
			// Set the JWT message building driver.
			jWTMessageBuildingDriver.L("2.0");
			jWTMessageBuildingDriver.v("https://accounts.google.com/o/oauth2/auth");
			jWTMessageBuildingDriver.m(context.GetInput("redirect_uri"));
			// response_type defaults to code; any other value, which after validation can only be
			// TOKEN, selects implicit.
			if (AttributeMatcher.Coalesce(context.GetInput("response_type"), "code").ToLower().Equals("code"))
			{
				jWTMessageBuildingDriver.dL("code");
			}
			else
			{
				jWTMessageBuildingDriver.dL("implicit");
			}

			// Add scopes
			string scope = conn.GetConnectionProperty("scope");
			// The scope connection property wins over the scope input, and an empty scope adds no
			// scope entry.
			if (AttributeMatcher.IsNullOrEmpty(scope))
			{
				scope = context.GetInput("scope");
			}
			if (!AttributeMatcher.IsNullOrEmpty(scope))
			{
				jWTMessageBuildingDriver.ua().J("scope", scope);
			}

			// Add prompt
			string prompt = AttributeMatcher.Coalesce(context.GetInput("prompt"), "select_account").ToLower();
			// Only the default prompt gets consent appended: an empty prompt becomes
			// "select_account consent", while "NONE" is sent as "none".
			if (prompt.Equals("select_account"))
			{
				prompt += " consent";
			}

			// access_type defaults to online and is lower-cased, so "OFFLINE" is sent as
			// "offline".
			jWTMessageBuildingDriver.ua().J("access_type", AttributeMatcher.Coalesce(context.GetInput("access_type"), "online").ToLower());
			jWTMessageBuildingDriver.ua().J("prompt", prompt);

		}

		/// <summary>
		/// ApplyAuthorizationParams must run before the helper builds the URL, so that redirect,
		/// response type, scope, access_type and prompt are already set.
		/// </summary>
		public static string BuildAuthorizationUrl(CodeChallengeSource jWTMessageBuildingDriver, ConnectionContext context)
		{
			ApplyAuthorizationParams(jWTMessageBuildingDriver, context);
			return OAuthFlowHelper.T(jWTMessageBuildingDriver, context, true);
		}

		public GoogleAuthorizationSetup()
		{
		}
	}
	internal class GetOAuthAuthorizationUrl : ICommand
	{
		/*
		 * CApi Function entry point
		 */

		public string GetDescription()
		{
			return null;
		}

		/*
		 * procedure entry point
		 */
		public void Execute(ConnectionContext context)
		{
			// verify required and possible property values
			ValidateAttributes(context.GetInput());

			// Create the JWT message building object.
			CodeChallengeSource jWTMessageBuildingDriver = CodeChallengeSource.OZ(context);

			// authentication scheme required for PKCE
			bool useOauthPKCE = AttributeMatcher.EqualsIgnoreCase(context.GetInput("AuthScheme"), "OAuthPKCE");
			if (useOauthPKCE)
			{
				jWTMessageBuildingDriver.dJ(true);
				jWTMessageBuildingDriver.df("SHA256");
			}

			context.SetOutput("url", GoogleAuthorizationSetup.BuildAuthorizationUrl(jWTMessageBuildingDriver, context));

			if (useOauthPKCE)
			{
				// The verifier is read only after BuildAuthorizationUrl has run, so this order
				// must be kept.
				context.SetOutput("pkceverifier", jWTMessageBuildingDriver.uK());
			}

			context.PushRecord();
		}

		/// <summary>
		/// Verify required and possible property values
		/// </summary>
		/// <param name="coreProperties">:</param>
		private static void ValidateAttributes(JsonNodeBuilder coreProperties)
		{
			// client_id and scope have no default, so an empty value throws; the other three may
			// be empty, but any value they have must be in their list.
			new AttributeRequirement("client_id").Validate(coreProperties);
			new AttributeRequirement("scope").Validate(coreProperties);
			new AttributeRequirement("response_type", "code", "CODE,TOKEN").Validate(coreProperties);
			new AttributeRequirement("access_type", "online", "ONLINE,OFFLINE").Validate(coreProperties);
			new AttributeRequirement("prompt", "SELECT_ACCOUNT", "NONE,CONSENT,SELECT_ACCOUNT").Validate(coreProperties);
		}

		public GetOAuthAuthorizationUrl()
		{
		}

		private sealed class AttributeRequirement
		{
			public AttributeRequirement(string property)
			{
				this.name = property;
			}

			public AttributeRequirement(string property, string defaultValue, string allValues)
			{
				this.name = property;
				this.defaultValue = defaultValue;
				this.allowedValues = allValues;
			}

			/// <summary>
			/// Verify required and possible property values
			/// </summary>
			/// <param name="coreProperties">:</param>
			public void Validate(JsonNodeBuilder coreProperties)
			{
				//Check precondition Document has <AttributeName> element
				string attributeValue = coreProperties.jlu(this.name);
				// An empty value fails only when no default is given; with a default it passes
				// untouched, because the default is not written back.
				if (AttributeMatcher.IsNullOrEmpty(attributeValue))
				{
					if (AttributeMatcher.IsNullOrEmpty(this.defaultValue))
					{
						throw new ParseException("300", AttributeMatcher.DM("The attribute {0} is required by GetOAuthAuthorizationURL.", this.name));
					}
				}
				else if (!AttributeMatcher.IsNullOrEmpty(this.allowedValues))
				{
					bool find = false;
					// The comma-separated list is split and compared ignoring case, stopping at
					// the first match, so "Consent" passes for prompt and "login" throws.
					IEnumerator<string> it = ((IEnumerable<string>)AttributeMatcher.Split(this.allowedValues, true, ",")).GetEnumerator();
					while (it.MoveNext())
					{
						string eligibleValue = it.Current;
						if (AttributeMatcher.EqualsIgnoreCase(attributeValue, eligibleValue))
						{
							find = true;
							break;
						}
					}

					if (!find)
					{
						throw new ParseException("300", AttributeMatcher.DX("The operation GetOAuthAuthorizationURL expects one of the following as a value for the attribute '{0}'. The eligible values are: {1}", new string[] { this.name, this.allowedValues }));
					}
				}
			}

			/// <summary>
			/// defaultValue and allowedValues stay null when the one-argument constructor is used,
			/// which makes the attribute required and accepts any value.
			/// </summary>
			private string defaultValue;
			private string allowedValues;

			private string name;
		}
	}
}
