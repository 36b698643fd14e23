/*
 * Wraps a byte source so that a header, padded to end with a blank line, is read first and is then
 * followed by the source's bytes. Every byte that passes through is fed to a digest chosen by an
 * algorithm code. When the source runs out, the digest is finished once. If SetMdnData gave a
 * directory, an XML record holding the MIC text is then written to a file. Call SetMdnData before
 * reading to the end, because the record is written at that moment.
 */
using System;
using System.IO;
namespace SharePointConnector
{
	internal sealed class DigestVerifyingStream : ByteSource
	{
		private int digestAlgorithm;
		/// <summary>
		/// Holds the header bytes at first and then each block read from the source; position and
		/// count mark the part not yet handed out.
		/// </summary>
		private byte[] buffer = new byte[65536];

		private int position;

		private int count;

		/// <summary>
		/// End of stream can be reached many times through ReadByte or Read, so this flag makes
		/// finishing the digest and writing the file happen only once.
		/// </summary>
		private bool digestFinished = false;

		private DigestHelper digest;

		private byte[] digestValue;

		private ByteSource source;

		private string mdnDirectory = "";

		private string mdnOptions = "";

		private string mdnFileName = "";

		private string customData = "";

		public DigestVerifyingStream(ByteSource source, string header, int algorithm)
		{
			this.source = source;
			this.digestAlgorithm = algorithm;

			InitDigest();
			// Example: "A: b" gets "\r\n\r\n" appended, "A: b\r\n" gets "\r\n", and a header
			// already ending in a blank line or an empty header is left as is.
			if (header.Length > 0 && !header.EndsWith("\r\n\r\n", StringComparison.Ordinal))
			{
				if (header.EndsWith("\r\n", StringComparison.Ordinal))
				{
					header += "\r\n";
				}
				else
				{
					header += "\r\n\r\n";
				}
			}

			byte[] headerBytes = ByteArrayHelper.vC(header);
			// The header goes into the digest before any source byte and is placed at the start of
			// the buffer, so the first reads return it.
			UpdateDigest(headerBytes);
			ArrayCopier.D(headerBytes, 0, this.buffer, 0, headerBytes.Length);
			this.count = headerBytes.Length;
		}

		public void SetMdnData(string directory, string options, string fileName, string customDataValue)
		{
			this.mdnDirectory = directory;
			this.mdnOptions = options;
			this.mdnFileName = fileName;
			this.customData = customDataValue;
		}

		/// <summary>
		/// Stays null until the source is exhausted, and also when the algorithm code chose no
		/// digest.
		/// </summary>
		public byte[] GetDigest()
		{
			return this.digestValue;
		}

		public byte[] GetDigestEncoded()
		{
			if (this.digestValue != null)
			{
				return ByteArrayHelper.K(this.digestValue, false);
			}

			return null;
		}

		public override int ReadByte()
		{
			if (this.position >= this.count)
			{
				FillBuffer();
			}

			if (this.count <= 0)
			{
				return -1;
			}

			return this.buffer[this.position++] & 255;
		}

		public override int Read(byte[] target)
		{
			return Read(target, 0, target.Length);
		}

		/// <summary>
		/// The first byte comes from ReadByte, so -1 means end only when nothing at all was read;
		/// the loop then copies whole buffered chunks and returns a shorter count if the source
		/// ends.
		/// </summary>
		public override int Read(byte[] target, int offset, int length)
		{
			// A read operation can read less than the full amount requested
			int first = ReadByte();
			if (first == -1)
			{
				return -1; // End of stream
			}

			target[offset] = (byte)first;
			int total = 1;
			while (total < length)
			{
				if (this.position >= this.count)
				{
					FillBuffer();
				}

				if (this.count <= 0)
				{
					break;
				}

				// Example: length 10, total 1, count 100, position 95 gives a chunk of 5, which is
				// what remains in the buffer.
				int chunk = Math.Min(length - total, this.count - this.position);
				FileOps.s(this.buffer, this.position, target, offset + total, chunk);
				total += chunk;
				this.position += chunk;
			}

			return total;
		}

		public override int Available()
		{
			return this.source.Available();
		}

		public override void Close()
		{
			this.source.Close();
		}

