namespace SharePointConnector { using System.Collections.Generic;

internal class CryptoHelper
{
	private static RandomSource randomSource = new RandomSource();

	/// <summary>
	/// The password is space-padded to exactly 16 characters; longer ones are rejected. For example
	/// "abc" becomes "abc" followed by 13 spaces.
	/// </summary>
	public static string EncryptToString(string a, byte[] b)
	{
		if (a.Length > 16)
		{
			throw new System.Exception("The password of encrypt should be less than 16 bit.");
		}
		if (a.Length < 16)
		{
			a = CryptoHelper.PadRight(a, ' ', 16);
		}
		try
		{
			AesCipher i = new AesCipher();
			byte[] e = AttributeMatcher.DW(a, "utf-8");
			i.SetKey(e, 0, e.Length);
			i.s(1);
			i.q(0);
			i.L(b);
			i.f();
			return AttributeMatcher.yI(i.D());
		}
		catch (System.Exception e)
		{
			throw new System.Exception("Unable to decrypt value: " + e.Message);
		}
	}

	public static byte[] ComputeSha256(byte[] a)
	{
		try
		{
			HashCalculator c = new HashCalculator();
			c.L("SHA256");
			c.q(a);
			c.SetBase64Output(false);
			c.D();
			return c.J();
		}
		catch (System.Exception)
		{
			throw new System.Exception("Hash SHA256 data failed,");
		}
	}

	/// <param name="a"> The key.
	/// </param>
	/// <param name="b"> The message to sign.
	/// </param>
	/// <returns>  Signed message. </returns>
	public static string ComputeHmacString(string a, string b, string c)
	{
		// ISO-8859-1 maps each char below 256 to one byte, so the key and message bytes keep the
		// char codes.
		return CryptoHelper.ComputeHmac(AttributeMatcher.DW(a, "ISO-8859-1"), AttributeMatcher.DW(b, "ISO-8859-1"), c);
	}

	/// <param name="a"> The key.
	/// </param>
	/// <param name="b"> The message to sign.
	/// </param>
	/// <returns>  Signed message. </returns>
	public static string ComputeHmac(byte[] a, byte[] b, string c)
	{
		string d = "";
		try
		{
			// Any failure, including an unknown algorithm name, is reported as a missing
			// cryptographic package; the cause is not kept.
			d = AttributeMatcher.DU(CryptoHelper.ComputeHmacCore(c, CryptoHelper.NormalizeHmacKey(c, a), b));
		}
		catch (System.Exception e)
		{
			throw new ParseException("602", "Cryptographic packages not available, unable to compute HMAC");
		}

		return d;
	}

	public static byte[] DecryptToBytes(string a, string b)
	{
		if (a.Length > 16)
		{
			throw new System.Exception("The password of decrypt should be less than 16 bit.");
		}
		if (a.Length < 16)
		{
			a = CryptoHelper.PadRight(a, ' ', 16);
		}
		try
		{
			AesCipher i = new AesCipher();
			i.s(1);
			i.q(0);
			i.U(a);
			i.L(AttributeMatcher.yl(b));
			i.y();
			return i.D();
		}
		catch (System.Exception e)
		{
			throw new System.Exception("Unable to decrypt value: " + e.Message);
		}
	}

	public static string PadRight(string a, char b, int c)
	{
		string d = a;
		for (int e = a.Length; e < c; e++)
		{
			d += b.ToString();
		}

		return d;
	}

	/// <summary>Digests the data with the named hash algorithm. </summary>
	public static byte[] ComputeDigest(string a, byte[] b)
	{
		try
		{
			HashCalculator d = new HashCalculator();
			if (AttributeMatcher.EqualsIgnoreCase(a, "SHA-1"))
			{
				a = "SHA1";
			}
			else if (AttributeMatcher.EqualsIgnoreCase(a, "SHA-256"))
			{
				a = "SHA256";
			}
			else if (AttributeMatcher.EqualsIgnoreCase(a, "SHA-384"))
			{
				a = "SHA384";
			}
			else if (AttributeMatcher.EqualsIgnoreCase(a, "SHA-512"))
			{
				a = "SHA512";
			}
			d.SetBase64Output(false);
			d.L(a);
			d.q(b);
			d.D();
			return d.J();
		}
		catch (System.Exception e)
		{
			throw new ProviderException(e);
		}
	}

	/// <summary>
	/// HMAC per the standard construction with the hash's block size (64 bytes, or 128 for SHA-384
	/// and SHA-512): H((K xor opad) || H((K xor ipad) || m)). The key must already be one block long
	/// from NormalizeHmacKey.
	/// </summary>
	internal static byte[] ComputeHmacCore(string a, byte[] b, byte[] c)
	{
		int n = CryptoHelper.GetBlockSize(a);
		byte[] d = new byte[n];

		for (int j = 0; j < n; j++)
		{
			d[j] = (byte)(b[j] ^ 0x36);
		}

		byte[] e = new byte[n];
		for (int k = 0; k < n; k++)
		{
			e[k] = (byte)(b[k] ^ 0x5c);
		}

		HashCalculator l = new HashCalculator();

		l.SetBase64Output(false);
		l.L(a);

		byte[] g = new byte[n + c.Length];

		ArrayUtil.p(d, 0, g, 0, n);
		ArrayUtil.p(c, 0, g, n, c.Length);

		l.q(g);
		l.D();
		byte[] h = l.J();

		byte[] i = new byte[n + h.Length];
		ArrayUtil.p(e, 0, i, 0, n);
		ArrayUtil.p(h, 0, i, n, h.Length);

		l.q(i);
		l.D();
		return l.J();
	}

	/// <summary>
	/// Keys longer than one block (64 bytes, or 128 for SHA-384 and SHA-512) are hashed first; every
	/// key is then zero-padded to one block. For example a 20-byte key gets 44 zero bytes with
	/// SHA-256.
	/// </summary>
	internal static byte[] NormalizeHmacKey(string a, byte[] b)
	{
		int n = CryptoHelper.GetBlockSize(a);
		if (b.Length > n)
		{
			HashCalculator d = new HashCalculator();
			d.L(a);
			d.q(b);
			d.SetBase64Output(false);
			d.D();
			//digest;
			b = d.J();
		}

		byte[] c = new byte[n];

		ArrayUtil.p(b, 0, c, 0, System.Math.Min(n, b.Length));

		return c;
	}

	private static int GetBlockSize(string a)
	{
		if (AttributeMatcher.EqualsIgnoreCase(a, "SHA384") || AttributeMatcher.EqualsIgnoreCase(a, "SHA-384") || AttributeMatcher.EqualsIgnoreCase(a, "SHA512") || AttributeMatcher.EqualsIgnoreCase(a, "SHA-512"))
		{
			return 128;
		}
		return 64;
	}
}
}
