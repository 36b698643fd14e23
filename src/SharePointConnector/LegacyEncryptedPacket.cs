/*
 * Reads and writes the OpenPGP symmetrically encrypted data packet, which has no version byte and
 * no integrity trailer. It uses OpenPGP CFB resynchronisation: after the blockSize + 2 prefix, the
 * cipher is rebuilt with its IV set to ciphertext bytes 2 through blockSize + 1. Decrypt or
 * Encrypt sets the key. DecryptInto and EncryptInto handle whole buffers, while PI, Pu and Pk
 * stream, with pending carrying partial blocks between calls.
 */
using System;

namespace SharePointConnector
{
	/// <summary>
	/// Encrypted Data Wrap.
	/// </summary>
	internal sealed class LegacyEncryptedPacket : PacketBody
	{
		private int blockSize = 0;

		private bool decrypting = false;

		private SymmetricCipher2 cipher;

		private ByteBuffer prefix = new ByteBuffer();

		/// <summary>
		/// Holds bytes read but not yet ciphered. Decrypt also moves the prefix here for streamed
		/// input.
		/// </summary>
		private ByteBuffer pending = new ByteBuffer();

		/// <summary>
		/// Serialized body: prefix ciphertext followed by the data ciphertext.
		/// </summary>
		private ByteBuffer encryptedData = new ByteBuffer();

		/// <summary>
		/// Constructor.
		/// </summary>
		public LegacyEncryptedPacket()
		{
			// 9 is the OpenPGP tag for this packet type.
			this.w(9);
		}

		/// <summary>
		/// Packet Style.
		/// </summary>
		public override int PS()
		{
			return 0;
		}

