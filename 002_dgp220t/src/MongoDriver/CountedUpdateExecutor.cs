namespace MongoDriver
{
    internal sealed class CountedUpdateExecutor : StatementExecutor
    {
        private readonly MemoryResultData emptyData = new MemoryResultData(new EvdeFen.Sql.ColumnInfo[0]);

        protected internal CountedUpdateExecutor(EvdeFen.Sql.IDataConnection connection, MongoSession session, EvdeFen.Sql.SqlStatement statement, EvdeFen.Sql.QueryParameterCollection parameters)
            : base(connection, session, statement, parameters)
        {
        }

        protected internal override EvdeFen.Sql.IResultSet ExecuteQuery()
        {
            Builder = new UpdateBuilder(Connection, Settings, new PropertyBag[0]);
            Builder.CreateParameterize(Statement);

            MongoCommand command = new MongoCommand(SchemaName, WireProtocol.CommandCollection, Settings.QueryOptions);
            command.Iterations = -1;
            command.Sql = Builder.GetSql();
            command.Params = Builder.GetParams();

            ResponseReader responseReader = new FieldResponseReader(Settings, FieldPath.Of("ok,n", "ok,n"));

            CommandReader reader = new CommandReader(Session, command, responseReader);
            reader.Next();
            int ok = 0;
            if (reader.GetFieldValue(0) is int)
            {
                ok = (int)reader.GetFieldValue(0);
            }
            else
            {
                double okValue = (double)reader.GetFieldValue(0);
                if (okValue == 0)
                {
                    ok = 0;
                } else
                {
                    ok = 1;
                }
            }

            int affected = (int)reader.GetFieldValue(1);

            if (1 == ok)
            {
                for (int index = 0; index < affected; index++)
                {
                    emptyData.Rows.Add(PropertyBagFactory.Create());
                }
            }

            reader.Close();

            EvdeFen.Sql.IResultSet result = new MemoryResultSet(emptyData);
            return result;
        }
    }
}
