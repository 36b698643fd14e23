using System;

namespace dgp220t
{
	/// <summary>
	/// Reads the head of a reply: the message header, then for OP_REPLY the flags, cursor id,
	/// start and document count, for OP_MSG the flags and the section kind.
	/// </summary>
	internal sealed class ReplyHeader
	{
		private MessageHeader header;

		private long cursorId;

		private int count = 1;

		public static ReplyHeader e(ReplyReceiver reply, int requestId)
		{
			ReplyHeader result = new ReplyHeader();
			result.header = new MessageHeader(Read(reply, 16), 0);
			if (result.header.OpCode == 1)
			{
				byte[] prefix = Read(reply, 20);
				result.cursorId = BitConverter.ToInt64(prefix, 4);
				result.count = BitConverter.ToInt32(prefix, 16);
			}
			else
			{
				Read(reply, 5);
			}
			return result;
		}

		private static byte[] Read(ReplyReceiver reply, int length)
		{
			byte[] data = new byte[length];
			int done = 0;
			while (done < length)
			{
				byte[] part = new byte[length - done];
				int read = reply.DG(part);
				if (read < 0)
				{
					throw ErrorFormatter.R(null, "The reply message ended after {0} bytes.", done);
				}
				Array.Copy(part, 0, data, done, read);
				done += read;
			}
			return data;
		}

		public MessageHeader U()
		{
			return header;
		}

		public long DZ()
		{
			return cursorId;
		}

		public int Dq()
		{
			return count;
		}
	}
}
