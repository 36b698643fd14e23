using System;

namespace SharePointConnector
{
	/// <summary>
	/// Abstract class for reading data.
	/// </summary>
	internal abstract class BinaryReaderBase : ReaderBase
	{
		/// <summary>
		/// Shared scratch buffer for reads of up to 128 bytes.
		/// </summary>
		private byte[] buffer;

		#region Mark()

		public abstract void Mark();

		#endregion Mark()

		#region Reset()

		public abstract void Reset();

		#endregion Reset()

		#region SetPosition(int p0)

		public abstract void SetPosition(int p0);

		#endregion SetPosition(int p0)

		#region GetRemaining()

		public abstract int GetRemaining();

		#endregion GetRemaining()

		#region HasRemaining()

		public abstract bool HasRemaining();

		#endregion HasRemaining()

		#region Skip(int p0)

		public abstract void Skip(int p0);

		#endregion Skip(int p0)

		#region ReadByte()

		/// <summary>
		/// Reads an unsigned byte.
		/// </summary>
		/// <returns>The byte read.</returns>
		public virtual int ReadByte()
		{
			// The returned array may be the shared buffer, so its bytes are valid only until the
			// next read.
			byte[] b=FetchBytes(1);
			return (255 & b[0]);
		}

		#endregion ReadByte()

		#region ReadBlock(byte[] p0, int p1, int p2)
		/// <summary>
		/// Reads bytes of data from this input stream into an array of bytes.
		/// </summary>
		/// <param name="p0">The buffer into which input is read.</param>
		/// <param name="p1">The start offset in the buffer.</param>
		/// <param name="p2">The number of bytes to be read.</param>
		/// <returns>The total number of bytes read into the buffer.</returns>
		public abstract int ReadBlock(byte[] p0, int p1, int p2);

		#endregion ReadBlock(byte[] p0, int p1, int p2)

		private readonly int bufferSize=128;

		#region Constructor

		/// <summary>
		/// Initializes a new instance of BinaryReaderBase.
		/// </summary>
		protected BinaryReaderBase()
		{
			buffer=new byte[this.bufferSize];
		}

		#endregion Constructor

		#region ReadInto(byte[] b, int d)

		/// <summary>
		/// Reads bytes of data from this input stream into an array of bytes.
		/// </summary>
		/// <param name="b">The buffer into which input is read.</param>
		/// <param name="d">The number of bytes to be read.</param>
		/// <returns>The total number of bytes read into the buffer.</returns>
		public int ReadInto(byte[] b, int d)
		{
			return (ReadBlock(b,0,d));
		}

		#endregion ReadInto(byte[] b, int d)

		#region ReadUInt16LE()

		/// <summary>
		/// Reads an unsigned 16-bit integer from this byte stream.
		/// Numbers are stored in binary format with the low byte first.
		/// </summary>
		/// <returns>The integer read.</returns>
		public int ReadUInt16LE()
		{
			byte[] b=FetchBytes(2);
			// Example: bytes 0x34,0x12 give 0x1234 = 4660.
			return (65280 & (b[1]<<8)|(255 & b[0]));
		}

		#endregion ReadUInt16LE()

		#region ReadUInt24LE()

		/// <summary>
		/// Reads an unsigned 24-bit integer from this byte stream.
		/// Numbers are stored in binary format with the low byte first.
		/// </summary>
		/// <returns>The integer read</returns>
		public int ReadUInt24LE()
		{
			byte[] b=FetchBytes(3);
			// Example: bytes 0x01,0x02,0x03 give 0x030201 = 197121.
			return (16711680 & (b[2]<<16)|(65280 & (b[1]<<8))|(255 & b[0]));
		}

		#endregion ReadUInt24LE()

		#region ReadUInt32LE()

		/// <summary>
		/// Reads a 32-bit integer from this byte stream.
		/// Numbers are stored in binary format with the low byte first.
		/// </summary>
		/// <returns>The integer read.</returns>
		public int ReadUInt32LE()
		{
			byte[] b=FetchBytes(4);
			// The top byte may set the sign bit, so a value of 0x80000000 or more comes back
			// negative.
			return (int)((4278190080L & (b[3]<<24))|(16711680 & (b[2]<<16))|(65280 & (b[1]<<8))|(255 & b[0]));
		}

		#endregion ReadUInt32LE()

		#region ReadInt64LE()

