/*
 * Rewrites SELECT statements before they run by AND-ing extra filter conditions into the criteria
 * of matching tables; the conditions are built from cache entries of type Dp. ExecuteQuery calls
 * c, which uses Dv to list every query statement, resets the comparison map E, and hands the main
 * table to u and the joined tables to i. Both paths use M, which records the criteria's EQUAL and
 * IN comparisons in E through w, fetches entries with a, trims them with e, classifies them with H
 * and builds each entry's WHERE text with J and x. DA then adds one condition per entry to a
 * statement, while Dr replaces each filtered joined table with a nested SELECT that carries the
 * condition. The base a and w return null, so nothing is rewritten unless a subclass supplies
 * entries.
 */
using System;
using System.Data.Common;
using System.Linq;
using EvdeFen.Sql;

namespace rxo220k
{
	internal partial class ItB : EvdeFen.Sql.ProxyIDataAccess
	{
		/// <summary>
		/// Both paths end in the same base call. When Wfy.t(this.v, dataStatement) is true, the
		/// statement goes on as it came. Otherwise c is first given the SQLQuery taken from the
		/// statement, so any change c makes to that object is in place before the base call runs
		/// it.
		/// </summary>
		public override EvdeFen.Sql.IResultSet ExecuteQuery(EvdeFen.Sql.IDataStatement dataStatement, EvdeFen.Sql.QueryParameterCollection queryParameterCollection, int i)
		{
			EvdeFen.Sql.SQLQuery query = dataStatement.GetQuery();
            if (Wfy.t(this.v, dataStatement))
            {
                return base.ExecuteQuery(dataStatement, queryParameterCollection, i);
            }
            this.c(query);
            return base.ExecuteQuery(dataStatement, queryParameterCollection, i);
		}

        /// <summary>
        /// Modifies SELECT query if the collecting comparison information is necessary.
        /// </summary>
        public virtual void c(SQLQuery sqlQuery)
        {
            // Only SELECT statements are rewritten; every other statement type returns here
            // unchanged.
            if (sqlQuery.GetQuery().GetStatementType() != EvdeFen.Sql.StatementType.SELECT)
            {
                return;
            }

            // Dv walks the parsed query and returns each SqlQueryStatement its Modify pass
            // reaches, so every statement in that list gets its own rewrite pass below.
            Dv dv = new Dv(sqlQuery.GetQuery());
            using (JIK<EvdeFen.Sql.SqlQueryStatement> enumerator = dv.S().J())
            {
                while (enumerator.MoveNext())
                {
                    EvdeFen.Sql.SqlQueryStatement query = enumerator.get_Current();

                    // E is replaced for each statement so that comparisons w recorded for one
                    // statement cannot make d treat a column as already filtered in the next one.
                    this.E = new JIR<string, ItQ>(); // collect comparison information will be stored
                    // Union statements and statements without a table get no conditions. A main
                    // table that is itself a nested query is not handed to u, although its joins
                    // still go to i.
                    if (!(query is EvdeFen.Sql.SqlSelectUnionStatement) && query.GetTable() != null)
                    {
                        if (!query.GetTable().IsNestedQueryTable())
                        {
                            this.u(query, query.GetTable().GetName(), query.GetTable().GetAlias());
                        }
                        if (query.IsJoinQuery())
                        {
                            // Joined tables are not filtered in place: i has Dr swap each joined
                            // table that has entries for a filtered nested SELECT.
                            this.i(query);
                        }
                    }
                }
            }
            // Both maps are cleared only after every statement is done, so any limits in dwd apply
            // to all statements of this query, and the next call starts with empty maps.
            this.E = new JIR<string, ItQ>();
            this.dwd = new JIR<string, int>();
        }

        /// <summary>
        /// Fills cacheInfo.n with a WHERE clause built from the statement's own criteria, keeping
        /// only comparisons on the columns listed in cacheInfo.h and renaming columns through
        /// cacheInfo.t(). DA.g later inserts n as its {4} value. For example, criteria Region =
        /// 'EU' AND Qty &gt; 3 with h = {"Region"} and no renames gives n = "WHERE Region = 'EU'".
        /// Null criteria render as empty text, and an empty h leaves n untouched.
        /// </summary>
        public void J(EvdeFen.Sql.SqlQueryStatement sqlQueryStatement, Dp cacheInfo)
        {
            if (cacheInfo.h.Length != 0)
            {
                string text = this.x(sqlQueryStatement.GetCriteria(), cacheInfo.h, cacheInfo.t());
                // When no comparison matched, x returns the empty string; n is only assigned when
                // WnC.mU(text) is false.
                if (!WnC.mU(text))
                {
                    cacheInfo.n = "WHERE " + text;
                }
            }
        }

