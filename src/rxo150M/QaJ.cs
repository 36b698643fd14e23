/*
 * Stores a sparse grid of cell values as a list of rows, each row a list of cells; an unwritten
 * row or cell is a null slot or lies past the list's end. Writes through b widen the first/last
 * row and column bounds, the insert and delete methods shift them, and i() turns them into a range
 * string. Lowering a limit trims the grid. A cursor set up by M or r lets p return the non-null
 * cells of a rectangle in row-major order, one per call.
 */
namespace rxo150M
{
    internal sealed class QaJ
    {
        public QaJ()
        {
            this.rows = new QBz();
        }

        public int k()
        {
            return this.rowLimit;
        }

        public int e()
        {
            return this.columnLimit;
        }

        public object T(int rowIndex, int columnIndex)
        {
            QBz row = this.GetRow(rowIndex);
            object result;
            if (row == null)
            {
                result = null;
            }
            else
            {
                result = this.GetCell(row, columnIndex);
            }
            return result;
        }

        /// <summary>
        /// True when the index lies past the stored rows or its slot is null; a row holding only
        /// null cells still counts as present.
        /// </summary>
        public bool x(int rowIndex)
        {
            QBz row = this.GetRow(rowIndex);
            return row == null;
        }

        /// <summary>
        /// Lowering the limit first deletes the rows from limit up to the old limit through S, e.g.
        /// going from 1048576 to 1000 removes 1047576 rows starting at index 1000; raising it only
        /// stores the new value.
        /// </summary>
        public void C(int limit)
        {
            if (limit < this.k())
            {
                this.S(limit, this.k() - limit);
            }
            this.rowLimit = limit;
        }

        public void U(int limit)
        {
            if (limit < this.e())
            {
                this.W(limit, this.e() - limit);
            }
            this.columnLimit = limit;
        }

        public void b(int rowIndex, int columnIndex, object value)
        {
            // Qaf.p is called with the target index on the row list, and later on the row, before
            // that index is read or written.
            Qaf.p(this.rows, rowIndex);
            QBz row = this.GetRow(rowIndex);
            if (row == null)
            {
                row = new QBz();
                this.rows.p(row, rowIndex);
            }
            Qaf.p(row, columnIndex);
            row.p(value, columnIndex);
            // Bounds only grow here; first values start at int.MaxValue and last values at -1, so
            // the first write sets all four, e.g. writing (3,2) gives rows 3..3 and columns 2..2.
            // Writing null still widens them.
            if (rowIndex > this.lastRow)
            {
                this.lastRow = rowIndex;
            }
            if (rowIndex < this.firstRow)
            {
                this.firstRow = rowIndex;
            }
            if (columnIndex > this.lastColumn)
            {
                this.lastColumn = columnIndex;
            }
            if (columnIndex < this.firstColumn)
            {
                this.firstColumn = columnIndex;
            }
        }

        /// <summary>
        /// Each row long enough to reach columnIndex gets count nulls placed there through r, and a
        /// row that then exceeds columnLimit is cut back with e; shorter rows are left alone.
        /// </summary>
        public void O(int columnIndex, int count)
        {
            for (int i = 0; i < this.rows.V(); i++)
            {
                QBz row = this.GetRow(i);
                if (row != null && columnIndex < row.V())
                {
                    for (int j = 0; j < count; j++)
                    {
                        row.r(null, columnIndex);
                    }
                    if (row.V() > this.columnLimit)
                    {
                        row.e(this.columnLimit);
                    }
                }
            }
            // Bounds move only when the insertion is at or before lastColumn, e.g. with columns
            // 2..5, inserting 3 at column 1 gives 5..8, while inserting at column 4 gives 2..8.
            if (columnIndex <= this.lastColumn)
            {
                if (columnIndex <= this.firstColumn)
                {
                    this.firstColumn += count;
                }
                this.lastColumn += count;
            }
        }

        public void G(int rowIndex, int count)
        {
            if (rowIndex < this.rows.V())
            {
                for (int i = 0; i < count; i++)
                {
                    this.rows.r(null, rowIndex);
                }
                if (this.rows.V() > this.rowLimit)
                {
                    this.rows.e(this.rowLimit);
                }
            }
            if (rowIndex <= this.lastRow)
            {
                if (rowIndex <= this.firstRow)
                {
                    this.firstRow += count;
                }
                this.lastRow += count;
            }
        }

