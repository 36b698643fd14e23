/*
 * Adapts AzureFileClientBase to the connection configuration interfaces. Log messages go to a
 * caller-set handler once one is registered, and otherwise to the connection logger through the
 * sensitive-parameter sanitizer. Certificate checks are delegated to an SslCertificateHandler
 * built from the same connection settings.
 */
using System;

namespace SharePointConnector
{
	using EvdeFen.Sql;

	sealed class AzureFileClient : AzureFileClientBase, ConnectionConfigurator.IFirewallSettings, ConnectionConfigurator.IProxySettings, ConnectionConfigurator.IOptionSink, ConnectionConfigurator.ISslSettings
	{
		private readonly ILogger m_logger;
		private readonly ConnectionSettings3 conn;
		private readonly ItemList<string> m_sensitiveURLParams;
		private readonly SslCertificateHandler SSL;
		/// <summary>
		/// Stays null until SetLogTarget is called, and while it is null LogMessage goes through
		/// WriteSanitizedLog.
		/// </summary>
		private ILogHandler timeoutHandler;

		public AzureFileClient(ConnectionSettings3 p_connection) : base()
		{
			conn = p_connection;
			m_logger = p_connection.GetLogger();
			SSL = new SslCertificateHandler(this, p_connection);
			m_sensitiveURLParams = ConnectionConfigurator.GetSensitiveUrlParams(p_connection);
		}

		public void SetLogTarget(object p_requestTimeoutHandler)
		{
			// The argument must be an ILogHandler or null; any other type makes this cast throw
			// InvalidCastException before base.D is reached.
			timeoutHandler = (ILogHandler)p_requestTimeoutHandler;
			base.D(timeoutHandler);
		}

		public override void LogMessage(int level, String message, String category)
		{
			/* Replace the AzureFileClientBase log method to add sensitive response handling. */

			if (timeoutHandler != null)
			{
				// Once a handler is set, messages reach it unchanged, without the hiding and
				// masking that WriteSanitizedLog applies.
				timeoutHandler.WriteBlobIndex(level, message, category);
			}
			else
			{
				ConnectionConfigurator.WriteSanitizedLog(conn, m_sensitiveURLParams, m_logger, level, message, category);
			}
		}

		public override void ValidateCertificate(byte[] buffer, string type, string stage, string action, bool[] bStop)
		{
			// bStop is a one-element array that serves as an in/out flag shared with the handler.
			SSL.ValidateCertificate(buffer, type, stage, action, bStop);
		}
	}
}
