/*
 * Reads every document of one collection; its base UNm instead limits and offsets the query. Ky
 * builds a select over the chosen columns, sends it and parses the first batch from
 * cursor.firstBatch. It keeps sending follow-up requests with the returned cursor id until the id
 * is 0 or a reply has no cursor.nextBatch. All batches are gathered into one list, which the
 * inherited MoveNext walks.
 */
using System.Data.CData.MongoDB;
using SqlColumn = EvdeFen.Sql.SqlColumn;
using SqlSelectStatement = EvdeFen.Sql.SqlSelectStatement;
using SqlTable = EvdeFen.Sql.SqlTable;
namespace dgp220t
{
	internal sealed class UNJ : dgp220t.UNm
	{
		public UNJ( ServerConnection connection, string database, string collection ) : base(connection, database, collection)
		{
		}

		public UNJ( ServerConnection connection, string database, string collection, EvdeFen.Sql.SqlCollection<SqlColumn> columns ) : base(connection, database, collection, columns)
		{
		}

		protected internal override ItemList<BsonNode> Ky()
		{
			int requestId = J.d();
			// The statement carries only the columns v and the collection, with no limit or
			// offset.
			SqlSelectStatement statement = new SqlSelectStatement(null);
			statement.SetColumns(v);
			statement.SetTable(new SqlTable(crj));
			CommandBuilder writer = new dgp220t.ezV(null, this.b);
			writer.Dt(statement);
			byte[] request;
			// This is true only for servers before 5.3: 5.2 takes the eight-argument P, while 5.3
			// and later take R.
			if (this.b.ServerVersion.Major <= 5 && (this.b.ServerVersion.Major != 5 || this.b.ServerVersion.Minor < 3))
			{
				request = dgp220t.WireMessageBuilder.P(requestId, E, WireMessageBuilder.cpr, writer.Di(), writer.DN(), 0, -1, this.b.y);
			}
			else
			{
				request = dgp220t.WireMessageBuilder.R(requestId, writer.Di());
			}
			// The receiver is registered with K under requestId before J.X sends the request, and
			// K.R gets the reply's value once the reply has been parsed.
			ReplyReceiver response = ReplyReceiver.X(1, J);
			K.s(requestId, response);
			J.X(request);
			if (J.Y().WireVersion >= 3)
			{
				J.i(requestId, E, crj, this.b.y, 0, -1);
			}
			ItemList<BsonNode> documents = new ItemList<BsonNode>();
			ReplyHeader reply = ReplyHeader.e(response, requestId);
			BsonTreeReader parser = new BsonTreeReader(null);
			U(response, parser);
			K.R(reply.U().m());
			// Both paths are looked up in the parser's first document, index 0.
			BsonNode firstBatch = FieldPathReader.f(parser.Di().lb(0), dgp220t.UNm.o);
			BsonNode cursorId = FieldPathReader.f(parser.Di().lb(0), dgp220t.UNm.W);
			// Without a firstBatch, no follow-up request is sent and the list comes back empty.
			if (null != firstBatch)
			{
				dgp220t.UNm.L(firstBatch);
				if (firstBatch.ChildCount() > 0)
				{
					documents.R(firstBatch.Children());
				}
				if (J.Y().WireVersion >= 3)
				{
					J.Ec(reply.U().g(), reply.U().m(), StringUtil.wR(string.Concat(cursorId.Value), 0L), firstBatch.ChildCount());
				}
				while (true)
				{
					// The id value is turned to text and parsed by StringUtil.wR with 0L as the
					// default; an id of 0 ends the loop.
					long cursor = StringUtil.wR(string.Concat(cursorId.Value), 0L);
					if (0L == cursor)
					{
						break;
					}
					// Each follow-up gets a fresh request id, a fresh receiver and a new
					// BsonTreeReader, so the lookups below see only this reply.
					requestId = J.d();
					if (this.b.ServerVersion.Major <= 5 && (this.b.ServerVersion.Major != 5 || this.b.ServerVersion.Minor < 3))
					{
						request = dgp220t.WireMessageBuilder.P(requestId, E, crj, cursor, this.b.y, this.b.BatchSize);
					}
					else
					{
						request = dgp220t.WireMessageBuilder.f(requestId, E, crj, cursor, this.b.y, this.b.BatchSize);
					}
					response = ReplyReceiver.X(1, J);
					K.s(requestId, response);
					J.X(request);
					if (J.Y().WireVersion >= 3)
					{
						J.a(requestId, E, crj, cursor, 0);
					}
					reply = ReplyHeader.e(response, requestId);
					parser = new BsonTreeReader(null);
					U(response, parser);
					K.R(reply.U().m());
					BsonNode nextBatch = FieldPathReader.f(parser.Di().lb(0), dgp220t.UNm.R);
					// cursorId is replaced with this reply's id, so the next pass either sends
					// that id or stops at 0.
					cursorId = FieldPathReader.f(parser.Di().lb(0), dgp220t.UNm.W);
					if (null == nextBatch)
					{
						break;
					}
					dgp220t.UNm.L(nextBatch);
					if (nextBatch.ChildCount() > 0)
					{
						documents.R(nextBatch.Children());
					}
					if (J.Y().WireVersion >= 3)
					{
						J.Ec(reply.U().g(), reply.U().m(), StringUtil.wR(string.Concat(cursorId.Value), 0L), nextBatch.ChildCount());
					}
				}
			}
			return documents;
		}
	}
}
