namespace SharePointConnector
{
	/// <summary>
	/// Base class for the Google authentication operations.
	/// </summary>
	internal class GoogleAuthBase : CertificateValidator
	{
		/// <summary>
		/// Maps the Google JSON key store types to PEM key store types and runs the command.
		/// </summary>
		public static void ConfigureCertStore(ConnectionContext context, ICommand command)
		{
			JsonNodeBuilder json = context.CreateInput();
			AttributeMatcher.CopyAttributes(context.GetInput(), json, false);
			string storeType = json.jlu("jwt_cert_store_type");
			if (AttributeMatcher.EqualsIgnoreCase(storeType, "GOOGLEJSON"))
			{
				// GOOGLEJSON refers to a key file and GOOGLEJSONBLOB to key content given inline.
				// Both also set use_google_json_key so that the key is read from the JSON.
				json.cB("jwt_cert_store_type", "PEMKEY_FILE");
				json.cB("use_google_json_key", "true");
			}
			else if (AttributeMatcher.EqualsIgnoreCase(storeType, "GOOGLEJSONBLOB"))
			{
				json.cB("jwt_cert_store_type", "PEMKEY_BLOB");
				json.cB("use_google_json_key", "true");
			}
			context.Invoke(command, json);
		}

		/// <summary>The context of the operation being run.</summary>
		protected internal ConnectionContext Connection;

		public GoogleAuthBase()
		{
		}

		public static string NamespaceDeclaration = "<ns prefix='ggl' name='http://ns.example/ns?GoogleauthOps/v1/' />";
		public static string EmailInputDefinition = "<input name=email            desc='The email adress used to authenticate with Google. ClientLogin required parameter.' />";
		public static string PasswordInputDefinition = "<input name=password         desc='The password used to authenticate with Google. ClientLogin required parameter.' />";
	}
}
