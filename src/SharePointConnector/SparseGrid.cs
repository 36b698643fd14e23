namespace SharePointConnector {
    /// <summary>
    /// A grid is like a spreadsheet, only the values are stored sparsely.
    /// The values are indexed by integer row,column
    /// </summary>
    internal class SparseGrid {
        /// <summary>
        /// The rows, each a list of column values
        /// </summary>
        private MessageList rows;

        /// <summary>
        /// Iterator row
        /// </summary>
        private int cursorRow;

        /// <summary>
        /// Iterator column
        /// </summary>
        private int cursorColumn;

        /// <summary>
        /// First row of the iterated area
        /// </summary>
        private int startRow;

        /// <summary>
        /// First column of the iterated area
        /// </summary>
        private int startColumn;

        /// <summary>
        /// Last row of the iterated area
        /// </summary>
        private int endRow;

        /// <summary>
        /// Last column of the iterated area
        /// </summary>
        private int endColumn;

        /// <summary>
        /// The number of rows in the sheet
        /// </summary>
        private int maxRows = 1048576;

        /// <summary>
        /// The number of columns in the sheet
        /// </summary>
        private int maxColumns = 16384;

        /// <summary>
        /// The first used row
        /// </summary>
        private int firstRow = 2147483647;

        /// <summary>
        /// The first used column
        /// </summary>
        private int firstColumn = 2147483647;

        /// <summary>
        /// The last used row
        /// </summary>
        private int lastRow = -1;

        /// <summary>
        /// The last used column
        /// </summary>
        private int lastColumn = -1;

        /// <summary>
        /// A new sheet (empty)
        /// </summary>
        public SparseGrid() {
            this.rows = new MessageList();
        }

        /// <summary>
        /// Remove all values
        /// </summary>
        public void Clear() {
            this.rows.Clear();
        }

        /// <summary>
        /// Return the number of rows
        /// </summary>
        public int GetMaxRows() {
            return maxRows;
        }

        /// <summary>
        /// Return the number of columns
        /// </summary>
        public int GetMaxColumns() {
            return this.maxColumns;
        }

        /// <summary>
        /// Return the contents of a cell - exists to facilitate subclassing
        /// </summary>
        public virtual object GetValueAt(int row, int column) {
            MessageList rowData = this.GetRow(row);

            if (rowData != null) {
                return GetColumnValue(rowData, column);
            }

            return null;
        }

        /// <summary>
        /// Check for a row
        /// </summary>
        public bool IsColumnEmpty(int row) {
            return this.GetRow(row) == null;
        }

        /// <summary>
        /// Set the number of rows, removing the rows beyond it
        /// </summary>
        public void SetMaxRows(int count) {
            // Shrinking removes the rows beyond the new count; growing only raises the limit.
            if (count < this.GetMaxRows()) {
                RemoveRowsAt(count, this.GetMaxRows() - count);
            }

            maxRows = count;
        }

        /// <summary>
        /// Set the number of columns, removing the columns beyond it
        /// </summary>
        public void SetMaxColumns(int count) {
            if (count < GetMaxColumns()) {
                RemoveColumnsAt(count, GetMaxColumns() - count);
            }

            this.maxColumns = count;
        }

        /// <summary>
        /// Update value of a cell
        /// </summary>
        public void SetCell(int row, int column, object value) {
            // The list of rows is grown so the row index exists; missing rows stay null until set.
            SpreadsheetHelpers.EnsureCapacity(rows, row);
            MessageList rowData = this.GetRow(row);

            if (rowData == null) {
                rowData = new MessageList();
                this.rows.o(rowData, row);
            }

            SpreadsheetHelpers.EnsureCapacity(rowData, column);
            rowData.o(value, column);

            // Update stats
            if (row > this.lastRow) {
                this.lastRow = row;
            }

            if (row < firstRow) {
                firstRow = row;
            }

            if (column > lastColumn) {
                lastColumn = column;
            }

            if (column < this.firstColumn) {
                this.firstColumn = column;
            }
        }

        /// <summary>
        /// Insert entire columns
        /// </summary>
        public void ShiftColumnsInRows(int column, int count) {
            for (int j = 0; j < rows.o(); j++) {
                MessageList rowData = this.GetRow(j);

                // Only rows that already reach the column are shifted, and each row is cut back to
                // the column limit.
                if (rowData != null && column < rowData.o()) {
                    for (int i = 0; i < count; i++) {
                        rowData.D(null, column);
                    }

                    if (rowData.o() > this.maxColumns) {
                        rowData.D(this.maxColumns);
                    }
                }
            }

            // The used range only moves when the insert is at or before its last column.
            if (column <= lastColumn) {
                if (column <= firstColumn) {
                    firstColumn += count;
                }

                lastColumn += count;
            }
        }

        /// <summary>
        /// Insert entire rows
        /// </summary>
        public void ShiftRowsInColumns(int row, int count) {
            if (row < this.rows.o()) {
                for (int i = 0; i < count; i++) {
                    this.rows.D(null, row);
                }

                if (this.rows.o() > this.maxRows) {
                    this.rows.D(this.maxRows);
                }
            }

            if (row <= this.lastRow) {
                if (row <= firstRow) {
                    firstRow += count;
                }

                this.lastRow += count;
            }
        }

        /// <summary>
        /// Remove entire columns
        /// </summary>
        public void RemoveColumnsAt(int column, int count) {
            for (int j = 0; j < this.rows.o(); j++) {
                MessageList rowData = this.GetRow(j);

                if (rowData != null && column < rowData.o()) {
                    for (int i = 0; i < count; i++) {
                        if (column >= rowData.o()) {
                            break;
                        }

                        rowData.h(column);
                    }
                }
            }

            // The used bounds are moved and then clamped to the removal point, so they may cover
            // more than the cells actually used.
            if (column <= lastColumn) {
                if (column <= firstColumn) {
                    firstColumn -= count;

                    if (firstColumn < column) {
                        firstColumn = column;
                    }
                }

                lastColumn -= count;

                if (lastColumn < column) {
                    lastColumn = column;
                }
            }
        }

        /// <summary>
        /// Remove entire rows
        /// </summary>
        public void RemoveRowsAt(int row, int count) {
            if (row < this.rows.o()) {
                for (int i = 0; i < count; i++) {
                    if (row >= this.rows.o()) {
                        break;
                    }

                    this.rows.h(row);
                }
            }

            // Unlike the column case, a removal that starts at the last row leaves the bounds as
            // they are.
            if (row < this.lastRow) {
                if (row <= firstRow) {
                    firstRow -= count;

                    if (firstRow < row) {
                        firstRow = row;
                    }
                }

                this.lastRow -= count;

                if (this.lastRow < row) {
                    this.lastRow = row;
                }
            }
        }

        /// <summary>
        /// Start iterating over the whole sheet
        /// </summary>
        public void ResetIterator() {
            this.startRow = 0;
            this.startColumn = 0;
            this.endRow = (this.GetMaxRows() - 1);
            this.endColumn = (GetMaxColumns() - 1);
            this.cursorRow = startRow;
            this.cursorColumn = startColumn;
        }

        /// <summary>
        /// Start iterating over an area
        /// </summary>
        public void ResetIteratorTo(CellRange2 range) {
            this.startRow = range.firstRow;
            this.startColumn = range.firstColumn;
            this.endRow = range.lastRow;
            this.endColumn = range.lastColumn;
            this.cursorRow = startRow;
            this.cursorColumn = startColumn;
        }

        /// <summary>
        /// Go to the next cell
        /// </summary>
        public virtual bool NextCell(int[] row, int[] column, object[] value) {
            object found = null;

            // The cursor is kept between calls; each hit moves it one column on, so repeated calls
            // visit every non-null cell in row order.
            while ((this.cursorRow < this.rows.o()) && (this.cursorRow <= endRow)) {
                MessageList rowData = this.GetRow(this.cursorRow);

                if (rowData == null) {
                    this.cursorRow++;
                    this.cursorColumn = startColumn;

                    continue;
                }

                while ((this.cursorColumn < rowData.o()) && (this.cursorColumn <= endColumn)) {
                    object data = rowData.T(this.cursorColumn);
                    if (data == null) {
                        this.cursorColumn++;
                    } else {
                        found = data;
                        break;
                    }
                }

                if (found != null) {
                    break;
                }
                this.cursorRow++;
                this.cursorColumn = startColumn;
            }

            // The arrays of length one act as out parameters and are only written when a cell was
            // found.
            if (found != null) {
                value[0] = found;
                row[0] = cursorRow;
                column[0] = cursorColumn;
                cursorColumn++;
            }

            return found != null;
        }

        /// <summary>
        /// Return the string representation of the used area
        /// </summary>
        public string GetUsedRange() {
            if ((this.lastRow < 0) || (lastColumn < 0)) {
                // An empty grid reports A1 as its used range.
                return "A1";
            }

            return SpreadsheetHelpers.ToRangeReference(firstRow, this.firstColumn, this.lastRow, lastColumn);
        }

        /// <summary>
        /// Return a row
        /// </summary>
        private MessageList GetRow(int row) {
            if (row < this.rows.o()) {
                return (MessageList) this.rows.T(row);
            }

            return null;
        }

        /// <summary>
        /// Return the cell value from a row
        /// </summary>
        private object GetColumnValue(MessageList rowData, int column) {
            if (column < rowData.o()) {
                return rowData.T(column);
            }

            return null;
        }
    }
}