		private void FillBuffer()
		{
			// Each refill passes exactly the bytes read to the digest; a read of zero or less
			// finishes the digest instead.
			this.count = this.source.Read(this.buffer, 0, this.buffer.Length);
			this.position = 0;
			if (this.count <= 0)
			{
				FinishDigest();
				return;
			}

			UpdateDigest(this.buffer, 0, this.count);
		}

		// Initialize MIC calculation.
		private void InitDigest()
		{
			try
			{
				// Codes 1 to 6 map to sha1, md5 (only when ProtocolBase.B is false), sha-224,
				// sha-256, sha-384 and sha-512; any other code leaves digest null, so nothing is
				// hashed.
				if (this.digestAlgorithm == 2 && !ProtocolBase.B)
				{
					digest = new DigestHelper("md5");
				}
				if (this.digestAlgorithm == 1)
				{
					digest = new DigestHelper("sha1");
				}
				if (this.digestAlgorithm == 4)
				{
					digest = new DigestHelper("sha-256");
				}
				if (this.digestAlgorithm == 5)
				{
					digest = new DigestHelper("sha-384");
				}
				if (this.digestAlgorithm == 6)
				{
					digest = new DigestHelper("sha-512");
				}
				if (this.digestAlgorithm == 3)
				{
					digest = new DigestHelper("sha-224");
				}

				if (digest != null)
				{
					digest.J();
				}
			}
			catch (Exception ex)
			{
				throw new CodecException(10220, "Unknown crypto error: " + CodecException.D(ex));
			}
		}

		// Calculate MIC on this input.
		private void UpdateDigest(byte[] data)
		{
			if (digest != null)
			{
				digest.y(data);
			}
		}

		// Calculate MIC on this input.
		private void UpdateDigest(byte[] data, int offset, int length)
		{
			if (digest != null)
			{
				digest.D(data, offset, length);
			}
		}

		// Terminate MIC calcualtion.
		private void FinishDigest()
		{
			if (!digestFinished)
			{
				digestFinished = true;
				if (digest != null)
				{
					digestValue = digest.a();
				}

				// The record holds the MIC text, the MDN options and, when it is not empty, the
				// custom data; it is written only when a directory was set.
				if (!this.mdnDirectory.Equals(""))
				{
					TextBuilder text = new TextBuilder();
					text.gz("<AsyncMDNVerificationData>\n");
					text.gz("<OriginalContentMIC>" + GetMicText() + "</OriginalContentMIC>\n");
					text.gz("<OriginalMDNOptions>" + this.mdnOptions + "</OriginalMDNOptions>\n");
					if (!ByteArrayHelper.fA(this.customData))
					{
						text.gz("<CustomData>" + this.customData + "</CustomData>\n");
					}

					text.gz("</AsyncMDNVerificationData>\n");

					PathHelper path = new PathHelper(this.mdnDirectory, this.mdnFileName);
					byte[] bytes = ByteArrayHelper.vC(text.v());
					WritableFile file = null;
					try
					{
						file = new WritableFile(path);
						file.WH(bytes, 0, bytes.Length);
					}
					catch (IOException ex)
					{
						throw new CodecException(ex, 10614, CodecException.D(ex));
					}
					finally
					{
						// Errors while closing are swallowed, so they cannot replace the write
						// error thrown above.
						try
						{
							if (file != null)
							{
								file.XA();
							}
						}
						catch (IOException)
						{
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds the encoded digest followed by ", name\r\n" for the algorithm; returns an empty
		/// string while no digest value exists.
		/// </summary>
		public string GetMicText()
		{
			string mic = "";
			if (this.digestValue != null)
			{
				mic += ByteArrayHelper.vn(this.GetDigestEncoded());

				if (this.digestAlgorithm == 2)
				{
					mic += ", md5\r\n";
				}
				else if (this.digestAlgorithm == 1)
				{
					mic += ", sha1\r\n";
				}
				else if (this.digestAlgorithm == 4)
				{
					mic += ", sha-256\r\n";
				}
				else if (this.digestAlgorithm == 5)
				{
					mic += ", sha-384\r\n";
				}
				else if (this.digestAlgorithm == 6)
				{
					mic += ", sha-512\r\n";
				}
				else if (this.digestAlgorithm == 3)
				{
					mic += ", sha-224\r\n";
				}
			}

			return mic;
		}
	}
}
