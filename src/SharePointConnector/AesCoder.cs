/*
 * Encrypts or decrypts one coder stream with AES-256 in CBC mode with zero padding, reading
 * 16-byte blocks from input 0 and writing to output 0. The key comes either from SetKey or from
 * DeriveKey, which hashes Password with SHA-256 over 2 to the iNumCyclesPower rounds, so one of
 * them must run before Execute. The IV and salt travel in the coder properties. GetProperties
 * writes out the IV that the constructor filled with random bytes. SetProperties reads the IV and
 * salt back for decoding and also replaces the cycle count, so it must run before DeriveKey.
 */
using System;
using System.Security.Cryptography;

namespace SharePointConnector
{
    /// <summary>
    /// AES
    /// </summary>
    internal sealed class AesCoder : Coder
    {
        private bool isEncoder;
        private byte[] key;
        /// <summary>
        /// Number of salt bytes in use; it stays 0 unless SetProperties reads a nonzero size.
        /// </summary>
        private int iSaltSize;
        private int iBlockSize = 16;
        /// <summary>
        /// Key derivation runs 2 to this power hash rounds; 19 gives 524288.
        /// </summary>
        private int iNumCyclesPower = 19;
        /// <summary>
        /// Fixed at 16 bytes, the AES block size; only the first iIvSize bytes are random or read
        /// from properties, and the rest stay 0.
        /// </summary>
        private byte[] iv = new byte[16];
        /// <summary>
        /// Count of IV bytes written into the properties; SetProperties may change it, up to 16.
        /// </summary>
        private int iIvSize = 8;
        private byte[] salt = ProtocolBase.EmptyBytes;

        /// <summary>
        /// The id matches the AES256 entry in MethodNames. A random IV is drawn at once, so an
        /// encoder always has one to store in its properties.
        /// </summary>
        public AesCoder(bool p_encoder) : base(116459265L)
        {
            isEncoder = p_encoder;
            try
            {
                GenerateIv();
            }
            catch (CryptographicException ex)
            {
                throw new CodecException(ex);
            }
        }

        public override void Execute()
        {
            IPackedSource inByCoderInstream = GetInput(0);
            IOutSink outByCoderOutstream = GetOutput(0);

            try
            {
                SymmetricAlgorithm algorithm = CryptoFactory.GetAlgorithm("AES256");
                CryptoFactory.SetMode(algorithm, CipherMode.CBC);
                CryptoFactory.SetIV(algorithm, iv);
                CryptoFactory.SetKey(algorithm, key);
                // Zero padding fills a short last block with zero bytes when encrypting, so the
                // ciphertext length is a multiple of 16.
                CryptoFactory.SetPadding(algorithm, PaddingMode.Zeros);

                ICryptoTransform tf = null;

                if (isEncoder)
                {
                    tf = algorithm.CreateEncryptor();
                }
                else
                {
                    tf = algorithm.CreateDecryptor();
                }

                byte[] b = new byte[iBlockSize];
                byte[] tempBuf = new byte[iBlockSize];

                // Full 16-byte blocks go through TransformBlock one at a time. The loop stops at
                // the first short read, and any partial block left is finished by
                // TransformFinalBlock.
                int n1 = inByCoderInstream.Read(b, 0, iBlockSize);
                while (n1 == iBlockSize)
                {
                    int outlen = 0;
                    try
                    {
                        outlen = tf.TransformBlock(b, 0, n1, tempBuf, 0);
                    }
                    catch (Exception e1)
                    {
                        throw new CodecException(e1);
                    }
                    // Only the byte count the transform reports is written, which can be less than
                    // a full block.
                    outByCoderOutstream.Write(tempBuf, 0, outlen);
                    n1 = inByCoderInstream.Read(b, 0, iBlockSize);
                }
                if (n1 > 0)
                {
                    try
                    {
                        tempBuf = tf.TransformFinalBlock(b, 0, n1);
                    }
                    catch (Exception e2)
                    {
                        throw new CodecException(e2);
                    }
                    outByCoderOutstream.Write(tempBuf, 0, tempBuf.Length);
                }
            }
            catch (CryptographicException ex)
            {
                throw new CodecException(ex);
            }
        }

        public override bool HasProperties()
        {
            return true;
        }

