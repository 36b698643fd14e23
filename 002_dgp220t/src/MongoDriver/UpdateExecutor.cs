namespace MongoDriver
{
    internal sealed class UpdateExecutor : StatementExecutor
    {
        private readonly ConnectionUtil resultUtil;
        private readonly MemoryResultData emptyData = new MemoryResultData(new EvdeFen.Sql.ColumnInfo[0]);

        protected internal UpdateExecutor(EvdeFen.Sql.IDataConnection connection, MongoSession session, EvdeFen.Sql.SqlStatement statement)
            : base(connection, session, statement, new EvdeFen.Sql.QueryParameterCollection())
        {
            resultUtil = ((MongoConnection)Connection).Util();
        }

        protected internal override EvdeFen.Sql.IResultSet ExecuteQuery()
        {
            resultUtil.startTimer("LastResultInfo");
            EvdeFen.Sql.SqlUpdateStatement updateStatement = (EvdeFen.Sql.SqlUpdateStatement)Statement;
            PropertyBag[] columnInfos = resultUtil.GetColumnInfos(updateStatement.GetSelect().GetTableName());

            Builder = new UpdateBuilder(Connection, Settings, columnInfos);
            Builder.CreateParameterize(Statement);
            MongoCommand command = new MongoCommand(SchemaName, WireProtocol.CommandCollection, Settings.QueryOptions);
            command.Iterations = -1;
            command.Sql = Builder.GetSql();
            command.Params = Builder.GetParams();

            ResponseReader responseReader = new FieldResponseReader(Settings, FieldPath.Of("ok,n", "ok,n"));

            CommandReader reader = new CommandReader(Session, command, responseReader);
            reader.Next();
            reader.Close();

            LastResultHelper.SetLastResultInfo(resultUtil, columnInfos, new ItemList<PropertyBag>());

            EvdeFen.Sql.IResultSet result = new MemoryResultSet(emptyData);
            return result;
        }
    }
}
