using System;
using System.Globalization;

namespace EvdeFen.Sql{
	/// <summary>
	/// A parameter value bound to a statement: name (without marker), DataType code, direction
	/// (1 input, 2 input/output, 4 output, 5 return value) and the value as given.
	/// </summary>
	public class QueryParameter{
		private string _name;
		private int _dataType;
		private int _direction = 1;
		private object _value;
		private int _size;
		private string _datetimeFormat;
		private SourceDataTimeFormats _formats;

		public QueryParameter(string name, object value) : this(name, (int)DataType.VARCHAR, 1, value){
		}

		public QueryParameter(string name, int dataType, object value) : this(name, dataType, 1, value){
		}

		public QueryParameter(string name, int dataType, int direction, object value){
			_name = name;
			_dataType = dataType;
			_direction = direction;
			_value = value;
		}

		/// <summary>
		/// A parameter whose value is a stream or binary source of the given size.
		/// </summary>
		public QueryParameter(string name, int dataType, int direction, object value, int size) : this(name, dataType, direction, value){
			_size = size;
		}

		public string GetName(){ return _name; }
		public void SetName(string name){ _name = name; }
		public int GetDataType(){ return _dataType; }
		public void SetDataType(int dataType){ _dataType = dataType; }
		public int GetDirection(){ return _direction; }
		public void SetDirection(int direction){ _direction = direction; }
		public object GetOriginalValue(){ return _value; }
		public int GetSize(){ return _size; }

		public void SetValue(object value){
			_value = value;
		}

		public void SetValue(object value, int size){
			_value = value;
			_size = size;
		}

		public void SetDatetimeFormat(string format){
			_datetimeFormat = format;
		}

		public void SetSourceDateTimeFormats(SourceDataTimeFormats formats){
			_formats = formats;
		}

		/// <summary>
		/// The value as text; a DateTime is written in the parameter's date-time format.
		/// </summary>
		public string GetValueAsString(){
			if (_value is DateTime && _datetimeFormat != null) {
				return ((DateTime)_value).ToString(_datetimeFormat, CultureInfo.InvariantCulture);
			}
			return SqlValue.GetValueAsString(_value, null, _formats ?? SqlValue.DEFAULTDATETIMEFORMATS, CultureInfo.InvariantCulture);
		}
	}
}
