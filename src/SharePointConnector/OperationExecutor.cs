/*
 * Runs the row-level write named by the handler's "operation" property: UpdateRow, AppendRow or
 * DeleteRow. Execute rejects a missing operation, aggregated files and sources with a temporary
 * file path. It then takes the batch path when the parsed statement uses a temp table and the
 * single-row path otherwise. The single path turns the statement's columns into numbered cell
 * entries. The batch path reads the staged rows, sends headers plus per-row value lists, and
 * stores a LastResultInfo table. Rows returned by the transfer commands collect in the shared rows
 * list, which drives the reported affected rows and RowIds.
 */
using System;

using System.IO;
using EvdeFen.Sql;

namespace SharePointConnector
{
    internal class OperationExecutor : ExcelCommandBase, ICommand, IConnectionCommand
    {
        private String operation;
        /// <summary>
        /// Filled by ReceiveRow while a transfer command runs; both execute paths read it after
        /// their command returns.
        /// </summary>
        private MessageList rows = new MessageList();
        public void Execute(ConnectionContext handler)
        {
            operation = handler.GetProp("operation");
            if (AttributeMatcher.IsNullOrEmpty(operation))
            {
                throw ExcelMessages.CreateException("ExecuteOperationException",
                    "The operation to execute was not specified.");
            }

            Initialize(handler);
            // With the default of false, an absent AggregateFiles setting lets the write proceed.
            if (AttributeMatcher.ToBoolean(Properties.GetValue("AggregateFiles"), false))
            {
                throw ExcelMessages.CreateException("ExecuteOperationException",
                    "The operations CREATE, DROP, INSERT, UPDATE, DELETE are not permitted when AggregateFiles is set to true.");
            }

            // A non-empty TemporaryExcelFilePath on the connection object marks a cloud source,
            // and every operation here is refused for it.
            String temporaryExcelFilePath = (String)DataTypeConverter.GetPropertyValue(DataTypeConverter.GetConnectionObject(this.Context),
                    "TemporaryExcelFilePath");
            if (!AttributeMatcher.IsNullOrEmpty(temporaryExcelFilePath))
            {
                throw ExcelMessages.CreateException("ExecuteOperationException",
                "The [{0}] operation is not supported for cloud sources.",
                new object[] { operation});
            }

            // Only a parsed statement whose source is a temp table takes the batch path;
            // everything else goes through ExecuteSingle.
            if (Parser != null && DataTypeConverter.UsesTempTable(Parser.GetStatement()))
            {
                this.ExecuteBatch(Context, operation, Properties);
            }
            else
            {
                this.ExecuteSingle(Context, operation, Properties);
            }

            // The close command gets its own result reader rather than this object, so its rows
            // never enter the rows list.
            if (AttributeMatcher.ToBoolean(Properties.GetValue("CloseFile"), false))
            {
                Context.ExecuteTransferProcedure(new CloseCommand(), Properties, new SuccessResultReader());
            }
        }

        public String GetTag()
        {
            return "";
        }

        /// <summary>
        /// Each row the transfer command returns is kept; ExecuteSingle and ExecuteBatch inspect
        /// the list after their command finishes.
        /// </summary>
        public void ReceiveRow(JsonNodeBuilder va)
        {
            rows.Add(va);
        }

        /// <summary>
        /// Of all the connection properties, only RowId and rows@next reach the transfer table,
        /// under the same names; only ExecuteSingle calls this.
        /// </summary>
        private void CopyRowProperties(JsonNodeBuilder headerOnlyTransferTable)
        {
            JsonNodeBuilder connectionTable = this.Context.ConnProps();
            String[] propNames = connectionTable.GetNames();
            for (int i = 0; i < propNames.Length; i++)
            {
                if (StringHelper.AreEqual(propNames[i], "table")
                    || StringHelper.AreEqual(propNames[i], "@x-http-method")
                    || StringHelper.AreEqual(propNames[i], "operation"))
                {
                    continue;
                }

                if (StringHelper.AreEqual(propNames[i], "RowId"))
                {
                    headerOnlyTransferTable.Put("RowId", connectionTable.GetValue(propNames[i]));
                }
                else if (StringHelper.AreEqual(propNames[i], "rows@next"))
                {
                    headerOnlyTransferTable.Put("rows@next", connectionTable.GetValue(propNames[i]));
                }
            }
        }

