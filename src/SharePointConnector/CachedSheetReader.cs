/*
 * Reads a sheet and keeps every row array it receives, so a later pass can start again without
 * reading the source. The first SeekStart opens the sheet with this reader as the sink and skips
 * Skip rows by calling MoveNext; later calls only move currentRow over the cached rows. MoveNext
 * asks the context for up to BatchSize more rows whenever it runs past the rows flagged so far.
 * Reset rewinds without dropping the cache, and ClearCache drops it.
 */
namespace SharePointConnector
{
    internal sealed class CachedSheetReader : SheetReader2
    {
        private readonly ItemList<object[]> rows = new ItemList<object[]>();
        private object[] currentValues;
        public CachedSheetReader(string sheetName, ReadOptions options, SheetReader3 context) : base(sheetName, options, context)
        {
            this.currentRow = -1;
        }
        public override void SetRow(object[] row)
        {
            this.rows.Add(row);
        }
        public override object[] GetCurrentRow()
        {
            if (this.currentValues == null)
            {
                this.currentValues = new object[this.GetColumns().Length];
            }
            if (this.HasCurrentData())
            {
                this.currentValues[0] = this.currentRow + 1;
                return this.currentValues;
            }
            // rows is indexed by currentRow directly, because no batch is ever thrown away here.
            return this.rows.Get(this.currentRow);
        }
        public override void SeekStart()
        {
            if (this.rows.GetCount() == 0)
            {
                this.context.OpenSheet(this.sheetName, this);
                for (int i = this.readOptions.Skip; i > 0; i--)
                {
                    if (!this.MoveNext())
                    {
                        break;
                    }
                }
            }
            else
            {
                // With a filled cache no stepping is needed. Skip 3 sets currentRow to 2, so the
                // next MoveNext lands on row index 3.
                this.currentRow = this.readOptions.Skip - 1;
            }
        }
        public override bool MoveNext()
        {
            if (this.readOptions.MaxRows != -1 && this.currentRow + 1 - this.readOptions.Skip >= this.readOptions.MaxRows)
            {
                return false;
            }
            bool hasRow = this.currentRow + 1 < this.GetRowCount();
            if (!hasRow)
            {
                this.LoadBatch();
                hasRow = (this.currentRow + 1 < this.GetRowCount());
            }
            if (hasRow)
            {
                this.currentRow++;
            }
            return hasRow;
        }
        private void LoadBatch()
        {
            // Counts AdvanceRow calls, not rows added. It stops after BatchSize calls or as soon
            // as AdvanceRow returns false.
            int count = 0;
            while (this.context.AdvanceRow())
            {
                count++;
                if (count >= this.readOptions.BatchSize)
                {
                    break;
                }
            }
        }
        public override void Reset()
        {
            this.currentRow = -1;
        }
        public void ClearCache()
        {
            this.rows.Clear();
        }
    }
}
