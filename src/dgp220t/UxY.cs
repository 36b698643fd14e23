/*
 * Runs a query and exposes its rows batch by batch as an IReplyCursor. The constructor sends the
 * query, and each reply is parsed into a MemoryRowTable held in a BatchInfo in cursors, keyed by
 * the text of the request id. When a reply shows more to fetch, the next request is sent at once
 * and its BatchInfo is stored with a null table; DP or Dv reads that reply only when its rows are
 * needed. cursorLimit, mCursorId and mCurrentBatchInfo are shared by all of these steps.
 */
using System;

namespace dgp220t
{
	internal sealed class UxY : Utb, IReplyCursor
	{
		private long mCursorId;
		private int mRowIndex;
		private BatchInfo mCurrentBatchInfo;
		private readonly ServerConnection mDocDb;
		private readonly EngineSettings mConfig;
		private readonly QueryRequest mDocCommand;
		private readonly ReplyDispatcher mStream;
		private readonly ReplyParserFactory mHandler;
		/// <summary>
		/// Request id of the first query; Send uses it as the id, and DK returns to the batch
		/// stored under it.
		/// </summary>
		private readonly int mResponseTo;
		private readonly bool mWatch;
		/// <summary>
		/// Rows still allowed, starting at the absolute value of the request's j; it is lowered
		/// only when j is non-zero.
		/// </summary>
		private int cursorLimit;

		public UxY(ServerConnection mDbReader, QueryRequest requestInfo, ReplyParserFactory handler) : this(mDbReader, requestInfo, handler, false)
		{
		}

		public UxY(ServerConnection mDbReader, QueryRequest requestInfo, ReplyParserFactory handler, bool watch) : base(mDbReader.Y())
		{
			this.mCursorId = -1L;
			this.mRowIndex = -1;
			this.mCurrentBatchInfo = null;

			mDocDb = mDbReader;
			mConfig = mDbReader.Y();
			mHandler = handler;
			mDocCommand = requestInfo;
			mStream = mDbReader.W();
			mWatch = watch;

			this.cursorLimit = Math.Abs(requestInfo.j);

			// The id must be taken before Send, which uses mResponseTo as its request id.
			mResponseTo = mDocDb.d();
			Send(requestInfo, requestInfo.Q);
		}

		private ItemMap<string, BatchInfo> cursors = new ItemMap<string, BatchInfo>();

		/// <summary>
		/// Moves to the next row and crosses into later batches by recursion. It stops when the
		/// last reply gave a zero DZ(), or when j is non-zero and cursorLimit is used up, which is
		/// the same test that decided whether the next request was chained.
		/// </summary>
		public bool DP()
		{
			bool result = false;

			// In case there are more rows left in this batch
			if (mRowIndex + 1 < mCurrentBatchInfo.mTable.RowCount())
			{
				mRowIndex++;
				result = true;
			}
			else
			{
				// Don't advance the cursor if the 'watch' option is specified.
				if (!mWatch)
				{
					// Drop the finished batch from the cache.
					mCurrentBatchInfo.mTable.Clear();
					cursors.V(("" + mCurrentBatchInfo.mRequestID));
				}
				// In case no more rows exist to fetch
				if (mCursorId == 0 || ((cursorLimit > 0) || (0 == mDocCommand.j)) == false)
				{
					result = false;
				}
				else
				{
					// The next batch is found under mResponseTo of the batch just finished; a null
					// table means its reply has not been read yet.
					BatchInfo ptInfo = cursors.T(("" + mCurrentBatchInfo.mResponseTo));
					if (null == ptInfo.mTable)
					{
						AddGetMoreRequest(ptInfo);
					}
					else
					{
						// An already parsed batch only restores its cursor id.
						mCursorId = ptInfo.mCursorId;
					}

					mCurrentBatchInfo = ptInfo;
					mRowIndex = -1;

					result = DP();
				}
			}
			return result;
		}

		public object Dx(int index)
		{
			// Reads column index of the current row; this is valid only after DP has returned true
			// for the current batch.
			object val = mCurrentBatchInfo.mTable.GetRow(mRowIndex)[index];
			return val;
		}

