/*
 * Models a secret key or subkey packet that holds private key values in two forms: as plain
 * buffers (d, u, x, sk) or as protected bytes in encryptedData. ReadBody and WriteBody move the
 * protection header and encryptedData to and from the wire. DecryptSecretKey fills the plain
 * buffers from encryptedData, or from a loaded KeyFileReader, and ToKeyParameters hands them out
 * as parameter objects. ImportKeyParameters goes the other way: it stores values and calls h with
 * the matching switch value, while the private EncryptSecretKey and EncryptV3Key rebuild
 * encryptedData. Version 3 packets encrypt each value separately with a two-byte check, and
 * version 4 packets encrypt one serialized block.
 */
namespace SharePointConnector
{
	using System;

	/// <summary>
	/// Holds the protection settings plus both the plain and protected forms of the private values;
	/// the plain buffers stay empty until a decrypt or an import fills them.
	/// </summary>
	internal class SecretKeyPacket : KeyPacket
	{
		/// <summary>
		/// Usage 0 means the secret data is stored unprotected, and 254 and 255 mean an algorithm
		/// byte and an S2K specifier follow in the body. Any other value is itself taken as the
		/// symmetric algorithm when read.
		/// </summary>
		private int s2kUsage;

		private int symmetricAlgorithm = 3;

		/// <summary>
		/// Set from DB() on read, and on write to the buffer length reached after the base body;
		/// GetChecksum returns it.
		/// </summary>
		private int checksum = 0;

		private StringToKey s2kSpecifier = new StringToKey();

		/// <summary>
		/// Everything in the body after the protection header. For protected version 4 data this is
		/// the IV followed by the ciphertext; for version 3 it is the layout built by EncryptV3Key.
		/// </summary>
		private ByteBuffer encryptedData = new ByteBuffer();

		/// <summary>
		/// d and u are used for switch values 1 to 3, x for 16 and 17, and sk for 18, 19 and 22.
		/// </summary>
		private ByteBuffer dValue = new ByteBuffer();

		private ByteBuffer uValue = new ByteBuffer();

		private ByteBuffer xValue = new ByteBuffer();

		private ByteBuffer skValue = new ByteBuffer();

		/// <summary>
		/// When non-null, DecryptSecretKey imports key values from this reader instead of
		/// decrypting encryptedData, and WriteBody accepts an empty encryptedData.
		/// </summary>
		private KeyFileReader externalKey = null;

		public SecretKeyPacket()
		{
			w(5);
			// New packets start at usage 254; EncryptSecretKey changes it to 0 only when
			// CryptoUtil.Ki returns true for the passphrase.
			s2kUsage = 254;
			symmetricAlgorithm = 3;
			checksum = 0;
			externalKey = null;
		}

		public int GetS2kUsage()
		{
			i();
			return s2kUsage;
		}

		public void SetS2kUsage(int usage)
		{
			// G() is skipped when the usage is unchanged, whereas the value setters below call it
			// on every call.
			if (s2kUsage != usage)
			{
				s2kUsage = usage;
				((PacketData)this).G();
			}
		}

		public int GetSymmetricAlgorithm()
		{
			i();
			return symmetricAlgorithm;
		}

		public StringToKey GetS2kSpecifier()
		{
			i();
			return s2kSpecifier;
		}

		public byte[] GetDValue()
		{
			i();
			return dValue.y();
		}

		public int GetDValueLength()
		{
			i();
			return dValue.o();
		}

		public void SetDValue(byte[] value, int length)
		{
			dValue.i(value, length);
			((PacketData)this).G();
		}

		public byte[] GetUValue()
		{
			i();
			return uValue.y();
		}

		public int GetUValueLength()
		{
			i();
			return uValue.o();
		}

		public void SetUValue(byte[] value, int length)
		{
			uValue.i(value, length);
			((PacketData)this).G();
		}

		public byte[] GetXValue()
		{
			i();
			return xValue.y();
		}

		public int GetXValueLength()
		{
			i();
			return xValue.o();
		}

		public void SetXValue(byte[] value, int length)
		{
			xValue.i(value, length);
			((PacketData)this).G();
		}

		public byte[] GetSkValue()
		{
			i();
			return skValue.y();
		}

		public int GetSkValueLength()
		{
			i();
			return skValue.o();
		}

		public void SetSkValue(byte[] value, int length)
		{
			skValue.i(value, length);
			((PacketData)this).G();
		}

		public override int GetChecksum()
		{
			D();
			i();
			return checksum;
		}

