/*
 * Keeps fixed byte sequences in public static arrays, so callers read them through the class name
 * and every caller gets the same array instance. UserIdentity.WriteFingerprint appends four bytes
 * of ZeroPadding when no self-signature is loaded.
 */
namespace SharePointConnector
{
    internal sealed class AlgorithmTables
    {
        /// <summary>
        /// Every member is static, so an instance carries no state of its own.
        /// </summary>
        public AlgorithmTables()
        {
        }

        public static byte[] SymmetricCipherIds = new byte[]
        {
            2,
            8,
            9,
            10,
            11,
            1,
            3
        };

        public static byte[] HashAlgorithmIds = new byte[]
        {
            8,
            9,
            10,
            2
        };

        public static byte[] PublicKeyAlgorithmIds = new byte[]
        {
            1,
            16,
            17,
            19,
            22
        };

        public static byte[] SigningKeyIds = new byte[]
        {
            1,
            17,
            19
        };

        public static byte[] SymmetricCipherFlags = new byte[]
        {
            3,
            2,
            9,
            8,
            7,
            4,
            10,
            1
        };

        public static byte[] CompressionIds = new byte[]
        {
            2,
            9,
            8,
            7
        };

        /// <summary>
        /// The four entries here match the length of 4 that UserIdentity.WriteFingerprint passes
        /// when appending this array. Its values are not all zero.
        /// </summary>
        public static byte[] ZeroPadding = new byte[]
        {
            1,
            2,
            3,
            0
        };

        /// <summary>
        /// The sequences from here on run from five to ten bytes long, so any comparison against
        /// them must use each array's own Length. Secp256k1CurveOid, Secp384CurveOid and
        /// Secp521CurveOid differ only in their last byte. EdDsaKeyOid, EdDsaSignatureOid and
        /// ECDhKeyOid also differ only in their last byte.
        /// </summary>
        public static byte[] EcPrime256CurveOid = new byte[]
        {
            42,
            134,
            72,
            206,
            61,
            3,
            1,
            7
        };

        public static byte[] Secp256k1CurveOid = new byte[]
        {
            43,
            129,
            4,
            0,
            10
        };

        public static byte[] Secp384CurveOid = new byte[]
        {
            43,
            129,
            4,
            0,
            34
        };

        public static byte[] Secp521CurveOid = new byte[]
        {
            43,
            129,
            4,
            0,
            35
        };

        public static byte[] Ed25519CurveOid = new byte[]
        {
            43,
            6,
            1,
            4,
            1,
            218,
            71,
            15,
            1
        };

        public static byte[] Curve25519CurveOid = new byte[]
        {
            43,
            6,
            1,
            4,
            1,
            151,
            85,
            1,
            5,
            1
        };

        public static byte[] EdDsaKeyOid = new byte[]
        {
            43,
            36,
            3,
            3,
            2,
            8,
            1,
            1,
            7
        };

        public static byte[] EdDsaSignatureOid = new byte[]
        {
            43,
            36,
            3,
            3,
            2,
            8,
            1,
            1,
            11
        };

        public static byte[] ECDhKeyOid = new byte[]
        {
            43,
            36,
            3,
            3,
            2,
            8,
            1,
            1,
            13
        };
    }
}
