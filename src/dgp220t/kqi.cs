using System;

namespace dgp220t
{
	/// <summary>
	/// Time zone that date values are shown in.
	/// </summary>
	internal sealed class kqi
	{
		public readonly TimeZoneInfo Zone;

		public kqi(TimeZoneInfo zone)
		{
			Zone = zone;
		}
	}
}