		public bool HasSecretKeyData()
		{
			// && binds tighter than ||, so this is true when d and u are both non-empty, or x
			// alone or sk alone is non-empty. Example: a 256-byte d with empty u, x and sk gives
			// false.
			return GetDValueLength() > 0 && GetUValueLength() > 0 || GetXValueLength() > 0 || GetSkValueLength() > 0;
		}

		/// <summary>
		/// When no plain values are present it decrypts first, so a wrong passphrase surfaces here
		/// as the code 122 thrown by DecryptSecretKey.
		/// </summary>
		public object ToKeyParameters(string passphrase)
		{
			object parameters = mH();
			if (!HasSecretKeyData())
			{
				DecryptSecretKey(passphrase);
			}
			// The version is checked even when decryption was skipped, so imported values in a
			// packet of another version still throw code 108.
			CheckVersion(m());
			switch (v())
			{
				case 1:
				case 2:
				case 3:
				{
					// RSAParameters and DSAParameters are structs, so the cast unboxes a copy; the
					// filled copy is what gets returned.
					System.Security.Cryptography.RSAParameters rsa = (System.Security.Cryptography.RSAParameters)parameters;
					rsa.D = GetDValue();
					rsa.P = a();
					rsa.Q = J();
					return rsa;
				}

				case 17:
				{
					System.Security.Cryptography.DSAParameters dsa = (System.Security.Cryptography.DSAParameters)parameters;
					dsa.X = GetXValue();
					return dsa;
				}

				case 16:
				{
					// When ProtocolBase.B is set, ElGamal is refused with code 109 before any
					// value is read; the import paths apply the same check.
					if (ProtocolBase.B)
					{
						throw new CodecException(109, "ElGamal is not a FIPS compliant algorithm.");
					}
					ElGamalParams elGamal = (ElGamalParams)parameters;
					elGamal.l = GetXValue();
					return elGamal;
				}

				case 18:
				{
					DsaVerifier ecdh = (DsaVerifier)parameters;
					// When U() is true, sk goes to R through ByteArrayHelper.r and fB, the same
					// two helpers ImportKeyParameters applies to R before storing it; otherwise sk
					// goes to N unchanged.
					if (ecdh.U())
					{
						ecdh.R = ByteArrayHelper.r(GetSkValue());
						ByteArrayHelper.fB(ecdh.R);
					}
					else
					{
						ecdh.N = GetSkValue();
					}
					return ecdh;
				}

				case 19:
				{
					DsaVerifier ecdsa = (DsaVerifier)parameters;
					ecdsa.N = GetSkValue();
					return ecdsa;
				}

				case 22:
				{
					DsaVerifier eddsa = (DsaVerifier)parameters;
					eddsa.R = GetSkValue();
					return eddsa;
				}

				// Unhandled switch values throw code 109 with the name produced by CryptoUtil.RN.
				default:
				{
					ByteBuffer message = new ByteBuffer();
					message.J("Unsupport public-key algorithms: ");
					message.o(CryptoUtil.RN(v()));
					throw new CodecException(109, message.D());
				}
			}
		}

		/// <summary>
		/// Dispatch is by the runtime type of parameters, not by v(). Each branch calls h with the
		/// value the switch statements elsewhere use: 1 for RSA, 17 for DSA, 16 for ElGamal, and
		/// 22, 18 or 19 for DsaVerifier.
		/// </summary>
		public override void ImportKeyParameters(object parameters)
		{
			base.ImportKeyParameters(parameters);
			if (parameters is System.Security.Cryptography.RSAParameters)
			{
				System.Security.Cryptography.RSAParameters rsa = (System.Security.Cryptography.RSAParameters)parameters;
				ByteBuffer inverse = new ByteBuffer();
				// rsa.D, P and Q must be non-null, since their Length is read.
				SetDValue(rsa.D, rsa.D.Length);
				f(rsa.P, rsa.P.Length);
				o(rsa.Q, rsa.Q.Length);
				// u is stored as the ComputeModInverse result of gdl over O; EncryptSecretKey
				// writes this u unchanged only when gdl is below O.
				ComputeModInverse(gdl, O, inverse);
				SetUValue(inverse.y(), inverse.o());
				h(1);
				return;
			}
			else if (parameters is System.Security.Cryptography.DSAParameters)
			{
				System.Security.Cryptography.DSAParameters dsa = (System.Security.Cryptography.DSAParameters)parameters;
				SetXValue(dsa.X, dsa.X.Length);
				h(17);
				return;
			}
			else if (parameters is ElGamalParams)
			{
				if (ProtocolBase.B)
				{
					throw new CodecException(109, "ElGamal is not a FIPS compliant algorithm.");
				}
				ElGamalParams elGamal = (ElGamalParams)parameters;
				SetXValue(elGamal.l, elGamal.l.Length);
				h(16);
				return;
			}
			else if (parameters is DsaVerifier)
			{
				DsaVerifier curveKey = (DsaVerifier)parameters;
				// gN() is tested before U(), so a key for which both return true is stored under
				// 22 with R unchanged.
				if (curveKey.gN())
				{
					SetSkValue(curveKey.R, curveKey.R.Length);
					h(22);
					return;
				}
				else if (curveKey.U())
				{
					byte[] secret = ByteArrayHelper.r(curveKey.R);
					ByteArrayHelper.fB(secret);
					SetSkValue(secret, secret.Length);
					h(18);
					return;
				}
				else
				{
					SetSkValue(curveKey.N, curveKey.N.Length);
					h(19);
					return;
				}
			}
			else
			{
				ByteBuffer message = new ByteBuffer();
				message.J("Unsupport public-key algorithms: ");
				message.o(CryptoUtil.RN(v()));
				throw new CodecException(109, message.D());
			}
		}