		/// <summary>
		/// Reads a signed 64-bit integer from this byte stream.
		/// Numbers are stored in binary format with the low byte first.
		/// </summary>
		/// <returns>The integer read</returns>
		public long ReadInt64LE()
		{
			byte[] b=FetchBytes(8);
			// The upper four bytes are built as an unsigned long so the shift by 56 does not
			// sign-extend.
			ulong part1=(((18374686479671623680uL & (((ulong)b[7])<<56))|
				(71776119061217280uL & (((ulong)b[6])<<48))|
				(280375465082880uL & (((ulong)b[5])<<40))|
				(1095216660480uL & (((ulong)b[4])<<32))));
			uint part2=(((4278190080u & (((uint)b[3])<<24))|
				(16711680u & (((uint)b[2])<<16))|
				(65280u & (((uint)b[1])<<8))|
				(255u & b[0])));
			// The result is two's complement, so bytes with the top bit set give a negative long.
			return ((long)part1|(4294967295L & part2));
		}

		#endregion ReadInt64LE()

		#region ReadSingleLE()

		/// <summary>
		/// Reads a 32-bit float from this byte stream.
		/// </summary>
		/// <returns>The 32-bit float read</returns>
		public float ReadSingleLE()
		{
			// BitConverter uses the platform byte order, so this is low byte first only on
			// little-endian hardware.
			return GetSingleLE(FetchBytes(4),0);
		}

		#endregion ReadSingleLE()

		#region ReadDoubleLE()

		/// <summary>
		/// Reads a 64-bit double from this byte stream.
		/// </summary>
		/// <returns>The 64-bit double read</returns>
		public double ReadDoubleLE()
		{
			return GetDoubleLE(FetchBytes(8),0);
		}

		#endregion ReadDoubleLE()

		#region ReadUInt16BE()

		/// <summary>
		/// Reads a big-endian unsigned 16-bit integer from this byte stream.
		/// </summary>
		/// <returns>The integer read.</returns>
		public int ReadUInt16BE()
		{
			byte[] b=FetchBytes(2);
			// Example: bytes 0x12,0x34 give 0x1234 = 4660.
			return (65280 & (b[0]<<8)|(255 & b[1]));
		}

		#endregion ReadUInt16BE()

		#region ReadUInt24BE()

		/// <summary>
		/// Reads a big-endian unsigned 24-bit integer from this byte stream.
		/// </summary>
		/// <returns>The integer read.</returns>
		public int ReadUInt24BE()
		{
			byte[] b=FetchBytes(3);
			return (16711680 & (b[0]<<16)|(65280 & (b[1]<<8))|(255 & b[2]));
		}

		#endregion ReadUInt24BE()

		#region ReadUInt32BE()

		/// <summary>
		/// Reads a big-endian 32-bit integer from this byte stream.
		/// </summary>
		/// <returns>The integer read.</returns>
		public int ReadUInt32BE()
		{
			byte[] b=FetchBytes(4);
			// As with the low-byte-first form, a top byte of 0x80 or more gives a negative int.
			return (int)((4278190080L & (b[0]<<24))|(16711680 & (b[1]<<16))|(65280 & (b[2]<<8))|(255 & b[3]));
		}

		#endregion ReadUInt32BE()

		#region ReadInt64BE()

		/// <summary>
		/// Reads a big-endian signed 64-bit integer from this byte stream.
		/// </summary>
		/// <returns>The integer read</returns>
		public long ReadInt64BE()
		{
			byte[] b=FetchBytes(8);
			ulong part1=(((18374686479671623680uL & (((ulong)b[0])<<56))|
				(71776119061217280uL & (((ulong)b[1])<<48))|
				(280375465082880uL & (((ulong)b[2])<<40))|
				(1095216660480uL & (((ulong)b[3])<<32))));
			uint part2=(((4278190080u & (((uint)b[4])<<24))|
				(16711680u & (((uint)b[5])<<16))|
				(65280u & (((uint)b[6])<<8))|
				(255u & b[7])));
			return ((long)part1|(4294967295L & part2));
		}

		#endregion ReadInt64BE()

		#region ReadSingleBE()

		/// <summary>
		/// Reads a big-endian float from this byte stream.
		/// </summary>
		/// <returns>The 32-bit float read</returns>
		public float ReadSingleBE()
		{
			return GetSingleBE(FetchBytes(4),0);
		}

		#endregion ReadSingleBE()

		#region ReadDoubleBE()

		/// <summary>
		/// Reads a big-endian double from this byte stream.
		/// </summary>
		/// <returns>The 64-bit double read</returns>
		public double ReadDoubleBE()
		{
			return GetDoubleBE(FetchBytes(8),0);
		}

