namespace SharePointConnector {
  /// <summary>
  /// Codes of the formula errors the parser and the evaluator report (FormulaException codes).
  /// </summary>
  internal static class ErrorKind {
    /// <summary>An unexpected operand.</summary>
    public const int UnexpectedOperand = 1;
    /// <summary>An unexpected operator or token.</summary>
    public const int UnexpectedOperator = 2;
    /// <summary>An unexpected closing parenthesis.</summary>
    public const int UnexpectedClosingParenthesis = 3;
    /// <summary>A missing function name.</summary>
    public const int MissingFunctionName = 4;
    /// <summary>Too many arguments.</summary>
    public const int TooManyArguments = 5;
    /// <summary>Missing arguments.</summary>
    public const int MissingArguments = 6;
    /// <summary>An unexpected comma.</summary>
    public const int UnexpectedComma = 7;
    /// <summary>A malformed array constant.</summary>
    public const int MalformedArrayConstant = 8;
    /// <summary>Array rows of different lengths.</summary>
    public const int UnevenArrayRows = 9;
    /// <summary>An unrecognized formula.</summary>
    public const int UnrecognizedFormula = 10;
    /// <summary>A null argument during evaluation.</summary>
    public const int NullArgument = 11;
  }
}
