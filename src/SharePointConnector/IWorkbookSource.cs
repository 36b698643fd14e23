namespace SharePointConnector {
  /// <summary>
  /// Marks a component a workbook is read from (the workbook part reader, the native sheet
  /// component). No caller asks anything of it through this type.
  /// </summary>
  internal interface IWorkbookSource {
  }
}
