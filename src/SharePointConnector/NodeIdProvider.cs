using System;
using System.Security.Cryptography;
using System.Text;

namespace SharePointConnector
{
    /// <summary>
    /// The NodeId of this machine: a stable id derived from the machine name.
    /// </summary>
    internal static class NodeIdProvider
    {
        public static string y() { return f(); }

        /// <summary>The device token of a node id: the hex SHA-256 of the id.</summary>
        public static string U(string id)
        {
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(id));
                StringBuilder token = new StringBuilder();
                foreach (byte b in hash) token.Append(b.ToString("x2"));
                return token.ToString();
            }
        }

        public static string f()
        {
            using (SHA1 sha = SHA1.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName.ToUpperInvariant()));
                StringBuilder id = new StringBuilder();
                for (int i = 0; i < 8; i++) id.Append(hash[i].ToString("X2"));
                return id.ToString();
            }
        }
    }
}