		/// <summary>
		/// Load session key, InitialVector and encrypted data.
		/// </summary>
		/// <param name="sessionKey">byte[].</param>
		/// <param name="offset">int.</param>
		/// <param name="algorithm">int.</param>
		public void Decrypt(byte[] sessionKey, int offset, int algorithm)
		{
			ByteBuffer decrypted;
			byte[] plain;
			try
			{
				this.decrypting = true;
				this.blockSize = (CryptoUtil.o(algorithm) / 8);
				this.cipher = CryptoUtil.q(algorithm, sessionKey, new byte[this.blockSize], true, System.Security.Cryptography.CipherMode.CFB, System.Security.Cryptography.PaddingMode.None);
				int prefixLength = (this.blockSize + 2);
				int readLength = (this.blockSize * 2);
				byte[] header = new byte[readLength];
				bool dynamic = this.f();
				if (dynamic)
				{
					int read;
					// Unlike the integrity-protected packet, a short read here is not retried.
					read = this.q(header, readLength);
					readLength = (CryptoUtil.DA(readLength, read));
				}
				else
				{
					readLength = (CryptoUtil.DA(readLength, this.L()));
					CryptoUtil.y(((PacketData)this).D(), 0, header, 0, readLength);
				}
				if (readLength < prefixLength)
				{
					throw new CodecException(130, "Not enough data.");
				}
				decrypted = new ByteBuffer();
				plain = this.cipher.b(header, 0, readLength, false);
				decrypted.T(plain);
				// Same prefix check as the integrity-protected packet: with a 16-byte block, byte
				// 15 must equal byte 17 and byte 14 must equal byte 16.
				if (decrypted.wQ(prefixLength - 3) != decrypted.wQ(prefixLength - 1) || decrypted.wQ(prefixLength - 4) != decrypted.wQ(prefixLength - 2))
				{
					throw new CodecException(130, "The key is invalid.");
				}
				byte[] iv;
				iv = new byte[this.blockSize];
				// Resync IV taken from the ciphertext, e.g. bytes 2–17 for a 16-byte block; the
				// rebuilt cipher decrypts everything after the prefix.
				iv = ByteArrayHelper.K(header, 2, this.blockSize);
				this.cipher = CryptoUtil.q(algorithm, sessionKey, iv, true, System.Security.Cryptography.CipherMode.CFB, System.Security.Cryptography.PaddingMode.None);
				this.prefix.i(header, readLength);
				this.prefix.wF(prefixLength);
				if (this.f())
				{
					this.pending.wm(this.prefix);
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
				// Data starts after the prefix. E.g. 100 stored bytes with a 16-byte block: offset
				// 18, length 82.
				output.T(this.cipher.b(((PacketData)this).D(), (this.blockSize + 2), this.L() - this.blockSize - 2, true));
			}
			catch (System.Exception ex)
			{
				throw new CodecException(ex, 130, CryptoUtil.KH(130));
			}
		}

		/// <summary>
		/// Load session key for encryption.
		/// </summary>
		/// <param name="sessionKey">byte[].</param>
		/// <param name="offset">int.</param>
		/// <param name="algorithm">int.</param>
		public void Encrypt(byte[] sessionKey, int offset, int algorithm)
		{
			try
			{
				this.decrypting = false;
				this.blockSize = (CryptoUtil.o(algorithm) / 8);
				ByteBuffer randomPrefix = new ByteBuffer();
				// Last two bytes copy the two before them, which is the rule Decrypt checks.
				CryptoUtil.o(randomPrefix, this.blockSize + 2);
				randomPrefix.T(randomPrefix.o() - 1, randomPrefix.wQ(randomPrefix.o() - 3));
				randomPrefix.T(randomPrefix.o() - 2, randomPrefix.wQ(randomPrefix.o() - 4));
				this.prefix.wm(randomPrefix);
				this.cipher = CryptoUtil.q(algorithm, sessionKey, new byte[this.blockSize], false, System.Security.Cryptography.CipherMode.CFB, System.Security.Cryptography.PaddingMode.None);
				// The prefix is encrypted under a zero IV first. Its ciphertext bytes 2 to
				// blockSize + 1 then become the IV for the data, and EncryptInto appends that data
				// ciphertext after it.
				this.encryptedData.T(this.cipher.f(this.prefix.y(), 0, this.prefix.o(), true));
				byte[] iv;
				iv = new byte[this.blockSize];
				iv = ByteArrayHelper.K(this.encryptedData.y(), 2, this.blockSize);
				this.cipher = CryptoUtil.q(algorithm, sessionKey, iv, false, System.Security.Cryptography.CipherMode.CFB, System.Security.Cryptography.PaddingMode.None);
			}
			catch (System.Exception ex)
			{
				throw new CodecException(ex, 130, CryptoUtil.KH(130));
			}
		}

		public void EncryptInto(byte[] sessionKey, int offset, int algorithm, byte[] input, int length)
		{
			try
			{
				this.Encrypt(sessionKey, offset, algorithm);
				this.encryptedData.w(this.cipher.f(input, 0, length, true));
			}
			catch (System.Exception ex)
			{
				throw new CodecException(ex, 130, CryptoUtil.KH(130));
			}
		}

		protected internal override void PI()
		{
			this.B = 0;
			this.gcz = 0;
			byte[] buffer = new byte[131072];
			// Only one read per call, with no loop as in the integrity-protected packet.
			var finished = !this.y();
			int read = 0;
			read = this.q(buffer, 131072);
			if (!finished && this.D() == 0)
			{
				finished = true;
			}
			if (read > 0)
			{
				this.pending.f(buffer, read);
			}
			if (this.pending.o() > 0)
			{
				try
				{
					int blockBytes = this.pending.o() / this.blockSize * this.blockSize;
					var output = new ByteBuffer();
					// All pending bytes go through as final only at end of input and while the
					// result fits under 131072 with gcz; otherwise only whole blocks go, e.g. 37 →
					// 32.
					if (finished && (blockBytes + this.gcz < 131072))
					{
						if (this.decrypting)
						{
							output.T(this.cipher.b(this.pending.y(), 0, this.pending.o(), true));
						}
						else
						{
							output.T(this.cipher.f(this.pending.y(), 0, this.pending.o(), true));
						}
						this.pending.f();
						CryptoUtil.y(output.y(), 0, this.A, this.gcz, output.o());
						this.gcz += output.o();
					}
					else
					{
						if (this.decrypting)
						{
							output.T(this.cipher.b(this.pending.y(), 0, blockBytes, false));
						}
						else
						{
							output.T(this.cipher.f(this.pending.y(), 0, blockBytes, false));
						}
						this.pending.wF(blockBytes);
						CryptoUtil.y(output.y(), 0, this.A, this.gcz, output.o());
						this.gcz += blockBytes;
					}
				}
				catch (System.Exception ex)
				{
					throw new CodecException(ex, 130, CryptoUtil.KH(130));
				}
			}
		}

		protected internal override void Pu()
		{
			// The prefix is dropped here, not emitted; its plaintext was only needed for the key
			// check.
			if (this.prefix.o() > 0)
			{
				this.prefix.f();
			}
			// Only whole blocks of A are emitted; the remainder moves to the front of A.
			int blockBytes = this.gcz / this.blockSize * this.blockSize;
			if (blockBytes > 0)
			{
				byte[] output;
				try
				{
					if (this.decrypting)
					{
						output = this.cipher.b(this.A, 0, blockBytes, false);
					}
					else
					{
						output = this.cipher.f(this.A, 0, blockBytes, false);
					}
				}
				catch (System.Exception ex)
				{
					throw new CodecException(ex, 123, CryptoUtil.KH(123));
				}
				this.y(output, blockBytes);
			}
			this.gcz -= blockBytes;
			CryptoUtil.y(this.A, blockBytes, this.A, 0, this.gcz);
		}

		protected internal override void Pk()
		{
			// Leftover bytes go through with the final flag set, even when none remain.
			var output = new ByteBuffer();
			try
			{
				ByteBuffer remaining = new ByteBuffer();
				if (this.gcz > 0)
				{
					remaining.f(this.A, this.gcz);
				}
				if (this.decrypting)
				{
					output.T(this.cipher.b(remaining.y(), 0, remaining.o(), true));
				}
				else
				{
					output.T(this.cipher.f(remaining.y(), 0, remaining.o(), true));
				}
			}
			catch (System.Exception ex)
			{
				throw new CodecException(ex, 123, CryptoUtil.KH(123));
			}
			this.y(output.y(), output.o());
		}

		protected internal override void PW(ByteBuffer output)
		{
			// When o() is false, an empty body is rejected with code 113.
			if (!this.o() && this.encryptedData.o() <= 0)
			{
				throw new CodecException(113, CryptoUtil.KH(113));
			}
			output.f(this.encryptedData.y(), this.encryptedData.o());
		}

		protected internal override void PE()
		{
			// The whole body is read as ciphertext, since this packet has no version byte.
			this.encryptedData.f();
			this.n(this.encryptedData, -1);
		}

		public override string ToString()
		{
			base.ToString();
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
				CryptoUtil.w(((PacketData)this).D(), this.L(), ((PacketData)this).A);
			}
			return ((PacketData)this).A.D();
		}
	}
}
