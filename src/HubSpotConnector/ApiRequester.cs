using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EvdeFen.Sql;

namespace HubSpotConnector
{
    /// <summary>
    /// The data access of the v3 API: each statement runs through the handler that the
    /// connection's known operations (DbOptions.RSBKnownOperations, the table
    /// HubSpotDataAccessFactory.OperationTypes) name for its operation (SELECT, INSERT, UPDATE,
    /// DELETE, EXECUTEOPERATION, TESTCONNECTION, LISTTABLES, LISTCOLUMNS), and the rows the
    /// handler writes become the result. A SELECT gives all columns of the rows the API returns;
    /// the SQL engine in front of it applies the rest of the query.
    /// </summary>
    internal class ApiRequester : IDataAccess
    {
        private readonly string prefix;
        private readonly ConnectionSettings connection;
        private readonly LookupTable<string, Type> operations;
        private readonly Dictionary<string, ColumnInfo[]> columnCache = new Dictionary<string, ColumnInfo[]>(StringComparer.OrdinalIgnoreCase);
        private bool autoCommit = true;
        private int isolationLevel;

        public ApiRequester(IDataConnection conn) : this(conn, "MELMETRO.HUBSPOTV3ADOOPS.")
        {
        }

        /// <summary>The data access over the operations whose names start with the prefix.</summary>
        protected ApiRequester(IDataConnection conn, string prefix)
        {
            this.prefix = prefix;
            connection = (ConnectionSettings)conn;
            // Set first so that D reaches this instance through conn.Access.
            connection.Access = this;
            operations = conn.GetDbOption(DbOptions.RSBKnownOperations) as LookupTable<string, Type>;
            // This fails at construction rather than at the first statement.
            if (operations == null) throw new ConnectorException("500", "The connection names no operations (RSBKnownOperations).");
        }

        public static IDataAccess m(IDataConnection conn, DataAccessOptions opts, IDataAccess next) => new ApiRequester(conn);

        /// <summary>Runs a statement on the connection and returns the rows its handler wrote.</summary>
        public static IResponse[] D(string sql, ConnectionSettings conn) => conn.Access.Run(SqlParser.Parse(sql), null).ToArray();

        /// <summary>Runs the operation's handler with the input values and named objects; returns the rows it wrote.</summary>
        internal virtual List<IResponse> Run(string operation, SqlParser query, IResponse input, Hashtable objects)
        {
            // Handler names carry the prefix, so "SELECT" looks up prefix + "SELECT".
            Type type = operations.Get(prefix + operation);
            if (type == null) throw new ConnectorException("500", "The operation " + operation + " is not supported.");
            // A new handler is made for each call, and true allows a non-public constructor.
            ConnectorBase2 handler = (ConnectorBase2)Activator.CreateInstance(type, true);
            objects = objects ?? new Hashtable();
            // These keys overwrite any of the same name in the caller's objects.
            objects["connection"] = connection;
            objects["query"] = query;
            List<IResponse> rows = new List<IResponse>();
            handler.Execute(new RequestContext(input ?? new Response(), objects, rows));
            return rows;
        }

