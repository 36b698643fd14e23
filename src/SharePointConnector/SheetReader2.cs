/*
 * Base for the sheet readers. It receives the grid from the context through IGridSink calls and
 * keeps the state its subclasses share. SetRegion stores the dimension, and SetVisible chooses
 * between a fixed column array sized from that dimension and a list that grows with SetSpan.
 * SetFlagAt appends one flag per row, and those flags drive both the row count and HasCurrentData.
 * Subclasses store row arrays from SetRow and move currentRow in MoveNext.
 */
using System.Runtime.CompilerServices;

namespace SharePointConnector
{
    internal abstract class SheetReader2 : IGridSink
    {
        protected readonly ReadOptions readOptions;
        protected int currentRow = -1;
        protected readonly SheetReader3 context;
        protected readonly string sheetName;
        protected SheetDimension dimension;
        private bool fixedColumns;

        protected SheetReader2(string sheetName, ReadOptions options, SheetReader3 context)
        {
            // Columns stay in fixed mode until SetVisible says otherwise.
            this.fixedColumns = true;
            this.sheetName = sheetName;
            this.readOptions = options;
            this.context = context;
        }
        public void SetRegion(int first, int second, int third, int fourth)
        {
            this.dimension = new SheetDimension(first, second, third, fourth);
        }
        protected ColumnInfo4[] columns;
        protected ItemList<ColumnInfo4> columnList;
        /// <summary>
        /// In fixed mode, an index past the array is ignored. In growing mode, the column is
        /// appended, or an index inside the list is passed to y with the new column. An index past
        /// the end first fills the gap with default columns: with 3 entries, SetSpan(5, w) adds
        /// columns 3 and 4 and then 5.
        /// </summary>
        public void SetSpan(int column, int width)
        {
            if (this.fixedColumns)
            {
                if (column >= this.columns.Length)
                {
                    return;
                }
                this.columns[column].SetWidth(width);
                return;
            }

            ColumnInfo4 info = new ColumnInfo4(column);
            info.SetWidth(width);
            if (column == this.columnList.GetCount())
            {
                this.columnList.Add(info);
                return;
            }
            if (column < this.columnList.GetCount())
            {
                this.columnList.y(column, info);
                return;
            }
            int start = this.columnList.GetCount();
            for (int i = 0; i < column - start; i++)
            {
                ColumnInfo4 filler = new ColumnInfo4(start + i);
                this.columnList.Add(filler);
            }
            this.columnList.Add(info);
        }
        /// <summary>
        /// Fixed mode needs SetRegion first, because the array gets dimension.maxColumn + 1 slots,
        /// with slot 0 as RowId. Growing mode starts with only RowId.
        /// </summary>
        public void SetVisible(bool fixedColumns)
        {
            this.fixedColumns = fixedColumns;
            if (this.fixedColumns)
            {
                this.columns = new ColumnInfo4[this.dimension.maxColumn + 1];
                for (int i = 0; i <= this.dimension.maxColumn; i++)
                {
                    this.columns[i] = new ColumnInfo4(i);
                }
                return;
            }
            this.columnList = new ItemList<ColumnInfo4>();
            this.columnList.Add(new ColumnInfo4(0));
        }

        /// <summary>
        /// In growing mode, the array is rebuilt from the list on every call, as long as the list
        /// has an entry.
        /// </summary>
        public virtual ColumnInfo4[] GetColumns()
        {
            if (!this.fixedColumns && this.columnList.GetCount() > 0)
            {
                this.columns = new ColumnInfo4[this.columnList.GetCount()];
                this.columns = this.columnList.f();
            }
            return this.columns;
        }
        private ItemList<bool> rowFlags = new ItemList<bool>();
        /// <summary>
        /// Flags are appended in call order whatever index is passed, so the n-th call sets the
        /// flag for row n - 1. GetRowCount is the number of calls so far.
        /// </summary>
        public void SetFlagAt(int index, bool flag)
        {
            this.rowFlags.Add(flag);
        }
        public virtual SheetDimension GetDimension()
        {
            return this.dimension;
        }
        /// <summary>
        /// A true flag makes subclasses return the array that carries only the row number, instead
        /// of a stored row.
        /// </summary>
        public virtual bool HasCurrentData()
        {
            return this.rowFlags.Get(this.currentRow);
        }
        protected bool HasRowFlag(int index)
        {
            return this.rowFlags.Get(index);
        }
        protected int GetRowCount()
        {
            return this.rowFlags.GetCount();
        }
        public abstract void SetRow(object[] row);
        public abstract object[] GetCurrentRow();
        public abstract void SeekStart();
        public abstract bool MoveNext();
        public abstract void Reset();
    }
}
