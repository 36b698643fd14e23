/*
 * Supplies documents for schema reading from one collection. It queries SampleSize documents
 * starting at an offset from UkS.R, then follows the server cursor until the cursor is exhausted.
 * The first MoveNext call runs the whole fetch through Ky and wraps the gathered list in a
 * DocumentIterator; later calls only advance that iterator, and Current reads it. U pumps a reply
 * into a BsonTreeReader chunk by chunk through the buffer M. L sets o to null on a batch, its
 * documents and their fields. The static paths locate cursor.firstBatch, cursor.nextBatch and
 * cursor.id in each reply.
 */
using System;
using System.Data.CData.MongoDB;
using SqlColumn = EvdeFen.Sql.SqlColumn;
using SqlSelectStatement = EvdeFen.Sql.SqlSelectStatement;
using SqlTable = EvdeFen.Sql.SqlTable;
using SqlValue = EvdeFen.Sql.SqlValue;
using SqlValueExpression = EvdeFen.Sql.SqlValueExpression;
using SqlValueType = EvdeFen.Sql.SqlValueType;
namespace dgp220t
{
	internal class UNm : dgp220t.IDocumentSource
	{
		/// <summary>
		/// J, E, crj and v come straight from the constructor, while b and K are taken once from
		/// the connection.
		/// </summary>
		protected internal readonly ServerConnection J;

		protected internal readonly string E;

		protected internal readonly string crj;

		protected internal readonly EngineSettings b;

		protected internal readonly ReplyDispatcher K;

		protected internal readonly EvdeFen.Sql.SqlCollection<SqlColumn> v;

		private DocumentIterator batches;

		/// <summary>
		/// Without a column list, an empty SqlCollection is used.
		/// </summary>
		public UNm(ServerConnection connection, string database, string collection) : this(connection, database, collection, new EvdeFen.Sql.SqlCollection<SqlColumn>())
		{
		}

		/// <summary>
		/// Each instance has one 4096-byte buffer, which U reuses for every chunk it reads.
		/// </summary>
		protected internal readonly byte[] M = new byte[4096];

		public UNm(ServerConnection connection, string database, string collection, EvdeFen.Sql.SqlCollection<SqlColumn> columns)
		{
			J = connection;
			E = database;
			v = columns;
			crj = collection;
			this.b = connection.Y();
			K = connection.W();
		}

