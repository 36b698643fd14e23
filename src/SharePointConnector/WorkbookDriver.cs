namespace SharePointConnector {
  /// <summary>
  /// A workbook as the sheet cursors and sessions drive it: open, save and close it, list and
  /// select sheets, move to a cell, read and write its value, type and formula, and insert or
  /// delete rows and columns.
  /// </summary>
  internal interface WorkbookDriver {
    void Open();
    void Close();
    void Save(bool overwrite);
    void CreateSheet(string name);
    void DeleteSheet(string name);
    void SelectSheet(string name);
    SheetInfo[] GetSheets();
    ValueMap<string, string> GetNamedRanges();
    string GetNamedRange(string name);
    string GetDimension();
    void SetRowIndex(int row);
    void SetColumnIndex(int column);
    string ReadValue(string type);
    string ReadRawValue();
    string GetCellType();
    void WriteValue(string value);
    void WriteCellType(string type);
    void WriteFormula(string formula);
    void WriteColumnFormat(string format);
    void Recalculate();
    void InsertRows(int start, int count);
    void InsertColumns(int start, int count);
    void DeleteRows(int start, int count);
    void DeleteColumns(int start, int count);
  }
}
