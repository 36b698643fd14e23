/*
 * Runs a parsed SELECT through one of several paths and returns its result set. Dn checks the
 * connection, Dj settles the cache mode y and rewrites the statement, and DW then picks a path in
 * order. The order is: stored-procedure execution, a schema-only result for function value tables,
 * chained data access for a selected function value table, a view query when etk is set, a local
 * answer for queries without a table, the cache path, and finally the subclass's TE. The cache
 * path replicates every source table through ReplicateTable, runs a renamed copy of the query
 * against the cache and maps the result metadata back to the source columns.
 */
using System;
using EvdeFen.Sql;

namespace rxo220k;

internal abstract class aJU : WEf
{
    /// <summary>
    /// 0 means not yet chosen; Dj resolves it to 1 or 2, and DW takes the cache path only for 2.
    /// </summary>
    protected internal int y;

    protected internal abstract IResultSet TE();

    /// <summary>
    /// A nonzero mode set here before Dj is kept, since Dj decides only when y is 0.
    /// </summary>
    public void M(int mode)
    {
        y = mode;
    }

    protected internal override void Dn()
    {
        // etf must exist and pass o() only when bit value 2 of DA() is set; otherwise no check is
        // made.
        if ((DA() & 2) > 0)
        {
            if (etf == null)
            {
                throw WGm.M(240);
            }
            if (!etf.o())
            {
                throw WGm.M(201);
            }
        }
    }

    protected internal override void DI()
    {
        if (!etf.kS())
        {
            HQ();
        }
    }

    protected internal override void Dj()
    {
        if (y == 0)
        {
            // Mode 2 is chosen only when the statement has no GetDeleted part and E.OC returns
            // true for autocache; every other case becomes 1.
            if (eti.GetGetDeleted() == null && E.OC("autocache", false))
            {
                y = 2;
            }
            else
            {
                y = 1;
            }
        }
        if (eti.GetSelect() != null && eti.GetSelect().GetColumns() != null)
        {
            // WtP runs only when the select has a column list.
            new WtP().Modify(eti);
        }
        if (!F.d())
        {
            base.Dj();
        }
    }

