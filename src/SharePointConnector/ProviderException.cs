using System;
using System.Globalization;

namespace SharePointConnector {
  /// <summary>
  /// An error raised by a provider back end, with an optional code.
  /// </summary>
  internal class ProviderException : Exception {
    private readonly string code;

    public ProviderException(string message) : base(message) { code = ""; }
    public ProviderException(Exception inner) : base(inner == null ? "" : inner.Message, inner) { code = ""; }
    public ProviderException(string code, string message) : this(code, message, null) { }
    public ProviderException(string code, string message, Exception inner) : base(message, inner) { this.code = code ?? ""; }

    /// <summary>The code as a number (0 when it is not one).</summary>
    public int J() { int v; return int.TryParse(code, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : 0; }
    /// <summary>The code as given (the native error).</summary>
    public string D() { return code; }
  }
}
