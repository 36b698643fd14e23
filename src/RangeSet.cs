/*
 * Keeps a list of cell ranges for one worksheet and answers geometric questions about them. It
 * finds which ranges overlap or lie inside a block, splits a block around them, and grows a block
 * until it swallows every range it touches. The sheet's row and column maxima are cached at
 * construction and act as counts, so the last valid index is the maximum minus one. Reset zeroes
 * that cache, and Refresh re-reads it after widening every stored range by its kind. NormalizeInto
 * rewrites the bounds of the source range it is given.
 */
using System.Collections;namespace SharePointConnector{
    internal class RangeSet{
        private Worksheet sheet;
        /// <summary>
        /// These cached bounds drive NormalizeInto's range checks; after Reset they are 0, so every
        /// check fails until Refresh runs.
        /// </summary>
        private int maxRow;
        private int maxColumn;
        private MessageList ranges = new MessageList();
        public RangeSet(Worksheet sheet)
        {
            this.sheet = sheet;
            this.maxRow = this.sheet.GetMaxRow();
            this.maxColumn = this.sheet.GetMaxColumn();
        }
        public void Reset()
        {
            this.ranges.Clear();
            this.maxRow = 0;
            this.maxColumn = 0;
        }
        public void Add(CellRange2 range)
        {
            this.ranges.Add(range);
        }
        public void Remove(CellRange2 range)
        {
            this.ranges.Remove(range);
        }
        /// <summary>
        /// Stored ranges are widened first and the cache is re-read after, so both reflect the
        /// sheet's current size.
        /// </summary>
        public void Refresh()
        {
            for (int i = 0; i < this.ranges.o(); i++)
            {
                CellRange2 range = (CellRange2)this.ranges.T(i);
                this.ExpandRange(range);
            }
            this.maxRow = this.sheet.GetMaxRow();
            this.maxColumn = this.sheet.GetMaxColumn();
        }
        public int Count()
        {
            return this.ranges.o();
        }
        /// <summary>
        /// Collects the stored ranges lying wholly inside outer, edges included, in stored order.
        /// </summary>
        public MessageList GetContainedRanges(CellRange2 outer)
        {
            MessageList result = new MessageList();
            for (int i = 0; i < this.ranges.o(); i++)
            {
                CellRange2 range = (CellRange2)this.ranges.o(i);
                if (RangeSet.Contains(outer, range))
                {
                    result.Add(range);
                }
            }
            return result;
        }
        /// <summary>
        /// Widens a row or column range to full width, checks the bounds, then grows a plain range
        /// until it covers every stored range it overlaps.
        /// </summary>
        public void NormalizeInto(CellRange2 source, CellRange2 target)
        {
            // Only kinds 2 and 1 are widened here, and source itself is changed. A kind-3 range
            // keeps its own bounds for the checks below.
            if (source.kind == 2)
            {
                source.firstColumn = 0;
                source.lastColumn = this.sheet.GetMaxColumn() - 1;
            }
            else if (source.kind == 1)
            {
                source.firstRow = 0;
                source.lastRow = this.sheet.GetMaxRow() - 1;
            }
            // With a cached column count of 16384, lastColumn 16383 passes and 16384 raises error
            // 510.
            if (source.lastColumn >= this.maxColumn || source.firstColumn < 0)
            {
                throw new EngineException(510, "Column is out of range.");
            }
            if (source.lastRow >= this.maxRow || source.firstRow < 0)
            {
                throw new EngineException(511, "Row is out of range.");
            }
            target.firstRow = source.firstRow;
            target.firstColumn = source.firstColumn;
            target.lastRow = source.lastRow;
            target.lastColumn = source.lastColumn;
            target.kind = source.kind;
            // Only plain ranges grow to absorb overlapping stored ranges; a widened row or column
            // range is returned as checked.
            if (target.kind == 0)
            {
                for (int i = 0; i < this.ranges.o(); i++)
                {
                    CellRange2 range = (CellRange2)this.ranges.o(i);
                    if (RangeSet.Overlaps(target, range))
                    {
                        // This is measured before growing: an overlapping range not already inside
                        // target is about to enlarge it.
                        bool widened = !RangeSet.Contains(target, range);
                        if (target.firstRow > range.firstRow)
                        {
                            target.firstRow = range.firstRow;
                        }
                        if (target.firstColumn > range.firstColumn)
                        {
                            target.firstColumn = range.firstColumn;
                        }
                        if (target.lastRow < range.lastRow)
                        {
                            target.lastRow = range.lastRow;
                        }
                        if (target.lastColumn < range.lastColumn)
                        {
                            target.lastColumn = range.lastColumn;
                        }
                        // Target takes the kind of the last range merged, but the scan still runs
                        // to the end because kind is tested only before the loop.
                        target.kind = range.kind;
                        if (widened)
                        {
                            // A larger target may now overlap ranges already passed, so the scan
                            // restarts. Example in column 0: target rows 0 to 0, stored R1 rows 5
                            // to 6, then R2 rows 0 to 5. R1 is skipped, R2 grows target to rows 0
                            // to 5 and restarts the scan, then R1 overlaps and target ends as rows
                            // 0 to 6.
                            i = -1;
                        }
                    }
                }
            }
        }
        public CellRange2 GetRange(int index)
        {
            return (CellRange2)this.ranges.o(index);
        }
        /// <summary>
        /// Edges are inclusive, so rows 0 to 2 and rows 2 to 4 overlap.
        /// </summary>
        public static bool Overlaps(CellRange2 first, CellRange2 second)
        {
            return first.lastRow >= second.firstRow && first.lastColumn >= second.firstColumn && first.firstRow <= second.lastRow && first.firstColumn <= second.lastColumn;
        }
        /// <summary>
        /// Also inclusive, so a range contains itself.
        /// </summary>
        public static bool Contains(CellRange2 outer, CellRange2 inner)
        {
            return inner.firstRow >= outer.firstRow && inner.firstColumn >= outer.firstColumn && inner.lastRow <= outer.lastRow && inner.lastColumn <= outer.lastColumn;
        }
        /// <summary>
        /// Only stored ranges that overlap range without lying inside it take part. Each one in
        /// turn re-splits every piece made so far with SplitByRows, starting from range itself.
        /// </summary>
        public MessageList SubtractRanges(CellRange2 range)
        {
            MessageList result = new MessageList();
            MessageList overlapping = new MessageList();
            for (int i = 0; i < this.ranges.o(); i++)
            {
                CellRange2 existing = (CellRange2)this.ranges.o(i);
                if (!RangeSet.Contains(range, existing) && RangeSet.Overlaps(range, existing))
                {
                    overlapping.Add(existing);
                }
            }
            result.Add(range);
            for (int i = 0; i < overlapping.o(); i++)
            {
                CellRange2 cut = (CellRange2)overlapping.T(i);
                MessageList pieces = new MessageList();
                for (int n = 0; n < result.o(); n++)
                {
                    CellRange2 part = (CellRange2)result.T(n);
                    MessageList split = this.SplitByRows(part, cut);
                    pieces.f(split);
                }
                result = pieces;
            }
            return result;
        }
        /// <summary>
        /// Same procedure as SubtractRanges, with SplitByColumns doing the cutting.
        /// </summary>
        public MessageList SubtractRangesByColumn(CellRange2 range)
        {
            MessageList result = new MessageList();
            MessageList overlapping = new MessageList();
            for (int i = 0; i < this.ranges.o(); i++)
            {
                CellRange2 existing = (CellRange2)this.ranges.o(i);
                if (!RangeSet.Contains(range, existing) && RangeSet.Overlaps(range, existing))
                {
                    overlapping.Add(existing);
                }
            }
            result.Add(range);
            for (int i = 0; i < overlapping.o(); i++)
            {
                CellRange2 cut = (CellRange2)overlapping.T(i);
                MessageList pieces = new MessageList();
                for (int n = 0; n < result.o(); n++)
                {
                    CellRange2 part = (CellRange2)result.T(n);
                    MessageList split = this.SplitByColumns(part, cut);
                    pieces.f(split);
                }
                result = pieces;
            }
            return result;
        }
        /// <summary>
        /// With no contained ranges, range comes back alone. If the first contained range covers
        /// range, which under containment means they are equal, the result is empty.
        /// </summary>
        public MessageList SplitIntoGrid(CellRange2 range)
        {
            MessageList pieces = new MessageList();
            MessageList contained = this.GetContainedRanges(range);
            if (contained.o() == 0)
            {
                pieces.Add(range);
                return pieces;
            }
            if (RangeSet.Contains((CellRange2)contained.T(0), range))
            {
                return pieces;
            }
            // Edges are half-open: each range adds its first row and the row after its last, and
            // likewise for columns, skipping duplicates.
            MessageList rowBounds = new MessageList();
            MessageList columnBounds = new MessageList();
            rowBounds.Add(range.firstRow);
            rowBounds.Add(range.lastRow + 1);
            columnBounds.Add(range.firstColumn);
            columnBounds.Add(range.lastColumn + 1);
            for (int i = 0; i < contained.o(); i++)
            {
                CellRange2 inner = (CellRange2)contained.T(i);
                if (!rowBounds.Contains(inner.firstRow))
                {
                    rowBounds.Add(inner.firstRow);
                }
                if (!rowBounds.Contains(inner.lastRow + 1))
                {
                    rowBounds.Add(inner.lastRow + 1);
                }
                if (!columnBounds.Contains(inner.firstColumn))
                {
                    columnBounds.Add(inner.firstColumn);
                }
                if (!columnBounds.Contains(inner.lastColumn + 1))
                {
                    columnBounds.Add(inner.lastColumn + 1);
                }
            }
            this.SortAscending(rowBounds);
            this.SortAscending(columnBounds);
            // Example: range rows 0 to 3 and columns 0 to 3, with one contained block at rows 1 to
            // 2 and columns 1 to 2. Both axes get edges 0, 1, 3 and 4, which makes a 3 by 3 grid.
            // Pieces run column strip by column strip, top to bottom.
            for (int k = 0; k < columnBounds.o() - 1; k++)
            {
                for (int n = 0; n < rowBounds.o() - 1; n++)
                {
                    CellRange2 cell = new CellRange2(0, 0, 0, 0);
                    cell.firstColumn = (int)columnBounds.T(k);
                    // Each cell ends one before the next edge; the closing edges lie one past the
                    // last row and column.
                    cell.lastColumn = (int)columnBounds.T(k + 1) - 1;
                    cell.firstRow = (int)rowBounds.T(n);
                    cell.lastRow = (int)rowBounds.T(n + 1) - 1;
                    pieces.Add(cell);
                }
            }
            // A grid cell inside any contained range is dropped, so the example above keeps 8 of 9
            // cells. Stepping s back makes the loop check index s again.
            for (int s = 0; s < pieces.o(); s++)
            {
                for (int v = 0; v < contained.o(); v++)
                {
                    if (RangeSet.Contains((CellRange2)contained.T(v), (CellRange2)pieces.T(s)))
                    {
                        pieces.h(s);
                        s--;
                        break;
                    }
                }
            }
            return pieces;
        }
        /// <summary>
        /// Returns part unchanged when it misses cut. Otherwise yields part's rows above and below
        /// cut at part's full width, then a band with cut's own rows, not clamped to part, and the
        /// columns both share. Example: part rows 0 to 9 and columns 0 to 9, cut rows 3 to 5 and
        /// columns 4 to 12. This gives rows 0 to 2 and rows 6 to 9 across columns 0 to 9, plus rows
        /// 3 to 5 across columns 4 to 9.
        /// </summary>
        private MessageList SplitByRows(CellRange2 part, CellRange2 cut)
        {
            MessageList result = new MessageList();
            if (!RangeSet.Overlaps(part, cut))
            {
                result.Add(part);
                return result;
            }
            if (cut.firstRow > part.firstRow)
            {
                result.Add(new CellRange2(part.firstRow, part.firstColumn, cut.firstRow - 1, part.lastColumn));
            }
            if (cut.lastRow < part.lastRow)
            {
                result.Add(new CellRange2(cut.lastRow + 1, part.firstColumn, part.lastRow, part.lastColumn));
            }
            result.Add(new CellRange2(cut.firstRow, (part.firstColumn > cut.firstColumn) ? part.firstColumn : cut.firstColumn, cut.lastRow, (part.lastColumn < cut.lastColumn) ? part.lastColumn : cut.lastColumn));
            return result;
        }
        /// <summary>
        /// Mirror of SplitByRows: strips left and right of cut at part's full height, then a band
        /// with cut's own columns and the rows both share.
        /// </summary>
        private MessageList SplitByColumns(CellRange2 part, CellRange2 cut)
        {
            MessageList result = new MessageList();
            if (!RangeSet.Overlaps(part, cut))
            {
                result.Add(part);
                return result;
            }
            if (cut.firstColumn > part.firstColumn)
            {
                result.Add(new CellRange2(part.firstRow, part.firstColumn, part.lastRow, cut.firstColumn - 1));
            }
            if (cut.lastColumn < part.lastColumn)
            {
                result.Add(new CellRange2(part.firstRow, cut.lastColumn + 1, part.lastRow, part.lastColumn));
            }
            result.Add(new CellRange2((part.firstRow > cut.firstRow) ? part.firstRow : cut.firstRow, cut.firstColumn, (part.lastRow < cut.lastRow) ? part.lastRow : cut.lastRow, cut.lastColumn));
            return result;
        }
        /// <summary>
        /// Kind 0 stays as is; kinds 1, 2 and 3 stretch to the sheet's maxima, read fresh rather
        /// than from the cache.
        /// </summary>
        private void ExpandRange(CellRange2 range)
        {
            if (range.kind == 0)
            {
                return;
            }
            if (range.kind == 2)
            {
                range.firstColumn = 0;
                range.lastColumn = this.sheet.GetMaxColumn() - 1;
                return;
            }
            if (range.kind == 1)
            {
                range.firstRow = 0;
                range.lastRow = this.sheet.GetMaxRow() - 1;
                return;
            }
            if (range.kind == 3)
            {
                range.firstRow = (range.firstColumn = 0);
                range.lastColumn = this.sheet.GetMaxColumn() - 1;
                range.lastRow = this.sheet.GetMaxRow() - 1;
            }
        }
        /// <summary>
        /// Null lists and lists of zero or one entry return at once. Each pass walks from the end
        /// down to index pass, reordering a value that is below its predecessor through h and D. A
        /// pass with no reorder ends the sort early.
        /// </summary>
        private void SortAscending(MessageList values)
        {
            if (values == null || values.o() <= 1)
            {
                return;
            }
            int last = values.o() - 1;
            bool swapped = false;
            {
                int previous;
                int pass = 0;
                for (; pass < last; pass++)
                {
                    swapped = false;
                    for (int i = last; i > pass; i--)
                    {
                        int current = (int)values.T(i);
                        previous = (int)values.T(i - 1);
                        if (current < previous)
                        {
                            int value = (int)values.T(i);
                            values.h(i);
                            values.D(value, i - 1);
                            swapped = true;
                        }
                    }
                    if (!swapped)
                    {
                        return;
                    }
                }
            }
        }
    }
}