        /// <summary>
        /// Removes count cells at columnIndex from each row with z, stopping early in a row that
        /// runs out of cells.
        /// </summary>
        public void W(int columnIndex, int count)
        {
            for (int i = 0; i < this.rows.V(); i++)
            {
                QBz row = this.GetRow(i);
                if (row != null && columnIndex < row.V())
                {
                    for (int j = 0; j < count && columnIndex < row.V(); j++)
                    {
                        row.z(columnIndex);
                    }
                }
            }
            // Both bounds drop by count but are clamped to columnIndex, e.g. columns 2..8 with 3
            // deleted at column 1 become 1..5.
            if (columnIndex <= this.lastColumn)
            {
                if (columnIndex <= this.firstColumn)
                {
                    this.firstColumn -= count;
                    if (this.firstColumn < columnIndex)
                    {
                        this.firstColumn = columnIndex;
                    }
                }
                this.lastColumn -= count;
                if (this.lastColumn < columnIndex)
                {
                    this.lastColumn = columnIndex;
                }
            }
        }

        public void S(int rowIndex, int count)
        {
            if (rowIndex < this.rows.V())
            {
                for (int i = 0; i < count; i++)
                {
                    if (rowIndex < this.rows.V())
                    {
                        this.rows.z(rowIndex);
                    }
                }
            }
            // Unlike W, the bounds change only when rowIndex is strictly below lastRow.
            if (rowIndex < this.lastRow)
            {
                if (rowIndex <= this.firstRow)
                {
                    this.firstRow -= count;
                    if (this.firstRow < rowIndex)
                    {
                        this.firstRow = rowIndex;
                    }
                }
                this.lastRow -= count;
                if (this.lastRow < rowIndex)
                {
                    this.lastRow = rowIndex;
                }
            }
        }

        /// <summary>
        /// p needs M or r first, since the default cursor range covers only cell (0,0).
        /// </summary>
        public void M()
        {
            this.startRow = 0;
            this.startColumn = 0;
            this.endRow = this.k() - 1;
            this.endColumn = this.e() - 1;
            this.iterRow = this.startRow;
            this.iterColumn = this.startColumn;
        }

        /// <summary>
        /// b and s give the start row and column, y and v the inclusive end row and column.
        /// </summary>
        public void r(QYd range)
        {
            this.startRow = range.b;
            this.startColumn = range.s;
            this.endRow = range.y;
            this.endColumn = range.v;
            this.iterRow = this.startRow;
            this.iterColumn = this.startColumn;
        }

        /// <summary>
        /// Resumes from iterRow/iterColumn, skipping absent rows and null cells, and each new row
        /// restarts at startColumn. On a hit it fills element 0 of the three arrays and moves
        /// iterColumn past the cell, so the next call continues after it; it returns false once the
        /// range or the stored rows are used up.
        /// </summary>
        public bool p(int[] rowOut, int[] columnOut, object[] valueOut)
        {
            object obj = null;
            for (; this.iterRow < this.rows.V() && this.iterRow <= this.endRow; this.iterRow++)
            {
                QBz row = this.GetRow(this.iterRow);
                if (row == null)
                {
                    this.iterColumn = this.startColumn;
                }
                else
                {
                    while (this.iterColumn < row.V() && this.iterColumn <= this.endColumn)
                    {
                        obj = row.U(this.iterColumn);
                        if (obj != null)
                        {
                            break;
                        }
                        this.iterColumn++;
                    }
                    if (obj != null)
                    {
                        break;
                    }
                    this.iterColumn = this.startColumn;
                }
            }
            if (obj != null)
            {
                valueOut[0] = obj;
                rowOut[0] = this.iterRow;
                columnOut[0] = this.iterColumn;
                this.iterColumn++;
            }
            return obj != null;
        }

        /// <summary>
        /// Returns A1 when no cell was ever written; otherwise Qaf.C builds the range from the
        /// tracked bounds.
        /// </summary>
        public string i()
        {
            string result;
            if (this.lastRow < 0 || this.lastColumn < 0)
            {
                result = "A1";
            }
            else
            {
                result = Qaf.C(this.firstRow, this.firstColumn, this.lastRow, this.lastColumn);
            }
            return result;
        }

        private QBz GetRow(int rowIndex)
        {
            QBz result;
            if (rowIndex < this.rows.V())
            {
                result = (QBz)this.rows.U(rowIndex);
            }
            else
            {
                result = null;
            }
            return result;
        }

        private object GetCell(QBz row, int columnIndex)
        {
            object result;
            if (columnIndex < row.V())
            {
                result = row.U(columnIndex);
            }
            else
            {
                result = null;
            }
            return result;
        }

        private int rowLimit = 1048576;

        private int columnLimit = 16384;

        private QBz rows = null;

        private int iterRow = 0;

        private int iterColumn = 0;

        private int startRow = 0;

        private int startColumn = 0;

        private int endRow = 0;

        private int endColumn = 0;

        private int firstRow = int.MaxValue;

        private int firstColumn = int.MaxValue;

        private int lastRow = -1;

        private int lastColumn = -1;
    }
}
