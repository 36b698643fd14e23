/*
 * Runs INSERT statements, both single-row VALUES and INSERT ... SELECT, against a table reached
 * through a Connection. CREATE TABLE, DELETE and DROP are passed to the statement executor, and
 * any other statement runs as a general query. Prepare calls JW and JA, then BindInsertColumns.
 * That method rewrites the statement's table to a normalized name and takes tableConnection from
 * the executor. It also creates a ValueConverter slot for each INSERT column, filled only for
 * literal strings whose metadata type is one of five listed codes. ExecuteStatement later
 * dispatches on the statement type; because the insert paths read tableConnection and converters,
 * BindInsertColumns must run before them.
 */
using System;
using System.Data;
using System.Globalization;
#pragma warning disable 419

namespace App.Licensing
{
	internal sealed class InsertCommand : CommandBase
	{
        /*
        **  private member declarations
        */
        private Connection tableConnection;
        /// <summary>
        /// Indexed by INSERT column position; a null slot means the literal is formatted by
        /// SqlValue.GetValueAsString without conversion.
        /// </summary>
        private ValueConverter[] converters;

        /// <summary>
        /// bdn is built from bdq only after BindInsertColumns, so it uses the parser that carries
        /// the rewritten table.
        /// </summary>
        public override EvdeFen.Sql.IDataStatement Prepare()
        {
            JW();

            JA();

            BindInsertColumns();

            bdn = new DX(J, new EvdeFen.Sql.SQLQuery(bdq, 1));

            EvdeFen.Sql.IDataStatement statement = null;

            return statement;
        }

        /// <summary>
        /// Returns early, leaving converters and tableConnection unset, when there is no statement
        /// or no table name. When bdq.GetInsert() is null, the method stops right after the table
        /// rewrite.
        /// </summary>
        protected internal override void BindInsertColumns()
        {
            if (bdq.GetStatement() == null)
            {
                return;
            }

            string tableName = bdq.GetStatement().GetTableName();
            if (tableName == null)
            {
                return;
            }

            tableName = NameUtilities.c(tableName);

            // Keeps the catalog and schema of the current bdu and swaps in only the normalized
            // table name.
            bdu = new EvdeFen.Sql.SqlTable(bdu.GetCatalog(), bdu.GetSchema(), tableName);
            if (PlatformFilter.EqualsIgnoreCase("LastResultInfo", tableName))
            {
                MetadataCache cache = J.Tb();
                if (!cache.d("LastResultInfo"))
                {
                    cache.r();
                }
            }

            // SetTable is applied to a clone of the parser, and that clone then replaces bdq for
            // every later step.
            EvdeFen.Sql.SqlParser parser = (EvdeFen.Sql.SqlParser) bdq.Clone();
            parser.GetStatement().SetTable(bdu);
            bdq = parser;

            if (bdq.GetInsert() == null)
            {
                return;
            }

            ColumnInfoSet columnInfos = LoadColumnInfos();
            EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> columns = bdq.GetInsert().GetColumns();
            int size = columns.Size();
            converters = new ValueConverter[size];
            // tableConnection.m is called for every column, including parameter and non-string
            // columns, before the filter below.
            tableConnection = J.TX().x().U(bdu, true);
            for (int i = 0; i < size; i++)
            {
                EvdeFen.Sql.SqlColumn col = columns.Get(i);
                tableConnection.m(col);
                // Only literal string values can get a converter; parameter columns and non-string
                // literals keep a null slot.
                if (col.IsValueParameter() || !(col.EvaluateValue().GetOriginalValue() is string))
                {
                    continue;
                }

                // If LoadColumnInfos returned null, or the column is unknown to it, the slot stays
                // null. Example: INSERT INTO t (a, b) VALUES (@p, '1.5'), where b's type is one of
                // the listed codes, gives converters = [null, a converter built for b's type and
                // scale].
                if (columnInfos != null && columnInfos.g(col.GetColumnName()))
                {
                    EvdeFen.Sql.ColumnInfo columnInfo = columnInfos.y(col.GetColumnName());
                    int dataType = columnInfo.GetDataType();
                    if (7 == dataType || 8 == dataType || 15 == dataType || 6 == dataType || (5 == dataType))
                    {
                        int scale = columnInfo.GetScale();
                        // ValueConverter takes the output codec first, so J.Te() writes the result
                        // and J.TF() parses the input text.
                        converters[i] = new ValueConverter(J.Te(), J.TF(), dataType, scale);
                    }
                }
            }
        }

