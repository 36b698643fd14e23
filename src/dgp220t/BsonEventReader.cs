using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace dgp220t
{
	/// <summary>
	/// Streaming BSON reader: bytes may arrive in any pieces; each whole document is walked and
	/// reported to the handler as events.
	/// </summary>
	internal sealed class BsonEventReader
	{
		private readonly IBsonHandler handler;

		/// <summary>
		/// Holds bytes of a document not yet complete between calls.
		/// </summary>
		private readonly MemoryStream pending = new MemoryStream();

		private readonly Stack<int> types = new Stack<int>();

		private bool first;

		private bool inDocument;

		private int subtype;

		public BsonEventReader(IBsonHandler handler) : this(handler, null)
		{
		}

		public BsonEventReader(IBsonHandler handler, eod state)
		{
			this.handler = handler;
		}

		/// <summary>
		/// Type code of the element being read.
		/// </summary>
		public int B()
		{
			// With nothing open, the type is that of a top-level document.
			return types.Count == 0 ? 3 : types.Peek();
		}

		/// <summary>
		/// Subtype of the last binary value.
		/// </summary>
		public int U()
		{
			return subtype;
		}

		/// <summary>
		/// True while the element being opened is the first of its parent.
		/// </summary>
		public bool Y()
		{
			return first;
		}

		/// <summary>
		/// True while the element being opened belongs to a document rather than an array.
		/// </summary>
		public bool m()
		{
			return inDocument;
		}

		public void Y(byte[] buffer, int offset, int count)
		{
			pending.Write(buffer, offset, count);
			// GetBuffer may be longer than the data, so only up to Length is read.
			byte[] data = pending.GetBuffer();
			int length = (int)pending.Length;
			int position = 0;
			while (length - position >= 4)
			{
				// Each document begins with its total size, including these four bytes.
				int size = BitConverter.ToInt32(data, position);
				// The smallest document is 5 bytes: the size plus the closing zero. A document not
				// yet fully arrived waits for the next call.
				if (size < 5 || length - position < size)
				{
					break;
				}
				handler.MG(null, 3);
				types.Push(3);
				ReadElements(data, position + 4, 3);
				handler.DM(null);
				types.Pop();
				position += size;
			}
			// The tail is copied out first because data is pending's own buffer, which is about to
			// be rewritten. Example: 30 bytes held and one whole 20-byte document keeps 10.
			byte[] rest = new byte[length - position];
			Array.Copy(data, position, rest, 0, rest.Length);
			pending.SetLength(0);
			pending.Write(rest, 0, rest.Length);
		}

		private int ReadElements(byte[] data, int position, int containerType)
		{
			bool isFirst = true;
			// A zero type byte ends the element list.
			while (data[position] != 0)
			{
				int type = data[position++];
				string name = ReadCString(data, ref position);
				// first and inDocument are set just before MG, so the handler sees them while
				// opening; nested elements overwrite them.
				first = isFirst;
				inDocument = containerType == 3;
				isFirst = false;
				types.Push(type);
				handler.MG(name, type);
				position = ReadValue(data, position, type);
				handler.DM(name);
				types.Pop();
			}
			// Skips the closing zero.
			return position + 1;
		}

		private int ReadValue(byte[] data, int position, int type)
		{
			switch (type)
			{
			case 1:
				handler.DP(BitConverter.ToDouble(data, position));
				return position + 8;
			case 2:
			case 13:
			case 14:
				// The length counts the closing zero, so one byte fewer is decoded. Example: "ab"
				// has length 3.
				int length = BitConverter.ToInt32(data, position);
				handler.Dl(Encoding.UTF8.GetString(data, position + 4, length - 1));
				return position + 4 + length;
			case 3:
			case 4:
				return ReadElements(data, position + 4, type);
			case 5:
				// The size covers only the payload, which follows the subtype byte.
				int size = BitConverter.ToInt32(data, position);
				subtype = data[position + 4];
				handler.Dl(Convert.ToBase64String(data, position + 5, size));
				return position + 5 + size;
			case 7:
				// The 12 bytes are reported as 24 lowercase hex characters.
				handler.Dl(BitConverter.ToString(data, position, 12).Replace("-", "").ToLowerInvariant());
				return position + 12;
			case 8:
				handler.Dv(data[position] != 0);
				return position + 1;
			case 9:
			case 17:
			case 18:
				handler.Di(BitConverter.ToInt64(data, position));
				return position + 8;
			case 11:
				string pattern = ReadCString(data, ref position);
				string options = ReadCString(data, ref position);
				handler.Dl("/" + pattern + "/" + options);
				return position;
			case 15:
				// The total covers the code and its scope; only the code is reported and the scope
				// is skipped.
				int total = BitConverter.ToInt32(data, position);
				int codeLength = BitConverter.ToInt32(data, position + 4);
				handler.Dl(Encoding.UTF8.GetString(data, position + 8, codeLength - 1));
				return position + total;
			case 16:
				handler.DN(BitConverter.ToInt32(data, position));
				return position + 4;
			case 19:
				handler.Db(ToDecimal(BitConverter.ToInt64(data, position), BitConverter.ToInt64(data, position + 8)));
				return position + 16;
			default:
				// Other types report null and read no payload bytes.
				handler.Dl(null);
				return position;
			}
		}

		/// <summary>
		/// A Decimal128 whose coefficient fits 96 bits and whose exponent is 0 to -28; others give
		/// null.
		/// </summary>
		internal static decimal? ToDecimal(long low, long high)
		{
			// The exponent is 14 bits from bit 49, less the bias of 6176.
			int exponent = (int)((high >> 49) & 0x3FFF) - 6176;
			long coefficientHigh = high & 0x1FFFFFFFFFFFFL;
			// With both high combination bits set, the value is in the other encoding form and is
			// not converted. A coefficient above 96 bits or a scale beyond decimal's 0 to 28 gives
			// null.
			if ((high & 0x6000000000000000L) == 0x6000000000000000L || coefficientHigh > uint.MaxValue || exponent > 0 || exponent < -28)
			{
				return null;
			}
			// Example: 1.5 is coefficient 15 with exponent -1, giving new decimal(15, 0, 0, false,
			// 1).
			return new decimal((int)low, (int)(low >> 32), (int)coefficientHigh, high < 0, (byte)(-exponent));
		}

		internal static string ReadCString(byte[] data, ref int position)
		{
			// The text runs to the next zero byte; position ends just past it.
			int end = Array.IndexOf(data, (byte)0, position);
			string text = Encoding.UTF8.GetString(data, position, end - position);
			position = end + 1;
			return text;
		}
	}
}
