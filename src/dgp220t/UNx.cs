/*
 * Buffers one reply for a reader. hi appends incoming bytes at position a under lock y and then
 * calls ReplyReceiver.f(y); DG waits on y until bytes past U are present, then copies them out.
 * mBuffer is sized M on the first hi call, and U marks the last byte already handed out.
 */
using System;

namespace dgp220t
{

	internal sealed class UNx : ReplyReceiver
	{
		private static byte[] EmptyBuffer = new byte[0];

		private byte[] mBuffer;

		public UNx(UkU ukkDoc) : base(ukkDoc)
		{
			mBuffer = EmptyBuffer;
		}

		public override int hi(byte[] buff, int b, int length)
		{
			if ((0 == mBuffer.Length))
			{
				mBuffer = new byte[M];
			}

			lock (y)
			{
				eLA.L(buff, b, mBuffer, a, length);
				a += length;
				ReplyReceiver.f(y);
			}

			return length;
		}

		public override int DG(byte[] b)
		{
			// -1 is returned once every byte of mBuffer has been handed out and at least one byte
			// has arrived.
			if ((U + 1 >= mBuffer.Length) && (a > 0))
			{
				return -1;
			}

			int allocLen;
			lock (y)
			{
				long lFetchTime = eLA.B();
				long lMaxFetchTime = lFetchTime + ReplyReceiver.s;
				// Waits in steps of ReplyReceiver.Q(y, 100) while nothing new is buffered and
				// N.DS() holds. Unless ReplyReceiver.s is 0, the wait also ends once the time from
				// eLA.B passes s beyond the start.
				while ((a - U - 1 <= 0) && ((0 == ReplyReceiver.s) || (lFetchTime <= lMaxFetchTime)) && (this.N.DS()))
				{
					ReplyReceiver.Q(y, 100);
					lFetchTime = eLA.B();
				}
				allocLen = a - U - 1;
			}
			// No data after the wait counts as a timeout while N.DS() still holds; otherwise -1 is
			// returned.
			if (0 == allocLen)
			{
				if (this.N.DS())
				{
					throw new Exception(ErrorFormatter.n("Receiving response packet has timed out."));
				}
				else
				{
					return -1;
				}
			}

			int length;
			// Example: with a at 10 and U at -1, 10 bytes are ready; a 4-byte b takes bytes 0 to
			// 3, U becomes 3, and 6 bytes are left for the next call.
			if (allocLen <= b.Length)
			{
				length = allocLen;
			}
			else
			{
				length = b.Length;
			}
			eLA.L(mBuffer, U + 1, b, 0, length);
			U += length;

			return length;
		}
	}

}
