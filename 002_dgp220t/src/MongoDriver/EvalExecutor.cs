using System;

namespace MongoDriver
{
    internal sealed class EvalExecutor : StatementExecutor
    {
        protected internal EvalExecutor(EvdeFen.Sql.IDataConnection connection, MongoSession session, EvdeFen.Sql.SqlStatement statement, EvdeFen.Sql.QueryParameterCollection parameters)
            : base(connection, session, statement, parameters)
        {
        }

        protected internal override EvdeFen.Sql.IResultSet ExecuteQuery()
        {
            Builder = new EvalBuilder(Connection, Settings);
            Builder.CreateParameterize(Statement);
            EvalCursor cursor = new EvalCursor(Session, Builder, SchemaName);

            ColumnReader columnReader = new CollectionColumnReader(Session, Connection.GetCatalogName());
            columnReader.SetCursor(cursor);
            EvdeFen.Sql.ColumnInfo[] columns = columnReader.GetColumns(SchemaName, "EVAL");
            PropertyBag row = PropertyBagFactory.Create();
            BsonValue document = cursor.GetValues().Get(0);
            object[] values = new object[columns.Length];
            for (int index = 0; index < columns.Length; index++)
            {
                EvdeFen.Sql.ColumnInfo column = columns[index];
                FieldPath path = FieldPath.Create(column.GetColumnName(), column.GetColumnName(), ",", Settings.MapFieldDelimiter[0]);
                path.Index = index;

                BsonHelper.FillValue(values, document, path, Settings.FormatDatetime, Settings.FormatDate, Settings.FormatTime);

                string name = Utils.CamelToLower(column.GetColumnName());
                row.SetValue(name, (string)values[index]);
            }

            MemoryResultData data = new MemoryResultData(columns);
            data.Rows.Add(row);
            EvdeFen.Sql.IResultSet result = new MemoryResultSet(data);
            return result;
        }

        internal sealed class EvalCursor : IValueCursor
        {
            private readonly MongoSession session;

            private readonly RequestTracker requestTracker;
            private readonly QueryBuilder builder;
            private readonly string databaseName;

            private ValueIterator iterator;
            private ItemList<BsonValue> values;

            private readonly byte[] buffer = new byte[4096];

            public EvalCursor(MongoSession session, QueryBuilder builder, string databaseName)
            {
                this.session = session;
                requestTracker = session.GetRequestTracker();
                this.builder = builder;
                this.databaseName = databaseName;
            }

            public ItemList<BsonValue> GetValues()
            {
                if (null != values)
                {
                    return values;
                }
                
                int requestId = session.NextRequestId();
                ReplyWaiter waiter = ReplyWaiter.Create(1, session);
                requestTracker.Register(requestId, waiter);
                byte[] message = WireProtocol.BuildQuery(requestId, databaseName, WireProtocol.CommandCollection, builder.GetSql(), builder.GetParams(), 0, -1, false);
                session.Send(message);

                if (session.GetServerInfo().MaxWireVersion >= 3)
                {
                    session.LogQuery(requestId, databaseName, WireProtocol.CommandCollection, false, 0, -1);
                }

                // read response.
                ReplyHeader header = ReplyHeader.Read(waiter, requestId);
                DocumentCollector collector = new DocumentCollector(null);
                ReplyReader.ReadDocuments(waiter, collector, buffer);
                ReplyReader.Complete(collector);
                requestTracker.Unregister(header.GetMessageHeader().GetResponseTo());

                // check eval result
                BsonValue reply = collector.GetDocuments().Get(0);
                BsonValue ok = BsonHelper.GetValue(reply, FieldPath.Of("ok", "ok"));
                if (double.Parse("" + ok.Value) == 0)
                {
                    BsonValue errorMessage = BsonHelper.GetValue(reply, FieldPath.Of("errmsg", "errmsg"));
                    throw new MongoException("EvalSimpleRS", "" + errorMessage.Value);
                }

                BsonValue returnValue = BsonHelper.GetValue(reply, FieldPath.Of("retval", "retval"));
                if (returnValue.Type == BsonType.Document)
                {
                    returnValue.Parent = null;
                }
                else
                {
                    BsonValue wrapper = new BsonValue();
                    wrapper.Type = BsonType.Document;
                    wrapper.CloneFrom(returnValue);
                    returnValue = wrapper;
                }

                values = new ItemList<BsonValue>();
                values.Add(returnValue);

                if (session.GetServerInfo().MaxWireVersion >= 3)
                {
                    session.LogReply(header.GetMessageHeader().GetRequestId(), header.GetMessageHeader().GetResponseTo(), header.GetFlags(), header.GetDocumentCount());
                }

                return values;
            }

            public bool MoveNext()
            {
                if (null == iterator)
                {
                    iterator = new ValueIterator(GetValues());
                }

                return iterator.MoveNext();
            }

            public BsonValue GetValue()
            {
                return iterator.Current();
            }
        }
    }
}
