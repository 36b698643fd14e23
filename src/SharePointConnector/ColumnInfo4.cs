/*
 * Describes one output column. Index 0 is the row-number column, named RowId with width 11. Every
 * other index is named by its letters, for example AB for 28, and has width 16 until SetWidth
 * changes it.
 */
namespace SharePointConnector
{
    using System;

    internal sealed class ColumnInfo4
    {
        public readonly string Name;
        public readonly int Index;
        private int width;
        public ColumnInfo4(int index)
        {
            if (index == 0)
            {
                this.Name = "RowId";
                this.width = 11;
            }
            else
            {
                this.Name = SheetUtils.ToColumnLetters(index);
                this.width = 16;
            }
            this.Index = index;
        }
        public void SetWidth(int value)
        {
            this.width = value;
        }
        public int GetWidth()
        {
            return this.width;
        }
    }
}