        /// <summary>
        /// Modifies the query for the specified table using the cache information.
        /// </summary>
        public virtual void u(SqlQueryStatement query, String tableName, String tableAlias)
        {
            // Each entry M keeps gets its own DA pass over the statement, so k entries can add up
            // to k conditions. DA adds at most one condition per Modify call.
            using (JIK<Dp> enumerator = this.M(query, tableName, tableAlias).J())
            {
                while (enumerator.MoveNext())
                {
                    ItB.Dp cacheInfo = enumerator.get_Current();
                    new DA(this.v, tableName, tableAlias, cacheInfo).a(query);
                }
            }
        }

        /// <summary>
        /// Selects the entries that will add conditions for one table. Each entry's type from H is
        /// stored in y, because DA.g picks its SQL template from y. URL and CONNECTIONPROPERTY
        /// entries are all kept. Among VALUEINLIST and SUBQUERY entries, only the first one seen is
        /// kept. NORMAL entries are dropped. For example, types [SUBQUERY, VALUEINLIST, URL,
        /// NORMAL] keep [SUBQUERY, URL]. The result is an empty list, never null, when a returns
        /// null or nothing.
        /// </summary>
        private JIa<ItB.Dp> M(EvdeFen.Sql.SqlQueryStatement query, string tableName, string tableAlias)
        {
            // This must run before e, because e asks d whether each entry's column is already
            // compared, and d reads the E entries that w records here.
            if (query.GetCriteria() != null)
            {
                this.w(query.GetCriteria(), tableAlias);
            }

            JIa<Dp> castingGroup = this.a(tableName, tableAlias);
            JIa<Dp> arrayList = new JIa<Dp>();
            if (castingGroup != null && castingGroup.XD() > 0)
            {
                // e keeps only entries whose column the criteria do not already compare, capped by
                // the table's limit in dwd.
                castingGroup = this.e(tableName, tableAlias, castingGroup);

                int count = 0;
                using (JIK<Dp> enumerator = castingGroup.J())
                {
                    while (enumerator.MoveNext())
                    {
                        ItB.Dp cacheInfo = enumerator.get_Current();
                        ItB.DE operatorType = ItB.H(cacheInfo, this.v);
                        cacheInfo.y = operatorType;
                        if (operatorType == ItB.DE.VALUEINLIST || operatorType == ItB.DE.SUBQUERY)
                        {
                            // count is shared by both list types, so a VALUEINLIST entry after a
                            // SUBQUERY entry is also skipped.
                            if (count == 0)
                            {
                                J(query, cacheInfo);
                                arrayList.Add(cacheInfo);
                            }
                            count++;
                        }
                        else
                        {
                            if (operatorType != ItB.DE.NORMAL)
                            {
                                J(query, cacheInfo);
                                arrayList.Add(cacheInfo);
                            }
                        }
                    }
                }
            }
            return arrayList;
        }

        /// <summary>
        /// Modifies the joined tables using the cache information.
        /// </summary>
        public virtual void i(EvdeFen.Sql.SqlQueryStatement query)
        {
            JIR<String, JIa<Dp>> hashtable = new JIR<String, JIa<Dp>>();
            EvdeFen.Sql.SqlJoin[] joins = query.GetJoins();
            for (int i = 0; i < joins.Length; i++)
            {
                EvdeFen.Sql.SqlTable table = joins[i].GetTable();
                if (!table.IsNestedQueryTable())
                {
                    String alias = table.GetAlias();
                    JIa<Dp> arrayList = this.M(query, table.GetName(), alias);
                    if (arrayList != null && arrayList.XD() > 0)
                    {
                        hashtable.hn(alias, arrayList);
                    }
                }
            }
            new Dr(this.v, hashtable).d(query);
        }

