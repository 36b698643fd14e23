/*
 * Reads one worksheet part and hands out its cells one at a time. The constructor turns a sheet
 * name into a part path through the workbook's relationship id and the relationships reader.
 * MoveToNextCell advances the session until SetFlag and ClearFlag have buffered at least one cell
 * with text, then serves buffered cells in order. The cell getters read the current cell and need
 * a successful move first. Column styles and the dimension are collected along the way from col
 * and dimension elements.
 */
using System;namespace SharePointConnector{
    internal class WorksheetReader2 : QueryBase
    {
        private CellData currentCell;
        private string cellType;
        private string cellStyleId;
        private string dimension;
        private MessageList columnStyles;
        private string sheetName;
        /// <summary>
        /// Set to 1 while inside an rPh element, so that run's t text is kept out of the cell
        /// value, and 0 otherwise.
        /// </summary>
        private int phoneticState;
        private int currentRow = -1;
        private int currentColumn = -1;
        private MessageList pendingCells = new MessageList();
        /// <summary>
        /// Starts at -1 so the first increment lands on index 0 of any cells already buffered.
        /// </summary>
        private int pendingIndex = -1;
        public WorksheetReader2(LineReaderBase reader, object options, string sheetName, WorkbookReader workbook, RelationshipsReader relationships) : base(reader, options)
        {
            string path = this.ResolveSheetPath(sheetName, workbook, relationships);
            base.session.Open(path);
            this.columnStyles = new MessageList();
            this.sheetName = sheetName;
        }
        public bool MoveToNextCell()
        {
            this.pendingIndex++;
            if (this.pendingIndex < this.pendingCells.o())
            {
                this.currentCell = (WorksheetReader2.CellData)this.pendingCells.o(this.pendingIndex);
                return true;
            }
            // Once the batch is used up, a new list is started and the session advances until a
            // ReadNext call leaves a cell in it or input ends. Index 0 is then served directly,
            // and the next call's increment moves on to 1.
            this.pendingCells = new MessageList();
            this.pendingIndex = 0;
            while (base.session.ReadNext())
            {
                if (this.pendingCells.o() > 0)
                {
                    break;
                }
            }
            if (this.pendingCells.o() > 0)
            {
                this.currentCell = (WorksheetReader2.CellData)this.pendingCells.o(this.pendingIndex);
                return true;
            }
            // At end of input the current cell is cleared, so any getter called now raises error
            // 551.
            this.currentCell = null;
            return false;
        }
        public string GetSheetName()
        {
            return this.sheetName;
        }
        public int GetCellColumn()
        {
            this.EnsureCurrentCell();
            return this.currentCell.Column;
        }
        public int GetCellRow()
        {
            this.EnsureCurrentCell();
            return this.currentCell.Row;
        }
        public string GetCellDataType(StylesReader styles)
        {
            this.EnsureCurrentCell();
            // Only numeric cells are checked for a date format; other types return their raw type
            // code.
            if ("n".Equals(this.currentCell.Type))
            {
                string format = null;
                if (!AttributeMatcher.IsNullOrEmpty(this.currentCell.StyleId))
                {
                    // The cell's own s index comes first, and if parsing or lookup throws, style
                    // 0's format is used instead. Without an s attribute, the column's recorded
                    // style is used when there is one.
                    try
                    {
                        format = styles.GetFormatCodeAt(AttributeMatcher.ParseInt(this.currentCell.StyleId, 0));
                    }
                    catch (System.Exception)
                    {
                        format = styles.GetFormatCodeAt(0);
                    }
                }
                else if (this.currentCell.Column < this.columnStyles.o())
                {
                    object style = this.columnStyles.T(this.currentCell.Column);
                    if (style != null)
                    {
                        format = styles.GetFormatCodeAt((int)style);
                    }
                }
                // Example: a cell with no t attribute and s="3", whose xf 3 holds a date format
                // code, reports "date" instead of "n".
                if (!AttributeMatcher.IsNullOrEmpty(format) && SpreadsheetHelpers.IsDateFormat(format))
                {
                    return "date";
                }
            }
            return this.currentCell.Type;
        }
        public string GetSharedStringValue(SharedStringsReader strings)
        {
            this.EnsureCurrentCell();
            string value;
            // Only "s" cells with a value are treated as a shared string index, and a failed parse
            // or lookup falls back to entry 0. Any other cell returns its raw text.
            if ("s".Equals(this.currentCell.Type) && !AttributeMatcher.IsNullOrEmpty(this.currentCell.Value))
            {
                try
                {
                    value = strings.GetPlainString(AttributeMatcher.ParseInt(this.currentCell.Value, 0));
                }
                catch (System.Exception)
                {
                    value = strings.GetPlainString(0);
                }
            }
            else
            {
                return this.currentCell.Value;
            }
            return value;
        }
        /// <summary>
        /// Same lookup as GetSharedStringValue, returning the rich text form instead.
        /// </summary>
        public string GetFormattedStringValue(SharedStringsReader strings)
        {
            this.EnsureCurrentCell();
            string value;
            if ("s".Equals(this.currentCell.Type) && !AttributeMatcher.IsNullOrEmpty(this.currentCell.Value))
            {
                try
                {
                    value = strings.GetFormattedString(AttributeMatcher.ParseInt(this.currentCell.Value, 0));
                }
                catch (System.Exception)
                {
                    value = strings.GetFormattedString(0);
                }
            }
            else
            {
                return this.currentCell.Value;
            }
            return value;
        }
        public override void SetFlag(string name, bool selfClosing)
        {
            if (name.Equals("row"))
            {
                try
                {
                    // The r attribute is 1-based, so r="3" gives row 2. A parse failure is
                    // rethrown as an EngineException.
                    this.currentRow = AttributeMatcher.ParseInt(this.settings.GetAttribute("r"), 0) - 1;
                }
                catch (System.Exception ex)
                {
                    throw new EngineException(ex);
                }
            }
            else if (name.Equals("c"))
            {
                // Clearing at each cell start keeps text captured since the previous cell,
                // including extLst content, out of this cell's value.
                this.buffer.SetLength(0);
                this.currentColumn = SpreadsheetHelpers.ColumnNameToIndex(this.settings.GetAttribute("r"));
                this.cellType = this.settings.GetAttribute("t");
                if (AttributeMatcher.IsNullOrEmpty(this.cellType))
                {
                    // A missing t attribute means a numeric cell, as the spreadsheet format
                    // defines.
                    this.cellType = "n";
                }
                this.cellStyleId = this.settings.GetAttribute("s");
            }
            else if (name.Equals("v"))
            {
                this.capturing = true;
            }
            else if (name.Equals("dimension"))
            {
                this.dimension = this.settings.GetAttribute("ref");
            }
            else if (name.Equals("col"))
            {
                string style = this.settings.GetAttribute("style");
                string min = this.settings.GetAttribute("min");
                string max = this.settings.GetAttribute("max");
                // Only applies when all three attributes are present. The span is clamped to
                // columns 1 to 16384 and stored 0-based, so min 2, max 4 and style 7 give columns
                // 1, 2 and 3 style 7.
                if (!style.Equals("") && !min.Equals("") && !max.Equals(""))
                {
                    int last = Math.Min(int.Parse(max), 16384);
                    int first = Math.Max(int.Parse(min), 1);
                    int styleIndex = int.Parse(style);
                    for (int column = first - 1; column < last; column++)
                    {
                        SpreadsheetHelpers.EnsureCapacity(this.columnStyles, column);
                        this.columnStyles.o(styleIndex, column);
                    }
                }
            }
            else if (name.Equals("rPh"))
            {
                this.phoneticState = 1;
            }
            else if (name.Equals("t") && this.phoneticState != 1)
            {
                // Inline t text is captured unless it sits inside a phonetic run.
                this.capturing = true;
            }
            else if (name.Equals("extLst"))
            {
                this.capturing = true;
            }
        }
        public override void ClearFlag(string name, bool selfClosing)
        {
            if (name.Equals("v") || name.Equals("t") || name.Equals("extLst"))
            {
                this.capturing = false;
            }
            else if (name.Equals("rPh"))
            {
                this.phoneticState = 0;
            }
            else if (name.Equals("c"))
            {
                // A cell with no captured text is never buffered, so empty styled cells never
                // reach MoveToNextCell. Type and style are reset for the next c element, while row
                // and column keep their values until the next row or c start.
                if (this.buffer.Length() > 0)
                {
                    WorksheetReader2.CellData cell = new WorksheetReader2.CellData();
                    cell.Row = this.currentRow;
                    cell.Column = this.currentColumn;
                    cell.Value = SpreadsheetHelpers.UnescapeXml(this.buffer.ToString());
                    cell.Type = this.cellType;
                    cell.StyleId = this.cellStyleId;
                    this.pendingCells.Add(cell);
                }
                this.phoneticState = 0;
                this.cellStyleId = null;
                this.cellType = null;
            }
        }
        public string GetDimension()
        {
            // Reads ahead until a dimension element has been seen, or returns null if input ends
            // first. Cells met while reading ahead stay in pendingCells, and MoveToNextCell still
            // serves them.
            do
            {
            }
            while (this.dimension == null && base.session.ReadNext());
            return this.dimension;
        }
        public string GetColumnFormat(int column, StylesReader styles)
        {
            // Gives null when the column has no recorded style; otherwise returns the style's
            // format code as classified by ClassifyFormat.
            if (column < this.columnStyles.o())
            {
                object style = this.columnStyles.T(column);
                if (style != null)
                {
                    return SpreadsheetHelpers.ClassifyFormat(styles.GetFormatCodeAt((int)style));
                }
            }
            return null;
        }
        private void EnsureCurrentCell()
        {
            if (this.currentCell == null)
            {
                throw new EngineException(551, "CurrentCell is null, please read first");
            }
        }
        private string ResolveSheetPath(string sheetName, WorkbookReader workbook, RelationshipsReader relationships)
        {
            string relationId = workbook.GetSheetRelationId(sheetName);
            // GetSheetRelationId already raises error 553 for unknown names, so this check covers
            // a sheet whose relationship id is empty.
            if (AttributeMatcher.IsNullOrEmpty(relationId))
            {
                throw new EngineException(553, "The sheetId could not be found in workbook: " + sheetName + ".");
            }
            return relationships.ResolveTargetPath(relationId);
        }
        /// <summary>
        /// Snapshot of one buffered cell: 0-based row, column from ColumnNameToIndex, unescaped
        /// text, type code defaulting to "n", and the raw s attribute, which may be null.
        /// </summary>
        internal sealed class CellData
        {
            public int Row;
            public int Column;
            public string Value;
            public string Type;
            public string StyleId;
        }
    }
}
