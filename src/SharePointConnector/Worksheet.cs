/*
 * Keeps one worksheet in memory as four parallel sparse grids (cell values, cell number formats,
 * cell style records and cell types), together with per-row and per-column settings, merged
 * ranges, data validations, a frozen pane and the package parts tied to the sheet. The nested
 * SheetXmlHandler fills these grids through start- and end-element callbacks while the sheet XML
 * is read, and LoadParts then pulls comments, drawings, printer settings, tables and pivot tables
 * from the zip package by following the sheet's relationship targets. Edits that set values, types
 * and styles, or that insert and remove rows and columns, must move every grid, the row/column
 * store, the merged ranges and the frozen pane in step. When saving, SaveRelationships writes the
 * parts and assigns the relationship ids that WriteSheetXml later references. BuildSheetData
 * writes a cell only for entries in the type grid, so styling and row-height calls also create a
 * type entry.
 */
using System;


namespace SharePointConnector
{
   internal class Worksheet
   {
      private int sheetIndex;
      private Workbook workbook;
      /// <summary>
      /// Cell values by row and column. These are strings, except that SetCellValue stores an
      /// RtfDocument as it was given when the cell's resolved type is neither 1 nor 2. GetMaxRow
      /// and GetMaxColumn read their limits from this grid.
      /// </summary>
      private RichTextValueReader values;
      /// <summary>
      /// CellFormat objects set directly on cells. Row, column and workbook defaults are not stored
      /// here. GetEffectiveFormat falls back to those defaults when this grid has no entry.
      /// </summary>
      private SparseGrid cellFormats;
      private SparseGrid cellStyles;
      /// <summary>
      /// Integer cell types per cell. BuildSheetData iterates only this grid, so a cell with no
      /// entry here is not written to sheetData, even when it has a value or a style in the other
      /// grids.
      /// </summary>
      private SparseGrid cellTypes;
      /// <summary>
      /// Row heights, row and column styles, and row and column type tags. GetCellType consults
      /// these tags when a cell has no type of its own.
      /// </summary>
      private Worksheet.RowColumnStore rowColumnStore;
      /// <summary>
      /// Merged ranges. InsertColumns, InsertRows, RemoveColumns and RemoveRows edit the CellRange2
      /// objects returned by GetRange in place, so a range taken from this set reflects later
      /// shifts.
      /// </summary>
      private RangeSet mergedRanges;
      private Worksheet.SheetXmlHandler xmlHandler;

      private MessageList pivotTables;
      /// <summary>
      /// Formula engine taken from the workbook and addressed by sheetIndex. The XML handler pushes
      /// formulas into it while reading, SetRangeValue notifies it for each written cell, and
      /// BuildSheetData reads formulas back from it.
      /// </summary>
      private SheetEngine engine;
      /// <summary>
      /// Set to true only by ReadSheet, after the XML handler has been initialized with the reader.
      /// </summary>
      private bool loaded = false;
      private string codeName;
      private RelationshipTable relationships;
      private CommentsPart comments;
      private VmlDrawingReader vmlDrawing;
      private DrawingWriter drawing;
      private TableRegistry tables;
      /// <summary>
      /// Relationship ids for the VML part and the drawing part. They stay null until
      /// SaveRelationships assigns them, and WriteSheet reads them when it writes the legacyDrawing
      /// and drawing elements.
      /// </summary>
      private string legacyDrawingId = null;
      private string drawingId = null;
      /// <summary>
      /// Raw printer-settings bytes loaded by LoadParts or copied by CopySheetTo. SaveRelationships
      /// writes them as a part only when something has been appended.
      /// </summary>
      private ByteBuilder printerSettings;

      private string sheetName = "";
      private bool extraContent = false;
      private bool visible = true;
      /// <summary>
      /// CellRange2.Empty means there is no frozen pane. Otherwise this is a single-cell range
      /// whose row and column are the split counts from the pane element. The same range is also
      /// written as the pane's topLeftCell.
      /// </summary>
      private CellRange2 frozenPane = CellRange2.Empty;
      /// <summary>
      /// Default column width and row height. The sheetFormatPr element can replace them. They are
      /// used when a col element has no width or a row element has no ht, and WriteSheetFormat
      /// writes them back.
      /// </summary>
      private double defaultColumnWidth = SpreadsheetHelpers.DefaultColumnWidth;
      private double defaultRowHeight = (double) SpreadsheetHelpers.DefaultRowHeight;
      /// <summary>
      /// When true (the default), GetStringValue and GetCellText return "" instead of null for
      /// cells that hold no value.
      /// </summary>
      private bool emptyStringForBlank = true;
      /// <summary>
      /// DataValidationEntry objects in the order their dataValidation elements ended during
      /// reading. Reset does not clear this list.
      /// </summary>
      private MessageList dataValidations =  new MessageList();
      /// <summary>
      /// Creates empty grids and parts. The engine comes from the workbook rather than being
      /// created here. The XML handler, merged range set, comments, VML reader and drawing writer
      /// all receive this sheet, so they can reach its fields.
      /// </summary>
      public Worksheet(Workbook workbook, string sheetName, int sheetIndex)
      {
         this.workbook = workbook;
         this.sheetName = sheetName;
         this.sheetIndex = sheetIndex;
         this.values =  new RichTextValueReader();
         this.cellFormats =  new SparseGrid();
         this.cellStyles =  new SparseGrid();
         this.cellTypes =  new SparseGrid();
         this.rowColumnStore =  new Worksheet.RowColumnStore();
         this.xmlHandler =  new Worksheet.SheetXmlHandler(this);
         this.mergedRanges =  new RangeSet(this);
         this.engine = workbook.GetDefinedNames();
         this.relationships =  new RelationshipTable();
         this.comments =  new CommentsPart(this);
         this.vmlDrawing =  new VmlDrawingReader(this);
         this.drawing =  new DrawingWriter(this);
         this.tables =  new TableRegistry();
         this.printerSettings =  new ByteBuilder();
         this.pivotTables =  new MessageList();
      }

      /// <summary>
      /// Clears cell data, the row/column store, the merged ranges, the engine state, the drawing
      /// and the tables. SheetXmlHandler.Reset also resets the shared-string reader and style
      /// manager that the handler obtained from the workbook. Each pivot table pair is reset before
      /// the list is emptied. The sheet name, index, frozen pane, default sizes and data validation
      /// list are left unchanged.
      /// </summary>
      public void Reset()
      {
         this.values.Clear();
         this.cellFormats.Clear();
         this.cellStyles.Clear();
         this.cellTypes.Clear();
         this.rowColumnStore.Clear();
         this.xmlHandler.Reset();
         this.mergedRanges.Reset();
         this.engine.Reset();
         this.relationships.GetCurrentRawText();
         this.comments.GetCurrentRawText();
         this.vmlDrawing.GetWriter();
         this.drawing.Reset();
         this.tables.Clear();
         if (this.printerSettings.GetPosition() > 0)
         {
            this.printerSettings.Reset();
         }
         for (int i = 0; i < this.pivotTables.o(); i++)
         {
            ((StyleSlotPair) this.pivotTables.T(i)).Reset();
         }
         this.pivotTables.Clear();
      }

      public Workbook GetWorkbook()
      {
         return this.workbook;
      }

      public int GetMaxRow()
      {
         return this.values.GetMaxRows();
      }

      public int GetMaxColumn()
      {
         return this.values.GetMaxColumns();
      }

      public string GetSheetName()
      {
         return this.sheetName;
      }

      public string GetCodeName()
      {
         return this.codeName;
      }

      public bool IsVisible()
      {
         return this.visible;
      }

      public bool UsesEmptyStringForBlank()
      {
         return this.emptyStringForBlank;
      }

      public int GetSheetId()
      {
         return this.sheetIndex;
      }

      public int GetMergedRangeCount()
      {
         return this.mergedRanges.Count();
      }

      /// <summary>
      /// Throws EngineException with code 516 for an index outside 0..Count()-1. Otherwise it
      /// returns the range object held by the merged set.
      /// </summary>
      public CellRange2 GetMergedRange(int index)
      {
         if ((index < 0) || (index >= this.mergedRanges.Count()))
         {
            throw  new EngineException((short) 516, "Invalid MergedRange index.");
         }
         return this.mergedRanges.GetRange(index);
      }

      /// <summary>
      /// Resolves a type in the order cell entry, row tag, column tag, then 0. For example, a cell
      /// with no entry of its own in a row tagged 2 and a column tagged 1 resolves to 2, because
      /// the row tag is checked before the column tag.
      /// </summary>
      public int GetCellType(int row, int column)
      {
         object type = this.cellTypes.GetValueAt(row, column);
         if (type == null)
         {
            type = this.rowColumnStore.GetRowTag(row);
         }
         if (type == null)
         {
            type = this.rowColumnStore.GetColumnTag(column);
         }
         if (type != null)
         {
            return (int) type;
         }
         return 0;
      }

      /// <summary>
      /// Only the top-left corner of the given range is looked up.
      /// </summary>
      public int GetCellType(CellRange2 cell)
      {
         return this.GetCellType(cell.firstRow, cell.firstColumn);
      }

      /// <summary>
      /// Maps the column style's number format through SpreadsheetHelpers.ClassifyFormat. The
      /// "date" category returns 6, and any other category goes through ParseCellType. A column
      /// with no format or color entry returns 0.
      /// </summary>
      public int GetColumnStyleType(int column)
      {
         CellFormat2 style = this.rowColumnStore.GetColumnStyle(column);
         if (style != null)
         {
            string category = SpreadsheetHelpers.ClassifyFormat(style.GetValue());
            if ("date".Equals(category))
            {
               return 6;
            }
            return SpreadsheetHelpers.ParseCellType(category);
         }
         return 0;
      }

      public bool IsLoaded()
      {
         return this.loaded;
      }

      public string GetLegacyDrawingId()
      {
         return this.legacyDrawingId;
      }

      public string GetDrawingId()
      {
         return this.drawingId;
      }

      /// <summary>
      /// Returns the pageSetup element rebuilt from its captured attributes, followed by the
      /// recorded sheetPr text. Either part is empty when the source sheet lacked that element.
      /// </summary>
      public string GetSheetHeader()
      {
         return this.xmlHandler.GetCurrentRawText() + this.xmlHandler.GetElementXml("sheetPr");
      }

      /// <summary>
      /// Only the cell's own format and style grids count here; row and column styles do not. The
      /// top-left corner of the range is the cell tested.
      /// </summary>
      public bool HasCellFormat(CellRange2 cell)
      {
         return (this.cellFormats.GetValueAt(cell.firstRow, cell.firstColumn) != null) || (this.cellStyles.GetValueAt(cell.firstRow, cell.firstColumn) != null);
      }

      /// <summary>
      /// A height of -1.0 is the "not set" marker used by RowColumnStore. A row therefore counts as
      /// formatted when it has a real height, a format or a color.
      /// </summary>
      public bool HasRowFormat(CellRange2 cell)
      {
         return (this.rowColumnStore.GetRowHeight(cell.firstRow) != -1.0D) || (this.rowColumnStore.GetRowFormat(cell.firstRow) != null) || (this.rowColumnStore.GetRowColor(cell.firstRow) != null);
      }

      public bool HasColumnFormat(CellRange2 cell)
      {
         return (this.rowColumnStore.GetColumnWidth(cell.firstColumn) != -1.0D) || (this.rowColumnStore.GetColumnFormat(cell.firstColumn) != null) || (this.rowColumnStore.GetColumnColor(cell.firstColumn) != null);
      }

      /// <summary>
      /// Searches the ranges of every data validation entry, not mergedRanges. The result is true
      /// as soon as a kind 0 range of any entry contains the cell according to RangeSet.Contains.
      /// </summary>
      public bool IsInMergedCell(CellRange2 cell)
      {
         for (int i = 0; i < this.dataValidations.o(); i++)
         {
            RangeSet ranges = ((Worksheet.DataValidationEntry) this.dataValidations.T(i)).GetCellRanges();
            for (int j = 0; j < ranges.Count(); j++)
            {
               CellRange2 range = ranges.GetRange(j);
               if (range.kind == 0 && RangeSet.Contains(range, cell))
               {
                  return true;
               }
            }
         }
         return false;
      }

      /// <summary>
      /// Checks kind 2 data validation ranges, which ParseRanges widens to all columns. A match
      /// requires that the range's row span covers the cell's rows from firstRow to lastRow.
      /// </summary>
      public bool IsInMergedRows(CellRange2 cell)
      {
         for (int i = 0; i < this.dataValidations.o(); i++)
         {
            RangeSet ranges = ((Worksheet.DataValidationEntry) this.dataValidations.T(i)).GetCellRanges();
            for (int j = 0; j < ranges.Count(); j++)
            {
               CellRange2 range = ranges.GetRange(j);
               if (range.kind == 2 && range.firstRow <= cell.firstRow && range.lastRow >= cell.lastRow)
               {
                  return true;
               }
            }
         }
         return false;
      }

      /// <summary>
      /// Checks kind 1 data validation ranges, which ParseRanges widens to all rows. A match
      /// requires that the range's column span covers the cell's columns.
      /// </summary>
      public bool IsInMergedColumns(CellRange2 cell)
      {
         for (int i = 0; i < this.dataValidations.o(); i++)
         {
            RangeSet ranges = ((Worksheet.DataValidationEntry) this.dataValidations.T(i)).GetCellRanges();
            for (int j = 0; j < ranges.Count(); j++)
            {
               CellRange2 range = ranges.GetRange(j);
               if (range.kind == 1 && range.firstColumn <= cell.firstColumn && range.lastColumn >= cell.lastColumn)
               {
                  return true;
               }
            }
         }
         return false;
      }

      /// <summary>
      /// Parses the sqref reference at once into a RangeSet. The raw element XML is kept so GetXml
      /// can return it unchanged or with only the reference replaced.
      /// </summary>
      public void AddDataValidation(string xml, string reference)
      {
         this.dataValidations.Add( new Worksheet.DataValidationEntry(this, xml, reference));
      }

      /// <summary>
      /// Drops entries whose range set is empty before counting, so the count attribute always
      /// equals the number of child elements written. When nothing remains the result is "", and
      /// WriteSheet appends that only when extra content is enabled.
      /// </summary>
      public string GetDataValidationsXml()
      {
         ItemList<Worksheet.DataValidationEntry> entries = new ItemList<Worksheet.DataValidationEntry>();
         for (int i = 0; i < this.dataValidations.o(); i++)
         {
            Worksheet.DataValidationEntry entry = (Worksheet.DataValidationEntry) this.dataValidations.T(i);
            if (entry.GetCellRanges().Count() > 0)
            {
               entries.Add(entry);
            }
         }
         TextBuffer output = new TextBuffer();
         int count = entries.GetCount();
         if (count > 0)
         {
            output.Append("<dataValidations count=\"" + count + "\">");
            for (int k = 0; k < count; k++)
            {
               output.Append(entries.Get(k).GetXml());
            }
            output.Append("</dataValidations>");
         }
         return output.ToString();
      }

      public bool IsDrawingAt(CellRange2 cell)
      {
         return this.drawing.HasAnchorAt(cell);
      }

      public bool IsExtraContentEnabled()
      {
         return this.extraContent;
      }

      /// <summary>
      /// Looks only at the cell's own format; row, column and workbook defaults are ignored. A
      /// missing format and the code "0" both yield "General". Any other code is turned into a
      /// format name by StyleSheetManager.GetCurrentElementValue.
      /// </summary>
      public string GetNumberFormat(CellRange2 cell)
      {
         string format = "General";
         CellFormat cellFormat = (CellFormat) this.cellFormats.GetValueAt(cell.firstRow, cell.firstColumn);
         if (cellFormat != null)
         {
            string code = cellFormat.GetNumberFormat();
            if (code.Equals("0"))
            {
               return format;
            }
            format = StyleSheetManager.GetCurrentElementValue(code);
         }
         return format;
      }

      public object GetRawValue(int row, int column)
      {
         return this.values.GetValueAt(row, column);
      }

      /// <summary>
      /// Expects the stored value to be a string, since it is cast directly. With
      /// emptyStringForBlank on, an empty cell gives "". With it off, an empty cell gives null.
      /// </summary>
      public string GetStringValue(CellRange2 cell)
      {
         string text = (string) this.values.GetValueAt(cell.firstRow, cell.firstColumn);
         if (this.emptyStringForBlank)
         {
            if (text != null)
            {
               return text;
            }
            return "";
         }
         return text;
      }

      public string GetCellText(CellRange2 cell)
      {
         string text = this.values.GetText(cell.firstRow, cell.firstColumn);
         if (this.emptyStringForBlank)
         {
            if (text != null)
            {
               return text;
            }
            return "";
         }
         return text;
      }