		private void EncryptSecretKey(string passphrase)
		{
			// Version 3 keys take their own path, where a passphrase for which Ki returns true is
			// rejected with code 122 unless usage is already 0.
			if (m() == 3)
			{
				if (CryptoUtil.Ki(passphrase) && GetS2kUsage() != 0)
				{
					throw new CodecException(122, CryptoUtil.KH(122));
				}
				EncryptV3Key(passphrase);
				return;
			}
			// For version 4, Ki returning true forces usage 0 and leaves the data unprotected;
			// otherwise a usage of 0 is raised to 254 so the passphrase is applied.
			if (CryptoUtil.Ki(passphrase))
			{
				SetS2kUsage(0);
			}
			else if (GetS2kUsage() == 0)
			{
				SetS2kUsage(254);
			}
			ByteBuffer plain = new ByteBuffer();
			try
			{
				switch (v())
				{
					case 1:
					case 2:
					case 3:
					{
						PacketData.f(plain, GetDValue(), GetDValueLength());
						// When gdl is not below O, the a() and J() values are written in swapped
						// order and u is recomputed as the ComputeModInverse of O over gdl, so u
						// follows the written order.
						if (IsPLessThanQ())
						{
							PacketData.f(plain, a(), o());
							PacketData.f(plain, J(), G());
							PacketData.f(plain, GetUValue(), GetUValueLength());
						}
						else
						{
							ByteBuffer inverse = new ByteBuffer();
							PacketData.f(plain, J(), G());
							PacketData.f(plain, a(), o());
							ComputeModInverse(O, gdl, inverse);
							PacketData.f(plain, inverse.y(), inverse.o());
						}
						break;
					}

					case 17:
					case 16:
					{
						PacketData.f(plain, GetXValue(), GetXValueLength());
						break;
					}

					case 18:
					case 19:
					case 22:
					{
						PacketData.f(plain, GetSkValue(), GetSkValueLength());
						break;
					}

					default:
					{
						ByteBuffer message = new ByteBuffer();
						message.J("Unsupport public-key algorithms: ");
						message.o(CryptoUtil.RN(v()));
						throw new CodecException(109, message.D());
					}
				}
				// Integrity data over the serialized values is added to plain before encryption.
				// Usage 254 takes it from the hasher made by CryptoUtil.i(2); every other usage,
				// including 0, takes it from CryptoUtil.K.
				if (GetS2kUsage() == 254)
				{
					SymmetricCipher2 hash = CryptoUtil.i(2);
					CryptoUtil.o(hash, plain.y(), plain.o());
					CryptoUtil.q(hash, plain);
				}
				else
				{
					CryptoUtil.K(plain.y(), plain.o(), plain);
				}
				// Usage 0 skips this block, so encryptedData receives the serialized values and
				// integrity data unencrypted.
				if (GetS2kUsage() != 0)
				{
					ByteBuffer2 key = new ByteBuffer2();
					// Usages 254 and 255 derive the key through the S2K specifier, sized by
					// CryptoUtil.Kw. Any other non-zero usage hashes the passphrase bytes with the
					// CryptoUtil.i(1) hasher, the same derivation the version 3 routines use.
					if (GetS2kUsage() == 254 || GetS2kUsage() == 255)
					{
						GetS2kSpecifier().r(key, passphrase, CryptoUtil.Kw(GetSymmetricAlgorithm()));
					}
					else
					{
						ByteBuffer passphraseBytes = new ByteBuffer();
						CryptoUtil.Dj(passphraseBytes, passphrase);
						SymmetricCipher2 hasher = CryptoUtil.i(1);
						CryptoUtil.o(hasher, passphraseBytes.y(), passphraseBytes.o());
						CryptoUtil.C(hasher, key);
					}
					ByteBuffer iv = new ByteBuffer();
					// The IV length is CryptoUtil.o of the algorithm divided by 8; a result of 128
					// gives a 16-byte IV.
					CryptoUtil.o(iv, CryptoUtil.o(GetSymmetricAlgorithm()) / 8);
					SymmetricCipher2 cipher = CryptoUtil.q(GetSymmetricAlgorithm(), key.b(), iv.y(), false, System.Security.Cryptography.CipherMode.CFB, System.Security.Cryptography.PaddingMode.None);
					ByteBuffer encrypted = new ByteBuffer();
					encrypted.T(cipher.f(plain.y(), 0, plain.o(), true));
					// plain is cleared and rebuilt as the IV followed by the ciphertext, which is
					// the byte sequence DecryptSecretKey later hands to KeyFileReader.g.
					plain.f();
					plain.f(iv.y(), iv.o());
					plain.f(encrypted.y(), encrypted.o());
				}
				encryptedData.i(plain.y(), plain.o());
				((PacketData)this).G();
			}
			catch (System.Exception ex)
			{
				// Any failure in the block, including the 109 from the default case, is rethrown
				// as code 123 wrapping the original exception.
				throw new CodecException(ex, 123, CryptoUtil.Z(123, CodecException.D(ex)));
			}
		}

