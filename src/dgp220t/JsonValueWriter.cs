using System;
using System.Globalization;

namespace dgp220t
{
	/// <summary>
	/// Writes BSON values as JSON text, either in extended JSON ({"$oid": ...}) when the first
	/// setting is on, or in shell form (ObjectId("...")).
	/// </summary>
	internal sealed class JsonValueWriter
	{
		public static readonly string F = "ObjectId";

		public static readonly string M = "NumberLong";

		public static readonly string A = "NumberDecimal";

		public static readonly string x = "ISODate";

		public static readonly string k = "Timestamp";

		public static readonly string cpf = "BinData";

		private readonly bool extended;

		private readonly string dateFormat;

		private readonly kqi zone;

		public JsonValueWriter(bool extended, string dateFormat, kqi zone)
		{
			this.extended = extended;
			this.dateFormat = dateFormat;
			this.zone = zone;
		}

		/// <summary>
		/// Writes one value by its type code; quote writes strings as JSON strings.
		/// </summary>
		public void Y(TextBuffer builder, int type, int subtype, object value, bool quote)
		{
			switch (type)
			{
			case 2:
			case 13:
			case 14:
				// A null string becomes null; unquoted strings are written raw.
				builder.Append(value == null ? "null" : quote ? StringUtil.wv((string)value, true) : value);
				break;
			case 5:
				if (extended)
				{
					U(builder, (string)value, subtype);
				}
				else
				{
					// Shell form: subtype 4 and "QQ==" give BinData(4, "QQ==").
					g(builder, cpf, subtype + ", \"" + value + "\"", false);
				}
				break;
			case 7:
				if (extended)
				{
					L(builder, (string)value);
				}
				else
				{
					g(builder, F, value, true);
				}
				break;
			case 8:
				builder.Append((bool)value ? "true" : "false");
				break;
			case 9:
				if (extended)
				{
					C(builder, value);
				}
				else
				{
					g(builder, x, eoq.e((long)value, zone), true);
				}
				break;
			case 17:
				// Both forms split the value: seconds from the high 32 bits, increment from the
				// low.
				int[] parts = B((long)value);
				if (extended)
				{
					g(builder, parts[0], parts[1]);
				}
				else
				{
					g(builder, k, parts[0] + ", " + parts[1], false);
				}
				break;
			case 18:
				if (extended)
				{
					f(builder, (long)value);
				}
				else
				{
					g(builder, M, value, true);
				}
				break;
			case 19:
				if (extended)
				{
					R(builder, value);
				}
				else
				{
					g(builder, A, value, true);
				}
				break;
			case 1:
				// "R" keeps enough digits for the text to parse back to the same double.
				builder.Append(value == null ? "null" : ((double)value).ToString("R", CultureInfo.InvariantCulture));
				break;
			case 16:
				builder.Append(value);
				break;
			// Codes not listed, documents and arrays among them, are written as null.
			default:
				builder.Append("null");
				break;
			}
		}

		/// <summary>
		/// Writes name(value), the value quoted when asked.
		/// </summary>
		public static void g(TextBuffer builder, string name, object value, bool quote)
		{
			builder.Append(d(name, value, quote));
		}

		/// <summary>
		/// d("NumberLong", 5, true) gives NumberLong("5"); without quote, NumberLong(5).
		/// </summary>
		public static string d(string name, object value, bool quote)
		{
			string text = Convert.ToString(value, CultureInfo.InvariantCulture);
			return name + "(" + (quote ? "\"" + text + "\"" : text) + ")";
		}

		public static void g(TextBuffer builder, int seconds, int increment)
		{
			builder.Append("{\"$timestamp\": {\"t\": ").Append(seconds).Append(", \"i\": ").Append(increment).Append("}}");
		}

		public static void L(TextBuffer builder, string id)
		{
			builder.Append("{\"$oid\": \"").Append(id).Append("\"}");
		}

		public static void f(TextBuffer builder, long value)
		{
			builder.Append("{\"$numberLong\": \"").Append(value).Append("\"}");
		}

		public static void R(TextBuffer builder, object value)
		{
			builder.Append("{\"$numberDecimal\": \"").Append(Convert.ToString(value, CultureInfo.InvariantCulture)).Append("\"}");
		}

		public static void C(TextBuffer builder, object value)
		{
			// The value goes in unquoted, so a number stays a JSON number.
			builder.Append("{\"$date\": ").Append(value).Append("}");
		}

		public static void U(TextBuffer builder, string base64, int subtype)
		{
			// The subtype is written as two hex digits: 4 gives "04".
			builder.Append("{\"$binary\": \"").Append(base64).Append("\", \"$type\": \"").Append(subtype.ToString("x2")).Append("\"}");
		}

		/// <summary>
		/// A timestamp's seconds (high half) and increment (low half).
		/// </summary>
		public static int[] B(long value)
		{
			// Example: 0x0000000500000003 gives seconds 5 and increment 3.
			return new int[] { (int)(value >> 32), (int)value };
		}
	}
}