		#endregion ReadDoubleBE()

		#region ReadBytes(int b)

		/// <summary>
		/// Reads the given bytes of data from this input stream into an array of bytes.
		/// </summary>
		/// <param name="b">The number of bytes to be read.</param>
		/// <returns>the array of bytes read.</returns>
		public byte[] ReadBytes(int b)
		{
			byte[] d=new byte[b];
			// The byte count from ReadInto is ignored; the array always has b bytes.
			ReadInto(d,b);
			return (d);
		}

		#endregion ReadBytes(int b)

		#region ReadString(int b, Encoding d)

		/// <summary>
		/// Reads the given bytes of data from this input stream into an array of bytes and converts the array to a string according to the Encoding.
		/// </summary>
		/// <param name="b">The number of bytes to be read.</param>
		/// <param name="d">The Encoding to use.</param>
		/// <returns>The String converted by the data read and Encoding.</returns>
		public virtual string ReadString(int b, System.Text.Encoding d)
		{
			// For b above 128 the read goes to a new array; otherwise to the shared buffer.
			return (GetString(FetchBytes(b),0,b,d));
		}

		#endregion ReadString(int b, Encoding d)

		#region GetSingleLE(byte[] b, int d)

		/// <summary>
		/// Converts four bytes stored with the low byte first to a float.
		/// </summary>
		/// <returns>The float read.</returns>
		public static float GetSingleLE(byte[] b, int d)
		{
			return BitConverter.ToSingle(b,d);
		}

		#endregion GetSingleLE(byte[] b, int d)

		#region GetSingleBE(byte[] b, int d)

		/// <summary>
		/// Converts four big-endian bytes to a float.
		/// </summary>
		/// <returns>The float read.</returns>
		public static float GetSingleBE(byte[] b, int d)
		{
			// Reverses into a new array so the input array is unchanged.
			b=CopyReversed(b,d,4);
			return BitConverter.ToSingle(b,0);
		}

		#endregion GetSingleBE(byte[] b, int d)

		#region GetDouble(byte[] b)

		/// <summary>
		/// Converts the first eight bytes of the array to a double.
		/// </summary>
		/// <returns>The double read.</returns>
		public static double GetDouble(byte[] b)
		{
			return GetDoubleLE(b,0);
		}

		#endregion GetDouble(byte[] b)

		#region GetDoubleLE(byte[] b, int d)

		/// <summary>
		/// Converts eight bytes stored with the low byte first to a double.
		/// </summary>
		/// <returns>The double read.</returns>
		public static double GetDoubleLE(byte[] b, int d)
		{
			return BitConverter.ToDouble(b,d);
		}

		#endregion GetDoubleLE(byte[] b, int d)

		#region GetDoubleBE(byte[] b, int d)

		/// <summary>
		/// Converts eight big-endian bytes to a double.
		/// </summary>
		/// <returns>The double read.</returns>
		public static double GetDoubleBE(byte[] b, int d)
		{
			b=CopyReversed(b,d,8);
			return BitConverter.ToDouble(b,0);
		}

		#endregion GetDoubleBE(byte[] b, int d)

		#region GetByte(byte[] b, int d)

		/// <summary>
		/// Reads an unsigned byte from the array.
		/// </summary>
		/// <returns>The byte read.</returns>
		public static int GetByte(byte[] b,int d)
		{
			return (255 & b[d]);
		}

		#endregion GetByte(byte[] b, int d)

		#region GetUInt16LE(byte[] b, int d)

		/// <summary>
		/// Reads an unsigned 16-bit integer from the array.
		/// Numbers are stored in binary format with the low byte first.
		/// </summary>
		/// <returns>The integer read.</returns>
		public static int GetUInt16LE(byte[] b,int d)
		{
			return (65280 & (b[1+d]<<8)|(255 & b[d]));
		}

		#endregion GetUInt16LE(byte[] b, int d)

		#region GetUInt32LE(byte[] b, int d)

		/// <summary>
		/// Reads a 32-bit integer from the array.
		/// Numbers are stored in binary format with the low byte first.
		/// </summary>
		/// <returns>The integer read.</returns>
		public static int GetUInt32LE(byte[] b,int d)
		{
			return (int)((4278190080L & (b[3+d]<<24))|(16711680 & (b[2+d]<<16))|(65280 & (b[1+d]<<8))|(255 & b[d]));
		}

		#endregion GetUInt32LE(byte[] b, int d)

		#region GetInt64LE(byte[] b, int d)

