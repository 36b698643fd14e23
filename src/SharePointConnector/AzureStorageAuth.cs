/*
 * Adds Azure Data Lake Storage settings on top of the shared authentication base. Run marks "sig"
 * as a sensitive URL parameter when a shared access signature is present. ApplyAuthParameters
 * switches to Azure mode with a callback for the AzureAD scheme. OnCompleted checks the storage
 * properties and copies the signature into Parameters without its leading "?".
 */
using System;

namespace SharePointConnector
{
	///<summary>
	/// Initializes connection properties for Azure Data Lake Storage authentication, extends the <see cref="AuthenticationBase"/>.
	///</summary>
	internal class AzureStorageAuth: AuthenticationBase
	{
		public override void Run(ConnectionContext context, EvdeFen.Sql.IDataConnection connection, JsonNodeBuilder settings)
		{
			base.Run(context, connection, settings);
			// Coalesce prefers the settings value over the connection property. When a signature
			// is found, "sig" joins the comma-separated list: empty becomes "sig", and "a" becomes
			// "a,sig".
			if (!AttributeMatcher.IsNullOrEmpty(AttributeMatcher.Coalesce(settings.jlu("SharedAccessSignature"), connection.GetConnectionProperty("SharedAccessSignature"))))
			{
				string sensitiveParams = settings.jlu("sensitiveurlparams");
				settings.cB("sensitiveurlparams", AttributeMatcher.IsNullOrEmpty(sensitiveParams) ? "sig" : sensitiveParams + ",sig");
			}
		}

		public override void ApplyAuthParameters()
		{
			// These values are assigned before base.ApplyAuthParameters runs, so the base call
			// already sees Azure mode, provider, domain and callback.
			if (AttributeMatcher.EqualsIgnoreCase(Connection.GetConnectionProperty("AuthScheme"), "AzureAD"))
			{
				AuthMode = AuthMode2.Azure;
				Provider = "VREHtfbbca+Lnl647zvAqSLHOhZQt8/x3L2uusAH0dNH3QmFhbAwMscvWzLJONg6";
				Domain = "nfa+sgfZGLOvd0Big2cCFqoX8RKiZXO0yMCFXn75sd0zUVxIiH2P2yjrs0jSumuU";
				UseCallback = true;
			}
			base.ApplyAuthParameters();
		}

		public override void OnCompleted()
		{
			CheckProperty("Directory");
			CheckProperty("ChunkSize");
			CheckProperty("MaxThreads");
			CheckProperty("IncludeSubDirectories");
			this.CheckProperty("Account", true);
			CheckProperty("AccessKey");
			CheckProperty("FileSystem");
			// AzureEnvironment is checked against one comma-joined string of the five allowed
			// names.
			this.CheckProperty("AzureEnvironment", AttributeMatcher.DD(",", new string[]{"GLOBAL", "CHINA", "USGOVT", "USGOVTDOD", "GERMANY"}));
			if (!AttributeMatcher.IsNullOrEmpty(Connection.GetConnectionProperty("SharedAccessSignature")))
			{
				string signature = Connection.GetConnectionProperty("SharedAccessSignature");
				// For example, "?sv=x" is stored as "sv=x".
				if (signature.StartsWith("?"))
				{
					signature = StringHelper.Substring(signature, 1);
				}
				Parameters.cB("SharedAccessSignature", signature);
			}
		}
	}
}
