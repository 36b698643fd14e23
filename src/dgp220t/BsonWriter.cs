using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace dgp220t
{
	/// <summary>
	/// BSON document writer: R opens the document, BeginElement(name, type) opens an element, WriteValue gives a
	/// scalar element its value, EndElement closes the element, d closes the document and ToArray gives the bytes.
	/// Values may come as text and are converted to the element's type.
	/// </summary>
	internal sealed class BsonWriter
	{
		private readonly eoF errors;

		private readonly MemoryStream output = new MemoryStream();

		/// <summary>
		/// Each entry holds an element's type and the stream position of its body; for documents
		/// and arrays that position holds a 4-byte length patched on close.
		/// </summary>
		private readonly Stack<int[]> open = new Stack<int[]>();

		public BsonWriter(eoF errors)
		{
			this.errors = errors;
		}

		public void R()
		{
			// Pushed as type 3 so d closes and sizes the top document like any embedded one.
			open.Push(new int[] { 3, (int)output.Position });
			output.Write(new byte[4], 0, 4);
		}

		public void BeginElement(string name, int type)
		{
			output.WriteByte((byte)type);
			WriteCString(name);
			// Scalar elements are pushed too, so every BeginElement needs one EndElement.
			open.Push(new int[] { type, (int)output.Position });
			if (type == 3 || type == 4)
			{
				output.Write(new byte[4], 0, 4);
			}
		}

		/// <summary>
		/// Converted to the type of the element opened last; with no error sink a failed conversion
		/// is thrown, otherwise it is reported and no value is written.
		/// </summary>
		public void WriteValue(object value)
		{
			int type = open.Peek()[0];
			try
			{
				WriteValue(type, value);
			}
			catch (Exception ex)
			{
				if (errors == null)
				{
					throw;
				}
				errors.Mc(type, StringUtil.dY(ex));
			}
		}

		public void EndElement()
		{
			int[] element = open.Pop();
			if (element[0] == 3 || element[0] == 4)
			{
				Close(element[1]);
			}
		}

		/// <summary>
		/// Closes everything still open, the top document last.
		/// </summary>
		public void d()
		{
			while (open.Count > 0)
			{
				EndElement();
			}
		}

		public byte[] ToArray()
		{
			return output.ToArray();
		}

		/// <summary>
		/// Writes the terminating zero, then the size from the length field through that zero: an
		/// empty document opened at 0 ends at 5 and gets 5.
		/// </summary>
		private void Close(int start)
		{
			output.WriteByte(0);
			int end = (int)output.Position;
			output.Position = start;
			WriteInt32(end - start);
			output.Position = end;
		}

		private void WriteValue(int type, object value)
		{
			string text = value as string;
			switch (type)
			{
			case 1:
				WriteBytes(BitConverter.GetBytes(Convert.ToDouble(value, CultureInfo.InvariantCulture)));
				break;
			case 2:
			case 13:
			case 14:
				WriteString(Convert.ToString(value, CultureInfo.InvariantCulture));
				break;
			case 5:
				// Binary: length, subtype 0, then the bytes; text is read as base64.
				byte[] data = value as byte[] ?? Convert.FromBase64String(text);
				WriteInt32(data.Length);
				output.WriteByte(0);
				WriteBytes(data);
				break;
			case 7:
				WriteBytes(ToObjectId(Convert.ToString(value, CultureInfo.InvariantCulture)));
				break;
			case 8:
				output.WriteByte((byte)(Convert.ToBoolean(value, CultureInfo.InvariantCulture) ? 1 : 0));
				break;
			case 9:
				WriteInt64(ToMillis(value));
				break;
			case 16:
				WriteInt32(Convert.ToInt32(value, CultureInfo.InvariantCulture));
				break;
			case 17:
			case 18:
				WriteInt64(Convert.ToInt64(value, CultureInfo.InvariantCulture));
				break;
			case 19:
				WriteDecimal(Convert.ToDecimal(value, CultureInfo.InvariantCulture));
				break;
			}
		}

		/// <summary>
		/// Exactly 24 hex digits, two per byte, give the 12 bytes; any other length throws
		/// FormatException.
		/// </summary>
		private static byte[] ToObjectId(string hex)
		{
			if (hex.Length != 24)
			{
				throw new FormatException("Invalid ObjectId: " + hex);
			}
			byte[] id = new byte[12];
			for (int i = 0; i < 12; i++)
			{
				id[i] = byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
			}
			return id;
		}

		/// <summary>
		/// DateTime goes to UTC first; integer text is taken as milliseconds unchanged ("1000"
		/// gives 1000); other text is parsed as a date, taken as UTC when it names no zone.
		/// </summary>
		private static long ToMillis(object value)
		{
			if (value is DateTime)
			{
				DateTime time = ((DateTime)value).ToUniversalTime();
				return (time.Ticks - 621355968000000000L) / TimeSpan.TicksPerMillisecond;
			}
			long millis;
			if (long.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out millis))
			{
				return millis;
			}
			DateTime parsed = DateTime.Parse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
			return ToMillis(DateTime.SpecifyKind(parsed, DateTimeKind.Utc));
		}

		/// <summary>
		/// Decimal128 with the value's 96-bit coefficient and its scale as negative exponent.
		/// </summary>
		private void WriteDecimal(decimal value)
		{
			int[] bits = decimal.GetBits(value);
			long scale = (bits[3] >> 16) & 0xFF;
			long low = ((long)(uint)bits[1] << 32) | (uint)bits[0];
			// 6176 is the Decimal128 exponent bias; the exponent sits from bit 49 of the high
			// word, above the coefficient's top 32 bits. 1.25 has coefficient 125 and scale 2, so
			// the stored exponent is 6174.
			long high = (6176L - scale) << 49 | (uint)bits[2];
			// Bit 31 of the flags word is the decimal's sign.
			if (bits[3] < 0)
			{
				high |= long.MinValue;
			}
			WriteInt64(low);
			WriteInt64(high);
		}

		/// <summary>
		/// Names carry no length prefix, only the zero terminator.
		/// </summary>
		private void WriteCString(string text)
		{
			WriteBytes(Encoding.UTF8.GetBytes(text));
			output.WriteByte(0);
		}

		/// <summary>
		/// The length counts the trailing zero: "ab" writes 3.
		/// </summary>
		private void WriteString(string text)
		{
			byte[] data = Encoding.UTF8.GetBytes(text);
			WriteInt32(data.Length + 1);
			WriteBytes(data);
			output.WriteByte(0);
		}

		private void WriteInt32(int value)
		{
			WriteBytes(BitConverter.GetBytes(value));
		}

		private void WriteInt64(long value)
		{
			WriteBytes(BitConverter.GetBytes(value));
		}

		private void WriteBytes(byte[] data)
		{
			output.Write(data, 0, data.Length);
		}
	}
}
