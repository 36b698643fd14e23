/*
 * Reads and writes the OpenPGP symmetrically encrypted integrity-protected data packet (version 1)
 * in both directions. Encrypt or Decrypt sets the block size, a CFB cipher with a zero IV, and
 * mdcCipher. The Into methods then handle a whole buffer in one pass, while PI, Pu and Pk handle
 * streamed data chunk by chunk. The plaintext is laid out as a random prefix of blockSize + 2
 * bytes, then the data, then a 22-byte trailer starting 0xD3 0x14, which VerifyMdc checks. prefix,
 * mdcBuffer, pendingLength and inputBuffer carry state between calls, so a key method must run
 * before any streaming call, because blockSize starts at 0 and PI divides by it.
 */
using System;

namespace SharePointConnector
{
	/// <summary>
	/// Symmetrically Integrity Protected Data Packet.
	/// </summary>
	internal sealed class IntegrityProtectedPacket : PacketBody
	{
		/// <summary>
		/// Version byte written by PW; PE accepts only 1.
		/// </summary>
		private int version = 0;

		private int blockSize = 0;

		private bool decrypting = false;

		private SymmetricCipher2 cipher;

		/// <summary>
		/// Count of bytes at the start of inputBuffer not yet passed to the cipher; after a
		/// non-final step it is below one block.
		/// </summary>
		private int pendingLength = 0;

		internal SymmetricCipher2 mdcCipher;

		private ByteBuffer data = new ByteBuffer();

		private ByteBuffer prefix = new ByteBuffer();

		/// <summary>
		/// While decrypting, receives cipher output; its last 22 bytes are held back as the
		/// possible MDC packet until VerifyMdc runs.
		/// </summary>
		private ByteBuffer mdcBuffer = new ByteBuffer();

		/// <summary>
		/// Twice the 131072-byte read size, so a carried-over partial block plus one full chunk
		/// always fits.
		/// </summary>
		private byte[] inputBuffer = new byte[262144];

		/// <summary>
		/// Constructor.
		/// </summary>
		public IntegrityProtectedPacket()
		{
			// 18 is the OpenPGP tag for this packet type.
			this.w(18);
			this.version = 1;
			this.decrypting = false;
			this.blockSize = 0;
			this.pendingLength = 0;
		}

		public int GetVersion()
		{
			this.i();
			return this.version;
		}

		public byte[] GetData()
		{
			this.i();
			return this.data.y();
		}

		public int GetLength()
		{
			this.i();
			return this.data.o();
		}

		public override int PS()
		{
			return 1;
		}

		/// <summary>
		/// Load session key, InitialVector and encrypted data.
		/// </summary>
		public void Decrypt(byte[] sessionKey, int offset, int algorithm)
		{
			byte[] plain;
			try
			{
				this.decrypting = true;
				// Bits to bytes, e.g. 128 → 16.
				this.blockSize = (CryptoUtil.o(algorithm) / 8);
				this.cipher = CryptoUtil.q(algorithm, sessionKey, new byte[this.blockSize], true, System.Security.Cryptography.CipherMode.CFB, System.Security.Cryptography.PaddingMode.None);
				var decrypted = new ByteBuffer();
				// Two blocks are read so the whole prefix is covered, e.g. a 16-byte block gives
				// an 18-byte prefix inside 32 bytes.
				int prefixLength = this.blockSize + 2;
				int readLength = this.blockSize * 2;
				byte[] header = new byte[readLength];
				bool dynamic;
				dynamic = this.f();
				// For streamed input, a short read is retried until two blocks arrive or the
				// stream ends; otherwise the header comes from the stored data.
				if (dynamic)
				{
					int read;
					read = this.q(header, readLength);
					if (read < readLength && this.y())
					{
						int total = read;
						byte[] chunk;
						chunk = new byte[readLength];
						for (; (total < readLength) && (this.y() && read > 0); total += read)
						{
							read = this.q(chunk, readLength - total);
							if (read <= 0)
							{
								break;
							}
							CryptoUtil.y(chunk, 0, header, total, read);
						}
						read = total;
					}
					readLength = (CryptoUtil.DA(readLength, read));
				}
				else
				{
					readLength = (CryptoUtil.DA(readLength, this.GetLength()));
					CryptoUtil.y(this.GetData(), 0, header, 0, readLength);
				}
				// Fewer than blockSize + 2 bytes cannot hold the prefix.
				if (readLength < prefixLength)
				{
					throw new CodecException(130, "Not enough data.");
				}
				plain = this.cipher.b(header, 0, readLength, false);
				decrypted.T(plain);
				// Key check: the last two prefix bytes repeat the two before them. With a 16-byte
				// block, byte 15 must equal byte 17 and byte 14 must equal byte 16, matching how
				// Encrypt builds the prefix.
				if (decrypted.wQ(prefixLength - 3) != decrypted.wQ(prefixLength - 1) || decrypted.wQ(prefixLength - 4) != decrypted.wQ(prefixLength - 2))
				{
					throw new CodecException(130, "The key is invalid.");
				}
				this.mdcCipher = CryptoUtil.i(2);
				// The MDC covers the prefix first, then the plaintext, so the prefix goes to
				// mdcCipher before any data.
				CryptoUtil.G(this.mdcCipher, decrypted.y(), prefixLength);
				this.prefix.wm(decrypted);
				this.prefix.wF(prefixLength);
				if (this.f())
				{
					this.mdcBuffer.wm(this.prefix);
					this.prefix.f();
				}
			}
			catch (System.Exception ex)
			{
				throw new CodecException(ex, 130, CryptoUtil.KH(130));
			}
		}

