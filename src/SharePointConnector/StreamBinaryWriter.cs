/*
 * Implements the abstract writer operations on a ByteBuffer3 kept for the writer's lifetime; each
 * Write method of the base class reaches this buffer through WriteRange.
 */
using System;

namespace SharePointConnector
{
	/// <summary>
	/// Writes bytes into a memory buffer.
	/// </summary>
	internal class StreamBinaryWriter : BinaryWriterBase
	{
		private ByteBuffer3 buffer;

		#region Constructor

		public StreamBinaryWriter()
		{
			buffer=new ByteBuffer3();
		}

		#endregion Constructor

		#region WriteRange(byte[] a, int b, int d)

		public override void WriteRange(byte[] a, int b, int d)
		{
			try
			{
				buffer.e(a,b,d);
			}
			catch(Exception e)
			{
				// Any exception from the buffer is rethrown by RaiseWriteError as an IOException
				// carrying only that exception's message.
				RaiseWriteError(e);
			}
		}

		#endregion WriteRange(byte[] a, int b, int d)

		#region GetLength()

		public override int GetLength()
		{
			return (int)(buffer.s());
		}

		#endregion GetLength()

		#region ToArray()

		public override byte[] ToArray()
		{
			return buffer.K();
		}

		#endregion ToArray()

		#region Flush()

		public override void Flush()
		{
			buffer.L();
		}

		#endregion Flush()
	}
}
