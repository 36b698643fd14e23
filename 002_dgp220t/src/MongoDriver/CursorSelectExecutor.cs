using System;

namespace MongoDriver
{
    internal sealed class CursorSelectExecutor : StatementExecutor
    {
        public CursorSelectExecutor(EvdeFen.Sql.IDataConnection connection, MongoSession session, EvdeFen.Sql.SqlStatement statement, EvdeFen.Sql.QueryParameterCollection parameters)
            : base(connection, session, statement, parameters)
        {
        }

        protected internal override EvdeFen.Sql.IResultSet ExecuteQuery()
        {
            Builder = new FindBuilder(Connection, Settings);
            Builder.CreateParameterize(Statement);

            Command = new MongoCommand(SchemaName, Statement.GetTableName(), Settings.QueryOptions);
            Command.Sql = Builder.GetSql();
            Command.Params = Builder.GetParams();
            Command.Iterations = -1;

            MetadataReader = new CursorColumnReader(Connection, Session, Connection.GetCatalogName());
            EvdeFen.Sql.ColumnInfo[] resultColumns = MetadataReader.GetSelectColumns(SchemaName, Statement);

            // RSD header infomations
            FieldPath[] headerFields = FieldPath.ListOf("ok, code, errmsg, cursor.id", "ok, code, errmsg, cursor.id");
            FieldPath firstBatchPath = FieldPath.Of("cursor.firstBatch", "cursor.firstBatch");
            FieldPath nextBatchPath = FieldPath.Of("cursor.nextBatch", "cursor.nextBatch");

            FieldPath[] columnPaths = new FieldPath[Statement.GetColumns().Size()];
            for (int index = 0; index < Statement.GetColumns().Size(); index++)
            {
                EvdeFen.Sql.SqlColumn column = Statement.GetColumns().Get(index);
                FieldPath path = FieldPath.Create(column.GetColumnName(), column.GetAlias(), ",", Settings.MapFieldDelimiter[0]);
                path.Index = index + headerFields.Length;
                columnPaths[index] = path;
            }

            ResponseReader firstBatchReader = new BatchResponseReader(Settings, firstBatchPath, columnPaths, headerFields);
            ResponseReader nextBatchReader = new BatchResponseReader(Settings, nextBatchPath, columnPaths, headerFields);

            // Create a cursor and construct a RSD object with records in the cursor.
            EvdeFen.Sql.IResultSet result = new CursorResultSet(resultColumns, new BatchCursor(Session, Command, firstBatchReader, nextBatchReader, headerFields.Length - 1), headerFields.Length, Settings);
            return result;
        }
    }
}
