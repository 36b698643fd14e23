using System;
using System.Globalization;

namespace SharePointConnector {
  /// <summary>
  /// A time of day (or duration) value; T() gives an instance used as the parser.
  /// </summary>
  internal class TimeSpanValue {
    private static readonly TimeSpanValue parser = new TimeSpanValue(TimeSpan.Zero);
    private readonly TimeSpan value;

    private TimeSpanValue(TimeSpan value) { this.value = value; }

    public static TimeSpanValue T() { return parser; }
    public static TimeSpanValue D(TimeSpan value) { return new TimeSpanValue(value); }
    /// <summary>A time of hours, minutes, seconds and nanoseconds.</summary>
    public static TimeSpanValue y(int hours, int minutes, int seconds, int nanos) { return new TimeSpanValue(new TimeSpan(0, hours, minutes, seconds).Add(TimeSpan.FromTicks(nanos / 100))); }

    /// <summary>Parses a time text with the given formats (any format when none is given); null when it is no time.</summary>
    public TimeSpanValue D(string text, string[] formats, bool allowWhite, bool assumeLocal, CultureInfo culture) {
      CultureInfo c = culture ?? CultureInfo.InvariantCulture;
      string t = allowWhite ? text.Trim() : text;
      TimeSpan span;
      DateTime time;
      if (formats != null && formats.Length > 0) {
        return DateTime.TryParseExact(t, formats, c, DateTimeStyles.NoCurrentDateDefault, out time) ? new TimeSpanValue(time.TimeOfDay) : null;
      }
      if (TimeSpan.TryParse(t, c, out span)) return new TimeSpanValue(span);
      if (DateTime.TryParse(t, c, DateTimeStyles.NoCurrentDateDefault, out time) && time.Date == DateTime.MinValue.Date) return new TimeSpanValue(time.TimeOfDay);
      return null;
    }

    public TimeSpan ToTimeSpan() { return value; }
    public override string ToString() { return value.ToString("c", CultureInfo.InvariantCulture); }
  }
}
