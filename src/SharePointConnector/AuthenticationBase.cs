using System;
using EvdeFen.Sql;

namespace SharePointConnector
{
	internal abstract class AuthenticationBase : RPG
	{
		/// <summary>
		/// Authorize URL </summary>
		protected internal string AuthorizeUrl;
		/// <summary>
		/// Value of "RequestTokenUrl" connection string option, full url </summary>
		protected internal string RequestTokenUrl;
		/// <summary>
		/// Value of "AccessTokenUrl" connection string option, full url </summary>
		protected internal string AccessTokenUrl;
		/// <summary>
		/// Value of "Scope" connection string option </summary>
		protected internal string Scope;
		/// <summary>
		/// authoraization type </summary>
		protected internal AuthMode2 AuthMode = AuthMode2.OAuth2;

		/// <summary>
		/// Connection object </summary>
		protected internal EvdeFen.Sql.IDataConnection Connection;

		/// <summary>
		/// Param store </summary>
		protected internal JsonNodeBuilder Parameters;

		protected AuthenticationBase()
		{
		}

		/// <summary>
		/// get tag info
		/// </summary>
		public virtual void Run(ConnectionContext cInt, IDataConnection cCon, JsonNodeBuilder cParam)
		{
			// get Connection Param
			Prepare(cInt, cCon, cParam);

			// get All Param
			ApplyAuthParameters();

			// The SSO properties are applied after the auth parameters, so values with the same
			// name replace the earlier ones.
			if (AuthMode == AuthMode2.Sso)
			{
				ApplySsoProperties(); // SSO authentication
			}

			// analyse acess token
			OnCompleted();
		}
		/// <summary>
		/// From connection set param
		/// </summary>
		public virtual void Prepare(ConnectionContext cInt, IDataConnection cCon, JsonNodeBuilder cParam)
		{
			Connection = cCon;
			Parameters = cParam;

			// Default attribute
			DataTypeConverter.J(cParam, cCon);
		}
		/// <summary>
		/// set connection param
		/// </summary>
		public virtual void ApplyAuthParameters()
		{
			// Get use callback
			Parameters.cB("useCDataCallback", AttributeMatcher.Dy(UseCallback));

			if (AuthMode == AuthMode2.OAuth2)
			{
				// Get all param
				OAuthHelper.U(Connection, Parameters, Provider, Domain, CallbackPort);

				// Access Token URL
				Parameters.cB("access_token_url", AccessTokenUrl);

				// Authorize URL
				Parameters.cB("authorize_url", AuthorizeUrl);
			}
			else if (AuthMode == AuthMode2.OAuth1)
			{
				// Get all param
				OAuthHelper.p(Connection, Parameters, Provider, Domain, CallbackPort);

				// Authorize URL
				Parameters.cB("authorize_url", AuthorizeUrl);

				// Request Token URL
				Parameters.cB("request_token_url", RequestTokenUrl);

				// Access Token URL
				Parameters.cB("access_token_url", AccessTokenUrl);

				// Scope
				Parameters.cB("scope", Scope);
			}
		}
		/// <summary>
		/// SSO authorization
		/// </summary>
		public virtual void ApplySsoProperties()
		{
			// None of these is required, because each call uses isduringConnecting false and no
			// default, so a missing property is skipped.
			CheckProperty("usesso");
			CheckProperty("SSOProvider");
			CheckProperty("SSOLoginUrl");
			CheckProperty("SSOUser");
			CheckProperty("SSOPassword");

			try
			{
				PropertyDictionary prop = DataTypeConverter.r(Connection.GetConnectionProperty("SSOProperties"));
				IDataValueProvider e = prop.GetKeys();
				// Each SSOProperties entry is copied into Parameters as it stands. A parse failure
				// is swallowed, leaving the properties copied so far.
				while (e.HasValue())
				{
					string key = (string)e.GetValue();
					string value = (string)prop.Get(key);
					Parameters.cB(key, value);
				}
			}
			catch (System.Exception)
			{
			}
		}
		/// <summary>
		/// Processing is not executed on the inheritance side </summary>
		public virtual void OnCompleted()
		{
		}
		/// <summary>
		/// Copies a connection attribute into the parameters at the time of an action. </summary>
		/// <param name="attrname"> Attribute name </param>
		protected internal bool CheckProperty(string attrname)
		{
			return this.CheckProperty(attrname, false);
		}
		/// <summary>
		/// Copies a connection attribute into the parameters at the time of an action, checking it against the allowed values. </summary>
		/// <param name="attrname"> Attribute name </param>
		/// <param name="allowedValues"> comma separated allowed values </param>
		protected internal bool CheckProperty(string attrname, string allowedValues)
		{
			return CheckProperty(attrname, false, allowedValues);
		}

		/// <param name="attrname"> Attribute name </param>
		/// <param name="isduringConnecting"> True: When this method is called when connecting False: When calling this method at the time of an action </param>
		/// <exception cref="Exception"> Thrown if the attribute is required and does not exist in the connection string option. </exception>
		protected internal bool CheckProperty(string attrname, bool isduringConnecting)
		{
			return this.CheckProperty(attrname, isduringConnecting, null, false);
		}
		/// <param name="attrname"> Attribute name </param>
		/// <param name="isduringConnecting"> True: When this method is called when connecting False : When calling this method at the time of an action </param>
		/// <param name="allowedValues"> comma separated allowed values </param>
		/// <exception cref="Exception"> Thrown if the attribute is required and does not exist in the connection string option. </exception>
		protected internal bool CheckProperty(string attrname, bool isduringConnecting, string allowedValues)
		{
			return this.CheckProperty(attrname, isduringConnecting, allowedValues, false);
		}

