namespace SharePointConnector {
  /// <summary>
  /// Where the formula engine writes its diagnostics (also called ExpressionBase by some callers).
  /// </summary>
  internal abstract class CalcContext {
    public abstract void Append(string text);

    /// <summary>Writes one diagnostic text.</summary>
    public void j(string text) { Append(text); }
  }
}
