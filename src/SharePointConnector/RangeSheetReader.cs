/*
 * Reads the rows of a named range by driving a BufferedSheetReader over the same context.
 * SeekStart moves the inner reader from the sheet's first row to the range's start row and then
 * past Skip rows. MoveNext stops at the range's last row or at MaxRows. Rows, columns and the
 * dimension all come from the inner reader.
 */
namespace SharePointConnector
{
    internal sealed class RangeSheetReader : SheetReader2
    {
        private readonly SheetReference reference;
        private readonly BufferedSheetReader inner;
        private int startRow;
        private int rowsRead;
        private int rowLimit = -1;
        public RangeSheetReader(SheetReference reference, ReadOptions options, SheetReader3 context) : base(reference.SheetName, options, context)
        {
            this.reference = reference;
            // Only BatchSize is passed on, so the inner reader keeps Skip 0 and MaxRows -1 and
            // every limit is applied here.
            ReadOptions innerOptions = new ReadOptions();
            innerOptions.BatchSize = options.BatchSize;
            if (reference.Bounds.EndRow != -1)
            {
                // Number of rows in the range, ends included: rows 5 to 10 give 6.
                this.rowLimit = reference.Bounds.EndRow - reference.Bounds.StartRow + 1;
            }
            this.startRow = reference.Bounds.StartRow;
            this.inner = new BufferedSheetReader(reference.SheetName, innerOptions, context);
        }
        public override object[] GetCurrentRow()
        {
            object[] result = this.inner.GetCurrentRow();
            return result;
        }
        public override void SeekStart()
        {
            this.inner.SeekStart();
            // Rows before the range start are stepped over. If the dimension starts at row 2 and
            // the range at row 5, three rows are passed. Without a dimension, the sheet is taken
            // to start at row 1.
            int firstRow = 1;
            if (this.inner.GetDimension() != null)
            {
                firstRow = this.inner.GetDimension().rowIndex;
            }
            for (int i = this.startRow - firstRow; i > 0; i--)
            {
                if (!this.inner.MoveNext())
                {
                    break;
                }
            }
            if (this.readOptions.Skip > 0)
            {
                for (int j = this.readOptions.Skip; j > 0; j--)
                {
                    if (!this.inner.MoveNext())
                    {
                        break;
                    }
                }
            }
            this.rowsRead = 0;
        }
        public override bool MoveNext()
        {
            // rowsRead already counts this call. With rowLimit 6 and Skip 2, calls 1 to 4 reach
            // the inner reader, and call 5 fails because 5 + 2 > 6. Only MaxRows above 0 caps
            // here, so 0 and -1 both mean no cap.
            this.rowsRead++;
            if (this.rowLimit != -1 && this.rowsRead + this.readOptions.Skip > this.rowLimit)
            {
                return false;
            }
            if (this.readOptions.MaxRows > 0 && this.rowsRead > this.readOptions.MaxRows)
            {
                return false;
            }
            return this.inner.MoveNext();
        }
        public override bool HasCurrentData()
        {
            return this.inner.HasCurrentData();
        }
        public override void Reset()
        {
            this.inner.Reset();
        }
        /// <summary>
        /// Rows go to the inner reader instead, because its SeekStart opens the sheet with itself
        /// as the sink.
        /// </summary>
        public override void SetRow(object[] row)
        {
        }
        public override SheetDimension GetDimension()
        {
            return this.inner.GetDimension();
        }
        public override ColumnInfo4[] GetColumns()
        {
            return this.inner.GetColumns();
        }
    }
}