        /// <summary>
        /// Renders as SQL text the parts of a criteria tree that compare a listed column with a
        /// value. For an AND node, both sides are rendered: two non-empty results are joined in
        /// parentheses with the operator, and one non-empty result is used alone. Any other
        /// condition, such as an OR or a NOT, renders as empty text, so that branch drops out. For
        /// example, Region = 'EU' AND Code = 7 with strings {"Code"} gives an empty left side and a
        /// right side of Code = '7', so the result is Code = '7'.
        /// </summary>
        private String x(EvdeFen.Sql.SqlExpression sqlExpression, String[] strings, JIR<String, String> hashtable)
        {
            JWR stringBuilder = new JWR();
            if ((sqlExpression is EvdeFen.Sql.SqlCondition) && ((EvdeFen.Sql.SqlCondition)sqlExpression).GetLogicOp() == EvdeFen.Sql.SqlLogicalOperator.And)
            {
                SqlCondition sqlCondition = (EvdeFen.Sql.SqlCondition)sqlExpression;
                String expression = this.x(sqlCondition.GetLeft(), strings, hashtable);
                String expression2 = this.x(sqlCondition.GetRight(), strings, hashtable);
                if (!WnC.mU(expression) && !WnC.mU(expression2))
                {
                    stringBuilder.zj("(").zj(expression).zj(" ").zj(sqlCondition.GetLogicOp()).zj(" ").zj(expression2).zj(")");
                }
                else
                {
                    if (!WnC.mU(expression))
                    {
                        stringBuilder.zj(expression);
                    }
                    else
                    {

                        stringBuilder.zj(expression2);
                    }
                }
            }
            else
            {
                if (sqlExpression is EvdeFen.Sql.SqlCriteria)
                {
                    SqlCriteria sqlCriteria = (EvdeFen.Sql.SqlCriteria)sqlExpression;
                    // Either side may hold the column. The other side must be a
                    // SqlValueExpression; that value is always quoted and escaped, whatever its
                    // type, and the column name is renamed through o.
                    for (int i = 0; i < strings.Length; i++)
                    {
                        String text = strings[i];
                        if ((sqlCriteria.GetLeft() is EvdeFen.Sql.SqlGeneralColumn) && WnC.Ep(((EvdeFen.Sql.SqlGeneralColumn)sqlCriteria.GetLeft()).GetColumnName(), text))
                        {
                            if (sqlCriteria.GetRight() is EvdeFen.Sql.SqlValueExpression)
                            {
                                stringBuilder.zj(this.o(((EvdeFen.Sql.SqlGeneralColumn)sqlCriteria.GetLeft()).GetColumnName(), hashtable)).zj(" ").zj(sqlCriteria.GetOperatorAsString()).zj(" '").zj(ItB.EscapeLiteral(((EvdeFen.Sql.SqlValueExpression)sqlCriteria.GetRight()).GetParameterValue())).zj("'");
                            }
                        }
                        else
                        {
                            if ((sqlCriteria.GetRight() is EvdeFen.Sql.SqlGeneralColumn) && WnC.Ep(((EvdeFen.Sql.SqlGeneralColumn)sqlCriteria.GetRight()).GetColumnName(), text) && sqlCriteria.GetLeft() is EvdeFen.Sql.SqlValueExpression)
                            {
                                stringBuilder.zj("'").zj(ItB.EscapeLiteral(((EvdeFen.Sql.SqlValueExpression)sqlCriteria.GetLeft()).GetParameterValue())).zj("' ").zj(sqlCriteria.GetOperatorAsString()).zj(" ").zj(this.o(((EvdeFen.Sql.SqlGeneralColumn)sqlCriteria.GetRight()).GetColumnName(), hashtable));
                            }
                        }
                    }
                }
            }
            return (stringBuilder.ToString());
        }

        /// <summary>
        /// Same rendering as x with no rename map; o returns each column name unchanged.
        /// </summary>
        private String N(EvdeFen.Sql.SqlExpression sqlExpression, String[] strings)
        {
            return x(sqlExpression, strings, null);
        }