      /// <summary>
      /// Walks row indexes firstRow through firstRow+rowCount-1 and returns false at the first
      /// index for which values.IsColumnEmpty is false. A range covering rows 3 to 5 therefore
      /// checks indexes 3, 4 and 5.
      /// </summary>
      public bool AreAllCellsSet(CellRange2 range)
      {
         int end = range.GetRowCount() + range.firstRow;
         for (int i = range.firstRow; i < end; i++)
         {
            if (!this.values.IsColumnEmpty(i))
            {
               return false;
            }
         }
         return true;
      }

      public CellFormat2 GetColumnStyle(int column)
      {
         return this.rowColumnStore.GetColumnStyle(column);
      }

      public string GetCellData()
      {
         return this.values.GetUsedRange();
      }

      /// <summary>
      /// Starts from the used range of the type grid and then widens only the columns, using every
      /// column that has a ColumnInfo2 entry. For example, a used range B2:D5 with column entries
      /// at indexes 0 and 7 becomes A2:H5. Rows are not widened by row entries.
      /// </summary>
      public string GetDimension()
      {
         CellRange2 dimension = new CellRange2(0, 0);
         CellRange2.ParseReference(this.cellTypes.GetUsedRange(), dimension);
         int[] columnIndex = new int[1];
         Worksheet.RowColumnStore.ColumnInfo2[] columnInfo = new Worksheet.RowColumnStore.ColumnInfo2[1];
         // The scan cursor is shared by all store scans, so it must be reset to 0 before this loop
         // starts.
         this.rowColumnStore.SetScanCursor(0);
         while (this.rowColumnStore.TryGetNext(columnIndex, columnInfo, 1))
         {
            if (columnIndex[0] < dimension.firstColumn)
            {
               dimension.firstColumn = columnIndex[0];
            }
            if (columnIndex[0] <= dimension.lastColumn)
            {
               continue;
            }
            dimension.lastColumn = columnIndex[0];
         }
         return dimension.ToReference();
      }

      /// <summary>
      /// Visits the stored cells of one row across columns 0..16383 and keeps the largest column
      /// index. An empty row and a row whose only value is in column 0 both return 0.
      /// </summary>
      public int GetLastColumnInRow(int row)
      {
         int[] rowIndex = new int[1];
         int[] columnIndex = new int[1];
         object[] cellValue = new object[1];
         int last = 0;
         this.values.ResetIteratorTo( new CellRange2(row, 0, row, 16383));
         while (this.values.NextCell(rowIndex, columnIndex, cellValue))
         {
            if (columnIndex[0] > last)
            {
               last = columnIndex[0];
            }
         }
         return last;
      }

      /// <summary>
      /// Same scan as GetLastColumnInRow, run down one column across rows 0..1048575. It returns 0
      /// when the column holds nothing below row 0.
      /// </summary>
      public int GetLastRowInColumn(int column)
      {
         int[] rowIndex = new int[1];
         int[] columnIndex = new int[1];
         object[] cellValue = new object[1];
         int last = 0;
         this.values.ResetIteratorTo( new CellRange2(0, column, 1048575, column));
         while (this.values.NextCell(rowIndex, columnIndex, cellValue))
         {
            if (rowIndex[0] > last)
            {
               last = rowIndex[0];
            }
         }
         return last;
      }

      public void SetSheetName(string name)
      {
         this.sheetName = name;
      }

      public void SetCodeName(string name)
      {
         this.codeName = name;
      }

      public void SetVisible(bool value)
      {
         this.visible = value;
      }

      public void SetEmptyStringForBlank(bool value)
      {
         this.emptyStringForBlank = value;
      }

      /// <summary>
      /// Accepts 0..1048575 inclusive and throws EngineException code 503 otherwise. The new limit
      /// is applied to every grid, and the row store drops its row entries and row tags from index
      /// count upward. For example, SetRowCount(100) discards stored settings for rows 100 and
      /// later.
      /// </summary>
      public void SetRowCount(int count)
      {
         if ((count < 0) || (count > 1048575))
         {
            throw  new EngineException((short) 503, "Invalid row count. Valid values are 1-" + 1048575 + ".");
         }
         this.values.SetMaxRows(count);
         this.cellFormats.SetMaxRows(count);
         this.rowColumnStore.RemoveRowsFrom(count);
         this.cellTypes.SetMaxRows(count);
         this.cellStyles.SetMaxRows(count);
      }

      /// <summary>
      /// Accepts 0..16383 inclusive and throws EngineException code 504 otherwise. The limit is
      /// applied to every grid, and the column store drops column entries and tags from index count
      /// upward.
      /// </summary>
      public void SetColumnCount(int count)
      {
         if ((count < 0) || (count > 16383))
         {
            throw  new EngineException((short) 504, "Invalid column count. Valid values are 1-" + 16383 + ".");
         }
         this.values.SetMaxColumns(count);
         this.cellFormats.SetMaxColumns(count);
         this.rowColumnStore.RemoveColumnsFrom(count);
         this.cellTypes.SetMaxColumns(count);
         this.cellStyles.SetMaxColumns(count);
      }

      /// <summary>
      /// Writes the same value to every addressed cell through SetCellValue and passes each cell to
      /// engine.ClearCell with that value. Merged areas receive the value only at their top-left
      /// cell, through the contained-ranges pass.
      /// </summary>
      public void SetRangeValue(CellRange2 range, string value)
      {
         if (range.IsSingleCell())
         {
            this.SetCellValue(range.firstRow, range.firstColumn, value);
            this.engine.ClearCell(this.sheetIndex, range.firstRow, range.firstColumn, value);
         }
         else if (range.kind == 0)
         {
            // First, each merged range that GetContainedRanges reports inside the target gets the
            // value at its anchor cell.
            MessageList containedRanges = this.mergedRanges.GetContainedRanges(range);
            for (int j = 0; j < containedRanges.o(); j++)
            {
               CellRange2 merged = (CellRange2) containedRanges.T(j);
               this.SetCellValue(merged.firstRow, merged.firstColumn, value);
               this.engine.ClearCell(this.sheetIndex, merged.firstRow, merged.firstColumn, value);
            }
            // Then every cell of each part returned by SplitIntoGrid is written individually.
            MessageList parts = this.mergedRanges.SplitIntoGrid(range);
            for (int k = 0; k < parts.o(); k++)
            {
               CellRange2 part = (CellRange2) parts.T(k);
               for (int row = part.firstRow; row <= part.lastRow; row++)
               {
                  for (int column = part.firstColumn; column <= part.lastColumn; column++)
                  {
                     this.SetCellValue(row, column, value);
                     this.engine.ClearCell(this.sheetIndex, row, column, value);
                  }
               }
            }
         }
         else
         {
            // Starts as an empty list. For kind 3 (whole-sheet) ranges neither subtraction runs,
            // so only the anchors of merged ranges receive the value.
            MessageList remaining = new MessageList();
            if (range.kind == 1)
            {
               // Whole-column ranges (kind 1) use SubtractRanges, and whole-row ranges (kind 2)
               // use SubtractRangesByColumn. Each remaining range is then split and filled cell by
               // cell.
               remaining = this.mergedRanges.SubtractRanges(range);
            }
            if (range.kind == 2)
            {
               remaining = this.mergedRanges.SubtractRangesByColumn(range);
            }
            MessageList containedRanges = this.mergedRanges.GetContainedRanges(range);
            for (int m = 0; m < containedRanges.o(); m++)
            {
               CellRange2 merged = (CellRange2) containedRanges.T(m);
               this.SetCellValue(merged.firstRow, merged.firstColumn, value);
               this.engine.ClearCell(this.sheetIndex, merged.firstRow, merged.firstColumn, value);
            }
            for (int n = 0; n < remaining.o(); n++)
            {
               CellRange2 remainingRange = (CellRange2) remaining.T(n);
               MessageList parts = this.mergedRanges.SplitIntoGrid(remainingRange);
               for (int p = 0; p < parts.o(); p++)
               {
                  CellRange2 part = (CellRange2) parts.T(p);
                  for (int row = part.firstRow; row <= part.lastRow; row++)
                  {
                     for (int column = part.firstColumn; column <= part.lastColumn; column++)
                     {
                        this.SetCellValue(row, column, value);
                        this.engine.ClearCell(this.sheetIndex, row, column, value);
                     }
                  }
               }
            }
         }
      }

      /// <summary>
      /// Stores one value after working out the cell's type. A number format on the cell may first
      /// force type 1. Without its own type, the cell resolves the type from the row tag, then the
      /// column tag, then 0, and records it. The value is then converted according to that type.
      /// Because the type is recorded here, the cell will be written by BuildSheetData.
      /// </summary>
      public void SetCellValue(int row, int column, object value)
      {
         // Uses the effective format (cell, then row, column, workbook default, then
         // CellFormat.DefaultStyle), so a value typed into a styled column can become type 1.
         // Codes "" and "0" leave the type alone, as do codes whose mapped name is "General" or
         // "Text".
         string numberFormat = this.GetEffectiveFormat(row, column).GetNumberFormat();
         if ((numberFormat.Length > 0) && (!numberFormat.Equals("0")))
         {
            string formatName = StyleSheetManager.GetCurrentElementValue(numberFormat);
            if ((!formatName.Equals("General")) && (!formatName.Equals("Text")))
            {
               this.cellTypes.SetCell(row, column,  1);
            }
         }
         // The inherited flag is raised only when the cell had no own entry. A type found through
         // a row or column tag, or the fallback 0, is then written onto the cell so that later
         // lookups and BuildSheetData see it directly.
         bool inherited = false;
         object type = this.cellTypes.GetValueAt(row, column);
         if (type == null)
         {
            inherited = true;
            type = this.rowColumnStore.GetRowTag(row);
         }
         if (type == null)
         {
            type = this.rowColumnStore.GetColumnTag(column);
         }
         if (type == null)
         {
            type =  0;
         }
         if (inherited)
         {
            this.cellTypes.SetCell(row, column, type);
         }
         int cellType = (int) type;
         string text = null;
         // Values must be a string or an RtfDocument. For an RtfDocument only its text field is
         // used for type 1 and type 2 conversion. The whole document is stored when the cell is of
         // any other type.
         if (value is RtfDocument)
         {
            text = ((RtfDocument) value).text;
         }
         else
         {
            text = (string) value;
         }
         // Type 1 values go through StoreNumber. Depending on the text, that can keep the text,
         // store a date serial, or fall back to type 0.
         if (cellType ==  1)
         {
            this.StoreNumber(text, row, column);
            return;
         }
         // Type 2 values are reduced to "0" or "1". The text "0" or "false" in any letter case
         // gives "0", and anything else, such as "TRUE", "no" or "5", gives "1".
         if (cellType ==  2)
         {
            if ((text.Equals("0")) || (StringHelper.EqualsIgnoreCase(text, "false")))
            {
               this.values.SetCell(row, column, "0");
               return;
            }
            this.values.SetCell(row, column, "1");
         }
         else
         {
            this.values.SetCell(row, column, value);
         }
      }

      /// <summary>
      /// Sets a type on a range. Plain ranges (kind 0) go through SetCellType cell by cell, which
      /// converts existing values. Whole-column and whole-row ranges set tags in the row/column
      /// store and overwrite only the type entries that already exist inside the parts left after
      /// subtracting merged ranges.
      /// </summary>
      public void SetRangeType(CellRange2 range, int type)
      {
         if (range.kind == 0)
         {
            for (int row = range.firstRow; row <= range.lastRow; row++)
            {
               for (int column = range.firstColumn; column <= range.lastColumn; column++)
               {
                  this.SetCellType(row, column, type);
               }
            }
            return;
         }
         if (range.kind == 1)
         {
            MessageList remaining = this.mergedRanges.SubtractRanges(range);
            // The column tags cover every row, including rows not stored yet, because GetCellType
            // falls back to them.
            this.rowColumnStore.SetColumnTags(range.firstColumn, range.GetColumnCount(), type);
            for (int k = 0; k < remaining.o(); k++)
            {
               CellRange2 part = (CellRange2) remaining.T(k);
               // FillRange changes only cells the type grid returns for the part. Cells without an
               // entry keep resolving through the tags.
               this.FillRange(part, this.cellTypes,  type);
               int[] rowIndex = new int[1];
               object[] rowTag = new object[1];
               // A row tag is checked before a column tag in GetCellType, so rows that carry their
               // own tag would hide the new column type. The scan over row tags (source 2) from
               // part.firstRow writes explicit cell types across the part's columns for each
               // tagged row up to part.lastRow.
               this.rowColumnStore.SetScanCursor(part.firstRow);
               while (this.rowColumnStore.TryGetNext(rowIndex, rowTag,  2))
               {
                  if (rowIndex[0] <= part.lastRow)
                  {
                     for (int column = part.firstColumn; column <= part.lastColumn; column++)
                     {
                        this.cellTypes.SetCell(rowIndex[0], column, type);
                     }
                  }
                  if (rowIndex[0] > part.lastRow)
                  {
                     break;
                  }
               }
            }
         }
         else if (range.kind == 2)
         {
            // For whole rows the row tags themselves take priority in lookups, so no extra scan
            // over column tags is needed. Only the existing cell entries in each remaining part
            // are overwritten.
            MessageList remaining = this.mergedRanges.SubtractRangesByColumn(range);
            this.rowColumnStore.SetRowTags(range.firstRow, range.GetRowCount(), type);
            for (int j = 0; j < remaining.o(); j++)
            {
               CellRange2 part = (CellRange2) remaining.T(j);
               this.FillRange(part, this.cellTypes,  type);
            }
         }
      }

      /// <summary>
      /// Records the type first, then converts a value already in the cell. For type 1 the text
      /// goes through StoreNumber, and for type 2 "0" or any case of "false" becomes "0" and other
      /// text becomes "1". Other types leave the stored value as it is. The stored value is read as
      /// a string.
      /// </summary>
      public void SetCellType(int row, int column, int type)
      {
         this.cellTypes.SetCell(row, column, type);
         if ((type ==  1) || (type ==  2))
         {
            string text = (string) this.values.GetValueAt(row, column);
            if (text != null)
            {
               if (type ==  1)
               {
                  this.StoreNumber(text, row, column);
               }
               if (type ==  2)
               {
                  if ((text.Equals("0")) || (StringHelper.EqualsIgnoreCase(text, "false")))
                  {
                     this.values.SetCell(row, column, "0");
                  }
                  else
                  {
                     this.values.SetCell(row, column, "1");
                  }
               }
            }
         }
      }

      /// <summary>
      /// Splits the CellFormat2 into its properties and its style record and stores them in the two
      /// cell grids. ApplyDefaultCellType then makes sure the cell has a type entry, so a styled
      /// but empty cell is still written by BuildSheetData.
      /// </summary>
      public void SetCellStyle(int row, int column, CellFormat2 style)
      {
         this.cellFormats.SetCell(row, column, style.GetProperties());
         this.cellStyles.SetCell(row, column, style.GetStyleRecord());
         this.ApplyDefaultCellType(row, column);
      }

      /// <summary>
      /// After the store records the height, column 0 of each row gets a type entry if it lacks
      /// one. BuildSheetData opens rows only for cells in the type grid, so without that entry a
      /// row with only a height would not appear in sheetData.
      /// </summary>
      public void SetRowHeight(int row, int count, double height, bool customHeight, bool hidden)
      {
         this.rowColumnStore.SetRowHeights(row, count, height, customHeight, hidden);
         for (int i = 0; i < count; i++)
         {
            this.ApplyDefaultCellType(row + i, 0);
         }
      }

      /// <summary>
      /// Stores a row-level style (format plus color record) for one row and ensures a type entry
      /// at column 0, so that the row element is emitted with its s and customFormat attributes.
      /// The XML handler calls this for rows marked customFormat.
      /// </summary>
      public void DeleteColumnRange(int row, CellFormat2 style)
      {
         this.rowColumnStore.SetRowStyleInfo(row, style);
         this.ApplyDefaultCellType(row, 0);
      }

      /// <summary>
      /// Touches only the column store. Columns are written by BuildColumnsXml from that store, so
      /// no type entry is needed.
      /// </summary>
      public void SetColumnWidth(int column, int count, double width, bool customWidth, bool hidden)
      {
         this.rowColumnStore.SetColumnWidths(column, count, width, customWidth, hidden);
      }

      public void SetColumnStyle(int column, CellFormat2 style)
      {
         this.rowColumnStore.SetColumnStyleInfo(column, style);
      }

      /// <summary>
      /// Row and column are packed into a single key with PackIntPair. HasComment, GetCommentText
      /// and RemoveComment use the same packing to find the comment again.
      /// </summary>
      public void SetCommentAnchor(int row, int column, VmlDrawingReader.NoteShape shape)
      {
         this.comments.SetCommentAnchor(SpreadsheetHelpers.PackIntPair(row, column), shape);
      }