		public void DecryptSecretKey(string passphrase)
		{
			CheckVersion(m());
			// With an external key loaded, the values come from that reader and encryptedData is
			// not read at all.
			if (HasExternalKey())
			{
				ImportExternalKey(passphrase, false);
			}
			else
			{
				if (encryptedData.o() <= 0)
				{
					throw new CodecException(508, "No secret key data, should not happen!");
				}
				// A passphrase for which Ki returns true is accepted only when usage is 0.
				if (CryptoUtil.Ki(passphrase) && GetS2kUsage() != 0)
				{
					throw new CodecException(122, CryptoUtil.KH(122));
				}
				if (m() == 3)
				{
					DecryptV3Key(passphrase);
				}
				else
				{
					ByteBuffer plain = new ByteBuffer();
					try
					{
						// KeyFileReader.g receives the algorithm, usage, passphrase, specifier and
						// protected bytes, and writes the plaintext into plain; a fresh PacketData
						// then reads the values from it.
						KeyFileReader.g(GetSymmetricAlgorithm(), GetS2kUsage(), passphrase, GetS2kSpecifier(), encryptedData.y(), encryptedData.o(), plain);
						PacketData reader = new PacketData();
						reader.e(plain.y(), plain.o());
						switch (v())
						{
							case 1:
							case 2:
							case 3:
							{
								// Buffers are cleared before reading so that earlier values do not
								// remain. The read order d, gdl, O, u matches what
								// EncryptSecretKey writes when gdl is below O.
								dValue.f();
								gdl.f();
								O.f();
								uValue.f();
								reader.y(dValue);
								reader.y(gdl);
								reader.y(O);
								reader.y(uValue);
								break;
							}

							case 17:
							case 16:
							{
								xValue.f();
								reader.y(xValue);
								break;
							}

							case 18:
							case 19:
							case 22:
							{
								skValue.f();
								reader.y(skValue);
								break;
							}

							default:
							{
								ByteBuffer message = new ByteBuffer();
								message.J("Unsupport public-key algorithms: ");
								message.o(CryptoUtil.RN(v()));
								throw new CodecException(109, message.D());
							}
						}
					}
					catch (System.Exception ex)
					{
						// Every exception in the block, including the 109 from the default case,
						// is rethrown as code 122.
						throw new CodecException(ex, 122, CryptoUtil.KH(122));
					}
				}
			}
		}

		/// <summary>
		/// Replaces any earlier external key; from now on DecryptSecretKey takes its values from
		/// this reader.
		/// </summary>
		public void LoadExternalKey(string path)
		{
			externalKey = new KeyFileReader();
			externalKey.i(path);
			((PacketData)this).Z();
		}

