namespace MongoDriver
{
    internal sealed class CountedDeleteExecutor : StatementExecutor
    {
        private readonly MemoryResultData emptyData = new MemoryResultData(new EvdeFen.Sql.ColumnInfo[0]);

        protected internal CountedDeleteExecutor(EvdeFen.Sql.IDataConnection connection, MongoSession session, EvdeFen.Sql.SqlStatement statement, EvdeFen.Sql.QueryParameterCollection parameters)
            : base(connection, session, statement, parameters)
        {
        }

        protected internal override EvdeFen.Sql.IResultSet ExecuteQuery()
        {
            Builder = new DeleteBuilder(Connection, Settings, new PropertyBag[0]);
            Builder.CreateParameterize(Statement);
            MongoCommand command = new MongoCommand(SchemaName, WireProtocol.CommandCollection, Settings.QueryOptions);
            command.Iterations = -1;
            command.Sql = Builder.GetSql();
            command.Params = Builder.GetParams();

            ResponseReader responseReader = new FieldResponseReader(Settings, FieldPath.Of("ok,n", "ok,n"));

            CommandReader reader = new CommandReader(Session, command, responseReader);
            if (reader.Next())
            {
                for (int count = (int)reader.GetFieldValue(1); count > 0; count--)
                {
                    // For Delete
                    emptyData.Rows.Add(PropertyBagFactory.Create());
                }
            }

            reader.Close();
            
            EvdeFen.Sql.IResultSet result = new MemoryResultSet(emptyData);
            return result;
        }
    }
}
