using System;
using System.Globalization;

namespace SharePointConnector {
  /// <summary>
  /// A decimal number as the engine passes it to callers.
  /// </summary>
  internal class BigDecimalValue {
    private readonly decimal value;

    public BigDecimalValue(decimal value) { this.value = value; }

    public decimal ToDecimal() { return value; }
    /// <summary>The digits after the decimal point.</summary>
    public int L() { return (decimal.GetBits(value)[3] >> 16) & 0xFF; }
    /// <summary>The number of significant digits.</summary>
    public int K() { string digits = decimal.Truncate(Math.Abs(value) * (decimal)Math.Pow(10, L())).ToString(CultureInfo.InvariantCulture).TrimStart('0'); return Math.Max(digits.Length, 1); }
    /// <summary>True when the value is above zero.</summary>
    public bool q() { return value > 0; }
    public override string ToString() { return value.ToString(CultureInfo.InvariantCulture); }
  }
}
