/*
 * Reads from a byte array through position, which marks the last byte consumed rather than the
 * next one. ReadByte pre-increments it, ReadBlock copies from position+1, and the remaining-count
 * methods count from position+1 up to length.
 */
namespace SharePointConnector
{
	/// <summary>
	/// Class used to read data from a memory array.
	/// </summary>
	internal class ByteArrayReader : BinaryReaderBase
	{
		private byte[] data;

		private int position;

		private int length;

		private int markPosition;

		#region Mark()

		public override void Mark()
		{
			markPosition=position;
		}

		#endregion Mark()

		#region Reset()

		public override void Reset()
		{
			// A mark of -1 means no mark. Reset clears the mark, so a second Reset without a new
			// Mark leaves position unchanged.
			if(markPosition>-1)
			{
				position=markPosition;
			}
			markPosition=-1;
		}

		#endregion Reset()

		#region SetPosition(int b)

		public override void SetPosition(int b)
		{
			// Stores one less than the target index, so the next read returns the byte at b.
			position=b-1;
		}

		#endregion SetPosition(int b)

		#region GetRemaining()

		public override int GetRemaining()
		{
			return length-(position+1);
		}

		#endregion GetRemaining()

		#region HasRemaining()

		public override bool HasRemaining()
		{
			return position+1<length;
		}

		#endregion HasRemaining()

		#region Skip(int b)

		public override void Skip(int b)
		{
			position+=b;
		}

		#endregion Skip(int b)

		#region ReadByte()

		public override int ReadByte()
		{
			return 255 & data[++position];
		}

		#endregion ReadByte()

		#region ReadBlock(byte[] b, int d, int h)

		public override int ReadBlock(byte[] b, int d, int h)
		{
			ArrayUtil.p(data,position+1,b,d,h);
			position+=h;
			return h;
		}

		#endregion ReadBlock(byte[] b, int d, int h)
	}
}
