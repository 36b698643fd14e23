/*
 * Immutable record of a seconds count plus a fractional part, built for timestamp columns.
 */
using System.Runtime.CompilerServices;

namespace SharePointConnector
{
	internal sealed class TimestampValue
	{
		public readonly int Seconds;

		public readonly int Microseconds;

		public TimestampValue(int seconds, int microseconds)
		{
			this.Seconds = seconds;
			this.Microseconds = microseconds;
		}

		/// <summary>
		/// The fractional part is not padded, so 10 and 5 render as "10.5".
		/// </summary>
		public override string ToString()
		{
			return string.Concat(new object[]
			{
				this.Seconds,
				".",
				this.Microseconds
			});
		}
	}
}
