/*
 * Adjusts query evaluation for the connector's tables. Evaluate captures the statement and builds
 * an EvaluationContext holding the table's columns, the ShowListMemberships setting and the
 * statement, then defers to the base evaluator. The other overrides read those fields, so Evaluate
 * must run before them. IsEligibleForCount recomputes the shared pushdownAllowed flag, which
 * CanApplyLimit returns whenever its own rules don't refuse a limit, so CanApplyLimit sees the
 * initial true unless IsEligibleForCount ran first.
 */
using EvdeFen.Sql;
using System;

namespace HubSpotConnector
{
    internal class QueryEvaluator : QueryEvaluatorBase
    {
        /// <summary>
        /// Starts true. IsEligibleForCount overwrites it, setting false on any exception, and
        /// CanApplyLimit returns it when none of its own rules forbids the limit, so its value
        /// depends on call order.
        /// </summary>
        private bool pushdownAllowed = true;

        private EvaluationContext context;

        private SqlQueryStatement statement;

        private ColumnCollection columns;

        /// <summary>
        /// Only updated for the five endpoint kinds tested in IsEligibleForCount; otherwise it
        /// keeps its initial true or its value from an earlier call.
        /// </summary>
        private bool useRecentTotal = true;

        protected internal override IQueryEvaluationResult Evaluate(SqlQueryStatement p)
        {
            // Setup failures are swallowed so base evaluation still runs; fields set before the
            // failure keep their new values and the rest keep older ones.
            try
            {
                this.statement = p;
                this.context = new EvaluationContext();
                // These columns are kept for IsSummarizedOrder, which reads their ISPSEUDOCOLUMN
                // and other:isdimension attributes.
                this.columns = ColumnMapper.GetTableColumns(base.d, this.statement.GetTableName());
                this.context.SetColumns(this.columns);
                // Defaults to true when the property is unset.
                bool flag = ((ConnectionSettings)base.d).GetBoolProperty("ShowListMemberships", true);
                this.context.SetShowListMemberships(flag);
                this.context.SetStatement(this.statement);
            }
            catch (Exception exception)
            {
            }
            return base.Evaluate(p);
        }

        protected internal override bool IsSummarizedOrder(SqlOrderSpec p)
        {
            bool flag;
            string resolvedColumnName;
            bool flag1;
            String str;
            bool flag2;
            try
            {
                // Only a single ORDER BY term on a join-free table whose name starts with
                // "analytics", ignoring case, is decided here. Anything else, or any exception
                // such as a null statement before Evaluate, falls through to the base rule.
                if (this.statement.GetOrderBy().Size() == 1 && this.statement.GetJoins().Size() == 0 && StringUtil.StartsWith(this.statement.GetTableName(), "analytics", true))
                {
                    resolvedColumnName = p.GetResolvedColumnName();
                    flag1 = false;
                    // The loop doesn't stop at the first match, but the result is the same: true
                    // if any selected column equals the ordering column, ignoring case.
                    foreach (SqlColumn column in this.statement.GetColumns())
                    {
                        if (!StringUtil.EqualsIgnoreCase(column.GetColumnName(), resolvedColumnName))
                        {
                            continue;
                        }
                        flag1 = true;
                    }
                    // Granularity comes from the context's criteria, not straight from the
                    // statement.
                    str = this.context.GetCriteria().Get("granularity");
                    if (!flag1)
                    {
                        flag = false;
                        flag2 = flag;
                        return flag2;
                    }
                    // Worked cases: a granularity of "summarize/daily" gives false. With no
                    // granularity, a column whose ISPSEUDOCOLUMN is "true" gives false, and so
                    // does one whose other:isdimension is "true". A column with neither attribute
                    // set parses both as false and gives true.
                    if (StringUtil.IsNullOrEmpty(str) || !StringUtil.StartsWith(str, "summarize/", true))
                    {
                        flag = (StringUtil.ParseBool(this.columns.GetAttribute(p.GetResolvedColumnName(), "ISPSEUDOCOLUMN"), false) ? false : !StringUtil.ParseBool(this.columns.GetAttribute(p.GetResolvedColumnName(), "other:isdimension"), false));
                    }
                    else
                    {
                        flag = false;
                    }
                    flag2 = flag;
                    return flag2;
                }
            }
            catch (Exception exception)
            {
            }
            flag2 = base.IsSummarizedOrder(p);
            return flag2;
        }

        protected internal override bool IsEligibleForCount(SqlExpression p)
        {
            EndpointCatalog.EndpointKind kind;
            String endpointUrl;
            try
            {
                kind = this.context.GetEndpointKind();
                // Starts from whether the context's URL filters cover everything; for the five
                // kinds below, this is then ANDed with the recent-total check.
                this.pushdownAllowed = this.context.UrlFiltersAll();
                if (kind == (EndpointCatalog.EndpointKind)58 || kind == (EndpointCatalog.EndpointKind)56 || kind == (EndpointCatalog.EndpointKind)59 || kind == (EndpointCatalog.EndpointKind)57 || kind == (EndpointCatalog.EndpointKind)55)
                {
                    endpointUrl = this.context.GetUrl();
                    // Single quotes in the URL are doubled to keep the string literal intact, so
                    // a'b becomes 'a''b', and a null URL becomes an empty literal. The result is
                    // also stored as the "_getRecent" connection property.
                    this.useRecentTotal = ListRequestBuilder.TryGetTotalWithinLimit(String.Concat("EXEC GetTotalCountFromRecent EndpointUrl = '", (endpointUrl ?? String.Empty).Replace("'", "''"), "'"), (ConnectionSettings)base.d);
                    base.d.SetConnectionProperty("_getRecent", StringUtil.BoolToString(this.useRecentTotal));
                    // Equivalent to pushdownAllowed && useRecentTotal: true with false gives
                    // false, and false stays false.
                    this.pushdownAllowed = this.pushdownAllowed ? this.useRecentTotal : this.pushdownAllowed;
                }
            }
            catch (Exception exception)
            {
                // Any failure, including a null context before Evaluate, refuses pushdown.
                this.pushdownAllowed = false;
            }
            return this.pushdownAllowed;
        }

