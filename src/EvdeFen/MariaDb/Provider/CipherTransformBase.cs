namespace EvdeFen.MariaDb.Provider
{
    using System;
    using System.Security.Cryptography;

    /// <summary>
    /// A block-mode ICryptoTransform (ECB, CBC, CFB, OFB with padding) over a derived class's
    /// ProcessBlock, which runs the block cipher on the block field in place. Encrypting tells which way the
    /// transform goes; it decrypts unless told otherwise.
    /// </summary>
    internal abstract class CipherTransformBase : ICryptoTransform
    {
        /// <summary>CanReuseTransform.</summary>
        protected bool canReuseTransform;
        /// <summary>CanTransformMultipleBlocks.</summary>
        protected bool canTransformMultipleBlocks;
        protected CipherMode cipherMode;
        /// <summary>The block ProcessBlock works on.</summary>
        protected byte[] block;
        internal bool Encrypting;
        private readonly int inputBlockSize;
        private readonly int outputBlockSize;
        private readonly int segment;
        private readonly PaddingMode padding;
        private readonly byte[] iv;
        private byte[] register;
        /// <summary>While decrypting with padding, the last segment waits for TransformFinalBlock.</summary>
        private byte[] held;

        protected CipherTransformBase(byte[] iv, int inputBlockSize, int outputBlockSize, CipherMode mode, PaddingMode padding, int feedbackSize)
        {
            this.inputBlockSize = inputBlockSize;
            this.outputBlockSize = outputBlockSize;
            this.padding = padding;
            cipherMode = mode;
            // CFB and OFB move feedbackSize bits a step; the other modes a whole block.
            segment = (mode == CipherMode.CFB || mode == CipherMode.OFB) ? feedbackSize / 8 : inputBlockSize;
            // A null IV becomes an all-zero block.
            this.iv = (iv != null) ? (byte[])iv.Clone() : new byte[inputBlockSize];
            register = (byte[])this.iv.Clone();
            block = new byte[inputBlockSize];
        }

        protected abstract void ProcessBlock();

        public bool CanReuseTransform { get { return canReuseTransform; } }
        public bool CanTransformMultipleBlocks { get { return canTransformMultipleBlocks; } }
        public int InputBlockSize { get { return inputBlockSize; } }
        public int OutputBlockSize { get { return outputBlockSize; } }

        public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
        {
            if (Encrypting || !Unpads())
            {
                return Run(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
            }
            byte[] data = Join(inputBuffer, inputOffset, inputCount);
            held = new byte[segment];
            // The first call returns inputCount - segment bytes, so inputCount must be at least
            // one segment. The held segment may be the padded last one.
            Array.Copy(data, data.Length - segment, held, 0, segment);
            return Run(data, 0, data.Length - segment, outputBuffer, outputOffset);
        }

        public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
        {
            byte[] data = Encrypting ? Pad(inputBuffer, inputOffset, inputCount) : Join(inputBuffer, inputOffset, inputCount);
            // Cleared after Join has consumed it, so the next message starts fresh.
            held = null;
            if (data.Length % segment != 0)
            {
                throw new CryptographicException("The input data is not a complete block.");
            }
            byte[] result = new byte[data.Length];
            Run(data, 0, data.Length, result, 0);
            // The register goes back to the IV, so the next message starts over with the same IV.
            register = (byte[])iv.Clone();
            return Encrypting ? result : Unpad(result);
        }

        public void Dispose()
        {
        }

        private int Run(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset)
        {
            byte[] part = new byte[segment];
            for (int done = 0; done + segment <= inputCount; done += segment)
            {
                Array.Copy(input, inputOffset + done, part, 0, segment);
                // In ECB the register is updated but never read.
                if (cipherMode == CipherMode.ECB || cipherMode == CipherMode.CBC)
                {
                    for (int i = 0; i < segment; i++)
                    {
                        block[i] = (byte)(part[i] ^ ((cipherMode == CipherMode.CBC && Encrypting) ? register[i] : 0));
                    }
                    ProcessBlock();
                    for (int i = 0; i < segment; i++)
                    {
                        output[outputOffset + done + i] = (byte)(block[i] ^ ((cipherMode == CipherMode.CBC && !Encrypting) ? register[i] : 0));
                    }
                    // CBC chains on cipher text: the output block when encrypting and the input
                    // block when decrypting.
                    Array.Copy(Encrypting ? block : part, register, segment);
                }
                else if (cipherMode == CipherMode.CFB || cipherMode == CipherMode.OFB)
                {
                    Array.Copy(register, block, register.Length);
                    ProcessBlock();
                    // The register moves on by one segment of cipher text (CFB) or of key stream (OFB).
                    Array.Copy(register, segment, register, 0, register.Length - segment);
                    for (int i = 0; i < segment; i++)
                    {
                        byte outByte = (byte)(part[i] ^ block[i]);
                        output[outputOffset + done + i] = outByte;
                        register[register.Length - segment + i] = (cipherMode == CipherMode.OFB) ? block[i] : (Encrypting ? outByte : part[i]);
                    }
                }
                else
                {
                    throw new CryptographicException("Unsupported cipher mode: " + cipherMode + ".");
                }
            }
            // Trailing bytes short of a segment are skipped and not counted. Example: 20 bytes
            // with 16-byte segments returns 16.
            return inputCount / segment * segment;
        }

        /// <summary>The held-back segment followed by the given bytes.</summary>
        private byte[] Join(byte[] input, int offset, int count)
        {
            int heldLength = (held != null) ? held.Length : 0;
            byte[] data = new byte[heldLength + count];
            if (held != null)
            {
                Array.Copy(held, data, heldLength);
            }
            Array.Copy(input, offset, data, heldLength, count);
            return data;
        }

        private bool Unpads()
        {
            return padding == PaddingMode.PKCS7 || padding == PaddingMode.ANSIX923 || padding == PaddingMode.ISO10126;
        }

        private byte[] Pad(byte[] input, int offset, int count)
        {
            // A count already on a segment boundary gets a whole extra segment of padding.
            // Example: with segment 16, count 20 gives pad 12 and count 32 gives pad 16.
            int pad = segment - count % segment;
            // With None, unaligned input then throws in TransformFinalBlock.
            if (padding == PaddingMode.None || (padding == PaddingMode.Zeros && pad == segment))
            {
                pad = 0;
            }
            byte[] data = new byte[count + pad];
            Array.Copy(input, offset, data, 0, count);
            if (padding == PaddingMode.ISO10126)
            {
                byte[] random = new byte[pad];
                using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                {
                    rng.GetBytes(random);
                }
                Array.Copy(random, 0, data, count, pad);
            }
            for (int i = count; i < data.Length; i++)
            {
                // PKCS7 sets every pad byte to the pad length. ANSIX923 and ISO10126 set only the
                // last one; the others stay zero or random.
                if (padding == PaddingMode.PKCS7 || i == data.Length - 1 && Unpads())
                {
                    data[i] = (byte)pad;
                }
            }
            return data;
        }

        private byte[] Unpad(byte[] data)
        {
            if (!Unpads())
            {
                return data;
            }
            int pad = (data.Length > 0) ? data[data.Length - 1] : 0;
            // The pad length must be between 1 and the segment size and no longer than the data.
            bool valid = pad > 0 && pad <= segment && pad <= data.Length;
            // Only PKCS7 checks the other pad bytes. For the other modes the last byte alone
            // decides.
            for (int i = data.Length - pad; valid && padding == PaddingMode.PKCS7 && i < data.Length; i++)
            {
                valid = data[i] == pad;
            }
            if (!valid)
            {
                throw new CryptographicException("Padding is invalid and cannot be removed.");
            }
            byte[] result = new byte[data.Length - pad];
            Array.Copy(data, result, result.Length);
            return result;
        }
    }
}