      public void SetExtraContent(bool value)
      {
         this.extraContent = value;
      }

      /// <summary>
      /// Returns null only when both cell-level parts are missing. Otherwise one of the two parts
      /// passed to CellFormat2 may be null. Row and column styles are not consulted.
      /// </summary>
      public CellFormat2 GetCellStyle(int row, int column)
      {
         CellFormat format = (CellFormat) this.cellFormats.GetValueAt(row, column);
         StyleRecord style = (StyleRecord) this.cellStyles.GetValueAt(row, column);
         if ((format == null) && (style == null))
         {
            return null;
         }
         return  new CellFormat2(format, style);
      }

      /// <summary>
      /// Shifts the cell grids, row/column store and comments first. When the workbook keeps its
      /// calc chain and there is a column to the left, it then copies formats, widths and
      /// compatible styles into the new columns. Finally it moves merged ranges and the frozen
      /// pane.
      /// </summary>
      public void InsertColumns(int column, int count)
      {
         this.values.ShiftRowsInColumns(column, count);
         this.cellFormats.ShiftRowsInColumns(column, count);
         this.rowColumnStore.ClearColumnRange(column, count);
         this.cellTypes.ShiftRowsInColumns(column, count);
         this.cellStyles.ShiftRowsInColumns(column, count);
         this.comments.InsertColumns(column, count);
         // Column 0 has no left neighbour to copy from, so all inheritance is skipped there.
         if ((column > 0) && (this.workbook.IsCalcChainKept()))
         {
            int[] rowIndex = new int[1];
            int[] columnIndex = new int[1];
            object[] cellValue = new object[1];
            // Visits each stored format in the column just left of the insertion point and clones
            // it into every new column for that row. ApplyDefaultCellType is called so the copied
            // formats are written out.
            this.cellFormats.ResetIteratorTo( new CellRange2(0, column - 1, 1048575, column - 1));
            while (this.cellFormats.NextCell(rowIndex, columnIndex, cellValue))
            {
               CellFormat format = (CellFormat) cellValue[0];
               if (format != null)
               {
                  for (int i = 0; i < count; i++)
                  {
                     this.cellFormats.SetCell(rowIndex[0], column + i, format.Clone());
                     this.ApplyDefaultCellType(rowIndex[0], column + i);
                  }
               }
            }
            this.cellStyles.ResetIteratorTo( new CellRange2(0, column - 1, 1048575, column - 1));
            while (this.cellStyles.NextCell(rowIndex, columnIndex, cellValue))
            {
               StyleRecord leftStyle = (StyleRecord) cellValue[0];
               // The shift has already run, so column+count now holds the cell that used to sit at
               // column, the right neighbour of the inserted block. A style is copied only when
               // both neighbours have one, and MergeBorders keeps from the left style only the
               // property pairs that match the right.
               StyleRecord rightStyle = (StyleRecord) this.cellStyles.GetValueAt(rowIndex[0], column + count);
               if ((leftStyle != null) && (rightStyle != null))
               {
                  StyleRecord mergedStyle = this.MergeBorders(rightStyle, leftStyle);
                  for (int i = 0; i < count; i++)
                  {
                     this.cellStyles.SetCell(rowIndex[0], column + i, mergedStyle.Clone());
                     this.ApplyDefaultCellType(rowIndex[0], column + i);
                  }
               }
            }
            StyleRecord leftColor = this.rowColumnStore.GetColumnColor(column - 1);
            StyleRecord rightColor = this.rowColumnStore.GetColumnColor(column + count);
            if ((leftColor != null) && (rightColor != null))
            {
               // For column-level color records the arguments are the other way round. The merged
               // record starts from the right column's record and keeps the pairs that match the
               // left.
               StyleRecord mergedColor = this.MergeBorders(leftColor, rightColor);
               for (int i = 0; i < count; i++)
               {
                  this.rowColumnStore.SetColumnColor(column + i, mergedColor.Clone());
               }
            }
            CellFormat columnFormat = this.rowColumnStore.GetColumnFormat(column - 1);
            if (columnFormat != null)
            {
               for (int i = 0; i < count; i++)
               {
                  this.rowColumnStore.SetColumnFormat(column + i, columnFormat.Clone());
               }
            }
            // Width, custom flag and hidden flag are copied from the left column's info to all new
            // columns.
            Worksheet.RowColumnStore.ColumnInfo2 columnInfo = this.rowColumnStore.GetColumnInfo(column - 1);
            if (columnInfo != null)
            {
               this.rowColumnStore.SetColumnWidths(column, count, columnInfo.width, columnInfo.customWidth, columnInfo.hidden);
            }
         }
         // Merges at or right of the insertion point move right by count. A merge that the
         // insertion point falls strictly inside grows at its end. For example, a merge over
         // columns 1..3 with 2 columns inserted at column 2 becomes 1..5.
         for (int i = 0; i < this.mergedRanges.Count(); i++)
         {
            CellRange2 merged = this.mergedRanges.GetRange(i);
            if (column <= merged.firstColumn)
            {
               merged.firstColumn += count;
               merged.lastColumn += count;
            }
            else if ((column > merged.firstColumn) && (column <= merged.lastColumn))
            {
               merged.lastColumn += count;
            }
         }
         // The pane moves only when its column lies right of the insertion point, and it is
         // clamped to the last column. For example, a pane at column 2 with 3 columns inserted at
         // column 1 moves to column 5.
         if ((!CellRange2.Empty.Equals(this.frozenPane)) && (this.frozenPane.firstColumn > column))
         {
            if (this.frozenPane.firstColumn + count >= this.GetMaxColumn())
            {
               this.frozenPane.firstColumn = (this.frozenPane.lastColumn = this.GetMaxColumn() - 1);
            }
            else
            {
               this.frozenPane.firstColumn = (this.frozenPane.lastColumn = this.frozenPane.firstColumn + count);
            }
         }
      }

      /// <summary>
      /// Row counterpart of InsertColumns. The grids, row store and comments shift first. With the
      /// calc chain kept and a row above, formats are copied from row-1, styles are merged with the
      /// row now at row+count, and the row's color, format and height are inherited. Merges and the
      /// frozen pane move afterwards.
      /// </summary>
      public void InsertRows(int row, int count)
      {
         this.values.ShiftColumnsInRows(row, count);
         this.cellFormats.ShiftColumnsInRows(row, count);
         this.rowColumnStore.ClearRowRange(row, count);
         this.cellTypes.ShiftColumnsInRows(row, count);
         this.cellStyles.ShiftColumnsInRows(row, count);
         this.comments.InsertRows(row, count);
         if ((row > 0) && (this.workbook.IsCalcChainKept()))
         {
            int[] rowIndex = new int[1];
            int[] columnIndex = new int[1];
            object[] cellValue = new object[1];
            this.cellFormats.ResetIteratorTo( new CellRange2(row - 1, 0, row - 1, 16383));
            while (this.cellFormats.NextCell(rowIndex, columnIndex, cellValue))
            {
               CellFormat format = (CellFormat) cellValue[0];
               if (format != null)
               {
                  for (int i = 0; i < count; i++)
                  {
                     this.cellFormats.SetCell(row + i, columnIndex[0], format.Clone());
                     this.ApplyDefaultCellType(row + i, columnIndex[0]);
                  }
               }
            }
            this.cellStyles.ResetIteratorTo( new CellRange2(row - 1, 0, row - 1, 16383));
            while (this.cellStyles.NextCell(rowIndex, columnIndex, cellValue))
            {
               StyleRecord aboveStyle = (StyleRecord) cellValue[0];
               // After the shift, row+count holds the row that used to be at row, which is the row
               // below the inserted block.
               StyleRecord belowStyle = (StyleRecord) this.cellStyles.GetValueAt(row + count, columnIndex[0]);
               if ((aboveStyle != null) && (belowStyle != null))
               {
                  StyleRecord mergedStyle = this.MergeBorders(belowStyle, aboveStyle);
                  for (int i = 0; i < count; i++)
                  {
                     this.cellStyles.SetCell(row + i, columnIndex[0], mergedStyle);
                     this.ApplyDefaultCellType(row + i, columnIndex[0]);
                  }
               }
            }
            StyleRecord aboveColor = this.rowColumnStore.GetRowColor(row - 1);
            StyleRecord belowColor = this.rowColumnStore.GetRowColor(row + count);
            if ((aboveColor != null) && (belowColor != null))
            {
               StyleRecord mergedColor = this.MergeBorders(aboveColor, belowColor);
               for (int i = 0; i < count; i++)
               {
                  this.rowColumnStore.SetRowColor(row + i, mergedColor.Clone());
               }
            }
            CellFormat rowFormat = this.rowColumnStore.GetRowFormat(row - 1);
            if (rowFormat != null)
            {
               for (int i = 0; i < count; i++)
               {
                  this.rowColumnStore.SetRowFormat(row + i, rowFormat.Clone());
               }
            }
            Worksheet.RowColumnStore.RowInfo rowInfo = this.rowColumnStore.GetRowInfo(row - 1);
            if (rowInfo != null)
            {
               this.rowColumnStore.SetRowHeights(row, count, rowInfo.height, rowInfo.customHeight, rowInfo.hidden);
            }
         }
         // Merges at or below the insertion row move down by count. A merge that the insertion row
         // falls strictly inside grows at its bottom. For example, a merge over rows 4..6 with one
         // row inserted at row 5 becomes 4..7.
         for (int i = 0; i < this.mergedRanges.Count(); i++)
         {
            CellRange2 merged = this.mergedRanges.GetRange(i);
            if (row <= merged.firstRow)
            {
               merged.firstRow += count;
               merged.lastRow += count;
            }
            else if ((row > merged.firstRow) && (row <= merged.lastRow))
            {
               merged.lastRow += count;
            }
         }
         // For example, a pane at row 3 with 2 rows inserted at row 0 moves to row 5. When the
         // move would reach GetMaxRow, the pane is clamped to the last row.
         if ((!CellRange2.Empty.Equals(this.frozenPane)) && (this.frozenPane.firstRow > row))
         {
            if (this.frozenPane.firstRow + count >= this.GetMaxRow())
            {
               this.frozenPane.firstRow = (this.frozenPane.lastRow = this.GetMaxRow() - 1);
            }
            else
            {
               this.frozenPane.firstRow = (this.frozenPane.lastRow = this.frozenPane.firstRow + count);
            }
         }
      }

      /// <summary>
      /// Removes the columns from every grid, the column store and the comments. It then fixes
      /// merged ranges against a whole-column range covering the removed columns, and pulls the
      /// frozen pane left.
      /// </summary>
      public void RemoveColumns(int column, int count)
      {
         this.values.RemoveColumnsAt(column, count);
         this.cellFormats.RemoveColumnsAt(column, count);
         this.rowColumnStore.DeleteColumnRange(column, count);
         this.cellTypes.RemoveColumnsAt(column, count);
         this.cellStyles.RemoveColumnsAt(column, count);
         this.comments.DeleteColumns(column, count);
         // The fifth argument marks the removed block as a whole-column range (kind 1) spanning
         // rows 0 through GetMaxRow.
         CellRange2 removed = new CellRange2(0, column, this.GetMaxRow(), column + count - 1,  1);
         for (int i = 0; i < this.mergedRanges.Count(); i++)
         {
            CellRange2 merged = this.mergedRanges.GetRange(i);
            // A merge lying inside the removed block is dropped. The index steps back so that the
            // range moved into slot i is not skipped.
            if (RangeSet.Contains(removed, merged))
            {
               this.mergedRanges.Remove(merged);
               i--;
            }
            else if (removed.lastColumn < merged.firstColumn)
            {
               // A merge wholly right of the removed block slides left by count. For example, a
               // merge over columns 6..8 becomes 3..5 when columns 2..4 are removed.
               merged.firstColumn -= count;
               merged.lastColumn -= count;
            }
            else if ((removed.lastColumn >= merged.firstColumn) && (removed.lastColumn <= merged.lastColumn))
            {
               // When the removed block ends inside the merge, the end moves left by count and the
               // start is pulled back to the first removed column if needed. For example, a merge
               // over 2..5 loses columns 1..3 and becomes 1..2.
               merged.lastColumn -= count;
               merged.firstColumn = (column < merged.firstColumn ? column : merged.firstColumn);
            }
            else if ((removed.firstColumn >= merged.firstColumn) && (removed.firstColumn <= merged.lastColumn))
            {
               // When the removed block starts inside the merge, the merge keeps its start. The
               // end is cut to removed.firstColumn if the block reaches past the merge, and
               // otherwise moves left by count.
               merged.lastColumn = (removed.lastColumn > merged.lastColumn ? removed.firstColumn : merged.lastColumn - count);
            }
         }
         // For example, a pane at column 3 with column 0 removed moves to column 2. When the
         // subtraction would reach 0 or below, the pane is set to column 1, because only panes
         // right of column are handled here.
         if ((!CellRange2.Empty.Equals(this.frozenPane)) && (this.frozenPane.firstColumn > column))
         {
            if (this.frozenPane.firstColumn - count <= 0)
            {
               this.frozenPane.firstColumn = (this.frozenPane.lastColumn = (this.frozenPane.firstColumn == 0 ?  0 :  1));
            }
            else
            {
               this.frozenPane.firstColumn = (this.frozenPane.lastColumn = this.frozenPane.firstColumn - count);
            }
         }
      }

      /// <summary>
      /// Row counterpart of RemoveColumns. It uses a whole-row range (kind 2) covering rows
      /// row..row+count-1 and the same four cases for merged ranges, then pulls the frozen pane up.
      /// </summary>
      public void RemoveRows(int row, int count)
      {
         this.values.RemoveRowsAt(row, count);
         this.cellFormats.RemoveRowsAt(row, count);
         this.rowColumnStore.DeleteRowRange(row, count);
         this.cellTypes.RemoveRowsAt(row, count);
         this.cellStyles.RemoveRowsAt(row, count);
         this.comments.DeleteRows(row, count);
         CellRange2 removed = new CellRange2(row, 0, row + count - 1, this.GetMaxColumn(),  2);
         for (int i = 0; i < this.mergedRanges.Count(); i++)
         {
            CellRange2 merged = this.mergedRanges.GetRange(i);
            // The index steps back after a removal so that the next range is not skipped.
            if (RangeSet.Contains(removed, merged))
            {
               this.mergedRanges.Remove(merged);
               i--;
            }
            else if (removed.lastRow < merged.firstRow)
            {
               merged.firstRow -= count;
               merged.lastRow -= count;
            }
            else if ((removed.lastRow >= merged.firstRow) && (removed.lastRow <= merged.lastRow))
            {
               merged.lastRow -= count;
               merged.firstRow = (row < merged.firstRow ? row : merged.firstRow);
            }
            else if ((removed.firstRow >= merged.firstRow) && (removed.firstRow <= merged.lastRow))
            {
               merged.lastRow = (removed.lastRow > merged.lastRow ? removed.firstRow : merged.lastRow - count);
            }
         }
         if ((!CellRange2.Empty.Equals(this.frozenPane)) && (this.frozenPane.firstRow > row))
         {
            if (this.frozenPane.firstRow - count <= 0)
            {
               this.frozenPane.firstRow = (this.frozenPane.lastRow = (this.frozenPane.firstRow == 0 ?  0 :  1));
            }
            else
            {
               this.frozenPane.firstRow = (this.frozenPane.lastRow = this.frozenPane.firstRow - count);
            }
         }
      }

      /// <summary>
      /// The handler reads the sheet XML from the reader and fills the grids through its callbacks.
      /// The sheet counts as loaded only after Initialize returns.
      /// </summary>
      public void ReadSheet(LineReaderBase reader)
      {
         this.xmlHandler.Initialize(reader);
         this.loaded = true;
      }

      public void WriteSheetXml(TextBuffer output, bool preserveLayout)
      {
         this.xmlHandler.WriteSheet(output, preserveLayout);
      }

