/*
 * Reads documents from one collection as an IDocumentSource. The first MoveNext builds a select
 * from mColumns, sends it with a ReplyReceiver registered on the dispatcher, and reads the reply
 * header. Each MoveNext then drains the receiver into mReader. If that yields nothing while the
 * reply's Dq() and DZ() are both non-zero, a follow-up request for DZ() is sent and read. Current
 * returns mReader.f().
 */
using EvdeFen.Sql;

namespace dgp220t
{
	internal sealed class UxF : IDocumentSource
	{
		private readonly SqlCollection<SqlColumn> mColumns;
		private readonly ServerConnection mDocConnection;
		private readonly string mDbName;
		private readonly string mColName;

		public UxF(ServerConnection docCn, string dbName, string colName)
			: this(docCn, dbName, colName, new SqlCollection<SqlColumn>())
		{
		}

		private readonly byte[] mBuffer = new byte[4096];
		private ReplyHeader mResponse = null;
		private ReplyReceiver mReceiver = null;

		public UxF(ServerConnection docCn, string dbName, string colName, SqlCollection<SqlColumn> retCols)
		{
			this.mDocConnection = docCn;
			mColumns = retCols;

			mDbName = dbName;
			mColName = colName;
		}

		private BsonDocumentReader mReader;
		public bool MoveNext()
		{
			// The query goes out only once; later calls reuse mReader, mReceiver and mResponse.
			if (mReader == null)
			{
				mReader = new BsonDocumentReader();

				int requestID = this.mDocConnection.d();
				SqlSelectStatement chkStmt = new SqlSelectStatement((Dialect)null);
				chkStmt.SetColumns(mColumns);
				ezY chkPred = new ezY(null, this.mDocConnection.Y(), new TextBuffer());
				chkPred.Dt(chkStmt);

				byte[] queryByte;
				// Servers below version 5.3 get the message from WireMessageBuilder.P with the db
				// and collection names; 5.3 and later get WireMessageBuilder.R with the query
				// alone.
				if ((this.mDocConnection.Y().ServerVersion.Major < 5) || ((this.mDocConnection.Y().ServerVersion.Major == 5) && (this.mDocConnection.Y().ServerVersion.Minor < 3)))
				{
					queryByte = WireMessageBuilder.P(requestID, mDbName, mColName, chkPred.Di(), chkPred.DN(), 0, 0, this.mDocConnection.Y().y);
				}
				else
				{
					queryByte = WireMessageBuilder.R(requestID, chkPred.Di());
				}

				mReceiver = ReplyReceiver.X(1, this.mDocConnection);
				// The receiver is registered under the request id before the bytes are sent,
				// because the dispatcher throws on a reply whose id it cannot find.
				this.mDocConnection.W().s(requestID, mReceiver);
				this.mDocConnection.X(queryByte);
				if ((this.mDocConnection.Y().WireVersion >= 3))
				{
					this.mDocConnection.i(requestID, mDbName, mColName, this.mDocConnection.Y().y, 0, 0);
				}

				mResponse = ReplyHeader.e(mReceiver, requestID);
			}

			ReadAll(mReceiver);

			if (mReader.R())
			{
				return true;
			}
			// With Dq() or DZ() at zero, no follow-up is sent and enumeration ends.
			if ((mResponse.Dq() == 0) || (mResponse.DZ() == 0))
			{
				return false;
			}

			int responseTo = this.mDocConnection.d();
			// The follow-up uses a new request id, 0 where UxY passes a batch size, and DZ() from
			// the last reply.
			byte[] buff = WireMessageBuilder.Q(responseTo, mDbName, mColName, 0, mResponse.DZ());
			mReceiver = ReplyReceiver.X(1, this.mDocConnection);
			this.mDocConnection.W().s(responseTo, mReceiver);

			this.mDocConnection.X(buff);
			if ((this.mDocConnection.Y().WireVersion >= 3))
			{
				this.mDocConnection.a(responseTo, mDbName, mColName, mResponse.DZ(), 0);
			}

			mResponse = ReplyHeader.e(mReceiver, responseTo);
			ReadAll(mReceiver);

			return mReader.R();
		}

		/// <summary>
		/// Feeds receiver bytes to mReader until it holds a document or DG returns -1. On -1 the
		/// receiver is removed from the dispatcher under mResponse.U().m().
		/// </summary>
		private void ReadAll(ReplyReceiver receiver)
		{
			while (true)
			{
				int leng = receiver.DG(mBuffer);
				if (leng > 0)
				{
					this.mReader.U(mBuffer, 0, leng);
				}

				if (-1 == leng)
				{
					this.mDocConnection.W().R(mResponse.U().m());
					break;
				}

				if (mReader.R())
				{
					break;
				}
			}
		}

		public BsonNode Current()
		{
			BsonNode lst = mReader.f();
			return lst;
		}
	}

}
