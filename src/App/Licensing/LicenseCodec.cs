using System;
using System.Security.Cryptography;
using System.Text;

namespace App.Licensing
{
	/// <summary>
	/// Text form of licence key bytes, and the machine's node id shown with licence errors.
	/// </summary>
	internal static class LicenseCodec
	{
		/// <summary>
		/// Writes length bytes from offset as upper-case hex.
		/// </summary>
		public static string Encode(byte[] data, int offset, int length) {
			StringBuilder sb = new StringBuilder(length * 2);
			for (int i = offset; i < offset + length; i++)
				sb.Append(data[i].ToString("X2"));
			return sb.ToString();
		}

		/// <summary>
		/// An id of this machine: the first bytes of a SHA-1 of the machine and user name, in hex.
		/// </summary>
		public static string GetNodeId() {
			using (SHA1 sha = SHA1.Create()) {
				byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "|" + Environment.UserName));
				return Encode(hash, 0, 8);
			}
		}
	}
}
