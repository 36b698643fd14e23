using System;

namespace SharePointConnector
{
	///<summary>
	/// Initializes connection properties for Azure Data Lake Storage authentication, extends the <see cref="AuthenticationBase"/>.
	///</summary>
	internal class AzureStorageAuth: AuthenticationBase
	{
		public override void Run(ActionContext context, EvdeFen.Sql.IDataConnection connection, ConnectionSettings settings)
		{
			base.Run(context, connection, settings);
			if (!StringUtil.DT(StringUtil.gB(settings.jlu("SharedAccessSignature"), connection.GetConnectionProperty("SharedAccessSignature"))))
			{
				string sensitiveParams = settings.jlu("sensitiveurlparams");
				settings.cB("sensitiveurlparams", StringUtil.DT(sensitiveParams) ? "sig" : sensitiveParams + ",sig");
			}
		}

		public override void ApplyAuthParameters()
		{
			if (StringUtil.gh(Connection.GetConnectionProperty("AuthScheme"), "AzureAD"))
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
			K("Directory");
			K("ChunkSize");
			K("MaxThreads");
			K("IncludeSubDirectories");
			this.y("Account", true);
			K("AccessKey");
			K("FileSystem");
			this.L("AzureEnvironment", StringUtil.DD(",", new string[]{"GLOBAL", "CHINA", "USGOVT", "USGOVTDOD", "GERMANY"}));
			if (!StringUtil.DT(Connection.GetConnectionProperty("SharedAccessSignature")))
			{
				string signature = Connection.GetConnectionProperty("SharedAccessSignature");
				if (signature.StartsWith("?"))
				{
					signature = StringSlicer.f(signature, 1);
				}
				Parameters.cB("SharedAccessSignature", signature);
			}
		}
	}
}