		/// <summary>
		/// Reverses EncryptV3Key and accepts only switch value 1. The bytes are an IV, then four
		/// values each with a header and its ciphertext, then a two-byte check.
		/// </summary>
		private void DecryptV3Key(string passphrase)
		{
			if (v() != 1)
			{
				throw new CodecException(109, "Version 3 key packet only support RSA public-key algorithm.");
			}
			try
			{
				ByteBuffer iv = new ByteBuffer();
				ByteBuffer keyData = new ByteBuffer();
				ByteBuffer storedChecksum = new ByteBuffer();
				// Example: with a 16-byte IV and 300 bytes of encryptedData, keyData takes the 282
				// bytes after the IV and the check takes the last 2.
				iv.i(encryptedData.y(), CryptoUtil.o(GetSymmetricAlgorithm()) / 8);
				keyData.i(encryptedData.wU(iv.o()), encryptedData.o() - iv.o() - 2);
				storedChecksum.i(encryptedData.wU(iv.o() + keyData.o()), 2);
				PacketData reader = new PacketData();
				reader.e(keyData.y(), keyData.o());
				ByteBuffer d = new ByteBuffer();
				ByteBuffer p = new ByteBuffer();
				ByteBuffer q = new ByteBuffer();
				ByteBuffer u = new ByteBuffer();
				ByteBuffer decrypted = new ByteBuffer();
				reader.f(d, false);
				reader.f(p, false);
				reader.f(q, false);
				reader.f(u, false);
				ByteBuffer2 key = new ByteBuffer2();
				ByteBuffer passphraseBytes = new ByteBuffer();
				CryptoUtil.Dj(passphraseBytes, passphrase);
				SymmetricCipher2 hasher = CryptoUtil.i(1);
				CryptoUtil.o(hasher, passphraseBytes.y(), passphraseBytes.o());
				CryptoUtil.C(hasher, key);
				// Each value gets a fresh CFB cipher whose IV is the last IV-length bytes of the
				// previous value's ciphertext. That copy must therefore happen before wm
				// overwrites the buffer with plaintext.
				SymmetricCipher2 cipher = CryptoUtil.q(GetSymmetricAlgorithm(), key.b(), iv.y(), true, System.Security.Cryptography.CipherMode.CFB, System.Security.Cryptography.PaddingMode.None);
				decrypted.f();
				decrypted.T(cipher.b(d.y(), 0, d.o(), true));
				iv.i(d.wU(d.o() - iv.o()), iv.o());
				d.wm(decrypted);
				cipher = CryptoUtil.q(GetSymmetricAlgorithm(), key.b(), iv.y(), true, System.Security.Cryptography.CipherMode.CFB, System.Security.Cryptography.PaddingMode.None);
				decrypted.f();
				decrypted.T(cipher.b(p.y(), 0, p.o(), true));
				iv.i(p.wU(p.o() - iv.o()), iv.o());
				p.wm(decrypted);
				cipher = CryptoUtil.q(GetSymmetricAlgorithm(), key.b(), iv.y(), true, System.Security.Cryptography.CipherMode.CFB, System.Security.Cryptography.PaddingMode.None);
				decrypted.f();
				decrypted.T(cipher.b(q.y(), 0, q.o(), true));
				iv.i(q.wU(q.o() - iv.o()), iv.o());
				q.wm(decrypted);
				cipher = CryptoUtil.q(GetSymmetricAlgorithm(), key.b(), iv.y(), true, System.Security.Cryptography.CipherMode.CFB, System.Security.Cryptography.PaddingMode.None);
				decrypted.f();
				decrypted.T(cipher.b(u.y(), 0, u.o(), true));
				// u is the last value, so no IV is taken from it.
				u.wm(decrypted);
				keyData.f();
				PacketData.f(keyData, d.y(), d.o());
				PacketData.f(keyData, p.y(), p.o());
				PacketData.f(keyData, q.y(), q.o());
				PacketData.f(keyData, u.y(), u.o());
				ByteBuffer computedChecksum = new ByteBuffer();
				CryptoUtil.K(keyData.y(), keyData.o(), computedChecksum);
				// The check is recomputed with CryptoUtil.K over the values re-serialized by
				// PacketData.f, then compared with the two stored bytes.
				if (!storedChecksum.L(computedChecksum.y(), computedChecksum.o()))
				{
					// A mismatch is tolerated only when d's length is not a multiple of 8 and d
					// passes IsValidPrivateExponent; then p, q and u are cleared and only d is
					// kept. Example: a 128-byte d with a bad check throws 122 without the trial.
					if (d.o() % 8 == 0 || !IsValidPrivateExponent(d.y()))
					{
						throw new CodecException(122, CryptoUtil.KH(122));
					}
					p.f();
					q.f();
					u.f();
				}
				// Fields change only after every check passes, so a failed decrypt leaves gdl, O,
				// u and d as they were.
				gdl.wm(p);
				O.wm(q);
				uValue.wm(u);
				dValue.wm(d);
			}
			catch (System.Exception ex)
			{
				throw new CodecException(ex, 122, CryptoUtil.KH(122));
			}
		}

