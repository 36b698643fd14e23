using System.Security.Cryptography;
using System.Text;

namespace SharePointConnector
{
    /// <summary>
    /// AES cipher component as CryptoHelper calls it: the key as bytes (SetKey) or text (U), the mode by
    /// index (s: 0 CBC, 1 ECB, 3 CFB), the padding by index (q: 0 PKCS7, 1 zeros, 2 none,
    /// 3 ANSI X.923, 4 ISO 10126), the input (L); f() encrypts, y() decrypts and D() returns the
    /// output. The component SslComponentHotel in IPWorksEDI_AS2Sender.cs (out of the build) has
    /// other member names.
    /// </summary>
    internal class AesCipher
    {
        private static readonly CipherMode[] Modes = { CipherMode.CBC, CipherMode.ECB, (CipherMode)(-1), CipherMode.CFB };
        private static readonly PaddingMode[] Paddings = { PaddingMode.PKCS7, PaddingMode.Zeros, PaddingMode.None, PaddingMode.ANSIX923, PaddingMode.ISO10126 };

        private byte[] key = new byte[0];
        private int mode;
        private int padding;
        private byte[] input = new byte[0];
        private byte[] output;

        public void SetKey(byte[] data, int offset, int length)
        {
            key = new byte[length];
            System.Array.Copy(data, offset, key, 0, length);
        }

        public void U(string text)
        {
            key = Encoding.UTF8.GetBytes(text ?? "");
        }

        public void s(int index)
        {
            if (index < 0 || index >= Modes.Length || Modes[index] == (CipherMode)(-1))
            {
                throw new ProviderException("Cipher mode " + index + " is not supported.");
            }
            mode = index;
        }

        public void q(int index)
        {
            if (index < 0 || index >= Paddings.Length)
            {
                throw new ProviderException("Padding " + index + " is not supported.");
            }
            padding = index;
        }

        public void L(byte[] data)
        {
            input = data ?? new byte[0];
        }

        public void f()
        {
            using (Aes aes = Create())
            using (ICryptoTransform t = aes.CreateEncryptor())
            {
                output = t.TransformFinalBlock(input, 0, input.Length);
            }
        }

        public void y()
        {
            using (Aes aes = Create())
            using (ICryptoTransform t = aes.CreateDecryptor())
            {
                output = t.TransformFinalBlock(input, 0, input.Length);
            }
        }

        public byte[] D()
        {
            return output;
        }

        private Aes Create()
        {
            Aes aes = Aes.Create();
            aes.Mode = Modes[mode];
            aes.Padding = Paddings[padding];
            aes.Key = key;
            aes.IV = new byte[16];
            return aes;
        }
    }
}
