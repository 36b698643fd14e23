using System;
using System.Globalization;
using System.Numerics;

namespace SharePointConnector
{
	/// <summary>
	/// Arbitrary-precision signed integer (the SRP arithmetic of the Cognito sign-in): parsed from a
	/// string in a radix or from a sign and a big-endian magnitude, written back as big-endian
	/// two's-complement bytes or as a string in a radix.
	/// </summary>
	internal class LargeInteger
	{
		public static LargeInteger Zero = new LargeInteger(BigInteger.Zero);

		private readonly BigInteger value;

		private LargeInteger(BigInteger value)
		{
			this.value = value;
		}

		/// <summary>
		/// Accepts an optional sign, then digits 0-9 and a-z in either case below the radix, so
		/// ("-1A", 16) is -26. A lone "+" or "-" parses as zero.
		/// </summary>
		public LargeInteger(string text, int radix)
		{
			if (string.IsNullOrEmpty(text))
			{
				throw new FormatException("Zero length BigInteger");
			}
			bool negative = text[0] == '-';
			BigInteger result = BigInteger.Zero;
			for (int i = (negative || text[0] == '+') ? 1 : 0; i < text.Length; i++)
			{
				int digit = Digit(text[i]);
				if (digit < 0 || digit >= radix)
				{
					throw new FormatException("For input string: \"" + text + "\"");
				}
				result = result * radix + digit;
			}
			value = negative ? -result : result;
		}

		public LargeInteger(int signum, byte[] magnitude)
		{
			// The extra zero byte at the top keeps BigInteger from reading a high bit as a sign,
			// so {0x80} is 128, not -128. A zero signum requires a zero magnitude; any other
			// signum only sets the sign.
			byte[] little = new byte[magnitude.Length + 1];
			for (int i = 0; i < magnitude.Length; i++)
			{
				little[i] = magnitude[magnitude.Length - 1 - i];
			}
			BigInteger m = new BigInteger(little);
			if (signum == 0 && !m.IsZero)
			{
				throw new FormatException("signum-magnitude mismatch");
			}
			value = signum < 0 ? -m : m;
		}

		private static int Digit(char c)
		{
			if (c >= '0' && c <= '9') return c - '0';
			if (c >= 'a' && c <= 'z') return c - 'a' + 10;
			if (c >= 'A' && c <= 'Z') return c - 'A' + 10;
			return -1;
		}

		public static LargeInteger ValueOf(long v)
		{
			return new LargeInteger(new BigInteger(v));
		}

		/// <summary>Non-negative remainder modulo m.</summary>
		public LargeInteger Mod(LargeInteger m)
		{
			if (m.value.Sign <= 0)
			{
				throw new ArithmeticException("BigInteger: modulus not positive");
			}
			// Remainder takes the sign of the dividend, so a negative result is shifted up: -7 mod
			// 5 gives -2, then 3.
			BigInteger r = BigInteger.Remainder(value, m.value);
			return new LargeInteger(r.Sign < 0 ? r + m.value : r);
		}

		/// <summary>Big-endian two's-complement bytes, shortest form.</summary>
		public byte[] ToByteArray()
		{
			// BigInteger writes little-endian, so reversing gives big-endian: 128 becomes {0x00,
			// 0x80} and -1 becomes {0xFF}.
			byte[] little = value.ToByteArray();
			Array.Reverse(little);
			return little;
		}

		/// <summary>this^exponent mod m.</summary>
		public LargeInteger ModPow(LargeInteger exponent, LargeInteger m)
		{
			if (m.value.Sign <= 0)
			{
				throw new ArithmeticException("BigInteger: modulus not positive");
			}
			// The base is brought into [0, m) first so the result is never negative. The modulus
			// is checked before the exponent.
			BigInteger b = BigInteger.Remainder(value, m.value);
			if (b.Sign < 0) b += m.value;
			if (exponent.value.Sign < 0)
			{
				throw new ArithmeticException("BigInteger: negative exponent");
			}
			return new LargeInteger(BigInteger.ModPow(b, exponent.value, m.value));
		}

		public LargeInteger Add(LargeInteger other)
		{
			return new LargeInteger(value + other.value);
		}

		public LargeInteger Subtract(LargeInteger other)
		{
			return new LargeInteger(value - other.value);
		}

		public LargeInteger Multiply(LargeInteger other)
		{
			return new LargeInteger(value * other.value);
		}

		public string ToString(int radix)
		{
			if (value.IsZero) return "0";
			BigInteger v = BigInteger.Abs(value);
			// Eight digits per byte cover radix 2, the longest form, plus one slot for the sign.
			char[] buffer = new char[v.ToByteArray().Length * 8 + 1];
			int pos = buffer.Length;
			while (!v.IsZero)
			{
				int d = (int)(v % radix);
				buffer[--pos] = (char)(d < 10 ? '0' + d : 'a' + d - 10);
				v /= radix;
			}
			if (value.Sign < 0) buffer[--pos] = '-';
			return new string(buffer, pos, buffer.Length - pos);
		}

		public override bool Equals(object obj)
		{
			LargeInteger other = obj as LargeInteger;
			return other != null && other.value.Equals(value);
		}

		public override int GetHashCode()
		{
			return value.GetHashCode();
		}
	}
}