        /// <summary>
        /// Returns the mapped name only when the map holds the column as a key. A null map, a map
        /// whose u() is 0, or an absent key gives back the name as passed.
        /// </summary>
        private String o(String columnName, JIR<String, String> hashtable)
        {
            if (hashtable == null || hashtable.u() == 0)
            {
                return columnName;
            }
            if (!hashtable.ContainsKey(columnName))
            {
                return columnName;
            }
            return hashtable.q(columnName);
        }

        /// <summary>
        /// Doubles single quotes so that the value can sit between quotes in SQL text; O'Brien
        /// becomes O''Brien. Convert.ToString of a null object gives an empty string, so a null
        /// value renders as ''.
        /// </summary>
        internal static string EscapeLiteral(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// Collects table information.
        /// </summary>
        public virtual bool w(EvdeFen.Sql.SqlExpression sqlExpression, String tableAlias)
        {
            if (sqlExpression is EvdeFen.Sql.SqlCondition)
            {
                EvdeFen.Sql.SqlCondition sqlCondition = (EvdeFen.Sql.SqlCondition)sqlExpression;
                if (!this.dwe || sqlCondition.GetLogicOp() == EvdeFen.Sql.SqlLogicalOperator.And)
                {
                    this.w(sqlCondition.GetLeft(), tableAlias);
                    this.w(sqlCondition.GetRight(), tableAlias);
                }
            }
            else
            {
                if (sqlExpression is EvdeFen.Sql.SqlConditionNot)
                {
                    return this.w(((EvdeFen.Sql.SqlConditionNot)sqlExpression).GetCondition(), tableAlias);
                }
                else
                {
                    if (sqlExpression is EvdeFen.Sql.SqlCriteria)
                    {
                        SqlCriteria sqlCriteria = (EvdeFen.Sql.SqlCriteria)sqlExpression;
                        ComparisonType @operator = sqlCriteria.GetOperator();
                        if (this.o(@operator))
                        {
                            SqlGeneralColumn sqlGeneralColumn = null;
                            SqlExpression sqlExpression2 = null;
                            if (sqlCriteria.GetLeft() is EvdeFen.Sql.SqlGeneralColumn)
                            {
                                sqlGeneralColumn = (EvdeFen.Sql.SqlGeneralColumn)sqlCriteria.GetLeft();
                                sqlExpression2 = sqlCriteria.GetRight();
                            }
                            else
                            {
                                if (sqlCriteria.GetRight() is EvdeFen.Sql.SqlGeneralColumn)
                                {
                                    sqlGeneralColumn = (EvdeFen.Sql.SqlGeneralColumn)sqlCriteria.GetRight();
                                    sqlExpression2 = sqlCriteria.GetLeft();
                                }
                            }
                            // The key uses an alias chosen through WnC.Es from the column's table
                            // alias, that table's name and the tableAlias passed in. A column with
                            // no table is stored under its lower-cased S() value, which d tries as
                            // its second lookup.
                            if (sqlGeneralColumn != null && sqlExpression2 != null && sqlExpression2.Evaluate() != null)
                            {
                                SqlTable table = sqlGeneralColumn.GetTable();
                                ItQ comparisonInfo = new ItQ();
                                comparisonInfo.l(sqlGeneralColumn.GetColumnName());
                                comparisonInfo.r(sqlExpression2.Evaluate().GetValueAsString(null));
                                comparisonInfo.o(table);
                                comparisonInfo.B(@operator);
                                if (table != null)
                                {
                                    tableAlias = WnC.Es(WnC.Es(table.GetAlias(), table.GetName()), tableAlias);

                                    this.E.hn(this.t(tableAlias, comparisonInfo.S()), comparisonInfo);
                                } else
                                {
                                    this.E.hn(comparisonInfo.S().ToLower(), comparisonInfo);
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Only EQUAL and IN are recorded. A column compared with &lt;, LIKE or similar is
        /// therefore not seen by d as filtered, and e may still add a condition for it.
        /// </summary>
        public virtual bool o(ComparisonType comparisonType)
        {
            return comparisonType == ComparisonType.EQUAL || comparisonType == ComparisonType.IN;
        }

        /// <summary>
        /// Builds the E key: the alias and column joined by a dot, or the column alone when
        /// WnC.mU(tableAlias) holds, passed through WnC.mt. A null column is treated as "". Both w
        /// and d must build keys through this method for lookups to match.
        /// </summary>
        protected internal virtual String t(String tableAlias, String columnName)
        {
            columnName = WnC.Es(columnName, "");
            return WnC.mt(WnC.mU(tableAlias) ? columnName : String.Concat(tableAlias, ".", columnName));
        }

        /// <summary>
        /// Tells whether the criteria already compare this column. It tries the alias.column key
        /// first, then the bare column key. An entry with no table counts for any alias; otherwise
        /// its table's alias must match tableAlias under WnC.Ep.
        /// </summary>
        protected internal bool d(String tableAlias, String columnName)
        {
            columnName = WnC.Es(columnName, "").ToLower();
            ItQ comparisonInfo = this.E.q(this.t(tableAlias, columnName));
            if (comparisonInfo == null)
            {
                comparisonInfo = this.E.q(columnName);
            }
            if (comparisonInfo == null)
            {
                return false;
            }
            return comparisonInfo.q() == null || WnC.Ep(comparisonInfo.q().GetAlias(), tableAlias);
        }

        /// <summary>
        /// Entry source for M. The base returns null, so M yields an empty list and no condition is
        /// added unless a subclass overrides this or w(string).
        /// </summary>
        public virtual JIa<Dp> a(String tableName, String tableAlias)
        {
            return this.w(tableName);
        }

        public virtual JIa<Dp> w(String tableName)
        {
            return null;
        }

        /// <summary>
        /// The checks run in this order and the first match wins. The entry is URL when
        /// WnC.mU(cacheInfo.k) holds, even if other fields are set. It is CONNECTIONPROPERTY when B
        /// names a connection property for which WnC.mU is false. It is VALUEINLIST when dwf has
        /// items, and SUBQUERY when WnC.mU(C) is false. Anything else is NORMAL, which M drops.
        /// </summary>
        static ItB.DE H(ItB.Dp cacheInfo, WEK iData)
        {
            if (WnC.mU(cacheInfo.k))
            {
                return ItB.DE.URL;
            }
            if (cacheInfo.B != null && !WnC.mU(iData.GetConnectionProperty(cacheInfo.B)))
            {
                return ItB.DE.CONNECTIONPROPERTY;
            }
            if (cacheInfo.dwf != null && cacheInfo.dwf.Length != 0)
            {
                return ItB.DE.VALUEINLIST;
            }
            if (!WnC.mU(cacheInfo.C))
            {
                return ItB.DE.SUBQUERY;
            }
            return ItB.DE.NORMAL;
        }

        /// <summary>
        /// Caps how many entries can add conditions for one table. The limit is dwd's value for the
        /// lower-cased table name, or 1. The first pass counts entries whose column p the criteria
        /// already compare; those use up the limit but are not returned. The second pass adds
        /// unfiltered entries while count &lt; limit. With limit 1, [A filtered, B] returns
        /// nothing, and [B, C] returns [B].
        /// </summary>
        private JIa<Dp> e(string tableName, string tableAlias, JIa<Dp> arrayList)
        {
            JIa<Dp> arrayList2 = new JIa<Dp>();
            int count = 0;
            int limit = this.dwd.ContainsKey(tableName.ToLower()) ? this.dwd.q(tableName.ToLower()) : 1;
            using (JIK<Dp> enumerator = arrayList.J())
            {
                while (enumerator.MoveNext())
                {
                    ItB.Dp cacheInfo = enumerator.get_Current();
                    if (this.d(tableAlias, cacheInfo.p))
                    {
                        count++;
                    }
                }
            }
            using (JIK<ItB.Dp> enumerator = arrayList.J())
            {
                while (enumerator.MoveNext())
                {
                    ItB.Dp cacheInfo = enumerator.get_Current();
                    if (!this.d(tableAlias, cacheInfo.p) && count < limit)
                    {
                        arrayList2.Add(cacheInfo);
                        count++;
                    }
                }
            }
            return arrayList2;
        }

        /// <summary>
        /// Collects column info for the parsed statement's source tables and hands it to WfB to
        /// modify the parser. It walks the chain from aData.IW() through GetNext until it finds an
        /// aCP. It then reads columns through a new aCP built on aData and stores them by table
        /// name. Any exception during that read is swallowed, so the map may be partial or empty,
        /// and it is empty when the chain holds no aCP.
        /// </summary>
        public static void B(WEK aData, EvdeFen.Sql.SqlParser sQLParser)
        {
            EvdeFen.Sql.IDataAccess nextConnection = aData.IW();
            JIR<String, WmB> hashtable = new JIR<String, WmB>();
            while (nextConnection != null)
            {
                if (nextConnection is aCP)
                {
                    try
                    {
                        aCP driverDataAccess = new aCP(aData, null);
                        EvdeFen.Sql.SqlTable[] sourceTables = EvdeFen.Sql.SqlUtilities.GetSourceTables(sQLParser.GetStatement());
                        foreach (EvdeFen.Sql.SqlTable sqlTable in sourceTables)
                        {
                            EvdeFen.Sql.ColumnInfo[] columns = driverDataAccess.GetColumns(sqlTable.GetCatalog(), sqlTable.GetSchema(), sqlTable.GetName(), null);
                            if (columns != null)
                            {
                                hashtable.hn(sqlTable.GetName(), new WmB(columns));
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    // The walk stops at the first aCP, whether or not its column reads succeeded.
                    break;
                }
                else
                {
                    nextConnection = nextConnection.GetNext();
                }
            }
            new WfB(aData, hashtable).Modify(sQLParser);
        }

        public sealed partial class Dp
        {
            /// <summary>
            /// Returns F, the column rename map that J passes to x.
            /// </summary>
            public JIR<String, String> t()
            {
                return this.F;
            }
        }

        private sealed partial class Dr : EvdeFen.Sql.SqlModifier
        {
            /// <summary>
            /// Holds the connection object and the map from table alias to entries that i built.
            /// </summary>
            public Dr(WEK iData, JIR<String, JIa<Dp>> hashtable)
            {
                this.Q = iData;
                this.dwg = hashtable;
            }

            /// <summary>
            /// Any exception from the walk is rethrown as IDH, built from WnC.vp(ex).
            /// </summary>
            public void d(EvdeFen.Sql.SqlStatement sqlStatement)
            {
                try
                {
                    base.Modify(sqlStatement);
                    return;
                }
                catch (System.Exception ex)
                {
                    throw new IDH("", WnC.vp(ex));
                }
            }

            /// <summary>
            /// Tables that contain other tables are visited by base first, so inner tables are also
            /// checked. A table whose alias has entries is rebuilt as SELECT * FROM [name] AS
            /// [alias]; when the ExpandAsteriskColumn option is on, the asterisk is expanded. ItB.B
            /// is applied, then each entry's DA adds its condition to that inner SELECT. The result
            /// is a NESTED_QUERY table that keeps the alias, catalog, schema, join, apply and pivot
            /// parts, so JOIN Orders o becomes a join on (SELECT * FROM [Orders] AS [o] WHERE ...)
            /// o.
            /// </summary>
            protected override EvdeFen.Sql.SqlTable Visit(EvdeFen.Sql.SqlTable table)
            {
                if (table == null)
                {
                    return table;
                }
                if (table.IsNestedQueryTable() || table.IsNestedJoinTable() || table.HasJoin() || table.GetTableValueFunction() != null)
                {
                    table = base.Visit(table);
                }
                if (this.dwg.ContainsKey(table.GetAlias()))
                {
                    JIa<Dp> cacheInfoCollection = this.dwg.q(table.GetAlias());
                    SqlParser sqlParser = EvdeFen.Sql.SqlParser.Parse("SELECT * FROM [" + table.GetName() + "] AS [" + table.GetAlias() + "]");
                    if (this.Q.Oh(EvdeFen.Sql.DbOptions.ExpandAsteriskColumn, false))
                    {
                        sqlParser = WfG.y(sqlParser, new WfX().IF(this.Q, sqlParser));
                    }

                    ItB.B(this.Q, sqlParser);
                    SqlQueryStatement sqlSelect = sqlParser.GetSelect();
                    using (JIK<Dp> enumerator = cacheInfoCollection.J())
                    {
                        while (enumerator.MoveNext())
                        {
                            ItB.Dp cacheInfo = enumerator.get_Current();
                            new ItB.DA(this.Q, table.GetName(), table.GetAlias(), cacheInfo).a(sqlSelect);
                        }
                    }
                    return new SqlTable(table.GetCatalog(), table.GetSchema(), "NESTED_QUERY", table.GetAlias(), table.GetJoin(), table.GetNestedJoin(), sqlSelect, table.GetTableValueFunction(), table.GetCrossApply(), table.GetPivot());
                }
                return table;
            }
        }

        private sealed partial class DA : EvdeFen.Sql.SqlModifier
        {
            /// <summary>
            /// v holds the non-nested tables seen in the statement being walked. n holds the
            /// subquery statements that g created, so they are not rewritten again.
            /// </summary>
            public DA(WEK iData, String tableName, String tableAlias, Dp cacheInfo)
            {
                this.v = new JIa<EvdeFen.Sql.SqlTable>();
                this.n = new JIa<EvdeFen.Sql.SqlStatement>();
                this.e = iData;
				
				this.V = tableName;
				this.d = tableAlias;
                this.X = cacheInfo;
            }

            /// <summary>
            /// Any exception from the walk is rethrown as IDH, built from WnC.vp(ex).
            /// </summary>
            public void a(EvdeFen.Sql.SqlStatement sqlStatement)
            {
                try
                {
                    this.Modify(sqlStatement);
                    return;
                }
                catch (System.Exception ex)
                {
                    throw new IDH("", WnC.vp(ex));
                }
            }

            /// <summary>
            /// When the previous table visit saw a nested-query table, b is set, so this call
            /// returns false without descending and clears b. J and v are reset for each statement,
            /// so every statement can get at most one condition and w checks only its own tables.
            /// Statements in n are skipped.
            /// </summary>
            protected override bool Modify(EvdeFen.Sql.SqlStatement sqlStatement)
            {
                if (this.b)
                {
                    this.b = false;
                    return false;
                }
                this.J = false;
                this.v = new JIa<EvdeFen.Sql.SqlTable>();
                if (this.n.Contains(sqlStatement))
                {
                    return false;
                }
                return base.Modify(sqlStatement);
            }

            /// <summary>
            /// Sets b for the Modify skip above and records only real tables for w.
            /// </summary>
            protected override EvdeFen.Sql.SqlTable Visit(EvdeFen.Sql.SqlTable table)
            {
                this.b = table.IsNestedQueryTable();
                if (!this.b)
                {
                    this.v.Add(table);
                }
                return base.Visit(table);
            }

            /// <summary>
            /// Adds the condition only within the CRITERIA clause, only once per statement, and
            /// only when the statement holds a table with this name and alias. It is AND-ed after
            /// the existing criteria, or used alone when there are none. For example, WHERE Status
            /// = 1 becomes (Status = 1) AND [o].[CustId] IN (...). A generated IN-subquery is
            /// remembered in n so that Modify does not rewrite it again.
            /// </summary>
            protected override EvdeFen.Sql.SqlConditionNode Visit(EvdeFen.Sql.SqlConditionNode node)
            {
                if (this._clause == EvdeFen.Sql.CLAUSE_TYPE.CRITERIA && !this.J && this.w())
                {
                    this.J = true;
                    EvdeFen.Sql.SqlConditionNode node2 = this.g();
                    if (node2 is EvdeFen.Sql.SqlConditionInSelect)
                    {
                        this.n.Add(((EvdeFen.Sql.SqlConditionInSelect)node2).GetRightQuery());
                    }
                    if (node == null)
                    {
                        node = node2;
                    }
                    else
                    {
                        node = new EvdeFen.Sql.SqlCondition(node, EvdeFen.Sql.SqlLogicalOperator.And, node2);
                    }
                }
                return base.Visit(node);
            }

            /// <summary>
            /// True when any recorded table matches both the name V and the alias d under WnC.Ep.
            /// </summary>
            private bool w()
            {
                bool found = false;
                using (JIK<EvdeFen.Sql.SqlTable> enumerator = this.v.J())
                {
                    while (enumerator.MoveNext())
                    {
                        EvdeFen.Sql.SqlTable iTable = enumerator.get_Current();
                        found |= WnC.Ep(iTable.GetName(), this.V) && WnC.Ep(iTable.GetAlias(), this.d);
                    }
                }
                return found;
            }

            /// <summary>
            /// Builds the filter condition for entry X. URL selects all rows, filtered only by {4}.
            /// CONNECTIONPROPERTY compares the column with the value of the connection property
            /// named by B. VALUEINLIST lists quoted values, so dwf ["A", "B'C"] gives IN
            /// ('A','B''C'). SUBQUERY compares the column with a subselect. M never keeps NORMAL
            /// entries, so one of the four templates always applies. Only the parsed criteria are
            /// returned; the FROM part is discarded, which is why column references use [{0}], the
            /// target table's alias.
            /// </summary>
            private EvdeFen.Sql.SqlConditionNode g()
            {
                JWR stringBuilder = new JWR();
                string text = (!WnC.mU(this.d)) ? ("[" + this.V + "] AS [" + this.d + "]") : ("[" + this.V + "]");
                if (this.X.y == ItB.DE.URL)
                {
                    stringBuilder.zj("Select * From ").zj(text).zj(" {4}");
                }
                else
                {
                    if (this.X.y == ItB.DE.CONNECTIONPROPERTY)
                    {
                        stringBuilder.zj("Select * From ").zj(text).zj(" WHERE [{0}].[{1}] = '").zj(ItB.EscapeLiteral(this.e.GetConnectionProperty(this.X.B))).zj("'");
                    }
                    else
                    {
                        if (this.X.y == ItB.DE.VALUEINLIST)
                        {
                            stringBuilder.zj("Select * From ").zj(text).zj(" WHERE [{0}].[{1}] IN (");
                            for (int i = 0; i < this.X.dwf.Length; i++)
                            {
                                stringBuilder.zj((i == 0) ? "" : ",").zj("'").zj(ItB.EscapeLiteral(this.X.dwf[i])).zj("'");
                            }
                            stringBuilder.zj(")");
                        }
                        else
                        {
                            if (this.X.y == ItB.DE.SUBQUERY)
                            {
                                stringBuilder.zj("Select * From ").zj(text).zj(" WHERE [{0}].[{1}] IN (SELECT [{2}].[{3}] FROM [{2}] {4})");
                            }
                        }
                    }
                }
                // The template's {0} to {4} pair by position with these values: the alias or,
                // failing that, the table name; column p; k; C; and the WHERE text J stored in n,
                // or "".
                SqlParser sqlParser = EvdeFen.Sql.SqlParser.Parse(WnC.Wy(stringBuilder.ToString(), new String[]
                {
                    WnC.Es(this.d, this.V),
                    this.X.p,
                    this.X.k,
                    this.X.C,
                    WnC.Es(this.X.n, "")
                }));
                // Alias resolution and the WfS and ItB.B passes run before the criteria are taken
                // out, so the returned condition already carries their changes.
                sqlParser.Normalize(EvdeFen.Sql.NormalizationOption.BuildNormalizationOption(new string[]
				{
					"ResolveTableAlias"
				}), new Wmn(this.e));
                new WfS(this.e).Modify(sqlParser);
				ItB.B(this.e, sqlParser);
                return sqlParser.GetSelect().GetCriteria();
            }
        }


        /// <summary>
        /// Collects the sub queries from the specified parsed object.
        /// </summary>
        private sealed partial class Dv : EvdeFen.Sql.SqlModifier
        {
            public Dv(EvdeFen.Sql.SqlParser sqlParser)
            {
                dwh = new JIa<EvdeFen.Sql.SqlQueryStatement>();
                b = sqlParser;
            }

            /// <summary>
            /// Each query statement the walk reaches, the outer one included, is added to dwh in
            /// visit order before base continues into it.
            /// </summary>
            protected override bool Modify(EvdeFen.Sql.SqlStatement sqlStatement)
            {
                if (sqlStatement is EvdeFen.Sql.SqlQueryStatement)
                {
                    dwh.Add((EvdeFen.Sql.SqlQueryStatement)sqlStatement);
                }
                return base.Modify(sqlStatement);
            }

            /// <summary>
            /// Runs the walk over the parser given to the constructor and returns the collected
            /// list. Any failure is rethrown as IDH.
            /// </summary>
            public JIa<EvdeFen.Sql.SqlQueryStatement> S()
            {
                try
                {
                    this.Modify(b);
                }
                catch (System.Exception ex)
                {
                    throw new IDH("", WnC.vp(ex));
                }
                return dwh;
            }
        }
    }
}
