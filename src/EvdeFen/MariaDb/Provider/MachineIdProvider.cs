using System;
using System.Security.Cryptography;
using System.Text;

namespace EvdeFen.MariaDb.Provider
{
    /// <summary>
    /// The id of this machine (NodeId): a hash of the machine name, upper-case hexadecimal.
    /// </summary>
    internal static class MachineIdProvider
    {
        public static string S()
        {
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName.ToUpperInvariant()));
                return BitConverter.ToString(hash, 0, 8).Replace("-", "");
            }
        }
    }
}
