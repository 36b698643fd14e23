/*
 * Runs certificate checks on behalf of a client. Unless the connection's validator has validation
 * disabled, the certificate is first tested against the SSLServerCert or SSLCert value. The
 * connection's validator then always receives the buffer and the stop flag.
 */
using System;

namespace SharePointConnector
{
	using EvdeFen.Sql;

	sealed class SslCertificateHandler
	{
		private ConnectionConfigurator.IOptionSink api;
		private ILogger logger;
		private CertificateValidatorBase certificateValidator;
		private string trustStore;

		public SslCertificateHandler(ConnectionConfigurator.IOptionSink p_api, ConnectionSettings3 conn)
		{
			api = p_api;
			logger = conn.GetLogger();
			certificateValidator = conn.GetRetryPolicy();
			trustStore = AttributeMatcher.Coalesce(conn.GetProperty("SSLServerCert"), conn.GetProperty("SSLCert"));
		}

		public void ValidateCertificate(byte[] buffer, String type, string stage, string action, bool[] bStop)
		{
			if (!certificateValidator.IsValidationDisabled())
			{
				if (!bStop[0])
				{
					try
					{
						// This check runs only while the flag is still false; a ParseException
						// leaves the flag unchanged for the final validator.
						bStop[0] = CertificateValidator.ValidateTrustedCertificate(trustStore, logger, buffer, false);
					}
					catch (ParseException) { }
				}
			}

			certificateValidator.ValidateCertificate(logger, buffer, api, bStop);
		}
	}
}
