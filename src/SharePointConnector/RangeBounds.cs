/*
 * Holds a parsed range. SheetReference.Parse stores -1 in EndColumn or EndRow for an open end
 * written with "*", and RangeSheetReader reads EndRow -1 as having no row limit.
 */
namespace SharePointConnector
{
    internal sealed class RangeBounds
    {
        public readonly int StartColumn;
        public readonly int EndColumn;
        public readonly int StartRow;
        public readonly int EndRow;

        public RangeBounds(int startColumn, int endColumn, int startRow, int endRow)
        {
            this.StartColumn = startColumn;
            this.EndColumn = endColumn;
            this.StartRow = startRow;
            this.EndRow = endRow;
        }
    }
}
