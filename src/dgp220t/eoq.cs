using System;
using System.Globalization;

namespace dgp220t
{
	/// <summary>
	/// Date text of BSON date values.
	/// </summary>
	internal static class eoq
	{
		/// <summary>
		/// ISO 8601 text of milliseconds since 1970, in the settings' zone (UTC without one).
		/// </summary>
		public static string e(long millis, kqi settings)
		{
			DateTime time = new DateTime(621355968000000000L + millis * TimeSpan.TicksPerMillisecond, DateTimeKind.Utc);
			if (settings == null || settings.Zone == null || settings.Zone == TimeZoneInfo.Utc)
			{
				return time.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);
			}
			DateTimeOffset local = TimeZoneInfo.ConvertTime(new DateTimeOffset(time), settings.Zone);
			return local.ToString("yyyy-MM-dd'T'HH:mm:ss.fffzzz", CultureInfo.InvariantCulture);
		}
	}
}