		public void DecryptInto(byte[] sessionKey, int offset, int algorithm, ByteBuffer output)
		{
			try
			{
				Decrypt(sessionKey, offset, algorithm);
				int start = this.prefix.o() + this.blockSize + 2;
				output.wm(this.prefix);
				output.w(this.cipher.b(this.GetData(), start, this.GetLength() - start, true));
				// Everything except the trailing 22 bytes goes to mdcCipher. Those 22 bytes move
				// to mdcBuffer and are cut from output, so the caller must call VerifyMdc
				// afterwards.
				CryptoUtil.G(this.mdcCipher, output.y(), output.o() - 22);
				this.mdcBuffer.i(output.wU(output.o() - 22), 22);
				output.wc(output.o() - 22);
			}
			catch (System.Exception ex)
			{
				throw new CodecException(ex, 130, CryptoUtil.KH(130));
			}
		}

		/// <summary>
		/// Load session key for encryption.
		/// </summary>
		public void Encrypt(byte[] sessionKey, int offset, int algorithm)
		{
			this.decrypting = false;
			this.blockSize = (CryptoUtil.o(algorithm) / 8);
			var randomPrefix = new ByteBuffer();
			// Prefix rule as checked in Decrypt: with 16-byte blocks, byte 17 copies byte 15 and
			// byte 16 copies byte 14.
			CryptoUtil.o(randomPrefix, this.blockSize + 2);
			randomPrefix.T(randomPrefix.o() - 1, randomPrefix.wQ(randomPrefix.o() - 3));
			randomPrefix.T(randomPrefix.o() - 2, randomPrefix.wQ(randomPrefix.o() - 4));
			this.prefix.wm(randomPrefix);
			this.cipher = CryptoUtil.q(algorithm, sessionKey, new byte[this.blockSize], false, System.Security.Cryptography.CipherMode.CFB, System.Security.Cryptography.PaddingMode.None);
			this.mdcCipher = CryptoUtil.i(2);
		}

		public void EncryptInto(byte[] sessionKey, int offset, int algorithm, byte[] input, int length)
		{
			try
			{
				this.Encrypt(sessionKey, offset, algorithm);
				// MDC input order is prefix, input, then the 0xD3 0x14 header. The plaintext is
				// built in the same order with the digest appended, then encrypted in one final
				// call.
				CryptoUtil.G(this.mdcCipher, this.prefix.y(), this.prefix.o());
				CryptoUtil.G(this.mdcCipher, input, length);
				byte[] mdcHeader;
				mdcHeader = new byte[2];
				mdcHeader[0] = 0xD3 & 0xFF;
				mdcHeader[1] = 0x14 & 0xFF;
				CryptoUtil.o(this.mdcCipher, mdcHeader, 2);
				var plain = new ByteBuffer2();
				plain.K(this.prefix.y(), this.prefix.o());
				plain.K(input, length);
				plain.K(mdcHeader, 2);
				CryptoUtil.C(this.mdcCipher, plain);
				this.data.T(this.cipher.f(plain.b(), 0, plain.D(), true));
			}
			catch (System.Exception ex)
			{
				throw new CodecException(ex, 130, CryptoUtil.KH(130));
			}
		}

