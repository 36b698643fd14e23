using System;

namespace App.Licensing
{
	internal static class NameUtilities
	{
		/// <summary>
		/// Ticks of the base date (1970-01-01) that a TimeSpan parameter is shifted onto.
		/// </summary>
		public static readonly long TimeShiftTicks = new DateTime(1970, 1, 1).Ticks;
	}
}
