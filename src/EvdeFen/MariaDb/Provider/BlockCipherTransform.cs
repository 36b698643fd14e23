using System;

namespace EvdeFen.MariaDb.Provider
{
    internal sealed class BlockCipherTransform : CipherTransformBase
    {
        private uint[] _subKeys = new uint[40];
        private uint[] _keyTables = new uint[1024];
        /// <summary>
        /// Block size is 16 bytes, which is 128 bits.
        /// </summary>
        internal BlockCipherTransform(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode cipherMode, System.Security.Cryptography.PaddingMode paddingMode, System.Int32 feedbackSize) : base(iv, 16, 16, cipherMode, paddingMode, feedbackSize)
        {
            // The key tables must be filled here, before any block is processed.
            CipherCore.ExpandKey(key, _subKeys, _keyTables);
            canReuseTransform = true;
            canTransformMultipleBlocks = true;
        }
        protected override void ProcessBlock()
        {
            // CFB and OFB only ever run the block cipher forward to produce keystream, so they
            // take EncryptBlock in both directions; every other mode takes DecryptBlock to decrypt.
            bool isBlockMode = cipherMode != System.Security.Cryptography.CipherMode.CFB && !(cipherMode == System.Security.Cryptography.CipherMode.OFB);
            if (!isBlockMode || Encrypting)
            {
                CipherCore.EncryptBlock(block, _subKeys, _keyTables);
            }
            else
            {
                CipherCore.DecryptBlock(block, _subKeys, _keyTables);
            }
        }

    }

}