		/// <summary>
		/// The reader is loaded with the passphrase, then values are imported by the type from y():
		/// 1 RSA, 2 DSA, 3 curve key, 4 ElGamal, and any other type imports nothing. RSA and DSA
		/// values first pass through CryptoFactory.
		/// </summary>
		private void ImportExternalKey(string passphrase, bool encrypt)
		{
			externalKey.b(passphrase);
			int keyType = externalKey.y();
			if (keyType == 1)
			{
				System.Security.Cryptography.RSAParameters rsa = new System.Security.Cryptography.RSAParameters();
				externalKey.T(ref rsa);
				CryptoFactory.Ub(ref rsa);
				ImportKeyParameters(rsa);
			}
			else if (keyType == 2)
			{
				System.Security.Cryptography.DSAParameters dsa = new System.Security.Cryptography.DSAParameters();
				externalKey.U(ref dsa);
				CryptoFactory.Ui(ref dsa);
				ImportKeyParameters(dsa);
			}
			else if (keyType == 3)
			{
				// v() is read before ImportKeyParameters, which calls h with 22, 18 or 19. If the
				// earlier value was 18 or 19 it is passed to h again, so that value is kept.
				byte algorithm = v();
				DsaVerifier curveKey = new DsaVerifier();
				externalKey.e(ref curveKey);
				ImportKeyParameters(curveKey);
				if (algorithm == 18 || algorithm == 19)
				{
					h(algorithm);
				}
			}
			else if (keyType == 4)
			{
				if (ProtocolBase.B)
				{
					throw new CodecException(109, "ElGamal is not a FIPS compliant algorithm.");
				}
				ElGamalParams elGamal = new ElGamalParams();
				externalKey.y(ref elGamal);
				ImportKeyParameters(elGamal);
			}
			// DecryptSecretKey passes false, so loading for decryption never rewrites
			// encryptedData.
			if (encrypt)
			{
				EncryptSecretKey(passphrase);
			}
		}

		/// <summary>
		/// Builds an RSA key from the candidate d plus T() and p(), runs a fixed sample through i
		/// and m, and returns whether the output equals the sample. Only CryptographicException
		/// maps to false; other exceptions propagate to the caller's catch.
		/// </summary>
		private bool IsValidPrivateExponent(byte[] exponent)
		{
			try
			{
				SymmetricCipher2 rsa = new SymmetricCipher2();
				rsa.K(new System.Security.Cryptography.RSAParameters
				{
					D = exponent,
					Exponent = T(),
					Modulus = p()
				});
				ByteBuffer sample = new ByteBuffer();
				sample.J("Hello Kitty");
				byte[] encrypted = rsa.i(sample.y());
				byte[] decrypted = rsa.m(encrypted);
				return sample.wS(decrypted);
			}
			catch (System.Security.Cryptography.CryptographicException)
			{
				return false;
			}
		}