		/// <summary>
		/// Reads the current batch's reply first if its table is still null, then gives its row
		/// count.
		/// </summary>
		public int Dv()
		{
			// In case the rows for the batch are not fetched yet
			if (mCurrentBatchInfo.mTable == null)
			{
				AddGetMoreRequest(mCurrentBatchInfo);
			}

			int rowCount = mCurrentBatchInfo.mTable.RowCount();

			return rowCount;
		}

		/// <summary>
		/// Clears the current batch's table and every cached table that was read, then empties
		/// cursors.
		/// </summary>
		public void Dt()
		{
			if (mCurrentBatchInfo != null)
			{
				// Rewind the first request cursor here.
				mCurrentBatchInfo.mTable.Clear();
				mCurrentBatchInfo = null;
			}

			// First, then rewind all the recently loaded cursor
			eLq enumerator = StringUtil.dX(cursors);

			while (enumerator.tv())
			{
				string key = (string)enumerator.tP();
				BatchInfo info = cursors.T(key);
				// In case the rows for the batch are not fetched yet
				if (info.mTable != null)
				{
					info.mTable.Clear();
				}
			}

			cursors.Clear();
		}

		/// <summary>
		/// In watch mode, while mCursorId is non-zero, steps to the batch chained from the current
		/// one and resets the row index. Outside watch mode it returns false.
		/// </summary>
		public bool DD()
		{
			bool bRet;

			if (mWatch)
			{
				bRet = (mCursorId != 0);
				if (bRet)
				{
					int pgno = mCurrentBatchInfo.mResponseTo;
					BatchInfo fromCache = cursors.T("" + pgno);
					mCurrentBatchInfo = fromCache;
					mCursorId = fromCache.mCursorId;
					mRowIndex = -1;
				}
			}
			else
			{
				bRet = false;
			}
			return bRet;
		}

		/// <summary>
		/// Sets the row index directly to size and always returns true.
		/// </summary>
		public bool Da(int size)
		{
			mRowIndex = size;
			bool bRet = true;
			return bRet;
		}

		/// <summary>
		/// In watch mode, goes back to the first batch, which DP keeps in that mode, and restores
		/// its cursor id.
		/// </summary>
		public bool DK()
		{
			bool bRet;
			if (mWatch)
			{
				BatchInfo info = cursors.T("" + mResponseTo);
				mCurrentBatchInfo = info;
				mCursorId = info.mCursorId;
				mRowIndex = -1;
				bRet = true;
			}
			else
			{
				bRet = false;
			}
			return bRet;
		}

		private void Send(QueryRequest requestInfo, byte[] queryByte)
		{
			int requestID = mResponseTo;

			byte[] query;
			// Servers below 5.3 get WireMessageBuilder.T, and later ones get WireMessageBuilder.g.
			if ((mConfig.ServerVersion.Major < 5) || ((mConfig.ServerVersion.Major == 5) && (mConfig.ServerVersion.Minor < 3)))
			{
				query = WireMessageBuilder.T(requestID, requestInfo);
			}
			else
			{
				query = WireMessageBuilder.g(requestID, requestInfo);
			}

			ReplyReceiver queryFuture = ReplyReceiver.X(mDocCommand.f, mDocDb);
			mStream.s(requestID, queryFuture);
			mDocDb.X(query);

			if (mDocDb.Y().WireVersion >= 3)
			{
				mDocDb.i(requestID, mDocCommand.o, mDocCommand.x, mDocCommand.R, mDocCommand.l, mDocCommand.j);
			}

			ReplyHeader serverResponse = ReplyHeader.e(queryFuture, requestID);
			R(queryFuture, serverResponse);

			// With j at zero, no limit is tracked.
			if (0 != mDocCommand.j)
			{
				cursorLimit -= serverResponse.Dq();
			}

			BatchInfo pInfo = new BatchInfo();
			mCursorId = serverResponse.DZ();
			// The next request goes out before this reply is parsed, unless DZ() is zero or, with
			// j non-zero, cursorLimit has reached 0. Example: a j of 150 and a first Dq() of 100
			// leave 50, so the next request asks for Min(50, BatchSize).
			if (!(mCursorId == 0 || (cursorLimit <= 0 && ((0 == mDocCommand.j) == false))))
			{
				int GetBatchSize = mConfig.BatchSize;
				if (cursorLimit > 0)
				{
					GetBatchSize = Math.Min(cursorLimit, GetBatchSize);
				}

				pInfo.mResponseTo = mDocDb.d();
				AddGetMoreRequestInternal(pInfo.mResponseTo, mCursorId, GetBatchSize);
			}

			pInfo.mStream = queryFuture;
			// The first batch is stored under its own request id with its table already made,
			// since it is parsed just below.
			pInfo.mTable = new MemoryRowTable();
			pInfo.mRequestID = requestID;
			pInfo.mCursorId = mCursorId;
			cursors.O(("" + requestID), pInfo);

			ReplyParser stream = mHandler.Dc(pInfo.mTable);
			mCurrentBatchInfo = pInfo;

			//Fetch the inner packet into the handler from ResponseStream.
			hM(queryFuture, stream, serverResponse);

			// The receiver is removed from the dispatcher only after the whole reply has been
			// parsed.
			mStream.R(serverResponse.U().m());
			// Log the server response
			if (mDocDb.Y().WireVersion >= 3)
			{
				mDocDb.Ec(serverResponse.U().g(), serverResponse.U().m(), serverResponse.DZ(), serverResponse.Dq());
			}

		}