        /// <summary>
        /// Turns the statement's columns into repeated cell#, dataType# and value# entries. A
        /// trailing # appends one more indexed value under the name, as FillRowValues shows when it
        /// counts "columnname" entries written as "columnname#". For UpdateRow and DeleteRow it
        /// also sets RowId from the criteria.
        /// </summary>
        private void FillColumnValues(JsonNodeBuilder transferTable, bool isAppendRow)
        {
            try
            {
                SqlStatement sqlStatement = Parser.GetStatement();
                SqlTable sqlTable = sqlStatement.GetTable();
                ColumnInfoList columns = DataTypeConverter.GetColumns(Connection, sqlTable.GetCatalog(), sqlTable.GetSchema(),
                        sqlTable.GetName());
                SqlCollection<SqlColumn> sqlColumns = sqlStatement.GetColumns();
                bool useInternalName = ProviderSetup.OptionBuilder.GetConfigAsBoolean(
                        DbOptions.UseInternalName);
                bool withHeader = Connection.GetBoolean("Header", true);
                int size = columns.GetCount();
                bool isFound = false;
                bool findRowId = false;

                // we must find the 'RowId' colunm at the end
                ColumnInfo rowidColumn = columns.GetItem(size - 1);
                for (int j = 0; j < sqlColumns.Size(); j++)
                {
                    SqlColumn sqlColumn = sqlColumns.Get(j);

                    String columnName = sqlColumn.GetColumnName();
                    // A column the metadata does not list keeps these defaults: the
                    // ValueDefaults.Text value and the fixed type code 16.
                    String columnValue = ValueDefaults.Text.ToString();
                    int dataType = 16;

                    isFound = false;

                    for (int i = 0; i < size; i++)
                    {
                        ColumnInfo thisColumn = columns.GetItem(i);
                        if (!AttributeMatcher.AreEqual(columnName, thisColumn.GetColumnName()))
                        {
                            continue;
                        }

                        isFound = true;
                        if (useInternalName)
                        {
                            // With the internal-name option on, columnName becomes the internal
                            // name, and the RowId tests and the cell entry below then use that
                            // name.
                            columnName = thisColumn.GetExtraInfo("internalcolumnname");
                        }

                        // A read-only match clears isFound and leaves the default data type, so
                        // the cell is not written.
                        if (thisColumn == null || thisColumn.GetIsReadonly())
                        {
                            isFound = false;
                            break;
                        }

                        dataType = thisColumn.GetDataType();
                        break;
                    }

                    // now append
                    if (!sqlColumn.IsValueNull())
                    {
                        columnValue = sqlColumn.EvaluateValue().GetValueAsString(null);
                    }

                    // The statement counts as naming the RowId column under either its display
                    // name or its internal name.
                    if (AttributeMatcher.AreEqual(columnName,
                        rowidColumn.GetColumnName())
                        || AttributeMatcher.AreEqual(
                        columnName, rowidColumn.GetExtraInfo("internalcolumnname")))
                    {
                        findRowId = true;
                    }

                    // On append, a column named RowId becomes the row's RowId property instead of
                    // a cell; a value '7' gives RowId=7 and no cell entry.
                    if (isAppendRow && AttributeMatcher.AreEqual("RowId", columnName) && columnValue != null)
                    {
                        // insert as rowId 
                        transferTable.Put("RowId", columnValue);
                    }
                    else if (isFound || (isAppendRow && !withHeader))
                    {
                        transferTable.Put("cell#", columnName);
                        transferTable.Put("dataType#", "" + dataType);
                        transferTable.Put("value#", columnValue);
                    }
                }

                // If an append never named the RowId column, one extra cell is added for it,
                // holding the default text value and the column's own data type.
                if (isAppendRow && !findRowId)
                {
                    String columnName = rowidColumn.GetColumnName();
                    if (useInternalName)
                    {
                        columnName = rowidColumn.GetExtraInfo("internalcolumnname");
                    }

                    int dataType = rowidColumn.GetDataType();

                    transferTable.Put("cell#", columnName);
                    transferTable.Put("dataType#", "" + dataType);
                    transferTable.Put("value#", ValueDefaults.Text.ToString());
                }
                
                // A RowId condition in the criteria is evaluated and put as RowId after all
                // columns. This is how UpdateRow and DeleteRow receive a row identity beyond the
                // one copied from the connection properties.
                SqlExpression expression = DataTypeConverter.FindCriterion(sqlStatement.GetCriteria(),
                        "RowId", false);
                if (expression != null)
                {
                    transferTable.Put("RowId",
                            expression.Evaluate().GetValueAsString(null));
                }
            }
            catch (Exception e)
            {
                // Any failure, including a metadata lookup error, is rethrown as a ParseException
                // with the original exception as its cause.
                throw new ParseException("ExcelException",
                        "The retrieving columns operation failed.", e);
            }
        }

