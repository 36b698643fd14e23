/*
 * Turns a parsed SQL statement into REST request parts: the URL for each statement kind, a JSON
 * search body with paging, one sort, filter groups and properties, and a JSON write body for
 * inserts and association links. TryPushWhere walks the WHERE tree with PushCriteria. Comparisons
 * that can be pushed become Parameters entries and filter groups, and the rest are queued in
 * PendingOperations for evaluation after the response. In multi-table selects, id and Type
 * comparisons are set aside and ResolveIdTypeFilters turns them into filter values or bindings.
 * The URL and body builders only read what earlier calls stored in the fields, so they reflect
 * only criteria, sorts and flags set before they run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EvdeFen.Sql;

namespace HubSpotConnector
{
    internal class RestStatement : RequestBuilder
    {
        /// <summary>
        /// Maps a lowercase table name to the lowercase column names that RegisterColumn recorded
        /// for it, without duplicates. It is read back through GetColumnsForTable.
        /// </summary>
        private LookupTable<string, SchemaList<string>> columnsByTable = new LookupTable<string, SchemaList<string>>();

        /// <summary>
        /// Filter groups for the search body. ANDed comparisons share one group, and each side of
        /// an OR starts a new group. HasGroupCapacity caps this at three groups of three criteria.
        /// </summary>
        private SchemaList<SchemaList<EvdeFen.Sql.SqlCriteria>> filterGroups = new SchemaList<SchemaList<EvdeFen.Sql.SqlCriteria>>();

        /// <summary>
        /// Counts the ApplyOrderSpec calls that passed the sort-support check. Only the first of
        /// them stores a sort.
        /// </summary>
        private int sortCount = 0;

        /// <summary>
        /// Set from outside through SetCanPushdown, and TryPushWhere can only turn it off. When it
        /// is false, no sort is accepted, and BuildSelectUrl receives false.
        /// </summary>
        private bool canPushdown;

        /// <summary>
        /// When set, TryPushComparison refuses every filter that is neither a path parameter nor a
        /// URL parameter. The flag is also passed to BuildSelectUrl.
        /// </summary>
        private bool skipFilters;

        /// <summary>
        /// Makes GetRequestUrl build the shared batch endpoint instead of the URL for each
        /// statement kind.
        /// </summary>
        private bool isBatch = false;

        /// <summary>
        /// While set, TryPushWhere walks with URL pushing off and TryPushComparison rejects
        /// ordinary filters.
        /// </summary>
        private bool filtersDisabled;

        /// <summary>
        /// Clone of the first accepted ORDER BY item, written out by WriteSort. Null means the body
        /// has no sort.
        /// </summary>
        private EvdeFen.Sql.SqlOrderSpec orderSpec;

        /// <summary>
        /// True after TryPushWhere when a key equality was seen and the pushed filters are exactly
        /// one group holding one criterion. When true, it also clears canPushdown.
        /// </summary>
        protected internal bool requiresPostFilter;

        /// <summary>
        /// Right-hand text of the most recent EQUAL on a key column seen by TryPushComparison. It
        /// is recorded even when the filter itself was not accepted.
        /// </summary>
        private string keyValue;

        /// <summary>
        /// Defaults to true. When it is cleared, TryPushWhere walks the tree with URL pushing off,
        /// so every comparison that is not deferred becomes a post-filter.
        /// </summary>
        private bool allowWhere = true;

        /// <summary>
        /// Changes how association inserts are handled. The id column is recognised by the /from/id
        /// insert path instead of by its name, no Type column is recognised, and the body is built
        /// from each column's insertXPath.
        /// </summary>
        private bool insertMode;

        /// <summary>
        /// Value of a single id equality that ResolveIdTypeFilters removed from the deferred
        /// criteria. It is passed to BuildSelectUrl.
        /// </summary>
        private string idFilterValue;

        /// <summary>
        /// Value of a single Type equality, or the comma-joined values of a Type IN list, taken by
        /// ResolveIdTypeFilters.
        /// </summary>
        private string typeFilterValue;

        /// <summary>
        /// An id IN list kept by ResolveIdTypeFilters. It stays queued as a post-filter and is also
        /// returned by GetBindings for association tables.
        /// </summary>
        private EvdeFen.Sql.SqlCriteria idListCriteria;

        /// <summary>
        /// A Type IN list kept alongside an id equality. Like idListCriteria, it stays queued and
        /// is exposed through GetBindings.
        /// </summary>
        private EvdeFen.Sql.SqlCriteria typeListCriteria;

        /// <summary>
        /// When set, SELECT comparisons using EQUAL or IN are deferred instead of pushed, and
        /// TryPushWhere resolves them after the walk.
        /// </summary>
        private bool isMultiTable = false;

        /// <summary>
        /// Comparisons collected by PushCriteria for ResolveIdTypeFilters. Anything it does not
        /// remove ends up in PendingOperations.
        /// </summary>
        private SchemaList<EvdeFen.Sql.SqlCriteria> deferredCriteria = new SchemaList<EvdeFen.Sql.SqlCriteria>();

        /// <summary>
        /// Maps generated association type names to the names written into the body.
        /// SetAssociationNames replaces the whole map.
        /// </summary>
        private FormParameters associationNames = new FormParameters();

        /// <summary>
        /// Set by ResolveAfterUrl so that GetSelectPaths returns only /json instead of the table's
        /// configured paths.
        /// </summary>
        private bool useRootSelectPath = false;

        /// <summary>
        /// Only stored and returned, through SetIsAggregate and GetIsAggregate.
        /// </summary>
        private bool isAggregate = false;

        /// <summary>
        /// Chooses the endpoint. Batch requests use the base URL, then the table's
        /// commonBatchEndpoint, then the action from GetBatchAction, so a batch INSERT ends in
        /// create. Otherwise UPDATE, SELECT, INSERT and DELETE each use their own helper call, and
        /// any other statement kind throws an error with code 500.
        /// </summary>
        public override string GetRequestUrl()
        {
            string url = "";
            // Tables opt into a custom base URL through extra info, with false given to ParseBool
            // as the fallback.
            bool useCustomBaseUrl = StringUtil.ParseBool(Table.GetExtraInfo("other:useCustomBaseURL"), false);
            var check = !isBatch;
            if (check)
            {
                check = base.StatementKind == EvdeFen.Sql.StatementType.UPDATE;
                if (check)
                {
                    url = HubSpotApiHelpers.GetUpdateUrl(Table, Parameters, useCustomBaseUrl);
                }
                else
                {
                    check = base.StatementKind == EvdeFen.Sql.StatementType.SELECT;
                    if (check)
                    {
                        // Must run before BuildSelectUrl. It may cut the page token down to its
                        // first part and switch to the root select path, and the URL is then built
                        // from the updated PageToken.
                        ResolveAfterUrl();
                        url = HubSpotApiHelpers.BuildSelectUrl(this, Table, Parameters, canPushdown, useCustomBaseUrl, PageSize, base.PageToken, skipFilters, Statement, Columns, keyValue, insertMode, idFilterValue, typeFilterValue);
                    }
                    else
                    {
                        check = base.StatementKind == EvdeFen.Sql.StatementType.INSERT;
                        if (check)
                        {
                            url = HubSpotApiHelpers.GetEndpointUrl(Table, Parameters, "insert", useCustomBaseUrl, insertMode);
                        }
                        else
                        {
                            check = base.StatementKind == EvdeFen.Sql.StatementType.DELETE;
                            if (check)
                            {
                                url = HubSpotApiHelpers.GetEndpointUrl(Table, Parameters, "delete", useCustomBaseUrl, insertMode);
                            }
                            else
                            {
                                throw ErrorFactory.Create("500", "Operation is not supported.");
                            }
                        }
                    }
                }
            }
            else
            {
                url = HubSpotApiHelpers.GetBaseUrl(useCustomBaseUrl) + Table.GetExtraInfo("other:commonBatchEndpoint") + GetBatchAction();
            }

            return url;
        }

        public override void PrepareExecution()
        {
            // Set before delegating, so the setting is already in effect while the base
            // preparation runs.
            SetFormatParameters(true);
            base.PrepareExecution();
        }

        /// <summary>
        /// Values of data types 5 and 6 are parsed with DateTimeParser and reformatted with an
        /// empty format string. Null values and all other types are written back unchanged.
        /// </summary>
        public override void FormatParameter(PropertyValue value)
        {
            var str = value.S();
            int dataType = value.j().GetDataType();
            var skip = str == null || (dataType != 5 && dataType != 6);
            if (!skip)
            {
                str = DateTimeParser.Parse(str, false, true)
                          .ToString("");
            }
            value.C(str);
        }

        public override void ApplyProjection(EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> cols)
        {
            // Projection goes to the base unless the table's supportsProjection flag is false.
            // When the flag is missing, true is the fallback.
            var unsupported = !StringUtil.ParseBool(Table.GetExtraInfo("other:supportsProjection"), true);
            if (!unsupported)
            {
                base.ApplyProjection(cols);
            }
        }

        /// <summary>
        /// Accepts at most one sort key. Sorting needs canPushdown and the table's supportsSorting
        /// flag, which falls back to true. The first qualifying call stores a clone of its order
        /// and returns true; later calls only raise sortCount and return false. Example: for ORDER
        /// BY a, b, a goes into the body and b is refused.
        /// </summary>
        public override bool ApplyOrderSpec(EvdeFen.Sql.SqlOrderSpec order)
        {
            bool flag;
            bool flag1 = (!canPushdown ? false : StringUtil.ParseBool(Table.GetExtraInfo("other:supportsSorting"), true));
            if (flag1)
            {
                sortCount++;
                bool flag2 = (sortCount > 1 ? true : false);
                if (flag2)
                {
                    flag = false;
                }
                else
                {
                    orderSpec = (EvdeFen.Sql.SqlOrderSpec)order.Clone();
                    flag = true;
                }
            }
            else
            {
                flag = false;
            }
            return flag;
        }

        /// <summary>
        /// Expressions are never pushed to the API; every call returns false.
        /// </summary>
        public override bool CanPushExpression(EvdeFen.Sql.SqlExpression expression)
        {
            bool flag = false;
            return flag;
        }

        /// <summary>
        /// Formulas are never pushed either; every call returns false.
        /// </summary>
        public override bool CanPushFormula(EvdeFen.Sql.SqlExpression expression)
        {
            bool flag = false;
            return flag;
        }

        /// <summary>
        /// Entry point for the WHERE clause. It walks the whole tree once, starting at group index
        /// 0, with the main-group and merging flags both set. URL pushing is allowed only while
        /// filters are enabled and WHERE is allowed. Returns true only when PendingOperations is
        /// empty afterwards, meaning the request handled every condition.
        /// </summary>
        public override bool TryPushWhere(EvdeFen.Sql.SqlExpression expr, SchemaList<PropertyValue> urlParams, bool supportsUrlParams)
        {
            bool result = PushCriteria(expr, 0, !filtersDisabled && allowWhere, true, true);
            bool flag = !isMultiTable;
            if (!flag)
            {
                // Deferred id and Type comparisons can only be sorted out once the whole tree has
                // been collected, so this runs after PushCriteria.
                ResolveIdTypeFilters();
            }
            // Example: if the only pushed criterion is a key equality such as id = 5 in group 0,
            // keyValue is 5 and there is one group with one filter, so this becomes true and the
            // next line clears canPushdown.
            requiresPostFilter = (!StringUtil.IsNullOrEmpty(keyValue) && filterGroups.Size() == 1 && filterGroups.Get(0).Size() == 1);
            canPushdown = ((canPushdown && result != false) && !requiresPostFilter);
            bool value = (PendingOperations.Size() == 0);
            return value;
        }

        /// <summary>
        /// Recursive walk of a WHERE subtree. Returns true when the subtree was pushed or deferred.
        /// replaceGroupIndex is the filter group that a pushed comparison joins. canAddToUrl allows
        /// pushing at all. mainGroup decides whether pushed comparisons are recorded in
        /// filterGroups. ignoreMergingORConstraints decides whether anything unhandled is queued as
        /// a Where pending operation.
        /// </summary>
        public bool PushCriteria(EvdeFen.Sql.SqlExpression expr, int replaceGroupIndex, bool canAddToUrl, bool mainGroup, bool ignoreMergingORConstraints)
        {
            bool result = false;
            bool handled = false;
            var isCondition = expr is EvdeFen.Sql.SqlCondition;
            if (isCondition)
            {
                EvdeFen.Sql.SqlCondition sqlCondition = (EvdeFen.Sql.SqlCondition)expr;
                EvdeFen.Sql.SqlLogicalOperator logicOp = sqlCondition.GetLogicOp();
                bool flag2 = false;
                var isOr = logicOp == EvdeFen.Sql.SqlLogicalOperator.Or;
                if (isOr)
                {
                    // First pass over an OR: each side is pushed at the current group count, which
                    // opens a new group, so OR branches become separate filter groups. Example:
                    // with no groups yet, a = 1 OR b = 2 puts a into group 0 and b into group 1.
                    // False is passed for merging, so failures are not queued in this pass.
                    bool flag3 = PushCriteria(sqlCondition.GetLeft(), filterGroups.Size(), canAddToUrl, mainGroup, false);
                    bool flag4 = PushCriteria(sqlCondition.GetRight(), filterGroups.Size(), canAddToUrl, mainGroup, false);
                    flag2 = (flag4 && flag3);
                    // Second pass over the same sides, with mainGroup false so no groups are added
                    // again. URL pushing is allowed only if both sides succeeded in the first
                    // pass. Otherwise their comparisons take the unpushable path and are queued as
                    // post-filters.
                    if (ignoreMergingORConstraints)
                    {
                        EvdeFen.Sql.SqlExpression left = sqlCondition.GetLeft();
                        int leftGroup = filterGroups.Size();
                        bool flag5 = false;
                        bool flag6 = false;
                        if (flag2)
                        {
                            flag5 = canAddToUrl;
                        }
                        PushCriteria(left, leftGroup, flag5, false, true);
                        EvdeFen.Sql.SqlExpression right = sqlCondition.GetRight();
                        int rightGroup = filterGroups.Size();
                        if (flag2)
                        {
                            flag6 = canAddToUrl;
                        }
                        PushCriteria(right, rightGroup, flag6, false, true);
                    }
                }
                else
                {
                    var isAnd = logicOp == EvdeFen.Sql.SqlLogicalOperator.And;
                    if (isAnd)
                    {
                        // A side that is itself an OR is walked with URL pushing off, so its
                        // comparisons are post-filtered instead of being split into groups. The
                        // other side keeps the caller's setting, and both sides share
                        // replaceGroupIndex, so ANDed comparisons land in the same group.
                        bool rightIsOr = (sqlCondition.GetRight() is EvdeFen.Sql.SqlCondition ? ((EvdeFen.Sql.SqlCondition)sqlCondition.GetRight()).GetLogicOp() == EvdeFen.Sql.SqlLogicalOperator.Or : false);
                        bool leftIsOr = (sqlCondition.GetLeft() is EvdeFen.Sql.SqlCondition ? ((EvdeFen.Sql.SqlCondition)sqlCondition.GetLeft()).GetLogicOp() == EvdeFen.Sql.SqlLogicalOperator.Or : false);
                        bool flag10 = PushCriteria(sqlCondition.GetLeft(), replaceGroupIndex, (leftIsOr ? false : canAddToUrl), mainGroup, ignoreMergingORConstraints);
                        bool flag11 = PushCriteria(sqlCondition.GetRight(), replaceGroupIndex, (rightIsOr ? false : canAddToUrl), mainGroup, ignoreMergingORConstraints);
                        // The AND reports success if either side succeeded. A side that failed has
                        // already been handed to the post-filter path during its own walk.
                        flag2 = (flag11 || flag10);
                    }
                }
                // Any logical operator other than AND or OR leaves flag2 false, so the whole
                // condition falls to the post-filter step at the end.
                if (flag2)
                {
                    result = true;
                    handled = true;
                }
            }
            else
            {
                var isCriteria = expr is EvdeFen.Sql.SqlCriteria;
                if (isCriteria)
                {
                    EvdeFen.Sql.SqlCriteria sqlCriteria = (EvdeFen.Sql.SqlCriteria)expr;
                    // A comparison whose left side is a formula is never pushed. Its columns are
                    // registered and the comparison is post-filtered.
                    var isFormula = sqlCriteria.GetLeft() is EvdeFen.Sql.SqlFormulaColumn;
                    if (!isFormula)
                    {
                        EvdeFen.Sql.ComparisonType @operator = sqlCriteria.GetOperator();
                        ComparisonSide lhs = new ComparisonSide();
                        ComparisonSide rhs = new ComparisonSide();
                        // In a multi-table SELECT, every EQUAL or IN comparison is set aside for
                        // ResolveIdTypeFilters and reported as handled, whatever its column.
                        bool deferred = (base.StatementKind == EvdeFen.Sql.StatementType.SELECT && isMultiTable ? (@operator == EvdeFen.Sql.ComparisonType.EQUAL ? true : @operator == EvdeFen.Sql.ComparisonType.IN) : false);
                        if (deferred)
                        {
                            deferredCriteria.Add(sqlCriteria);
                            result = true;
                            handled = true;
                        }
                        else
                        {
                            // Pushable only when URL pushing is allowed, the operator is not
                            // CUSTOM, and ResolveComparison succeeds with the internalname key. On
                            // success it has filled lhs and rhs for the push below.
                            var pushable = (canAddToUrl && @operator != EvdeFen.Sql.ComparisonType.CUSTOM ? ColumnMapper.ResolveComparison(sqlCriteria, lhs, rhs, Columns, @operator, "other:internalname") : false);
                            if (pushable)
                            {
                                // A full group only matters in the main pass. Example: a fourth
                                // ANDed comparison finds group 0 already holding three criteria,
                                // so it is queued as a post-filter and returns false.
                                bool groupFull = !HasGroupCapacity(replaceGroupIndex) && mainGroup;
                                if (groupFull)
                                {
                                    AddPostFilter(new PendingOperation(expr, EvdeFen.Sql.OperationRank.Where), ignoreMergingORConstraints);
                                    RegisterCriteriaColumns(sqlCriteria, ignoreMergingORConstraints);
                                    result = false;
                                }
                                else
                                {
                                    // A successful push joins the filter group only in the main
                                    // pass. The second OR pass pushes again without adding groups.
                                    bool pushed = TryPushComparison(@operator, lhs, rhs, false, sqlCriteria);
                                    if (pushed)
                                    {
                                        if (mainGroup)
                                        {
                                            AddToFilterGroup(sqlCriteria, replaceGroupIndex);
                                        }
                                    }
                                    else
                                    {
                                        AddPostFilter(new PendingOperation(expr, EvdeFen.Sql.OperationRank.Where), ignoreMergingORConstraints);
                                        RegisterCriteriaColumns(sqlCriteria, ignoreMergingORConstraints);
                                    }
                                    result = pushed;
                                }
                                handled = true;
                            }
                        }
                    }
                    // Criteria that were neither deferred nor pushable have their columns
                    // registered before the shared step below queues them.
                    if (!handled)
                    {
                        RegisterCriteriaColumns(sqlCriteria, ignoreMergingORConstraints);
                    }
                }
            }
            if (!handled)
            {
                AddPostFilter(new PendingOperation(expr, EvdeFen.Sql.OperationRank.Where), ignoreMergingORConstraints);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Scans the deferred comparisons for the id and Type columns. When each column occurs at
        /// most once, it lifts the usable ones into idFilterValue, typeFilterValue or the list
        /// fields. Everything still in deferredCriteria is then queued as a Where pending
        /// operation. Equalities that become filter values are removed from the deferred list,
        /// while IN lists stay queued.
        /// </summary>
        private void ResolveIdTypeFilters()
        {
            int idCount = 0;
            int typeCount = 0;
            EvdeFen.Sql.SqlCriteria idEquals = null;
            EvdeFen.Sql.SqlCriteria typeEquals = null;
            EvdeFen.Sql.SqlCriteria idList = null;
            EvdeFen.Sql.SqlCriteria typeList = null;
            bool flag;
            ColumnEnumerator<EvdeFen.Sql.SqlCriteria> enumerator = deferredCriteria.Elements();
            try
            {
                while (enumerator.MoveNext())
                {
                    EvdeFen.Sql.SqlCriteria current = enumerator.Current;
                    ComparisonSide lhs = new ComparisonSide();
                    EvdeFen.Sql.ComparisonType @operator = current.GetOperator();
                    ComparisonSide rhs = new ComparisonSide();
                    // Resolution fills lhs with the comparison's column. Whether it succeeded is
                    // not checked here.
                    ColumnMapper.ResolveComparison(current, lhs, rhs, Columns, @operator, "other:internalname");
                    var isGeneralColumn = current.GetLeft() is EvdeFen.Sql.SqlGeneralColumn;
                    if (isGeneralColumn)
                    {
                        EvdeFen.Sql.ColumnInfo column = Columns.Find(lhs.GetColumn().GetColumnName());
                        // Outside insert mode the id column is found by its name. In insert mode
                        // it is found by its insertXPath being /from/id, and no Type column is
                        // recognised at all.
                        var idByName = !insertMode && StringUtil.EqualsIgnoreCase(column.GetColumnName(), "id");
                        var idByPath = insertMode && StringUtil.EqualsIgnoreCase(column.GetExtraInfo("other:insertXPath"), "/from/id");
                        var isId = idByName || idByPath;
                        if (isId)
                        {
                            // Only an IN with an explicit value list counts as a list. Other
                            // operators still raise the count but are not recorded. If the same
                            // kind of criterion appears twice, the later one replaces the earlier.
                            var isList = (@operator == EvdeFen.Sql.ComparisonType.IN ? current.GetRight() is EvdeFen.Sql.SqlExpressionList : false);
                            if (isList)
                            {
                                idList = current;
                            }
                            else
                            {
                                var isEqual = @operator == EvdeFen.Sql.ComparisonType.EQUAL;
                                if (isEqual)
                                {
                                    idEquals = current;
                                }
                            }
                            idCount++;
                        }
                        else
                        {
                            var isType = !insertMode && StringUtil.EqualsIgnoreCase(column.GetColumnName(), "Type");
                            if (isType)
                            {
                                var isList = (@operator == EvdeFen.Sql.ComparisonType.IN ? current.GetRight() is EvdeFen.Sql.SqlExpressionList : false);
                                if (isList)
                                {
                                    typeList = current;
                                }
                                else
                                {
                                    var isEqual = @operator == EvdeFen.Sql.ComparisonType.EQUAL;
                                    if (isEqual)
                                    {
                                        typeEquals = current;
                                    }
                                }
                                typeCount++;
                            }
                        }
                    }
                }
            }
            finally
            {
                flag = enumerator == null;
                if (!flag)
                {
                    ((IDisposable)enumerator).Dispose();
                }
            }
            // Two or more id criteria, or two or more Type criteria, skip extraction entirely, so
            // every deferred comparison is post-filtered.
            bool flag1 = (idCount > 1 || typeCount > 1);
            if (!flag1)
            {
                var notInsert = !insertMode;
                if (notInsert)
                {
                    // Outside insert mode, a Type equality always becomes the type filter value.
                    flag = typeEquals == null;
                    if (!flag)
                    {
                        deferredCriteria.Remove(typeEquals);
                        typeFilterValue = GetCriteriaValue(typeEquals);
                    }
                    // Combinations are checked in this order. id = with Type = gives both values.
                    // id = with Type IN keeps the Type list for bindings. id IN with Type = keeps
                    // the id list. Otherwise a Type IN list alone supplies the joined type value.
                    // An id equality with no Type criterion is not extracted. Example: id = 5 AND
                    // Type = 'x' removes both comparisons, so neither is queued.
                    flag = idEquals == null || typeEquals == null;
                    if (!flag)
                    {
                        deferredCriteria.Remove(idEquals);
                        idFilterValue = GetCriteriaValue(idEquals);
                    }
                    else
                    {
                        flag = idEquals == null || typeList == null;
                        if (!flag)
                        {
                            deferredCriteria.Remove(idEquals);
                            idFilterValue = GetCriteriaValue(idEquals);
                            typeListCriteria = typeList;
                        }
                        else
                        {
                            flag = idList == null || typeEquals == null;
                            if (!flag)
                            {
                                idListCriteria = idList;
                            }
                            else
                            {
                                flag = typeList == null;
                                if (!flag)
                                {
                                    typeFilterValue = GetCriteriaValue(typeList);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // In insert mode only id is considered. An equality becomes the filter value;
                    // otherwise an IN list is kept for bindings.
                    flag = idEquals == null;
                    if (!flag)
                    {
                        deferredCriteria.Remove(idEquals);
                        idFilterValue = GetCriteriaValue(idEquals);
                    }
                    else
                    {
                        flag = idList == null;
                        if (!flag)
                        {
                            idListCriteria = idList;
                        }
                    }
                }
            }
            // Whatever remains, including any kept IN lists, is evaluated after the response.
            enumerator = deferredCriteria.Elements();
            try
            {
                while (enumerator.MoveNext())
                {
                    EvdeFen.Sql.SqlCriteria current1 = enumerator.Current;
                    PendingOperations.Add(new PendingOperation(current1, EvdeFen.Sql.OperationRank.Where));
                }
            }
            finally
            {
                flag = enumerator == null;
                if (!flag)
                {
                    ((IDisposable)enumerator).Dispose();
                }
            }
        }

        /// <summary>
        /// An existing group has room while it holds fewer than three criteria. An index past the
        /// end is allowed only up to 2. Example: with two groups, index 2 may start a third group,
        /// but index 3 may not start a fourth.
        /// </summary>
        private bool HasGroupCapacity(int groupIndex)
        {
            SchemaList<EvdeFen.Sql.SqlCriteria> group;
            bool flag;
            bool flag1 = groupIndex < filterGroups.Size();
            if (!flag1)
            {
                flag = groupIndex <= 2;
            }
            else
            {
                group = filterGroups.Get(groupIndex);
                flag = group.Size() < 3;
            }
            return flag;
        }

        /// <summary>
        /// An index at or past the end appends a new group at the end, not at that index. Otherwise
        /// the criterion joins the existing group.
        /// </summary>
        private void AddToFilterGroup(EvdeFen.Sql.SqlCriteria criteria, int replaceGroupIndex)
        {
            SchemaList<EvdeFen.Sql.SqlCriteria> group;
            bool flag = replaceGroupIndex < filterGroups.Size();
            if (!flag)
            {
                group = new SchemaList<EvdeFen.Sql.SqlCriteria>();
                group.Add(criteria);
                filterGroups.Add(group);
            }
            else
            {
                group = filterGroups.Get(replaceGroupIndex);
                group.Add(criteria);
            }
        }

        /// <summary>
        /// Decides whether one resolved comparison is put into Parameters, keyed by the lowercase
        /// column name. Path parameters in UPDATE, DELETE and INSERT, and URL parameters on tables
        /// that support them, accept only EQUAL. Any other column needs filters enabled and its
        /// filterable flag set. Its operator must also be listed in the column's supportedoperators
        /// or, when that list is empty, in the table's.
        /// </summary>
        public override bool TryPushComparison(EvdeFen.Sql.ComparisonType @operator, ComparisonSide lhs, ComparisonSide rhs, bool canAddToUrl)
        {
            bool value;
            bool flag2;
            bool flag3;
            // flag1 is false exactly when the column is a path parameter in a write statement, or
            // a URL parameter on a table with URL parameter support.
            bool flag1 = ((base.StatementKind != EvdeFen.Sql.StatementType.UPDATE && base.StatementKind != EvdeFen.Sql.StatementType.DELETE && base.StatementKind != EvdeFen.Sql.StatementType.INSERT || !StringUtil.ParseBool(lhs.Column.GetExtraInfo("other:isPathParameter"), false)) && (!StringUtil.ParseBool(Table.GetExtraInfo("other:supportsUrlParameters"), false) || !StringUtil.ParseBool(lhs.GetColumn().GetExtraInfo("other:isURLParameter"), false)));
            if (!flag1)
            {
                if (@operator == EvdeFen.Sql.ComparisonType.EQUAL)
                {
                    Parameters.Put(lhs.Column.GetColumnName().ToLower(), new PropertyValue(lhs.Text, rhs.Text, @operator, lhs.Column));
                    flag3 = true;
                }
                else
                {
                    flag3 = false;
                }
                value = flag3;
            }
            else
            {
                bool flag4 = ((skipFilters || !StringUtil.ParseBool(lhs.Column.GetExtraInfo("other:filterable"), false) ? false : !filtersDisabled));
                if (!flag4)
                {
                    value = false;
                }
                else
                {
                    string str = StringUtil.Coalesce(lhs.Column.GetExtraInfo("other:supportedoperators"), null);
                    string str1 = StringUtil.Coalesce(Table.GetExtraInfo("other:supportedoperators"), null);
                    var supported = ((!StringUtil.IsNullOrEmpty(str) && ColumnMapper.SupportsOperator(str, @operator)) || (StringUtil.IsNullOrEmpty(str) && !StringUtil.IsNullOrEmpty(str1) && ColumnMapper.SupportsOperator(str1, @operator)));
                    // A key equality sets keyValue even when the operator is unsupported and
                    // nothing goes into Parameters. TryPushWhere uses keyValue to set
                    // requiresPostFilter.
                    var isKeyEquals = (lhs.Column.GetIsKey() ? @operator == EvdeFen.Sql.ComparisonType.EQUAL : false);
                    if (supported)
                    {
                        Parameters.Put(lhs.Column.GetColumnName().ToLower(), new PropertyValue(lhs.Text, rhs.Text, @operator, lhs.Column));
                    }
                    if (isKeyEquals)
                    {
                        keyValue = rhs.Text;
                    }
                    flag2 = supported;
                    value = flag2;
                }
            }
            return value;
        }

        /// <summary>
        /// Registers the column sides of a comparison. Callers pass their
        /// ignoreMergingORConstraints value as mainGroup, so nothing is registered during the first
        /// pass over an OR.
        /// </summary>
        private void RegisterCriteriaColumns(EvdeFen.Sql.SqlCriteria where, bool mainGroup)
        {
            bool flag = (!mainGroup ? false : true);
            if (flag)
            {
                if (where.GetLeft() is EvdeFen.Sql.SqlColumn)
                {
                    RegisterColumn((EvdeFen.Sql.SqlColumn)where.GetLeft());
                }
                if (where.GetRight() is EvdeFen.Sql.SqlColumn)
                {
                    RegisterColumn((EvdeFen.Sql.SqlColumn)where.GetRight());
                }
            }
        }

        /// <summary>
        /// Queues a pending operation under the same rule: it is skipped when the flag is false,
        /// which keeps the first OR pass from queuing anything.
        /// </summary>
        private void AddPostFilter(PendingOperation sqlOp, bool mainGroup)
        {
            bool flag = (!mainGroup ? false : true);
            if (flag)
            {
                PendingOperations.Add(sqlOp);
            }
        }

        /// <summary>
        /// Builds the JSON write body through PayloadBuilder paths. Association tables write a
        /// single inputs[0] entry. In insert mode each parameter goes to its column's insertXPath,
        /// and the table's InternalTableName is the type. Otherwise the from and to ids come from
        /// the id and associationid parameters, and the type comes from GetAssociationType. Other
        /// tables write every parameter under the table's insertXPath.
        /// </summary>
        protected internal string BuildRequestBody()
        {
            PayloadBuilder builder = new PayloadBuilder();
            var isAssociation = AssociationReader.IsAssociationTable(Table);
            if (isAssociation)
            {
                var insert = insertMode;
                if (insert)
                {
                    // Sorted keys give the same field order for the same set of parameters.
                    foreach (string colName in GetSortedKeys(Parameters))
                    {
                        builder.k("/json/inputs[0]" + Parameters.Get(colName)
                                                    .j()
                                                    .GetExtraInfo("other:insertXPath"), Parameters.Get(colName).S(), ParamSource<ValueKind>.W);
                    }
                    builder.k("/json/inputs[0]/type", Table.GetExtraInfo("InternalTableName"), ParamSource<ValueKind>.W);
                }
                else
                {
                    builder.k("/json/inputs[0]/from/id", Parameters.Get("id").S(), ParamSource<ValueKind>.W);
                    builder.k("/json/inputs[0]/to/id", Parameters.Get("associationid").S(), ParamSource<ValueKind>.W);
                    builder.k("/json/inputs[0]/type", GetAssociationType(Table, Parameters.Get("type").S()), ParamSource<ValueKind>.W);
                }
            }
            else
            {
                var customAssociations = StringUtil.EqualsIgnoreCase(TableName, "CustomObjectAssociations");
                string insertXPath = Table.GetExtraInfo("other:insertXPath");
                string[] colNames = GetSortedKeys(Parameters);
                for (int i = 0; i < colNames.Length; i++)
                {
                    string colName = colNames[i];
                    PropertyValue colValue = Parameters.Get(colName);
                    ColumnInfo column = colValue.j();
                    // On CustomObjectAssociations, columns flagged as path parameters are skipped
                    // here.
                    var isPathParameter = customAssociations && StringUtil.ParseBool(column.GetExtraInfo("other:isPathParameter"), false);
                    if (isPathParameter)
                    {
                        continue;
                    }
                    int dataType = column.GetDataType();
                    string val = colValue.S();
                    var isEmpty = StringUtil.IsNullOrEmpty(val);
                    int valueKind;
                    if (isEmpty)
                    {
                        val = "";
                        valueKind = ParamSource<ValueKind>.W;
                    }
                    else
                    {
                        // A column with aggregate extra info is written with value kind H. Empty
                        // values are written as an empty string with kind W.
                        bool flag = !(StringUtil.IsNullOrEmpty(column.GetExtraInfo("other:aggregate")));
                        if (flag)
                        {
                            valueKind = ParamSource<ValueKind>.H;
                        }
                        else
                        {
                            // Data types 6, 5 and 17 are parsed with DateTimeParser and sent as
                            // epoch milliseconds.
                            var isDate = dataType == 6 || dataType == 5 || dataType == 17;
                            if (isDate)
                            {
                                val = DateTimeParser.Parse(val)
                                          .ToEpochMilliseconds() + "";
                                valueKind = ParamSource<ValueKind>.W;
                            }
                            else
                            {
                                valueKind = ParamSource<ValueKind>.W;
                            }
                        }
                    }
                    string str = column.GetExtraInfo("other:internalname");
                    // Example: internal name a.b becomes a/b appended to insertXPath, or just b on
                    // CustomObjectAssociations. A name without a dot stays whole there, because
                    // LastIndexOf returns -1 and the substring starts at 0.
                    var str1 = (customAssociations ? TextHelper.Substring(str, str.LastIndexOf(".") + 1) : StringUtil.Replace(str, ".", "/"));
                    builder.k(insertXPath + str1, val, valueKind);
                }
            }
            string body = builder.ToString();
            return body;
        }

        /// <summary>
        /// Writes the search body in a fixed order: paging, the single sort, the filter groups that
        /// PushCriteria collected, and then the requested properties.
        /// </summary>
        protected internal string BuildSelectBody(EvdeFen.Sql.SqlParser sqlCmd, bool requestIDColOnly)
        {
            PayloadBuilder builder = new PayloadBuilder();
            WritePaging(builder, PageSize, base.PageToken);
            WriteSort(builder, orderSpec);
            WriteFilterGroups(builder, filterGroups);
            WriteProperties(builder, sqlCmd.GetSelect().GetColumns(), requestIDColOnly);
            string body = builder.ToString();
            return body;
        }

        /// <summary>
        /// limit is the page size as text and after is the page token, or empty when there is none.
        /// Both use value kind J.
        /// </summary>
        private void WritePaging(PayloadBuilder builder, int when, string after)
        {
            builder.k("/json/limit", when + "", ParamSource<ValueKind>.J);
            builder.k("/json/after", after ?? "", ParamSource<ValueKind>.J);
        }

        /// <summary>
        /// Group and filter positions become the array indexes in the JSON paths. A null group or
        /// filter ends its loop early.
        /// </summary>
        private void WriteFilterGroups(PayloadBuilder builder, SchemaList<SchemaList<EvdeFen.Sql.SqlCriteria>> where)
        {
            for (int i = 0; i < where.Size() && where.Get(i) != null; i++)
            {
                SchemaList<EvdeFen.Sql.SqlCriteria> group = where.Get(i);
                for (int j = 0; j < group.Size() && group.Get(j) != null; j++)
                {
                    WriteFilter(builder, group.Get(j), i, j);
                }
            }
        }

        /// <summary>
        /// Writes one filter. The column may be on either side: if the left side has no resolved
        /// name, the column comes from the right and the value from the left. Example: a = 3 at
        /// group 1, filter 0 writes propertyName, operator EQ and value 3 under
        /// /json/filterGroups[1]/filters[0].
        /// </summary>
        private void WriteFilter(PayloadBuilder builder, EvdeFen.Sql.SqlCriteria criteria, int filterGroupIndex, int filterIndex)
        {
            string rightVal;
            string leftName = criteria.GetResolvedLeftName();
            if (!StringUtil.IsNullOrEmpty(leftName))
            {
                rightVal = ((EvdeFen.Sql.SqlValueExpression)criteria.GetRight()).GetParameterValueAsString();
            }
            else
            {
                leftName = criteria.GetResolvedRightName();
                rightVal = ((EvdeFen.Sql.SqlValueExpression)criteria.GetLeft()).GetParameterValueAsString();
            }
            string str = GetOperatorName(criteria.GetOperator());
            EvdeFen.Sql.ColumnInfo column = Columns.Find(leftName);
            // Values of data types 6, 5 and 17 become epoch milliseconds, as in BuildRequestBody.
            var value = (column.GetDataType() == 6 ? true : column.GetDataType() == 5 ? true : column.GetDataType() == 17);
            if (value)
            {
                rightVal = DateTimeParser.Parse(rightVal)
                              .ToEpochMilliseconds() + "";
            }
            builder.k(string.Concat("/json/filterGroups[", filterGroupIndex, "]/filters[", filterIndex, "]/propertyName"), column.GetExtraInfo("other:internalname"), ParamSource<ValueKind>.W);
            builder.k(string.Concat("/json/filterGroups[", filterGroupIndex, "]/filters[", filterIndex, "]/operator"), str, ParamSource<ValueKind>.W);
            builder.k(string.Concat("/json/filterGroups[", filterGroupIndex, "]/filters[", filterIndex, "]/value"), rightVal, ParamSource<ValueKind>.W);
        }

        /// <summary>
        /// Writes one sort at sorts[0]. It first creates the entry with a null value of kind u,
        /// then writes the internal property name and the direction. An order value of 0 maps to
        /// ASCENDING and any other value to DESCENDING.
        /// </summary>
        private void WriteSort(PayloadBuilder builder, EvdeFen.Sql.SqlOrderSpec sort)
        {
            bool flag = sort == null;
            if (!flag)
            {
                var value = (int)sort.GetOrder() == 0 ? "ASCENDING" : "DESCENDING";
                EvdeFen.Sql.ColumnInfo column = Columns.Find(sort.GetResolvedColumnName());
                builder.k("/json/sorts[0]", null, ParamSource<ValueKind>.u);
                builder.k("/json/sorts[0]/propertyName", column.GetExtraInfo("other:internalname"), ParamSource<ValueKind>.W);
                builder.k("/json/sorts[0]/direction", value, ParamSource<ValueKind>.W);
            }
        }

        /// <summary>
        /// When requestIDColOnly is true, only properties[0] = id is written. Otherwise each column
        /// name is written once, ignoring case, using its internal name. The array index is the
        /// column's position in the select list, so a skipped duplicate leaves a gap: columns A, a,
        /// B write properties[0] and properties[2].
        /// </summary>
        private void WriteProperties(PayloadBuilder builder, EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> colls, bool requestIDColOnly)
        {
            var value = !requestIDColOnly;
            if (!value)
            {
                builder.k("/json/properties[0]", "id", ParamSource<ValueKind>.W);
            }
            else
            {
                SchemaList<string> added = new SchemaList<string>();
                for (int i = 0; i < colls.Size(); i++)
                {
                    string columnName = colls.Get(i)
                                              .GetColumnName();
                    bool flag = added.Contains(columnName.ToLower());
                    if (!flag)
                    {
                        EvdeFen.Sql.ColumnInfo column = Columns.Find(colls.Get(i)
                                                                 .GetColumnName());
                        builder.k("/json/properties[" + i + "]", column.GetExtraInfo("other:internalname"), ParamSource<ValueKind>.W);
                        added.Add(columnName.ToLower());
                    }
                }
            }
        }

        /// <summary>
        /// Builds object_to_value from the table's objectTypeSingular, or its table name when that
        /// is empty, and the given value, both lowercased. It then replaces the result with the
        /// mapped name when associationNames has that key. Example: singular contact and value
        /// Company give contact_to_company.
        /// </summary>
        private string GetAssociationType(EvdeFen.Sql.TableInfo tbl, string colName)
        {
            string str = tbl.GetExtraInfo("other:objectTypeSingular")
                            .ToLower();
            bool flag = !(StringUtil.IsNullOrEmpty(str));
            if (!flag)
            {
                str = tbl.GetTableName()
                         .ToLower();
            }
            string str1 = string.Concat(str, "_to_", colName.ToLower());
            bool value = (associationNames == null ? false : associationNames.ContainsKey(str1));
            if (value)
            {
                str1 = (string)associationNames.Get(str1);
            }
            return str1;
        }

        /// <summary>
        /// Maps comparison operators to EQ, NEQ, GT, LT, GTE and LTE. Any other operator gives an
        /// empty string.
        /// </summary>
        private string GetOperatorName(EvdeFen.Sql.ComparisonType @operator)
        {
            string str;
            var value = @operator == EvdeFen.Sql.ComparisonType.EQUAL;
            if (value)
            {
                str = "EQ";
            }
            else
            {
                var value1 = @operator == EvdeFen.Sql.ComparisonType.NOT_EQUAL;
                if (value1)
                {
                    str = "NEQ";
                }
                else
                {
                    var value2 = @operator == EvdeFen.Sql.ComparisonType.BIGGER;
                    if (value2)
                    {
                        str = "GT";
                    }
                    else
                    {
                        var value3 = @operator == EvdeFen.Sql.ComparisonType.SMALLER;
                        if (value3)
                        {
                            str = "LT";
                        }
                        else
                        {
                            var value4 = @operator == EvdeFen.Sql.ComparisonType.BIGGER_EQUAL;
                            if (value4)
                            {
                                str = "GTE";
                            }
                            else
                            {
                                var value5 = @operator == EvdeFen.Sql.ComparisonType.SMALLER_EQUAL;
                                if (value5)
                                {
                                    str = "LTE";
                                }
                                else
                                {
                                    str = "";
                                }
                            }
                        }
                    }
                }
            }
            return str;
        }

        /// <summary>
        /// Batch action suffix for each statement kind. DELETE maps to archive, and any other
        /// unlisted kind gives an empty suffix.
        /// </summary>
        private string GetBatchAction()
        {
            string str;
            var value = base.StatementKind == EvdeFen.Sql.StatementType.SELECT;
            if (value)
            {
                str = "read";
            }
            else
            {
                var value1 = base.StatementKind == EvdeFen.Sql.StatementType.INSERT;
                if (value1)
                {
                    str = "create";
                }
                else
                {
                    var value2 = base.StatementKind == EvdeFen.Sql.StatementType.UPDATE;
                    if (value2)
                    {
                        str = "update";
                    }
                    else
                    {
                        var value3 = base.StatementKind == EvdeFen.Sql.StatementType.DELETE;
                        if (value3)
                        {
                            str = "archive";
                        }
                        else
                        {
                            str = "";
                        }
                    }
                }
            }
            return str;
        }

        /// <summary>
        /// Copies the parameter keys into an array sized by Count and sorts them ignoring case, so
        /// bodies list fields in a stable order.
        /// </summary>
        private string[] GetSortedKeys(LookupTable<string, PropertyValue> colVals)
        {
            string[] strArray = new string[colVals.Count()];
            IKeyEnumerator keys = colVals.GetKeyEnumerator();
            int num = 0;
            while (keys.HasMoreElements())
            {
                string key = (string)keys.NextElement();
                strArray[num++] = key;
            }
            string[] strArrays = StringUtil.SortIgnoreCase(strArray);
            return strArrays;
        }

        /// <summary>
        /// Every selected column is accepted. It is only registered for later lookup.
        /// </summary>
        public override bool TryPushColumn(EvdeFen.Sql.SqlColumn column)
        {
            RegisterColumn(column);
            bool value = true;
            return value;
        }

        /// <summary>
        /// Adds the column under its table, falling back to the statement's TableName when the
        /// column has no table. Both names are lowercased and repeats are ignored. A formula column
        /// is not stored itself; its column arguments are registered instead.
        /// </summary>
        public void RegisterColumn(EvdeFen.Sql.SqlColumn column)
        {
            var notFormula = !(column is EvdeFen.Sql.SqlFormulaColumn);
            if (notFormula)
            {
                string lower = column.GetColumnName()
                                     .ToLower();
                string str = StringUtil.Coalesce(column.GetTableName(), TableName)
                               .ToLower();
                var known = columnsByTable.ContainsKey(str);
                if (known)
                {
                    SchemaList<string> columns = columnsByTable.Get(str);
                    var contains = columns.Contains(lower);
                    if (!contains)
                    {
                        columns.Add(lower);
                    }
                }
                else
                {
                    SchemaList<string> columns1 = new SchemaList<string>();
                    columns1.Add(lower);
                    columnsByTable.Put(str, columns1);
                }
            }
            else
            {
                RegisterFormulaColumns((EvdeFen.Sql.SqlFormulaColumn)column);
            }
        }

        /// <summary>
        /// Walks a formula's arguments, registering plain columns and descending into nested
        /// formulas. Arguments that are not columns are ignored.
        /// </summary>
        private void RegisterFormulaColumns(EvdeFen.Sql.SqlFormulaColumn formulaCol)
        {
            EvdeFen.Sql.SqlCollectionEnum<EvdeFen.Sql.SqlExpression> enumerator = formulaCol.GetParameters()
                                       .GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    EvdeFen.Sql.SqlExpression current = enumerator.Current;
                    var notColumn = !(current is EvdeFen.Sql.SqlColumn);
                    if (!notColumn)
                    {
                        EvdeFen.Sql.SqlColumn sqlColumn = (EvdeFen.Sql.SqlColumn)current;
                        var notFormula = !(sqlColumn is EvdeFen.Sql.SqlFormulaColumn);
                        if (notFormula)
                        {
                            RegisterColumn(sqlColumn);
                        }
                        else
                        {
                            RegisterFormulaColumns((EvdeFen.Sql.SqlFormulaColumn)sqlColumn);
                        }
                    }
                }
            }
            finally
            {
                if (enumerator != null)
                {
                    ((IDisposable)enumerator).Dispose();
                }
            }
        }

        /// <summary>
        /// For association tables, maps each kept id or Type IN list criterion to a Where result
        /// status with -1. Other tables get an empty map.
        /// </summary>
        protected internal LookupTable<object, ResultStatus> GetBindings()
        {
            LookupTable<object, ResultStatus> bindings = new LookupTable<object, ResultStatus>();
            var value = AssociationReader.IsAssociationTable(Table);
            if (value)
            {
                bool flag = idListCriteria != null;
                if (flag)
                {
                    bindings.Put(idListCriteria, new ResultStatus(ResultStatus.Rp.Where, -1));
                }
                bool flag1 = typeListCriteria != null;
                if (flag1)
                {
                    bindings.Put(typeListCriteria, new ResultStatus(ResultStatus.Rp.Where, -1));
                }
            }
            LookupTable<object, ResultStatus> result = bindings;
            return result;
        }

        /// <summary>
        /// GetRequestUrl reads this, so it must be set before the URL is built.
        /// </summary>
        protected internal void SetBatch(bool batch)
        {
            isBatch = batch;
        }

        public bool GetCanPushdown()
        {
            bool value = canPushdown;
            return value;
        }

        /// <summary>
        /// Must be set before TryPushWhere, which can only turn it off.
        /// </summary>
        public void SetCanPushdown(bool z)
        {
            canPushdown = z;
        }

        /// <summary>
        /// Returns the root path /json once ResolveAfterUrl has switched to it. Otherwise it
        /// returns the table's comma-separated selectXPaths.
        /// </summary>
        protected internal string[] GetSelectPaths()
        {
            string[] strArray;
            var value = useRootSelectPath;
            if (value)
            {
                string[] rootPath = new string[] { "/json" };
                strArray = rootPath;
            }
            else
            {
                strArray = StringUtil.Split(Table.GetExtraInfo("other:selectXPaths"), ",");
            }
            string[] strArrays = strArray;
            return strArrays;
        }

        public void SetSkipFilters(bool z)
        {
            skipFilters = z;
        }

        public void SetAssociationNames(FormParameters dz)
        {
            associationNames = dz;
        }

        /// <summary>
        /// Must be set before TryPushWhere and the body builders, because id detection and the body
        /// layout both depend on it.
        /// </summary>
        public void SetInsertMode(bool z)
        {
            insertMode = z;
        }

        public string GetKeyValue()
        {
            string value = keyValue;
            return value;
        }

        public bool GetRequiresPostFilter()
        {
            bool value = requiresPostFilter;
            return value;
        }

        protected internal EvdeFen.Sql.TableInfo GetTable()
        {
            EvdeFen.Sql.TableInfo table = Table;
            return table;
        }

        /// <summary>
        /// Looks up registered columns by lowercased table name, since the parameter holds a table
        /// name. Returns null when nothing was registered for that table.
        /// </summary>
        public SchemaList<string> GetColumnsForTable(string colName)
        {
            colName = colName.ToLower();
            bool value = columnsByTable.ContainsKey(colName);
            SchemaList<string> columns;
            if (value)
            {
                columns = columnsByTable.Get(colName);
            }
            else
            {
                columns = null;
            }
            return columns;
        }

        public void SetFiltersDisabled(bool isRemaining)
        {
            filtersDisabled = isRemaining;
        }

        public void SetAllowWhere(bool enable)
        {
            allowWhere = enable;
        }

        /// <summary>
        /// Resolves the comparison with the IN operator. Returns the right-hand text, or, when that
        /// is empty, the values joined by commas: values a and b give a,b.
        /// </summary>
        private string GetCriteriaValue(EvdeFen.Sql.SqlCriteria criteria)
        {
            ComparisonSide rhs = new ComparisonSide();
            ColumnMapper.ResolveComparison(criteria, new ComparisonSide(), rhs, Columns, EvdeFen.Sql.ComparisonType.IN, "other:internalname");
            string str = (StringUtil.IsNullOrEmpty(rhs.Text) ? StringUtil.JoinItems(",", rhs.Values) : rhs.Text);
            return str;
        }

        /// <summary>
        /// For association tables whose page token contains the API base URL, keeps only the part
        /// before the first | and makes GetSelectPaths use the root path.
        /// </summary>
        private void ResolveAfterUrl()
        {
            var value = (!AssociationReader.IsAssociationTable(Table) ? false : StringUtil.Contains(base.PageToken, HubSpotApiHelpers.GetBaseUrl(false), true));
            if (value)
            {
                base.PageToken = StringUtil.Split(base.PageToken, "|")[0];
                useRootSelectPath = true;
            }
        }

        /// <summary>
        /// Must be set before TryPushWhere for SELECT comparisons to be deferred.
        /// </summary>
        public void SetMultiTable(bool isAllSupported)
        {
            isMultiTable = isAllSupported;
        }

        protected internal bool GetIsInsertMode()
        {
            bool value = insertMode;
            return value;
        }

        protected internal bool GetIsAggregate()
        {
            bool value = isAggregate;
            return value;
        }

        protected internal void SetIsAggregate(bool oakAvailable)
        {
            isAggregate = oakAvailable;
        }

        protected internal string GetIdFilterValue()
        {
            string value = idFilterValue;
            return value;
        }

        protected internal string GetTypeFilterValue()
        {
            string value = typeFilterValue;
            return value;
        }
    }
}
