using System;
using System.Globalization;

namespace SharePointConnector {
  /// <summary>
  /// An engine error with a code (text, often numeric) and a message.
  /// </summary>
  internal class ParseException : Exception {
    private readonly string code;

    public ParseException(string code, string message) : this(code, message, null) { }
    public ParseException(string code, string message, Exception inner) : base(message, inner) { this.code = code ?? ""; }

    /// <summary>The message.</summary>
    public string J() { return Message; }
    public string GetMessageText() { return Message; }
    /// <summary>The code as given.</summary>
    public string G() { return code; }
    /// <summary>The code as a number (-1 when it is not one).</summary>
    public int D() { int v; return int.TryParse(code, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : -1; }
  }
}