		protected internal virtual ItemList<BsonNode> Ky()
		{
			int offset = dgp220t.UkS.R(J, this.b, E, crj);
			int requestId = J.d();
			SqlSelectStatement statement = new SqlSelectStatement(null);
			statement.SetColumns(v);
			statement.SetTable(new SqlTable(null, E, crj));
			// The limit is SampleSize and the offset comes from UkS.R, both written as number
			// text; SampleSize 100 and offset 250 give LIMIT 100 and OFFSET 250.
			statement.SetLimitExpr(new SqlValueExpression(new SqlValue(SqlValueType.NUMBER, string.Concat(this.b.SampleSize))));
			statement.SetOffsetExpr(new SqlValueExpression(new SqlValue(SqlValueType.NUMBER, string.Concat(offset))));
			ezV writer = new ezV(null, this.b);
			writer.Dt(statement);
			byte[] request = null;
			// This is true only before 5.3: 5.2 uses P, while 5.3 and 6.0 use R.
			if (this.b.ServerVersion.Major <= 5 && (this.b.ServerVersion.Major != 5 || this.b.ServerVersion.Minor < 3))
			{
				request = dgp220t.WireMessageBuilder.P(requestId, E, WireMessageBuilder.cpr, writer.Di(), writer.DN(), 0, -1, this.b.y);
			}
			else
			{
				request = dgp220t.WireMessageBuilder.R(requestId, writer.Di());
			}
			// The receiver is registered with K under requestId before J.X sends the request.
			ReplyReceiver response = ReplyReceiver.X(1, J);
			K.s(requestId, response);
			J.X(request);
			if (J.Y().WireVersion >= 3)
			{
				J.i(requestId, E, crj, this.b.y, 0, -1);
			}
			ReplyHeader reply = ReplyHeader.e(response, requestId);
			BsonTreeReader parser = new BsonTreeReader(null);
			U(response, parser);
			K.R(reply.U().m());
			BsonNode firstBatch = FieldPathReader.f(parser.Di().lb(0), o);
			BsonNode cursorId = FieldPathReader.f(parser.Di().lb(0), W);
			ItemList<BsonNode> documents = new ItemList<BsonNode>();
			// A missing firstBatch leaves the list empty, but the cursor loop below still runs on
			// cursorId.
			if (firstBatch != null)
			{
				L(firstBatch);
				documents.R(firstBatch.Children());
			}
			// Here J.Ec gets the reply's own DZ() and Dq(), while follow-up batches pass the
			// parsed cursor id and the batch's child count.
			if (J.Y().WireVersion >= 3)
			{
				J.Ec(reply.U().g(), reply.U().m(), reply.DZ(), reply.Dq());
			}
			while (true)
			{
				// The loop ends when the parsed id is 0 or a reply lacks cursor.nextBatch.
				long cursor = StringUtil.wR(string.Concat(cursorId.Value), 0L);
				if (0L == cursor)
				{
					break;
				}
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
				// A new parser per reply keeps index 0 pointing at this reply's document.
				parser = new BsonTreeReader(null);
				U(response, parser);
				K.R(reply.U().m());
				BsonNode nextBatch = FieldPathReader.f(parser.Di().lb(0), R);
				cursorId = FieldPathReader.f(parser.Di().lb(0), W);
				if (nextBatch == null)
				{
					break;
				}
				L(nextBatch);
				if (nextBatch.ChildCount() > 0)
				{
					documents.R(nextBatch.Children());
				}
				if (J.Y().WireVersion >= 3)
				{
					J.Ec(reply.U().g(), reply.U().m(), StringUtil.wR(string.Concat(cursorId.Value), 0L), nextBatch.ChildCount());
				}
			}
			return documents;
		}

		/// <summary>
		/// Only three levels are touched: the batch, each of its documents and each direct field of
		/// those documents. Deeper nodes keep their o, and a null batch is ignored.
		/// </summary>
		protected internal static void L( BsonNode batch )
		{
			if (null == batch)
			{
				return;
			}
			batch.o = null;
			for (int i = 0; i < batch.ChildCount(); i++)
			{
				BsonNode document = batch.R(i);
				document.o = null;
				for (int k = 0; k < document.ChildCount(); k++)
				{
					BsonNode field = document.R(k);
					field.o = null;
				}
			}
		}

		public bool MoveNext()
		{
			// Only the first call runs Ky, which fetches everything at once. Current must not be
			// called before MoveNext, because batches is created here.
			if (null == batches)
			{
				batches = new DocumentIterator(Ky());
			}
			return batches.p();
		}

		public BsonNode Current()
		{
			return batches.Current();
		}

		protected internal void U( ReplyReceiver stream, BsonTreeReader parser )
		{
			// DG reads into M: a positive count goes to the parser, 0 reads again, and -1 ends the
			// loop. A parser exception is rethrown as xL tagged "feedData2Parser".
			while (true)
			{
				int count = stream.DG(M);
				if (count > 0)
				{
					try
					{
						parser.B(M, 0, count);
						continue;
					}
					catch (System.Exception ex)
					{
						throw new xL("feedData2Parser", StringUtil.dY(ex));
					}
				}
				if (-1 == count)
				{
					break;
				}
			}
		}

		protected internal static readonly FieldPathNode o = FieldPathNode.g("cursor.firstBatch", "cursor.firstBatch");

		protected internal static readonly FieldPathNode R = FieldPathNode.g("cursor.nextBatch", "cursor.nextBatch");

		protected internal static readonly FieldPathNode W = FieldPathNode.g("cursor.id", "cursor.id");
	}
}