        /// <summary>Runs a parsed statement (with a batch of parameter sets for INSERT, UPDATE or DELETE).</summary>
        internal List<IResponse> Run(SqlParser query, IResultSet2 batch)
        {
            SqlStatement statement = query.GetStatement();
            if (query.IsStoredProcedure())
            {
                Response input = new Response();
                // The operation is the last dot-separated part of the name without brackets, so
                // [dbo].[Send] gives Send.
                input.SetValue("operationName", StringUtil.Split(statement.GetTableName(), ".").Last().Trim('[', ']'));
                foreach (SqlColumn column in statement.GetColumns())
                {
                    SqlExpression value = column.GetValueExpr();
                    SqlValue evaluated = value == null ? null : value.Evaluate();
                    // Parameters go as invariant-culture text, and null or missing values go as
                    // null.
                    input.SetValue(column.GetColumnName(), evaluated == null || evaluated.IsNull() ? null : evaluated.GetValueAsString(null));
                }
                return Run("EXECUTEOPERATION", query, input, null);
            }
            string table = statement.GetTableName();
            // The expansion comes before the objects are built, so the handler sees the expanded
            // query.
            if (query.GetStatementType() == StatementType.SELECT) query = ExpandColumns(query);
            Hashtable objects = new Hashtable();
            objects["requestbuilder"] = new RestStatement();
            objects["table"] = connection.GetSchemaTables(connection.GetCatalogName(), connection.GetSchemaName(), table, false).v(table);
            // After the first call, columns come from columnCache.
            objects["columns"] = new ColumnCollection(GetColumns(connection.GetCatalogName(), connection.GetSchemaName(), table));
            if (batch != null) objects["batch"] = batch;
            Response tableInput = new Response();
            // The table name passed is the one the metadata holds, not the text of the statement.
            tableInput.SetValue("tablename", ((TableInfo)objects["table"]).GetTableName());
            // The statement type's name picks the handler, so UPDATE runs prefix + "UPDATE".
            return Run(query.GetStatementType().ToString(), query, tableInput, objects);
        }

        /// <summary>
        /// The SELECT as the handler takes it (ExpandAsteriskColumn): with all the table's columns,
        /// as the engine in front evaluates the select list, WHERE and ORDER BY over them; without
        /// LIMIT and OFFSET when the evaluation (DbOptions.QueryEvaluation) leaves them to the engine.
        /// </summary>
        private SqlParser ExpandColumns(SqlParser query)
        {
            SqlQueryStatement select = query.GetSelect();
            SqlCollection<SqlColumn> all = new SqlCollection<SqlColumn>();
            foreach (ColumnInfo column in GetColumns(connection.GetCatalogName(), connection.GetSchemaName(), select.GetTableName()))
                all.Add(new SqlGeneralColumn(column.GetColumnName()));
            // The clone leaves the caller's parsed statement as it was.
            SqlQueryStatement copy = (SqlQueryStatement)select.Clone();
            copy.SetColumns(all);
            Type type = connection.GetDbOption(DbOptions.QueryEvaluation) as Type;
            // The evaluation is consulted only when there is a LIMIT and the option names a type.
            IQueryEvaluation evaluation = select.GetLimit() > 0 && type != null ? (IQueryEvaluation)Activator.CreateInstance(type, true) : null;
            evaluation?.SetConnection(connection);
            if (evaluation != null && evaluation.CanExecute(new SQLQuery(query, 1)).GetUnsupportedOperations().ContainsKey(OperationRank.Limit))
            {
                // LIMIT and OFFSET are dropped together, so the handler returns every row and the
                // engine applies both.
                copy.SetLimitExpr(null);
                copy.SetOffsetExpr(null);
            }
            // The original SQL text is kept with the rewritten statement.
            return new SqlParser(query.GetOriginal(), copy, StatementType.SELECT);
        }

        public IResultSet ExecuteQuery(IDataStatement statement, QueryParameterCollection commandParameters, int behavior)
        {
            SqlParser query = statement.GetQuery().GetQuery();
            // Parameters are bound into the statement before Run reads its values.
            QueryProcessor.BindParameters(query.GetStatement(), commandParameters);
            return ToResult(query, Run(query, null));
        }

        /// <summary>Runs an INSERT, UPDATE or DELETE once for all the parameter sets, as one batch.</summary>
        internal IResultSet ExecuteBatch(IDataStatement statement, IEnumerable<QueryParameterCollection> parameterSets)
        {
            SqlParser query = statement.GetQuery().GetQuery();
            return ToResult(query, Run(query, new ParameterSets(parameterSets)));
        }

