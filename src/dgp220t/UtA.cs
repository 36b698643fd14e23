/*
 * Runs one query and exposes its first reply as a row cursor over a single in-memory page. The
 * constructor sends the request, runs the inherited error check R, and then feeds the reply
 * through a parser into the page's row table. The cursor id is read from a chosen column of the
 * first row. DP walks the buffered rows. Once they run out and the cursor id is nonzero, DP hands
 * the page watcher a cursor-mode PageToken.
 */
using System;
using System.Security;
using EvdeFen.Sql;

namespace dgp220t
{
	internal sealed class UtA : Utb, IReplyCursor
	{
		private readonly ServerConnection connection;

		private readonly QueryRequest query;

		private readonly ReplyDispatcher pendingReplies;

		private readonly ReplyParserFactory parserFactory;

		private readonly int cursorIdColumn;

		private int rowIndex;

		private CursorPage page;

		private INextPageWatcher pageWatcher;

		public UtA(ServerConnection connection, QueryRequest query, ReplyParserFactory parserFactory, int cursorIdColumn) : base(connection.Y())
		{
			this.cursorIdColumn = cursorIdColumn;
			// Starts before the first row, so the first DP call lands on row 0.
			this.rowIndex = -1;
			this.page = null;
			this.connection = connection;
			this.parserFactory = parserFactory;
			this.query = query;
			this.pendingReplies = connection.W();
			this.SendQuery(query);
		}

		private void SendQuery(QueryRequest request)
		{
			int requestId = this.connection.d();
			byte[] message = WireMessageBuilder.P(requestId, this.query.o, WireMessageBuilder.cpr, request.U, request.Q, request.l, request.j, request.R);
			ReplyReceiver reply = ReplyReceiver.X(request.f, this.connection);
			this.pendingReplies.s(requestId, reply);
			this.connection.X(message);
			if (this.connection.Y().WireVersion >= 3)
			{
				this.connection.i(requestId, this.query.o, this.query.x, request.R, request.l, request.j);
			}
			ReplyHeader header = ReplyHeader.e(reply, requestId);
			// The error check runs on the reply before the rows parser does, and it throws on an
			// error document before any rows are parsed.
			this.R(reply, header);
			this.page = new CursorPage();
			this.page.a = new MemoryRowTable();
			this.page.R = requestId;
			ReplyParser parser = this.parserFactory.Dc(this.page.a);
			this.hM(reply, parser, header);
			// A reply with no rows gives cursor id 0, which DP treats as having no further page.
			// The cast expects the column to hold a boxed long.
			if (this.page.a.RowCount() > 0)
			{
				this.page.n = (long)this.page.a.GetRow(0)[this.cursorIdColumn];
			}
			else
			{
				this.page.n = 0L;
			}
			this.pendingReplies.R(header.U().m());
			if (this.connection.Y().WireVersion >= 3)
			{
				this.connection.Ec(header.U().g(), header.U().m(), this.page.n, this.page.a.RowCount());
			}
		}

		/// <summary>
		/// With 3 buffered rows, calls return true for rows 0, 1 and 2. The fourth call clears the
		/// rows, resets the index to -1 and returns false.
		/// </summary>
		public bool DP()
		{
			bool flag;
			if (this.rowIndex + 1 < this.page.a.RowCount())
			{
				this.rowIndex++;
				flag = true;
			}
			else
			{
				this.page.a.Clear();
				if (this.page.n != 0L)
				{
					if (null == this.pageWatcher)
					{
						// U must be called before the end of a page whose cursor id is still
						// nonzero.
						throw new xL("CursorPageResultSet", "NextPageWatcher is not specified.");
					}
					// Remaining is always 0 here, and R(true) adds the cursor-mode suffix to the
					// token text.
					PageToken pageToken = new PageToken(this.page.n, 0, this.page.R);
					pageToken.R(true);
					try
					{
						this.pageWatcher.OnPageEnd(new PageInfo(pageToken.ToString()));
					}
					catch (Exception ex)
					{
						throw new xL("CursorPageResultSet", StringUtil.dY(ex));
					}
				}
				this.rowIndex = -1;
				flag = false;
			}
			return flag;
		}

		/// <summary>
		/// Valid only after DP returned true; once DP returns false, the index is -1 and the rows
		/// are cleared.
		/// </summary>
		public object Dx(int column)
		{
			return this.page.a.GetRow(this.rowIndex)[column];
		}

		public int Dv()
		{
			return this.page.a.RowCount();
		}

		/// <summary>
		/// After this call, page is null, so the other members must not be called.
		/// </summary>
		public void Dt()
		{
			if (this.page != null)
			{
				this.page.a.Clear();
				this.page = null;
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

		public void U(INextPageWatcher watcher)
		{
			this.pageWatcher = watcher;
		}
	}
}