      /// <summary>
      /// Reads the sheet's relationships part first, because every other part path is taken from a
      /// relationship target. Each target keeps only its file name from the last slash on, which is
      /// then placed under a fixed package folder. Parts missing from the package are skipped.
      /// </summary>
      public void LoadParts(ZipArchiveWriter package, string relationshipsPath)
      {
         if (package.ContainsEntry(relationshipsPath))
         {
            this.relationships.Initialize(package.CreateEntryWriter(relationshipsPath));
         }
         // Relationship type 4 is treated as the comments part. A target such as
         // "../comments1.xml" becomes "xl/comments1.xml".
         string commentsPath = this.relationships.GetTargetByType( 4);
         if (!AttributeMatcher.IsNullOrEmpty(commentsPath))
         {
            commentsPath = "xl" + StringHelper.Substring(commentsPath, commentsPath.LastIndexOf("/"));
            if (package.ContainsEntry(commentsPath))
            {
               this.comments.Initialize(package.CreateEntryWriter(commentsPath));
            }
         }
         // Type 6 targets are looked up under xl/drawings and fed to the VML reader.
         string vmlPath = this.relationships.GetTargetByType( 6);
         if (!AttributeMatcher.IsNullOrEmpty(vmlPath))
         {
            vmlPath = "xl/drawings" + StringHelper.Substring(vmlPath, vmlPath.LastIndexOf("/"));
            if (package.ContainsEntry(vmlPath))
            {
               this.vmlDrawing.Initialize(package.CreateEntryWriter(vmlPath));
            }
         }
         // Type 7 targets are read as raw bytes into printerSettings. A failure while copying the
         // bytes is rethrown as an EngineException.
         string printerPath = this.relationships.GetTargetByType( 7);
         if (!AttributeMatcher.IsNullOrEmpty(printerPath))
         {
            printerPath = "xl/printerSettings" + StringHelper.Substring(printerPath, printerPath.LastIndexOf("/"));
            if (package.ContainsEntry(printerPath))
            {
               StreamPartWriter partReader = new StreamPartWriter(package.CreateEntryWriter(printerPath).Session);
               partReader.Open(printerPath);
               partReader.ReadNext();
               try
               {
                  this.printerSettings.AppendBytes(partReader.GetBytes());
               }
               catch (Exception ex)
               {
                  throw  new EngineException(ex);
               }
               partReader.Close();
            }
         }
         // Type 8 is the drawing part. Its own relationships file is derived from the file name,
         // so a drawing named drawing1.xml leads to "xl/drawings/_rels/drawing1.xml.rels", which
         // the drawing writer loads when present.
         string drawingPath = this.relationships.GetTargetByType( 8);
         if (!AttributeMatcher.IsNullOrEmpty(drawingPath))
         {
            drawingPath = "xl/drawings" + StringHelper.Substring(drawingPath, drawingPath.LastIndexOf("/"));
            if (package.ContainsEntry(drawingPath))
            {
               this.drawing.Initialize(package.CreateEntryWriter(drawingPath));
            }
            string drawingRelsPath = "xl/drawings/_rels/" + StringHelper.Substring(drawingPath, drawingPath.LastIndexOf("/") + 1) + ".rels";
            if (package.ContainsEntry(drawingRelsPath))
            {
               this.drawing.LoadPackageParts(package, drawingRelsPath);
            }
         }
         // Every type 5 target found in the package is registered as a table under its xl/tables
         // path.
         MessageList tableTargets = this.relationships.GetTargetsByType( 5);
         if (tableTargets.o() > 0)
         {
            int tableCount = tableTargets.o();
            for (int i = 0; i < tableCount; i++)
            {
               string tablePath = (string) tableTargets.T(i);
               tablePath = "xl/tables" + StringHelper.Substring(tablePath, tablePath.LastIndexOf("/"));
               if (package.ContainsEntry(tablePath))
               {
                  this.tables.AddTable(tablePath, package.CreateEntryWriter(tablePath));
               }
            }
         }
         // Each type 12 target becomes a StyleSlotPair holding the pivot table part as primary and
         // its relationships file as secondary. The pair is kept even when neither part exists in
         // the package, so SaveRelationships still writes entries for it.
         MessageList pivotTargets = this.relationships.GetTargetsByType( 12);
         int pivotCount = pivotTargets.o();
         for (int i = 0; i < pivotCount; i++)
         {
            StyleSlotPair pivotTable = new StyleSlotPair();
            string fileName = (string) pivotTargets.T(i);
            fileName = StringHelper.Substring(fileName, fileName.LastIndexOf("/") + 1);
            pivotTable.SetPrimaryName(fileName);
            if (package.ContainsEntry("xl/pivotTables/" + fileName))
            {
               pivotTable.Primary.Accept(package.CreateEntryWriter("xl/pivotTables/" + fileName));
            }
            string relsName = fileName + ".rels";
            pivotTable.SetSecondaryName(relsName);
            if (package.ContainsEntry("xl/pivotTables/_rels/" + relsName))
            {
               pivotTable.Secondary.Accept(package.CreateEntryWriter("xl/pivotTables/_rels/" + relsName));
            }
            this.pivotTables.Add(pivotTable);
         }
      }

      /// <summary>
      /// The frozen pane's row, or 0 when there is no pane.
      /// </summary>
      public int GetSelectedRow()
      {
         if (this.frozenPane.Equals(CellRange2.Empty))
         {
            return 0;
         }
         return this.frozenPane.firstRow;
      }

      public int GetSelectedColumn()
      {
         if (this.frozenPane.Equals(CellRange2.Empty))
         {
            return 0;
         }
         return this.frozenPane.firstColumn;
      }

      /// <summary>
      /// Replaces the target's printer-settings bytes with a copy of this sheet's bytes, then
      /// copies the page setup attributes, grid-line flag, worksheet start tag and recorded
      /// elements through CopyStateTo. Cell data is not copied here.
      /// </summary>
      public void CopySheetTo(Worksheet target)
      {
         target.printerSettings.Reset();
         try
         {
            target.printerSettings.AppendBytes(this.printerSettings.ToArray());
         }
         catch (Exception ex)
         {
            throw  new EngineException(ex);
         }
         this.xmlHandler.CopyStateTo(target.xmlHandler);
      }

      public void CopyDrawingRange(Worksheet source, CellRange2 from, CellRange2 to)
      {
         this.drawing.CopyAnchor(source.drawing, from, to);
      }

      /// <summary>
      /// Passes both ranges to RangeSet.NormalizeInto for this sheet's merged set.
      /// </summary>
      public void RemapMergedRange(CellRange2 from, CellRange2 to)
      {
         this.mergedRanges.NormalizeInto(from, to);
      }

      public void ClearMergedRanges()
      {
         this.mergedRanges.Refresh();
      }

      public bool HasComment(CellRange2 cell)
      {
         return this.comments.HasComment(SpreadsheetHelpers.PackIntPair(cell.firstRow, cell.firstColumn));
      }

      public string GetCommentText(CellRange2 cell)
      {
         return this.comments.GetCommentText(SpreadsheetHelpers.PackIntPair(cell.firstRow, cell.firstColumn));
      }

      public void RemoveComment(CellRange2 cell)
      {
         this.comments.RemoveComment(SpreadsheetHelpers.PackIntPair(cell.firstRow, cell.firstColumn));
      }

      /// <summary>
      /// SaveRelationships and WriteSheet both treat a value above 0 from the comments part as
      /// "comments present".
      /// </summary>
      public int GetCommentCount()
      {
         return this.comments.GetCurrentText();
      }

      public int GetDrawingCount()
      {
         return this.drawing.ChartCount();
      }

      public bool HasDrawing()
      {
         return this.drawing.HasContent();
      }

      public ChartPart GetDrawing(int index)
      {
         return this.drawing.GetChart(index);
      }

      public int GetTableCount()
      {
         return this.tables.Count();
      }

      public int GetTableRow(int index)
      {
         return this.tables.GetTableId(index);
      }

      public string GetTableName(int index)
      {
         return this.tables.GetDisplayName(index);
      }

      /// <summary>
      /// Sheet-qualified table reference: the sheet name quoted by QuoteSheetName, then "!", then
      /// the table's range.
      /// </summary>
      public string GetTableReference(int index)
      {
         return SpreadsheetHelpers.QuoteSheetName(this.sheetName) + "!" + this.tables.GetRefRange(index);
      }

      public string GetCommentsXml()
      {
         return this.comments.MarkPreserved();
      }