    protected internal override IResultSet DW()
    {
        bool isFunctionValueTable = WEW.y(k);
        if (isFunctionValueTable)
        {
            // Nested query tables are followed down to their innermost table when looking for a
            // function value table.
            if (HasFunctionValueTable(eti.GetSelect()))
            {
                if (eti.GetSelect() != null && eti.GetSelect().GetTable() != null && WnC.Ep("ExecSp", eti.GetSelect().GetTable().GetName()))
                {
                    IResultSet storedProcedureResult = ExecuteStoredProcedure();
                    if (storedProcedureResult != null)
                    {
                        // A null result falls through to the later paths instead of being
                        // returned.
                        return storedProcedureResult;
                    }
                }
            }
            else if (!E.Oh(DbOptions.SupportSchemaOnlyQuery, defaultValue: false))
            {
                // A select whose table name is empty is answered locally only when every column is
                // constant; any other column throws.
                if (eti.GetSelect() != null && eti.GetSelect().GetTableName()
                    .Equals(""))
                {
                    foreach (SqlColumn column in eti.GetSelect().GetColumns())
                    {
                        if (!SqlUtilities.IsConstantColumn(column))
                        {
                            throw WPy.d("Core", WPy.u("The table name is not specified."), new object[0]);
                        }
                    }
                    IResultSet resultSet = new aKt(E).J(new ColumnInfo[0], new JlH<Jlf>()).d();
                    WPC settings = new WPC(E, null, new ColumnInfo[0]);
                    // Source function resolution is turned off for this constant result.
                    settings.J(DbOptions.SourceResolvesFunctions, "Disable");
                    aCI constantResult = new aCI(E, eti.GetStatement(), resultSet);
                    constantResult.M(new alP(resultSet.GetMetadata()));
                    constantResult.x(settings);
                    constantResult.e();
                    constantResult.w();
                    return constantResult;
                }
                SqlParser sqlParser = eti;
                aKf columnCollector = new aKf(E.Oh(DbOptions.FlexibleSchema, defaultValue: false));
                columnCollector.u(sqlParser.GetStatement().IsJoinQuery());
                columnCollector.p(E.GetConnectionProperty("PseudoColumns"));
                SqlCollection<SqlColumn> columns = sqlParser.GetStatement().GetColumns();
                aQS columnResolver = V(E, sqlParser.GetStatement());
                for (int i = 0; i < columns.Size(); i++)
                {
                    // Each column is resolved into the collector, and the first error it records
                    // is thrown at once.
                    columnResolver.o(columns.Get(i), columnCollector);
                    if (columnCollector.H() != null)
                    {
                        throw columnCollector.H();
                    }
                }
                if (W == null)
                {
                    // Without W the result is built on etf from the collected columns alone; with
                    // W it is built on E together with eti and W.
                    return new aKt(etf).J(columnCollector.t().q(), new JlH<Jlf>()).d();
                }
                return new aKt(E).l(eti, columnCollector.t(), null, W);
            }
        }
        if (!F.d() && SelectsFunctionValueTable(eti))
        {
            IDataAccess nextDataAccess = new aQm(etf, E.IW());
            etg = nextDataAccess.CreateStatement(new SQLQuery(eti, this.f()));
            // The prepared statement is kept in etg.
            return nextDataAccess.ExecuteQuery(etg, v, u());
        }
        if (etk)
        {
            SqlParser expandedParser = i();
            aKz viewQuery = new aKz(E, expandedParser.GetStatement(), new JIa<IDt>());
            viewQuery.Eb(Q);
            // The asterisk is expanded first so the view query sees explicit columns.
            return new aKt(E, viewQuery).d(new Wto(), expandedParser.GetStatement(), hasLimit: true).d();
        }
        string connectionProperty = etf.GetConnectionProperty("UserViewsSchemaName");
        if (WnC.mU(connectionProperty))
        {
            // A UserViewsSchemaName value that WnC.mU accepts is replaced with the name UserViews.
            connectionProperty = "UserViews";
        }
        UserViewsFinder userViewsFinder = new UserViewsFinder(connectionProperty);
        // Visits every table only to set the schema flag; each table is passed on as visited.
        userViewsFinder.Modify(eti);
        if (!F.d() && !E.Oh(DbOptions.SupportNoTableQuery, defaultValue: false) && eti.GetSelect() != null && (eti.GetSelect().GetTable() == null || SqlUtilities.IsNoTable(eti.GetSelect().GetTable().GetName())))
        {
            // A union without a table goes to TE, and a single select is answered by WUt.
            if (eti.GetStatement() is SqlSelectUnionStatement)
            {
                return TE();
            }
            return new WUt(E).u(eti);
        }
        // The cache path is skipped for function value tables, for queries touching the user views
        // schema, and unless y is 2.
        if (!isFunctionValueTable && !userViewsFinder.ReferencesSchema() && y == 2)
        {
            SqlCollection<SqlTable> sourceTables = SqlUtilities.GetSourceTables(eti.GetStatement());
            try
            {
                for (int tableIndex = 0; tableIndex < sourceTables.Size(); tableIndex++)
                {
                    // Every source table is brought into the cache before the query runs, and any
                    // failure is rethrown as an AutoCache error carrying the cause's text.
                    ReplicateTable(sourceTables.Get(tableIndex));
                }
            }
            catch (Exception ex)
            {
                throw WPy.B("QueryStatement", "AutoCache execution failed. Please delete the cache data or disable AutoCache and try again. Error:{0}", ex, WnC.vp(ex));
            }
            WHa cacheQuery = new WHa();
            SqlParser cacheParser = (SqlParser)eti.Clone();
            anK nameOptions = anK.d(E.jm(), null);
            int tableCount = sourceTables.Size();
            JIR<string, string> columnAliases = new JIR<string, string>();
            JIR<string, ColumnInfo> aliasColumns = new JIR<string, ColumnInfo>();
            aSW columnRenamer = new aSW();
            for (int tableIndex = 0; tableIndex < tableCount; tableIndex++)
            {
                SqlTable sqlTable = sourceTables.Get(tableIndex);
                WmB tableColumns = Wfy.V(E, sqlTable.GetCatalog(), sqlTable.GetSchema(), sqlTable.GetName());
                int columnCount = tableColumns.p();
                for (int columnIndex = 0; columnIndex < columnCount; columnIndex++)
                {
                    ColumnInfo columnInfo = tableColumns.M(columnIndex);
                    // Two maps are built per column: the table-qualified column name to its alias,
                    // and the alias back to the source column info, which the metadata loop below
                    // uses.
                    string text = WHQ.y(columnAliases, sqlTable, columnInfo.GetColumnName(), nameOptions.u, !nameOptions.p);
                    string targetName = WnC.mt(sqlTable.GetFullName() + "[" + columnInfo.GetColumnName() + "]");
                    columnAliases.hn(targetName, text);
                    aliasColumns.hn(text, columnInfo);
                    // The renamer records each source column and the alias it takes in the cloned
                    // query.
                    columnRenamer.g(sqlTable.GetCatalog(), sqlTable.GetSchema(), sqlTable.GetName(), columnInfo.GetColumnName());
                    columnRenamer.V(sqlTable.GetCatalog(), sqlTable.GetSchema(), sqlTable.GetName(), columnInfo.GetColumnName(), text);
                }
            }
            columnRenamer.Modify(cacheParser);
            aSo cacheTableModifier = new aSo();
            // aSo runs with mode 1 on the clone after the columns are renamed.
            cacheTableModifier.J(1);
            cacheTableModifier.Modify(cacheParser);
            cacheQuery.J(etf);
            cacheQuery.vz(cacheParser);
            cacheQuery.d(1);
            cacheQuery.Dh();
            cacheQuery.o(E.CR());
            // The clone runs, not eti, so the original statement keeps its names for the metadata
            // mapping below.
            IResultSet cachedResult = cacheQuery.DQ(v);
            ColumnInfo[] metadata = cachedResult.GetMetadata();
            ColumnInfo[] array = new ColumnInfo[metadata.Length];
            SqlParser expandedParser = eti;
            if (eti.GetSelect() != null && eti.GetSelect().IsAsteriskQuery())
            {
                // The asterisk is expanded so the i-th selected column lines up with the i-th
                // result column.
                expandedParser = WfG.y(eti, this);
            }
            SqlCollection<SqlColumn> selectedColumns = expandedParser.GetStatement().GetColumns();
            for (int metaIndex = 0; metaIndex < metadata.Length; metaIndex++)
            {
                SqlColumn sqlColumn = selectedColumns.Get(metaIndex);
                ColumnInfo cachedColumn = metadata[metaIndex];
                ColumnInfo sourceColumn = aliasColumns.q(cachedColumn.GetColumnName());
                // A result column whose name is not a known alias keeps the cached metadata with
                // no table. Otherwise it takes the source column's metadata, with the select's
                // table alias when the column names a table.
                if (sourceColumn == null)
                {
                    string targetName2 = (sqlColumn.HasAlias() ? sqlColumn.GetAlias() : sqlColumn.GetColumnName());
                    array[metaIndex] = MetaInfo.CreateFrom(metaIndex, null, null, sqlColumn.GetColumnName(), targetName2, cachedColumn);
                }
                else
                {
                    string targetName3 = (sqlColumn.HasAlias() ? sqlColumn.GetAlias() : sqlColumn.GetColumnName());
                    string tableName = ((sqlColumn.GetTable() != null) ? sqlColumn.GetTable().GetAlias() : sourceColumn.GetTableName());
                    array[metaIndex] = MetaInfo.CreateFrom(metaIndex, sourceColumn.GetTableName(), tableName, sqlColumn.GetColumnName(), targetName3, sourceColumn);
                }
            }
            // The cached rows are returned under the rebuilt metadata.
            return new aCW(E, cachedResult, array);
        }

        return TE();
    }