        /// <summary>
        /// Example with the defaults (no salt, 8-byte IV, 19 cycles): the first byte is 19 | 0x40 =
        /// 0x53, the second is (0 &lt;&lt; 4) | 7 = 0x07, then come the 8 IV bytes, 10 bytes in
        /// all.
        /// </summary>
        public override byte[] GetProperties()
        {
            // Bytes past iIvSize are cleared so the IV used by Execute matches what SetProperties
            // rebuilds, since it also zero-fills the rest.
            for (int i = iIvSize; i < iv.Length; i++)
            {
                iv[i] = 0;
            }

            iNumCyclesPower = 0x13;

            ByteBuilder b = new ByteBuilder();
            // In the first byte, bit 7 flags a salt, bit 6 flags an IV and bits 0-5 hold the cycle
            // power.
            byte first = (byte)(iNumCyclesPower | ((iSaltSize == 0 ? 0 : 1) << 7) | ((iIvSize == 0 ? 0 : 1) << 6));
            b.WriteByte(first);

            if (iSaltSize == 0 && iIvSize == 0)
            {
                return b.ToByteArray();
            }

            // Sizes are stored minus one in four-bit fields, salt in the high nibble and IV in the
            // low; a size of 0 stays 0, and the flag bits add the one back when reading.
            byte ssize = (byte)(iSaltSize == 0 ? 0 : (iSaltSize - 1));
            byte isize = (byte)(iIvSize == 0 ? 0 : (iIvSize - 1));
            byte second = (byte)((ssize << 4) | isize);
            b.WriteByte(second);

            if (iSaltSize > 0)
            {
                b.Write(salt, 0, iSaltSize);
            }
            if (iIvSize > 0)
            {
                b.Write(iv, 0, iIvSize);
            }

            return b.ToByteArray();
        }

        /// <summary>
        /// Reverses GetProperties. Example: 0x53, 0x07 and 8 more bytes give 19 cycles, a salt size
        /// of 0 + 0 = 0, and an IV size of 1 + 7 = 8, whose bytes go into iv[0..7].
        /// </summary>
        public override void SetProperties(byte[] prop)
        {
            iSaltSize = 0;
            iNumCyclesPower = 0;

            for (int i = 0; i < salt.Length; i++)
            {
                salt[i] = 0;
            }
            for (int i = 0; i < iv.Length; i++)
            {
                iv[i] = 0;
            }
            int index = 0;
            if (prop == null || prop.Length < 1)
            {
                throw new CodecException("Invalid AES properties.");
            }
            byte b0 = prop[index];
            iNumCyclesPower = b0 & 0x3f;
            // With neither flag set, the properties carry only the cycle count, and salt and IV
            // stay zeroed.
            if ((b0 & 0xc0) == 0)
            {
                return;
            }
            iSaltSize = ((b0 >> 7) & 1);
            iIvSize = (b0 >> 6) & 1;

            index++;
            if (prop.Length < index + 1)
            {
                throw new CodecException("Invalid AES properties.");
            }
            byte b1 = prop[index];
            iSaltSize += (b1 >> 4); // ssize
            iIvSize += (b1 & 0x0f); // isize
            index++;
            // Rejects an IV over 16 bytes, or properties too short for the declared salt and IV.
            if (iIvSize > iv.Length || prop.Length - index < iSaltSize + iIvSize)
            {
                throw new CodecException("Invalid AES properties.");
            }
            // The salt array is replaced only when it is too small for the declared size.
            if (salt.Length < iSaltSize)
            {
                salt = new byte[iSaltSize];
            }
            for (int i = 0; i < iSaltSize; i++)
            {
                salt[i] = prop[index];
                index++;
            }
            for (int i = 0; i < iIvSize; i++)
            {
                iv[i] = prop[index];
                index++;
            }
        }

        private void GenerateIv()
        {
            // Fills only the first iIvSize bytes, using the platform's cryptographic random
            // generator.
            byte[] random = new byte[iIvSize];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(random);
            }

            for (int i = 0; i < iIvSize; i++)
            {
                iv[i] = random[i];
            }
        }

        public void SetKey(byte[] key)
        {
            this.key = key;
        }

        public byte[] GetKey()
        {
            return key;
        }

        /// <summary>
        /// Feeds the UTF-16 little-endian bytes of Password and then an 8-byte little-endian round
        /// counter into one running SHA-256 state for every round. The final 32-byte digest becomes
        /// the AES-256 key. Example: round 0 appends 00 00 ..., round 1 appends 01 00 ..., and
        /// round 256 appends 00 01 00 ....
        /// </summary>
        public void DeriveKey()
        {
            HashAlgorithm instance = CryptoFactory.GetHash("sha256");
            byte[] b = null;
            b = System.Text.Encoding.Unicode.GetBytes(Password);

            byte[] counter = null;
            // counter only serves as the output buffer TransformBlock requires; its contents are
            // never read.
            if (b.Length > 8)
            {
                counter = new byte[b.Length];
            }
            else
            {
                counter = new byte[8];
            }

            long numRounds = 1 << iNumCyclesPower;
            byte[] cnt = new byte[8];
            for (long round = 0; round < numRounds; round++)
            {
                instance.TransformBlock(b, 0, b.Length, counter, 0);
                instance.TransformBlock(cnt, 0, 8, counter, 0);
                // Increments the counter from byte 0 upward, carrying into the next byte only when
                // a byte wraps to 0.
                for (int i = 0; i < 8; i++)
                {
                    if (++cnt[i] != 0)
                    {
                        break;
                    }
                }
            }
            instance.TransformFinalBlock(ProtocolBase.EmptyBytes, 0, 0);
            key = CryptoFactory.GetHashValue(instance);
        }
    }
}
