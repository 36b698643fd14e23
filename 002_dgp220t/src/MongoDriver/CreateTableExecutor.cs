namespace MongoDriver
{
    internal sealed class CreateTableExecutor : StatementExecutor
    {

        private static readonly EvdeFen.Sql.IResultSet EmptyResult = new EmptyResultSet();
        private static readonly EvdeFen.Sql.ColumnInfo IdColumn = new EvdeFen.Sql.ColumnInfo("_id", "_id", 16, 24);

        public CreateTableExecutor(EvdeFen.Sql.IDataConnection connection, MongoSession session, EvdeFen.Sql.SqlStatement statement)
            : base(connection, session, statement, new EvdeFen.Sql.QueryParameterCollection())
        {
        }

        protected internal override EvdeFen.Sql.IResultSet ExecuteQuery()
        {
            EvdeFen.Sql.SqlCreateTableStatement createStatement = (EvdeFen.Sql.SqlCreateTableStatement)Statement;

            // Check if the table exists already to avoid unnecessary commands
            EvdeFen.Sql.TableInfo existingTable = null;
            try
            {
                existingTable = TableInfoLookup.GetTableInfo(Connection, null, SchemaName, Table.GetName(), false, false);
            }
            catch (MongoException)
            {
            }

            if (existingTable != null)
            {
                // The table already exists
                if (createStatement.GetCreateIfNotExists())
                {
                    // ignore if exists
                    return EmptyResult;
                }

                // throw an exception
                throw Errors.Create(null, "The table [{0}] already exists.", existingTable.GetTableName());
            }

            Builder = new CreateCollectionBuilder(Connection, Settings, new PropertyBag[0], new TextBuffer());

            // Create the table with the columns
            EvdeFen.Sql.SqlInsertStatement insertStatement = new EvdeFen.Sql.SqlInsertStatement(null);

            EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> columns = new EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>();
            foreach (EvdeFen.Sql.SqlColumnDefinition definition in createStatement.GetColumnDefinitions())
            {
                // use api:null to tell the driver to create a placeholder
                EvdeFen.Sql.SqlColumn column = new EvdeFen.Sql.SqlGeneralColumn(
                    definition.ColumnName,
                    new EvdeFen.Sql.SqlValueExpression(
                        EvdeFen.Sql.SqlValue.GetNullValueInstance()
                    )
                );
                columns.Add(column);
            }
            insertStatement.SetColumns(columns);
            insertStatement.SetTable(Table);

            Builder.CreateParameterize(insertStatement);

            MongoCommand command = new MongoCommand(SchemaName, WireProtocol.CommandCollection, Settings.QueryOptions);
            command.Iterations = -1;
            command.Sql = Builder.GetSql();
            command.Params = Builder.GetParams();

            ResponseReader responseReader = new FieldResponseReader(Settings, FieldPath.Of("ok,n", "ok,n"));
            CommandReader insertReader = new CommandReader(Session, command, responseReader);
            insertReader.Next();
            insertReader.Close();

            // Remove the placeholder object
            Builder = new DeleteBuilder(Connection, Settings, new PropertyBag[0]);

            EvdeFen.Sql.SqlDeleteStatement deleteStatement = new EvdeFen.Sql.SqlDeleteStatement(null);
            deleteStatement.SetTable(Table);
            Builder.CreateParameterize(deleteStatement);

            command.Sql = Builder.GetSql();
            command.Params = Builder.GetParams();
            CommandReader deleteReader = new CommandReader(Session, command, responseReader);
            deleteReader.Next();
            deleteReader.Close();

            return EmptyResult;
        }
    }
}
