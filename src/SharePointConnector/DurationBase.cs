using System;

namespace SharePointConnector {
  /// <summary>
  /// A length of time split into days, hours, minutes, seconds and a fraction of a second.
  /// </summary>
  internal abstract class DurationBase : IComparable<DurationBase> {
    /// <summary>How Format writes a duration: Flags bit 1 writes days, before DaySeparator.</summary>
    internal sealed class FormatOptions {
      private readonly string daySeparator;
      private readonly int flags;
      public FormatOptions(string daySeparator, int flags) { this.daySeparator = daySeparator; this.flags = flags; }
      public string DaySeparator { get { return daySeparator; } }
      public int Flags { get { return flags; } }
    }

    public abstract int Days();
    public abstract int Hours();
    public abstract int Minutes();
    public abstract int Seconds();
    public abstract int Milliseconds();
    public abstract long FractionNanoseconds();
    public abstract TimeSpan ToTimeSpan();
    public abstract string Format(FormatOptions options);
    /// <summary>Orders by length, then by the fraction of a second.</summary>
    public virtual int CompareTo(DurationBase other) {
      int c = ToTimeSpan().CompareTo(other.ToTimeSpan());
      return c != 0 ? c : FractionNanoseconds().CompareTo(other.FractionNanoseconds());
    }

    /// <summary>Appends "." and the nanoseconds as nine digits without trailing zeros.</summary>
    public static void AppendFraction(TextBuffer builder, int nanos) {
      string digits = nanos.ToString("D9").TrimEnd('0');
      if (digits.Length > 0) builder.Append(".").Append(digits);
    }
  }
}
