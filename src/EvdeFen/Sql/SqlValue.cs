using System;
using System.Globalization;

namespace EvdeFen.Sql{
	/// <summary>
	/// A literal or bound value in the syntax tree: its SqlValueType, the value as given, and the
	/// integer data-type code (DataType) it stands for.
	/// </summary>
	public class SqlValue : ISqlCloneable{
		/// <summary>
		/// GetValueAsString and ToText in SqlValueComparer use these defaults, so every DateTime
		/// becomes text as "yyyy-MM-dd HH:mm:ss".
		/// </summary>
		public static readonly SourceDataTimeFormats DEFAULTDATETIMEFORMATS = new SourceDataTimeFormats("yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss", "HH:mm:ss");

		/// <summary>
		/// Every caller of GetNullValueInstance gets this one instance, and its fields cannot
		/// change.
		/// </summary>
		private static readonly SqlValue NullValue = new SqlValue(SqlValueType.NULL, (object)null);

		private readonly SqlValueType _valueType;
		private readonly object _value;
		private readonly int _dataType;

		public SqlValue(SqlValueType valueType, string value) : this(valueType, (object)value){
		}

		public SqlValue(SqlValueType valueType, object value){
			// A null value always makes the type NULL, whatever type was asked for, so IsNull and
			// ToString agree.
			_valueType = value == null ? SqlValueType.NULL : valueType;
			_value = value;
			// The code follows the stored type, so a null value gets VARCHAR from the default
			// branch of DataTypeOf.
			_dataType = DataTypeOf(_valueType, value);
		}

		public SqlValue(int dataType, object value, SourceDataTimeFormats formats){
			_dataType = dataType;
			_valueType = ValueTypeOf(dataType, value);
			_value = value;
			// Only text of a date, time or timestamp code is parsed. Text that does not match its
			// format exactly stays a string, so readers must accept both.
			if (value is string && (_valueType == SqlValueType.DATETIME) && formats != null) {
				DateTime parsed;
				// DATE takes the date format and TIME the time format. Any other code, such as
				// TIMESTAMP, takes the date-time format.
				string format = dataType == (int)DataType.DATE ? formats.GetDateFormat() : dataType == (int)DataType.TIME ? formats.GetTimeFormat() : formats.GetDateTimeFormat();
				if (format != null && DateTime.TryParseExact((string)value, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed)) {
					_value = parsed;
				}
			}
		}

		public static SqlValue GetNullValueInstance(){
			return NullValue;
		}

		public SqlValueType GetValueType(){
			return _valueType;
		}

		public int GetDataType(){
			return _dataType;
		}

		public object GetOriginalValue(){
			return _value;
		}

		public bool IsNull(){
			return _valueType == SqlValueType.NULL || _value == null || _value is DBNull;
		}

		public string GetValueAsString(string nullValue){
			return GetValueAsString(_value, nullValue, DEFAULTDATETIMEFORMATS, CultureInfo.InvariantCulture);
		}

		public string GetValueAsString(string nullValue, CultureInfo culture){
			return GetValueAsString(_value, nullValue, DEFAULTDATETIMEFORMATS, culture);
		}

		/// <summary>
		/// A value as text: null gives nullValue, dates use the source formats, numbers the culture.
		/// </summary>
		public static string GetValueAsString(object value, string nullValue, SourceDataTimeFormats formats, CultureInfo culture){
			if (value == null || value is DBNull) {
				return nullValue;
			}
			if (culture == null) {
				culture = CultureInfo.InvariantCulture;
			}
			if (value is DateTime) {
				DateTime dt = (DateTime)value;
				string format = (formats ?? DEFAULTDATETIMEFORMATS).GetDateTimeFormat();
				// Every DateTime uses the date-time format, even one from a DATE or TIME. With no
				// format it uses the culture's default pattern.
				return format == null ? dt.ToString(culture) : dt.ToString(format, culture);
			}
			if (value is bool) {
				// The result is lower case in every culture, whereas bool.ToString gives "True".
				return (bool)value ? "true" : "false";
			}
			if (value is byte[]) {
				return Convert.ToBase64String((byte[])value);
			}
			IFormattable formattable = value as IFormattable;
			if (formattable != null) {
				// A null format means the general format in the given culture, so 1.5 gives "1,5"
				// under de-DE.
				return formattable.ToString(null, culture);
			}
			return value.ToString();
		}

		public int GetValueAsInt(int nullValue){
			if (IsNull()) {
				return nullValue;
			}
			try {
				// Text goes through double first, so "1e3" gives 1000. Convert rounds halves to
				// even, so "2.5" gives 2. Only FormatException is caught; an overflow or a
				// DateTime throws.
				return Convert.ToInt32(_value is string ? (object)double.Parse((string)_value, CultureInfo.InvariantCulture) : _value, CultureInfo.InvariantCulture);
			} catch (FormatException) {
				return nullValue;
			}
		}