		/// <summary>
		/// Accepts only switch value 1. Usage is set to the algorithm number, which WriteBody
		/// writes as the single header byte and ReadBody reads back as the algorithm.
		/// </summary>
		private void EncryptV3Key(string passphrase)
		{
			if (v() != 1)
			{
				throw new CodecException(109, "Version 3 key packet only support RSA public-key algorithm.");
			}
			SetS2kUsage(GetSymmetricAlgorithm());
			try
			{
				ByteBuffer2 key = new ByteBuffer2();
				ByteBuffer passphraseBytes = new ByteBuffer();
				CryptoUtil.Dj(passphraseBytes, passphrase);
				SymmetricCipher2 hasher = CryptoUtil.i(1);
				CryptoUtil.o(hasher, passphraseBytes.y(), passphraseBytes.o());
				CryptoUtil.C(hasher, key);
				ByteBuffer iv = new ByteBuffer();
				ByteBuffer nextIv = new ByteBuffer();
				CryptoUtil.o(iv, CryptoUtil.o(GetSymmetricAlgorithm()) / 8);
				SymmetricCipher2 cipher = CryptoUtil.q(GetSymmetricAlgorithm(), key.b(), iv.y(), false, System.Security.Cryptography.CipherMode.CFB, System.Security.Cryptography.PaddingMode.None);
				ByteBuffer encryptedD = new ByteBuffer();
				encryptedD.T(cipher.f(GetDValue(), 0, GetDValueLength(), true));
				// Each later value is encrypted with a new CFB cipher seeded by the last IV-length
				// bytes of the previous ciphertext, the same chain DecryptV3Key follows.
				nextIv.i(encryptedD.wU(encryptedD.o() - iv.o()), iv.o());
				ByteBuffer encryptedP = new ByteBuffer();
				cipher = CryptoUtil.q(GetSymmetricAlgorithm(), key.b(), nextIv.y(), false, System.Security.Cryptography.CipherMode.CFB, System.Security.Cryptography.PaddingMode.None);
				encryptedP.T(cipher.f(a(), 0, o(), true));
				nextIv.i(encryptedP.wU(encryptedP.o() - iv.o()), iv.o());
				ByteBuffer encryptedQ = new ByteBuffer();
				cipher = CryptoUtil.q(GetSymmetricAlgorithm(), key.b(), nextIv.y(), false, System.Security.Cryptography.CipherMode.CFB, System.Security.Cryptography.PaddingMode.None);
				encryptedQ.T(cipher.f(J(), 0, G(), true));
				nextIv.i(encryptedQ.wU(encryptedQ.o() - iv.o()), iv.o());
				ByteBuffer encryptedU = new ByteBuffer();
				cipher = CryptoUtil.q(GetSymmetricAlgorithm(), key.b(), nextIv.y(), false, System.Security.Cryptography.CipherMode.CFB, System.Security.Cryptography.PaddingMode.None);
				encryptedU.T(cipher.f(GetUValue(), 0, GetUValueLength(), true));
				// The layout is the IV, then for each of d, a(), J() and u a header from
				// PacketData.y followed by its ciphertext, then the CryptoUtil.K check over the
				// plain values.
				encryptedData.f();
				encryptedData.f(iv.y(), iv.o());
				PacketData.y(encryptedData, GetDValue(), GetDValueLength());
				encryptedData.f(encryptedD.y(), encryptedD.o());
				PacketData.y(encryptedData, a(), o());
				encryptedData.f(encryptedP.y(), encryptedP.o());
				PacketData.y(encryptedData, J(), G());
				encryptedData.f(encryptedQ.y(), encryptedQ.o());
				PacketData.y(encryptedData, GetUValue(), GetUValueLength());
				encryptedData.f(encryptedU.y(), encryptedU.o());
				ByteBuffer plain = new ByteBuffer();
				PacketData.f(plain, GetDValue(), GetDValueLength());
				PacketData.f(plain, a(), o());
				PacketData.f(plain, J(), G());
				PacketData.f(plain, GetUValue(), GetUValueLength());
				CryptoUtil.K(plain.y(), plain.o(), encryptedData);
				((PacketData)this).G();
			}
			catch (System.Exception ex)
			{
				throw new CodecException(ex, 123, CryptoUtil.KH(123));
			}
		}

		/// <summary>
		/// Only versions 3 and 4 pass; any other version throws code 108 naming the version.
		/// </summary>
		private void CheckVersion(int version)
		{
			if (version != 3 && version != 4)
			{
				ByteBuffer message = new ByteBuffer();
				message.J("Do not support version ");
				message.v(version);
				message.o(" secret key or secret-subkey packet");
				throw new CodecException(108, message.D());
			}
		}

		/// <summary>
		/// Returns true only when gdl is strictly below O, so equal values take the swap branch in
		/// EncryptSecretKey.
		/// </summary>
		private bool IsPLessThanQ()
		{
			BigNumber p = new BigNumber(1, gdl.y());
			BigNumber q = new BigNumber(1, O.y());
			return p.VD(q) < 0;
		}

		private void ComputeModInverse(ByteBuffer value, ByteBuffer modulus, ByteBuffer result)
		{
			result.T(CryptoUtil.f(new BigNumber(1, value.y()).VX(new BigNumber(1, modulus.y()))));
		}

		protected internal override void WriteBody(ByteBuffer buffer)
		{
			base.WriteBody(buffer);
			// checksum records the buffer length after the base body, before the protection header
			// is written.
			checksum = buffer.o();
			// Usage 0 writes one byte; 254 or 255 write usage, algorithm and specifier; any other
			// usage writes only the algorithm byte, which EncryptV3Key keeps equal to usage.
			if (s2kUsage == 0)
			{
				PacketData.D(buffer, s2kUsage, 1);
			}
			else if (s2kUsage == 254 || s2kUsage == 255)
			{
				PacketData.D(buffer, s2kUsage, 1);
				PacketData.D(buffer, symmetricAlgorithm, 1);
				PacketData.o(buffer, s2kSpecifier);
			}
			else
			{
				PacketData.D(buffer, symmetricAlgorithm, 1);
			}
			// An empty encryptedData is allowed only when an external key is loaded; otherwise
			// code 113 is thrown, so the packet must have been read or encrypted first.
			if (encryptedData.o() <= 0 && !HasExternalKey())
			{
				throw new CodecException(113, CryptoUtil.KH(113));
			}
			buffer.f(encryptedData.y(), encryptedData.o());
		}