        /// <summary>
        /// An INSERT with a SELECT part goes to InsertSelectedRows, and one without goes to
        /// InsertRow. CREATE TABLE, DELETE and DROP each go to their own executor call and return
        /// an empty result. Anything else rebuilds bdn from bdq and runs it with q and bdp.
        /// </summary>
        protected internal override EvdeFen.Sql.IResultSet ExecuteStatement()
        {
            StatementExecutor executor = J.TX().x();

            EvdeFen.Sql.SqlStatement stmt = bdq.GetStatement();
            EvdeFen.Sql.IResultSet rs;
            if (stmt is EvdeFen.Sql.SqlInsertStatement)
            {
                EvdeFen.Sql.SqlInsertStatement @is = (EvdeFen.Sql.SqlInsertStatement) stmt;
                if (@is.GetSelect() != null)
                {
                    rs = InsertSelectedRows((EvdeFen.Sql.SqlInsertStatement) stmt, tableConnection);
                }
                else
                {
                    rs = InsertRow((EvdeFen.Sql.SqlInsertStatement) stmt, tableConnection);
                }
            }
            else if (stmt is EvdeFen.Sql.SqlCreateTableStatement)
            {
                executor.j((EvdeFen.Sql.SqlCreateTableStatement) stmt);
                rs = new EmptyResultBuilder(J, null).f(0).E();
            }
            else if (stmt is EvdeFen.Sql.SqlDeleteStatement)
            {
                executor.y((EvdeFen.Sql.SqlDeleteStatement) stmt);
                rs = new EmptyResultBuilder(J, null).f(0).E();
            }
            else if (stmt is EvdeFen.Sql.SqlDropStatement)
            {
                executor.w((EvdeFen.Sql.SqlDropStatement) stmt);
                rs = new EmptyResultBuilder(J, null).f(0).E();
            }
            else
            {
                bdn = executor.CreateStatement(new EvdeFen.Sql.SQLQuery(bdq, bdr, null, null));
                rs = executor.ExecuteQuery(bdn, q, bdp);
            }

            return rs;
        }

        /// <summary>
        /// Builds one row and places each INSERT column at the index connection.i returns for its
        /// name. Parameter columns take values from q strictly in order, so the second parameter
        /// column gets q.Get(1) whatever its name. All other columns go through FormatColumnValue.
        /// </summary>
        private EvdeFen.Sql.IResultSet InsertRow(EvdeFen.Sql.SqlInsertStatement insert, Connection connection)
        {
            if (tableConnection != null)
            {
                EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> columns = insert.GetColumns();
                int paramIndex = 0;
                InsertValues values = new InsertValues(connection.n());
                values.U(connection.n());

                for (int i = 0; i < columns.Size(); i++)
                {
                    EvdeFen.Sql.SqlColumn col = columns.Get(i);
                    int index = connection.i(col.GetColumnName());

                    string val = null;
                    if (col.IsValueParameter())
                    {
                        // Having fewer bound parameters than parameter columns, or a null
                        // parameter, raises a DataException that names the parameter.
                        if (paramIndex >= q.Size())
                        {
                            throw new DataException("CDataStatement", MessageFormatter.FormatMessage("Unable to bind the parameter: {0}.", ((EvdeFen.Sql.SqlValueExpression)col.GetValueExpr()).GetParameterName()));
                        }

                        EvdeFen.Sql.QueryParameter param = q.Get(paramIndex++);
                        if (param == null)
                        {
                            throw new DataException("CDataStatement", MessageFormatter.FormatMessage("Unable to bind the parameter: {0}.", ((EvdeFen.Sql.SqlValueExpression)col.GetValueExpr()).GetParameterName()));
                        }
                        // Parameter values are turned into text using J.TJ() and the current
                        // culture.
                        val = EvdeFen.Sql.SqlValue.GetValueAsString(param.GetOriginalValue(), null, J.TJ(), CultureInfo.CurrentCulture);
                    }
                    else
                    {
                        val = FormatColumnValue(col, i);
                    }

                    // A null value is stored as NullMarkers.NullText rather than as null.
                    values.x(index, val == null ? NullMarkers.NullText : val);
                }

                connection.p(values);
            }

            return new EmptyResultBuilder(J, null).f(1).E();
        }

