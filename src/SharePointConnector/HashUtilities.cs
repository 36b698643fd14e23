using System;
using System.Text;

namespace SharePointConnector
{
    /// <summary>
    /// Encodes digest bytes for signatures (AWS SigV4 hex digests).
    /// </summary>
    internal static class HashUtilities
    {
        /// <summary>The bytes encoded as ASCII bytes; encoding 8 is lower-case hex, the one callers use.</summary>
        public static byte[] D(byte[] data, int encoding)
        {
            if (encoding != 8)
            {
                throw new NotSupportedException("Encoding " + encoding);
            }
            StringBuilder text = new StringBuilder(data.Length * 2);
            foreach (byte b in data)
            {
                text.Append(b.ToString("x2"));
            }
            return Encoding.ASCII.GetBytes(text.ToString());
        }
    }
}
