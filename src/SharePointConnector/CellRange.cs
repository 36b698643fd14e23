/*
 * Holds a rectangular block of cells on one sheet, given by a sheet index and zero-based first and
 * last rows and columns, with the bounds ordered so that first never exceeds last. Contains tests
 * a cell against those bounds, Equals and GetHashCode compare the bounds, and ToString renders the
 * block as column letters with one-based row numbers joined by a colon.
 */
namespace SharePointConnector
{
    internal class CellRange
    {
        public CellRange(int sheetIndex, int firstRow, int firstColumn, int lastRow, int lastColumn)
        {
            this.Assign(sheetIndex, firstRow, firstColumn, lastRow, lastColumn);
        }

        /// <summary>
        /// Stores the corners as given, then swaps the rows and the columns independently when they
        /// are reversed, so callers may pass either corner first; for example rows 5 and 1 with
        /// columns 3 and 7 become rows 1 to 5 and columns 3 to 7.
        /// </summary>
        private void Assign(int sheetIndex, int firstRow, int firstColumn, int lastRow, int lastColumn)
        {
            this.sheetIndex = sheetIndex;
            this.firstRow = firstRow;
            this.firstColumn = firstColumn;
            this.lastRow = lastRow;
            this.lastColumn = lastColumn;
            int num;
            if (this.firstRow > this.lastRow)
            {
                num = this.firstRow;
                this.firstRow = this.lastRow;
                this.lastRow = num;
            }
            if (this.firstColumn > this.lastColumn)
            {
                num = this.firstColumn;
                this.firstColumn = this.lastColumn;
                this.lastColumn = num;
            }
        }

        /// <summary>
        /// Every bound is inclusive and the sheet must match exactly, so a range on sheet 0 never
        /// contains a cell of sheet 1, even at the same coordinates.
        /// </summary>
        public bool Contains(int sheetIndex, int row, int column)
        {
            return this.sheetIndex == sheetIndex && row >= this.firstRow && row <= this.lastRow && column >= this.firstColumn && column <= this.lastColumn;
        }

        public int SheetIndex()
        {
            return this.sheetIndex;
        }

        public int FirstRow()
        {
            return this.firstRow;
        }

        public int FirstColumn()
        {
            return this.firstColumn;
        }

        public int LastRow()
        {
            return this.lastRow;
        }

        public int LastColumn()
        {
            return this.lastColumn;
        }

        public override string ToString()
        {
            TextBuffer builder = new TextBuffer();
            builder.Append(FormulaHelpers.IndexToColumnLetters(this.firstColumn));
            // Rows are stored zero-based, so the stored row 4 is printed as 5.
            builder.Append(this.firstRow + 1);
            builder.Append(":");
            builder.Append(FormulaHelpers.IndexToColumnLetters(this.lastColumn));
            builder.Append(this.lastRow + 1);
            return builder.ToString();
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (!(obj is CellRange))
            {
                return false;
            }
            CellRange other = (CellRange)obj;
            return other.SheetIndex() == this.sheetIndex && other.FirstRow() == this.firstRow && other.LastRow() == this.lastRow && other.FirstColumn() == this.firstColumn && other.LastColumn() == this.lastColumn;
        }

        public override int GetHashCode()
        {
            // Folds the four bounds with multiplier 31; rows 1 to 5 with columns 3 to 7 give
            // ((1*31+5)*31+3)*31+7 = 34696.
            return ((this.firstRow * 31 + this.lastRow) * 31 + this.firstColumn) * 31 + this.lastColumn;
        }

        /// <summary>
        /// A shared instance with every field at -1. Assign finds no reversed bounds and keeps the
        /// values as given, so Contains matches only sheet -1, row -1, column -1.
        /// </summary>
        public static CellRange Empty = new CellRange(-1, -1, -1, -1, -1);

        private int sheetIndex = -1;

        private int firstRow = -1;

        private int firstColumn = -1;

        private int lastRow = -1;

        private int lastColumn = -1;
    }
}
