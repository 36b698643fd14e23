/*
 * Turns parsed SQL statements into results for a SharePoint-backed provider. ParameterInliner
 * replaces parameter tokens in SQL text with literal values, found by name first and by position
 * second. CacheAwareQuery runs a query through one of several paths, chosen in a fixed order:
 * schema-only metadata, table-valued functions, reuse of cached values, an auto-cache path that
 * copies source tables into a cache and queries the copy, or the subclass's FetchResults.
 * DirectQuery supplies that fetch. It also types columns from table metadata while preparing, and
 * it rewrites the statement before running it (star expansion, constant WHERE clauses, LIMIT 0).
 */
namespace SharePointConnector {
    using System;
    using EvdeFen.Sql;

    /// <summary>
    /// Inlines parameter values into SQL text, so the statement can run without separate parameter
    /// binding.
    /// </summary>
    internal class ParameterInliner {
        public virtual string BindParameters(string sql, EvdeFen.Sql.QueryParameterCollection parameters) {
            EvdeFen.Sql.SqlTokenizer tokenizer = new EvdeFen.Sql.SqlTokenizer(sql);
            TextBuffer result = new TextBuffer();
            // One-based position for anonymous "?" markers. Only "?" tokens advance it, so named
            // parameters do not shift the numbering of later "?" markers.
            int position = 1;
            // With no parameters, the loop is skipped and the SQL is returned untouched,
            // placeholders included.
            if (parameters != null && parameters.Size() > 0) {
                while (!tokenizer.EOF()) {
                    try {
                        EvdeFen.Sql.SqlToken token = tokenizer.NextToken();
                        if (token.IsParameter()) {
                            string name = token.Value;
                            // The lookup happens before position is incremented, so the first "?"
                            // resolves against position 1.
                            EvdeFen.Sql.QueryParameter parameter = FindParameter(position, name, parameters);
                            if (AttributeMatcher.EqualsIgnoreCase("?", name)) {
                                position++;
                            }
                            // The statement text collected since the last MarkStart ends with the
                            // token itself. Slicing off the token's length keeps only the text
                            // before it.
                            int tokenLength = token.Value.Length;
                            string text = tokenizer.GetStatementText();
                            result.Append(StringHelper.Slice(text, 0, text.Length - tokenLength));
                            result.Append(FormatValue(parameter));
                            // Appends one space when the original SQL has whitespace right after
                            // the token. This keeps the literal apart from the next word.
                            if (result.GetLength() > 0 && tokenizer.CurrentPosition() < sql.Length && char.IsWhiteSpace(sql[tokenizer.CurrentPosition()])) {
                                result.Append(" ");
                            }
                            // Resets the tokenizer's start mark, so the next GetStatementText
                            // returns only text after this parameter.
                            tokenizer.MarkStart();
                        }
                    } catch (System.Exception ex) {
                        // Any failure, including a missing parameter, is rethrown as a
                        // ParseException tagged "Resolver" that keeps the original message.
                        throw new ParseException("Resolver", ex.Message, ex);
                    }
                }
                // Appends whatever text follows the last parameter.
                result.Append(tokenizer.GetStatementText());
                return result.ToString();
            }
            return sql;
        }
        /// <summary>
        /// Renders a parameter as a SQL literal. A null value becomes the bare keyword NULL. Values
        /// whose data type is in the quoted set are wrapped in single quotes, and embedded quotes
        /// are doubled, so O'Brien becomes 'O''Brien'. All other values are inserted as-is.
        /// </summary>
        protected internal virtual string FormatValue(EvdeFen.Sql.QueryParameter parameter) {
            string value = parameter.GetValueAsString();
            if (value == null) {
                return "NULL";
            }
            if (IsQuotedType(parameter.GetDataType())) {
                // The initial capacity covers the value plus its two enclosing quotes.
                TextBuffer quoted = new TextBuffer(value.Length + 2);
                quoted.Append("'");
                quoted.Append(value.Replace("'", "''"));
                quoted.Append("'");
                return quoted.ToString();
            }
            return value;
        }
        /// <summary>
        /// Lists the data type codes whose values must be quoted. Every other code is emitted
        /// unquoted.
        /// </summary>
        protected internal bool IsQuotedType(int dataType) {
            return dataType == 5 || dataType == 6 || dataType == 16 || dataType == 17 || dataType == 23;
        }
        /// <summary>
        /// Looks up a parameter in two passes. First it matches the token name against each
        /// parameter name. If that fails, it matches the parameter name against the decimal text of
        /// position. If neither pass matches, it throws.
        /// </summary>
        public static EvdeFen.Sql.QueryParameter FindParameter(int position, string name, EvdeFen.Sql.QueryParameterCollection parameters) {
            if (name != null) {
                foreach (EvdeFen.Sql.QueryParameter parameter in parameters) {
                    string parameterName = parameter.GetName();
                    // Both sides skip a leading '@' before comparing, so the token "@id" matches a
                    // parameter named "id" and the reverse.
                    int nameOffset = name.StartsWith("@") ? 1 : 0;
                    int parameterOffset = parameterName.StartsWith("@") ? 1 : 0;
                    if (AttributeMatcher.RegionEquals(name, nameOffset, parameterName, parameterOffset)) {
                        return parameter;
                    }
                }
            }
            // Fallback for positional markers: with position 2, a parameter named "2" or "@2" is
            // returned.
            foreach (EvdeFen.Sql.QueryParameter parameter in parameters) {
                string parameterName = parameter.GetName();
                int offset = parameterName.StartsWith("@") ? 1 : 0;
                if (AttributeMatcher.RegionEquals(parameterName, offset, position.ToString(), 0)) {
                    return parameter;
                }
            }
            throw new ParseException("Resolver", MessageFormatter.Format("Parameter {0} was not found in the parameter collection.", new object[]{position}));
        }
    }

