using System;
using System.Globalization;

namespace dgp220t
{
	/// <summary>
	/// Writes BSON values as JSON text, either in extended JSON ({"$oid": ...}) when the first
	/// setting is on, or in shell form (ObjectId("...")).
	/// </summary>
	internal sealed class Utd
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

		public Utd(bool extended, string dateFormat, kqi zone)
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
				builder.tb(value == null ? "null" : quote ? bm.wv((string)value, true) : value);
				break;
			case 5:
				if (extended)
				{
					U(builder, (string)value, subtype);
				}
				else
				{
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
				builder.tb((bool)value ? "true" : "false");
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
				builder.tb(value == null ? "null" : ((double)value).ToString("R", CultureInfo.InvariantCulture));
				break;
			case 16:
				builder.tb(value);
				break;
			default:
				builder.tb("null");
				break;
			}
		}

		/// <summary>
		/// Writes name(value), the value quoted when asked.
		/// </summary>
		public static void g(TextBuffer builder, string name, object value, bool quote)
		{
			builder.tb(d(name, value, quote));
		}

		public static string d(string name, object value, bool quote)
		{
			string text = Convert.ToString(value, CultureInfo.InvariantCulture);
			return name + "(" + (quote ? "\"" + text + "\"" : text) + ")";
		}

		public static void g(TextBuffer builder, int seconds, int increment)
		{
			builder.tb("{\"$timestamp\": {\"t\": ").tb(seconds).tb(", \"i\": ").tb(increment).tb("}}");
		}

		public static void L(TextBuffer builder, string id)
		{
			builder.tb("{\"$oid\": \"").tb(id).tb("\"}");
		}

		public static void f(TextBuffer builder, long value)
		{
			builder.tb("{\"$numberLong\": \"").tb(value).tb("\"}");
		}

		public static void R(TextBuffer builder, object value)
		{
			builder.tb("{\"$numberDecimal\": \"").tb(Convert.ToString(value, CultureInfo.InvariantCulture)).tb("\"}");
		}

		public static void C(TextBuffer builder, object value)
		{
			builder.tb("{\"$date\": ").tb(value).tb("}");
		}

		public static void U(TextBuffer builder, string base64, int subtype)
		{
			builder.tb("{\"$binary\": \"").tb(base64).tb("\", \"$type\": \"").tb(subtype.ToString("x2")).tb("\"}");
		}

		/// <summary>
		/// A timestamp's seconds (high half) and increment (low half).
		/// </summary>
		public static int[] B(long value)
		{
			return new int[] { (int)(value >> 32), (int)value };
		}
	}
}