		/// <param name="attrname"> target keyword </param>
		/// <param name="isduringConnecting"> True: When this method is called when connecting False : When calling this method at the time of an action </param>
		/// <param name="allowedValues"> comma separated allowed values </param>
		/// <param name="sethasinterface"> True: strip a trailing slash from the value </param>
		/// <exception cref="Exception"> Thrown if the attribute is required and does not exist in the connection string option. </exception>
		protected internal bool CheckProperty(string attrname, bool isduringConnecting, string allowedValues, bool sethasinterface)
		{
			return CheckProperty(attrname, isduringConnecting, allowedValues, sethasinterface, null);
		}

		/// <param name="attrname"> target keyword </param>
		/// <param name="isduringConnecting"> True: When this method is called when connecting False : When calling this method at the time of an action </param>
		/// <param name="allowedValues"> comma separated allowed values </param>
		/// <param name="sethasinterface"> True: strip a trailing slash from the value </param>
		/// <param name="defval"> default value used when the attribute is not set </param>
		/// <exception cref="Exception"> Thrown if the attribute is required and does not exist in the connection string option. </exception>
		protected internal bool CheckProperty(string attrname, bool isduringConnecting, string allowedValues, bool sethasinterface, string defval)
		{
			return CheckProperty(attrname, isduringConnecting, allowedValues, sethasinterface, defval, true);
		}

		/// <param name="attrname"> as usual </param>
		/// <param name="isduringConnecting"> as usual </param>
		/// <param name="allowedValues"> as usual </param>
		/// <param name="sethasinterface"> as usual </param>
		/// <param name="defval"> as usual </param>
		/// <param name="cUseParameterValue"> True: prefer a value already present in the parameters </param>
		/// <exception cref="Exception"> Thrown if the attribute is required and does not exist in the connection string option. </exception>
		protected internal virtual bool CheckProperty(string attrname, bool isduringConnecting, string allowedValues, bool sethasinterface, string defval, bool cUseParameterValue)
		{
			bool flag = true;

			// If the property is absent, a connect-time check without a default throws error 500.
			// Otherwise the default is stored, or false is returned when there is none.
			if (AttributeMatcher.IsNullOrEmpty(Connection.GetConnectionProperty(attrname)))
			{
				if (isduringConnecting && AttributeMatcher.IsNullOrEmpty(defval))
				{
					// Required attribute missing
					string errorCode = "500";
					string cString = "{0} connection property is required.";
					object[] objs = new string[]{attrname};
					throw ErrorMessages.CreateErrorWithArgs(errorCode, cString, objs);
				}
				else if (!AttributeMatcher.IsNullOrEmpty(defval))
				{
					Parameters.cB(MapPropertyName(attrname), defval);
				}
				else
				{

					flag = false;
				}
				return flag;
			}
			// With cUseParameterValue true, a non-empty value already in Parameters wins over the
			// connection property.
			string url = cUseParameterValue && !AttributeMatcher.IsNullOrEmpty(Parameters.jlu(attrname)) ? Parameters.jlu(attrname) : Connection.GetConnectionProperty(attrname);
			url = NormalizeUrl(url, sethasinterface);

			// The value is validated after normalization, so a trailing slash removed by
			// sethasinterface does not affect the allowed-value match.
			ValidateAllowedValue(attrname, url, allowedValues);

			// Set with the attribute name returned by MapPropertyName
			Parameters.cB(MapPropertyName(attrname), url);
			return flag;
		}

		/// <param name="connectionProperty"> connection property </param>
		/// <param name="sethasinterface"> as usual </param>
		protected internal virtual string NormalizeUrl(string connectionProperty, bool sethasinterface)
		{
			if (!sethasinterface)
			{
				return connectionProperty;
			}

			// SetHasInterface is true 
			if (connectionProperty.EndsWith("/"))
			{
				// Only one trailing slash is removed; "a//" becomes "a/".
				return StringHelper.Substring(connectionProperty, 0, connectionProperty.Length - 1);
			}
			return connectionProperty;
		}

		/// <param name="connectionProperty"> connection property </param>
		protected internal virtual string MapPropertyName(string connectionProperty)
		{
			return connectionProperty;
		}

		protected internal static void ValidateAllowedValue(string attrname, string url, string allowedValues)
		{
			if (allowedValues != null)
			{
				bool flag = false;
				// The value is compared with each comma-separated allowed entry; a null list
				// allows any value.
				foreach (string text in AttributeMatcher.Split(allowedValues, ","))
				{
					flag = flag || AttributeMatcher.EqualsIgnoreCase(text, url);
				}

				if (!flag)
				{
					// Value is not in the allowed list
					string errorCode = "500";
					string cString = "The specified value: [{0}] is not valid for property: [{1}].";
					object[] objs = new string[]{url, attrname};
					throw ErrorMessages.CreateErrorWithArgs(errorCode ,cString, objs);
				}
			}
		}

		/// <summary>
		/// Flag indicating whether or not to use the callback </summary>
		protected internal bool UseCallback;

		/// <summary>
		/// Domain </summary>
		protected internal string Domain;

		/// <summary>
		/// Provider </summary>
		protected internal string Provider;

		/// <summary>
		/// Callback port </summary>
		protected internal string CallbackPort = OAuthHelper.x;

		/// <summary>
		/// Authoraization type
		/// </summary>
		internal enum AuthMode2
		{
			OAuth2 = 0,
			OAuth1 = 1,
			/// <summary>
			/// The value 2 is not used by this enum.
			/// </summary>
			Sso = 3,
			ApiKey = 4,
			Azure = 5
		}
	}
}
