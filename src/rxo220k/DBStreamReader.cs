using System;
using System.Text;

namespace rxo220k {
	////// Decodes blocks of bytes with a given encoding and passes the resulting characters to an output object.
	/// 
	internal sealed class DBStreamReader {
		private Wyo output;
		private Decoder decoder;
		private byte[] partialBytes;
		private char[] charBuffer;
		private char replacement;

		public DBStreamReader(string encoding, Wyo output) : this(4096, encoding, null, output) {
		}

		////// Constructs a new DBStreamReader.
		/// 
		/// <param name="bufferSize" />Buffer size in characters.
		/// <param name="encoding" />Encoding to use for decoding bytes into characters
		/// <param name="replacement" />Replacement for bytes that cannot be decoded; if empty, invalid bytes raise an error
		/// <param name="output" />Output object to which the decoded characters are written
		public DBStreamReader(int bufferSize, string encoding, string replacement, Wyo output) {
			this.output = output;
			// An empty or null replacement selects the exception fallback, so any invalid byte
			// sequence makes Convert throw a DecoderFallbackException instead of producing output.
			if (string.IsNullOrEmpty(replacement))
				this.decoder = Encoding.GetEncoding(
					WnC.oa(encoding), new EncoderExceptionFallback(), new DecoderExceptionFallback()).GetDecoder();
			else
				this.decoder = Encoding.GetEncoding(
					WnC.oa(encoding), new EncoderExceptionFallback(), new DecoderReplacementFallback(replacement)).GetDecoder();
			this.charBuffer = new char[bufferSize];

			// The substitute character is kept only for UTF-8. For other encodings, the
			// replacement string itself is inserted by the decoder fallback, and no
			// post-processing is done.
			if (WnC.EB(encoding, "utf-8") && !string.IsNullOrEmpty(replacement))
				this.replacement = replacement[0];
		}

		/// 
		/// Decodes all the bytes in the provided buffer.
		/// 
		/// <param name="buffer" />Array containing the bytes.
		/// <param name="offset" />Offset from which to start reading.
		/// <param name="length" />The number of bytes to read.
		public void Decode(byte[] buffer, int offset, int length) {
			// Bytes left over from the previous call are decoded first, so characters keep their
			// order across calls.
			if (partialBytes != null) {
				this.DecodeBuffer();
			}

			int lengthLeft = length;

			bool isCompleted = false;
			while (!isCompleted && lengthLeft > 0) {
				int bytesUsed;
				int charsUsed;

				// Passing false for flush lets the decoder hold an incomplete multi-byte sequence
				// internally until the next block arrives, instead of treating it as invalid.
				decoder.Convert(buffer, offset, lengthLeft, this.charBuffer, 0, this.charBuffer.Length, false,
					out bytesUsed, out charsUsed, out isCompleted);

				offset += bytesUsed;
				lengthLeft -= bytesUsed;

				this.WriteChars(charsUsed);
			}

			// Any bytes the decoder did not consume are copied aside and fed in at the start of
			// the next Decode call.
			if (lengthLeft > 0) {
				partialBytes = new byte[lengthLeft];
				Array.Copy(buffer, offset, partialBytes, 0, lengthLeft);
			} else {
				partialBytes = null;
			}
		}

		////// Marks completion of the decoding, disregarding any partial chars if requested.
		/// 
		/// <param name="disregard" />Disregard any partial chars.
		public void Complete(bool disregard) {
			if (disregard) {
				this.partialBytes = null;
			} else {
				byte[] buffer = new byte[0];
				bool isCompleted = false;
				int bytesUsed, charsUsed;

				// Flushing with no input emits whatever the decoder still holds. With the
				// exception fallback, an incomplete trailing sequence throws here.
				decoder.Convert(buffer, 0, 0, this.charBuffer, 0, this.charBuffer.Length, true,
					out bytesUsed, out charsUsed, out isCompleted);

				this.WriteChars(charsUsed);
			}
		}

		/// 
		/// Returns a conditional value, telling whether a replacement char 
		/// has been set for the given encoding. For unicode, one doesn't 
		/// know in advance where a replaced character may occur, as they don't occur at fixed positions.
		/// 
		/// true if a replacement char has been set, otherwise false.
		private bool HasReplacement() {
			// '\0' means no substitute was set, so WriteChars leaves U+FFFD characters as they
			// are.
			return this.replacement != '\0';
		}

		private void DecodeBuffer() {
			bool completed = false;
			int bytesUsed, charsUsed;
			decoder.Convert(this.partialBytes, 0, this.partialBytes.Length, 
				this.charBuffer, 0, this.charBuffer.Length, false, out bytesUsed, out charsUsed, out completed);
			this.WriteChars(charsUsed);
		}

		/// <summary>
		/// Decoded characters from charBuffer[0..charsUsed) are sent on; nothing is sent when there
		/// is no output object or no characters.
		/// </summary>
		private void WriteChars(int charsUsed) {
			if (output != null && charsUsed > 0) {
				for (int i = 0; this.HasReplacement() && i < charsUsed; i++) {
					// U+FFFD is what the UTF-8 replacement fallback produces for bad input, so
					// each occurrence is swapped for the chosen substitute.
					if (charBuffer[i] == '\uFFFD')
						charBuffer[i] = replacement;
				}
				output.Xn(this.charBuffer, 0, charsUsed);
			}
		}
	}
}
