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
            czz = true;
            daa = true;
        }
        protected override void ProcessBlock()
        {
            // CFB and OFB only ever run the block cipher forward to produce keystream, so they
            // take EncryptBlock in both directions; every other mode takes DecryptBlock to decrypt.
            bool isBlockMode = dag != System.Security.Cryptography.CipherMode.CFB && !(dag == System.Security.Cryptography.CipherMode.OFB);
            if (!isBlockMode || Encrypting)
            {
                CipherCore.EncryptBlock(dae, _subKeys, _keyTables);
            }
            else
            {
                CipherCore.DecryptBlock(dae, _subKeys, _keyTables);
            }
        }

    }

}
