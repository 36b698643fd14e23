namespace SharePointConnector
{
	/// <summary>
	/// Buildable twin of SslConfigurator in _DataReaderSchemaTable.cs (out of the build): the two
	/// members ConnectionSettings3 calls, with the original bodies.
	/// </summary>
	internal class SslConfigurator
	{
		public static void LogInitializationFailure(EvdeFen.Sql.ILogger logger, System.Exception m)
		{
			if (logger != null)
			{
				logger.Log(EvdeFen.Sql.LogLevel.Error, LogModules.E, "Failed to initialize platform SSL validator.");
				logger.LogException(EvdeFen.Sql.LogLevel.Error, LogModules.E, m);
			}
		}

		public static CertificateValidatorBase CreateValidator(JsonNodeBuilder u)
		{
			return NoOpCertificateValidator.Instance;
		}
	}
}
