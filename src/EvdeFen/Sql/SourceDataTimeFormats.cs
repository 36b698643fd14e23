using System;

namespace EvdeFen.Sql{
	/// <summary>
	/// The formats a source writes its date, date-time and time strings in; used to read
	/// such strings into DateTime values and to write DateTime values out.
	/// </summary>
	public class SourceDataTimeFormats{
		private readonly string _dateFormat;
		private readonly string _dateTimeFormat;
		private readonly string _timeFormat;

		public SourceDataTimeFormats(string dateFormat, string dateTimeFormat, string timeFormat){
			_dateFormat = dateFormat;
			_dateTimeFormat = dateTimeFormat;
			_timeFormat = timeFormat;
		}

		public string GetDateFormat(){
			return _dateFormat;
		}

		public string GetDateTimeFormat(){
			return _dateTimeFormat;
		}

		public string GetTimeFormat(){
			return _timeFormat;
		}
	}
}
