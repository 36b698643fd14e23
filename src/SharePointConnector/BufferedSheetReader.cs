/*
 * Reads a sheet forward in batches of at most BatchSize rows, and drops each batch when the next
 * one is loaded, so only the current batch is held. SeekStart opens the sheet through the context
 * with this reader as the sink and skips Skip rows. MoveNext then walks the rows and refills the
 * buffer whenever the row counter reaches the number of row flags received so far. Rows whose flag
 * is set have no buffered array, and GetCurrentRow returns a shared array that carries only their
 * 1-based row number.
 */
namespace SharePointConnector
{
    internal sealed class BufferedSheetReader : SheetReader2
    {
        private readonly ItemList<object[]> rows = new ItemList<object[]>();
        private object[] currentValues;
        /// <summary>
        /// Position inside the current batch. It is kept apart from currentRow because flagged rows
        /// advance currentRow without using a buffered row. FillBuffer restarts it at -1.
        /// </summary>
        private int bufferIndex = -1;
        public BufferedSheetReader(string sheetName, ReadOptions options, SheetReader3 context) : base(sheetName, options, context)
        {
        }
        public override object[] GetCurrentRow()
        {
            if (this.currentValues == null)
            {
                this.currentValues = new object[this.GetColumns().Length];
            }
            // The same array is reused for every flagged row, so a caller has to copy it before
            // moving on. Slot 0 holds currentRow + 1, for example 5 for the fifth row.
            if (this.HasCurrentData())
            {
                this.currentValues[0] = this.currentRow + 1;
                return this.currentValues;
            }
            return this.rows.Get(this.bufferIndex);
        }
        private void FillBuffer()
        {
            this.bufferIndex = -1;
            this.rows.Clear();
            // rows only changes through SetRow. The loop, whose body is empty, keeps calling
            // AdvanceRow until SetRow has added BatchSize arrays or AdvanceRow returns false.
            do
            {
            }
            while (this.rows.GetCount() < this.readOptions.BatchSize && this.context.AdvanceRow());
        }
        private void SkipRows(int count)
        {
            while (count > 0 && this.MoveNext())
            {
                count--;
            }
        }
        public override void SeekStart()
        {
            this.context.OpenSheet(this.sheetName, this);
            this.SkipRows(this.readOptions.Skip);
        }
        public override bool MoveNext()
        {
            // Example with Skip 2 and MaxRows 3: after SeekStart currentRow is 1, and the next
            // calls give rows 2, 3 and 4. At currentRow 4 the test gives 5 - 2 = 3 and stops.
            // MaxRows -1 means there is no limit.
            if (this.readOptions.MaxRows != -1 && this.currentRow + 1 - this.readOptions.Skip >= this.readOptions.MaxRows)
            {
                return false;
            }
            bool hasRow = this.currentRow + 1 < this.GetRowCount();
            if (!hasRow)
            {
                this.FillBuffer();
                hasRow = (this.currentRow + 1 < this.GetRowCount());
            }
            if (hasRow)
            {
                if (!base.HasRowFlag(this.currentRow + 1))
                {
                    this.bufferIndex++;
                }
                this.currentRow++;
            }
            return hasRow;
        }
        public override void Reset()
        {
            this.rows.Clear();
            this.context.CloseAll();
        }
        public override void SetRow(object[] row)
        {
            this.rows.Add(row);
        }
    }
}
