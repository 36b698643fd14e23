/*
 * Runs a read for a select statement. It passes the connection's RowId, an empty query and column
 * lists built from the table metadata. For aggregated files it repeats the read once per "file"
 * entry with CurrentFileIndex set, and a file whose read throws is logged and skipped. Otherwise
 * one read runs. ReceiveRow shares fileToken with that loop: a row carrying AggregateFilesToken
 * only stores it for the next file's read, and every other row goes to ProcessResult.
 */
using System;
using EvdeFen.Sql;

namespace SharePointConnector
{
    internal class SelectCommand2 : ExcelCommandBase, ICommand, IConnectionCommand
    {
        /// <summary>
        /// Starts empty, so the first aggregated read sends an empty token; ReceiveRow replaces it
        /// whenever a token row arrives.
        /// </summary>
        private string fileToken = "";

        public void Execute(ConnectionContext handler)
        {
            Initialize(handler);

            CopyRowId(Properties);
            Properties.Put("query", "");
            CommandFactory factory = Selector.SelectCommand();

            // May throw for an unsupported formula column before any read starts.
            BuildColumnProperties(Properties);
            if (AttributeMatcher.ToBoolean(Properties.GetValue("AggregateFiles"), false))
            {
                // j fixes the number of files once, before the first iteration.
                for (int i = 0, j = Properties
                    .GetCount("file"); i < j; i++)
                {
                    Properties.Put("CurrentFileIndex", "" + i);

                    // Sends the token stored by ReceiveRow during the previous file's read.
                    Properties.Put("AggregateFilesToken", this.fileToken);

                    try
                    {
                        // retrieve data from one file
                        handler.ExecuteTransferProcedure(factory.CreateReadCommand(),
                        Properties, this);
                        handler.GetProp("");
                    }
                    catch (Exception)
                    {
                        if (Logger != null)
                        {
                            Logger.Log(2, "Select ",
                                AttributeMatcher.Format("Warning info: the Sheet [{0}] on the file [{1}] was not found or different with the metadata file [{2}]",
                                new string[] {Properties
                                    .GetValue("sheet"), Properties
                                    .GetValueAt("file", i), Properties
                                    .GetValue("MetadataFile")}));
                        }
                    }
                }
            }
            else
            {
                handler.ExecuteTransferProcedure(factory.CreateReadCommand(), Properties, this);
            }
        }

        public String GetTag()
        {
            return "";
        }

        /// <summary>
        /// Token rows are consumed here and produce no result row.
        /// </summary>
        public void ReceiveRow(JsonNodeBuilder va)
        {
            // AggregateFilesToken
            String aggregateFilesToken = va.GetValue("AggregateFilesToken");
            if (!AttributeMatcher.IsNullOrEmpty(aggregateFilesToken))
            {
                this.fileToken = aggregateFilesToken;
                return;
            }

            this.Context.ProcessResult();
        }

        /// <summary>
        /// Puts RowId into the transfer table when the connection properties contain it; all other
        /// properties are ignored.
        /// </summary>
        private void CopyRowId(JsonNodeBuilder transferTable)
        {
            JsonNodeBuilder connectionTable = this.Context.ConnProps();
            String[] propNames = connectionTable.GetNames();

            for (int i = 0; i < propNames.Length; i++)
            {
                if (AttributeMatcher.AreEqual(propNames[i], "RowId"))
                {
                    transferTable.Put("RowId",
                        connectionTable.GetValue(propNames[i]));
                }
            }
        }

        /// <summary>
        /// Builds the column description for the read. It lists semicolon-separated internal names
        /// and type names for every metadata column except the one whose internal name is RowId.
        /// For RTF(column) formulas it also lists the internal names and aliases. Nothing is added
        /// when neither Table nor TableName is set.
        /// </summary>
        private void BuildColumnProperties(JsonNodeBuilder wTable)
        {
            String tableName = this.Context.GetProp("Table");
            if (AttributeMatcher.IsNullOrEmpty(tableName))
            {
                tableName = this.Context.GetProp("TableName");
            }

            if (AttributeMatcher.IsNullOrEmpty(tableName))
            {
                return;
            }

            TextBuffer internalNamesSb = new TextBuffer();
            TextBuffer RTFsb = new TextBuffer();
            TextBuffer internalColumnsSb = new TextBuffer();
            TextBuffer columnTypesSb = new TextBuffer();
            var statementSelect = Parser.GetSelect();
            SqlCollection<SqlColumn> columns = statementSelect.GetColumns();
            ColumnInfo[] allColumns = DataTypeConverter.GetColumnInfos(this.Connection, tableName);
            // Separators go only between entries, so internal names RowId, Title and Count give
            // internalcolumns "Title;Count" plus the two matching type names.
            for (int i = 0, size = allColumns.Length; i < size; i++)
            {
                if (AttributeMatcher.AreEqual("RowId",
                    allColumns[i].GetExtraInfo("internalcolumnname")))
                {
                    continue;
                }

                if (internalColumnsSb.Length() != 0)
                {
                    internalColumnsSb.Append(";");
                    columnTypesSb.Append(";");
                }

                internalColumnsSb.Append(allColumns[i].GetExtraInfo("internalcolumnname"));
                columnTypesSb.Append(TicksOffset.GetTypeName(allColumns[i].GetDataType()));
            }

            wTable.Put("internalcolumns", "" + internalColumnsSb);
            wTable.Put("columntypes", "" + columnTypesSb);

            // Plain columns pass through. Every formula column must be RTF with exactly one
            // plain-column argument that has an internal name in the metadata; otherwise the whole
            // read fails.
            for (int i = 0; i < columns.Size(); i++)
            {
                SqlColumn column = columns.Get(i);

                // just handle SqlFormulaColumn
                if (!(column is SqlFormulaColumn))
                {
                    continue;
                }

                SqlFormulaColumn sqlColumn =
                            (SqlFormulaColumn)column;

                // for RTFColumn only
                if (AttributeMatcher.AreEqual(column.GetColumnName(),
                    "RTF"))
                {
                    SqlCollection<SqlExpression> parameters = sqlColumn.GetParameters();
                    if (parameters.Size() == 1 &&
                        parameters.Get(0) is SqlGeneralColumn)
                    {
                        String originColumn = ((SqlGeneralColumn)parameters.Get(0)).GetColumnName();
                        String internalColumn = null;
                        for (int j = 0; j < allColumns.Length; j++)
                        {
                            // Matches by display name with ordinal, case-sensitive string Equals.
                            if (allColumns[j].GetColumnName().Equals(originColumn))
                            {
                                internalColumn = allColumns[j].GetExtraInfo("internalcolumnname");
                                break;
                            }
                        }

                        if (!AttributeMatcher.IsNullOrEmpty(originColumn)
                            && !AttributeMatcher.IsNullOrEmpty(internalColumn))
                        {
                            // Unlike the lists above, each entry here keeps a trailing semicolon,
                            // for example "Body;" and the alias "BodyText;".
                            internalNamesSb.Append(internalColumn)
                                .Append(";");
                            RTFsb.Append(sqlColumn.GetAlias())
                                .Append(";");
                            continue;
                        }
                    }
                }

                throw new ParseException("ExcelException",
                "The '" + sqlColumn.GetColumnName() + "' is not supported.");
            }

            // The RTF keys are written only when at least one RTF column was found; the two lists
            // line up by position.
            if (internalNamesSb.Length() > 0)
            {
                wTable.Put("RTFColumns", "" + internalNamesSb);

                // for original name to map.
                wTable.Put("RTFMappingColumns", "" + RTFsb);
            }
        }
    }
}