        protected internal override bool CanApplyLimit(SqlExpression p)
        {
            bool flag;
            EndpointCatalog.EndpointKind kind;
            bool flag1;
            TableInfo tableInfo;
            String contactPropertiesFile;
            String dealPropertiesFile;
            String companyPropertiesFile;
            UrlBuilder urlBuilder;
            SchemaList<ColumnInfo> selectColumns;
            ColumnInfo column;
            // With no criteria, the statement is handed to the context again before the endpoint
            // kind is read. A failure there is ignored, and the kind then comes from the context's
            // existing state.
            if (this.statement.GetCriteria() == null)
            {
                try
                {
                    this.context.SetStatement(this.statement);
                }
                catch (Exception exception)
                {
                }
            }
            kind = this.context.GetEndpointKind();
            flag1 = false;
            try
            {
                // Child tables never take a limit. A ConnectorException while looking up the table
                // also refuses it, while other exceptions propagate.
                tableInfo = ColumnMapper.FindTable(base.d, null, null, this.statement.GetTableName(), true, false);
                if (StringUtil.ParseBool(tableInfo.GetExtraInfo("other:childtable"), false))
                {
                    flag = false;
                    return flag;
                }
            }
            catch (ConnectorException connectorException)
            {
                flag = false;
                return flag;
            }
            // flag1 marks queries whose limit is refused below when they also have criteria or
            // ordering.
            if (ListRequestBuilder.IsIdOnlyQuery(kind, this.context.GetUrl(), this.statement))
            {
                flag1 = true;
            }
            else
            {
                contactPropertiesFile = base.d.GetConnectionProperty("ContactPropertiesFile");
                dealPropertiesFile = base.d.GetConnectionProperty("DealPropertiesFile");
                companyPropertiesFile = base.d.GetConnectionProperty("CompanyPropertiesFile");
                // The wide-property check applies only when none of the three properties files is
                // configured and the endpoint is one of the twelve kinds listed.
                if (StringUtil.IsNullOrEmpty(contactPropertiesFile) && StringUtil.IsNullOrEmpty(dealPropertiesFile) && StringUtil.IsNullOrEmpty(companyPropertiesFile) && (kind == (EndpointCatalog.EndpointKind)71 || kind == (EndpointCatalog.EndpointKind)54 || kind == (EndpointCatalog.EndpointKind)103 || kind == (EndpointCatalog.EndpointKind)101 || kind == (EndpointCatalog.EndpointKind)111 || kind == (EndpointCatalog.EndpointKind)112 || kind == (EndpointCatalog.EndpointKind)75 || kind == (EndpointCatalog.EndpointKind)62 || kind == (EndpointCatalog.EndpointKind)147 || kind == (EndpointCatalog.EndpointKind)148 || kind == (EndpointCatalog.EndpointKind)113 || kind == (EndpointCatalog.EndpointKind)90))
                {
                    urlBuilder = new UrlBuilder();
                    selectColumns = this.context.GetSelectedColumns();
                    using (ColumnEnumerator<ColumnInfo> enumerator = selectColumns.Elements())
                    {
                        while (enumerator.MoveNext())
                        {
                            column = enumerator.Current;
                            if (!StringUtil.IsNullOrEmpty(column.GetExtraInfo("other:selectname")))
                            {
                                urlBuilder.Append(String.Concat("&property=", column.GetExtraInfo("other:selectname")));
                            }
                        }
                    }
                    // Each column with a select name adds "&property=" plus that name, so 250
                    // columns with 20-character names give exactly 7500 characters, which does not
                    // exceed the bound. The column count also includes columns without a select
                    // name. Crossing either bound only sets flag1 when criteria or an ORDER BY
                    // exist.
                    if (urlBuilder.GetLength() > 7500 || selectColumns.Size() > 250)
                    {
                        if (this.statement.GetCriteria() != null || !(this.statement.GetOrderBy().Size() <= 0))
                        {
                            flag1 = true;
                        }
                    }
                }
            }
            // For id-only queries, this is where criteria or ordering, plus a positive limit, are
            // required before refusing. A query with no criteria and no ORDER BY always falls
            // through to pushdownAllowed.
            if (flag1 && this.statement.GetLimit() > 0 && (this.statement.GetCriteria() != null || !(this.statement.GetOrderBy().Size() <= 0)))
            {
                flag = false;
            }
            else
            {
                flag = this.pushdownAllowed;
            }
            return flag;
        }
    }
}
