using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace SharePointConnector
{
    /// <summary>
    /// The innermost layer of the data-access chain: it runs each statement as one of the
    /// operations ProviderSetup registers, on a ConnectionContext that carries the session
    /// ("connection") and the parsed statement ("query"), and turns the records the operation
    /// pushes into a result set. EXEC names the operation itself; a SharePoint action runs
    /// through SharePointActions.ContextProcedure.
    /// </summary>
    internal class CoreDataAccess : ProxyIDataAccess
    {
        public CoreDataAccess(IDataConnection connection, IDataAccess next) : base(connection, next)
        {
        }

        private ConnectionContext2 Session { get { return (ConnectionContext2)_connObj; } }

        public override int GetIsolationLevel() { return 0; }
        public override bool GetAutoCommit() { return true; }
        public override CatalogInfo[] GetCatalogs() { return _connObj.GetCatalogs(); }
        public override SchemaInfo[] GetSchemas(string catalog) { return _connObj.GetSchemas(catalog); }
        public override TableInfo[] GetTables(string catalog, string schema, string table, string[] types) { return _connObj.GetTables(catalog, schema, table); }
        public override ColumnInfo[] GetColumns(string catalog, string schema, string table) { return _connObj.GetColumns(catalog, schema, table); }
        public override PrimaryKeyInfo[] GetPrimaryKeys(string catalog, string schema, string table) { return new PrimaryKeyInfo[0]; }
        public override ForeignKeyInfo[] GetForeignKeys(string catalog, string schema, string table, int keyType) { return new ForeignKeyInfo[0]; }
        public override IndexInfo[] GetIndexes(string catalog, string schema, string table) { return new IndexInfo[0]; }
        public override SpInfo[] GetProcedures(string catalog, string schema, string procedure) { return _connObj.GetProcedures(catalog, schema, procedure); }
        public override SpParameterInfo[] GetProcedureParameters(string catalog, string schema, string procedure) { return _connObj.GetProcedureParameters(catalog, schema, procedure); }
        public override IDataStatement CreateStatement(SQLQuery query) { return new QueryAttachable(_connObj, query); }
        public override PreparedResult PrepareQuery(IDataStatement statement) { return null; }

        public override IResultSet ExecuteQuery(IDataStatement statement, QueryParameterCollection commandParameters, int behavior)
        {
            SqlParser parser = statement.GetQuery().GetQuery();
            // The statement's layers (the command's properties, the select's columns, the rows' names) list its table's columns once.
            Session.statementColumns = new Dictionary<string, ColumnInfo[]>();
            try {
            // The operations read the statement's values: its parameter markers take the command's values first.
            if (parser.GetStatement() != null) QueryProcessor.BindParameters(parser.GetStatement(), commandParameters);
            SqlStatement changed = parser.GetStatement();
            if ((parser.GetStatementType() == StatementType.UPDATE || parser.GetStatementType() == StatementType.DELETE) && changed.GetCriteria() != null
                && DataTypeConverter.FindCriterion(changed.GetCriteria(), "RowId", false) == null)
            {
                return ExecuteByRowId(statement, changed, commandParameters, behavior);
            }
            JsonNodeBuilder input = new JsonNodeBuilder();
            string operation = OperationOf(statement.GetQuery(), input, commandParameters);
            ConnectionContext context = Run(operation, input, parser);
            List<JsonNodeBuilder> records = context.GetRecords();
            SqlQueryStatement select = parser.GetStatement() as SqlQueryStatement;
            List<string> names = new List<string>();
            ColumnInfo[] table = new ColumnInfo[0];
            if (select != null && parser.GetStatementType() == StatementType.SELECT && select.GetTable() != null)
            {
                // The sheet commands name a row's values by the columns' internal names (letters, "rowid"):
                // the rows take the table's column names, in the table's order.
                table = _connObj.GetColumns(null, null, select.GetTableName());
                records = Named(records, table, names);
            }
            RowsResultSet rows = ToRows(records, parser.GetStatementType() == StatementType.SELECT ? -1 : Affected(records), names, table);
            return select != null && parser.GetStatementType() == StatementType.SELECT ? QueryProcessor.Execute(select, rows, _connObj) : rows;
            } finally {
                Session.statementColumns = null;
            }
        }

        /// <summary>
        /// UPDATE and DELETE change one row, the one their RowId condition names: a WHERE clause without one
        /// runs the statement once for each row it selects (the last first, as a deleted row moves the rows after it up).
        /// </summary>
        private IResultSet ExecuteByRowId(IDataStatement statement, SqlStatement changed, QueryParameterCollection commandParameters, int behavior)
        {
            SqlSelectStatement find = new SqlSelectStatement(null);
            find.SetTable(changed.GetTable());
            SqlCollection<SqlColumn> rowId = new SqlCollection<SqlColumn>();
            rowId.Add(new SqlGeneralColumn("RowId"));
            find.SetColumns(rowId);
            SqlConditionNode criteria = changed.GetCriteria();
            find.SetCriteria(criteria);
            IResultSet found = ExecuteQuery(CreateStatement(new SQLQuery(new SqlParser(find), 1)), commandParameters, behavior);
            List<long> rows = new List<long>();
            while (found.Next()) rows.Add(Convert.ToInt64(found.GetValue(0), System.Globalization.CultureInfo.InvariantCulture));
            found.Close();
            rows.Sort();
            rows.Reverse();
            try
            {
                foreach (long row in rows)
                {
                    changed.SetCriteria(new SqlCriteria(new SqlGeneralColumn("RowId"), ComparisonType.EQUAL, new SqlValueExpression(SqlValueType.NUMBER, row)));
                    ExecuteQuery(statement, commandParameters, behavior).Close();
                }
            }
            finally
            {
                changed.SetCriteria(criteria);
            }
            return new RowsResultSet(new ColumnInfo[0], new List<object[]>(), rows.Count);
        }

        public override void TestConnection() { Run("MELMETRO.EXCELADOOPS.TESTCONNECTION", new JsonNodeBuilder(), null); }
        public override void Connect() { Session.Open(); }
        public override void Disconnect() { Run("MELMETRO.EXCELADOOPS.CLOSECONNECTION", new JsonNodeBuilder(), null); }
        public override void Reset() { }
        public override void SetAutoCommit(bool commitOption) { }
        public override void BeginTransaction() { }
        public override void CommitTransaction() { }
        public override void RollbackTransaction() { }
        public override void SetIsolationLevel(int level) { }
        public override void CancelQuery(IDataStatement statement) { }

        /// <summary>
        /// The registered operation a statement runs as. For EXEC the procedure name is the
        /// operation and its arguments (values, or bound parameters) become the input record.
        /// </summary>
        private static string OperationOf(SQLQuery query, JsonNodeBuilder input, QueryParameterCollection parameters)
        {
            SqlParser parser = query.GetQuery();
            // A statement on a table names it as the operation's "Table"; INSERT, UPDATE and DELETE name the row
            // operation OperationExecutor runs ("operation").
            SqlStatement target = parser.GetStatement();
            if (target != null && !(target is SqlExecStatement) && !(target is SqlCallSPStatement) && target.GetTable() != null) input.SetAttribute("Table", target.GetTableName());
            switch (parser.GetStatementType())
            {
                case StatementType.INSERT:
                    input.SetAttribute("operation", "AppendRow");
                    return "MELMETRO.EXCELADOOPS.EXECUTEOPERATION";
                case StatementType.UPDATE:
                    input.SetAttribute("operation", "UpdateRow");
                    return "MELMETRO.EXCELADOOPS.EXECUTEOPERATION";
                case StatementType.DELETE:
                    input.SetAttribute("operation", "DeleteRow");
                    return "MELMETRO.EXCELADOOPS.EXECUTEOPERATION";
                case StatementType.SELECT:
                    return "MELMETRO.EXCELADOOPS.SELECT";
                case StatementType.CREATE:
                    return "MELMETRO.EXCELADOOPS.CREATE";
                case StatementType.DROP:
                    return "MELMETRO.EXCELADOOPS.DROP";
                case StatementType.EXEC:
                case StatementType.CALL:
                case StatementType.SP:
                    SqlStatement call = parser.GetStatement();
                    if (call == null)
                    {
                        // A stored-procedure command given by name: the statement put the procedure in the
                        // settings ("SpName"); the command's parameters are its arguments.
                        if (parameters != null)
                        {
                            foreach (QueryParameter parameter in parameters) input.SetAttribute(parameter.GetName().TrimStart('@', ':'), parameter.GetValueAsString());
                        }
                        SqlTable procedure = query.GetSettings() == null || !query.GetSettings().ContainsKey("SpName") ? null : (SqlTable)query.GetSettings()["SpName"];
                        return procedure == null ? parser.GetOriginal() : procedure.GetName();
                    }
                    if (call is SqlExecStatement)
                    {
                        // EXEC name [@param =] value, ...: each argument is a column named by its parameter.
                        foreach (SqlColumn argument in call.GetColumns())
                        {
                            string name = argument.GetColumnName();
                            if (name != null) input.SetAttribute(name, ValueOf(argument.GetValueExpr() as SqlValueExpression, parameters));
                        }
                    }
                    else
                    {
                        foreach (SqlValueExpression argument in call.GetParameterList())
                        {
                            string name = argument.GetParameterName();
                            if (name != null) input.SetAttribute(name.TrimStart('@', ':'), ValueOf(argument, parameters));
                        }
                    }
                    return call.GetTableName();
                default:
                    return "MELMETRO.EXCELADOOPS.EXECUTEOPERATION";
            }
        }

        /// <summary>The text of an argument: its literal, or the value bound to its parameter marker.</summary>
        private static string ValueOf(SqlValueExpression argument, QueryParameterCollection parameters)
        {
            if (argument == null) return null;
            if (argument.IsParameter() && parameters != null)
            {
                QueryParameter bound = parameters.Find(argument.GetParameterName());
                return bound == null || bound.GetOriginalValue() == null ? null : Convert.ToString(bound.GetOriginalValue(), System.Globalization.CultureInfo.InvariantCulture);
            }
            return argument.GetParameterValueAsString();
        }

        /// <summary>Runs a registered operation on a new context and returns that context.</summary>
        internal ConnectionContext Run(string operation, JsonNodeBuilder input, SqlParser parser)
        {
            Type type = FindOperation(operation);
            if (type == null)
            {
                throw new ProviderException("ExecuteException", "The \"" + operation + "\" Stored Procedure is not found.");
            }
            // A ContextWrapper: the storage side builds the context of a download from the operation's context.
            ConnectionContext context = new ContextWrapper(input);
            JsonNodeBuilder settings = new JsonNodeBuilder();
            DataTypeConverter.J(settings, Session);
            context.SetConnProps(settings);
            context.SetObject("query", parser);
            // Each run reads through its own sheet readers (the readers are kept per query id).
            context.SetObject("queryid", Guid.NewGuid().ToString("N"));
            object instance = Activator.CreateInstance(type);
            if (instance is SharePointActions.IAction)
            {
                // The action makes its own "connection" (a SharePoint connection) from the settings.
                SharePointActions.ContextProcedure.Run((SharePointActions.IAction)instance, context);
            }
            else
            {
                context.SetObject("connection", Session);
                context.SetObject("language.service", Session);
                ((ICommand)instance).Execute(context);
            }
            return context;
        }

        /// <summary>The registered type of an operation; names are compared without case.</summary>
        private static Type FindOperation(string name)
        {
            if (name == null) return null;
            Type type = ProviderSetup.OperationTypes.D(name);
            if (type != null) return type;
            // A registered name matches without case, or by its last part ("CreateSchema" is
            // COREOPS.CREATESCHEMA).
            foreach (string key in ProviderSetup.OperationTypes.L())
            {
                if (string.Equals(key, name, StringComparison.OrdinalIgnoreCase) || key.EndsWith("." + name, StringComparison.OrdinalIgnoreCase)) return ProviderSetup.OperationTypes.D(key);
            }
            return null;
        }

        /// <summary>The rows a change affected: what its operation reports as "@affectedrows", else one per record.</summary>
        private static int Affected(List<JsonNodeBuilder> records)
        {
            int affected = 0;
            bool reported = false;
            foreach (JsonNodeBuilder record in records)
            {
                string count = record.jlu("@affectedrows");
                if (count == null) continue;
                reported = true;
                affected += AttributeMatcher.ParseInt(count, 0);
            }
            return reported ? affected : records.Count;
        }

        /// <summary>The records with each value under its column's name (found by internal name, without case); names gets the column names.</summary>
        private static List<JsonNodeBuilder> Named(List<JsonNodeBuilder> records, ColumnInfo[] columns, List<string> names)
        {
            Dictionary<string, string> byInternal = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (ColumnInfo column in columns)
            {
                names.Add(column.GetColumnName());
                byInternal[column.GetExtraInfo("internalcolumnname") ?? column.GetColumnName()] = column.GetColumnName();
            }
            List<JsonNodeBuilder> named = new List<JsonNodeBuilder>();
            foreach (JsonNodeBuilder record in records)
            {
                JsonNodeBuilder row = new JsonNodeBuilder();
                foreach (string name in record.GetNames())
                {
                    string column;
                    row.SetAttribute(byInternal.TryGetValue(name, out column) ? column : name, record.jlu(name));
                }
                named.Add(row);
            }
            return named;
        }

        /// <summary>
        /// The records as rows; the columns are the names given, then those the records carry, in first-seen order.
        /// A column of the table keeps its metadata (type, base table, key) and its values take its type.
        /// </summary>
        private static RowsResultSet ToRows(List<JsonNodeBuilder> records, int rowsAffected, List<string> names, ColumnInfo[] table)
        {
            foreach (JsonNodeBuilder record in records)
            {
                foreach (string name in record.GetNames())
                {
                    if (!names.Contains(name)) names.Add(name);
                }
            }
            ColumnInfo[] columns = new ColumnInfo[names.Count];
            for (int i = 0; i < columns.Length; i++)
            {
                ColumnInfo known = Array.Find(table, c => string.Equals(c.GetColumnName(), names[i], StringComparison.OrdinalIgnoreCase));
                columns[i] = known == null ? new ColumnInfo(i, null, null, names[i], null, (int)DataType.VARCHAR, 2000) : new ColumnInfo(i, known);
            }
            List<object[]> rows = new List<object[]>();
            foreach (JsonNodeBuilder record in records)
            {
                object[] row = new object[names.Count];
                for (int i = 0; i < row.Length; i++)
                {
                    row[i] = record.jlu(names[i]);
                    // A value that is not of its column's type (a text in a number column, a number beyond a double) stays as it is:
                    // a number is tested as Convert.ToDouble reads it, without an exception for each text cell.
                    double number;
                    if (columns[i].GetDataType() == (int)DataType.DOUBLE) row[i] = double.TryParse((string)row[i], System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out number) ? number : row[i];
                    else try { row[i] = SqlValueComparer.ConvertTo(row[i], columns[i].GetDataType()); } catch (FormatException) { }
                }
                rows.Add(row);
            }
            return new RowsResultSet(columns, rows, rowsAffected);
        }
    }
}
