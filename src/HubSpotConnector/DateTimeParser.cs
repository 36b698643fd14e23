using System;
using System.Globalization;

namespace HubSpotConnector
{
    /// <summary>
    /// A date-time read from text: epoch milliseconds, ISO 8601 or any invariant-culture form.
    /// Values read as UTC unless the text says otherwise.
    /// </summary>
    internal class DateTimeParser
    {
        private DateTime value;

        /// <summary>Now (UTC).</summary>
        public DateTimeParser() : this(DateTime.UtcNow)
        {
        }

        /// <summary>Moves the time by the days.</summary>
        public void AddDays(int days) => value = value.AddDays(days);

        private DateTimeParser(DateTime value)
        {
            this.value = value;
        }

        internal DateTime Value => value;

        public static DateTimeParser Parse(string text) => Parse(text, false, true);

        /// <summary>Reads the text; with endOfDay set a date without a time moves to the day's last millisecond.</summary>
        public static DateTimeParser Parse(string text, bool endOfDay, bool utc)
        {
            long ms;
            if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out ms))
                return new DateTimeParser(DateTimeOffset.FromUnixTimeMilliseconds(ms).UtcDateTime);
            DateTimeStyles styles = utc ? DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal : DateTimeStyles.AssumeLocal;
            DateTime parsed = DateTime.Parse(text, CultureInfo.InvariantCulture, styles);
            if (endOfDay && parsed.TimeOfDay == TimeSpan.Zero) parsed = parsed.AddDays(1).AddMilliseconds(-1);
            return new DateTimeParser(parsed);
        }

        /// <summary>The value in the format, or in ISO 8601 with milliseconds when the format is empty.</summary>
        public string ToString(string format) => value.ToString(string.IsNullOrEmpty(format) ? "yyyy-MM-dd'T'HH:mm:ss.fff'Z'" : format, CultureInfo.InvariantCulture);

        /// <summary>The value in the format; with utc set it is turned to UTC first.</summary>
        public string ToString(string format, bool utc) => new DateTimeParser(utc ? value.ToUniversalTime() : value).ToString(format);

        /// <summary>Milliseconds since the Unix epoch.</summary>
        public long ToEpochMilliseconds() => new DateTimeOffset(DateTime.SpecifyKind(value.ToUniversalTime(), DateTimeKind.Utc)).ToUnixTimeMilliseconds();

        public long ToEpochSeconds() => ToEpochMilliseconds() / 1000L;

        public override string ToString() => ToString("");
    }
}
