using System;

namespace HubSpotConnector
{
    /// <summary>
    /// The current time in milliseconds since the Unix epoch.
    /// </summary>
    internal static class ClockSource
    {
        public static long NowMilliseconds() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }
}
