/*
 * Compresses or inflates input 0 into output 0 with Deflate, depending on the constructor flag,
 * and rethrows IOException as CodecException. The id matches Deflate in MethodNames.
 */
namespace SharePointConnector {
	/// <summary>
	/// deflate
	/// </summary>
	internal sealed class DeflateCoder : Coder {
		bool isEncoder = true;

		public DeflateCoder(bool p_encoder) : base(262408L) {
			this.isEncoder = p_encoder;
		}

		public override void Execute() {
			IPackedSource inByCoderInstream = GetInput(0);
			IOutSink outByCoderOutstream = GetOutput(0);
			try {
				if (isEncoder) {
					compress(inByCoderInstream, outByCoderOutstream);
				}
				else {
					decompress(inByCoderInstream, outByCoderOutstream);
				}
			}
			catch (System.IO.IOException ex) {
				throw new CodecException(ex);
			}
		}

		private void compress(IPackedSource inByCoderInstream, IOutSink outByCoderOutstream) {
			// Data is written in 4096-byte chunks, and Close in finally completes the compressed
			// stream even if reading fails.
			DeflateEncoder deflater = new DeflateEncoder(outByCoderOutstream.AsWriteStream());
			try {
				byte[] b = new byte[4096];
				int n1;
				while((n1 = inByCoderInstream.Read(b, 0, 4096)) > 0) {
					deflater.Write(b, 0, n1);
				}
			}
			finally {
				deflater.Close();
			}
		}

		private void decompress(IPackedSource inByCoderInstream, IOutSink outByCoderOutstream) {
			// Reads inflated data until Read returns 0 or less, and closes the decoder in every
			// case.
			DeflateDecoder inflater = new DeflateDecoder(inByCoderInstream.AsReadStream());
			try {
				byte[] b = new byte[4096];
				int n1;
				while((n1 = inflater.Read(b, 0, b.Length)) > 0) {
					outByCoderOutstream.Write(b, 0, n1);
				}
			}
			finally {
				inflater.Close();
			}
		}
	}

}
