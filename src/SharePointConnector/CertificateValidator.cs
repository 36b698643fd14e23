using System;
using System.Security.Cryptography.X509Certificates;

namespace SharePointConnector
{
    /// <summary>
    /// Decides whether a server certificate is accepted, from the connection's SSLServerCert setting
    /// ("sslcert"): empty or "trusted" keeps the platform's verdict, "*" accepts any certificate,
    /// otherwise one of the ";"-separated entries must be the certificate's SHA-1 thumbprint (":" and
    /// blanks ignored), its base64 DER or PEM text, or its subject. Every decision is logged.
    /// (Buildable twin of the class in _DataReaderSchemaTable.cs, which stays out of the build.)
    /// </summary>
    internal class CertificateValidator
    {
        public static bool ValidateConnectionCertificate(ConnectionContext context, byte[] certData, bool result)
        {
            if (context == null)
            {
                return result;
            }
            return ValidateCertificateChain(context.GetInput("sslcert"), context.GetObject("logger") as EvdeFen.Sql.ILogger, certData, result);
        }

        public static bool ValidateTrustedCertificate(string acceptedCert, EvdeFen.Sql.ILogger logger, byte[] certData, bool result)
        {
            return ValidateCertificateChain(acceptedCert, logger, certData, result);
        }

        public static void LogServerCertificate(ConnectionContext context, string acceptedCert, byte[] certData, bool accepted)
        {
            Log(context == null ? null : context.GetObject("logger") as EvdeFen.Sql.ILogger, acceptedCert, certData, accepted);
        }

        private static bool ValidateCertificateChain(string acceptedCert, EvdeFen.Sql.ILogger logger, byte[] certData, bool result)
        {
            bool accepted = result;
            if (!AttributeMatcher.IsNullOrEmpty(acceptedCert) && !acceptedCert.Trim().Equals("trusted", StringComparison.OrdinalIgnoreCase))
            {
                accepted = acceptedCert.Trim() == "*" || Matches(acceptedCert, certData);
            }
            Log(logger, acceptedCert, certData, accepted);
            return accepted;
        }

        private static bool Matches(string acceptedCert, byte[] certData)
        {
            try
            {
                X509Certificate2 cert = new X509Certificate2(certData);
                string der = Convert.ToBase64String(cert.RawData);
                foreach (string entry in acceptedCert.Split(';'))
                {
                    string text = entry.Trim();
                    if (text.Length == 0) continue;
                    string compact = text.Replace(" ", "").Replace(":", "");
                    string body = text.Replace("-----BEGIN CERTIFICATE-----", "").Replace("-----END CERTIFICATE-----", "").Replace("\r", "").Replace("\n", "").Trim();
                    if (compact.Equals(cert.Thumbprint, StringComparison.OrdinalIgnoreCase) || body == der || text.Equals(cert.Subject, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        private static void Log(EvdeFen.Sql.ILogger logger, string acceptedCert, byte[] certData, bool accepted)
        {
            if (logger == null) return;
            try
            {
                logger.Log(EvdeFen.Sql.LogLevel.Info, "", "Certificate validation complete. User Authorized SSL Cert: [{0}] Server Cert: [{1}] Accepted: {2}",
                    new string[] { acceptedCert, certData == null ? "" : Convert.ToBase64String(certData), accepted ? "true" : "false" });
            }
            catch (Exception)
            {
            }
        }
    }
}