      /// <summary>
      /// Writes this sheet's relationships file and the parts it points to. Ids are numbered from
      /// rId1 in a fixed order: printer settings, VML drawing, comments, drawing, each table, then
      /// each pivot table. For example, with printer settings, comments and one table the ids are
      /// rId1 printer, rId2 VML, rId3 comments, rId4 table. Any failure is wrapped in
      /// EngineException.
      /// </summary>
      public void SaveRelationships(ZipArchiveWriter package, int sheetNumber)
      {
         TextBuffer relationshipsXml = new TextBuffer();
         int relationId = 1;
         relationshipsXml.Append("<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">");
         try
         {
            if (this.printerSettings.GetPosition() > 0)
            {
               // The page setup's r:id must be set here, before WriteSheet rebuilds the pageSetup
               // element in GetCurrentRawText. Otherwise the element would be written without the
               // link.
               this.xmlHandler.SetPageSetupRelId("rId" + relationId);
               package.AddEntry(SpreadsheetHelpers.FormatWith("xl/printerSettings/printerSettings{0}.bin", new string[] { SpreadsheetHelpers.IntToText(sheetNumber) }), this.printerSettings.ToArray());
               relationshipsXml.Append(SpreadsheetHelpers.FormatWith("<Relationship Id=\"rId{0}\" Target=\"../printerSettings/printerSettings{1}.bin\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/printerSettings\"/>", new string[] { SpreadsheetHelpers.IntToText(relationId), SpreadsheetHelpers.IntToText(sheetNumber) }));
               relationId++;
            }
            // Comments need two relationships, the VML drawing first and then the comments part.
            // legacyDrawingId records the VML id for the legacyDrawing element that WriteSheet
            // writes.
            if (this.comments.GetCurrentText() > 0)
            {
               relationshipsXml.Append(SpreadsheetHelpers.FormatWith("<Relationship Id=\"rId{0}\" Target=\"../drawings/vmlDrawing{1}.vml\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/vmlDrawing\"/>", new string[] { SpreadsheetHelpers.IntToText(relationId), SpreadsheetHelpers.IntToText(sheetNumber) }));
               this.legacyDrawingId = ("rId" + relationId);
               relationId++;
               relationshipsXml.Append(SpreadsheetHelpers.FormatWith("<Relationship Id=\"rId{0}\" Target=\"../comments{1}.xml\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/comments\"/>", new string[] { SpreadsheetHelpers.IntToText(relationId), SpreadsheetHelpers.IntToText(sheetNumber) }));
               relationId++;
               package.AddEntry(SpreadsheetHelpers.FormatWith("xl/comments{0}.xml", new string[] { SpreadsheetHelpers.IntToText(sheetNumber) }), AttributeMatcher.fA(this.comments.GetWriter()));
               package.AddEntry(SpreadsheetHelpers.FormatWith("xl/drawings/vmlDrawing{0}.vml", new string[] { SpreadsheetHelpers.IntToText(sheetNumber) }), AttributeMatcher.fA(this.vmlDrawing.BuildXml()));
            }
            // Writes the drawing, its relationships file and each chart under xl/charts by the
            // chart's label. drawingId is kept for WriteSheet's drawing element. The drawing takes
            // one relationship id, however many charts it has.
            if (this.drawing.HasContent())
            {
               relationshipsXml.Append(SpreadsheetHelpers.FormatWith("<Relationship Id=\"rId{0}\" Target=\"../drawings/drawing{1}.xml\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/drawing\"/>", new string[] { SpreadsheetHelpers.IntToText(relationId), SpreadsheetHelpers.IntToText(sheetNumber) }));
               this.drawingId = ("rId" + relationId);
               package.AddEntry(SpreadsheetHelpers.FormatWith("xl/drawings/drawing{0}.xml", new string[] { SpreadsheetHelpers.IntToText(sheetNumber) }), AttributeMatcher.fA(this.drawing.GetCurrentRawText()));
               package.AddEntry(SpreadsheetHelpers.FormatWith("xl/drawings/_rels/drawing{0}.xml.rels", new string[] { SpreadsheetHelpers.IntToText(sheetNumber) }), AttributeMatcher.fA(this.drawing.BuildRelationshipsXml()));
               int chartCount = this.drawing.ChartCount();
               for (int i = 0; i < chartCount; i++)
               {
                  ChartPart chart = this.drawing.GetChart(i);
                  package.AddEntry("xl/charts/" + chart.GetLabel(), AttributeMatcher.fA(chart.BuildChartXml()));
               }
               relationId++;
            }
            // Part names use the table id, while the relationship id goes into the table's tag.
            // WriteSheet writes that tag in tablePart, so this must run before WriteSheetXml.
            int tableCount = this.tables.Count();
            if (tableCount > 0)
            {
               for (int i = 0; i < tableCount; i++)
               {
                  int tableId = this.tables.GetTableId(i);
                  this.tables.SetTag(i, "rId" + relationId);
                  relationshipsXml.Append(SpreadsheetHelpers.FormatWith("<Relationship Id=\"rId{0}\" Target=\"../tables/table{1}.xml\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/table\"/>", new string[] { SpreadsheetHelpers.IntToText(relationId), SpreadsheetHelpers.IntToText(tableId) }));
                  package.AddEntry(SpreadsheetHelpers.FormatWith("xl/tables/table{0}.xml", new string[] { SpreadsheetHelpers.IntToText(tableId) }), AttributeMatcher.fA(this.tables.GetTableName(i)));
                  relationId++;
               }
            }
            // Pivot parts keep the file names captured in LoadParts rather than being renumbered
            // by sheetNumber.
            for (int i = 0; i < this.pivotTables.o(); i++)
            {
               StyleSlotPair pivotTable = (StyleSlotPair) this.pivotTables.T(i);
               relationshipsXml.Append(SpreadsheetHelpers.FormatWith("<Relationship Id=\"rId{0}\" Target=\"../pivotTables/{1}\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/pivotTable\"/>", new string[] { SpreadsheetHelpers.IntToText(relationId), pivotTable.GetPrimaryName() }));
               package.AddEntry("xl/pivotTables/" + pivotTable.GetPrimaryName(), AttributeMatcher.fA(pivotTable.Primary.Concatenate()));
               package.AddEntry("xl/pivotTables/_rels/" + pivotTable.GetSecondaryName(), AttributeMatcher.fA(pivotTable.Secondary.Concatenate()));
               relationId++;
            }
            relationshipsXml.Append("</Relationships>");
            package.AddEntry(SpreadsheetHelpers.FormatWith("xl/worksheets/_rels/sheet{0}.xml.rels", new string[] { SpreadsheetHelpers.IntToText(sheetNumber) }), AttributeMatcher.fA(relationshipsXml.ToString()));
         }
         catch (Exception ex)
         {
            throw  new EngineException(ex);
         }
      }

      /// <summary>
      /// Returns the indexes of rows whose RowInfo has this styleIndex. The styleIndex is
      /// independent of the row's color and format.
      /// </summary>
      public MessageList GetRowsWithStyle(int styleIndex)
      {
         return this.rowColumnStore.GetRowsWithStyle(styleIndex);
      }

      public MessageList GetColumnsWithStyle(int styleIndex)
      {
         return this.rowColumnStore.GetColumnsWithStyle(styleIndex);
      }

      /// <summary>
      /// Creates RowInfo entries where needed and sets only their styleIndex.
      /// </summary>
      public void SetRowStyleIndex(int row, int count, int styleIndex)
      {
         this.rowColumnStore.SetRowStyleIndex(row, count, styleIndex);
      }

      public void SetColumnStyleIndex(int column, int count, int styleIndex)
      {
         this.rowColumnStore.SetColumnStyleIndex(column, count, styleIndex);
      }

      public MessageList GetPivotTables()
      {
         return this.pivotTables;
      }

      /// <summary>
      /// Overwrites only cells the grid's iterator returns inside the range. Cells it does not
      /// return keep resolving their type through row and column tags.
      /// </summary>
      private void FillRange(CellRange2 range, SparseGrid grid, object value)
      {
         int[] rowIndex = new int[1];
         int[] columnIndex = new int[1];
         object[] cellValue = new object[1];
         grid.ResetIteratorTo(range);
         while (grid.NextCell(rowIndex, columnIndex, cellValue))
         {
            grid.SetCell(rowIndex[0], columnIndex[0], value);
         }
      }

      /// <summary>
      /// Numeric text is stored unchanged. Text that parses as a date is replaced by its serial
      /// number as a string. If the effective format's name is not "Date&amp;Time", a clone of that
      /// format with an empty number format is set on the cell. Anything else is stored as text and
      /// the cell is switched to type 0.
      /// </summary>
      private void StoreNumber(string text, int row, int column)
      {
         if (SpreadsheetHelpers.TryParseNumber(text))
         {
            this.values.SetCell(row, column, text);
            return;
         }
         double[] serial = new double[1];
         // The engine's isInitialized flag is passed to TryParseDateValue along with the text.
         if (SpreadsheetHelpers.TryParseDateValue(text, serial, this.engine.isInitialized))
         {
            this.values.SetCell(row, column, serial[0] +"");
            CellFormat format = this.GetEffectiveFormat(row, column);
            if (!StyleSheetManager.GetCurrentElementValue(format.GetNumberFormat()).Equals("Date&Time"))
            {
               // The format is cloned before the change so that a format shared with a row, column
               // or workbook default is left untouched.
               format = format.Clone();
               format.SetNumberFormat("");
               this.cellFormats.SetCell(row, column, format);
            }
         }
         else
         {
            this.values.SetCell(row, column, text);
            this.cellTypes.SetCell(row, column,  0);
         }
      }

      /// <summary>
      /// Falls back from the cell's own style record to the row color and then the column color.
      /// There is no workbook-level fallback, so the result can be null.
      /// </summary>
      private StyleRecord GetEffectiveStyle(int row, int column)
      {
         StyleRecord style = (StyleRecord) this.cellStyles.GetValueAt(row, column);
         if (style == null)
         {
            style = this.rowColumnStore.GetRowColor(row);
            if (style == null)
            {
               style = this.rowColumnStore.GetColumnColor(column);
            }
         }
         return style;
      }

      /// <summary>
      /// Order: cell format, row format, column format, the workbook's default cell format, and
      /// finally CellFormat.DefaultStyle. The result is therefore never null.
      /// </summary>
      private CellFormat GetEffectiveFormat(int row, int column)
      {
         CellFormat format = (CellFormat) this.cellFormats.GetValueAt(row, column);
         if (format == null)
         {
            format = this.rowColumnStore.GetRowFormat(row);
            if (format == null)
            {
               format = this.rowColumnStore.GetColumnFormat(column);
            }
            if ((format == null) && (this.workbook.GetStyles().GetDefaultCellFormat() != null))
            {
               format = this.workbook.GetStyles().GetDefaultCellFormat().GetProperties();
            }
         }
         if (format == null)
         {
            format = CellFormat.DefaultStyle;
         }
         return format;
      }

      /// <summary>
      /// Does nothing when the cell already has a type. Otherwise it copies the row tag, or failing
      /// that the column tag, or failing that 0. Once the cell has an entry in the type grid,
      /// BuildSheetData writes it.
      /// </summary>
      public void ApplyDefaultCellType(int row, int column)
      {
         object type = this.cellTypes.GetValueAt(row, column);
         if (type != null)
         {
            return;
         }
         type = this.rowColumnStore.GetRowTag(row);
         if (type != null)
         {
            this.cellTypes.SetCell(row, column, type);
            return;
         }
         type = this.rowColumnStore.GetColumnTag(column);
         if (type != null)
         {
            this.cellTypes.SetCell(row, column, type);
            return;
         }
         this.cellTypes.SetCell(row, column,  0);
      }

      /// <summary>
      /// Starts from a clone of source and compares it with other in four pairs: number format id
      /// with bottom border color, border id with top border color, font id with foreground color,
      /// and fill id with background color. A pair that differs in either member is reset to id 0
      /// and an empty color descriptor. For example, equal font ids and foreground colors survive,
      /// while fill ids 2 and 5 make the fill 0.
      /// </summary>
      private StyleRecord MergeBorders(StyleRecord other, StyleRecord source)
      {
         StyleRecord merged = source.Clone();
         if ((source.numberFormatId != other.numberFormatId) || (!source.BottomBorderColor.Equals(other.BottomBorderColor)))
         {
            merged.numberFormatId = 0;
            merged.BottomBorderColor = "auto=;indexed=;rgb=;tint=;theme=";
         }
         if ((source.borderId != other.borderId) || (!source.TopBorderColor.Equals(other.TopBorderColor)))
         {
            merged.borderId = 0;
            merged.TopBorderColor = "auto=;indexed=;rgb=;tint=;theme=";
         }
         if ((source.fontId != other.fontId) || (!source.ForegroundColor.Equals(other.ForegroundColor)))
         {
            merged.fontId = 0;
            merged.ForegroundColor = "auto=;indexed=;rgb=;tint=;theme=";
         }
         if ((source.fillId != other.fillId) || (!source.BackgroundColor.Equals(other.BackgroundColor)))
         {
            merged.fillId = 0;
            merged.BackgroundColor = "auto=;indexed=;rgb=;tint=;theme=";
         }
         return merged;
      }
      /// <summary>
      /// Per-row and per-column settings kept in four lists indexed by row or column: RowInfo
      /// entries, ColumnInfo2 entries, and the row and column type tags used by GetCellType. Slots
      /// may hold null. Getters return null, or -1.0 for sizes, when an index has no entry.
      /// </summary>
      internal sealed class RowColumnStore
      {
         private MessageList rows;
         private MessageList columns;
         private MessageList rowTags;
         private MessageList columnTags;
         /// <summary>
         /// A single cursor shared by every TryGetNext scan, whichever list is scanned. Callers
         /// must call SetScanCursor before a scan, and one scan must not be interleaved with
         /// another.
         /// </summary>
         private int scanCursor;
         public RowColumnStore()
         {
            this.rows = new MessageList();
            this.columns = new MessageList();
            this.rowTags = new MessageList();
            this.columnTags = new MessageList();
         }
         public void Clear()
         {
            this.rows.Clear();
            this.columns.Clear();
            this.rowTags.Clear();
            this.columnTags.Clear();
         }
         /// <summary>
         /// -1.0 means "no height set". It is returned for rows without a RowInfo, and it is also
         /// the default height of a fresh RowInfo.
         /// </summary>
         public double GetRowHeight(int row)
         {
            if (row >= this.rows.o())
            {
               return -1.0D;
            }
            if (this.rows.T(row) != null)
            {
               return ((Worksheet.RowColumnStore.RowInfo) this.rows.T(row)).height;
            }
            return -1.0D;
         }
         public object GetRowTag(int row)
         {
            if (row >= this.rowTags.o())
            {
               return null;
            }
            return this.rowTags.T(row);
         }
         public Worksheet.RowColumnStore.RowInfo GetRowInfo(int row)
         {
            if (row >= this.rows.o())
            {
               return null;
            }
            return (Worksheet.RowColumnStore.RowInfo) this.rows.T(row);
         }
         /// <summary>
         /// Builds a CellFormat2 only when the row has a format or a color. BuildSheetData uses
         /// this to decide whether to write the row's s attribute.
         /// </summary>
         public CellFormat2 GetRowStyle(int row)
         {
            Worksheet.RowColumnStore.RowInfo rowInfo = null;
            if (row < this.rows.o())
            {
               rowInfo = (Worksheet.RowColumnStore.RowInfo) this.rows.T(row);
            }
            if ((rowInfo == null) || ((rowInfo.color == null) && (rowInfo.format == null)))
            {
               return null;
            }
            return  new CellFormat2(rowInfo.format, rowInfo.color);
         }
         public CellFormat GetRowFormat(int row)
         {
            if (row >= this.rows.o())
            {
               return null;
            }
            Worksheet.RowColumnStore.RowInfo rowInfo = (Worksheet.RowColumnStore.RowInfo) this.rows.T(row);
            if (rowInfo != null)
            {
               return rowInfo.format;
            }
            return null;
         }
         public StyleRecord GetRowColor(int row)
         {
            if (row >= this.rows.o())
            {
               return null;
            }
            Worksheet.RowColumnStore.RowInfo rowInfo = (Worksheet.RowColumnStore.RowInfo) this.rows.T(row);
            if (rowInfo != null)
            {
               return rowInfo.color;
            }
            return null;
         }
         public double GetColumnWidth(int column)
         {
            if (column >= this.columns.o())
            {
               return -1.0D;
            }
            if (this.columns.T(column) != null)
            {
               return ((Worksheet.RowColumnStore.ColumnInfo2) this.columns.T(column)).width;
            }
            return -1.0D;
         }
         public object GetColumnTag(int column)
         {
            if (column >= this.columnTags.o())
            {
               return null;
            }
            return this.columnTags.T(column);
         }
         public Worksheet.RowColumnStore.ColumnInfo2 GetColumnInfo(int column)
         {
            if (column >= this.columns.o())
            {
               return null;
            }
            return (Worksheet.RowColumnStore.ColumnInfo2) this.columns.T(column);
         }
         public CellFormat2 GetColumnStyle(int column)
         {
            Worksheet.RowColumnStore.ColumnInfo2 columnInfo = null;
            if (column < this.columns.o())
            {
               columnInfo = (Worksheet.RowColumnStore.ColumnInfo2) this.columns.T(column);
            }
            if ((columnInfo == null) || ((columnInfo.format == null) && (columnInfo.color == null)))
            {
               return null;
            }
            return  new CellFormat2(columnInfo.format, columnInfo.color);
         }
         public CellFormat GetColumnFormat(int column)
         {
            if (column >= this.columns.o())
            {
               return null;
            }
            Worksheet.RowColumnStore.ColumnInfo2 columnInfo = (Worksheet.RowColumnStore.ColumnInfo2) this.columns.T(column);
            if (columnInfo != null)
            {
               return columnInfo.format;
            }
            return null;
         }
         public StyleRecord GetColumnColor(int column)
         {
            if (column >= this.columns.o())
            {
               return null;
            }
            Worksheet.RowColumnStore.ColumnInfo2 columnInfo = (Worksheet.RowColumnStore.ColumnInfo2) this.columns.T(column);
            if (columnInfo != null)
            {
               return columnInfo.color;
            }
            return null;
         }
         /// <summary>
         /// Creates RowInfo entries for any of the count rows that lack one and sets all three
         /// fields on each. For example, SetRowHeights(4, 2, 20, true, false) gives rows 4 and 5
         /// height 20.
         /// </summary>
         public void SetRowHeights(int row, int count, double height, bool customHeight, bool hidden)
         {
            SpreadsheetHelpers.EnsureCapacity(this.rows, row + count);
            for (int i = 0; i < count; i++)
            {
               Worksheet.RowColumnStore.RowInfo rowInfo = (Worksheet.RowColumnStore.RowInfo) this.rows.T(row + i);
               if (rowInfo == null)
               {
                  rowInfo = new Worksheet.RowColumnStore.RowInfo();
                  this.rows.o(rowInfo, row + i);
               }
               rowInfo.height = height;
               rowInfo.customHeight = customHeight;
               rowInfo.hidden = hidden;
            }
         }
         /// <summary>
         /// Writes the same tag object into count consecutive row slots. GetCellType then uses it
         /// for cells in those rows that have no type of their own.
         /// </summary>
         public void SetRowTags(int row, int count, object tag)
         {
            SpreadsheetHelpers.EnsureCapacity(this.rowTags, row + count);
            for (int i = 0; i < count; i++)
            {
               this.rowTags.o(tag, row + i);
            }
         }
         /// <summary>
         /// Both the color record and the format are taken from the CellFormat2. A style without
         /// one of them clears that field on the row.
         /// </summary>
         public void SetRowStyleInfo(int row, CellFormat2 style)
         {
            SpreadsheetHelpers.EnsureCapacity(this.rows, row);
            Worksheet.RowColumnStore.RowInfo rowInfo = (Worksheet.RowColumnStore.RowInfo) this.rows.T(row);
            if (rowInfo == null)
            {
               rowInfo = new Worksheet.RowColumnStore.RowInfo();
               this.rows.o(rowInfo, row);
            }
            rowInfo.color = style.GetStyleRecord();
            rowInfo.format = style.GetProperties();
         }
         public void SetRowFormat(int row, CellFormat format)
         {
            SpreadsheetHelpers.EnsureCapacity(this.rows, row);
            Worksheet.RowColumnStore.RowInfo rowInfo = (Worksheet.RowColumnStore.RowInfo) this.rows.T(row);
            if (rowInfo == null)
            {
               rowInfo = new Worksheet.RowColumnStore.RowInfo();
               this.rows.o(rowInfo, row);
            }
            rowInfo.format = format;
         }
         public void SetRowColor(int row, StyleRecord color)
         {
            SpreadsheetHelpers.EnsureCapacity(this.rows, row);
            Worksheet.RowColumnStore.RowInfo rowInfo = (Worksheet.RowColumnStore.RowInfo) this.rows.T(row);
            if (rowInfo == null)
            {
               rowInfo = new Worksheet.RowColumnStore.RowInfo();
               this.rows.o(rowInfo, row);
            }
            rowInfo.color = color;
         }
         public void SetColumnWidths(int column, int count, double width, bool customWidth, bool hidden)
         {
            SpreadsheetHelpers.EnsureCapacity(this.columns, column + count);
            for (int i = 0; i < count; i++)
            {
               Worksheet.RowColumnStore.ColumnInfo2 columnInfo = (Worksheet.RowColumnStore.ColumnInfo2) this.columns.T(column + i);
               if (columnInfo == null)
               {
                  columnInfo = new Worksheet.RowColumnStore.ColumnInfo2();
                  this.columns.o(columnInfo, column + i);
               }
               columnInfo.customWidth = customWidth;
               columnInfo.width = width;
               columnInfo.hidden = hidden;
            }
         }
         public void SetColumnTags(int column, int count, object tag)
         {
            SpreadsheetHelpers.EnsureCapacity(this.columnTags, column + count);
            for (int i = 0; i < count; i++)
            {
               this.columnTags.o(tag, column + i);
            }
         }
         public void SetColumnStyleInfo(int column, CellFormat2 style)
         {
            SpreadsheetHelpers.EnsureCapacity(this.columns, column);
            Worksheet.RowColumnStore.ColumnInfo2 columnInfo = (Worksheet.RowColumnStore.ColumnInfo2) this.columns.T(column);
            if (columnInfo == null)
            {
               columnInfo = new Worksheet.RowColumnStore.ColumnInfo2();
               this.columns.o(columnInfo, column);
            }
            columnInfo.color = style.GetStyleRecord();
            columnInfo.format = style.GetProperties();
         }
         public void SetColumnFormat(int column, CellFormat format)
         {
            SpreadsheetHelpers.EnsureCapacity(this.columns, column);
            Worksheet.RowColumnStore.ColumnInfo2 columnInfo = (Worksheet.RowColumnStore.ColumnInfo2) this.columns.T(column);
            if (columnInfo == null)
            {
               columnInfo = new Worksheet.RowColumnStore.ColumnInfo2();
               this.columns.o(columnInfo, column);
            }
            columnInfo.format = format;
         }
         public void SetColumnColor(int column, StyleRecord color)
         {
            SpreadsheetHelpers.EnsureCapacity(this.columns, column);
            Worksheet.RowColumnStore.ColumnInfo2 columnInfo = (Worksheet.RowColumnStore.ColumnInfo2) this.columns.T(column);
            if (columnInfo == null)
            {
               columnInfo = new Worksheet.RowColumnStore.ColumnInfo2();
               this.columns.o(columnInfo, column);
            }
            columnInfo.color = color;
         }
         /// <summary>
         /// Cuts both row lists at the given index through DeleteRowRange. The two lists can differ
         /// in length, so each length is checked separately.
         /// </summary>
         public void RemoveRowsFrom(int row)
         {
            if (this.rows.o() > row)
            {
               this.DeleteRowRange(row, this.rows.o() - row);
            }
            if (this.rowTags.o() > row)
            {
               this.DeleteRowRange(row, this.rowTags.o() - row);
            }
         }
         public void RemoveColumnsFrom(int column)
         {
            if (this.columns.o() > column)
            {
               this.DeleteColumnRange(column, this.columns.o() - column);
            }
            if (this.columnTags.o() > column)
            {
               this.DeleteColumnRange(column, this.columnTags.o() - column);
            }
         }
         /// <summary>
         /// Called from InsertColumns next to the grid shifts, so stored column settings and tags
         /// move together with the cells. InsertEmpty does nothing to a list that does not reach
         /// column.
         /// </summary>
         public void ClearColumnRange(int column, int count)
         {
            this.InsertEmpty(this.columns, column, count);
            this.InsertEmpty(this.columnTags, column, count);
         }
         public void ClearRowRange(int row, int count)
         {
            this.InsertEmpty(this.rows, row, count);
            this.InsertEmpty(this.rowTags, row, count);
         }
         public void SetRowStyleIndex(int row, int count, int styleIndex)
         {
            SpreadsheetHelpers.EnsureCapacity(this.rows, row + count);
            for (int i = 0; i < count; i++)
            {
               Worksheet.RowColumnStore.RowInfo rowInfo = (Worksheet.RowColumnStore.RowInfo) this.rows.T(row + i);
               if (rowInfo == null)
               {
                  rowInfo = new Worksheet.RowColumnStore.RowInfo();
                  this.rows.o(rowInfo, row + i);
               }
               rowInfo.styleIndex = styleIndex;
            }
         }
         public void SetColumnStyleIndex(int column, int count, int styleIndex)
         {
            SpreadsheetHelpers.EnsureCapacity(this.columns, column + count);
            for (int i = 0; i < count; i++)
            {
               Worksheet.RowColumnStore.ColumnInfo2 columnInfo = (Worksheet.RowColumnStore.ColumnInfo2) this.columns.T(column + i);
               if (columnInfo == null)
               {
                  columnInfo = new Worksheet.RowColumnStore.ColumnInfo2();
                  this.columns.o(columnInfo, column + i);
               }
               columnInfo.styleIndex = styleIndex;
            }
         }
         /// <summary>
         /// Removes entries from both the column info list and the column tag list, so later
         /// columns move down by count in both.
         /// </summary>
         public void DeleteColumnRange(int column, int count)
         {
            this.RemoveEntries(this.columns, column, count);
            this.RemoveEntries(this.columnTags, column, count);
         }
         public void DeleteRowRange(int row, int count)
         {
            this.RemoveEntries(this.rows, row, count);
            this.RemoveEntries(this.rowTags, row, count);
         }
         public MessageList GetRowsWithStyle(int styleIndex)
         {
            MessageList result = new MessageList();
            int count = this.rows.o();
            for (int j = 0; j < count; j++)
            {
               Worksheet.RowColumnStore.RowInfo rowInfo = (Worksheet.RowColumnStore.RowInfo) this.rows.T(j);
               if ((rowInfo != null) && (rowInfo.styleIndex == styleIndex))
               {
                  result.Add(j);
               }
            }
            return result;
         }
         public MessageList GetColumnsWithStyle(int styleIndex)
         {
            MessageList result = new MessageList();
            int count = this.columns.o();
            for (int j = 0; j < count; j++)
            {
               Worksheet.RowColumnStore.ColumnInfo2 columnInfo = (Worksheet.RowColumnStore.ColumnInfo2) this.columns.T(j);
               if ((columnInfo != null) && (columnInfo.styleIndex == styleIndex))
               {
                  result.Add(j);
               }
            }
            return result;
         }
         public void SetScanCursor(int position)
         {
            this.scanCursor = position;
         }
         /// <summary>
         /// The source selects the list: 0 for rows, 1 for columns, 2 for row tags and 3 for column
         /// tags. Any other value returns false. Starting at the cursor, it skips null slots, then
         /// returns the first non-null item with its index and moves the cursor past it. For
         /// example, with entries only at 2 and 5, successive calls from cursor 0 return 2, then 5,
         /// then false.
         /// </summary>
         public bool TryGetNext(int[] index, object[] item, int source)
         {
            MessageList list;
            if (source == 1)
            {
               list = this.columns;
            }
            else if (source == 0)
            {
               list = this.rows;
            }
            else if (source == 3)
            {
               list = this.columnTags;
            }
            else if (source == 2)
            {
               list = this.rowTags;
            }
            else
            {
               return false;
            }
            object current = null;
            while (this.scanCursor < list.o())
            {
               current = list.T(this.scanCursor);
               if (current != null)
               {
                  break;
               }
               this.scanCursor += 1;
            }
            if (current != null)
            {
               item[0] = current;
               index[0] = this.scanCursor;
               this.scanCursor += 1;
            }
            return current != null;
         }
         /// <summary>
         /// Does nothing when position is not inside the list, so inserting beyond the stored
         /// entries leaves the list as is.
         /// </summary>
         private void InsertEmpty(MessageList list, int position, int count)
         {
            if (position < list.o())
            {
               for (int i = 0; i < count; i++)
               {
                  list.D(null, position);
               }
            }
         }
         /// <summary>
         /// Stops early once position runs past the end of the list, so count may exceed the number
         /// of stored entries.
         /// </summary>
         private void RemoveEntries(MessageList list, int position, int count)
         {
            if (position < list.o())
            {
               for (int i = 0; i < count; i++)
               {
                  if (position >= list.o())
                  {
                     break;
                  }
                  list.h(position);
               }
            }
         }

         /// <summary>
         /// Row settings. A height of -1.0 means none. The color and format come from a row style,
         /// and styleIndex is set separately by SetRowStyleIndex.
         /// </summary>
         public sealed class RowInfo
         {
            public bool customHeight;
            public bool hidden;
            public StyleRecord color;
            public CellFormat format;
            public int styleIndex;
            public double height = -1.0D;
         }

         /// <summary>
         /// Column settings, with the same meaning as RowInfo. A width of -1.0 makes
         /// BuildColumnsXml fall back to the sheet's default width.
         /// </summary>
         public sealed class ColumnInfo2
         {
            public bool customWidth;
            public bool hidden;
            public StyleRecord color;
            public CellFormat format;
            public int styleIndex;
            public double width = -1.0D;
         }
      }

      /// <summary>
      /// Reads worksheet XML through start and end callbacks. It fills the sheet's grids, engine
      /// formulas, merged ranges and data validations, and records the text of other top-level
      /// elements so that WriteSheet can either replay them in their original order or rebuild a
      /// standard layout. It also captures pageSetup attributes so the element can be rebuilt with
      /// a new relationship id.
      /// </summary>
      internal sealed class SheetXmlHandler : XmlTreeHandler
      {
         public int currentRow;
         public int previousRow;
         public int currentColumn;
         private int phoneticState;
         /// <summary>
         /// Start tags mainly set up position and settings. Cell values, formulas and recorded
         /// element text are completed in OnEndElement, once their content has been read.
         /// </summary>
         protected internal override void OnStartElement(string namespaceUri, string localName, string qualifiedName, bool isEmpty)
         {
            if (localName.Equals("c"))
            {
               this.cellValue = "";
               string reference = this.GetOptionValue("r");
               // A cell without an r attribute takes the next column: 0 for the first cell of the
               // row, then one more than the previous cell. For example, three unreferenced cells
               // land in columns 0, 1 and 2.
               if (reference.Equals(""))
               {
                  if (this.firstCellInRow)
                  {
                     this.currentColumn = 0;
                     this.firstCellInRow = false;
                  }
                  else
                  {
                     this.currentColumn += 1;
                  }
               }
               else
               {
                  this.currentColumn = SpreadsheetHelpers.ColumnNameToIndex(reference);
               }
               return;
            }
            if (localName.Equals("pane"))
            {
               // Only frozen panes are kept. ySplit and xSplit (missing means 0) become the pane's
               // row and column. For example, xSplit="1" and ySplit="2" give row 2, column 1.
               if ((this.GetOptionValue("state").Equals("frozen")) || (this.GetOptionValue("state").Equals("frozenSplit")))
               {
                  int splitRow = this.GetOptionValue("ySplit").Equals("") ?  0 : int.Parse(this.GetOptionValue("ySplit"));
                  int splitColumn = this.GetOptionValue("xSplit").Equals("") ?  0 : int.Parse(this.GetOptionValue("xSplit"));
                  this.sheet.frozenPane =  new CellRange2(splitRow, splitColumn, splitRow, splitColumn);
               }
            }
            else if (localName.Equals("col"))
            {
               string style = this.GetOptionValue("style");
               string width = this.GetOptionValue("width");
               if (width.Equals(""))
               {
                  width = this.sheet.defaultColumnWidth +"";
               }
               bool customWidth = this.GetOptionValue("customWidth").Equals("1");
               bool hidden = this.GetOptionValue("hidden").Equals("1");
               // min and max are 1-based and inclusive. For example, min=2 and max=4 style columns
               // 1..3 and set a width on 3 columns starting at 1. max is clamped to 16384, and an
               // element with min below 1 or max below min is ignored.
               int max = int.Parse(this.GetOptionValue("max"));
               int min = int.Parse(this.GetOptionValue("min"));
               if (max > 16383 + 1)
               {
                  max = 16383 + 1;
               }
               if ((min < 1) || (max < min))
               {
                  return;
               }
               if (!style.Equals(""))
               {
                  CellFormat2 format = this.styles.GetCellFormat(int.Parse(style));

                  for (int column = min - 1; column < max; column++)
                  {
                     this.sheet.SetColumnStyle(column, format);
                  }
               }
               // The width is stored only for custom or hidden columns. Other widths are left to
               // the default, which BuildColumnsXml writes when no width is stored.
               if ((customWidth) || (hidden))
               {
                  double[] parsedWidth = new double[1];
                  if (SpreadsheetHelpers.TryParseDouble(width, parsedWidth))
                  {
                     this.sheet.SetColumnWidth(min - 1, max - min + 1,  parsedWidth[0],  customWidth,  hidden);
                  }
               }
            }
            else if (localName.Equals("row"))
            {
               // r is 1-based, so r="5" gives row index 4. Without r the row follows the previous
               // one. Any result outside 0..1048575 throws FormatException.
               this.firstCellInRow =   true;
               this.previousRow = this.currentRow;
               if (this.GetOptionValue("r").Equals(""))
               {
                  this.currentRow = this.previousRow + 1;
               }
               else
               {
                  this.currentRow = (int.Parse(this.GetOptionValue("r")) - 1);
               }
               if ((this.currentRow < 0) || (this.currentRow > 1048575))
               {
                  throw new FormatException("Invalid row reference.");
               }
               string height = this.GetOptionValue("ht");
               if (height.Equals(""))
               {
                  height = this.sheet.defaultRowHeight +"";
               }
               string style = this.GetOptionValue("s");
               bool hidden = this.GetOptionValue("hidden").Equals("1");
               bool customHeight = this.GetOptionValue("customHeight").Equals("1");
               string customFormat = this.GetOptionValue("customFormat");
               // Only custom or hidden heights are stored. The default height is substituted when
               // ht is missing but the row is hidden.
               if ((customHeight) || (hidden))
               {
                  double[] parsedHeight = new double[1];
                  if (SpreadsheetHelpers.TryParseDouble(height, parsedHeight))
                  {
                     this.sheet.SetRowHeight(this.currentRow,  1,  parsedHeight[0],  customHeight,  hidden);
                  }
               }
               // A row style counts only when customFormat is "1" and an s index is given.
               if ((customFormat.Equals("1")) && (!style.Equals("")))
               {
                  CellFormat2 format = this.styles.GetCellFormat(int.Parse(style));
                  this.sheet.DeleteColumnRange(this.currentRow, format);
               }
            }
            else if (localName.Equals("sheetFormatPr"))
            {
               // The default row height and column width are taken from this element when they
               // parse as numbers, replacing the sheet's initial defaults.
               this.MarkPreserved();
               string rowHeight = this.GetOptionValue("defaultRowHeight");
               if (!rowHeight.Equals(""))
               {
                  double[] parsedHeight = new double[1];
                  if (SpreadsheetHelpers.TryParseDouble(rowHeight, parsedHeight))
                  {
                     this.sheet.defaultRowHeight = parsedHeight[0];
                  }
               }
               string columnWidth = this.GetOptionValue("defaultColWidth");
               if (!columnWidth.Equals(""))
               {
                  double[] parsedWidth = new double[1];
                  if (SpreadsheetHelpers.TryParseDouble(columnWidth, parsedWidth))
                  {
                     this.sheet.defaultColumnWidth = parsedWidth[0];
                  }
               }
            }
            else if (localName.Equals("mergeCell"))
            {
               CellRange2 merged = new CellRange2(0, 0);
               CellRange2.ParseReference(this.GetOptionValue("ref"), merged);
               // Classifies the merge by its extent: all rows and all columns give kind 3, all
               // 16384 columns give kind 2, and all 1048576 rows give kind 1. For example, a merge
               // over rows 0..2 and columns 0..16383 gets kind 2. Other merges keep the kind set
               // by ParseReference.
               if ((merged.firstColumn == 0) && (merged.lastColumn == 16383) && (merged.lastRow == 1048575) && (merged.firstRow == 0))
               {
                  merged.kind =  3;
               }
               else if ((merged.firstColumn == 0) && (merged.lastColumn == 16383))
               {
                  merged.kind =  2;
               }
               else if ((merged.lastRow == 1048575) && (merged.firstRow == 0))
               {
                  merged.kind =  1;
               }
               this.sheet.mergedRanges.Add(merged);
            }
            else if (localName.Equals("f"))
            {
               // A shared formula index is kept only for t="shared" with a non-empty si. It is
               // reset to -1 for every formula, so an ordinary formula does not reuse the previous
               // index.
               string formulaType = this.GetOptionValue("t");
               string sharedIndex = this.GetOptionValue("si");
               this.sharedFormulaIndex = -1;
               if ((formulaType.Equals("shared")) && (sharedIndex.Length > 0))
               {
                  this.sharedFormulaIndex = int.Parse(sharedIndex);
               }
            }
            else if (localName.Equals("sheetView"))
            {
               if (this.GetOptionValue("showGridLines").Equals("0"))
               {
                  this.showGridLines =   false;
               }
            }
            else if (localName.Equals("worksheet"))
            {
               // The start tag's text is kept both as the first recorded element and as the start
               // tag used by the rebuilt layout, so namespace declarations from the source
               // survive.
               this.elements.Add( new Worksheet.SheetXmlHandler.ElementRecord(localName, this.GetCurrentText()));
               this.worksheetStartTag = this.GetCurrentText();
            }
            else if (localName.Equals("sheetData"))
            {
               // A placeholder with no text marks where WriteSheet's preserved-layout path inserts
               // freshly built sheetData.
               this.elements.Add( new Worksheet.SheetXmlHandler.ElementRecord(localName, ""));
            }
            else if (localName.Equals("rPh"))
            {
               // Inside a phonetic run, t elements are ignored when the cell's text is collected.
               this.phoneticState =  1;
            }
            else if ((localName.Equals("autoFilter")) || (localName.Equals("cellWatches")) || (localName.Equals("colBreaks")) || (localName.Equals("cols")) || (localName.Equals("conditionalFormatting")) || (localName.Equals("controls")) || (localName.Equals("customProperties")) || (localName.Equals("customSheetViews")) || (localName.Equals("dataConsolidate")) || (localName.Equals("dataValidation")) || (localName.Equals("drawing")) || (localName.Equals("drawingHF")) || (localName.Equals("headerFooter")) || (localName.Equals("hyperlinks")) || (localName.Equals("ignoredErrors")) || (localName.Equals("legacyDrawing")) || (localName.Equals("legacyDrawingHF")) || (localName.Equals("mergeCells")) || (localName.Equals("oleObjects")) || (localName.Equals("pageMargins")) || (localName.Equals("pageSetup")) || (localName.Equals("phoneticPr")) || (localName.Equals("picture")) || (localName.Equals("printOptions")) || (localName.Equals("protectedRanges")) || (localName.Equals("rowBreaks")) || (localName.Equals("scenarios")) || (localName.Equals("sheetCalcPr")) || (localName.Equals("sheetPr")) || (localName.Equals("sheetProtection")) || (localName.Equals("sheetViews")) || (localName.Equals("sortState")) || (localName.Equals("tableParts")) || (localName.Equals("webPublishItems")))
            {
               this.MarkPreserved();
            }
         }

         /// <summary>
         /// End tags complete cells, formulas, phonetic runs, text runs and the recorded elements.
         /// The value text of a cell is gathered from its v element or its t elements and is
         /// applied when the c element closes.
         /// </summary>
         protected internal override void OnEndElement(string namespaceUri, string localName, string qualifiedName, bool isEmpty)
         {
            if (localName.Equals("v"))
            {
               this.cellValue = base.GetCurrentRawText();
            }
            else
            {
               if (localName.Equals("f"))
               {
                  // A non-empty formula is given to the engine for the current cell. With a shared
                  // index, the cell that carries the text stores the parsed expression under that
                  // index, and later cells with an empty f and the same index receive a copy. If
                  // parsing fails, nothing is stored, and the followers get no formula.
                  string formula = SpreadsheetHelpers.UnescapeXml(base.GetCurrentRawText());
                  if (formula.Length > 0)
                  {
                     this.sheet.engine.SetCellRawText(this.sheet.sheetIndex, this.currentRow, this.currentColumn, formula);
                  }
                  if (this.sharedFormulaIndex > -1)
                  {
                     if (formula.Length > 0)
                     {
                        try
                        {
                           ExpressionNode expression = this.sheet.engine.GetCellValue(this.sheet.sheetIndex, this.currentRow, this.currentColumn);
                           this.sharedFormulas.J(this.sharedFormulaIndex, expression);
                        }
                        catch (Exception)
                        {
                        }
                     }
                     else
                     {
                        ExpressionNode expression = (ExpressionNode) this.sharedFormulas.Get(this.sharedFormulaIndex);
                        if (expression != null)
                        {
                           this.sheet.engine.SetCellFormula(this.sheet.sheetIndex, this.currentRow, this.currentColumn, expression);
                        }
                     }
                  }
               }
               else if (localName.Equals("c"))
               {
                  // A closing c resets the phonetic state. For type 0 cells, a non-empty value is
                  // an index into the shared strings and is replaced by the string found there.
                  this.phoneticState =  0;
                  string style = this.GetCurrentElementValue("s");
                  string typeName = this.GetCurrentElementValue("t");
                  object sharedString = null;
                  int cellType = SpreadsheetHelpers.ParseCellType(typeName);
                  if ((cellType ==  0) && (!AttributeMatcher.IsNullOrEmpty(this.cellValue)))
                  {
                     sharedString = this.sharedStrings.GetCell(int.Parse(this.cellValue));
                  }
                  // The type is set before the value, so SetCellValue converts the value according
                  // to the type stored in the file.
                  this.sheet.SetCellType(this.currentRow, this.currentColumn, cellType);
                  if (sharedString != null)
                  {
                     this.sheet.SetCellValue(this.currentRow, this.currentColumn, sharedString);
                  }
                  else if (!this.cellValue.Equals(""))
                  {
                     // Text of non-zero types is unescaped. Shared strings, whose value was an
                     // index, arrive through the lookup above instead.
                     if (cellType !=  0)
                     {
                        this.cellValue = SpreadsheetHelpers.UnescapeXml(this.cellValue);
                     }
                     this.sheet.SetCellValue(this.currentRow, this.currentColumn, this.cellValue);
                  }
                  // The cell's style is applied after its value. During reading, SetCellValue's
                  // format check therefore sees only row, column and default formats, not the
                  // cell's own format.
                  if (!style.Equals(""))
                  {
                     CellFormat2 format = this.styles.GetCellFormat(int.Parse(style));

                     this.sheet.SetCellStyle(this.currentRow, this.currentColumn, format);
                  }
               }
               else if (localName.Equals("rPh"))
               {
                  this.phoneticState =  0;
               }
               else if ((localName.Equals("t")) && (this.phoneticState !=  1))
               {
                  // Text runs append to the cell value, so a value split across several t elements
                  // is joined. The t elements inside rPh are skipped.
                  this.cellValue = this.cellValue + base.GetCurrentRawText();
               }
               else if ((localName.Equals("autoFilter")) || (localName.Equals("dimension")) || (localName.Equals("cellWatches")) || (localName.Equals("colBreaks")) || (localName.Equals("cols")) || (localName.Equals("conditionalFormatting")) || (localName.Equals("controls")) || (localName.Equals("customProperties")) || (localName.Equals("customSheetViews")) || (localName.Equals("dataConsolidate")) || (localName.Equals("drawing")) || (localName.Equals("drawingHF")) || (localName.Equals("headerFooter")) || (localName.Equals("hyperlinks")) || (localName.Equals("ignoredErrors")) || (localName.Equals("legacyDrawing")) || (localName.Equals("legacyDrawingHF")) || (localName.Equals("mergeCells")) || (localName.Equals("oleObjects")) || (localName.Equals("pageMargins")) || (localName.Equals("pageSetup")) || (localName.Equals("phoneticPr")) || (localName.Equals("picture")) || (localName.Equals("printOptions")) || (localName.Equals("protectedRanges")) || (localName.Equals("rowBreaks")) || (localName.Equals("scenarios")) || (localName.Equals("sheetCalcPr")) || (localName.Equals("sheetFormatPr")) || (localName.Equals("sheetPr")) || (localName.Equals("sheetProtection")) || (localName.Equals("sheetViews")) || (localName.Equals("sortState")) || (localName.Equals("tableParts")) || (localName.Equals("webPublishItems")))
               {
                  // Records the element's text in document order. GetElementXml returns the first
                  // recorded text for a name, and WriteSheet replays the list in the preserved
                  // layout.
                  this.elements.Add( new Worksheet.SheetXmlHandler.ElementRecord(localName, this.GetCurrentText()));
                  // The pageSetup attributes are kept separately, so GetCurrentRawText can rebuild
                  // the element with the r:id assigned in SaveRelationships.
                  if (localName.Equals("pageSetup"))
                  {
                     this.blackAndWhite = this.GetCurrentElementValue("blackAndWhite");
                     this.cellComments = this.GetCurrentElementValue("cellComments");
                     this.copies = this.GetCurrentElementValue("copies");
                     this.draft = this.GetCurrentElementValue("draft");
                     this.errors = this.GetCurrentElementValue("errors");
                     this.firstPageNumber = this.GetCurrentElementValue("firstPageNumber");
                     this.fitToHeight = this.GetCurrentElementValue("fitToHeight");
                     this.fitToWidth = this.GetCurrentElementValue("fitToWidth");
                     this.horizontalDpi = this.GetCurrentElementValue("horizontalDpi");
                     this.orientation = this.GetCurrentElementValue("orientation");
                     this.pageOrder = this.GetCurrentElementValue("pageOrder");
                     this.paperHeight = this.GetCurrentElementValue("paperHeight");
                     this.paperSize = this.GetCurrentElementValue("paperSize");
                     this.paperWidth = this.GetCurrentElementValue("paperWidth");
                     this.scale = this.GetCurrentElementValue("scale");
                     this.useFirstPageNumber = this.GetCurrentElementValue("useFirstPageNumber");
                     this.usePrinterDefaults = this.GetCurrentElementValue("usePrinterDefaults");
                     this.verticalDpi = this.GetCurrentElementValue("verticalDpi");
                  }
               }
               else if (localName.Equals("dataValidation"))
               {
                  // Each dataValidation element is kept with its sqref for GetDataValidationsXml.
                  this.sheet.AddDataValidation(this.GetCurrentText(), this.GetCurrentElementValue("sqref"));
               }
            }
         }

         /// <summary>
         /// Builds sheetData first, because building it also yields the dimension reference. With
         /// preserveLayout and recorded elements, the original element order is replayed, with
         /// sheetData, dimension and mergeCells regenerated. Otherwise a fixed element order is
         /// written, using defaults where elements were not recorded.
         /// </summary>
         public void WriteSheet(TextBuffer output, bool preserveLayout)
         {
            string[] dimension =  { "" };
            string sheetData = this.BuildSheetData(dimension);
            string dimensionXml = "  <dimension ref=\"" + dimension[0] + "\" />";
            string mergeCellsXml = this.BuildMergeCellsXml();
            output.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>\r\n");
            if ((preserveLayout) && (this.elements.o() > 0))
            {
               for (int j = 0; j < this.elements.o(); j++)
               {
                  Worksheet.SheetXmlHandler.ElementRecord element = (Worksheet.SheetXmlHandler.ElementRecord) this.elements.T(j);
                  string name = element.GetName();
                  if (name.Equals("sheetData"))
                  {
                     output.Append(sheetData);
                  }
                  else if (name.Equals("dimension"))
                  {
                     output.Append(dimensionXml);
                  }
                  else if (name.Equals("mergeCells"))
                  {
                     output.Append(mergeCellsXml);
                  }
                  else
                  {
                     // Other elements, including the recorded worksheet start tag, are written
                     // exactly as they were read.
                     output.Append(element.GetText());
                  }
               }
            }
            else
            {
               // The rebuilt layout relies on ids and table tags assigned by SaveRelationships, so
               // that method must run before this path.
               output.Append(this.worksheetStartTag);
               output.Append(this.GetElementXml("sheetPr"));
               output.Append(dimensionXml);
               this.WriteSheetViews(output);
               this.WriteSheetFormat(output);
               output.Append(this.BuildColumnsXml());
               output.Append(sheetData);
               output.Append(this.GetElementXml("sheetProtection"));
               output.Append(mergeCellsXml);
               output.Append(this.GetElementXml("printOptions"));
               if (this.sheet.IsExtraContentEnabled())
               {
                  output.Append(this.sheet.GetDataValidationsXml());
               }
               string pageMargins = this.GetElementXml("pageMargins");
               // Standard page margins are written when the source had none.
               if (AttributeMatcher.IsNullOrEmpty(pageMargins))
               {
                  output.Append("  <pageMargins left=\"0.7\" right=\"0.7\" top=\"0.75\" bottom=\"0.75\" header=\"0.3\" footer=\"0.3\" />");
               }
               else
               {
                  output.Append(pageMargins);
               }
               // The rebuilt pageSetup element, or "" when the source had none.
               output.Append(this.GetCurrentRawText());
               output.Append(this.GetElementXml("headerFooter"));
               if (this.sheet.HasDrawing())
               {
                  output.Append(SpreadsheetHelpers.FormatWith("<drawing r:id=\"{0}\"/>", new string[] { this.sheet.GetDrawingId() }));
               }
               if (this.sheet.GetCommentCount() > 0)
               {
                  output.Append(SpreadsheetHelpers.FormatWith("<legacyDrawing r:id=\"{0}\"/>", new string[] { this.sheet.GetLegacyDrawingId() }));
               }
               int tableCount = this.sheet.GetTableCount();
               if (tableCount > 0)
               {
                  output.Append("<tableParts count=\"").Append(tableCount).Append("\">");
                  for (int k = 0; k < tableCount; k++)
                  {
                     output.Append("<tablePart r:id=\"").Append(this.sheet.tables.GetTag(k)).Append("\"/>");
                  }
                  output.Append("</tableParts>");
               }
            }
            output.Append("</worksheet>");
         }

         /// <summary>
         /// Copies page setup attributes, the grid-line flag and the start tag. The recorded
         /// elements are appended to the target's list rather than replacing it. The same
         /// ElementRecord objects are shared, which is harmless because their fields cannot be
         /// changed after construction.
         /// </summary>
         public void CopyStateTo(Worksheet.SheetXmlHandler target)
         {
            target.showGridLines = this.showGridLines;
            target.blackAndWhite = this.blackAndWhite;
            target.cellComments = this.cellComments;
            target.copies = this.copies;
            target.draft = this.draft;
            target.errors = this.errors;
            target.firstPageNumber = this.firstPageNumber;
            target.fitToHeight = this.fitToHeight;
            target.fitToWidth = this.fitToWidth;
            target.horizontalDpi = this.horizontalDpi;
            target.orientation = this.orientation;
            target.pageOrder = this.pageOrder;
            target.paperHeight = this.paperHeight;
            target.paperSize = this.paperSize;
            target.paperWidth = this.paperWidth;
            target.scale = this.scale;
            target.useFirstPageNumber = this.useFirstPageNumber;
            target.usePrinterDefaults = this.usePrinterDefaults;
            target.verticalDpi = this.verticalDpi;
            target.worksheetStartTag = this.worksheetStartTag;
            for (int i = 0; i < this.elements.o(); i++)
            {
               target.elements.Add(this.elements.T(i));
            }
         }

         public void SetPageSetupRelId(string relationId)
         {
            this.pageSetupRelId = relationId;
         }

         /// <summary>
         /// Walks the type grid cell by cell. A row element opens whenever the row index changes,
         /// and a cell is written when it has a value, a style or an engine formula. The smallest
         /// and largest row and column seen are tracked and returned through dimension[0] as a
         /// range, or "A1" when the grid is empty.
         /// </summary>
         private string BuildSheetData(string[] dimension)
         {
            TextBuffer output = new TextBuffer();
            output.Append("  <sheetData>");
            object[] cellType = new object[1];
            int[] rowIndex = new int[1];
            int[] columnIndex = new int[1];
            int lastRow = -1;
            int minRow = 2147483647;
            int maxRow = -1;
            int minColumn = 2147483647;
            int maxColumn = -1;
            MessageList columnNames = new MessageList();
            SheetEngine formulaEngine = this.sheet.engine;
            this.sheet.cellTypes.ResetIterator();
            string rowNumber = null;
            while (this.sheet.cellTypes.NextCell(rowIndex, columnIndex, cellType))
            {
               // Column names are built once, on the first cell, for every column below
               // GetMaxColumn. They are then looked up by index.
               if (columnNames.o() == 0)
               {
                  for (int i = 0; i < this.sheet.GetMaxColumn(); i++)
                  {
                     columnNames.y(i, SpreadsheetHelpers.ColumnIndexToName(i));
                  }
               }
               // A change of row closes the previous row and opens a new one with its 1-based
               // number. For example, row index 9 is written as r="10".
               if (rowIndex[0] != lastRow)
               {
                  rowNumber = (rowIndex[0] + 1) + "";
                  if (lastRow >= 0)
                  {
                     output.Append("</row>");
                  }
                  output.Append("<row r=\"").Append(rowNumber).Append("\"");
                  CellFormat2 rowStyle = this.sheet.rowColumnStore.GetRowStyle(rowIndex[0]);
                  double height = this.sheet.rowColumnStore.GetRowHeight(rowIndex[0]);
                  bool hidden = false;
                  Worksheet.RowColumnStore.RowInfo rowInfo = this.sheet.rowColumnStore.GetRowInfo(rowIndex[0]);
                  if (rowInfo != null)
                  {
                     height = rowInfo.height;
                     hidden = rowInfo.hidden;
                  }
                  if (rowStyle != null)
                  {
                     output.Append(SpreadsheetHelpers.FormatWith(" s=\"{0}\"  customFormat=\"1\"", new string[] { SpreadsheetHelpers.IntToText(this.styles.AddCellFormat(rowStyle)) }));
                  }
                  // Written only when the height differs from the -1.0 "not set" marker.
                  if (height +  1.0 !=  0.0)
                  {
                     output.Append(SpreadsheetHelpers.FormatWith(" ht=\"{0}\"  customHeight=\"1\"", new string[] { SpreadsheetHelpers.DoubleToText(height) }));
                  }
                  if (hidden)
                  {
                     output.Append(" hidden=\"1\"");
                  }
                  output.Append(">");
                  lastRow = rowIndex[0];
               }
               string value = (string) this.sheet.values.GetValueAt(rowIndex[0], columnIndex[0]);
               CellFormat2 style;
               // Cells without a value use only their own style, so empty cells are not padded
               // with row or column styles. Cells with a value use the effective format and style,
               // which fall back to row, column and defaults.
               if (AttributeMatcher.IsNullOrEmpty(value))
               {
                  style = this.sheet.GetCellStyle(rowIndex[0], columnIndex[0]);
               }
               else
               {
                  style = new CellFormat2(this.sheet.GetEffectiveFormat(rowIndex[0], columnIndex[0]), this.sheet.GetEffectiveStyle(rowIndex[0], columnIndex[0]));
               }
               string formula = formulaEngine.GetCellFormula(this.sheet.sheetIndex, rowIndex[0], columnIndex[0]);
               if ((value != null) || (style != null) || (formula != null))
               {
                  output.Append("<c r=\"").Append(columnNames.T(columnIndex[0])).Append(rowNumber).Append("\"");
                  if (style != null)
                  {
                     int styleIndex = this.styles.AddCellFormat(style);
                     // Style index 0 is left out, as the default style.
                     if (styleIndex > 0)
                     {
                        output.Append(" s=\"").Append(styleIndex).Append("\"");
                     }
                  }
                  if ((value != null) || (formula != null))
                  {
                     int type = (int) cellType[0];
                     // Type 1 cells get no t attribute. Every other type is named through
                     // CellTypeName.
                     if (type !=  1)
                     {
                        output.Append(" t=\"").Append(SpreadsheetHelpers.CellTypeName(type)).Append("\">");
                     }
                     else
                     {
                        output.Append(">");
                     }
                     if (formula != null)
                     {
                        output.Append(" <f>").Append(SpreadsheetHelpers.EscapeXml(formula)).Append("</f>");
                        // A formula cell with no stored value gets an empty v element after its
                        // formula.
                        if (value == null)
                        {
                           output.Append("<v/>");
                        }
                     }
                     if (value != null)
                     {
                        string storedValue = value;
                        // Type 0 values are written as their shared-string index, obtained from
                        // the shared strings. Type 5 values are written as inline text instead of
                        // a v element.
                        if (type ==  0)
                        {
                           storedValue = this.sharedStrings.GetIndex(value) +"";
                        }
                        if (type !=  5)
                        {
                           output.Append("<v>").Append(SpreadsheetHelpers.EscapeXml(storedValue)).Append("</v>");
                        }
                        else
                        {
                           output.Append("<is><t>").Append(SpreadsheetHelpers.EscapeXml(value)).Append("</t></is>");
                        }
                     }
                     output.Append("</c>");
                  }
                  else
                  {
                     output.Append("/>");
                  }
               }
               // The bounds include every iterated cell, even those not written because they have
               // no value, style or formula.
               if (rowIndex[0] < minRow)
               {
                  minRow = rowIndex[0];
               }
               if (rowIndex[0] > maxRow)
               {
                  maxRow = rowIndex[0];
               }
               if (columnIndex[0] < minColumn)
               {
                  minColumn = columnIndex[0];
               }
               if (columnIndex[0] <= maxColumn)
               {
                  continue;
               }
               maxColumn = columnIndex[0];
            }
            if (lastRow >= 0)
            {
               output.Append("</row>");
            }
            if ((maxRow < 0) || (maxColumn < 0))
            {
               dimension[0] = "A1";
            }
            else
            {
               dimension[0] = SpreadsheetHelpers.ToRangeReference(minRow, minColumn, maxRow, maxColumn);
            }
            output.Append("  </sheetData>");
            return output.ToString();
         }

         /// <summary>
         /// Groups consecutive stored columns that have equal attribute strings into col elements
         /// with 1-based min and max. For example, columns 0 and 1 with width 20 and column 2 with
         /// width 30 produce min=1 max=2 and then min=3 max=3. When the scan ends, columnIndex
         /// still holds the last found column and closes the final run.
         /// </summary>
         private string BuildColumnsXml()
         {
            TextBuffer output = new TextBuffer();
            string attributes = "";
            int firstColumn = 0;
            string previousAttributes = "";
            int[] columnIndex = new int[1];
            Worksheet.RowColumnStore.ColumnInfo2[] columnInfo = new Worksheet.RowColumnStore.ColumnInfo2[1];

            Worksheet.RowColumnStore store = this.sheet.rowColumnStore;
            store.SetScanCursor(0);
            while (store.TryGetNext(columnIndex, columnInfo, 1))
            {
               CellFormat2 style = null;
               if ((columnInfo[0].color != null) || (columnInfo[0].format != null))
               {
                  style = new CellFormat2(columnInfo[0].format, columnInfo[0].color);
               }
               string styleAttribute = "";
               string hiddenAttribute = "";
               string customWidthAttribute = "";
               if (style != null)
               {
                  int styleIndex = this.styles.AddCellFormat(style);
                  if (styleIndex !=  0)
                  {
                     styleAttribute = " style=\"" + styleIndex + "\"";
                  }
               }
               double width = columnInfo[0].width;
               // A width of -1.0 means none is stored. The sheet's default width is written
               // instead, without customWidth.
               if (width +  1.0 ==  0.0)
               {
                  width = (double) this.sheet.defaultColumnWidth;
               }
               else
               {
                  customWidthAttribute = " customWidth=\"1\" ";
               }
               if (columnInfo[0].hidden)
               {
                  hiddenAttribute = " hidden=\"1\"";
               }
               attributes = " width=\"" + SpreadsheetHelpers.DoubleToText(width) + "\"" + styleAttribute + hiddenAttribute + customWidthAttribute;
               // A change of attributes closes the run held so far. Its max is the current 0-based
               // index, which is the 1-based number of the previous column.
               if ((!attributes.Equals(previousAttributes)) && (!previousAttributes.Equals("")))
               {
                  output.Append(SpreadsheetHelpers.FormatWith("<col min=\"{0}\" max=\"{1}\"" + previousAttributes + " />", new string[] { SpreadsheetHelpers.IntToText(firstColumn), SpreadsheetHelpers.IntToText(columnIndex[0]) }));
                  firstColumn = columnIndex[0] + 1;
                  previousAttributes = attributes;
               }
               else if (!attributes.Equals(previousAttributes))
               {
                  firstColumn = columnIndex[0] + 1;
                  previousAttributes = attributes;
               }
            }
            if (!previousAttributes.Equals(""))
            {
               output.Append(SpreadsheetHelpers.FormatWith("<col min=\"{0}\" max=\"{1}\"" + previousAttributes + " />", new string[] { SpreadsheetHelpers.IntToText(firstColumn), SpreadsheetHelpers.IntToText(columnIndex[0] + 1) }));
            }
            if (!output.ToString().Equals(""))
            {
               return "<cols>" + output.ToString() + "</cols>";
            }
            return "";
         }

         /// <summary>
         /// Writes every merged range as it stands now, after any shifts, with a count attribute.
         /// Returns "" when there are none.
         /// </summary>
         private string BuildMergeCellsXml()
         {
            TextBuffer output = new TextBuffer();
            int count = this.sheet.mergedRanges.Count();
            if (count > 0)
            {
               output.Append("<mergeCells count=\"" + count + "\">");
               for (int j = 0; j < count; j++)
               {
                  output.Append("<mergeCell ref=\"" + this.sheet.mergedRanges.GetRange(j).ToReference() + "\" />");
               }
               output.Append("</mergeCells>");
            }
            return output.ToString();
         }

         /// <summary>
         /// Rebuilds pageSetup only if one was recorded while reading. Each captured attribute is
         /// added when non-empty, and r:id is added when SaveRelationships has set it.
         /// </summary>
         public string GetCurrentRawText()
         {
            TextBuffer output = new TextBuffer();
            if (this.GetElementXml("pageSetup").Length > 0)
            {
               output.Append("<pageSetup");
               if (!AttributeMatcher.IsNullOrEmpty(this.blackAndWhite))
               {
                  output.Append(SpreadsheetHelpers.FormatWith(" blackAndWhite=\"{0}\"", new string[] { this.blackAndWhite }));
               }
               if (!AttributeMatcher.IsNullOrEmpty(this.cellComments))
               {
                  output.Append(SpreadsheetHelpers.FormatWith(" cellComments=\"{0}\"", new string[] { this.cellComments }));
               }
               if (!AttributeMatcher.IsNullOrEmpty(this.copies))
               {
                  output.Append(SpreadsheetHelpers.FormatWith(" copies=\"{0}\"", new string[] { this.copies }));
               }
               if (!AttributeMatcher.IsNullOrEmpty(this.draft))
               {
                  output.Append(SpreadsheetHelpers.FormatWith(" draft=\"{0}\"", new string[] { this.draft }));
               }
               if (!AttributeMatcher.IsNullOrEmpty(this.errors))
               {
                  output.Append(SpreadsheetHelpers.FormatWith(" errors=\"{0}\"", new string[] { this.errors }));
               }
               if (!AttributeMatcher.IsNullOrEmpty(this.firstPageNumber))
               {
                  output.Append(SpreadsheetHelpers.FormatWith(" firstPageNumber=\"{0}\"", new string[] { this.firstPageNumber }));
               }
               if (!AttributeMatcher.IsNullOrEmpty(this.fitToHeight))
               {
                  output.Append(SpreadsheetHelpers.FormatWith(" fitToHeight=\"{0}\"", new string[] { this.fitToHeight }));
               }
               if (!AttributeMatcher.IsNullOrEmpty(this.fitToWidth))
               {
                  output.Append(SpreadsheetHelpers.FormatWith(" fitToWidth=\"{0}\"", new string[] { this.fitToWidth }));
               }
               if (!AttributeMatcher.IsNullOrEmpty(this.horizontalDpi))
               {
                  output.Append(SpreadsheetHelpers.FormatWith(" horizontalDpi=\"{0}\"", new string[] { this.horizontalDpi }));
               }
               if (!AttributeMatcher.IsNullOrEmpty(this.pageSetupRelId))
               {
                  output.Append(SpreadsheetHelpers.FormatWith(" r:id=\"{0}\"", new string[] { this.pageSetupRelId }));
               }
               if (!AttributeMatcher.IsNullOrEmpty(this.orientation))
               {
                  output.Append(SpreadsheetHelpers.FormatWith(" orientation=\"{0}\"", new string[] { this.orientation }));
               }
               if (!AttributeMatcher.IsNullOrEmpty(this.pageOrder))
               {
                  output.Append(SpreadsheetHelpers.FormatWith(" pageOrder=\"{0}\"", new string[] { this.pageOrder }));
               }
               if (!AttributeMatcher.IsNullOrEmpty(this.paperHeight))
               {
                  output.Append(SpreadsheetHelpers.FormatWith(" paperHeight=\"{0}\"", new string[] { this.paperHeight }));
               }
               if (!AttributeMatcher.IsNullOrEmpty(this.paperSize))
               {
                  output.Append(SpreadsheetHelpers.FormatWith(" paperSize=\"{0}\"", new string[] { this.paperSize }));
               }
               if (!AttributeMatcher.IsNullOrEmpty(this.paperWidth))
               {
                  output.Append(SpreadsheetHelpers.FormatWith(" paperWidth=\"{0}\"", new string[] { this.paperWidth }));
               }
               if (!AttributeMatcher.IsNullOrEmpty(this.scale))
               {
                  output.Append(SpreadsheetHelpers.FormatWith(" scale=\"{0}\"", new string[] { this.scale }));
               }
               if (!AttributeMatcher.IsNullOrEmpty(this.useFirstPageNumber))
               {
                  output.Append(SpreadsheetHelpers.FormatWith(" useFirstPageNumber=\"{0}\"", new string[] { this.useFirstPageNumber }));
               }
               if (!AttributeMatcher.IsNullOrEmpty(this.usePrinterDefaults))
               {
                  output.Append(SpreadsheetHelpers.FormatWith(" usePrinterDefaults=\"{0}\"", new string[] { this.usePrinterDefaults }));
               }
               if (!AttributeMatcher.IsNullOrEmpty(this.verticalDpi))
               {
                  output.Append(SpreadsheetHelpers.FormatWith(" verticalDpi=\"{0}\"", new string[] { this.verticalDpi }));
               }
               output.Append("/>");
            }
            return output.ToString();
         }

         /// <summary>
         /// The pane is written with xSplit and ySplit taken from the frozen pane's column and row,
         /// leaving out any split that is 0. Its top-left cell is the same range.
         /// </summary>
         private void WriteSheetViews(TextBuffer output)
         {
            output.Append("  <sheetViews>");
            output.Append("<sheetView");
            if (!this.showGridLines)
            {
               output.Append(" showGridLines=\"0\"");
            }
            output.Append(" workbookViewId=\"0\">");
            string xSplit = "";
            string ySplit = "";
            if (this.sheet.frozenPane.firstColumn > 0)
            {
               xSplit = SpreadsheetHelpers.FormatWith(" xSplit=\"{0}\"", new string[] { SpreadsheetHelpers.IntToText(this.sheet.frozenPane.firstColumn) });
            }
            if (this.sheet.frozenPane.firstRow > 0)
            {
               ySplit = SpreadsheetHelpers.FormatWith(" ySplit=\"{0}\"", new string[] { SpreadsheetHelpers.IntToText(this.sheet.frozenPane.firstRow) });
            }
            if (!this.sheet.frozenPane.IsUnset())
            {
               output.Append(SpreadsheetHelpers.FormatWith("<pane " + xSplit + ySplit + " topLeftCell=\"{0}\" state=\"frozen\"/>", new string[] { this.sheet.frozenPane.ToReference() }));
            }
            output.Append("</sheetView>");
            output.Append("  </sheetViews>");
         }

         private void WriteSheetFormat(TextBuffer output)
         {
            output.Append("  <sheetFormatPr ");
            output.Append(" defaultColWidth=\"" + SpreadsheetHelpers.DoubleToText(this.sheet.defaultColumnWidth) + "\"");
            output.Append(" defaultRowHeight=\"" + SpreadsheetHelpers.DoubleToText(this.sheet.defaultRowHeight) + "\"");
            output.Append("/>");
         }

         /// <summary>
         /// Returns the text of the first recorded element with that name, or "" when none was
         /// recorded.
         /// </summary>
         public string GetElementXml(string name)
         {
            for (int i = 0; i < this.elements.o(); i++)
            {
               Worksheet.SheetXmlHandler.ElementRecord element = (Worksheet.SheetXmlHandler.ElementRecord) this.elements.T(i);
               if (element.GetName().Equals(name))
               {
                  return element.GetText();
               }
            }
            return "";
         }
         /// <summary>
         /// A name and its raw XML text, fixed at construction. Nothing in this class changes them
         /// afterwards.
         /// </summary>
         private sealed class ElementRecord
         {
            public ElementRecord(string name, string text)
            {
               this.name = name;
               this.text = text;
            }
            public string GetText()
            {
               return this.text;
            }
            public string GetName()
            {
               return this.name;
            }
            private string text;
            private string name;

         }
         /// <summary>
         /// The shared-string reader and style manager come from the workbook, so the sheet's style
         /// indexes and shared-string indexes resolve against workbook-wide tables.
         /// </summary>
         public SheetXmlHandler(Worksheet sheet)
         {
            this.sheet = sheet;
            this.sharedStrings = this.sheet.GetWorkbook().GetSharedStrings();
            this.styles = this.sheet.GetWorkbook().GetStyles();
            this.SetCheckPendingException(this.sheet.GetWorkbook().IsNotifyEnabled());
         }

         /// <summary>
         /// Resets the shared-string reader and style manager obtained from the workbook in the
         /// constructor, not only this sheet's handler state.
         /// </summary>
         public void Reset()
         {
            this.sharedStrings.Reset();
            this.styles.Reset();
            this.SetCheckPendingException( true);
         }
         private Worksheet sheet;
         /// <summary>
         /// si of the formula currently being read, or -1 when it is not a shared formula.
         /// </summary>
         private int sharedFormulaIndex;
         private WorksheetReader sharedStrings;
         private StyleSheetManager styles;
         private string blackAndWhite;
         private string cellComments;
         private string copies;
         private string draft;
         private string errors;
         private string firstPageNumber;
         private string fitToHeight;
         private string fitToWidth;
         private string horizontalDpi;
         private string orientation;
         private string pageOrder;
         private string paperHeight;
         private string paperSize;
         private string paperWidth;
         private string scale;
         private string useFirstPageNumber;
         private string usePrinterDefaults;
         private string verticalDpi;
         private string pageSetupRelId;
         /// <summary>
         /// Value text of the cell currently being read. It is reset by each c start tag and filled
         /// by v and t end tags.
         /// </summary>
         private string cellValue = "";
         private bool showGridLines = true;
         /// <summary>
         /// Parsed expressions of shared formulas, keyed by their si index.
         /// </summary>
         private PropertyDictionary sharedFormulas = new PropertyDictionary();
         private MessageList elements = new MessageList();
         private bool firstCellInRow = true;
         /// <summary>
         /// Default start tag, used for the rebuilt layout when the source had no worksheet element
         /// recorded.
         /// </summary>
         private string worksheetStartTag = "<worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\">";
      }
      /// <summary>
      /// One dataValidation element. It keeps the original XML, the parsed ranges, and the
      /// reference as read together with its reformatted form, so that GetXml can tell whether the
      /// ranges have changed since reading.
      /// </summary>
      internal sealed class DataValidationEntry
      {
         public DataValidationEntry(Worksheet sheet, string xml, string reference)
         {
            this.xml = xml;
            this.ranges = this.ParseRanges(sheet, reference);
            // Index 0 holds the sqref exactly as read, to find it in the XML. Index 1 holds the
            // same ranges as FormatRanges writes them, to compare with later output.
            this.originalReference = new string[] { reference, this.FormatRanges(this.ranges) };
         }

         public RangeSet GetCellRanges()
         {
            return this.ranges;
         }

         /// <summary>
         /// Returns the original XML while the ranges reformat to the same text as at load.
         /// Otherwise it replaces the first occurrence of the original sqref with the current
         /// ranges. The RangeSet is handed out by GetCellRanges, so changes made through it show up
         /// here.
         /// </summary>
         public string GetXml()
         {
            string currentReference = this.FormatRanges(this.ranges);
            if (this.originalReference[1].Equals(currentReference))
            {
               return this.xml;
            }
            int position = this.xml.IndexOf(this.originalReference[0]);
            // The replacement happens only when the sqref is found at a position above 0.
            // Otherwise the original XML is returned.
            if (position > 0)
            {
               return StringHelper.Substring(this.xml, 0, position) + currentReference + StringHelper.Substring(this.xml, position + this.originalReference[0].Length);
            }
            return this.xml;
         }

         /// <summary>
         /// sqref holds ranges separated by spaces. Whole-row references are widened to all columns
         /// and whole-column references to all rows, so the IsInMerged checks can compare plain
         /// bounds.
         /// </summary>
         private RangeSet ParseRanges(Worksheet sheet, string reference)
         {
            RangeSet result = new RangeSet(sheet);
            foreach (string part in AttributeMatcher.Split(reference, true, ' '))
            {
               CellRange2 range = new CellRange2(0, 0);
               CellRange2.ParseReference(part, range);
               if (range.kind ==  2)
               {
                  range.firstColumn =  0;
                  range.lastColumn =  16383;
               }
               else if (range.kind ==  1)
               {
                  range.firstRow =  0;
                  range.lastRow =  1048575;
               }
               result.Add(range);
            }
            return result;
         }

         /// <summary>
         /// Joins the references with single spaces and drops the trailing space. For example, two
         /// ranges give "A1:B2 D4", and an empty set gives "".
         /// </summary>
         private string FormatRanges(RangeSet ranges)
         {
            TextBuffer output = new TextBuffer();
            for (int i = 0; i < ranges.Count(); i++)
            {
               CellRange2 range = ranges.GetRange(i);
               output.Append(range.ToReference()).Append(' ');
            }
            if (output.Length() > 0)
            {
               output.SetLength(output.Length() - 1);
            }
            return output.ToString();
         }
         private string xml;
         private string[] originalReference;
         private RangeSet ranges;
      }
   }
}