		protected internal override void ReadBody()
		{
			base.ReadBody();
			checksum = DB();
			s2kUsage = i(1);
			// Mirrors WriteBody: usage 0 sets the algorithm to 0, and any usage other than 0, 254
			// or 255 doubles as the algorithm.
			if (s2kUsage == 0)
			{
				symmetricAlgorithm = 0;
			}
			else if (s2kUsage == 254 || s2kUsage == 255)
			{
				symmetricAlgorithm = i(1);
				p(s2kSpecifier);
			}
			else
			{
				symmetricAlgorithm = s2kUsage;
			}
			// Cleared first so that a second read does not keep earlier bytes.
			encryptedData.f();
			n(encryptedData, -1);
		}

		private bool HasExternalKey()
		{
			return externalKey != null;
		}

		public override string ToString()
		{
			// The string from base.ToString() is discarded; the text is taken from the shared
			// builder A, to which this method appends.
			base.ToString();
			A.o("\r\n\tS2K Usage: ");
			A.v(GetS2kUsage());
			A.o("\r\n\tSecret-Key Encryption: ");
			if (GetS2kUsage() == 0)
			{
				A.o("Unencrypted");
			}
			else if (GetS2kUsage() == 254 || GetS2kUsage() == 255)
			{
				A.o("\r\n\t\tSymmetric Alg: ");
				A.o(CryptoUtil.Rx(GetSymmetricAlgorithm()));
				A.o("\r\n\t\tS2K: ");
				A.o(s2kSpecifier.ToString());
			}
			else
			{
				A.o("\r\n\t\tSymmetric Alg: ");
				A.o(CryptoUtil.Rx(GetSymmetricAlgorithm()));
			}
			// Decrypted values are shown when d or x is non-empty; otherwise only the encrypted
			// length is printed.
			if (GetDValueLength() > 0 || GetXValueLength() > 0)
			{
				switch (v())
				{
					case 1:
					case 2:
					case 3:
					{
						A.o("\r\n\td: ");
						CryptoUtil.w(GetDValue(), GetDValueLength(), A);
						A.o("\r\n\tp: ");
						CryptoUtil.w(a(), o(), A);
						A.o("\r\n\tq: ");
						CryptoUtil.w(J(), G(), A);
						A.o("\r\n\tu: ");
						CryptoUtil.w(GetUValue(), GetUValueLength(), A);
						break;
					}

					case 17:
					case 16:
					{
						A.o("\r\n\tx: ");
						CryptoUtil.w(GetXValue(), GetXValueLength(), A);
						break;
					}

					case 18:
					case 19:
					case 22:
					{
						A.o("\r\n\tsk: ");
						CryptoUtil.w(GetSkValue(), GetSkValueLength(), A);
						break;
					}

					default:
					{
						A.o("\r\n\tUnsupported public-key algorithm!!!");
						break;
					}
				}
			}
			else
			{
				A.o("\r\n\t[Encrypted Data] len: ");
				A.v(encryptedData.o());
			}
			return A.D();
		}

		public override void CopyFrom(KeyPacket source)
		{
			base.CopyFrom(source);
			// Only sources whose q() is 5 or 7 are cast and copied; any other source gets just the
			// base copy. The external reader is duplicated through a() rather than shared.
			if (source.q() == 7 || source.q() == 5)
			{
				SecretKeyPacket other = (SecretKeyPacket)source;
				s2kUsage = other.s2kUsage;
				symmetricAlgorithm = other.symmetricAlgorithm;
				s2kSpecifier.D(other.s2kSpecifier);
				encryptedData.wm(other.encryptedData);
				dValue.wm(other.dValue);
				uValue.wm(other.uValue);
				xValue.wm(other.xValue);
				skValue.wm(other.skValue);
				checksum = other.checksum;
				if (other.externalKey != null)
				{
					externalKey = new KeyFileReader();
					externalKey.a(other.externalKey);
				}
				else
				{
					externalKey = null;
				}
			}
		}
	}

	/// <summary>
	/// Differs from SecretKeyPacket only in calling w(7) after the base constructor's w(5).
	/// </summary>
	internal sealed class SecretSubkeyPacket : SecretKeyPacket
	{
		public SecretSubkeyPacket()
		{
			w(7);
		}
	}
}