        /// <summary>
        /// The rows as a result set: for a SELECT by the table's columns with typed values, else by
        /// the names the rows have, with the rows affected (those not marked Success false).
        /// </summary>
        private IResultSet ToResult(SqlParser query, List<IResponse> rows)
        {
            if (query.GetStatementType() == StatementType.SELECT)
            {
                ColumnInfo[] columns = GetColumns(connection.GetCatalogName(), connection.GetSchemaName(), query.GetStatement().GetTableName());
                // A column missing from a row gives null, and text that does not parse for its
                // type stays text.
                return new RowsResultSet(columns, rows.Select(r => columns.Select(c => Typed(r.GetValue(c.GetColumnName()), c.GetDataType())).ToArray()).ToList());
            }
            List<string> names = new List<string>();
            foreach (IResponse row in rows)
                foreach (DictionaryEntry entry in row.GetNames())
                    if (!names.Contains((string)entry.Key, StringComparer.OrdinalIgnoreCase)) names.Add((string)entry.Key);
            // Every column of a non-SELECT result is VARCHAR of size 2000.
            ColumnInfo[] metadata = names.Select((n, i) => new ColumnInfo(n, (int)DataType.VARCHAR, 2000)).ToArray();
            // A procedure reports -1; otherwise each row not marked Success "false" counts as
            // affected.
            int affected = query.IsStoredProcedure() ? -1 : rows.Count(r => !StringUtil.EqualsIgnoreCase(r.GetValue("Success"), "false"));
            return new RowsResultSet(metadata, rows.Select(r => names.Select(n => (object)r.GetValue(n)).ToArray()).ToList(), affected);
        }

        private static object Typed(string text, int dataType)
        {
            if (text == null) return null;
            switch ((DataType)dataType)
            {
                // A failed parse returns the text unchanged. DOUBLE, TIME and other codes always
                // stay text.
                case DataType.BIGINT: long l; return long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out l) ? (object)l : text;
                case DataType.INT: int i; return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? (object)i : text;
                case DataType.DECIMAL: decimal d; return decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (object)d : text;
                case DataType.BIT: return StringUtil.ParseBool(text, false);
                case DataType.DATE:
                case DataType.TIMESTAMP:
                    try { return DateTimeParser.Parse(text).Value; } catch (FormatException) { return text; }
                default: return text;
            }
        }

        private static int TypeCode(string name)
        {
            // Names match ignoring case, and an unknown or missing name gives VARCHAR.
            switch ((name ?? "").ToLowerInvariant())
            {
                case "long": return (int)DataType.BIGINT;
                case "int": case "integer": return (int)DataType.INT;
                case "decimal": case "number": return (int)DataType.DECIMAL;
                case "double": return (int)DataType.DOUBLE;
                case "boolean": case "bool": return (int)DataType.BIT;
                case "datetime": return (int)DataType.TIMESTAMP;
                case "date": return (int)DataType.DATE;
                default: return (int)DataType.VARCHAR;
            }
        }

        public IDataAccess GetNext() => null;
        public int GetIsolationLevel() => isolationLevel;
        public bool GetAutoCommit() => autoCommit;
        public CatalogInfo[] GetCatalogs() => new CatalogInfo[] { new CatalogInfo(connection.GetCatalogName()) };
        public SchemaInfo[] GetSchemas(string catalog) => new SchemaInfo[] { new SchemaInfo(connection.GetCatalogName(), connection.GetSchemaName()) };

        /// <summary>The tables LISTTABLES gives, each with the values of its row as extra info.</summary>
        public TableInfo[] GetTables(string catalog, string schema, string table, string[] types)
        {
            List<TableInfo> tables = new List<TableInfo>();
            foreach (IResponse row in Run("LISTTABLES", null, null, null))
            {
                // A row without TableType counts as TABLE.
                string type = StringUtil.Coalesce(row.GetValue("TableType"), "TABLE");
                // An empty table filter keeps every row; otherwise the name must match, ignoring
                // case.
                if (!StringUtil.IsNullOrEmpty(table) && !StringUtil.EqualsIgnoreCase(row.GetValue("TableName"), table)) continue;
                if (types != null && types.Length > 0 && !StringUtil.ContainsItem(types, type, true)) continue;
                tables.Add(new TableInfo(connection.GetCatalogName(), connection.GetSchemaName(), row.GetValue("TableName"), type, row.GetValue("Description"), null, false, Values(row)));
            }
            return tables.ToArray();
        }

