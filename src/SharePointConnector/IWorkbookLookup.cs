namespace SharePointConnector {
  /// <summary>
  /// The workbook a formula engine evaluates against: sheets, sizes and cell values.
  /// </summary>
  internal interface IWorkbookLookup {
    int GetSheetId(string sheetName);
    string GetSheetNameById(int sheetId);
    string GetSheetNameByIndex(int index);
    int GetMaxRowCount(int sheet);
    int GetMaxColumnCount(int sheet);
    object GetCellValue(int sheet, int row, int column);
    void SetCellValue(int sheet, int row, int column, string value);
    void SetCellStyleIndex(int sheet, int row, int column, int style);
  }
}