    /// <summary>
    /// Base query that decides how a statement is executed. Subclasses provide the plain fetch
    /// through FetchResults. CacheMode is 0 until PrepareQuery picks 1 or 2, and 2 enables the
    /// auto-cache path in Execute.
    /// </summary>
    internal abstract class CacheAwareQuery : AdoStatement {
        protected internal int CacheMode;
        protected internal abstract EvdeFen.Sql.IResultSet FetchResults();
        public void SetCacheMode(int mode) {
            CacheMode = mode;
        }
        protected internal override void ValidateFlags() {
            // The connection checks apply only when bit value 2 is set in the flags. Each failure
            // produces a different error code.
            if ((GetFlags() & 2) > 0) {
                if (Connection == null) {
                    throw ErrorCodes.Create(240);
                }
                if (!Connection.IsOpen()) {
                    throw ErrorCodes.Create(201);
                }
            }
        }
        /// <summary>
        /// Opens the connection first if it is not prepared. SELECT INTO is refused when
        /// RestrictSelectInto is set, unless the connection has verbose logging enabled.
        /// </summary>
        protected internal override void CheckSelectInto() {
            if (!Connection.IsPrepared()) {
                OpenConnection();
            }
            if (RestrictSelectInto && Parser.GetStatementType() == EvdeFen.Sql.StatementType.SELECTINTO && !Connection.IsEnabled(LogLevel.Verbose)) {
                throw MessageFormatter.CreateException("SelectIntoStatement", "The provider does not allow the \"{0}\" operation.", new object[]{"SELECTINTO"});
            }
        }
        protected internal override void PrepareQuery() {
            // Picks the cache mode only when none was set through SetCacheMode. Mode 2 requires
            // the "autocache" property and a statement that is not a GetDeleted. Everything else
            // gets mode 1.
            if (CacheMode == 0) {
                if (Parser.GetGetDeleted() == null && Context.GetBoolProperty("autocache", false)) {
                    CacheMode = 2;
                } else {
                    CacheMode = 1;
                }
            }
            if (Parser.GetSelect() != null && Parser.GetSelect().GetColumns() != null) {
                new ColumnModifier().Modify(Parser);
            }
            // In raw mode the base preparation is skipped, so only the cache-mode choice and the
            // column modification above take effect.
            if (!Options.IsRawMode()) {
                base.PrepareQuery();
            }
        }
        /// <summary>
        /// Tries the execution paths in order and returns from the first one that applies.
        /// Schema-only handling comes first, then table-valued functions, cached values,
        /// auto-cache, and finally FetchResults.
        /// </summary>
        protected internal override EvdeFen.Sql.IResultSet Execute() {
            bool schemaOnly = ExecutionModes.IsSchemaOnly(ExecutionMode);
            if (schemaOnly) {
                // In schema-only mode, table-valued function queries are handled here only for
                // ExecSp. If that returns null, or the function is something else, execution falls
                // through to the later paths.
                if (HasTableFunction(Parser.GetSelect())) {
                    if (Parser.GetSelect() != null && Parser.GetSelect().GetTable() != null && AttributeMatcher.EqualsIgnoreCase("ExecSp", Parser.GetSelect().GetTable().GetName())) {
                        EvdeFen.Sql.IResultSet procedureResult = ExecuteStoredProcedure();
                        if (procedureResult != null) {
                            return procedureResult;
                        }
                    }
                } else if (!Context.GetOption(EvdeFen.Sql.DbOptions.SupportSchemaOnlyQuery, false)) {
                    // A SELECT with no table is allowed only if every column is a constant. The
                    // result is then an empty, zero-column row set wrapped in a MappedResultSet,
                    // which evaluates the constant columns with function resolution by the source
                    // disabled.
                    if (Parser.GetSelect() != null && Parser.GetSelect().GetTableName().Equals("")) {
                        foreach (EvdeFen.Sql.SqlColumn column in Parser.GetSelect().GetColumns()) {
                            if (!EvdeFen.Sql.SqlUtilities.IsConstantColumn(column)) {
                                throw MessageFormatter.CreateException("Core", MessageFormatter.Format("The table name is not specified.", System.Array.Empty<object>()), System.Array.Empty<object>());
                            }
                        }
                        EvdeFen.Sql.IResultSet emptyResult = new ResultSetFactory(Context, null).FromRows(new EvdeFen.Sql.ColumnInfo[0], new ItemList<MessageList>()).Build();
                        RowStateTracker rowState = new RowStateTracker(Context, null, new EvdeFen.Sql.ColumnInfo[0]);
                        rowState.SetOption(EvdeFen.Sql.DbOptions.SourceResolvesFunctions, "Disable");
                        MappedResultSet mapped = new MappedResultSet(Context, Parser.GetStatement(), emptyResult);
                        mapped.SetResolver(new MetadataResolver(emptyResult.GetMetadata()));
                        mapped.SetRowState(rowState);
                        mapped.SetUseAliasNames(false);
                        mapped.Initialize();
                        return mapped;
                    }
                    EvdeFen.Sql.SqlParser parser = Parser;
                    ColumnMetadataCollector collector = new ColumnMetadataCollector(Context.GetOption(EvdeFen.Sql.DbOptions.FlexibleSchema, false));
                    collector.SetIsJoin(parser.GetStatement().IsJoinQuery());
                    collector.SetConnectionOptions(Connection.GetOptions());
                    EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> columns = parser.GetStatement().GetColumns();
                    SqlStatementAnalyzer analyzer = CreateAnalyzer(Context, parser.GetStatement());
                    // Resolves the columns one by one and stops at the first error the collector
                    // reports.
                    for (int i = 0; i < columns.Size(); i++) {
                        analyzer.ResolveColumn(columns.Get(i), (IMetaInfoVisitor)collector);
                        if (collector.GetError() != null) {
                            throw collector.GetError();
                        }
                    }
                    // Without a target table, the result is a plain row set built from the
                    // collected columns. With one, the schema result is tied to that table.
                    if (TargetTable == null) {
                        return new ResultSetFactory(Connection, null).FromRows(collector.GetColumnList().ToArray(), new ItemList<MessageList>()).Build();
                    }
                    return new ResultSetFactory(Context, null).CreateSchemaResult(Parser, collector.GetColumnList(), (ItemList<JsonNodeBuilder>)null, TargetTable);
                }
            }
            // Any top-level table-valued function query outside raw mode is run through
            // passthrough data access with the current parameters and row limit.
            if (!Options.IsRawMode() && IsTableFunctionQuery(Parser)) {
                EvdeFen.Sql.IDataAccess dataAccess = new PassthroughDataAccess(Connection, Context.GetPassthroughFunctions());
                DataStatement = dataAccess.CreateStatement(new EvdeFen.Sql.SQLQuery(Parser, GetQueryContext(), (string)null, (string)null));
                return dataAccess.ExecuteQuery(DataStatement, Parameters, GetMaxRows());
            }
            // When cached values are available, they are served instead of querying. The statement
            // is star-expanded first so the cache lines up with the column list.
            if (UseCachedResult) {
                EvdeFen.Sql.SqlParser expanded = GetParsedStatement();
                CachedResultSet cached = new CachedResultSet(Context, expanded.GetStatement(), new ItemList<JsonNodeBuilder>());
                cached.Initialize(CachedValues);
                return new ResultSetFactory(Context, cached).FromCache(new FormulaBuilder(), expanded.GetStatement(), true).Build();
            }
            // Falls back to "UserViews" when the connection does not configure a views schema
            // name.
            string viewsSchema = Connection.GetConnectionProperty("UserViewsSchemaName");
            if (AttributeMatcher.IsNullOrEmpty(viewsSchema)) {
                viewsSchema = "UserViews";
            }
            SchemaReferenceFinder finder = new SchemaReferenceFinder(viewsSchema);
            finder.Modify(Parser);
            // Auto-cache runs only for real executions in mode 2 that touch no table in the views
            // schema. Every source table is replicated into the cache first, then the query is
            // rewritten to read from the cache.
            if (!schemaOnly && !finder.HasSchemaMatch() && CacheMode == 2) {
                EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlTable> sourceTables = EvdeFen.Sql.SqlUtilities.GetSourceTables(Parser.GetStatement());
                try {
                    for (int i = 0; i < sourceTables.Size(); i++) {
                        ReplicateTable(sourceTables.Get(i));
                    }
                } catch (System.Exception ex) {
                    // Wraps any replication failure in a message telling the user to clear the
                    // cache data or turn off AutoCache.
                    throw MessageFormatter.CreateException("QueryStatement", "AutoCache execution failed. Please delete the cache data or disable AutoCache and try again. Error:{0}", ex, new object[]{AttributeMatcher.GetMessage(ex)});
                }
                CacheQuery cacheQuery = new CacheQuery();
                // Works on a clone, so the original parser keeps the real table and column names
                // needed for labels below.
                EvdeFen.Sql.SqlParser cacheParser = (EvdeFen.Sql.SqlParser)Parser.Clone();
                IdentifierRules rules = IdentifierRules.Create(Context.GetIdentifierSettings(), null, null);
                int tableCount = sourceTables.Size();
                ValueMap<string, string> aliases = new ValueMap<string, string>();
                ValueMap<string, EvdeFen.Sql.ColumnInfo> columnsByAlias = new ValueMap<string, EvdeFen.Sql.ColumnInfo>();
                TableColumnRenamer renamer = new TableColumnRenamer();
                // Gives every column of every source table a unique alias. The key is the
                // normalized "table[column]" string. The renamer learns both the column and its
                // alias, and columnsByAlias lets cache result columns be mapped back to their
                // source.
                for (int t = 0; t < tableCount; t++) {
                    EvdeFen.Sql.SqlTable table = sourceTables.Get(t);
                    ColumnInfoList tableColumns = DataTypeConverter.GetColumns(Context, table.GetCatalog(), table.GetSchema(), table.GetName());
                    for (int count = tableColumns.Count(), col = 0; col < count; col++) {
                        EvdeFen.Sql.ColumnInfo column = tableColumns.Get(col);
                        string alias = ColumnAliasGenerator.CreateUniqueName(aliases, table, column.GetColumnName(), rules.Prefix, !rules.CaseSensitive);
                        string key = AttributeMatcher.Normalize(table.GetFullName() + "[" + column.GetColumnName() + "]");
                        aliases.Put(key, alias);
                        columnsByAlias.Put(alias, column);
                        renamer.AddColumn(table.GetCatalog(), table.GetSchema(), table.GetName(), column.GetColumnName());
                        renamer.AddAlias(table.GetCatalog(), table.GetSchema(), table.GetName(), column.GetColumnName(), alias);
                    }
                }
                // The renamer runs before CacheTableModifier, so column references are aliased
                // while they still name the source tables. Only then are the tables redirected to
                // their cache copies.
                renamer.Modify(cacheParser);
                CacheTableModifier cacheTables = new CacheTableModifier();
                cacheTables.SetMode(1);
                cacheTables.Modify(cacheParser);
                cacheQuery.SetConnection(Connection);
                cacheQuery.LoadStatement(cacheParser);
                cacheQuery.SetCommandType(1);
                cacheQuery.Prepare();
                cacheQuery.SetCacheOptions(Context.GetCacheOptions(false));
                EvdeFen.Sql.IResultSet cacheResult = cacheQuery.ExecuteQuery(Parameters);
                EvdeFen.Sql.ColumnInfo[] cacheColumns = cacheResult.GetMetadata();
                // Builds one metadata entry per cache result column. Each entry pairs it with the
                // select column at the same index, which is why star queries are expanded first.
                EvdeFen.Sql.ColumnInfo[] metadata = new EvdeFen.Sql.ColumnInfo[cacheColumns.Length];
                EvdeFen.Sql.SqlParser selectParser = Parser;
                if (Parser.GetSelect() != null && Parser.GetSelect().IsAsteriskQuery()) {
                    selectParser = AsteriskExpander.Expand(Parser, this);
                }
                EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> selectColumns = selectParser.GetStatement().GetColumns();
                for (int i = 0; i < cacheColumns.Length; i++) {
                    EvdeFen.Sql.SqlColumn selectColumn = selectColumns.Get(i);
                    EvdeFen.Sql.ColumnInfo cacheColumn = cacheColumns[i];
                    EvdeFen.Sql.ColumnInfo sourceColumn = columnsByAlias.Get(cacheColumn.GetColumnName());
                    // A cache column with no matching alias, such as a computed expression, keeps
                    // the cache column's type with no table information.
                    if (sourceColumn == null) {
                        string label = selectColumn.HasAlias() ? selectColumn.GetAlias() : selectColumn.GetColumnName();
                        metadata[i] = EvdeFen.Sql.MetaInfo.CreateFrom(i, (string)null, (string)null, selectColumn.GetColumnName(), label, cacheColumn);
                    } else {
                        string label = selectColumn.HasAlias() ? selectColumn.GetAlias() : selectColumn.GetColumnName();
                        // The table alias comes from the select column's table when it has one.
                        // Otherwise the source column's table name is used.
                        string tableAlias = selectColumn.GetTable() == null ? sourceColumn.GetTableName() : selectColumn.GetTable().GetAlias();
                        metadata[i] = EvdeFen.Sql.MetaInfo.CreateFrom(i, sourceColumn.GetTableName(), tableAlias, selectColumn.GetColumnName(), label, sourceColumn);
                    }
                }
                return new MetadataResultSet(Context, cacheResult, metadata);
            }
            return FetchResults();
        }
        public override void ApplyStatement(EvdeFen.Sql.SqlParser parser) {
            base.ApplyStatement(parser);
        }
        /// <summary>
        /// Copies one table into the cache by building and running a REPLICATE statement for it.
        /// The run uses an empty parameter collection.
        /// </summary>
        private void ReplicateTable(EvdeFen.Sql.SqlTable table) {
            EvdeFen.Sql.SqlBuilder builder = EvdeFen.Sql.SqlBuilder.CreateBuilder();
            EvdeFen.Sql.SqlReplicateStatement replicate = new EvdeFen.Sql.SqlReplicateStatement((EvdeFen.Sql.Dialect)null);
            replicate.SetTable(table);
            builder.SetStatement(replicate);
            ReplicateQuery query = new ReplicateQuery(false);
            query.SetConnection(Connection);
            query.LoadStatement(EvdeFen.Sql.SqlParser.Parse(builder.Build()));
            query.SetCommandType(1);
            query.Prepare();
            // An initial load is flagged when the connection has no cached columns for the table
            // yet, meaning no earlier copy exists.
            if (Connection.GetCachedColumns(table.GetCatalog(), table.GetSchema(), table.GetName()).Length == 0 && query.ReplicateOptions != null) {
                query.ReplicateOptions.IsInitialLoad = true;
            }
            // CacheTolerance defaults to 600 when the context does not set it.
            query.CacheTolerance = Context.GetIntProperty("CacheTolerance", 600);
            // The cache provider and cache connection are filled from the context's cache settings
            // only when the replicate options left them empty.
            if (query.ReplicateOptions != null && AttributeMatcher.IsNullOrEmpty(query.ReplicateOptions.CacheProvider)) {
                query.ReplicateOptions.CacheProvider = Context.GetCacheSettings().GetProvider();
            }
            if (query.ReplicateOptions != null && AttributeMatcher.IsNullOrEmpty(query.ReplicateOptions.CacheConnection)) {
                query.ReplicateOptions.CacheConnection = Context.GetCacheSettings().GetConnectionString();
            }
            query.ExecuteQuery(new EvdeFen.Sql.QueryParameterCollection());
        }
        protected internal EvdeFen.Sql.SqlParser GetParsedStatement() {
            return GetExpandedStatement(null);
        }
        /// <summary>
        /// Parses the statement if needed. It returns an expanded copy for star queries and the
        /// current parser otherwise.
        /// </summary>
        protected internal EvdeFen.Sql.SqlParser GetExpandedStatement(string name) {
            EnsureParsed();
            EvdeFen.Sql.SqlParser parser = Parser;
            if (Parser.GetSelect() != null && Parser.GetSelect().IsAsteriskQuery()) {
                parser = AsteriskExpander.Expand(Parser, this);
            }
            return parser;
        }
        /// <summary>
        /// For an ExecSp table function, the first argument names the target table and a call with
        /// no arguments is rejected. The procedure then runs against TargetTable, which holds
        /// whatever value it already had when the table is not ExecSp.
        /// </summary>
        private EvdeFen.Sql.IResultSet ExecuteStoredProcedure() {
            if (Parser.GetSelect() != null) {
                EvdeFen.Sql.SqlTable table = Parser.GetSelect().GetTable();
                if (table != null && table.IsFunctionValueTable() && AttributeMatcher.EqualsIgnoreCase("ExecSp", table.GetName())) {
                    EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlExpression> values = table.GetTableValueFunction().GetValues();
                    if (values != null && values.Size() > 0) {
                        TargetTable = StoredProcedureHelper.ResolveTable(values.Get(0));
                    } else {
                        throw MessageFormatter.CreateException("ExecSP", "There are no parameters specified in the ExecSP TableValueFunction.", System.Array.Empty<object>());
                    }
                }
            }
            return StoredProcedureHelper.Execute(Connection, Parser, TargetTable);
        }
        /// <summary>
        /// Follows nested subqueries through the main table of each level. It returns true only
        /// when some level's table is a table-valued function.
        /// </summary>
        private static bool HasTableFunction(EvdeFen.Sql.SqlQueryStatement query) {
            if (query != null) {
                EvdeFen.Sql.SqlTable table = query.GetTable();
                if (table != null) {
                    if (table.IsNestedQueryTable()) {
                        return HasTableFunction(table.GetQuery());
                    }
                    if (table.IsFunctionValueTable()) {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Unlike HasTableFunction, checks only the top-level SELECT's table and does not look
        /// inside subqueries.
        /// </summary>
        private static bool IsTableFunctionQuery(EvdeFen.Sql.SqlParser parser) {
            if (parser.GetSelect() != null) {
                EvdeFen.Sql.SqlTable table = parser.GetSelect().GetTable();
                if (table != null && table.IsFunctionValueTable()) {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Visitor that records whether any visited table's schema equals the given name, ignoring
        /// case. The statement passes through unchanged.
        /// </summary>
        internal sealed class SchemaReferenceFinder : EvdeFen.Sql.SqlModifier {
            private bool found;
            private string schemaName;
            public SchemaReferenceFinder(string schema) {
                schemaName = schema;
                found = false;
            }
            public bool HasSchemaMatch() {
                return found;
            }
            protected override EvdeFen.Sql.SqlTable Visit(EvdeFen.Sql.SqlTable table) {
                if (AttributeMatcher.EqualsIgnoreCase(table.GetSchema(), schemaName)) {
                    found = true;
                }
                return base.Visit(table);
            }
        }
    }

    /// <summary>
    /// Query that fetches through the connection's data access chain. It also rewrites and types
    /// the statement before execution.
    /// </summary>
    internal class DirectQuery : CacheAwareQuery {
        protected internal override void EnsureConnected() {
            if (!Connection.IsPrepared()) {
                Reinitialize();
            }
        }
        /// <summary>
        /// Outside raw mode, SELECT and data-changing statements have their table names resolved
        /// and their columns typed. Types come from metadata read for each source table.
        /// </summary>
        protected internal override void PrepareQuery() {
            base.PrepareQuery();
            if (!Options.IsRawMode()) {
                if (Parser.GetSelect() != null || Parser.GetInsert() != null || Parser.GetUpdate() != null || Parser.GetDelete() != null || Parser.GetUpsert() != null || Parser.GetGetDeleted() != null) {
                    new TableNameResolver(Context).Modify(Parser);
                    EvdeFen.Sql.IDataAccess dataAccess = GetDataAccess();
                    ValueMap<string, ColumnInfoList> tableColumns = new ValueMap<string, ColumnInfoList>();
                    // Walks the data access chain and stops at the first LoggingDataAccess. Column
                    // metadata is then read through a new reader. Lookup errors are ignored, so
                    // typing proceeds with whatever tables were collected.
                    for (; dataAccess != null; dataAccess = dataAccess.GetNext()) {
                        if (dataAccess is LoggingDataAccess) {
                            try {
                                LoggingDataAccess reader = new LoggingDataAccess(Context, null);
                                EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlTable> tables = EvdeFen.Sql.SqlUtilities.GetSourceTables(Parser.GetStatement());
                                if (tables != null) {
                                    foreach (EvdeFen.Sql.SqlTable table in tables) {
                                        EvdeFen.Sql.ColumnInfo[] columns = reader.GetColumns(table.GetCatalog(), table.GetSchema(), table.GetName(), null);
                                        if (columns != null) {
                                            // Keyed by bare table name, without catalog or schema.
                                            tableColumns.Put(table.GetName(), new ColumnInfoList(columns));
                                        }
                                    }
                                }
                            } catch (System.Exception) {
                            }
                            break;
                        }
                    }
                    new ColumnTypeModifier(Context, tableColumns).Modify(Parser);
                }
            }
        }
        /// <summary>
        /// After base processing, the result listener is told about the target table, statement and
        /// results before they are returned.
        /// </summary>
        protected internal override EvdeFen.Sql.IResultSet ProcessResults(EvdeFen.Sql.IResultSet results) {
            results = base.ProcessResults(results);
            Context.GetResultListener().OnResults(TargetTable, Parser, results);
            return results;
        }
        protected internal override EvdeFen.Sql.IResultSet FetchResults() {
            int maxRows = GetMaxRows();
            EvdeFen.Sql.IDataAccess dataAccess = GetDataAccess();
            // Reuses the existing prepared data statement when its original SQL text equals the
            // current one, ignoring case. Otherwise a new statement is created carrying the data
            // metadata setting.
            if (DataStatement != null && PreparedState != null && AttributeMatcher.EqualsIgnoreCase(DataStatement.GetQuery().GetQuery().GetOriginal(), Parser.GetOriginal())) {
                return dataAccess.ExecuteQuery(DataStatement, Parameters, maxRows);
            }
            EvdeFen.Sql.SQLQuery query = new EvdeFen.Sql.SQLQuery(Parser, GetQueryContext(), (string)null, (string)null);
            ValueMap<string, object> settings = new ValueMap<string, object>();
            settings.Put("DataMetadata", GetDataMetadata());
            query.SetSettings(settings);
            DataStatement = CreateStatement(dataAccess, query);
            return dataAccess.ExecuteQuery(DataStatement, Parameters, maxRows);
        }
        /// <summary>
        /// Rewrites the statement before execution and reports whether anything changed. It also
        /// sets ExecutionMode to 2 when no rows can be returned.
        /// </summary>
        public override bool NeedsRewrite() {
            bool changed = false;
            if (Parser.GetSelect() != null) {
                EvdeFen.Sql.SqlUtilities.CheckQuerySemantic(Parser.GetSelect());
            }
            EvdeFen.Sql.SqlStatement original = Parser.GetStatement();
            ApplyStatement(Parser);
            // Star expansion applies only to a named, non-function target table, with the
            // ExpandAsteriskColumn option on and outside raw mode. The parser is swapped only when
            // expansion produced something different.
            if (TargetTable != null && !AttributeMatcher.IsNullOrEmpty(TargetTable.GetName()) && !TargetTable.IsFunctionValueTable() && Context.GetOption(EvdeFen.Sql.DbOptions.ExpandAsteriskColumn, false) && !Options.IsRawMode()) {
                EvdeFen.Sql.SqlParser expanded = AsteriskExpander.Expand(Parser, this);
                if (!expanded.Equals((object)Parser)) {
                    changed = true;
                    SetParser(expanded);
                }
            }
            if (CanEvaluateCriteria()) {
                EvdeFen.Sql.SqlValue value = Parser.GetSelect().GetCriteria().Evaluate();
                // A constant WHERE clause is folded. "WHERE 1=0" sets ExecutionMode to 2, and
                // "WHERE 1=1" is removed from the query. Non-boolean results leave the criteria
                // alone.
                if (value.GetValueType() == EvdeFen.Sql.SqlValueType.BOOLEAN) {
                    if (!value.GetValueAsBool(true)) {
                        ExecutionMode = 2;
                    } else {
                        Parser.GetSelect().SetCriteria(null);
                        SetParser(Parser);
                        changed = true;
                    }
                }
            }
            if (Parser.GetSelect() != null && Parser.GetSelect().GetLimit() == 0) {
                ExecutionMode = 2;
            }
            // A reference comparison detects that the statement object was replaced during these
            // steps. When it was, the query is reinitialized.
            if (!object.ReferenceEquals(original, Parser.GetStatement())) {
                changed = true;
                Reinitialize();
            }
            changed |= base.NeedsRewrite();
            return changed;
        }
        /// <summary>
        /// Rejects a SELECT with no table, or with a no-table name. This check is skipped in raw
        /// mode or when the provider supports tableless queries.
        /// </summary>
        public override bool IsQueryAllowed() {
            bool supportsNoTable = Context.GetOption(EvdeFen.Sql.DbOptions.SupportNoTableQuery, false);
            if (!Options.IsRawMode() && !supportsNoTable && Parser.GetSelect() != null) {
                if (Parser.GetSelect().GetTable() == null || EvdeFen.Sql.SqlUtilities.IsNoTable(Parser.GetSelect().GetTable().GetName())) {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Criteria are folded only when the AllowEvaluateCriteria option is on (it defaults to
        /// true) and a WHERE clause exists. The resolved table must not be a table-valued function,
        /// and the clause must report itself as evaluatable.
        /// </summary>
        private bool CanEvaluateCriteria() {
            if (!Context.GetOption(EvdeFen.Sql.DbOptions.AllowEvaluateCriteria, true)) {
                return false;
            }
            EvdeFen.Sql.SqlQueryStatement select = Parser.GetSelect();
            if (select == null || select.GetCriteria() == null) {
                return false;
            }
            if (select.GetTable() != null && select.GetTable().Resolve() != null && select.GetTable().Resolve().IsFunctionValueTable()) {
                return false;
            }
            if (select.GetCriteria().IsEvaluatable()) {
                return true;
            }
            return false;
        }
    }

}
