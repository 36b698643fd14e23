/*
 * Reads one page of query results per instance and lets a later instance continue from a
 * PageToken. Without a token, the constructor sends the query. With a token, it sends a follow-up
 * request for the cursor in the token and reads that reply. Both paths parse into a fresh
 * CursorPage and update the cursor id and the remaining count. When DP runs out of rows and more
 * results may exist, it gives the page watcher a token built from those values, which can be
 * passed back into the constructor.
 */
using System;
using System.Security;
using EvdeFen.Sql;

namespace dgp220t
{
	internal sealed class UtR : Utb, IReplyCursor
	{
		private long cursorId;

		private int rowIndex;

		private CursorPage currentPage;

		private readonly ServerConnection connection;

		private readonly EngineSettings settings;

		private readonly ReplyDispatcher pendingReplies;

		private readonly ReplyParserFactory parserFactory;

		private readonly QueryRequest query;

		/// <summary>
		/// Rows still allowed under the query's limit; it starts at query.j and is reduced by
		/// header.Dq() per reply.
		/// </summary>
		private int remaining;

		private INextPageWatcher pageWatcher;

        public UtR(ServerConnection connection, QueryRequest query, ReplyParserFactory parserFactory) : this(connection, query, parserFactory, null)
        {
        }

        public UtR(ServerConnection connection, QueryRequest query, ReplyParserFactory parserFactory, PageToken token) : base(connection.Y())
        {
            this.rowIndex = -1;
            this.currentPage = null;
            this.connection = connection;
            this.query = query;
            this.settings = connection.Y();
            this.parserFactory = parserFactory;
            this.pendingReplies = connection.W();
            // With no token, a new query starts, with -1 as a placeholder cursor id.
            if (token == null)
            {
                this.cursorId = -1L;
                this.remaining = query.j;
                this.SendQuery(query.U, query.Q);
                return;
            }
            PageToken pageToken = token;
            this.cursorId = pageToken.CursorId;
            this.remaining = pageToken.Remaining;
            this.FetchNextPage();
        }

        private void FetchNextPage()
        {
            // Skipped when the cursor id is 0 or remaining is negative, in which case no page is
            // loaded.
            if (this.cursorId != 0L && this.remaining >= 0)
            {
                int batchSize = this.settings.BatchSize;
                // A positive remaining count caps the batch: remaining 30 with BatchSize 100 asks
                // for 30, while remaining 0 asks for the full 100.
                if (this.remaining > 0)
                {
                    batchSize = Math.Min(this.remaining, batchSize);
                }
                this.SendGetMore(this.connection.d(), this.cursorId, batchSize);
                this.ReadPage(this.currentPage);
            }
        }

        public void Y(INextPageWatcher watcher)
        {
            this.pageWatcher = watcher;
        }

		public bool DP()
		{
			bool flag;
			if (this.rowIndex + 1 < this.currentPage.a.RowCount())
			{
				this.rowIndex++;
				flag = true;
			}
			else
			{
				this.currentPage.a.Clear();
				// A token is offered only while the cursor id is nonzero and either rows remain
				// under the limit or the query has no limit (j == 0). For example, limit 50 with
				// 50 rows read gives remaining 0 and no token.
				if (this.cursorId != 0L && (this.remaining > 0 || this.query.j == 0))
				{
					if (null == this.pageWatcher)
					{
						throw new xL("BsonPageResultSet", "NextPageWatcher is not specified.");
					}
					// Unlike the token in UtA, this one keeps the remaining count and is not
					// switched to cursor mode.
					PageToken tokenObj = new PageToken(this.cursorId, this.remaining, this.currentPage.R);
					try
					{
						this.pageWatcher.OnPageEnd(new PageInfo(tokenObj.ToString()));
					}
					catch (Exception ex)
					{
						throw new xL("BsonPageResultSet", StringUtil.dY(ex));
					}
				}
				this.rowIndex = -1;
				flag = false;
			}
			return flag;
		}

		public object Dx(int column)
		{
			return this.currentPage.a.GetRow(this.rowIndex)[column];
		}

		public int Dv()
		{
			return this.currentPage.a.RowCount();
		}

		public void Dt()
		{
			if (this.currentPage != null)
			{
				this.currentPage.a.Clear();
				this.currentPage = null;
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

		private void SendQuery(byte[] selector, byte[] fields)
		{
			int requestId = this.connection.d();
			byte[] message = WireMessageBuilder.l(requestId, this.query.o, this.query.x, selector, fields, this.query.l, this.query.j, this.query.R, this.query.s);
			ReplyReceiver reply = ReplyReceiver.X(this.query.f, this.connection);
			this.pendingReplies.s(requestId, reply);
			this.connection.X(message);
			if (this.connection.Y().WireVersion >= 3)
			{
				this.connection.i(requestId, this.query.o, this.query.x, this.query.R, this.query.l, this.query.j);
			}
			ReplyHeader header = ReplyHeader.e(reply, requestId);
			this.R(reply, header);
			// The count is reduced only when the query has a nonzero limit.
			if (this.query.j != 0)
			{
				this.remaining -= header.Dq();
			}
			CursorPage page = new CursorPage();
			this.cursorId = header.DZ();
			page.t = reply;
			page.a = new MemoryRowTable();
			page.R = requestId;
			page.n = this.cursorId;
			ReplyParser parser = this.parserFactory.Dc(page.a);
			// The page becomes current before parsing, so it is set even if parsing throws.
			this.currentPage = page;
			this.hM(reply, parser, header);
			this.pendingReplies.R(header.U().m());
			if (this.connection.Y().WireVersion >= 3)
			{
				this.connection.Ec(header.U().g(), header.U().m(), header.DZ(), header.Dq());
			}
		}

		private void SendGetMore(int requestId, long cursor, int batchSize)
		{
			byte[] message = WireMessageBuilder.Q(requestId, this.query.o, this.query.x, batchSize, cursor);
			ReplyReceiver reply = ReplyReceiver.X(this.query.f, this.connection);
			this.pendingReplies.s(requestId, reply);
			this.connection.X(message);
			if (this.connection.Y().WireVersion >= 3)
			{
				this.connection.a(requestId, this.query.o, this.query.x, cursor, batchSize);
			}
			// The page holds only the receiver and request id, so ReadPage must run next to read
			// the reply and create its rows.
			CursorPage page = new CursorPage();
			page.t = reply;
			page.a = null;
			page.R = requestId;
			this.currentPage = page;
		}

		private void ReadPage(CursorPage page)
		{
			ReplyHeader header = ReplyHeader.e(page.t, page.R);
			if (this.connection.Y().WireVersion >= 3)
			{
				this.connection.Ec(header.U().g(), header.U().m(), header.DZ(), header.Dq());
			}
			// Here the reduction depends on remaining itself rather than on query.j.
			if (this.remaining != 0)
			{
				this.remaining -= header.Dq();
			}
			this.cursorId = header.DZ();
			page.a = new MemoryRowTable();
			page.n = this.cursorId;
			ReplyParser parser = this.parserFactory.Dc(page.a);
			this.hM(page.t, parser, header);
			this.pendingReplies.R(header.U().m());
		}
	}
}
