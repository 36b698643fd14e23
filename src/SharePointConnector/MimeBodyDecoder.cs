using System;
using System.Globalization;
namespace SharePointConnector
{
	// Decompresses bytes written to it, feeding decompressed bytes
	// to the next stream in the downstream chain.
	internal sealed class MimeBodyDecoder : DecoderBase
	{
		private Inflater inflater = new Inflater();

		private MimeHeaderScanner headerScanner = new MimeHeaderScanner();

		private byte[] pending = new byte[0];

		private ARG target;

		// Next stream in chain
		private CmsParser parser;

		private byte[] inputBuffer = new byte[65536];

		private int inputCount;

		private Base64Decoder base64Decoder;

		private bool alternateOutput;

		internal MimeBodyDecoder(ARG target, string headers, bool alternateOutput)
		{
			this.target = target;
			this.alternateOutput = alternateOutput;
			this.parser = new CmsParser(this);
			// Lowercasing makes the check case-insensitive, but it still needs exactly one space
			// after the colon.
			headers = headers.ToLower(CultureInfo.InvariantCulture);
			// Does original part have content transfer encoding?
			if (headers.Contains("content-transfer-encoding: base64"))
			{
				this.base64Decoder = new Base64Decoder();
			}
		}

		public int Decompress(byte[] data, int offset, int length)
		{
			try
			{
				// When the scanner returns true, its output replaces the input. A length of 0
				// means every byte went to part headers and nothing reaches the parser.
				if (headerScanner.D(data, offset, length))
				{
					data = headerScanner.D();
					offset = headerScanner.y();
					length = headerScanner.f();
					// All of the original part data consumed?
					if (length == 0)
					{
						return 0;
					}
					// Base64 decoding is also turned on by headers found inside the stream, not
					// only by the headers passed in.
					if (this.base64Decoder == null && headerScanner.o())
					{
						base64Decoder = new Base64Decoder();
					}
				}

				if (base64Decoder != null)
				{
					// Remove base64 encoding
					data = base64Decoder.D(data, offset, length);
					offset = 0;
					length = data.Length;
				}

				// Bytes the parser did not consume are kept and put before the next input, so a
				// structure split across calls is parsed whole.
				byte[] combined = new byte[pending.Length + length];
				ArrayCopier.D(pending, 0, combined, 0, pending.Length);
				ArrayCopier.D(data, offset, combined, pending.Length, length);
				int consumed = parser.IE(combined, 0); // Pass data to decompressor, which writes to client
				pending = new byte[combined.Length - consumed];
				ArrayCopier.D(combined, consumed, pending, 0, combined.Length - consumed);
				return consumed;
			}
			catch (Exception ex)
			{
				// Code 447 stays distinct as "Missing data", so truncated input can be told apart
				// from other failures.
				if (ex is CodecException && ((CodecException)ex).D() == 447)
				{
					throw new CmsParseException(ex, 447, "Missing data.");
				}
				throw new CmsParseException(ex, 10501, "Decompression failed.");
			}
		}

		// Feed data bytes to decompressor
		public void Write(byte[] data, int offset, int length)
		{
			// Use a couple of buffers to support possibly large & quick input
			if (inputCount + length >= this.inputBuffer.Length)
			{
				byte[] combined = new byte[inputCount + length];
				ArrayCopier.D(inputBuffer, 0, combined, 0, inputCount);
				ArrayCopier.D(data, offset, combined, inputCount, length);
				this.Inflate(combined, 0, combined.Length, false);
				this.inputCount = 0;
				return;
			}
			ArrayCopier.D(data, offset, this.inputBuffer, this.inputCount, length);
			this.inputCount += length;
		}

		private void Inflate(byte[] data, int offset, int length, bool flush)
		{
			this.inflater.r(data, offset, length);
			int read = 0;
			byte[] output = new byte[65536];
			// The inflater is drained until it yields no more output for this input.
			while ((read = inflater.K(output, 0, output.Length)) > 0)
			{
				// Write bytes to next stream in chain
				if (this.alternateOutput)
				{
					target.Ig(output, 0, read, flush);
				}
				else
				{
					// Write bytes to next stream in chain
					target.IP(output, 0, read, flush);
				}
			}
		}

		// Cleanup
		public void Finish()
		{
			// Check the remaining data that may not fit within a block.
			byte[] remaining = headerScanner.T();
			if (remaining != null)
			{
				this.Decompress(remaining, 0, remaining.Length);
			}
			// Feed last buffer to decompressor and flush
			if (this.inputCount > 0)
			{
				this.Inflate(this.inputBuffer, 0, this.inputCount, true);
			}
			// Throws when the parser has not seen a complete structure, even after all input was
			// fed.
			if (!this.parser.P)
			{
				throw new CmsParseException(447, "No more data.");
			}
			this.inflater.p();
		}
	}
}
