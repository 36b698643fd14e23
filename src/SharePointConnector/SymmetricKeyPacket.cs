/*
 * Reads and writes the OpenPGP symmetric-key encrypted session key packet. Its body is a version
 * byte, an algorithm byte, an S2K specifier and an optional encrypted session key.
 * WritePassphraseKey turns a passphrase into the session key with the S2K settings. If an
 * encrypted key is present, the derived key decrypts it and that result becomes the session key.
 */
using System;

namespace SharePointConnector
{
	/// <summary>
	/// Symmetric Key Encrypted Session Key Packet.
	/// </summary>
	internal sealed class SymmetricKeyPacket : PacketData
	{
		private int version = 0;

		private byte algorithm = 0;

		private StringToKey s2k = new StringToKey();

		private ByteBuffer encryptedKey = new ByteBuffer();

		/// <summary>
		/// Constructor.
		/// </summary>
		public SymmetricKeyPacket()
		{
			// Tag 3 with version 4; the default algorithm is 3.
			this.w(3);
			this.version = 4;
			this.algorithm = 3;
		}

		public int GetVersion()
		{
			this.i();
			return this.version;
		}

		public byte GetAlgorithm()
		{
			this.i();
			return this.algorithm;
		}

		public void SetAlgorithm(byte value)
		{
			// G() runs only when the value actually changes.
			if (this.algorithm != value)
			{
				this.algorithm = value;
				this.G();
			}
		}

		public StringToKey GetS2k()
		{
			this.i();
			return this.s2k;
		}

		public byte[] GetEncryptedKey()
		{
			this.i();
			return this.encryptedKey.y();
		}

		public int GetEncryptedKeyLength()
		{
			this.i();
			return this.encryptedKey.o();
		}

		public void WritePassphraseKey(string passphrase, ByteBuffer2 sessionKey)
		{
			try
			{
				this.GetS2k().r(sessionKey, passphrase, CryptoUtil.Kw(this.algorithm));
				// With no encrypted key, the S2K output is the session key itself. Otherwise the
				// encrypted key is decrypted with that output in CFB mode under a zero IV, and
				// sessionKey is replaced by the result.
				if (this.GetEncryptedKey() != null && this.GetEncryptedKeyLength() > 0)
				{
					SymmetricCipher2 keyCipher = CryptoUtil.q(this.algorithm, sessionKey.b(), new byte[CryptoUtil.o(this.algorithm) / 8], true, System.Security.Cryptography.CipherMode.CFB, System.Security.Cryptography.PaddingMode.None);
					sessionKey.T(keyCipher.b(this.GetEncryptedKey(), 0, this.GetEncryptedKeyLength(), true));
				}
			}
			catch (System.Exception ex)
			{
				// Failures from the S2K step and from decryption alike become code 130.
				throw new CodecException(ex, 130, CryptoUtil.KH(130));
			}
		}

		protected internal override void PW(ByteBuffer output)
		{
			// Field order: version, algorithm, S2K, then the encrypted key bytes.
			PacketData.D(output, this.version, 1);
			PacketData.D(output, this.algorithm, 1);
			PacketData.o(output, this.s2k);
			if (this.encryptedKey.o() >= 0)
			{
				output.f(this.encryptedKey.y(), this.encryptedKey.o());
			}
		}

		protected internal override void PE()
		{
			// All fields are read before the version check, and any version other than 4 then
			// throws code 108.
			this.version = this.i(1);
			this.algorithm = (byte)this.i(1);
			this.p(this.s2k);
			this.encryptedKey.f();
			this.n(this.encryptedKey, -1);
			if (this.version != 4)
			{
				var message = new ByteBuffer();
				message.J("Do not support version ");
				message.v(this.version);
				message.o(" symmetric key encrypted session key packet.");
				throw new CodecException(108, message.D());
			}
		}

		public override string ToString()
		{
			base.ToString();
			this.A.o("\r\n\tVersion: ");
			this.A.v(this.GetVersion());
			this.A.o("\r\n\tSymmetric Algorithm: ");
			this.A.o(CryptoUtil.Rx(this.GetAlgorithm()));
			this.A.o("\r\n\tS2K: ");
			this.A.o(this.s2k.ToString());
			this.A.o("\r\n\tEncrypted Session Key: ");
			CryptoUtil.w(this.GetEncryptedKey(), this.GetEncryptedKeyLength(), this.A);
			return this.A.D();
		}
	}
}
