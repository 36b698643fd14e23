using EvdeFen.Sql;

namespace SharePointConnector
{
    /// <summary>
    /// Checks a server certificate beyond the trusted-certificate test: it may turn accept[0] off,
    /// and says whether certificate validation is disabled altogether.
    /// </summary>
    internal interface CertificateValidatorBase
    {
        void ValidateCertificate(ILogger logger, byte[] certificate, object state, bool[] accept);
        bool IsValidationDisabled();
    }
}
