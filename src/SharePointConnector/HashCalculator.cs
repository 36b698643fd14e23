using System.Security.Cryptography;

namespace SharePointConnector
{
    /// <summary>
    /// Hash and HMAC component: the algorithm by name (L: SHA1, SHA256, SHA384, SHA512, MD5) or by
    /// number (D(int): 13 is HMAC-SHA256), the HMAC key (C), the input (q); D() computes and J()
    /// returns the digest.
    /// </summary>
    internal class HashCalculator
    {
        private string algorithm = "SHA1";
        private byte[] key;
        private byte[] input = new byte[0];
        private byte[] digest;
        private bool encode;

        public void L(string name)
        {
            algorithm = (name ?? "SHA1").Replace("-", "").ToUpperInvariant();
        }

        public void D(int number)
        {
            algorithm = number == 13 ? "SHA256" : algorithm;
        }

        public void C(byte[] value)
        {
            key = value;
        }

        public void q(byte[] value)
        {
            input = value ?? new byte[0];
        }

        /// <summary>
        /// Whether the digest is returned base64-encoded (as ASCII bytes) instead of raw.
        /// </summary>
        public void SetBase64Output(bool value)
        {
            encode = value;
        }

        public void D()
        {
            using (HashAlgorithm hash = Create())
            {
                digest = hash.ComputeHash(input);
            }
            if (encode)
            {
                digest = System.Text.Encoding.ASCII.GetBytes(System.Convert.ToBase64String(digest));
            }
        }

        public byte[] J()
        {
            return digest;
        }

        private HashAlgorithm Create()
        {
            switch (algorithm)
            {
                case "SHA256":
                    return key == null ? (HashAlgorithm) SHA256.Create() : new HMACSHA256(key);
                case "SHA384":
                    return key == null ? (HashAlgorithm) SHA384.Create() : new HMACSHA384(key);
                case "SHA512":
                    return key == null ? (HashAlgorithm) SHA512.Create() : new HMACSHA512(key);
                case "MD5":
                    return key == null ? (HashAlgorithm) MD5.Create() : new HMACMD5(key);
                default:
                    return key == null ? (HashAlgorithm) SHA1.Create() : new HMACSHA1(key);
            }
        }
    }
}
