namespace SharePointConnector
{
	/// <summary>Buildable twin of NoOpCertificateValidator in _DataReaderSchemaTable.cs (out of the build).</summary>
	internal class NoOpCertificateValidator : CertificateValidatorBase
	{
		private NoOpCertificateValidator()
		{
		}

		public void ValidateCertificate(EvdeFen.Sql.ILogger logger, byte[] acceptedCert, object state, bool[] verifyCert)
		{
		}

		public bool IsValidationDisabled()
		{
			return false;
		}

		public static NoOpCertificateValidator Instance = new NoOpCertificateValidator();
	}
}
