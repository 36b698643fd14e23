using System;

namespace dgp220t
{
	/// <summary>
	/// Wire message header: length, request id, response-to id and operation code.
	/// </summary>
	internal sealed class MessageHeader
	{
		private readonly int length;

		private readonly int requestId;

		private readonly int responseTo;

		public readonly int OpCode;

		/// <summary>
		/// Reads four 32-bit fields at offsets 0, 4, 8 and 12 in the machine's byte order, so 16
		/// bytes from offset are required.
		/// </summary>
		public MessageHeader(byte[] buffer, int offset)
		{
			length = BitConverter.ToInt32(buffer, offset);
			requestId = BitConverter.ToInt32(buffer, offset + 4);
			responseTo = BitConverter.ToInt32(buffer, offset + 8);
			OpCode = BitConverter.ToInt32(buffer, offset + 12);
		}

		public int B()
		{
			return length;
		}

		public int g()
		{
			return requestId;
		}

		public int m()
		{
			return responseTo;
		}
	}
}
