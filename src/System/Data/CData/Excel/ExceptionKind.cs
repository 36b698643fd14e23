namespace System.Data.CData.Excel {
  /// <summary>
  /// The kind of an ExcelException; codes without a kind of their own are OtherError.
  /// </summary>
  public enum ExceptionKind {
    OtherError = 0
  }
}
