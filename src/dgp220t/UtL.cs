/*
 * Runs a query and reads all its results as one continuous row cursor, fetching further batches on
 * demand. The constructor sends the query and parses the first reply with one parser factory, and
 * later batches use a second factory. In both cases, the cursor id comes from a chosen column of
 * the first row, and an empty batch sets it to 0, which ends iteration. DP moves through the
 * buffered rows. When they run out and the cursor id is nonzero, DP replaces them with the next
 * batch via FetchMore.
 */
using System.Security;
using EvdeFen.Sql;

namespace dgp220t
{
	internal sealed class UtL : Utb, IReplyCursor
	{
		private readonly ServerConnection connection;

		private readonly QueryRequest query;

		private readonly ReplyDispatcher pendingReplies;

		private readonly ReplyParserFactory firstBatchParserFactory;

		private readonly ReplyParserFactory nextBatchParserFactory;

		private readonly int cursorIdColumn;

		private readonly string collectionName;

		private long cursorId;

		private int rowIndex;

		private IRowTable rows;

		public UtL(ServerConnection connection, QueryRequest query, ReplyParserFactory firstBatchParserFactory, ReplyParserFactory nextBatchParserFactory, int cursorIdColumn) : this(connection, query, query.x, firstBatchParserFactory, nextBatchParserFactory, cursorIdColumn)
		{
		}

		public UtL(ServerConnection connection, QueryRequest query, string collectionName, ReplyParserFactory firstBatchParserFactory, ReplyParserFactory nextBatchParserFactory, int cursorIdColumn) : base(connection.Y())
		{
			this.collectionName = collectionName;
			this.cursorIdColumn = cursorIdColumn;
			// Stays -1 until the first reply is parsed; after that, 0 means there are no more
			// batches.
			this.cursorId = -1L;
			this.rowIndex = -1;
			this.rows = null;
			this.connection = connection;
			this.firstBatchParserFactory = firstBatchParserFactory;
			this.nextBatchParserFactory = nextBatchParserFactory;
			this.query = query;
			this.pendingReplies = connection.W();
			this.SendQuery(query);
		}

		private void SendQuery(QueryRequest request)
		{
			int requestId = this.connection.d();
			byte[] message = null;
			// Picks the message form by server version: a major version below 5, or 5.0 to 5.2,
			// uses WireMessageBuilder.P, while 5.3 and later use g. For example, 5.2 takes P, and
			// 5.3 and 6.0 take g.
			if (this.connection.Y().ServerVersion.Major <= 5 && (this.connection.Y().ServerVersion.Major != 5 || this.connection.Y().ServerVersion.Minor < 3))
			{
				message = WireMessageBuilder.P(requestId, this.query.o, WireMessageBuilder.cpr, request.U, request.Q, request.l, request.j, request.R);
			}
			else
			{
				message = WireMessageBuilder.g(requestId, request);
			}
			ReplyReceiver reply = ReplyReceiver.X(request.f, this.connection);
			this.pendingReplies.s(requestId, reply);
			this.connection.X(message);
			if (this.connection.Y().WireVersion >= 3)
			{
				this.connection.i(requestId, this.query.o, this.query.x, request.R, request.l, request.j);
			}
			ReplyHeader header = ReplyHeader.e(reply, requestId);
			// The error check R runs on the reply before the rows parser does.
			this.R(reply, header);
			this.rows = new MemoryRowTable();
			ReplyParser parser = this.firstBatchParserFactory.Dc(this.rows);
			this.hM(reply, parser, header);
			if (this.rows.RowCount() > 0)
			{
				this.cursorId = (long)this.rows.GetRow(0)[this.cursorIdColumn];
			}
			else
			{
				this.cursorId = 0L;
			}
			this.pendingReplies.R(header.U().m());
			if (this.connection.Y().WireVersion >= 3)
			{
				this.connection.Ec(header.U().g(), header.U().m(), this.cursorId, this.rows.RowCount());
			}
		}

		private void FetchMore(long cursor)
		{
			int requestId = this.connection.d();
			byte[] message;
			// Same version split as SendQuery, choosing P or f; the batch size comes from the
			// connection settings.
			if (this.connection.Y().ServerVersion.Major <= 5 && (this.connection.Y().ServerVersion.Major != 5 || this.connection.Y().ServerVersion.Minor < 3))
			{
				message = WireMessageBuilder.P(requestId, this.query.o, this.collectionName, cursor, this.connection.Y().y, this.connection.Y().BatchSize);
			}
			else
			{
				message = WireMessageBuilder.f(requestId, this.query.o, this.collectionName, cursor, this.connection.Y().y, this.connection.Y().BatchSize);
			}
			ReplyReceiver reply = ReplyReceiver.X(this.query.f, this.connection);
			this.pendingReplies.s(requestId, reply);
			this.connection.X(message);
			if (this.connection.Y().WireVersion >= 3)
			{
				this.connection.a(requestId, this.query.o, this.query.x, cursor, 0);
			}
			IRowTable batch = new MemoryRowTable();
			ReplyParser parser = this.nextBatchParserFactory.Dc(batch);
			ReplyHeader header = ReplyHeader.e(reply, requestId);
			this.R(reply, header);
			this.hM(reply, parser, header);
			// The new cursor id is read from the incoming batch before it replaces rows. Resetting
			// the index to -1 makes the next DP start at row 0 of that batch.
			if (batch.RowCount() > 0)
			{
				this.cursorId = (long)batch.GetRow(0)[this.cursorIdColumn];
			}
			else
			{
				this.cursorId = 0L;
			}
			this.rows = batch;
			this.rowIndex = -1;
			this.pendingReplies.R(header.U().m());
			if (this.connection.Y().WireVersion >= 3)
			{
				this.connection.Ec(header.U().g(), header.U().m(), this.cursorId, this.rows.RowCount());
			}
		}

		/// <summary>
		/// An exhausted batch with a nonzero cursor triggers FetchMore and a recursive retry. An
		/// empty batch sets the cursor id to 0, so the retry then returns false, while a non-empty
		/// batch returns true for its row 0.
		/// </summary>
		public bool DP()
		{
			bool result;
			if (this.rowIndex + 1 < this.rows.RowCount())
			{
				this.rowIndex++;
				result = true;
			}
			else if (this.cursorId != 0L)
			{
				this.FetchMore(this.cursorId);
				result = this.DP();
			}
			else
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Valid only after DP returned true.
		/// </summary>
		public object Dx(int column)
		{
			return this.rows.GetRow(this.rowIndex)[column];
		}

		public int Dv()
		{
			return this.rows.RowCount();
		}

		/// <summary>
		/// After this call, rows is null and the cursor must not be used again.
		/// </summary>
		public void Dt()
		{
			if (this.rows != null)
			{
				this.rows.Clear();
				this.rows = null;
			}
		}

		public bool DD()
		{
			return false;
		}

		public bool Da(int column)
		{
			return false;
		}

		public bool DK()
		{
			return false;
		}
	}
}