		/// <summary>
		/// Reads a signed 64-bit integer from the array.
		/// Numbers are stored in binary format with the low byte first.
		/// </summary>
		/// <returns>The integer read.</returns>
		public static long GetInt64LE(byte[] b,int d)
		{
			ulong part1=(((18374686479671623680uL & (((ulong)b[7+d])<<56))|
				(71776119061217280uL & (((ulong)b[6+d])<<48))|
				(280375465082880uL & (((ulong)b[5+d])<<40))|
				(1095216660480uL & (((ulong)b[4+d])<<32))));
			uint part2=(((4278190080u & (((uint)b[3+d])<<24))|
				(16711680u & (((uint)b[2+d])<<16))|
				(65280u & (((uint)b[1+d])<<8))|
				(255u & b[d])));
			return ((long)part1|(4294967295L & part2));
		}

		#endregion GetInt64LE(byte[] b, int d)

		#region GetUInt16BE(byte[] b, int d)

		/// <summary>
		/// Reads a big-endian unsigned 16-bit integer from the array.
		/// </summary>
		/// <returns>The integer read.</returns>
		public static int GetUInt16BE(byte[] b,int d)
		{
			return (65280 & (b[d]<<8)|(255 & b[1+d]));
		}

		#endregion GetUInt16BE(byte[] b, int d)

		#region GetUInt24BE(byte[] b, int d)

		/// <summary>
		/// Reads a big-endian unsigned 24-bit integer from the array.
		/// </summary>
		/// <returns>The integer read.</returns>
		public static int GetUInt24BE(byte[] b, int d)
		{
			return (16711680 & (b[d]<<16)|(65280 & (b[1+d]<<8))|(255 & b[2+d]));
		}

		#endregion GetUInt24BE(byte[] b, int d)

		#region GetUInt32BE(byte[] b, int d)

		/// <summary>
		/// Reads a big-endian 32-bit integer from the array.
		/// </summary>
		/// <returns>The integer read.</returns>
		public static int GetUInt32BE(byte[] b,int d)
		{
			return (int)((4278190080L & (b[d]<<24))|(16711680 & (b[1+d]<<16))|(65280 & (b[2+d]<<8))|(255 & b[3+d]));
		}

		#endregion GetUInt32BE(byte[] b, int d)

		#region GetString(byte[] b, int d, int h, Encoding i)

		/// <summary>
		/// Converts the byte array to a string according to the Encoding.
		/// </summary>
		/// <param name="b">The byte array to read.</param>
		/// <param name="d">The start offset for reading.</param>
		/// <param name="h">The length for reading.</param>
		/// <param name="i">The Encoding to use.</param>
		/// <returns>The String converted by the byte array and Encoding.</returns>
		public static string GetString(byte[] b, int d, int h, System.Text.Encoding i)
		{
			// A null array gives a null string instead of an error.
			if(b==null)
			{
				return (null);
			}
			try
			{
				return (i.GetString(b,d,h));
			}
			catch(Exception l)
			{
				// Decode failures are rethrown as IOException with the cause kept.
				throw (new System.IO.IOException((string)null,(Exception)(l)));
			}
		}

		#endregion GetString(byte[] b, int d, int h, Encoding i)

		#region CopyReversed(byte[] b, int d, int h)

		/// <summary>
		/// Copies a portion of the byte array b in reversed order.
		/// </summary>
		/// <param name="b">The byte array to be converted.</param>
		/// <param name="d">The start offset for conversion.</param>
		/// <param name="h">The length for conversion(less than the length of b).</param>
		/// <returns>The byte array converted.</returns>
		public static byte[] CopyReversed(byte[] b, int d, int h)
		{
			// Requires d + h to be within b; the first output byte is b[d + h - 1].
			byte[] i=new byte[h];
			for(int j=0;j<h;j++)
			{
				i[j]=b[d+h-1-j];
			}
			return(i);
		}

		#endregion CopyReversed(byte[] b, int d, int h)

		#region FetchBytes(int b)

		/// <summary>
		/// Reads the given number of bytes, using the internal buffer for short reads.
		/// </summary>
		/// <param name="b">The number of bytes to be read.</param>
		/// <returns>The array holding the bytes read.</returns>
		protected byte[] FetchBytes(int b)
		{
			// Small reads reuse the shared buffer, so callers must use the result before reading
			// again.
			if(b<=bufferSize)
			{
				ReadInto(buffer,b);
				return buffer;
			}
			return ReadBytes(b);
		}

		#endregion FetchBytes(int b)
	}
}