		public void VerifyMdc()
		{
			var modified = true;
			// Anything other than exactly 22 bytes starting 0xD3 0x14 counts as modified and
			// throws 123. Here 22 - 20 = 2, so only the two header bytes go to mdcCipher before
			// the digest is compared. mdcBuffer is cleared only on success.
			if (this.mdcBuffer.o() == 22 && this.mdcBuffer.wQ(0) == 0xD3 && this.mdcBuffer.wQ(1) == 0x14)
			{
				try
				{
					CryptoUtil.o(this.mdcCipher, this.mdcBuffer.y(), this.mdcBuffer.o() - 20);
				}
				catch (System.Exception ex)
				{
					throw new CodecException(ex, 130, CryptoUtil.KH(130));
				}
				this.mdcBuffer.wF(2);
				var digest = new ByteBuffer2();
				CryptoUtil.C(this.mdcCipher, digest);
				modified = !digest.T(this.mdcBuffer.y(), this.mdcBuffer.o());
			}
			if (modified)
			{
				throw new CodecException(123, "The decrypted data was modified.");
			}
			this.mdcBuffer.f();
		}

		protected internal override void PW(ByteBuffer output)
		{
			// Version byte first, then the encrypted data.
			PacketData.D(output, this.version, 1);
			if (!this.o() && this.data.o() <= 0)
			{
				throw new CodecException(113, CryptoUtil.KH(113));
			}
			output.f(this.data.y(), this.data.o());
		}

		protected internal override void PE()
		{
			// One version byte is read first; the rest of the body becomes data only for version
			// 1, otherwise code 108.
			this.version = this.i(1);
			if (this.version == 1)
			{
				this.data.f();
				this.n(this.data, -1);
				return;
			}
			var message = new ByteBuffer();
			message.J("Do not support version ");
			message.v(this.version);
			message.o(" symmetrically encrypted integrity protected data packet.");
			throw new CodecException(108, message.D());
		}

		protected internal override void PI()
		{
			// Reads chunks of up to 131072 bytes and passes whole blocks through the cipher. The
			// loop stops at end of input, once mdcBuffer holds more than 22 bytes, or on a zero
			// read.
			this.B = 0;
			this.gcz = 0;
			byte[] buffer = new byte[131072];
			var finished = !this.y();
			int read = 0;
			do
			{
				read = this.q(buffer, 131072);
				if (!finished && this.D() == 0)
				{
					finished = true;
				}
				if (read > 0)
				{
					CryptoUtil.y(buffer, 0, this.inputBuffer, this.pendingLength, read);
					this.pendingLength += read;
				}
				if (this.pendingLength > 0)
				{
					try
					{
						// Rounds down to whole blocks, e.g. 37 pending with 16-byte blocks gives
						// 32, and the 5 leftover bytes move to the front.
						int blockBytes = this.pendingLength / this.blockSize * this.blockSize;
						// The final cipher call takes every pending byte, partial block included,
						// only at end of input and when the result stays under 131072 with gcz.
						if (finished && (blockBytes + this.gcz < 131072))
						{
							if (this.decrypting)
							{
								this.mdcBuffer.w(this.cipher.b(this.inputBuffer, 0, this.pendingLength, true));
							}
							else
							{
								this.mdcBuffer.w(this.cipher.f(this.inputBuffer, 0, this.pendingLength, true));
							}
							this.pendingLength = 0;
						}
						else
						{
							if (this.decrypting)
							{
								this.mdcBuffer.w(this.cipher.b(this.inputBuffer, 0, blockBytes, false));
							}
							else
							{
								this.mdcBuffer.w(this.cipher.f(this.inputBuffer, 0, blockBytes, false));
							}
							if (blockBytes < this.pendingLength)
							{
								CryptoUtil.y(this.inputBuffer, blockBytes, this.inputBuffer, 0, this.pendingLength - blockBytes);
								this.pendingLength -= blockBytes;
							}
							else
							{
								this.pendingLength = 0;
							}
						}
					}
					catch (System.Exception ex)
					{
						throw new CodecException(ex, 130, CryptoUtil.KH(130));
					}
				}
			}
			while ((!finished && (this.mdcBuffer.o() <= 22 && read > 0)));
			// The count o() - 22 holds back the trailing 22 bytes, the MDC packet size, so they
			// are neither emitted nor hashed here.
			if (this.mdcBuffer.o() > 22)
			{
				CryptoUtil.y(this.mdcBuffer.y(), 0, this.A, this.gcz, this.mdcBuffer.o() - 22);
				this.gcz += this.mdcBuffer.o() - 22;
				try
				{
					CryptoUtil.G(this.mdcCipher, this.mdcBuffer.y(), this.mdcBuffer.o() - 22);
				}
				catch (System.Security.Cryptography.CryptographicException ex)
				{
					throw new CodecException(ex, 130, CryptoUtil.KH(130));
				}
				this.mdcBuffer.wF(this.mdcBuffer.o() - 22);
			}
		}

