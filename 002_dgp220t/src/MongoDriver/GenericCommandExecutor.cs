namespace MongoDriver
{
    internal sealed class GenericCommandExecutor : StatementExecutor
    {
        protected internal GenericCommandExecutor(EvdeFen.Sql.IDataConnection connection, MongoSession session, EvdeFen.Sql.SqlStatement statement, EvdeFen.Sql.QueryParameterCollection parameters)
            : base(connection, session, statement, parameters)
        {
        }

        protected internal override EvdeFen.Sql.IResultSet ExecuteQuery()
        {
            Builder = new GenericCommandBuilder(Connection, Settings);
            Builder.CreateParameterize(Statement);
            MongoCommand command = new MongoCommand(SchemaName, WireProtocol.CommandCollection, Settings.QueryOptions);
            command.Iterations = -1;
            command.Sql = Builder.GetSql();
            command.Params = Builder.GetParams();

            ResponseReader responseReader = new FieldResponseReader(Settings, FieldPath.Of("ok,n", "ok,n"));
            CommandReader reader = new CommandReader(Session, command, responseReader);

            reader.Next();
            reader.Close();

            // Return Empty RSD
            MemoryResultData emptyData = new MemoryResultData(new EvdeFen.Sql.ColumnInfo[0]);
            EvdeFen.Sql.IResultSet result = new MemoryResultSet(emptyData);

            return result;
        }
    }
}
