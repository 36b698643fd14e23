using System;
using System.Security.Cryptography.X509Certificates;

namespace dgp220t
{
	/// <summary>
	/// Checks a server certificate against the one a connection names: "*" takes any, PEM text
	/// takes a certificate among its blocks, anything else is a SHA-1 thumbprint (hex, colons
	/// and spaces allowed); nothing named leaves the decision as it was.
	/// </summary>
	internal static class ee
	{
		public static bool j(string connectionName, string certText, string mode, byte[] certEncoded, bool accepted)
		{
			return H(certText, mode, certEncoded, accepted);
		}

		public static bool H(string certText, string mode, byte[] certEncoded, bool accepted)
		{
			if (StringUtil.pv(certText))
			{
				return accepted;
			}
			if (certText.Trim() == "*")
			{
				return true;
			}
			X509Certificate2 presented = new X509Certificate2(certEncoded);
			int begin = certText.IndexOf("-----BEGIN CERTIFICATE-----", StringComparison.Ordinal);
			if (begin < 0)
			{
				return string.Equals(certText.Replace(":", "").Replace(" ", "").Trim(), presented.Thumbprint, StringComparison.OrdinalIgnoreCase);
			}
			while (begin >= 0)
			{
				int end = certText.IndexOf("-----END CERTIFICATE-----", begin, StringComparison.Ordinal);
				if (end < 0)
				{
					throw new xL("SSLServerCert", "Invalid certificate, could not find trailer after -----BEGIN");
				}
				string body = certText.Substring(begin + 27, end - begin - 27);
				if (new X509Certificate2(Convert.FromBase64String(body)).Thumbprint == presented.Thumbprint)
				{
					return true;
				}
				begin = certText.IndexOf("-----BEGIN CERTIFICATE-----", end, StringComparison.Ordinal);
			}
			return false;
		}
	}
}