    public override void DO(SqlParser parser)
    {
        base.DO(parser);
    }

    /// <summary>
    /// Builds a REPLICATE statement for one table and runs it in mode 1 with an empty parameter
    /// collection.
    /// </summary>
    private void ReplicateTable(SqlTable table)
    {
        SqlBuilder sqlBuilder = SqlBuilder.CreateBuilder();
        SqlReplicateStatement sqlReplicateStatement = new SqlReplicateStatement();
        sqlReplicateStatement.SetTable(table);
        sqlBuilder.SetStatement(sqlReplicateStatement);
        aKP replicateQuery = new aKP(false);
        replicateQuery.J(etf);
        replicateQuery.vz(SqlParser.Parse(sqlBuilder.Build()));
        replicateQuery.d(1);
        replicateQuery.Dh();
        // fdh.H is set before running only when etf.f returns no entries for the table.
        if (etf.f(table.GetCatalog(), table.GetSchema(), table.GetName()).Length == 0 && replicateQuery.fdh != null)
        {
            replicateQuery.fdh.H = true;
        }
        // CacheTolerance is read through E.OI with 600 as its default.
        replicateQuery.H = E.OI("CacheTolerance", 600);
        if (replicateQuery.fdh != null && WnC.mU(replicateQuery.fdh.fib))
        {
            // fib and b are filled from E.Ih() only when WnC.mU accepts their current values.
            replicateQuery.fdh.fib = E.Ih().S();
        }
        if (replicateQuery.fdh != null && WnC.mU(replicateQuery.fdh.b))
        {
            replicateQuery.fdh.b = E.Ih().a();
        }
        replicateQuery.DQ(new QueryParameterCollection());
    }

