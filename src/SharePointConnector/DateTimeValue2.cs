using System;
using System.Globalization;

namespace SharePointConnector {
  /// <summary>
  /// A date and time value with the kind of value it stands for (SetKind: 0 date and time,
  /// 1 date, 2 time). L() gives an instance used as the parser.
  /// </summary>
  internal class DateTimeValue2 {
    private static readonly DateTimeValue2 parser = new DateTimeValue2(DateTime.MinValue);
    private readonly DateTime value;
    private int kind;

    public DateTimeValue2(DateTime value) { this.value = value; }
    /// <summary>A time of .NET ticks, as UTC or local time; dateOnly makes it a date (kind 1).</summary>
    public DateTimeValue2(long ticks, bool utc, bool dateOnly) {
      value = new DateTime(ticks, utc ? DateTimeKind.Utc : DateTimeKind.Local);
      if (dateOnly) kind = 1;
    }
    /// <summary>.NET ticks of the value.</summary>
    public long s() { return value.Ticks; }
    /// <summary>The same instant as UTC.</summary>
    public DateTimeValue2 jjN() { return new DateTimeValue2(value.ToUniversalTime()); }
    /// <summary>Seconds since 1970-01-01 UTC.</summary>
    public long ja() { return jv() / 1000; }
    /// <summary>The time of seconds since 1970 (UTC), as UTC or as local time.</summary>
    public static DateTimeValue2 K(long epochSeconds, bool utc) { return h(epochSeconds * 1000, utc); }
    /// <summary>
    /// Parses text in a Java-style pattern (a trailing Z or X reads a zone: "Z", "+00:00", "+0000"); "UNIX" reads
    /// seconds since 1970; an empty pattern any ISO form. Null when it is no date.
    /// </summary>
    public static DateTimeValue2 y(string text, string format) {
      if (string.IsNullOrEmpty(text)) return null;
      long seconds;
      if (format == "UNIX") return long.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out seconds) ? K(seconds, true) : null;
      if (string.IsNullOrEmpty(format)) return G(text);
      string pattern = format.EndsWith("Z") || format.EndsWith("X") ? format.Substring(0, format.Length - 1) + "K" : format;
      DateTime parsed;
      if (DateTime.TryParseExact(text.Trim(), new[] { pattern, pattern.Replace("K", "zzz") }, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out parsed))
        return new DateTimeValue2(DateTime.SpecifyKind(parsed, DateTimeKind.Utc));
      return G(text);
    }

    public static DateTimeValue2 L() { return parser; }

    public void SetKind(int kind) { this.kind = kind; }
    public void oo(int kind) { SetKind(kind); }
    public int GetKind() { return kind; }
    public DateTime ToDateTime() { return value; }

    /// <summary>
    /// Parses text with the given formats (any format when none is given) in the culture; throws
    /// FormatException when it is no date. allowWhite, assumeLocal and adjust decide the styles.
    /// </summary>
    public DateTimeValue2 g(string text, string[] formats, bool exact, bool allowWhite, bool assumeLocal, CultureInfo culture,
        bool adjust, bool invariantFallback, bool strict) {
      DateTimeStyles styles = (allowWhite ? DateTimeStyles.AllowWhiteSpaces : DateTimeStyles.None)
        | (assumeLocal ? DateTimeStyles.AssumeLocal : DateTimeStyles.None);
      CultureInfo c = culture ?? CultureInfo.InvariantCulture;
      DateTime parsed;
      if (formats != null && formats.Length > 0) {
        if (DateTime.TryParseExact(text, formats, c, styles, out parsed)) return new DateTimeValue2(parsed);
        if (strict) throw new FormatException("'" + text + "' is not a date in the formats given.");
      }
      if (DateTime.TryParse(text, c, styles, out parsed)) return new DateTimeValue2(parsed);
      if (invariantFallback && DateTime.TryParse(text, CultureInfo.InvariantCulture, styles, out parsed)) return new DateTimeValue2(parsed);
      throw new FormatException("'" + text + "' is not a date.");
    }

    /// <summary>Now (local time).</summary>
    public static DateTimeValue2 D() { return new DateTimeValue2(DateTime.Now); }
    /// <summary>The time of milliseconds since 1970 (UTC), as UTC or as local time.</summary>
    public static DateTimeValue2 h(long epochMs, bool utc) {
      DateTime t = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(epochMs);
      return new DateTimeValue2(utc ? t : t.ToLocalTime());
    }
    /// <summary>-1, 0 or 1 as this time is before, equal to or after the other.</summary>
    public int U(DateTimeValue2 other) { return Math.Sign(value.ToUniversalTime().CompareTo(other.value.ToUniversalTime())); }
    /// <summary>Parses a date text (ISO or RFC 1123; lenient takes any form .NET reads); null when it is no date.</summary>
    public static DateTimeValue2 D(string text, bool utc, bool lenient) {
      DateTimeValue2 parsed = G(text);
      DateTime t;
      if (parsed == null && lenient && DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out t)) parsed = new DateTimeValue2(DateTime.SpecifyKind(t, DateTimeKind.Utc));
      if (parsed == null) return null;
      return new DateTimeValue2(utc ? parsed.value.ToUniversalTime() : parsed.value.ToLocalTime());
    }
    /// <summary>Now (UTC).</summary>
    public static DateTimeValue2 T() { return new DateTimeValue2(DateTime.UtcNow); }
    /// <summary>Parses ISO 8601 or RFC 1123 text (invariant culture); null when it is no date.</summary>
    public static DateTimeValue2 G(string text) {
      DateTime parsed;
      if (string.IsNullOrEmpty(text)) return null;
      if (DateTime.TryParse(text.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out parsed))
        return new DateTimeValue2(parsed);
      return null;
    }
    /// <summary>The value as text in a .NET format, in UTC (every caller writes a UTC time: x-amz-date, x-ms-date, SAML stamps).</summary>
    public string jSI(string format) { return T(format, true); }
    /// <summary>The value as text in a format, converted to UTC first when utc.</summary>
    public string T(string format, bool utc) { return (utc ? value.ToUniversalTime() : value).ToString(format, CultureInfo.InvariantCulture); }
    /// <summary>This value plus minutes.</summary>
    public DateTimeValue2 D(int minutes) { return new DateTimeValue2(value.AddMinutes(minutes)); }
    /// <summary>The hour, minute and second of the time.</summary>
    public int jx() { return value.Hour; }
    public int jw() { return value.Minute; }
    public int js() { return value.Second; }
    /// <summary>This value plus days.</summary>
    public DateTimeValue2 r(int days) { return new DateTimeValue2(value.AddDays(days)); }
    /// <summary>Milliseconds since 1970-01-01 UTC.</summary>
    public long jv() { return (long)(value.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds; }

    public override string ToString() {
      switch (kind) {
        case 1: return value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        case 2: return value.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
        default: return value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
      }
    }
  }
}
