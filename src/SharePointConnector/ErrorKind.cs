namespace SharePointConnector {
  /// <summary>
  /// Codes of the formula errors the parser and the evaluator report (FormulaException codes).
  /// </summary>
  internal static class ErrorKind {
    /// <summary>An unexpected operand.</summary>
    public const int y = 1;
    /// <summary>An unexpected operator or token.</summary>
    public const int f = 2;
    /// <summary>An unexpected closing parenthesis.</summary>
    public const int I = 3;
    /// <summary>A missing function name.</summary>
    public const int o = 4;
    /// <summary>Too many arguments.</summary>
    public const int g = 5;
    /// <summary>Missing arguments.</summary>
    public const int N = 6;
    /// <summary>An unexpected comma.</summary>
    public const int T = 7;
    /// <summary>A malformed array constant.</summary>
    public const int em = 8;
    /// <summary>Array rows of different lengths.</summary>
    public const int V = 9;
    /// <summary>An unrecognized formula.</summary>
    public const int R = 10;
    /// <summary>A null argument during evaluation.</summary>
    public const int D = 11;
  }
}