    protected internal SqlParser i()
    {
        return l((string)null);
    }

    /// <summary>
    /// Calls DC() first, then returns eti itself or, for an asterisk select, the expanded statement
    /// from WfG.y.
    /// </summary>
    protected internal SqlParser l(string name)
    {
        DC();
        SqlParser sqlParser = eti;
        if (eti.GetSelect() != null && eti.GetSelect().IsAsteriskQuery())
        {
            sqlParser = WfG.y(eti, this);
        }
        return sqlParser;
    }

    private IResultSet ExecuteStoredProcedure()
    {
        // The first argument of the ExecSp function becomes W, and a call with no arguments
        // throws; when no ExecSp table is found, W keeps its earlier value for aQo.d.
        if (eti.GetSelect() != null)
        {
            SqlTable table = eti.GetSelect().GetTable();
            if (table != null && table.IsFunctionValueTable() && WnC.Ep("ExecSp", table.GetName()))
            {
                SqlCollection<SqlExpression> values = table.GetTableValueFunction().GetValues();
                if (values != null && values.Size() > 0)
                {
                    W = aQo.M(values.Get(0));
                }
                else
                {
                    throw WPy.d("ExecSP", "There are no parameters specified in the ExecSP TableValueFunction.");
                }
            }
        }
        return aQo.d(etf, eti, W);
    }

    /// <summary>
    /// Recurses through nested query tables, so a function value table inside a subquery counts; a
    /// table that is neither nested nor a function value table yields false.
    /// </summary>
    private static bool HasFunctionValueTable(SqlQueryStatement statement)
    {
        if (statement != null)
        {
            SqlTable table = statement.GetTable();
            if (table != null)
            {
                if (table.IsNestedQueryTable())
                {
                    return HasFunctionValueTable(table.GetQuery());
                }
                if (table.IsFunctionValueTable())
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Unlike HasFunctionValueTable, this checks only the outermost select table.
    /// </summary>
    private static bool SelectsFunctionValueTable(SqlParser parser)
    {
        if (parser.GetSelect() != null)
        {
            SqlTable table = parser.GetSelect().GetTable();
            if (table != null && table.IsFunctionValueTable())
            {
                return true;
            }
        }
        return false;
    }

    internal sealed class UserViewsFinder : SqlModifier
    {
        private bool found;
        private string schemaName;
        public UserViewsFinder(string schema)
        {
            schemaName = schema;
            found = false;
        }
        public bool ReferencesSchema()
        {
            return found;
        }
        protected override SqlTable Visit(SqlTable table)
        {
            // Once any table matches, the flag stays set for the rest of this instance's use.
            if (WnC.Ep(table.GetSchema(), schemaName))
            {
                found = true;
            }
            return base.Visit(table);
        }
    }
}
