/*
 * Decodes an LZMA2 stream from input 0 to output 0 in 1 MiB chunks, with the dictionary size taken
 * from the one-byte property. Its id 33 is Lzma2 in MethodNames.
 */
namespace SharePointConnector {
	/// <summary>
	/// LZMA
	/// </summary>
	internal sealed class Lzma2DecodeCoder : Coder {
		ByteSource inLzma;
		ByteSource Outl;
		private byte[] iProperties;

		public Lzma2DecodeCoder() : base(33L) {
		}

		public override void Execute() {
			try {
				// Only a single property byte of at most 37 is accepted.
				if (iProperties.Length != 1 || (iProperties[0] & 0xff) > 37) {
					throw new Lzma2Exception("Unsupported LZMA2 properties");
				}
					
				// The dictionary size is 2 or 3 (from bit 0), shifted left by half the property
				// plus 11: 0 gives 4096, 1 gives 6144 and 18 gives 2097152.
				int propertyValue = 2 | (iProperties[0] & 1);
				propertyValue <<= (iProperties[0] >> 1) + 11;
				Lzma2Reader inStream = new Lzma2Reader(inLzma, propertyValue);
				int bufferSize = 1024*1024;
				byte[] buf = new byte[bufferSize];
			
				for (;;) {
					int n = inStream.Read(buf, 0, bufferSize);
					if (n <= 0) {
						break;
					}
					Outl.Write(buf, 0, n);
				}
				Outl.Flush();
			}
			catch (System.IO.IOException ex) {
				throw new CodecException(ex);
			}
		}

		public override void SetProperties(byte[] prop) {
			iProperties = prop;
		}

		/// <summary>
		/// The stream adapters are captured at bind time, so both bindings must precede Execute.
		/// </summary>
		public override void BindInput(int index, IPackedSource input) {
			base.BindInput(index, input);
			inLzma = input.AsReadStream();
		}

		public override void BindOutput(int index, IOutSink output) {
			base.BindOutput(index, output);
			Outl = output.AsWriteStream();
		}
	}

}