		protected internal override void Pu()
		{
			var combined = new ByteBuffer();
			byte[] source = this.A;
			int length = this.gcz;
			// The prefix is prepended once and then cleared. E.g. an 18-byte prefix plus gcz 40
			// gives 58; with 16-byte blocks 48 bytes go out and gcz becomes 10.
			if (this.prefix.o() > 0)
			{
				combined.f(this.prefix.y(), this.prefix.o());
				this.prefix.f();
				combined.f(this.A, this.gcz);
				source = combined.y();
				length = combined.o();
			}

			int blockBytes = length / this.blockSize * this.blockSize;

			if (blockBytes > 0)
			{
				byte[] output;
				try
				{
					CryptoUtil.G(this.mdcCipher, source, blockBytes);
					if (this.decrypting)
					{
						output = this.cipher.b(source, 0, blockBytes, false);
					}
					else
					{
						output = this.cipher.f(source, 0, blockBytes, false);
					}
				}
				catch (System.Exception ex)
				{
					throw new CodecException(ex, 123, CryptoUtil.KH(123));
				}
				this.y(output, blockBytes);
			}
			this.gcz = length - blockBytes;
			// The leftover partial block moves to the start of A for the next call.
			CryptoUtil.y(source, blockBytes, this.A, 0, this.gcz);
		}

		protected internal override void Pk()
		{
			// Final flush: leftover bytes, then the MDC header and digest, all through the cipher
			// with the final flag set.
			var output = new ByteBuffer();
			try
			{
				ByteBuffer2 remaining = new ByteBuffer2();
				if (this.gcz > 0)
				{
					remaining.K(this.A, this.gcz);
					CryptoUtil.G(this.mdcCipher, this.A, this.gcz);
				}
				byte[] mdcHeader;
				mdcHeader = new byte[2];
				mdcHeader[0] = 0xD3 & 0xFF;
				mdcHeader[1] = 0x14 & 0xFF;
				CryptoUtil.o(this.mdcCipher, mdcHeader, 2);
				remaining.K(mdcHeader, 2);
				CryptoUtil.C(this.mdcCipher, remaining);
				if (this.decrypting)
				{
					output.T(this.cipher.b(remaining.b(), 0, remaining.D(), true));
				}
				else
				{
					output.T(this.cipher.f(remaining.b(), 0, remaining.D(), true));
				}
			}
			catch (System.Exception ex)
			{
				throw new CodecException(ex, 123, CryptoUtil.KH(123));
			}
			this.y(output.y(), output.o());
		}

		public override string ToString()
		{
			// The base result is discarded; the text returned is what has been appended to A.
			base.ToString();
			((PacketData)this).A.o("\r\n\tVersion: ");
			((PacketData)this).A.v(this.GetVersion());
			((PacketData)this).A.o("\r\n\tEncrypted Data: ");
			if (this.f() || this.o())
			{
				((PacketData)this).A.o("[Dynamic Data]");
				if (this.f())
				{
					((PacketData)this).A.o(", len = ");
					((PacketData)this).A.v(this.D());
				}
			}
			else
			{
				CryptoUtil.w(this.GetData(), this.GetLength(), ((PacketData)this).A);
			}
			return ((PacketData)this).A.D();
		}
	}
}
