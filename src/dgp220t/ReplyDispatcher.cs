/*
 * Splits an incoming byte stream into reply messages and routes each one to the ReplyReceiver
 * registered under the key taken from its 16-byte header. Callers register a receiver with s
 * before sending a request and remove it with R afterwards. hN takes each chunk, and Dispatch
 * keeps mHeader, mReceiver and mRemaining across chunks so a message can span several calls.
 */
namespace dgp220t
{
	internal class ReplyDispatcher : UxG
	{
		/// <summary>
		/// Bytes of the current message still owed to mReceiver; this is meaningful only while
		/// mHeader is set.
		/// </summary>
		private int mRemaining;

		private ItemMap<string, ReplyReceiver> mReceivers = new ItemMap<string, ReplyReceiver>();
		private MessageHeader mHeader = null;
		private epY mPending = new epY();

		private ReplyReceiver mReceiver = null;

		public ReplyDispatcher()
		{
			Reset();
		}

		public void s(int ResponseTo, ReplyReceiver receiver)
		{
			// Keys are the decimal text of the id, so Dispatch must build the same text from
			// mHeader.m().
			this.mReceivers.O(("" + ResponseTo), receiver);
		}

		public void R(int responseTo)
		{
			this.mReceivers.V(("" + responseTo));
		}

		/// <summary>
		/// Returns how many bytes it used: 16 for a new header plus as much of the owed body as is
		/// present. It returns 0 when no header is pending and fewer than 16 bytes are left; in
		/// that case those bytes go to mPending.
		/// </summary>
		private int Dispatch(byte[] buff, int offset, int len)
		{
			int origLength = 0;

			if (null == mHeader)
			{
				if (len >= 16)
				{
					mHeader = WireMessageBuilder.d(buff, offset);
					if (false == mReceivers.ContainsKey(("" + mHeader.m())))
					{
						throw ErrorFormatter.R("ResponseDispatcher", "Unable to find the requestID {0}.", mHeader.m());
					}

					mReceiver = mReceivers.T(("" + mHeader.m()));
					mReceiver.W(mHeader.B());
					byte[] field = new byte[16];
					eLA.L(buff, offset, field, 0, field.Length);

					mReceiver.hi(field, 0, field.Length);

					// The 16 bytes just passed on are taken off mHeader.B() to get what is still
					// owed.
					mRemaining = mHeader.B() - field.Length;
					origLength += field.Length;
					offset += field.Length;
					len -= field.Length;
				}
				else
				{
					mPending.m(buff, offset, len);
					return origLength;
				}
			}

			// Example: with B() at 30 and a 40-byte chunk, 16 header bytes go first and the 14
			// still owed fit in the remaining 24. Dispatch returns 30, and the state resets for
			// the next message.
			if (mRemaining <= len)
			{
				byte[] arrayLength = new byte[mRemaining];
				eLA.L(buff, offset, arrayLength, 0, mRemaining);

				mReceiver.hi(arrayLength, 0, arrayLength.Length);
				origLength += arrayLength.Length;
				Reset();
			}
			else
			{
				// With offset zero the caller's array goes to hi as is with length len; otherwise
				// a new array of len bytes is built first.
				if (0 == offset)
				{
					mReceiver.hi(buff, 0, len);
					mRemaining -= len;
					origLength += len;
				}
				else
				{
					byte[] field = new byte[len];
					eLA.L(buff, offset, field, 0, field.Length);
					mReceiver.hi(field, 0, field.Length);

					mRemaining -= field.Length;
					origLength += field.Length;
				}
			}
			return origLength;
		}

		public bool hN(byte[] buff, int offset, int len)
		{
			byte[] buff2;
			int dataLength;

			// When mPending.tt() is positive, the chunk goes into mPending and the loop runs from
			// offset 0 over the array from mPending.tD().
			if (mPending.tt() > 0)
			{
				mPending.m(buff, offset, len);

				buff2 = mPending.tD();
				offset = 0;
				len = buff2.Length;

				mPending.tK();
			}
			else
			{
				buff2 = buff;
			}

			// The loop stops when Dispatch returns 0 or the chunk is used up.
			while ((dataLength = Dispatch(buff2, offset, len)) > 0)
			{
				offset += dataLength;
				len -= dataLength;
				if (len == 0)
				{
					break;
				}
			}
			return true;
		}

		private void Reset()
		{
			mHeader = null;
			mRemaining = 0;
		}
	}

}
