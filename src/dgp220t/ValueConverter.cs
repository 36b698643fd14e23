using System;
using System.Globalization;

namespace dgp220t
{
	/// <summary>
	/// Converts values read from documents (text, numbers, dates as milliseconds since 1970) to
	/// the .NET value of a SQL data type.
	/// </summary>
	internal sealed class ValueConverter
	{
		public static readonly ValueConverter Default = new ValueConverter();

		/// <summary>
		/// Converts to the data type; the width is the column's display width and cuts nothing.
		/// </summary>
		public object ConvertTo(object value, int dataType, int width)
		{
			if (value == null)
			{
				return null;
			}
			string text = value as string;
			switch (dataType)
			{
			case 3:
				return text != null ? (object)(text == "1" || bool.Parse(text)) : Convert.ToBoolean(value, CultureInfo.InvariantCulture);
			case 10:
				return Convert.ToInt16(value, CultureInfo.InvariantCulture);
			case 11:
				return Convert.ToInt32(value, CultureInfo.InvariantCulture);
			case 12:
				return Convert.ToInt64(value, CultureInfo.InvariantCulture);
			case 7:
				return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
			case 8:
			case 15:
				return Convert.ToDouble(value, CultureInfo.InvariantCulture);
			case 5:
			case 6:
			case 17:
				return ToDate(value);
			case 1:
				return text != null ? Convert.FromBase64String(text) : value;
			default:
				return value is double ? ((double)value).ToString("R", CultureInfo.InvariantCulture)
					: value is bool ? ((bool)value ? "true" : "false")
					: Convert.ToString(value, CultureInfo.InvariantCulture);
			}
		}

		private static DateTime ToDate(object value)
		{
			if (value is DateTime)
			{
				return (DateTime)value;
			}
			if (value is long)
			{
				return new DateTime(621355968000000000L + (long)value * TimeSpan.TicksPerMillisecond, DateTimeKind.Utc);
			}
			return DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
		}
	}
}