		/// <summary>
		/// Sends a follow-up request for docCursorId and stores a BatchInfo with a null table under
		/// pRequestId, so AddGetMoreRequest can read the reply later.
		/// </summary>
		private void AddGetMoreRequestInternal(int pRequestId, long docCursorId, int BatchSize)
		{
			byte[] buff = WireMessageBuilder.Q(pRequestId, this.mDocCommand.o, this.mDocCommand.x, BatchSize, docCursorId);
			ReplyReceiver contReceiver = ReplyReceiver.X(this.mDocCommand.f, this.mDocDb);
			this.mStream.s(pRequestId, contReceiver);

			this.mDocDb.X(buff);
			if (this.mDocDb.Y().WireVersion >= 3)
			{
				this.mDocDb.a(pRequestId, this.mDocCommand.o, this.mDocCommand.x, docCursorId, BatchSize);
			}

			BatchInfo pInfo = new BatchInfo();

			pInfo.mStream = contReceiver;
			pInfo.mTable = null;
			pInfo.mRequestID = pRequestId;
			cursors.O(("" + pRequestId), pInfo);
		}

		/// <summary>
		/// Reads the reply of a chained request into ptInfo. It lowers cursorLimit by Dq() when j
		/// is non-zero, takes DZ() as the new cursor id, and chains the next request under the same
		/// rule as Send. It then parses the rows and makes ptInfo current.
		/// </summary>
		private void AddGetMoreRequest(BatchInfo ptInfo)
		{
			ReplyHeader serverResponse = ReplyHeader.e(ptInfo.mStream, ptInfo.mRequestID);
			if (mDocDb.Y().WireVersion >= 3)
			{
				mDocDb.Ec(serverResponse.U().g(), serverResponse.U().m(), serverResponse.DZ(), serverResponse.Dq());
			}

			if (0 != mDocCommand.j)
			{
				cursorLimit -= serverResponse.Dq();
			}

			mCursorId = serverResponse.DZ();
			// As with the first query, a used-up limit chains no further request here.
			if (!(mCursorId == 0 || (cursorLimit <= 0 && ((0 == mDocCommand.j) == false))))
			{
				int GetBatchSize = mConfig.BatchSize;
				if (cursorLimit > 0)
				{
					GetBatchSize = Math.Min(cursorLimit, GetBatchSize);
				}

				ptInfo.mResponseTo = mDocDb.d();

				AddGetMoreRequestInternal(ptInfo.mResponseTo, mCursorId, GetBatchSize);
			}

			ptInfo.mTable = new MemoryRowTable();
			ptInfo.mCursorId = mCursorId;

			ReplyParser stream = mHandler.Dc(ptInfo.mTable);
			hM(ptInfo.mStream, stream, serverResponse);
			mCurrentBatchInfo = ptInfo;
			mStream.R(serverResponse.U().m());
		}

		/// <summary>
		/// mTable stays null until the reply is parsed; mResponseTo is the id of the request
		/// chained from this batch and stays 0 when none was sent.
		/// </summary>
		private sealed class BatchInfo
		{
			public ReplyReceiver mStream;
			public IRowTable mTable;
			public int mRequestID;
			public long mCursorId;
			public int mResponseTo;
		}
	}
}