		public double GetValueAsDouble(double nullValue){
			if (IsNull()) {
				return nullValue;
			}
			double result;
			if (_value is string) {
				// Text that is not a number gives nullValue instead of throwing.
				return double.TryParse((string)_value, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : nullValue;
			}
			if (_value is bool) {
				return (bool)_value ? 1 : 0;
			}
			try {
				// Only InvalidCastException is caught, so a DateTime gives nullValue while an
				// overflow still throws.
				return Convert.ToDouble(_value, CultureInfo.InvariantCulture);
			} catch (InvalidCastException) {
				return nullValue;
			}
		}

		public bool GetValueAsBool(bool nullValue){
			if (IsNull()) {
				return nullValue;
			}
			if (_value is bool) {
				return (bool)_value;
			}
			// After trimming, only true or false (in any case) and 1 or 0 are recognised. Anything
			// else, such as "yes", gives nullValue.
			string text = Convert.ToString(_value, CultureInfo.InvariantCulture).Trim();
			if (string.Equals(text, "true", StringComparison.OrdinalIgnoreCase) || text == "1") {
				return true;
			}
			if (string.Equals(text, "false", StringComparison.OrdinalIgnoreCase) || text == "0") {
				return false;
			}
			return nullValue;
		}

		public object Clone(){
			// This is a shallow copy, so a reference value such as a byte array is shared with the
			// clone.
			return MemberwiseClone();
		}

		/// <summary>
		/// The value as an SQL literal.
		/// </summary>
		public override string ToString(){
			switch (_valueType) {
				case SqlValueType.NULL:
					return "NULL";
				case SqlValueType.NUMBER:
					return GetValueAsString("0");
				case SqlValueType.BOOLEAN:
					// BOOLEAN text that is not recognised prints FALSE.
					return GetValueAsBool(false) ? "TRUE" : "FALSE";
				default:
					// Quotes are doubled so the literal parses back: it's gives 'it''s'.
					return "'" + GetValueAsString("").Replace("'", "''") + "'";
			}
		}

		private static int DataTypeOf(SqlValueType valueType, object value){
			switch (valueType) {
				case SqlValueType.BOOLEAN:
					return (int)DataType.BIT;
				case SqlValueType.DATETIME:
					return (int)DataType.TIMESTAMP;
				case SqlValueType.BINARY:
					return (int)DataType.BINARY;
				case SqlValueType.NUMBER:
					// byte and short count as INT as well.
					if (value is int || value is short || value is byte) {
						return (int)DataType.INT;
					}
					if (value is long) {
						return (int)DataType.BIGINT;
					}
					if (value is decimal) {
						return (int)DataType.DECIMAL;
					}
					string text = value as string;
					if (text != null) {
						long l;
						// Whole-number text is INT when it fits 32 bits and BIGINT otherwise, so
						// "3000000000" gives BIGINT. Text with a fraction, or too big for long,
						// gives DOUBLE.
						if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out l)) {
							return l >= int.MinValue && l <= int.MaxValue ? (int)DataType.INT : (int)DataType.BIGINT;
						}
					}
					return (int)DataType.DOUBLE;
				default:
					return (int)DataType.VARCHAR;
			}
		}

		private static SqlValueType ValueTypeOf(int dataType, object value){
			if (value == null || value is DBNull) {
				return SqlValueType.NULL;
			}
			// Listed codes decide the type whatever the CLR type of the value.
			switch (dataType) {
				case (int)DataType.BIT:
					return SqlValueType.BOOLEAN;
				case (int)DataType.DATE:
				case (int)DataType.TIMESTAMP:
				case (int)DataType.TIME:
					return SqlValueType.DATETIME;
				case (int)DataType.BINARY:
					return SqlValueType.BINARY;
				case (int)DataType.DECIMAL:
				case (int)DataType.DOUBLE:
				case (int)DataType.SMALLINT:
				case (int)DataType.INT:
				case (int)DataType.BIGINT:
				case (int)DataType.FLOAT:
					return SqlValueType.NUMBER;
				default:
					// Unlisted codes, VARCHAR among them, take the type from the value, so a bool
					// bound as VARCHAR becomes BOOLEAN. byte is not listed here, so a byte becomes
					// STRING.
					if (value is bool) {
						return SqlValueType.BOOLEAN;
					}
					if (value is DateTime) {
						return SqlValueType.DATETIME;
					}
					if (value is byte[]) {
						return SqlValueType.BINARY;
					}
					if (value is int || value is long || value is double || value is decimal || value is float || value is short) {
						return SqlValueType.NUMBER;
					}
					return SqlValueType.STRING;
			}
		}
	}
}
