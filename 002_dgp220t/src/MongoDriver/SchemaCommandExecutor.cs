namespace MongoDriver
{
    internal sealed class SchemaCommandExecutor : StatementExecutor
    {
        private readonly MemoryResultData emptyData = new MemoryResultData(new EvdeFen.Sql.ColumnInfo[0]);

        protected internal SchemaCommandExecutor(EvdeFen.Sql.IDataConnection connection, MongoSession session, EvdeFen.Sql.SqlStatement statement)
            : base(connection, session, statement, new EvdeFen.Sql.QueryParameterCollection())
        {
        }

        protected internal override EvdeFen.Sql.IResultSet ExecuteQuery()
        {
            Builder = new SchemaCommandBuilder(Connection, Settings);
            Builder.CreateParameterize(Statement);
            MongoCommand command = new MongoCommand(SchemaName, WireProtocol.CommandCollection, Settings.QueryOptions);
            command.Iterations = -1;
            command.Sql = Builder.GetSql();
            command.Params = Builder.GetParams();

            ResponseReader responseReader = new FieldResponseReader(Settings, FieldPath.Of("ok,n", "ok,n"));
            CommandReader reader = new CommandReader(Session, command, responseReader);
            reader.Next();
            reader.Close();

            EvdeFen.Sql.IResultSet result = new MemoryResultSet(emptyData);
            return result;
        }
    }
}
