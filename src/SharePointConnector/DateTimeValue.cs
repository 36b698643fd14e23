/*
 * Immutable date-time record built from several packed column layouts; Zero is one shared instance
 * returned when the 8-byte packed value is 0.
 */
using System.Runtime.CompilerServices;

namespace SharePointConnector
{
	internal sealed class DateTimeValue
	{
		public static DateTimeValue Zero = new DateTimeValue(0, 0, 0, 0, 0, 0, 0);

		public readonly int Year;

		public readonly int Month;

		public readonly int Day;

		public readonly int Hour;

		public readonly int Minute;

		public readonly int Second;

		public readonly int Microsecond;

		public DateTimeValue(int year, int month, int day, int hour, int minute, int second, int microsecond)
		{
			this.Year = year;
			this.Month = month;
			this.Day = day;
			this.Hour = hour;
			this.Minute = minute;
			this.Second = second;
			this.Microsecond = microsecond;
		}

		/// <summary>
		/// Fields are joined without zero padding, so 1, 2, 3, 4, 5, 6, 7 renders as "1:2:3
		/// 4:5:6.7".
		/// </summary>
		public override string ToString()
		{
			return string.Concat(new object[]
			{
				this.Year,
				":",
				this.Month,
				":",
				this.Day,
				" ",
				this.Hour,
				":",
				this.Minute,
				":",
				this.Second,
				".",
				this.Microsecond
			});
		}
	}
}
