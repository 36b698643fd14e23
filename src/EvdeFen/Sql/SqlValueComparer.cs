using System;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace EvdeFen.Sql{
	/// <summary>
	/// The comparison rules of ComparisonType over plain values. A comparison with null is false
	/// (only IS and IS_NOT test for null). Numbers compare as numbers, also against numeric text;
	/// dates against date text; the rest as text, ignoring case. LIKE takes % and _ with an
	/// optional escape character; IN and NOT_IN take a list as right side.
	/// </summary>
	public class SqlValueComparer : IValueComparer{
		public static readonly SqlValueComparer Default = new SqlValueComparer();

		public bool Compare(object left, object right, ComparisonType comparison){
			return Compare(left, right, comparison, null);
		}

		public bool Compare(object left, object right, ComparisonType comparison, string escape){
			bool leftNull = IsNull(left);
			switch (comparison) {
				case ComparisonType.IS:
					return leftNull;
				case ComparisonType.IS_NOT:
					return !leftNull;
				case ComparisonType.IN:
					// Null items in the list never match.
					return !leftNull && InList(left, right);
				case ComparisonType.NOT_IN:
					// A NULL in the list makes NOT IN false even when the value is absent, so 3
					// NOT IN (1, NULL) is false.
					return !leftNull && !InList(left, right) && !ListHasNull(right);
			}
			// Every other comparison with a null side is false, NOT_EQUAL included.
			if (leftNull || IsNull(right)) {
				return false;
			}
			switch (comparison) {
				case ComparisonType.EQUAL:
					return Order(left, right) == 0;
				case ComparisonType.NOT_EQUAL:
					return Order(left, right) != 0;
				case ComparisonType.BIGGER:
					return Order(left, right) > 0;
				case ComparisonType.BIGGER_EQUAL:
					return Order(left, right) >= 0;
				case ComparisonType.SMALLER:
					return Order(left, right) < 0;
				case ComparisonType.SMALLER_EQUAL:
					return Order(left, right) <= 0;
				case ComparisonType.LIKE:
					return Like(ToText(left), ToText(right), escape);
				case ComparisonType.CONTAINS:
					return ToText(left).IndexOf(ToText(right), StringComparison.OrdinalIgnoreCase) >= 0;
				default:
					return false;
			}
		}

		/// <summary>
		/// The order of two values: negative, zero or positive; null sorts first.
		/// </summary>
		public static int Order(object left, object right){
			bool leftNull = IsNull(left);
			bool rightNull = IsNull(right);
			if (leftNull || rightNull) {
				return leftNull == rightNull ? 0 : leftNull ? -1 : 1;
			}
			// Dates come first: one DateTime side plus a second side that reads as a date compares
			// in time. Otherwise the later rules apply.
			if (left is DateTime || right is DateTime) {
				DateTime a, b;
				if (TryDate(left, out a) && TryDate(right, out b)) {
					return a.CompareTo(b);
				}
			}
			// Booleans come before numbers, so true equals 1 and "1", and false equals "0".
			if (left is bool || right is bool) {
				bool? a = ToBool(left);
				bool? b = ToBool(right);
				if (a.HasValue && b.HasValue) {
					return a.Value.CompareTo(b.Value);
				}
			}
			// Decimal comes first for exact results, so 0.1 as a double equals the text "0.1".
			// Double takes over where decimal cannot hold a side, such as 1e30.
			if (IsNumeric(left) || IsNumeric(right)) {
				decimal a, b;
				if (TryDecimal(left, out a) && TryDecimal(right, out b)) {
					return a.CompareTo(b);
				}
				double x, y;
				if (TryDouble(left, out x) && TryDouble(right, out y)) {
					return x.CompareTo(y);
				}
			}
			// This is ordinal and ignores case, so "a" equals "A" and the order is by code point,
			// not culture.
			return string.Compare(ToText(left), ToText(right), StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// SQL LIKE: % any run of characters, _ one character, ignoring case.
		/// </summary>
		public static bool Like(string text, string pattern, string escape){
			StringBuilder regex = new StringBuilder("^");
			// Only the first character of escape counts.
			char? escapeChar = string.IsNullOrEmpty(escape) ? (char?)null : escape[0];
			for (int i = 0; i < pattern.Length; i++) {
				char c = pattern[i];
				// An escape character at the end of the pattern is read as an ordinary pattern
				// character.
				if (escapeChar.HasValue && c == escapeChar.Value && i + 1 < pattern.Length) {
					regex.Append(Regex.Escape(pattern[++i].ToString()));
				} else if (c == '%') {
					regex.Append(".*");
				} else if (c == '_') {
					regex.Append(".");
				} else {
					regex.Append(Regex.Escape(c.ToString()));
				}
			}
			regex.Append("$");
			// Singleline lets % and _ match line breaks too.
			return Regex.IsMatch(text, regex.ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline);
		}

		/// <summary>
		/// value as the .NET type of the DataType code: string, int, long, double, decimal, bool,
		/// DateTime or byte[]; null stays null, an unknown code leaves the value as it is.
		/// </summary>
		public static object ConvertTo(object value, int dataType){
			if (IsNull(value)) {
				return null;
			}
			CultureInfo invariant = CultureInfo.InvariantCulture;
			switch (dataType) {
				case (int)DataType.VARCHAR:
					return ToText(value);
				case (int)DataType.INT:
				case (int)DataType.SMALLINT:
					// Text goes through decimal, so "1e2" converts. The cast cuts toward zero
					// ("2.7" gives 2), while other values go through Convert and round to even.
					return value is string ? (int)decimal.Parse((string)value, NumberStyles.Float, invariant) : Convert.ToInt32(value, invariant);
				case (int)DataType.BIGINT:
					return value is string ? (long)decimal.Parse((string)value, NumberStyles.Float, invariant) : Convert.ToInt64(value, invariant);
				case (int)DataType.DOUBLE:
				case (int)DataType.FLOAT:
					return Convert.ToDouble(value, invariant);
				case (int)DataType.DECIMAL:
					return value is string ? decimal.Parse((string)value, NumberStyles.Float, invariant) : Convert.ToDecimal(value, invariant);
				case (int)DataType.BIT:
					bool? flag = ToBool(value);
					if (!flag.HasValue) {
						// Unlike GetValueAsBool, text that is not recognised throws here instead
						// of giving a default.
						throw new FormatException("'" + value + "' is not a boolean.");
					}
					return flag.Value;
				case (int)DataType.DATE:
				case (int)DataType.TIMESTAMP:
				case (int)DataType.TIME:
					DateTime date;
					if (!TryDate(value, out date)) {
						throw new FormatException("'" + value + "' is not a date.");
					}
					return date;
				case (int)DataType.BINARY:
					// Other values become the UTF-8 bytes of their text.
					return value is byte[] ? value : Encoding.UTF8.GetBytes(ToText(value));
				default:
					return value;
			}
		}

		/// <summary>
		/// The text of a value as SQL results show it (invariant culture; dates as yyyy-MM-dd HH:mm:ss).
		/// </summary>
		public static string ToText(object value){
			// Null gives null, so callers test IsNull first.
			return SqlValue.GetValueAsString(value, null, SqlValue.DEFAULTDATETIMEFORMATS, CultureInfo.InvariantCulture);
		}

		internal static bool IsNull(object value){
			return value == null || value is DBNull || (value is SqlValue && ((SqlValue)value).IsNull());
		}

		internal static bool? ToBool(object value){
			if (value is bool) {
				return (bool)value;
			}
			string text = ToText(value).Trim();
			if (string.Equals(text, "true", StringComparison.OrdinalIgnoreCase) || text == "1") {
				return true;
			}
			if (string.Equals(text, "false", StringComparison.OrdinalIgnoreCase) || text == "0") {
				return false;
			}
			return null;
		}

		private static bool IsNumeric(object value){
			return value is int || value is long || value is double || value is decimal || value is float || value is short || value is byte;
		}

		private static bool TryDecimal(object value, out decimal result){
			if (value is double || value is float) {
				double d = Convert.ToDouble(value, CultureInfo.InvariantCulture);
				result = 0;
				// The bound keeps the cast well inside decimal's range (about 7.9e28). NaN,
				// infinity and larger values fail here and fall to the double comparison.
				if (double.IsNaN(d) || double.IsInfinity(d) || Math.Abs(d) > 7.9e27) {
					return false;
				}
				result = (decimal)d;
				return true;
			}
			if (IsNumeric(value)) {
				result = Convert.ToDecimal(value, CultureInfo.InvariantCulture);
				return true;
			}
			return decimal.TryParse(ToText(value).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result);
		}

		private static bool TryDouble(object value, out double result){
			if (IsNumeric(value)) {
				result = Convert.ToDouble(value, CultureInfo.InvariantCulture);
				return true;
			}
			return double.TryParse(ToText(value).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result);
		}

		private static bool TryDate(object value, out DateTime result){
			if (value is DateTime) {
				result = (DateTime)value;
				return true;
			}
			if (value is DateTimeOffset) {
				result = ((DateTimeOffset)value).DateTime;
				return true;
			}
			return DateTime.TryParse(ToText(value), CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out result);
		}

		private static bool InList(object left, object right){
			foreach (object item in ListOf(right)) {
				if (!IsNull(item) && Order(left, item) == 0) {
					return true;
				}
			}
			return false;
		}

		private static bool ListHasNull(object right){
			foreach (object item in ListOf(right)) {
				if (IsNull(item)) {
					return true;
				}
			}
			return false;
		}

		private static IEnumerable ListOf(object right){
			// A string counts as one item, not as a list of characters, and so does any other
			// value that is not enumerable.
			if (right is string || !(right is IEnumerable)) {
				return new object[] { right };
			}
			return (IEnumerable)right;
		}
	}
}
