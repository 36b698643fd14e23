/*
 * Immutable time or duration record; Days is filled only by the length-prefixed layout and by the
 * older 3-byte seconds count.
 */
using System.Runtime.CompilerServices;

namespace SharePointConnector
{
	internal sealed class TimeValue
	{
		public readonly int Days;

		public readonly bool IsNegative;

		public readonly int Hours;

		public readonly int Minutes;

		public readonly int Seconds;

		public readonly int Microseconds;

		public static TimeValue Zero = new TimeValue(0, true, 0, 0, 0, 0);

		public TimeValue(int days, bool isNegative, int hours, int minutes, int seconds, int microseconds)
		{
			this.Days = days;
			this.IsNegative = isNegative;
			this.Hours = hours;
			this.Minutes = minutes;
			this.Seconds = seconds;
			this.Microseconds = microseconds;
		}

		/// <summary>
		/// Only hours, minutes, seconds and microseconds appear, without padding; Days and
		/// IsNegative are not part of the text.
		/// </summary>
		public override string ToString()
		{
			return string.Concat(new object[]
			{
				this.Hours,
				":",
				this.Minutes,
				":",
				this.Seconds,
				".",
				this.Microseconds
			});
		}
	}
}