        /// <summary>
        /// Runs the nested SELECT through SelectPlanner with the same parameters q, then writes one
        /// row for each result row. Target columns are matched by the name of each select column,
        /// not by position and not through an INSERT column list. For example, SELECT y, x FROM s
        /// writes y into t's column y. Values are read as VARCHAR strings and stored as returned,
        /// so nulls are not replaced by NullMarkers.NullText.
        /// </summary>
        private EvdeFen.Sql.IResultSet InsertSelectedRows(EvdeFen.Sql.SqlInsertStatement insert, Connection connection)
        {
            if (tableConnection != null)
            {
                EvdeFen.Sql.SqlQueryStatement select = insert.GetSelect();

                CommandBase selectCommand = new SelectPlanner().Yh(J, new EvdeFen.Sql.SqlParser(select));
                EvdeFen.Sql.IResultSet rs = selectCommand.TV(q);
                while (rs.Next())
                {
                    int selectIndex = 0;
                    // Expanding wildcards gives every select position a column name that can be
                    // matched against the target table.
                    EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> cols = ExpandColumns(select);

                    InsertValues values = new InsertValues(connection.n());
                    values.U(connection.n());

                    for (int j = 0; j < cols.Size(); j++)
                    {
                        EvdeFen.Sql.SqlColumn col = cols.Get(j);
                    
                        int index = connection.i(col.GetColumnName());
                    
                        string val = (string) rs.GetValue(selectIndex++, EvdeFen.Sql.DataType.VARCHAR);
                    
                        values.x(index, val);
                    }

                    connection.p(values);
                }
            }
        
            return new EmptyResultBuilder(J, null).f(1).E();
        }

        /// <summary>
        /// Asks for metadata on bdu using the normalized name, with option d set and options r and
        /// Q cleared. Any exception is reported through J.W and the method returns null, which
        /// leaves every converter slot empty.
        /// </summary>
        private ColumnInfoSet LoadColumnInfos()
        {
            string tableName = bdu.GetName();
            tableName = tableName != null ? NameUtilities.c(tableName) : tableName;

            MetaOptions options = new MetaOptions();
            options.d = true;
            options.r = false;
            options.Q = false;

            try
            {
                return new ColumnInfoSet(J.x(bdu.GetCatalog(), bdu.GetSchema(), tableName, options));
            }
            catch (System.Exception e)
            {
                J.W(PlatformFilter.GetExceptionMessage(e), 1, "META", "Cache ");
            }

            return null;
        }

        /// <summary>
        /// SQL NULL yields null. A string literal with a converter at the same index is converted,
        /// and any other value uses GetValueAsString(null).
        /// </summary>
        private string FormatColumnValue(EvdeFen.Sql.SqlColumn col, int index)
        {
            EvdeFen.Sql.SqlValue val = col.EvaluateValue();
            object originalValue = val.GetOriginalValue();
            string valueAsString;
            if (val.GetValueType() != EvdeFen.Sql.SqlValueType.NULL)
            {
                // index is the column's position in the INSERT list, which must line up with the
                // list used to size converters in BindInsertColumns.
                if (originalValue is string && converters[index] != null)
                {
                    valueAsString = converters[index].ConvertValue((string)originalValue);
                }
                else
                {
                    valueAsString = val.GetValueAsString(null);
                }
            }
            else
            {
                valueAsString = null;
            }

            return valueAsString;
        }

        /// <summary>
        /// Replaces each * column with every column of the source and keeps other columns in place.
        /// For a temp table, the columns come from tableConnection.v(); otherwise they come from
        /// J.GetColumns on the select's table. For example, SELECT *, k over a three-column table
        /// gives four entries.
        /// </summary>
        private EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> ExpandColumns(EvdeFen.Sql.SqlQueryStatement select)
        {
            EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> colSelect = new EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>();
            EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> columns = select.GetColumns();
            for (int i = 0; i < columns.Size(); i++)
            {
                EvdeFen.Sql.SqlColumn col = columns.Get(i);
                if (col is EvdeFen.Sql.SqlWildcardColumn)
                {
                    EvdeFen.Sql.ColumnInfo[] allcols;

                    if (EvdeFen.Sql.SqlUtilities.IsTempTable(select.GetTableName()))
                    {
                        allcols = tableConnection.v();
                    }
                    else
                    {
                        EvdeFen.Sql.SqlTable table = select.GetTable();
                        allcols = J.GetColumns(table.GetCatalog(), table.GetSchema(), table.GetName());
                    }
                    
                    foreach (EvdeFen.Sql.ColumnInfo ci in allcols)
                    {
                        colSelect.Add(new EvdeFen.Sql.SqlGeneralColumn(ci.GetColumnName()));
                    }
                }
                else
                {
                    colSelect.Add(col);
                }
            }
            return colSelect;
        }
    }
}
