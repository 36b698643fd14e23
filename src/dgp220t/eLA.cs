using System;

namespace dgp220t
{
	/// <summary>
	/// Array copy and clock helpers.
	/// </summary>
	internal static class eLA
	{
		public static void L(Array source, int sourceIndex, Array target, int targetIndex, int length)
		{
			Array.Copy(source, sourceIndex, target, targetIndex, length);
		}

		public static long B()
		{
			// Whole milliseconds from UTC ticks of 100 ns each: 25,000 ticks give 2.
			return DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond;
		}
	}
}
