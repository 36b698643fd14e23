using System;

namespace SharePointConnector {
  /// <summary>
  /// Array helpers.
  /// </summary>
  internal static class ArrayUtil {
    /// <summary>Milliseconds since 1 Jan 1970 (UTC).</summary>
    public static long jEF() { return (DateTime.UtcNow.Ticks - 621355968000000000L) / 10000L; }
    /// <summary>A seed for hashing that differs between runs.</summary>
    public static long GetSeed() { return Environment.TickCount ^ jEF(); }
    /// <summary>Copies length items of source from sourceIndex into target at targetIndex.</summary>
    public static void p(Array source, int sourceIndex, Array target, int targetIndex, int length) {
      Array.Copy(source, sourceIndex, target, targetIndex, length);
    }
  }
}
