/*
 * Compresses or decompresses coder input 0 into output 0 with BZip2, with the direction chosen by
 * the constructor flag. Both directions copy in 4096-byte chunks and rethrow IOException as
 * CodecException.
 */
using System.IO;

namespace SharePointConnector
{
    /// <summary>
    /// BZip2
    /// </summary>
    internal sealed class BZip2Coder : Coder
    {
        /// <summary>
        /// Passed to BZip2Encoder as its block size argument for every compression.
        /// </summary>
        private int iBlockSize = 9;
        private bool isEncoder = true;

        /// <summary>
        /// 262658 is the BZip2 id in MethodNames.
        /// </summary>
        public BZip2Coder(bool p_encoder) : base(262658L)
        {
            isEncoder = p_encoder;
        }

        public override void Execute()
        {
            IPackedSource inByCoderInstream = GetInput(0);
            IOutSink outByCoderOutstream = GetOutput(0);
            try
            {
                if (isEncoder)
                {
                    compress(inByCoderInstream, outByCoderOutstream);
                }
                else
                {
                    decompress(inByCoderInstream, outByCoderOutstream);
                }
            }
            catch (System.IO.IOException ex)
            {
                throw new CodecException(ex);
            }
        }

        private void compress(IPackedSource inByCoderInstream, IOutSink outByCoderOutstream)
        {
            // The encoder writes through the output sink's write-stream adapter. Finish runs in
            // finally, so it is still called when reading the input throws.
            BZip2Encoder bzipOutputStream = new BZip2Encoder(outByCoderOutstream.AsWriteStream(), iBlockSize, (EncoderProps)null);
            try
            {
                byte[] b = new byte[4096];
                int n1;
                while ((n1 = inByCoderInstream.Read(b, 0, 4096)) > 0)
                {
                    bzipOutputStream.Write(b, 0, n1);
                }
            }
            finally
            {
                bzipOutputStream.Finish();
            }
        }

        private void decompress(IPackedSource inByCoderInstream, IOutSink outByCoderOutstream)
        {
            // LoadStream runs before the first Read. Close in finally releases the decoder on both
            // normal and failed runs.
            BZip2Decoder bzipInputStream = new BZip2Decoder(inByCoderInstream.AsReadStream());
            try
            {
                bzipInputStream.LoadStream();
                byte[] b = new byte[4096];
                int n1;
                while ((n1 = bzipInputStream.Read(b, 0, b.Length)) > 0)
                {
                    outByCoderOutstream.Write(b, 0, n1);
                }
            }
            finally
            {
                bzipInputStream.Close();
            }
        }
    }
}
