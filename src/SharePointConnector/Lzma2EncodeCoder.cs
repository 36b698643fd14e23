/*
 * Encodes input 0 into an LZMA2 stream on output 0, with a dictionary size chosen from the level.
 * The one-byte dictionary property is recorded only after encoding finishes, so GetProperties
 * gives it only after Execute.
 */
using System;

namespace SharePointConnector
{
    /// <summary>
    /// LZMA
    /// </summary>
    internal sealed class Lzma2EncodeCoder : Coder
    {
        ByteSource inLzma;
        ByteSource Outl;
        private byte[] iProperties;
        private int iLevel = 1;

        public Lzma2EncodeCoder() : base(33L) { }

        /// <summary>
        /// Returns an empty array until Execute has run.
        /// </summary>
        public override byte[] GetProperties()
        {
            if (iProperties != null)
            {
                return iProperties;
            }
            return new byte[0];
        }

        public void SetLevel(int p_level)
        {
            iLevel = p_level;
        }

        public override void BindInput(int index, IPackedSource input)
        {
            base.BindInput(index, input);
            inLzma = input.AsReadStream();
        }

        public override void BindOutput(int index, IOutSink output)
        {
            base.BindOutput(index, output);
            Outl = output.AsWriteStream();
        }

        public override void Execute()
        {
            try
            {
                Lzma2Encoder defaultProp = new Lzma2Encoder();
                this.SetLevel(defaultProp);
                // The write adapter is cast to Stream for the writer. Input is copied in 1 MiB
                // chunks, and Finish completes the stream before the property is computed.
                Lzma2Writer outStream = new Lzma2Writer((System.IO.Stream)Outl, defaultProp);
                int bufferSize = 1024 * 1024;
                byte[] buf = new byte[bufferSize];
                for (; ; )
                {
                    int n = inLzma.Read(buf, 0, bufferSize);
                    if (n <= 0)
                    {
                        break;
                    }
                    outStream.Write(buf, 0, n);
                }
                outStream.Finish();
                iProperties = new byte[1];
                // A dictionary size of 0 is stored as property 0. Otherwise the bits value, raised
                // to at least 4096, is passed minus one to Lzma2Util.GetRealBits, and 23 is
                // subtracted from the result.
                if (defaultProp.GetDictionarySize() == 0)
                {
                    iProperties[0] = 0x00;
                }
                else
                {
                    int dictionaryBits = Math.Max(defaultProp.GetDictionaryBits(), 4096);
                    iProperties[0] = (byte)((Lzma2Util.GetRealBits(dictionaryBits - 1)) - 23);
                }
            }
            catch (System.IO.IOException ex)
            {
                throw new CodecException(ex);
            }
        }

        /// <summary>
        /// Level 1 or below gives 256 KiB, 2 gives 1 MiB, 3 gives 16 MiB, 4 gives 32 MiB, and any
        /// higher level 64 MiB. If the encoder rejects the size, the exception is swallowed and the
        /// encoder keeps whatever size it had.
        /// </summary>
        private void SetLevel(Lzma2Encoder encoderProp)
        {
            int dictionary;
            if (iLevel <= 1) { dictionary = 1 << 18; }
            else if (iLevel == 2) { dictionary = 1 << 20; }
            else if (iLevel == 3) { dictionary = 1 << 24; }
            else if (iLevel == 4) { dictionary = 1 << 25; }
            else { dictionary = 1 << 26; }
            try
            {
                encoderProp.SetDictionarySize(dictionary);
            }
            catch (Lzma2Exception)
            {
            }
        }
    }

}
