/*
 * Runs one table of a join chain as a row cursor: subclasses open and read a result of type
 * TResult, and this code joins those rows with rows from the outer side and passes them down to an
 * optional child cursor. The root cursor (JoinType.NONE) evaluates the planner's conditions into a
 * sink, aggregate buffer or nested joins and enforces limit and offset through the shared
 * remaining counter. Joined cursors can load blocks of pages into a PageCache whose size JoinTimer
 * adjusts from sample to sample. Initialize reads limit, offset and child, so SetPaging and
 * SetJoinedChild only take effect there when called before it; ExecuteLimited then produces each
 * page.
 */
using EvdeFen.Sql;
using System;
namespace SharePointConnector
{
    /// <summary>
    /// Subclasses supply the open, fetch, count and release steps for TResult, while this class
    /// keeps the join, paging, limit and aggregation logic. Each instance may own one child cursor,
    /// which receives this cursor's joined rows as its left input.
    /// </summary>
    internal abstract class PagedJoinCursor<TResult> : IRowSource, IJoinedSource, IJoinedSourceOwner
    {
        /// <summary>
        /// Position of the last row fetched from currentResult; ResetResult sets it to 0 and
        /// NextRow pre-increments it, so the first fetch after a reset asks for position 1.
        /// </summary>
        int fetchIndex;
        /// <summary>
        /// Running number written into each new root output row in ProcessRows; a restarting
        /// ExecuteRows call sets it back to 0.
        /// </summary>
        int rowNumber;
        TResult currentResult;
        SqlTable table;
        JoinType joinType;
        IJoinCondition joinFilter;
        /// <summary>
        /// The three tracking fields stay null unless PrepareTracking allocates them for the join
        /// type; the Mark and Collect methods test for null to skip tracking.
        /// </summary>
        System.Collections.Generic.HashSet<int> matchedLeft;
        System.Collections.Generic.HashSet<int> matchedRight;
        LookupTable<int, IRow> unmatchedLeft;
        /// <summary>
        /// Rows per page that LoadPage expects when the result has no paging support; SetPaging
        /// overwrites the default of 100.
        /// </summary>
        int fetchSize = 100;
        int pageSize;
        /// <summary>
        /// When true, IsPageFull compares against int.MaxValue, so a page never counts as full;
        /// PrepareConditions sets it when there are no grouped keys or when nested joins exist.
        /// </summary>
        bool unlimited;
        /// <summary>
        /// Set only by PrepareConditions for a limited plain-key query; it lets TakeBuffered return
        /// the sink's rows as soon as the sink holds exactly limit of them.
        /// </summary>
        bool canTakeBuffered;
        /// <summary>
        /// Copy of the restart flag for the current ExecuteLimited pass; ExecuteRows reads it to
        /// reset rowNumber and the root result.
        /// </summary>
        bool restarting;
        /// <summary>
        /// Set when any aggregate condition reports jQ(); it sends FlushSink down the path where
        /// aggregate output conditions see every buffered row.
        /// </summary>
        bool needsFullScan;
        /// <summary>
        /// Records whether the last root pass stopped because the page filled or the limit ran out.
        /// The next call then keeps the current child page instead of advancing, and FlushSink
        /// receives includeAll false.
        /// </summary>
        bool pageFilled;
        /// <summary>
        /// True right after Reopen opens a result outside the single-pass case, and cleared by the
        /// first NextRow; while it is true, NeedsReopen answers false, so a result that has not
        /// been read yet is not reopened.
        /// </summary>
        bool freshResult;
        IResultHandle resultHandle;
        EvdeFen.Sql.ColumnInfo[] ownColumns;
        EvdeFen.Sql.ColumnInfo[] outerColumns;
        ItemList<IJoinCondition> conditions;
        /// <summary>
        /// pendingCondition and aggregateCondition are the first items of the planner's pending and
        /// selected lists; the remaining items go into the matching lists below (see SplitFirst).
        /// </summary>
        IJoinCondition pendingCondition;
        ItemList<IJoinCondition> pendingConditions = new ItemList<IJoinCondition>();
        IJoinCondition aggregateCondition;
        ItemList<IJoinCondition> aggregateConditions = new ItemList<IJoinCondition>();
        /// <summary>
        /// nestedJoins and nestedConditions are parallel lists: entry i of nestedConditions holds
        /// the extra conditions of nested join i.
        /// </summary>
        ItemList<INestedJoin> nestedJoins;
        ItemList<ItemList<IJoinCondition>> nestedConditions = new ItemList<ItemList<IJoinCondition>>();
        /// <summary>
        /// Stays -1 until Initialize copies the planner's row count for the root. Indexes below it
        /// are output conditions and become result columns, ProcessRows evaluates the indexes from
        /// it upward, and it is the first index given to the aggregate, pending and nested
        /// conditions.
        /// </summary>
        int conditionCount = -1;
        int ownColumnCount;
        int outerColumnCount;
        /// <summary>
        /// Shared output list returned by GetResults. ExecuteRows clears and refills it on every
        /// call and FilterRows replaces it, so a list returned earlier changes on the next call.
        /// </summary>
        ItemList<IRow> results = new ItemList<IRow>();
        IQueryPlanner queryPlanner;
        qE rowFilter;
        IJoinedSource child;
        IRowSink sink;
        IAggregateBuffer<IAggregateKey, IRow> aggregateBuffer;
        EvdeFen.Sql.ColumnInfo[] columns;
        /// <summary>
        /// Non-null only while a loaded page block is being read; NextRow and ResetResult switch to
        /// it when it is set.
        /// </summary>
        PageCache pageCache;
        /// <summary>
        /// True for a root whose whole child chain is paged; ExecuteRows then moves through child
        /// pages with TryAdvance.
        /// </summary>
        bool childPages;
        /// <summary>
        /// Makes FlushSink push one padded row through ProcessRows when the sink is empty, so an
        /// aggregate without keys still yields a row; FlushSink clears it after the first use.
        /// </summary>
        bool needsEmptyRow;
        /// <summary>
        /// Rows still allowed out. int.MaxValue means no limit; on restart ExecuteLimited sets it
        /// to limit plus offset, ConsumeRow counts it down, and IsExhausted tests it against 0.
        /// </summary>
        int remaining = int.MaxValue;
        /// <summary>
        /// limit and offset use -1 for not set: limit is applied only when it is at least 0, and
        /// offset only when it is above 0.
        /// </summary>
        int limit = -1;
        int offset = -1;
        IPagingOptions pagingOptions;
        JoinTimer timer;
        TableStatistics statistics;
        /// <summary>
        /// Static in a generic class, so it is shared by all instances of the same constructed
        /// type; each new JoinTimer takes the next value as the table id in its log line.
        /// </summary>
        static int timerCount = 0;
        /// <summary>
        /// Only a paged cursor (not the root, and NM.y(table) false) gets a JoinTimer, and LoadPage
        /// runs only for paged cursors. The row filter exists only when filterRows is set, and
        /// ExecuteLimited uses FilterRows only in that case.
        /// </summary>
        protected PagedJoinCursor(SqlTable table, JoinType joinType, IPagingOptions pagingOptions, bool filterRows, CN filterSource)
        {
            unlimited = false;
            this.table = table;
            this.joinType = joinType;
            if (IsPaged())
            {
                timer = new JoinTimer();
            }
            statistics = new TableStatistics(table);
            this.pagingOptions = pagingOptions;
            if (filterRows)
                rowFilter = new qE(filterSource);
        }
        /// <summary>
        /// Chooses how many pages LoadPage reads per block from how the time per row changes
        /// between samples. In each two-slot array, index 0 holds the previous sample and index 1
        /// the latest.
        /// </summary>
        private sealed class JoinTimer
        {
            static int DefaultStep = 2;
            long[] ticks = new long[2];
            float[] timePerRow = new float[2];
            float[] rateChange = new float[2];
            int step = DefaultStep;
            int tableId = ++timerCount;
            float acceleration;
            int pages;
            int treatedRows;
            int rowDelta;
            int cycle;
            float GetTimePerRow()
            {
                return timePerRow[1];
            }
            float GetRateChange()
            {
                return rateChange[1];
            }
            float GetAcceleration()
            {
                return acceleration;
            }
            /// <summary>
            /// Starts a new cycle and stores the current time as the latest tick, so the next
            /// Sample measures from here.
            /// </summary>
            public void Begin(int pages)
            {
                ticks[1] = System.DateTime.Now.Ticks;
                cycle++;
                this.pages = pages;
            }
            public void SetPages(int pages)
            {
                this.pages = pages;
            }
            /// <summary>
            /// Moves the latest values into the previous slot. Time per row is ticks since the last
            /// Begin or Sample divided by treatedRows (1000000 when it is 0); rate change is the
            /// difference in time per row divided by rowDelta; acceleration is the change in rate,
            /// with its sign flipped when rowDelta is negative. Example: 5000000 ticks over 500
            /// rows gives 10000 ticks per row.
            /// </summary>
            public void Sample()
            {
                ticks[0] = ticks[1];
                ticks[1] = System.DateTime.Now.Ticks;
                timePerRow[0] = timePerRow[1];
                timePerRow[1] = (float)(ticks[1] - ticks[0]) / (treatedRows == 0 ? 1000000 : treatedRows);
                rateChange[0] = rateChange[1];
                rateChange[1] = (timePerRow[1] - timePerRow[0]) / (rowDelta == 0 ? 1000000 : rowDelta);
                acceleration = (rateChange[1] - rateChange[0]) * (rowDelta >= 0 ? 1 : -1);
            }
            /// <summary>
            /// Called with the total rows now in the page cache; rowDelta is the difference from
            /// the previous call, so a smaller block gives a negative delta.
            /// </summary>
            public void Advance(int rows)
            {
                rowDelta = rows - treatedRows;
                treatedRows = rows;
            }
            /// <summary>
            /// Grows the block by twice the step (4 pages with the default step of 2) when
            /// acceleration is negative, or positive while the rate falls. It shrinks the block by
            /// one step when both are positive and pages exceed step; otherwise the count is
            /// unchanged. Example: 6 pages become 10, 4 or stay 6.
            /// </summary>
            public int ComputePages()
            {
                int newPages = pages;
                float change = GetRateChange();
                float accel = GetAcceleration();
                if (accel < 0 || (accel > 0 && change < 0))
                {
                    newPages += step * 2;
                }
                else if (accel > 0 && change > 0 && newPages > step)
                {
                    newPages -= step;
                }
                // Console output only, written when ParameterDataAccess.ale is set; it does not
                // change the returned count.
                if (ParameterDataAccess.ale)
                {
                    string message = string.Format("[table:{0}; cycle:{1}] time_per_row={2}, treated_rows={3}, new_pages_per_block={4}", tableId, cycle, GetTimePerRow(), treatedRows, newPages);
                    System.Console.Out.WriteLine("Joining:" + message);
                }
                return newPages;
            }
        }
        /// <summary>
        /// With no limit, remaining starts at int.MaxValue, so this turns true only after a limit
        /// has been used up, or after TakeBuffered sets it to 0.
        /// </summary>
        protected bool IsExhausted()
        {
            return remaining == 0;
        }
        /// <summary>
        /// FetchRow is called with a Mo built from the 1-based fetch position. A null return ends
        /// the current pass in every loop that calls NextRow.
        /// </summary>
        protected abstract EvdeFen.Sql.ColumnInfo[] GetOutputColumns(TResult result, IQueryPlanner planner);
        protected abstract void ReleaseResult(TResult result);
        protected abstract TResult OpenResult(IQueryPlanner planner, SqlTable table, EvdeFen.Sql.ColumnInfo[] columns, IRow row, int mode);
        protected abstract void CloseResult(TResult result);
        protected abstract IRow FetchRow(TResult result, IRow row);
        protected abstract int GetTotalRowCount(TResult result);
        protected abstract int GetRowCountValue(TResult result);
        protected abstract void SetResultWatcher(TResult result, INextPageWatcher watcher);
        /// <summary>
        /// Counts one emitted row against the limit unless a stage flagged true exists, because
        /// that stage counts the row later. With a sink present, FlushSink counts for ProcessRows;
        /// with an aggregate buffer, ApplyAggregates counts for FlushSink; with a row filter,
        /// FilterRows counts for everyone. Each row is therefore counted once along the chain.
        /// </summary>
        void ConsumeRow(bool fromSink, bool fromAggregate, bool fromFilter)
        {
            if (fromFilter && rowFilter != null)
            {
                return;
            }
            if (fromSink && sink != null)
            {
                return;
            }
            if (fromAggregate && aggregateBuffer != null)
            {
                return;
            }
            if (remaining > 0)
            {
                remaining--;
            }
        }
        /// <summary>
        /// When the sink holds exactly limit entries (IB().Count), its rows are numbered 1, 2, ...
        /// in the order Ig() yields them, the sink is cleared, and remaining drops to 0 so every
        /// caller stops. It returns null in every other case, and ProcessRows carries on.
        /// </summary>
        ItemList<IRow> TakeBuffered()
        {
            if (!canTakeBuffered)
            {
                return null;
            }
            if (sink.IB().Count != limit)
            {
                return null;
            }
            ItemList<IRow> rows = new ItemList<IRow>();
            int index = 0;
            foreach (IBufferedRow buffered in sink.Ig())
            {
                buffered.WI(index = index + 1);
                rows.Add(buffered);
            }
            sink.Clear();
            remaining = 0;
            return rows;
        }
        /// <summary>
        /// Compares GetResults().uI() with pageSize, or with int.MaxValue when unlimited is set.
        /// </summary>
        bool IsPageFull()
        {
            return GetResults().uI() >= (unlimited ? int.MaxValue : pageSize);
        }
        /// <summary>
        /// For a root cursor the one fetched row is wrapped unchanged, and a null row gives null.
        /// Otherwise every remaining row of the current result is combined with left, filtered by
        /// joinFilter and recorded for outer-join tracking. A left row with no accepted partner is
        /// recorded as unmatched. LEFT_ANTI drops all combined rows, so only unmatched left rows
        /// reach the output, later, through CollectPending.
        /// </summary>
        ItemList<IRow> JoinRows(IRow left, IRow right)
        {
            Ho.T(joinType == JoinType.NONE || left != null);
            if (joinType == JoinType.NONE)
            {
                if (right == null)
                    return null;
                ItemList<IRow> single = new ItemList<IRow>();
                single.Add(right);
                return single;
            }
            ItemList<IRow> joined = new ItemList<IRow>();
            // Reads the rest of the current result, so one call returns all partners of one left
            // row.
            while (right != null)
            {
                pagingOptions.y();
                IRow combined = CombineRows(left, right);
                if (joinFilter == null || joinFilter.WW(combined).Equals(JoinResult.A))
                {
                    joined.Add(combined);
                    MarkMatched(left, right);
                }
                right = NextRow();
            }
            if (joined.uI() == 0)
            {
                MarkUnmatched(left);
            }
            if (joinType == JoinType.LEFT_ANTI)
            {
                joined.Clear();
            }
            return joined;
        }
        /// <summary>
        /// Builds an output row in three cases. With no right row, it starts from left.Wc() and
        /// appends ownColumnCount HV.B values through Wu. With no left row, it starts from
        /// right.Wc() and adds outerColumnCount HV.B values through Wk. With both rows, it starts
        /// from left.Wc() and adds right through WE.
        /// </summary>
        IRow CombineRows(IRow left, IRow right)
        {
            if (right == null)
            {
                left = left.Wc();
                for (int i = 0; i < ownColumnCount; i++)
                {
                    left.Wu(HV.B);
                }
            }
            else if (left == null)
            {
                left = right.Wc();
                for (int i = 0; i < outerColumnCount; i++)
                {
                    left.Wk(HV.B);
                }
            }
            else
            {
                left = left.Wc();
                left.WE(right);
            }
            return left;
        }
        /// <summary>
        /// With a page cache loaded, the cache is reset for row through pageCache.D(row). Otherwise
        /// the result is reopened when NeedsReopen says so, after applying the child's join filter;
        /// then CloseResult runs and fetchIndex goes back to 0. Statistics count cached and
        /// uncached resets separately.
        /// </summary>
        void ResetResult(IRow row)
        {
            try
            {
                bool cached = pageCache != null;
                statistics.Track(cached);
                if (cached)
                {
                    pageCache.D(row);
                }
                else
                {
                    if (NeedsReopen())
                    {
                        ApplyJoinFilter();
                        Reopen(false, row);
                    }
                    CloseResult(currentResult);
                    fetchIndex = 0;
                }
            }
            catch (System.Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Reads from the page cache when one is loaded; otherwise it fetches the next position
        /// from currentResult and counts it in statistics. Any fetch clears freshResult, so a later
        /// reset may reopen the result.
        /// </summary>
        IRow NextRow()
        {
            try
            {
                if (pageCache != null)
                {
                    return pageCache.D();
                }
                freshResult = false;
                IRow row = FetchRow(currentResult, new Mo(++fetchIndex));
                statistics.Count(row);
                return row;
            }
            catch (System.Exception)
            {
                throw;
            }
        }
        bool SupportsPaging()
        {
            return currentResult is IPageResult && ((IPageResult)currentResult).IsPagingSupport();
        }
        /// <summary>
        /// Decides whether a reset must reopen the result: never for a fresh result or when CanPage
        /// is false; always when the result lacks paging support; otherwise only when
        /// MoveToFirstPage fails.
        /// </summary>
        bool NeedsReopen()
        {
            if (freshResult)
            {
                return false;
            }
            if (!CanPage())
            {
                return false;
            }
            if (!SupportsPaging())
            {
                return true;
            }
            return !((IPageResult)currentResult).MoveToFirstPage();
        }
        /// <summary>
        /// Page count per block as reported by a paging result; it falls back to 1 when paging is
        /// unsupported or the value is not positive.
        /// </summary>
        int GetCacheSize()
        {
            if (SupportsPaging())
            {
                int size = ((IPageResult)currentResult).GetCacheSize();
                if (size > 0)
                {
                    return size;
                }
            }
            return 1;
        }
        void SetCacheSize(int size)
        {
            if (SupportsPaging())
            {
                ((IPageResult)currentResult).SetCacheSize(size);
            }
        }
        /// <summary>
        /// Both count readers return -1 when currentResult is not an IPageResult with paging
        /// support; otherwise the subclass supplies the value.
        /// </summary>
        int ReadTotalRowCount()
        {
            try
            {
                if (!SupportsPaging())
                {
                    return -1;
                }
                return GetTotalRowCount(currentResult);
            }
            catch (System.Exception)
            {
                throw;
            }
        }
        int ReadRowCountValue()
        {
            try
            {
                if (!SupportsPaging())
                {
                    return -1;
                }
                return GetRowCountValue(currentResult);
            }
            catch (System.Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Optionally resets the result for left, fetches one row and joins it. A non-empty join
        /// goes through the child cursor, so the returned rows span this table and every table
        /// below it. A null or empty join is returned as it is; for a root cursor a null return
        /// ends the fetch loop in ExecuteRows.
        /// </summary>
        ItemList<IRow> FetchJoined(IRow left, bool reset)
        {
            if (reset)
            {
                ResetResult(left);
            }
            IRow right = NextRow();
            ItemList<IRow> joined = JoinRows(left, right);
            if (joined == null || joined.uI() == 0)
            {
                return joined;
            }
            ItemList<IRow> rows = new ItemList<IRow>();
            rows.L(child == null ? joined : child.ExecuteRows(joined));
            return rows;
        }
        /// <summary>
        /// Root-only pass. For each row it evaluates the conditions from conditionCount upward,
        /// last index first, skipping those where Wu() is true. Key or order conditions (Wk or WE)
        /// supply the row's key and are given the sink; every other condition must return
        /// JoinResult.A unless force is set. Accepted rows are stored in the sink, one entry per
        /// sub-key, or become new numbered rows in the returned list when there is no sink.
        /// </summary>
        ItemList<IRow> ProcessRows(ItemList<IRow> rows, bool force)
        {
            // With no conditions at all, rows pass through unchanged and nothing is counted
            // against the limit.
            if (conditions.Count == 0)
            {
                return rows;
            }
            ItemList<IRow> processed = new ItemList<IRow>();
            using (ItemEnumerator<IRow> rowEnumerator = rows.v())
            {
                while (rowEnumerator.MoveNext())
                {
                    IRow row = rowEnumerator.Current;
                    // Stops as soon as the limit is used up; the rest of the batch is dropped.
                    if (IsExhausted())
                    {
                        break;
                    }
                    IRowKey key = null;
                    bool accepted = true;
                    JoinResult outcome;
                    for (int i = conditions.Count - 1; i >= conditionCount & accepted; i--)
                    {
                        IJoinCondition condition = conditions[i];
                        if (!condition.Wu())
                        {
                            Sj value = condition.WW(row);
                            if (condition.Wk() || condition.WE())
                            {
                                key = (IRowKey)value;
                                condition.WS(sink);
                            }
                            else
                            {
                                Ho.T(value is JoinResult);
                                accepted = force || value.Equals(JoinResult.A);
                            }
                        }
                    }
                    if (accepted)
                    {
                        // The row is processed again for as long as evaluation returns
                        // JoinResult.A; any other outcome or a break ends it.
                        do
                        {
                            IRow target = null;
                            ItemList<object[]> buffered = null;
                            bool isNew = false;
                            if (sink != null)
                            {
                                if (key == null)
                                {
                                    IBufferedRow bufferedRow = new qx(row.WA(), true, key);
                                    sink.jH(key, bufferedRow);
                                    target = bufferedRow;
                                }
                                else
                                {
                                    // Calls key.Wc(true) once, then key.Wc(false) until it returns
                                    // null, storing one buffered row per returned sub-key. If the
                                    // first call returns null, target stays null and the row is
                                    // dropped at the check below.
                                    IRowKey subKey = (IRowKey)key.Wc(true);
                                    while (subKey != null)
                                    {
                                        if (buffered == null)
                                        {
                                            buffered = new ItemList<object[]>();
                                        }
                                        IBufferedRow bufferedRow = new qx(row.WA(), true, subKey);
                                        sink.jH(subKey, bufferedRow);
                                        buffered.Add(new object[]
                                        {
                                        subKey,
                                        bufferedRow
                                        });
                                        target = bufferedRow;
                                        subKey = (IRowKey)key.Wc(false);
                                    }
                                }
                                if (target == null)
                                {
                                    break;
                                }
                            }
                            else
                            {
                                // Uses qx when nestedJoins is set and Mo otherwise; both are cast
                                // to Mo to receive the next rowNumber.
                                target = (nestedJoins == null) ? new Mo(row.WA()) : new qx(row.WA(), true, (IRowKey)null);
                                Mo numbered = (Mo)target;
                                numbered.WI(++rowNumber);
                                isNew = true;
                            }
                            bool skip = false;
                            // A single target (no key, or no sub-key list) is evaluated once:
                            // JoinResult.N drops it, and otherwise a newly built row joins the
                            // output.
                            if (key == null || buffered == null)
                            {
                                outcome = EvaluateRow(row, target, key, force);
                                if (outcome == JoinResult.N)
                                {
                                    skip = true;
                                }
                                else if (isNew)
                                {
                                    processed.Add(target);
                                }
                            }
                            else
                            {
                                outcome = JoinResult.g;
                                skip = true;
                                using (ItemEnumerator<object[]> entries = buffered.v())
                                {
                                    while (entries.MoveNext())
                                    {
                                        object[] entry = entries.Current;
                                        JoinResult entryOutcome;
                                        do
                                        {
                                            key = (IRowKey)entry[0];
                                            target = (IBufferedRow)entry[1];
                                            entryOutcome = EvaluateRow(row, target, key, force);
                                            skip = skip && outcome == JoinResult.N;
                                        }
                                        while (entryOutcome == JoinResult.A);
                                    }
                                }
                            }
                            if (skip)
                            {
                                break;
                            }
                            // Counts the row only when no sink, aggregate buffer or filter will
                            // count it later, then tries the keyed-limit shortcut, which can end
                            // the whole call.
                            ConsumeRow(true, true, true);
                            ItemList<IRow> limited = TakeBuffered();
                            if (limited != null)
                            {
                                return limited;
                            }
                        }
                        while (outcome == JoinResult.A);
                    }
                }
            }
            return processed;
        }
        /// <summary>
        /// Appends the derived values to target in a fixed order that must match the indexes
        /// PrepareConditions handed out: output conditions first, then aggregate, pending and
        /// nested-join conditions, each block starting where the previous one ended. Example:
        /// conditionCount 3, two aggregate conditions and one pending give starts 3, 5 and 6. If
        /// the output conditions give JoinResult.N, the other blocks are skipped.
        /// </summary>
        JoinResult EvaluateRow(IRow row, IRow target, IRowKey key, bool force)
        {
            JoinResult outcome = EvaluateConditions(row, target, conditions, conditionCount, 0, sink, key, force);
            if (outcome == JoinResult.N)
            {
                return outcome;
            }
            EvaluateConditions(row, target, aggregateConditions, aggregateConditions.uI(), conditionCount, sink, key, force);
            EvaluateConditions(row, target, pendingConditions, pendingConditions.uI(), conditionCount + aggregateConditions.uI(), sink, key, force);
            int start = conditionCount + aggregateConditions.uI() + pendingConditions.uI();
            using (ItemEnumerator<ItemList<IJoinCondition>> lists = nestedConditions.v())
            {
                while (lists.MoveNext())
                {
                    ItemList<IJoinCondition> list = lists.Current;
                    EvaluateConditions(row, target, list, list.uI(), start, sink, key, force);
                    start += list.uI();
                }
            }
            return outcome;
        }
        /// <summary>
        /// Each condition's value is appended to target through Wu. Aggregate conditions (jc) first
        /// receive the sink entry for key and their absolute index i + start. The result stays
        /// JoinResult.g unless an SB condition is in the list; then the last SB decides: an SA
        /// value gives N, any other value gives A.
        /// </summary>
        JoinResult EvaluateConditions(IRow row, IRow target, ItemList<IJoinCondition> list, int count, int start, IRowSink rowSink, IRowKey key, bool force)
        {
            JoinResult outcome = JoinResult.g;
            for (int i = 0; i < count; i++)
            {
                IJoinCondition condition = list[i];
                if (condition.jc())
                {
                    ((qN)condition).F(rowSink.IA(key), i + start, force);
                }
                Sj value;
                if (condition is INestedJoin)
                {
                    value = ((INestedJoin)condition).jj(row, target, i + start);
                }
                else
                {
                    value = condition.WW(row);
                }
                if (condition is SB)
                {
                    outcome = (value is SA) ? JoinResult.N : JoinResult.A;
                }
                target.Wu(value);
            }
            return outcome;
        }
        /// <summary>
        /// Only this cursor keeps limit and offset; the child gets -1 for both, so it pages with
        /// the same sizes but applies no limit of its own.
        /// </summary>
        public void SetPaging(int limit, int offset, int pageSize, int fetchSize)
        {
            this.limit = limit;
            this.offset = offset;
            this.pageSize = pageSize;
            this.fetchSize = fetchSize;
            Ho.T(this.pageSize >= 10);
            if (child != null)
            {
                child.SetPaging(-1, -1, pageSize, fetchSize);
            }
        }
        /// <summary>
        /// A root fetches batches from its table and child chain and processes them into results
        /// until the table runs out, the limit is reached or the page is full, moving through child
        /// pages when childPages is set. Passes repeat until FlushSink reports done, then nested
        /// joins and aggregates rework the results. A joined cursor instead joins each input row
        /// with a fresh reset of its own result.
        /// </summary>
        public ItemList<IRow> ExecuteRows(ItemList<IRow> rows)
        {
            GetResults().Clear();
            if (restarting)
            {
                rowNumber = 0;
            }
            if (IsExhausted())
            {
                return GetResults();
            }
            if (joinType == JoinType.NONE)
            {
                bool reset = restarting;
                // If the previous call stopped mid-page, the current child page is kept. Otherwise
                // the chain advances, and the result is reset only when TryAdvance succeeds.
                if (childPages && !pageFilled)
                {
                    reset = TryAdvance(restarting);
                }
                // This outer loop repeats the whole fetch while FlushSink returns false, which
                // happens when the sink held rows back and none were released.
                do
                {
                    pageFilled = false;
                    do
                    {
                        ItemList<IRow> batch = FetchJoined(null, reset);
                        while (batch != null)
                        {
                            pagingOptions.y();
                            GetResults().L(ProcessRows(batch, false));
                            if (IsExhausted() || (!IsPaged() && IsPageFull()))
                            {
                                pageFilled = true;
                                break;
                            }
                            batch = FetchJoined(null, false);
                        }
                        // After a complete pass the next inner pass resets the result; after an
                        // early stop it continues where it stopped.
                        reset = !pageFilled;
                    }
                    while (childPages && (!IsPageFull() && !IsExhausted() && TryAdvance(false)));
                    // When the table produced nothing, the padded outer-join rows from
                    // CollectPending are processed instead.
                    if (GetResults().uI() == 0)
                    {
                        GetResults().L(ProcessRows(CollectPending(), false));
                    }
                }
                while (!FlushSink(!pageFilled));
                ApplyNestedJoins();
                ApplyAggregates();
            }
            else
            {
                using (ItemEnumerator<IRow> rowEnumerator = rows.v())
                {
                    while (rowEnumerator.MoveNext())
                    {
                        IRow row = rowEnumerator.Current;
                        GetResults().L(FetchJoined(row, true));
                    }
                }
            }
            return GetResults();
        }
        /// <summary>
        /// Runs ExecuteRows until the row filter keeps at least one row or ExecuteRows returns
        /// nothing. Each kept row is counted here, which is why ConsumeRow skips counting elsewhere
        /// while a filter exists. The finally makes the filtered list the new results even on an
        /// early return. It returns null when the limit is already used up.
        /// </summary>
        public ItemList<IRow> FilterRows(ItemList<IRow> rows)
        {
            ItemList<IRow> filtered = null;
            if (IsExhausted())
            {
                return filtered;
            }
            do
            {
                ItemList<IRow> batch = ExecuteRows(rows);
                if (batch == null || batch.uI() == 0)
                {
                    return batch;
                }
                filtered = new ItemList<IRow>();
                try
                {
                    using (ItemEnumerator<IRow> rowEnumerator = batch.v())
                    {
                        while (rowEnumerator.MoveNext())
                        {
                            IRow row = rowEnumerator.Current;
                            if (rowFilter.K(row))
                            {
                                filtered.Add(row);
                                ConsumeRow(false, false, false);
                                if (IsExhausted())
                                {
                                    return filtered;
                                }
                            }
                        }
                    }
                }
                finally
                {
                    results = filtered;
                }
            }
            while (filtered.uI() == 0);
            return filtered;
        }
        /// <summary>
        /// Collects padded rows for the unmatched left and right rows of this table. It sends them
        /// through the child so they are extended across the deeper tables, paging the child when
        /// this cursor is paged, and appends the child's own pending rows. Each side is collected
        /// once, because the tracking structures are set to null afterwards.
        /// </summary>
        public ItemList<IRow> CollectPending()
        {
            ItemList<IRow> pending = new ItemList<IRow>();
            pending.L(CollectUnmatchedLeft());
            pending.L(CollectUnmatchedRight());
            if (child != null)
            {
                ItemList<IRow> childRows = new ItemList<IRow>();
                if (pending.uI() > 0)
                {
                    bool paged = IsPaged() && child.TryAdvance(true);
                    do
                    {
                        childRows.L(child.ExecuteRows(pending));
                    }
                    while (paged && child.TryAdvance(false));
                }
                childRows.L(child.CollectPending());
                pending = childRows;
            }
            return pending;
        }
        /// <summary>
        /// Appends ownColumnCount holders of null and lets each child do the same, so a row built
        /// above this table reaches the full width of the chain.
        /// </summary>
        public IRow PadRow(IRow row)
        {
            for (int i = 0; i < ownColumnCount; i++)
            {
                row.Wu(new ValueHolderBase(null));
            }
            if (child != null)
            {
                return child.PadRow(row);
            }
            return row;
        }
        /// <summary>
        /// Counts condition kinds and configures the root. Aggregate, pending and nested conditions
        /// receive consecutive indexes from conditionCount. A sink is created when there are
        /// aggregates, keys or orders, or only a pending condition. needsEmptyRow makes an
        /// aggregate without keys produce one row even on empty input.
        /// </summary>
        void PrepareConditions()
        {
            int aggregates = 0;
            int keys = 0;
            int groupedKeys = 0;
            int orders = 0;
            int nested = 0;
            IJoinCondition keyCondition = null;
            using (ItemEnumerator<IJoinCondition> conditionEnumerator = conditions.v())
            {
                while (conditionEnumerator.MoveNext())
                {
                    IJoinCondition condition = conditionEnumerator.Current;
                    condition.jt(queryPlanner.GetSettings());
                    if (condition.jc())
                    {
                        aggregates++;
                        needsFullScan = needsFullScan || ((qN)condition).jQ();
                    }
                    if (condition.Wk())
                    {
                        keys++;
                        if (condition.WF())
                        {
                            groupedKeys++;
                        }
                        else
                        {
                            keyCondition = condition;
                        }
                    }
                    if (condition.WE())
                    {
                        orders++;
                    }
                    if (condition.Wd())
                    {
                        nested++;
                    }
                }
            }
            int index = conditionCount;
            if (aggregateCondition != null)
            {
                aggregateBuffer = new qq<IAggregateKey, IRow>(queryPlanner.GetSettings());
                using (ItemEnumerator<IJoinCondition> conditionEnumerator = aggregateConditions.v())
                {
                    while (conditionEnumerator.MoveNext())
                    {
                        conditionEnumerator.Current.jH(index++);
                    }
                }
                aggregateCondition.jt(queryPlanner.GetSettings());
            }
            if (pendingCondition != null)
            {
                using (ItemEnumerator<IJoinCondition> conditionEnumerator = pendingConditions.v())
                {
                    while (conditionEnumerator.MoveNext())
                    {
                        IJoinCondition condition = conditionEnumerator.Current;
                        condition.jH(index++);
                        if (condition.jc())
                        {
                            aggregates++;
                        }
                    }
                }
                pendingCondition.jt(queryPlanner.GetSettings());
            }
            if (nestedJoins != null)
            {
                for (int i = 0; i < nestedJoins.uI(); i++)
                {
                    INestedJoin join = nestedJoins.Ic(i);
                    ItemList<IJoinCondition> joinConditions = nestedConditions.Ic(i);
                    using (ItemEnumerator<IJoinCondition> conditionEnumerator = joinConditions.v())
                    {
                        while (conditionEnumerator.MoveNext())
                        {
                            conditionEnumerator.Current.jH(index++);
                        }
                    }
                    join.uH(joinConditions);
                    nested++;
                }
            }
            bool onlyPending = aggregates == 0 && keys == 0 && pendingCondition != null;
            if ((aggregates > 0 || keys > 0 || orders > 0) || onlyPending)
            {
                // The keyed-limit shortcut is allowed only when one plain key is the sole special
                // feature, IsKeyCovered holds, and every cursor below is an inner join.
                if (limit >= 0 && keys > 0 && aggregates == 0 && orders == 0 && aggregateCondition == null && nested == 0 && IsKeyCovered(keyCondition) && pendingCondition == null)
                {
                    canTakeBuffered = child == null || child.IsInnerJoin();
                }
                // Any grouped key (WF) turns unlimited off, so IsPageFull can stop at pageSize;
                // that case combined with order conditions throws.
                unlimited = groupedKeys == 0;
                if (!unlimited && orders > 0)
                {
                    throw new System.Exception("ORDER BY cannot be used in this expression.");
                }
                sink = new qH(queryPlanner.GetSettings());
            }
            // With nested joins, unlimited is forced on, so IsPageFull never ends a page early and
            // ApplyNestedJoins sees every row of the pass.
            if (nested > 0)
            {
                unlimited = true;
            }
            needsEmptyRow = (aggregates > 0 && keys == 0) || onlyPending;
        }
        /// <summary>
        /// RIGHT and FULL joins track matched right rows; LEFT, FULL and LEFT_ANTI track matched
        /// left rows and keep the unmatched ones for CollectPending.
        /// </summary>
        void PrepareTracking()
        {
            if (joinType == JoinType.RIGHT || joinType == JoinType.FULL)
            {
                matchedRight = new System.Collections.Generic.HashSet<int>();
            }
            if (joinType == JoinType.LEFT || joinType == JoinType.FULL || joinType == JoinType.LEFT_ANTI)
            {
                unmatchedLeft = new LookupTable<int, IRow>();
                matchedLeft = new System.Collections.Generic.HashSet<int>();
            }
        }
        /// <summary>
        /// Numbers the row with index through WI, appends it to results and counts it, unless an
        /// aggregate buffer (when fromAggregate is set) or a row filter will count it.
        /// </summary>
        void AddResult(IRow row, int index, bool fromAggregate)
        {
            row.WI(index);
            GetResults().Add(row);
            ConsumeRow(false, fromAggregate, true);
        }
        /// <summary>
        /// Moves buffered rows from the sink into results, numbered from 1, and returns true when
        /// ExecuteRows may stop. A missing or empty sink returns true at once, unless needsEmptyRow
        /// forces a padded row through ProcessRows first. Rows whose IR() is true are taken only
        /// with includeAll. The finally passes the taken keys to sink.IN, or null once the limit is
        /// hit, which is why includeAll is set to true before those returns.
        /// </summary>
        bool FlushSink(bool includeAll)
        {
            if (sink == null || sink.IP())
            {
                if (!needsEmptyRow)
                {
                    return true;
                }
                IRow empty = PadRow(new Mo(0));
                ItemList<IRow> single = new ItemList<IRow>();
                single.Add(empty);
                ProcessRows(single, true);
            }
            needsEmptyRow = false;
            GetResults().Clear();
            ItemList<IRowKey> flushed = new ItemList<IRowKey>();
            int index = 0;
            try
            {
                // Without a full-scan aggregate, a pending condition or an aggregate condition,
                // rows are taken as they are. Otherwise each aggregate output condition is given
                // the row through jV, and the pending condition must return JoinResult.A.
                if (!needsFullScan && pendingCondition == null && aggregateCondition == null)
                {
                    foreach (IBufferedRow buffered in sink.Ig())
                    {
                        if (!buffered.IR() || includeAll)
                        {
                            if (IsExhausted())
                            {
                                includeAll = true;
                                return true;
                            }
                            flushed.Add(buffered.ul());
                            AddResult(buffered, ++index, true);
                        }
                    }
                    // Returning false makes ExecuteRows run another pass; that happens when
                    // includeAll is false and no row was taken.
                    return includeAll || GetResults().uI() > 0;
                }
                foreach (IBufferedRow buffered in sink.Ig())
                {
                    if (!buffered.IR() || includeAll)
                    {
                        if (IsExhausted())
                        {
                            includeAll = true;
                            return true;
                        }
                        flushed.Add(buffered.ul());
                        for (int i = 0; i < conditionCount; i++)
                        {
                            IJoinCondition condition = conditions[i];
                            if (condition.jc())
                            {
                                condition.jV(buffered);
                            }
                        }
                        if (pendingCondition == null)
                        {
                            AddResult(buffered, ++index, true);
                        }
                        else if (pendingCondition.jV(buffered).Equals(JoinResult.A))
                        {
                            AddResult(buffered, ++index, true);
                        }
                    }
                }
                return includeAll || GetResults().uI() > 0;
            }
            finally
            {
                sink.IN(!includeAll ? flushed : null);
            }
        }
        /// <summary>
        /// Runs the nested joins in sequence: each receives every current row through jg, together
        /// with the row count, and its uV output becomes the input of the next. The final list
        /// replaces results.
        /// </summary>
        void ApplyNestedJoins()
        {
            if (nestedJoins == null)
            {
                return;
            }
            ItemList<IRow> rows = null;
            using (ItemEnumerator<INestedJoin> joinEnumerator = nestedJoins.v())
            {
                while (joinEnumerator.MoveNext())
                {
                    INestedJoin join = joinEnumerator.Current;
                    if (rows == null)
                    {
                        rows = GetResults();
                    }
                    using (ItemEnumerator<IRow> rowEnumerator = rows.v())
                    {
                        while (rowEnumerator.MoveNext())
                        {
                            IRow row = rowEnumerator.Current;
                            join.jg(row, rows.uI());
                        }
                    }
                    rows = join.uV(queryPlanner.GetSettings());
                }
            }
            if (rows != null && GetResults() != rows)
            {
                GetResults().Clear();
                GetResults().L(rows);
            }
        }
        /// <summary>
        /// Groups results by the key from aggregateCondition.jV. It first removes the last
        /// aggregateConditions.uI() values from each row; for example, two such conditions on a row
        /// of five values remove positions 4 and 3. It then re-emits the buffer's rows numbered
        /// from 1 until the limit is reached, and clears the buffer even on failure.
        /// </summary>
        void ApplyAggregates()
        {
            if (aggregateCondition == null)
            {
                return;
            }
            try
            {
                using (ItemEnumerator<IRow> rowEnumerator = GetResults().v())
                {
                    while (rowEnumerator.MoveNext())
                    {
                        IRow row = rowEnumerator.Current;
                        MZ groupKey = (MZ)aggregateCondition.jV(row);
                        for (int left = aggregateConditions.uI(), i = row.Count - 1; i >= 0 && left > 0; i--, left--)
                        {
                            row.RemoveAt(i);
                        }
                        aggregateBuffer.jM(groupKey, row);
                    }
                }
                GetResults().Clear();
                int index = 0;
                foreach (IRow row in aggregateBuffer.Ig())
                {
                    if (IsExhausted())
                    {
                        break;
                    }
                    AddResult(row, ++index, false);
                }
            }
            finally
            {
                aggregateBuffer.Clear();
            }
        }
        /// <summary>
        /// Records the WA() values of right and left as matched, and removes left from
        /// unmatchedLeft, since an earlier JoinRows call may have recorded that same left row as
        /// unmatched.
        /// </summary>
        void MarkMatched(IRow left, IRow right)
        {
            if (matchedRight != null)
            {
                int rightId = right.WA();
                if (!matchedRight.Contains(rightId))
                {
                    matchedRight.Add(rightId);
                }
            }
            if (matchedLeft != null)
            {
                int leftId = left.WA();
                if (!matchedLeft.Contains(leftId))
                {
                    matchedLeft.Add(leftId);
                }
                if (unmatchedLeft != null && unmatchedLeft.ContainsKey(leftId))
                {
                    unmatchedLeft.L(leftId);
                }
            }
        }
        /// <summary>
        /// A left row is recorded as unmatched only when its WA() value never matched before.
        /// </summary>
        void MarkUnmatched(IRow left)
        {
            if (unmatchedLeft == null)
            {
                return;
            }
            int leftId = left.WA();
            if (matchedLeft.Contains(leftId))
            {
                return;
            }
            unmatchedLeft.MI(leftId, left);
        }
        /// <summary>
        /// Rescans the whole underlying result and pads each right row whose WA() value never
        /// matched. The page cache is detached during the scan so NextRow reads the result
        /// directly, and it is restored afterwards. With a cache, the scan continues page by page
        /// while ReadRowCountValue is positive. matchedRight is set to null, so later calls return
        /// an empty list.
        /// </summary>
        ItemList<IRow> CollectUnmatchedRight()
        {
            ItemList<IRow> rows = new ItemList<IRow>();
            if (matchedRight == null)
            {
                return rows;
            }
            PageCache cache = pageCache;
            pageCache = null;
            try
            {
                ResetResult(null);
                if (cache != null)
                {
                    SetCacheSize(1);
                    ReadTotalRowCount();
                }
                do
                {
                    for (IRow right = NextRow(); right != null; right = NextRow())
                    {
                        if (!matchedRight.Contains(right.WA()))
                        {
                            rows.Add(CombineRows(null, right));
                        }
                    }
                }
                while (cache != null && ReadRowCountValue() > 0);
            }
            finally
            {
                pageCache = cache;
            }
            matchedRight = null;
            return rows;
        }
        /// <summary>
        /// Pads each unmatched left row with this table's empty columns, then sets both left
        /// tracking structures to null, so this runs once.
        /// </summary>
        ItemList<IRow> CollectUnmatchedLeft()
        {
            ItemList<IRow> rows = new ItemList<IRow>();
            if (unmatchedLeft == null)
            {
                return rows;
            }
            foreach (IRow left in unmatchedLeft.Values)
            {
                rows.Add(CombineRows(left, null));
            }
            unmatchedLeft = null;
            matchedLeft = null;
            return rows;
        }
        public ItemList<IRow> GetResults()
        {
            return results;
        }
        public IRowSource AsWatchable()
        {
            return this;
        }
        public int GetResultCount()
        {
            return GetResults().uI();
        }
        /// <summary>
        /// Stores the outer layout, passes limit and offset to the planner, and opens the first
        /// result to read this table's columns. It then initializes the child with outer plus own
        /// columns; for example, 3 outer and 4 own give the child 7. The root next gathers output,
        /// pending, aggregate and nested-join conditions; a joined cursor sets up tracking and the
        /// result handle that LoadPage's cache uses. Both search for a join filter last.
        /// </summary>
        public void Initialize(IQueryPlanner planner, int outerCount, EvdeFen.Sql.ColumnInfo[] outer)
        {
            Ho.T(outerCount >= 0);
            queryPlanner = planner;
            outerColumns = outer;
            outerColumnCount = outerCount;
            queryPlanner.SetPageRange(limit, offset);
            Reopen(true, null);
            Ho.T(currentResult != null);
            ownColumns = ReadColumns();
            ownColumnCount = ownColumns.Length;
            BindColumns();
            if (child != null)
            {
                EvdeFen.Sql.ColumnInfo[] combined;
                int outerLength = (outerColumns == null) ? 0 : outerColumns.Length;
                int ownLength = ownColumns.Length;
                combined = new EvdeFen.Sql.ColumnInfo[outerLength + ownLength];
                for (int i = 0; i < outerLength; i++)
                {
                    combined[i] = outerColumns[i];
                }
                for (int i = 0; i < ownLength; i++)
                {
                    combined[outerLength + i] = ownColumns[i];
                }
                child.Initialize(queryPlanner, outerColumnCount + ownColumnCount, combined);
            }
            if (joinType == JoinType.NONE)
            {
                conditions = queryPlanner.GetRows();
                conditionCount = queryPlanner.GetRowCount();
                pendingCondition = SplitFirst(queryPlanner.GetPendingRows(), pendingConditions);
                aggregateCondition = SplitFirst(queryPlanner.GetSelectedRows(), aggregateConditions);
                using (ItemEnumerator<ItemList<IJoinCondition>> batches = queryPlanner.GetRowBatches().v())
                {
                    while (batches.MoveNext())
                    {
                        ItemList<IJoinCondition> batch = batches.Current;
                        ItemList<IJoinCondition> rest = new ItemList<IJoinCondition>();
                        IJoinCondition first = SplitFirst(batch, rest);
                        // Batches whose first entry is not an INestedJoin are ignored.
                        if (first is INestedJoin)
                        {
                            if (nestedJoins == null)
                            {
                                nestedJoins = new ItemList<INestedJoin>();
                            }
                            nestedJoins.Add((INestedJoin)first);
                            nestedConditions.Add(rest);
                        }
                    }
                }
                BindRootJoins(conditions);
                PrepareConditions();
                // childPages holds only when every cursor below is paged.
                childPages = child != null && child.CanContinue();
            }
            else
            {
                PrepareTracking();
                resultHandle = queryPlanner.GetTableInfo(table, outerColumnCount);
            }
            FindJoinFilter();
        }
        /// <summary>
        /// Follows each condition's WS() parent chain to its top and binds this table to that top
        /// when it is an IRootJoin.
        /// </summary>
        void BindRootJoins(ItemList<IJoinCondition> list)
        {
            using (ItemEnumerator<IJoinCondition> conditionEnumerator = list.v())
            {
                while (conditionEnumerator.MoveNext())
                {
                    IJoinCondition condition = conditionEnumerator.Current;
                    IJoinCondition parent = condition.WS();
                    while (parent != null)
                    {
                        condition = parent;
                        parent = condition.WS();
                    }
                    if (condition is IRootJoin)
                    {
                        ((IRootJoin)condition).IO(table);
                    }
                }
            }
        }
        /// <summary>
        /// True only when Eq.w returns null for every output condition given the key condition's
        /// column set; a null or non-key condition gives false.
        /// </summary>
        bool IsKeyCovered(IJoinCondition keyCondition)
        {
            if (keyCondition == null || !keyCondition.Wk())
            {
                return false;
            }
            System.Collections.Generic.HashSet<IColumnKey> keys = new System.Collections.Generic.HashSet<IColumnKey>();
            using (ItemEnumerator<IColumnKey> keyEnumerator = keyCondition.jA().v())
            {
                while (keyEnumerator.MoveNext())
                {
                    IColumnKey key = keyEnumerator.Current;
                    keys.Add(key);
                }
            }
            for (int i = 0; i < conditionCount; i++)
            {
                if (Eq.w(conditions.Ic(i), keys, queryPlanner.GetSettings()) != null)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Releases any current result through ul(false), leaving children untouched. It takes the
        /// open mode from the planner settings, forcing 16 for a paged cursor when LVo.y rejects
        /// that mode and 2 for the initial single-pass case, then opens a new result. A single-pass
        /// open is not marked fresh, so the next reset may reopen it.
        /// </summary>
        private void Reopen(bool initial, IRow row)
        {
            if (currentResult != null)
            {
                ul(false);
            }
            int mode = queryPlanner.GetSettings().kl();
            if (UsesPaging() && !LVo.y(mode))
            {
                mode = 16;
            }
            bool singlePass = initial && (UsesDetailedFilter() || IsInnerSingleTable());
            if (singlePass)
            {
                mode = 2;
            }
            TResult opened = OpenResult(queryPlanner, table, outerColumns, row, mode);
            freshResult = opened != null && !singlePass;
            currentResult = opened;
        }
        /// <summary>
        /// Returns text from the page cache only when this cursor has a join filter and a loaded
        /// cache; the parent passes it to SetTableAlias in ApplyJoinFilter.
        /// </summary>
        public string GetFilterText()
        {
            if (joinFilter == null || pageCache == null)
            {
                return null;
            }
            return pageCache.T(queryPlanner.GetSettings().ku().m(), queryPlanner.GetSettings().ku().e(), queryPlanner.GetSettings().ug().GetConnection());
        }
        public bool HasJoinType(ItemList<JoinType> joinTypes)
        {
            if (joinTypes != null)
            {
                using (ItemEnumerator<JoinType> typeEnumerator = joinTypes.v())
                {
                    while (typeEnumerator.MoveNext())
                    {
                        JoinType type = typeEnumerator.Current;
                        if (joinType == type)
                            return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Applies only to a root with a child, when the settings flag U() is set and the child's
        /// join type is one of those listed by i().
        /// </summary>
        bool UsesDetailedFilter()
        {
            if (joinType != JoinType.NONE)
            {
                return false;
            }
            if (child == null)
            {
                return false;
            }
            qL options = queryPlanner.GetSettings().ku();
            return options.U() && child.HasJoinType(options.i());
        }
        protected bool IsInnerSingleTable()
        {
            if (joinType != JoinType.INNER)
            {
                return false;
            }
            return NM.y(table);
        }
        /// <summary>
        /// Narrows the root's next open with the child's filter text through
        /// queryPlanner.SetTableAlias; it does nothing when there is no text.
        /// </summary>
        void ApplyJoinFilter()
        {
            string filter = UsesDetailedFilter() ? child.GetFilterText() : null;
            if (filter == null)
            {
                return;
            }
            if (ParameterDataAccess.alb)
            {
                ParameterDataAccess.U("[*] Built detailed joining filter: " + filter);
            }
            queryPlanner.SetTableAlias(table, filter);
        }
        /// <summary>
        /// Takes the first planner condition with Wu() true whose jt() value gives 0 from Ni.D
        /// against this table's alias; JoinRows applies it to each combined row.
        /// </summary>
        void FindJoinFilter()
        {
            using (ItemEnumerator<IJoinCondition> conditionEnumerator = queryPlanner.GetRows().v())
            {
                while (conditionEnumerator.MoveNext())
                {
                    IJoinCondition condition = conditionEnumerator.Current;
                    if (condition.Wu() && Ni.D(condition.jt(), table.GetAlias()) == 0)
                    {
                        joinFilter = condition;
                        condition.jt(queryPlanner.GetSettings());
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Clears rest, copies source items 1 to n-1 into it and returns item 0, or returns null
        /// for an empty source.
        /// </summary>
        IJoinCondition SplitFirst(ItemList<IJoinCondition> source, ItemList<IJoinCondition> rest)
        {
            rest.Clear();
            if (source.uI() > 0)
            {
                for (int i = 1; i < source.uI(); i++)
                {
                    rest.Add(source.Ic(i));
                }
                return source.Ic(0);
            }
            return null;
        }
        private bool UsesPaging()
        {
            return IsPaged();
        }
        EvdeFen.Sql.ColumnInfo[] ReadColumns()
        {
            return GetOutputColumns(currentResult, queryPlanner);
        }
        void BindColumns()
        {
            BindColumnMap(table, queryPlanner, ownColumns);
        }
        /// <summary>
        /// Also links this table's statistics to the child's, so lookups for other table names are
        /// passed on to it.
        /// </summary>
        public void SetJoinedChild(IJoinedSource joined)
        {
            child = joined;
            statistics.SetInner(((IJoinedSourceOwner)child).uu());
        }
        /// <summary>
        /// Produces one output page. On restart the limit counter becomes limit plus offset, and
        /// offset rows are removed from the front afterwards; for example, limit 10 and offset 5
        /// give remaining 15, and the first 5 rows are skipped. Passes repeat while ShouldStop
        /// returns false. A My exception ends the call with false; otherwise it returns whether any
        /// rows remain.
        /// </summary>
        public bool ExecuteLimited(bool restart)
        {
            int skip = 0;
            if (restart)
            {
                remaining = int.MaxValue;
                if (limit >= 0)
                {
                    remaining = limit;
                    if (offset > 0)
                    {
                        remaining += offset;
                    }
                }
                if (offset > 0)
                {
                    skip = offset;
                }
            }
            ItemList<IRow> rows;
            try
            {
                bool again;
                do
                {
                    restarting = restart;
                    OnBeginBatch();
                    rows = (rowFilter == null) ? ExecuteRows(null) : FilterRows(null);
                    again = !ShouldStop(rows);
                    restart = again;
                }
                while (again);
                // When the offset consumes the whole page, ExecuteLimited(false) fetches more rows
                // before skipping continues.
                while (skip > 0 && rows != null && rows.uI() > 0)
                {
                    while (skip > 0 && rows.uI() > 0)
                    {
                        rows.RemoveAt(0);
                        skip--;
                    }
                    if (rows.uI() > 0)
                    {
                        break;
                    }
                    ExecuteLimited(false);
                }
            }
            catch (My)
            {
                return false;
            }
            return rows != null && rows.uI() > 0;
        }
        /// <summary>
        /// True only when this cursor and every cursor below it is paged.
        /// </summary>
        public bool CanContinue()
        {
            return IsPaged() && (child == null || child.CanContinue());
        }
        public bool IsInnerJoin()
        {
            return joinType == JoinType.INNER && (child == null || child.IsInnerJoin());
        }
        /// <summary>
        /// Advances the chain like an odometer: the deepest cursor moves first, and when a child
        /// runs out, this cursor loads its next page and restarts the child with TryAdvance(true).
        /// With first set, a paged cursor loads its first page and returns true even if the page is
        /// empty, while an unpaged one passes on the child's answer.
        /// </summary>
        public bool TryAdvance(bool first)
        {
            bool advanced = false;
            if (child != null)
            {
                advanced = child.TryAdvance(first);
                if (!advanced)
                {
                    if (first)
                    {
                        return false;
                    }
                    return IsPaged() && LoadPage(false) && child.TryAdvance(true);
                }
                if (!first)
                {
                    return true;
                }
            }
            if (!IsPaged())
            {
                return advanced;
            }
            return LoadPage(first) || first;
        }
        /// <summary>
        /// The root and tables for which NM.y is true are never paged.
        /// </summary>
        bool IsPaged()
        {
            if (NM.y(table))
            {
                return false;
            }
            return joinType != JoinType.NONE;
        }
        /// <summary>
        /// Fills a page cache from the current result. The first block resets the result and reads
        /// the total count; later blocks take their size from the timer. Each page expects count
        /// rows (fetchSize without paging), and a short page ends the block. On the first block, if
        /// fewer than fetchSize rows loaded after all pages, another block of the same size is
        /// read. Afterwards the cache size goes back to 1, and the method returns true when any row
        /// loaded.
        /// </summary>
        bool LoadPage(bool first)
        {
            PageCache cache = pageCache;
            if (cache != null)
            {
                cache.Clear();
            }
            else
            {
                cache = new PageCache(resultHandle, ownColumns, outerColumns);
            }
            // pageCache stays null while loading, so ResetResult and NextRow read the underlying
            // result and not the cache being filled.
            pageCache = null;
            int count = -1;
            int pages = GetCacheSize();
            bool paging = SupportsPaging();
            if (first)
            {
                ResetResult(null);
                count = ReadTotalRowCount();
            }
            else
            {
                timer.Sample();
                pages = timer.ComputePages();
                SetCacheSize(pages);
                count = ReadRowCountValue();
            }
            int totalPages = pages;
            timer.Begin(totalPages);
            int pagesLeft = pages;
            while (pagesLeft > 0 && (!paging || count > 0))
            {
                int expected = paging ? count : fetchSize;
                cache.f(cache.y() + expected);
                int before = cache.y();
                while (cache.y(NextRow()))
                {
                }
                if (cache.y() - before < expected)
                {
                    break;
                }
                pagesLeft--;
                if (pagesLeft > 0)
                {
                    count = ReadRowCountValue();
                    continue;
                }
                if (first && cache.y() < fetchSize)
                {
                    pagesLeft = pages;
                    totalPages += pages;
                    count = ReadRowCountValue();
                }
            }
            timer.SetPages(totalPages);
            SetCacheSize(1);
            int loaded = cache.y();
            pageCache = cache;
            timer.Advance(loaded);
            return loaded > 0;
        }
        public IStatistics uu()
        {
            return statistics;
        }
        /// <summary>
        /// Releases the current result and, with all set, the child's too; a root also clears the
        /// planner categories, and any row filter is cleared.
        /// </summary>
        public void ul(bool all)
        {
            ReleaseResult(currentResult);
            currentResult = default(TResult);
            if (all && child != null)
            {
                child.ul(all);
            }
            if (joinType == JoinType.NONE)
            {
                queryPlanner.ClearCategories();
            }
            if (rowFilter != null)
            {
                rowFilter.Clear();
            }
        }
        public int GetColumnCount()
        {
            return GetColumns().Length;
        }
        /// <summary>
        /// Built once and cached. Each output condition that is not an HK instance adds one column
        /// per item of jP, numbered by a running position across all conditions and by a part index
        /// within the condition.
        /// </summary>
        public EvdeFen.Sql.ColumnInfo[] GetColumns()
        {
            if (columns != null)
            {
                return columns;
            }
            ItemList<EvdeFen.Sql.ColumnInfo> list = new ItemList<EvdeFen.Sql.ColumnInfo>();
            int position = 0;
            for (int i = 0; i < conditionCount; i++)
            {
                IJoinCondition condition = conditions.Ic(i);
                if (!(condition is HK))
                {
                    int part = 0;
                    foreach (IJoinCondition item in condition.jP())
                    {
                        EvdeFen.Sql.ColumnInfo info = item.P(position, part);
                        Ho.T(info != null);
                        list.Add(info);
                        part++;
                        position++;
                    }
                }
            }
            columns = list.q(typeof(EvdeFen.Sql.ColumnInfo));
            return columns;
        }
        public void SetPageWatcher(INextPageWatcher watcher)
        {
            SetResultWatcher(currentResult, watcher);
            if (child != null)
            {
                child.SetPageWatcher(watcher);
            }
        }
        /// <summary>
        /// Maps lowercased names to this table's columns: query tables by column alias, nested-join
        /// tables by column alias plus "::" plus table alias, and plain tables by column name. The
        /// map goes to the planner together with the tables from Eq.q.
        /// </summary>
        protected virtual void BindColumnMap(SqlTable source, IQueryPlanner planner, EvdeFen.Sql.ColumnInfo[] sourceColumns)
        {
            bool isQuery = source.GetQuery() != null;
            bool isNestedJoin = source.GetNestedJoin() != null;
            LookupTable<string, ItemList<EvdeFen.Sql.ColumnInfo>> map = new LookupTable<string, ItemList<EvdeFen.Sql.ColumnInfo>>();
            foreach (EvdeFen.Sql.ColumnInfo column in sourceColumns)
            {
                string name = isQuery ? column.GetColumnAlias() : isNestedJoin ? column.GetColumnAlias() + "::" + column.GetTableAlias() : column.GetColumnName();
                ItemList<EvdeFen.Sql.ColumnInfo> entry = new ItemList<EvdeFen.Sql.ColumnInfo>();
                entry.Add(column);
                map.MI(name.ToLower(), entry);
            }
            ItemList<SqlTable> tables = Eq.q(source);
            planner.ApplyColumnMap(isQuery, isNestedJoin, tables, map, sourceColumns, outerColumnCount);
        }
        /// <summary>
        /// Returning false stops NeedsReopen from ever reopening a result.
        /// </summary>
        protected virtual bool CanPage()
        {
            return true;
        }
        protected virtual void OnBeginBatch()
        {
        }
        /// <summary>
        /// Returning false makes ExecuteLimited run another restarting pass; OnBeginBatch runs
        /// before every pass.
        /// </summary>
        protected virtual bool ShouldStop(ItemList<IRow> rows)
        {
            return true;
        }
        /// <summary>
        /// Per-table counters that answer by table name. The lowercased full name of this table is
        /// compared through Ni.f; other names go to the child's statistics, or return -1 at the end
        /// of the chain. Reading any value for this table finishes the elapsed measurement.
        /// </summary>
        sealed class TableStatistics : IStatistics
        {
            IStatistics inner;
            string tableName;
            int matchCount;
            long elapsed;
            int openCount;
            int closeCount;
            bool finished;
            public TableStatistics(SqlTable table)
            {
                tableName = table.GetFullName().ToLower();
            }
            void Finish()
            {
                Count(null);
            }
            public int GetMatchCount(string name)
            {
                if (!Ni.f(name, tableName))
                {
                    return inner != null ? inner.GetMatchCount(name) : -1;
                }
                Finish();
                return matchCount;
            }
            public long GetElapsed(string name)
            {
                if (!Ni.f(name, tableName))
                {
                    return inner != null ? inner.GetElapsed(name) : -1;
                }
                Finish();
                return elapsed;
            }
            public int GetOpenCount(string name)
            {
                if (!Ni.f(name, tableName))
                {
                    return inner != null ? inner.GetOpenCount(name) : -1;
                }
                Finish();
                return openCount;
            }
            public int GetCloseCount(string name)
            {
                if (!Ni.f(name, tableName))
                {
                    return inner != null ? inner.GetCloseCount(name) : -1;
                }
                Finish();
                return closeCount;
            }
            public void SetInner(IStatistics statistics)
            {
                inner = statistics;
            }
            /// <summary>
            /// While openCount is 0, each reset stores ArrayUtil.jEF() in elapsed; cached resets
            /// add to closeCount and the others to openCount.
            /// </summary>
            public void Track(bool cached)
            {
                if (openCount == 0)
                {
                    elapsed = ArrayUtil.jEF();
                }
                if (cached)
                {
                    closeCount++;
                }
                else
                {
                    openCount++;
                }
            }
            /// <summary>
            /// A non-null row counts as a match. A null row (end of results, or Finish) turns
            /// elapsed into the difference from the stored value, only the first time; later calls
            /// leave it unchanged.
            /// </summary>
            public void Count(IRow row)
            {
                if (row != null)
                {
                    matchCount++;
                }
                else
                {
                    if (!finished)
                    {
                        elapsed = ArrayUtil.jEF() - elapsed;
                        finished = true;
                    }
                }
            }
        }
    }
}