        /// <summary>The columns LISTCOLUMNS gives for the table, read once.</summary>
        public ColumnInfo[] GetColumns(string catalog, string schema, string table)
        {
            ColumnInfo[] columns;
            // The cache is keyed by table name only, ignoring case. Catalog and schema play no
            // part, and Reset empties it.
            if (columnCache.TryGetValue(table, out columns)) return columns;
            Response input = new Response();
            input.SetValue("tablename", table);
            List<IResponse> rows = Run("LISTCOLUMNS", null, input, null);
            // Position follows row order, and ColumnSize defaults to 2000. A column is nullable
            // unless IsRequired is true.
            columns = rows.Select((r, i) => new ColumnInfo(i, connection.GetCatalogName(), connection.GetSchemaName(), StringUtil.Coalesce(r.GetValue("TableName"), table), r.GetValue("ColumnName"),
                TypeCode(r.GetValue("DataTypeName")), 0, StringUtil.ParseInt(r.GetValue("ColumnSize"), 2000), 0, 0, false, false, StringUtil.ParseBool(r.GetValue("IsHidden"), false), !StringUtil.ParseBool(r.GetValue("IsRequired"), false),
                StringUtil.ParseBool(r.GetValue("IsReadOnly"), false), StringUtil.ParseBool(r.GetValue("IsKey"), false), false, r.GetValue("Description"), r.GetValue("References"), Values(r))).ToArray();
            columnCache[table] = columns;
            return columns;
        }

        private static Hashtable Values(IResponse row)
        {
            Hashtable values = new Hashtable(StringComparer.OrdinalIgnoreCase);
            foreach (DictionaryEntry entry in row.GetNames()) values[entry.Key] = row.GetValue((string)entry.Key);
            return values;
        }

        public PrimaryKeyInfo[] GetPrimaryKeys(string catalog, string schema, string table) =>
            GetColumns(catalog, schema, table).Where(c => c.GetIsKey()).Select((c, i) => new PrimaryKeyInfo(catalog, schema, table, c.GetColumnName(), i + 1)).ToArray();

        public ForeignKeyInfo[] GetForeignKeys(string catalog, string schema, string table, int keyType) => new ForeignKeyInfo[0];
        public IndexInfo[] GetIndexes(string catalog, string schema, string table) => new IndexInfo[0];
        public SpInfo[] GetProcedures(string catalog, string schema, string procedure) =>
            OperationDispatcher.Procedures.Where(p => StringUtil.IsNullOrEmpty(procedure) || StringUtil.EqualsIgnoreCase(p, procedure)).Select(p => new SpInfo(connection.GetCatalogName(), connection.GetSchemaName(), p, null)).ToArray();
        public SpParameterInfo[] GetProcedureParameters(string catalog, string schema, string procedure) => new SpParameterInfo[0];
        public IDataStatement CreateStatement(SQLQuery query) => new ApiStatement(connection, query);
        public PreparedResult PrepareQuery(IDataStatement statement) => null;

        /// <summary>Sends the connection test request; an error answer raises its error.</summary>
        public void TestConnection() => Run("TESTCONNECTION", null, null, null);

        public void Connect() { }
        public void Disconnect() { }
        public void Reset() => columnCache.Clear();
        public void SetAutoCommit(bool commitOption) => autoCommit = commitOption;
        public void BeginTransaction() => throw new NotSupportedException("Transactions are not supported.");
        public void CommitTransaction() => throw new NotSupportedException("Transactions are not supported.");
        public void RollbackTransaction() => throw new NotSupportedException("Transactions are not supported.");
        public void SetIsolationLevel(int level) => isolationLevel = level;
        public void CancelQuery(IDataStatement statement) { }
    }
}
