using System;
using System.Security.Cryptography;
using System.Text;

namespace HubSpotConnector
{
    /// <summary>
    /// The id of this machine that licence requests name: a digest of its name.
    /// </summary>
    internal static class NodeIdentity
    {
        public static string L()
        {
            using (SHA256 sha = SHA256.Create())
            {
                byte[] digest = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName));
                return BitConverter.ToString(digest, 0, 8).Replace("-", "");
            }
        }
    }
}