        /// <summary>
        /// For each statement column, the first writable metadata column with the same name adds
        /// three entries. cell# holds the internal name when that option is on and the name is
        /// non-empty, otherwise the display name. columnname# holds the display name, and dataType#
        /// the type code. Unmatched or read-only columns add nothing, and a null metadata array
        /// leaves the table unchanged.
        /// </summary>
        private void FillColumnHeaders(JsonNodeBuilder transferTable, EvdeFen.Sql.SqlParser sqlParser)
        {
            try
            {
                SqlCollection<SqlColumn> sqlColumns = sqlParser.GetStatement().GetColumns();
                ColumnInfo[] columns = DataTypeConverter.GetColumnInfos(Connection, sqlParser.GetStatement().GetTableName());
                bool useInternalName = ProviderSetup.OptionBuilder.GetConfigAsBoolean(
                        DbOptions.UseInternalName);

                if (columns == null)
                {
                    return;
                }

                for (int j = 0; j < sqlColumns.Size(); j++)
                {
                    SqlColumn sqlColumn = sqlColumns.Get(j);
                    for (int i = 0; i < columns.Length; i++)
                    {
                        ColumnInfo thisColumn = columns[i];
                        if (!AttributeMatcher.AreEqual(sqlColumn.GetColumnName(), thisColumn.GetColumnName())
                            || thisColumn.GetIsReadonly())
                        {
                            continue;
                        }

                        String columnName = null;
                        if (useInternalName)
                        {
                            columnName = thisColumn.GetExtraInfo("internalcolumnname");
                        }

                        // null or empty String, use origin name
                        if (AttributeMatcher.IsNullOrEmpty(columnName))
                        {
                            columnName = thisColumn.GetColumnName();
                        }

                        transferTable.Put("cell#", columnName);
                        // columnname keeps the display name because FillRowValues looks up each
                        // staged row's value by it.
                        transferTable.Put("columnname#", thisColumn.GetColumnName());

                        int dataType = thisColumn.GetDataType();
                        transferTable.Put("dataType#", "" + dataType);
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                throw new ParseException("ExcelException",
                    "The retrieving columns operation failed.", e);
            }
        }

        /// <summary>
        /// Writes each staged row's values as a list parallel to the column headers, indexed by
        /// column position. Row 0 goes under "value", row 1 under "value1", row 2 under "value2".
        /// Example: columns [A,B] and two rows give value=[a0,b0] and value1=[a1,b1]. A missing
        /// value becomes an empty string.
        /// </summary>
        private void FillRowValues(JsonNodeBuilder wTable, JsonNodeBuilder[] rows)
        {
            if (rows == null)
            {
                return;
            }

            int size = wTable.GetCount("columnname");
            for (int r = 0; r < rows.Length; r++)
            {
                String targetValue = "value" + (r == 0 ? "" : "" + r);
                for (int c = 0; c < size; c++)
                {
                    String sourceName = wTable.GetValueAt("columnname", c);
                    String sourceValue = rows[r].GetValue(sourceName);
                    wTable.SetValueAt(targetValue, sourceValue == null ? "" : sourceValue, c);
                }

                // Each row also appends its RowId and the name of the value list that holds its
                // cells, pairing the two by position.
                wTable.Put("RowId#", rows[r].GetValue("RowId"));
                wTable.Put("RowValueAttr#", targetValue);
            }
        }

        private void ExecuteSingle(ConnectionContext handler, String operation, JsonNodeBuilder excelTable)
        {
            this.CopyRowProperties(excelTable);

            if (StringHelper.AreEqual(operation, "UpdateRow"))
            {
                FillColumnValues(excelTable, false);
                handler.ExecuteTransferProcedure(new UpdateRowCommand(), excelTable, this);
            }
            else if (StringHelper.AreEqual(operation, "AppendRow"))
            {
                FillColumnValues(excelTable, true);
                // The connection's useFastInsert flag, false by default, swaps the append command
                // for FastInsertWriter.
                if (Connection.GetBoolean("useFastInsert", false))
                {
                    handler.ExecuteTransferProcedure(new FastInsertWriter(), excelTable, this);
                }
                else
                {
                    handler.ExecuteTransferProcedure(new AppendRowCommand(), excelTable, this);
                }
            }
            else if (StringHelper.AreEqual(operation, "DeleteRow"))
            {
                FillColumnValues(excelTable, false);
                // A single-row delete always sends a count of 1.
                excelTable.Put("count", "1");
                handler.ExecuteTransferProcedure(new DeleteRowsCommand(), excelTable, this);
            }
            else
            {
                throw ExcelMessages.CreateException("ExcecuteOperationException", "The operation [{0}] is not supported.",
                    new object[] { operation });
            }

            // The count is capped at 1 even when several rows were returned.
            handler.SetAttribute("@affectedrows", rows.Size() < 1 ? "0" : "1");
            handler.ProcessResult();

            if (rows.Size() > 0)
            {
                handler.SetAttribute("RowId",
                    ((JsonNodeBuilder)this.rows.Get(0)).GetValue("RowId"));
                handler.ProcessResult();
            }
        }

        /// <summary>
        /// Reads the rows staged in the statement's temp table, sends them in one transfer command,
        /// then writes a LastResultInfo table with one entry per staged row. An empty or missing
        /// temp table returns early, so no command runs and no LastResultInfo is written. Unlike
        /// ExecuteSingle, it sets no handler attributes and calls no ProcessResult.
        /// </summary>
        private void ExecuteBatch(ConnectionContext handler, String operation,
            JsonNodeBuilder headerOnlyTransferTable)
        {
            // The local named connection is the table storage, not the Connection property; it
            // reads the rows here and takes the property writes below.
            String tableName = DataTypeConverter.GetTempTableName(Parser.GetStatement());
            TableStorage connection = Connection.GetStorage();
            JsonNodeBuilder[] rows = null;
            try
            {
                rows = connection.ReadRows(tableName);
            }
            catch (Exception e)
            {
                // Read failures become a ParseException that carries only the message, not the
                // original exception.
                throw new ParseException("ExecuteOperation", AttributeMatcher.GetExceptionMessage(e));
            }

            if (rows == null || rows.Length == 0)
            {
                return;
            }

            if (StringHelper.AreEqual(operation, "UpdateRow"))
            {
                // UpdateRow and AppendRow share the same header and value-list layout; only the
                // command differs.
                FillColumnHeaders(headerOnlyTransferTable, Parser);
                FillRowValues(headerOnlyTransferTable, rows);
                handler.ExecuteTransferProcedure(new UpdateRowCommand(), headerOnlyTransferTable, this);
            }
            else if (StringHelper.AreEqual(operation, "AppendRow"))
            {
                FillColumnHeaders(headerOnlyTransferTable, Parser);
                FillRowValues(headerOnlyTransferTable, rows);
                if (Connection.GetBoolean("useFastInsert", false))
                {
                    headerOnlyTransferTable.Put("batchInsert", "true");
                    handler.ExecuteTransferProcedure(new FastInsertWriter(), headerOnlyTransferTable, this);
                }
                else
                {
                    handler.ExecuteTransferProcedure(new AppendRowCommand(), headerOnlyTransferTable, this);
                }
            }
            else if (StringHelper.AreEqual(operation, "DeleteRow"))
            {
                // A batch delete sends a count of 1 and one RowId# entry per staged row, all
                // within a single command.
                headerOnlyTransferTable.Put("count", "1");
                for (int i = 0; i < rows.Length; i++)
                {
                    headerOnlyTransferTable.Put("RowId#", rows[i].GetValue("RowId"));
                }

                handler.ExecuteTransferProcedure(new DeleteRowsCommand(), headerOnlyTransferTable, this);
            }
            else
            {
                throw ExcelMessages.CreateException("ExcecuteOperationException", "The operation [{0}] is not supported.",
                    new object[] { operation });
            }

            // Runs after the write command; a failure here is rethrown with only the root cause
            // message, and LastResultInfo is then not set.
            try
            {
                connection.EnableOverWriting(null);
            }
            catch (Exception e)
            {
                throw new ParseException("", ExceptionHelper.GetRootCauseMessage(e));
            }

            // update 'LastResultInfo' properties
            PropertyDictionary colTable = new PropertyDictionary();
            int colNum = 0;
            colTable.Put("Success", colNum++);
            colTable.Put("ErrorStatusCode", colNum++);
            colTable.Put("ErrorMessage", colNum++);
            colTable.Put("ErrorDescription", colNum++);
            colTable.Put("RowId", colNum++);
            colTable.Put("AffectedRows", colNum++);

            // Collects the RowIds listed in the first received row; update and delete use them to
            // decide each staged row's success.
            MessageList oldRows = new MessageList();
            if (this.rows.Size() > 0)
            {
                JsonNodeBuilder oldRowsTable = (JsonNodeBuilder)this.rows.Get(0);
                int size = oldRowsTable.GetCount("RowId");
                for (int i = 0; i < size; i++)
                {
                    oldRows.Add(oldRowsTable.GetValueAt("RowId", i));
                }
            }

            JsonNodeBuilder lastResult = JsonObjectFactory.Create();
            lastResult.SetTabular(true);
            lastResult.SetColumns(colTable);
            for (int i = 0; i < rows.Length; i++)
            {
                JsonNodeBuilder row = rows[i];

                MessageList singleRow = new MessageList();

                String rowId = row.GetValue("RowId");
                // Appends mark every staged row "true". Update and delete rows use the C# bool
                // text, so staged RowIds 3 and 5 with only 3 returned give "True" for 3 and
                // "False" for 5.
                if (StringHelper.AreEqual(operation, "AppendRow"))
                {
                    singleRow.Add("true");
                }
                else
                {
                    singleRow.Add("" + oldRows.Contains(rowId));
                }

                // The three error fields stay empty, and AffectedRows is always "1" per row.
                singleRow.Add("");

                singleRow.Add("");

                singleRow.Add("");
                singleRow.Add(rowId);
                singleRow.Add("1");
                lastResult.AddRow(singleRow);
            }

            try
            {
                // LastResultInfo is set once, holding one entry for each row.
                connection.SetProperty("LastResultInfo", lastResult);
            }
            catch (Exception e)
            {
                throw new ParseException("", ExceptionHelper.GetRootCauseMessage(e));
            }
        }
    }
}
