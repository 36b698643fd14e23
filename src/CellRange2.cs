/*
 * Describes a rectangular block of cells by inclusive first and last row and column, plus a kind
 * code. ParseReference fills an existing instance from text, ordering the two ends so that first
 * never exceeds last. It also sets kind when the rows or columns cover their whole span, and
 * RangeSet later widens ranges by that kind. ToReference turns the bounds back into text.
 */
using System;namespace SharePointConnector{
    internal class CellRange2{
        /// <summary>
        /// 0 for a plain range, 1 when rows span 0 to 1048575, 2 when columns span 0 to 16383, and
        /// 3 when both do; a span of -1 to -1 counts as full too.
        /// </summary>
        public int kind;
        private static int IndexOfColon(string text)
        {
            for (int length = text.Length, i = 0; i < length; i++)
            {
                if (text[i] == ':')
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Kind is reset to 0 first so a reused instance never keeps a stale kind. Empty input
        /// raises error 502, as does a colon with nothing on one side.
        /// </summary>
        public static void ParseReference(string reference, CellRange2 range)
        {
            if (AttributeMatcher.IsNullOrEmpty(reference))
            {
                throw new EngineException(502, "Cell name is null or empty");
            }
            int colon = -1;
            range.kind = 0;
            string end;
            long address;
            if ((colon = CellRange2.IndexOfColon(reference)) != -1)
            {
                string start = StringHelper.Substring(reference, 0, colon);
                end = StringHelper.Substring(reference, colon + 1);
                if (AttributeMatcher.IsNullOrEmpty(start) || AttributeMatcher.IsNullOrEmpty(end))
                {
                    throw new EngineException(502, "Invalid cell name: " + reference + ".");
                }
                // ParseCellAddress packs a cell into one long: the low 32 bits hold the column and
                // the next 32 bits the row.
                address = (long)SpreadsheetHelpers.ParseCellAddress(start);
                int startColumn = (int)address;
                int startRow = (int)(address >> 32 & 4294967295L);
                address = (long)SpreadsheetHelpers.ParseCellAddress(end);
                int endColumn = (int)address;
                int endRow = (int)(address >> 32 & 4294967295L);
                // Each axis is ordered on its own, so a start at row 5 column 2 with an end at row
                // 3 column 7 gives rows 3 to 5 and columns 2 to 7.
                range.firstRow = ((startRow < endRow) ? startRow : endRow);
                range.lastRow = ((startRow > endRow) ? startRow : endRow);
                range.firstColumn = ((startColumn < endColumn) ? startColumn : endColumn);
                range.lastColumn = ((startColumn > endColumn) ? startColumn : endColumn);
                if ((range.firstRow == 0 && range.lastRow == 1048575) || (range.firstRow == -1 && range.lastRow == -1))
                {
                    range.kind = 1;
                }
                // A span over every column marks the range as covering whole rows, or the whole
                // sheet when it also spans every row.
                if ((range.firstColumn == 0 && range.lastColumn == 16383) || (range.firstColumn == -1 && range.lastColumn == -1))
                {
                    range.kind = (range.kind == 1) ? 3 : 2;
                    return;
                }
            }
            else
            {
                // Without a colon the text names one cell, so first and last coincide and kind
                // stays 0.
                address = (long)SpreadsheetHelpers.ParseCellAddress(reference);
                range.firstColumn = (range.lastColumn = (int)address);
                range.firstRow = (range.lastRow = (int)(address >> 32 & 4294967295L));
            }
        }
        /// <summary>
        /// Every bound starts at -1, which IsUnset treats as no range; the private constructor
        /// keeps these values, so Empty is unset.
        /// </summary>
        public int firstRow = -1;
        public int firstColumn = -1;
        public int lastColumn = -1;
        public int lastRow = -1;
        public static CellRange2 Empty = new CellRange2();
        private CellRange2()
        {
        }
        public CellRange2(int row, int column): this(row, column, row, column, 0)
        {
        }
        /// <summary>
        /// Arguments run first row, first column, last row, last column, not row pairs then column
        /// pairs.
        /// </summary>
        public CellRange2(int firstRow, int firstColumn, int lastRow, int lastColumn) : this(firstRow, firstColumn, lastRow, lastColumn, 0)
        {
        }
        public CellRange2(int firstRow, int firstColumn, int lastRow, int lastColumn, int kind)
        {
            this.firstRow = firstRow;
            this.firstColumn = firstColumn;
            this.lastColumn = lastColumn;
            this.lastRow = lastRow;
            this.kind = kind;
        }
        /// <summary>
        /// Counts are inclusive: rows 3 to 5 give 3.
        /// </summary>
        public int GetRowCount()
        {
            return this.lastRow - this.firstRow + 1;
        }
        public int GetColumnCount()
        {
            return this.lastColumn - this.firstColumn + 1;
        }
        public bool IsUnset()
        {
            return this.firstRow == -1 && this.lastRow == -1 && this.firstColumn == -1 && this.lastColumn == -1;
        }
        public bool IsSingleCell()
        {
            return this.firstRow == this.lastRow && this.lastColumn == this.firstColumn;
        }
        public string ToReference()
        {
            // This check comes before IsSingleCell because an unset range also has equal first and
            // last bounds and would otherwise print as one cell.
            if (this.IsUnset())
            {
                throw new EngineException(502, "The cell name is invalid.");
            }
            if (this.IsSingleCell())
            {
                return SpreadsheetHelpers.ToCellReference(this.firstRow, this.firstColumn);
            }
            return SpreadsheetHelpers.ToRangeReference(this.firstRow, this.firstColumn, this.lastRow, this.lastColumn);
        }
    }
}
