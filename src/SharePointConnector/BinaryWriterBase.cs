using System;

namespace SharePointConnector
{
	/// <summary>
	/// Abstract class for writing data.
	/// </summary>
	internal abstract class BinaryWriterBase : WriterBase
	{
		private byte[] scratch;

		#region WriteRange(byte[] p0, int p1, int p2)

		public abstract void WriteRange(byte[] p0, int p1, int p2);

		#endregion WriteRange(byte[] p0, int p1, int p2)

		#region GetLength()

		public abstract int GetLength();

		#endregion GetLength()

		#region ToArray()

		public abstract byte[] ToArray();

		#endregion ToArray()

		#region Flush()

		public abstract void Flush();

		#endregion Flush()

		#region Constructor

		/// <summary>
		/// Initializes a new instance of BinaryWriterBase.
		/// </summary>
		protected BinaryWriterBase()
		{
			// One scratch array backs all fixed-size writes, so the data goes to WriteRange before
			// it is reused.
			scratch=new byte[255];
		}

		#endregion Constructor

		#region WriteByte(int a)

		/// <summary>
		/// Writes the low byte of the value.
		/// </summary>
		public void WriteByte(int a)
		{
			// Only the low 8 bits are written; 300 becomes 44.
			scratch[0]=(byte)(255 & a);
			WriteRange(scratch,0,1);
		}

		#endregion WriteByte(int a)

		#region WriteUInt16BE(int a)

		/// <summary>
		/// Writes a 16-bit integer, high byte first.
		/// </summary>
		public void WriteUInt16BE(int a)
		{
			scratch[1]=(byte)(255 & a);
			// Example: 0x1234 gives bytes 0x12,0x34.
			scratch[0]=(byte)(255 & a>>8);
			WriteRange(scratch,0,2);
		}

		#endregion WriteUInt16BE(int a)

		#region WriteUInt24BE(int a)

		/// <summary>
		/// Writes a 24-bit integer, high byte first.
		/// </summary>
		public void WriteUInt24BE(int a)
		{
			scratch[2]=(byte)(255 & a);
			scratch[1]=(byte)(255 & a>>8);
			// Bits above 24 are dropped; 0x01020304 gives 0x02,0x03,0x04.
			scratch[0]=(byte)(255 & a>>16);
			WriteRange(scratch,0,3);
		}

		#endregion WriteUInt24BE(int a)

		#region WriteUInt32BE(int a)

		/// <summary>
		/// Writes a 32-bit integer, high byte first.
		/// </summary>
		public void WriteUInt32BE(int a)
		{
			scratch[3]=(byte)(255 & a);
			scratch[2]=(byte)(255 & a>>8);
			scratch[1]=(byte)(255 & a>>16);
			scratch[0]=(byte)(255 & a>>24);
			WriteRange(scratch,0,4);
		}

		#endregion WriteUInt32BE(int a)

		#region WriteUInt64BE(long a)

		/// <summary>
		/// Writes a 64-bit integer, high byte first.
		/// </summary>
		public void WriteUInt64BE(long a)
		{
			scratch[7]=(byte)(255L & a);
			scratch[6]=(byte)(255L & a>>8);
			scratch[5]=(byte)(255L & a>>16);
			scratch[4]=(byte)(255L & a>>24);
			scratch[3]=(byte)(255L & a>>32);
			scratch[2]=(byte)(255L & a>>40);
			scratch[1]=(byte)(255L & a>>48);
			// The shift is arithmetic, but masking keeps each byte right for negative values too.
			scratch[0]=(byte)(255L & a>>56);
			WriteRange(scratch,0,8);
		}

		#endregion WriteUInt64BE(long a)

		#region WriteUInt16(int a)

		/// <summary>
		/// Writes a 16-bit integer, low byte first.
		/// </summary>
		public void WriteUInt16(int a)
		{
			scratch[0]=(byte)(255 & a);
			// Example: 0x1234 gives bytes 0x34,0x12.
			scratch[1]=(byte)(255 & a>>8);
			WriteRange(scratch,0,2);
		}

		#endregion WriteUInt16(int a)

		#region WriteUInt24(int a)

		/// <summary>
		/// Writes a 24-bit integer, low byte first.
		/// </summary>
		public void WriteUInt24(int a)
		{
			scratch[0]=(byte)(255 & a);
			scratch[1]=(byte)(255 & a>>8);
			scratch[2]=(byte)(255 & a>>16);
			WriteRange(scratch,0,3);
		}

		#endregion WriteUInt24(int a)

		#region WriteUInt32(int a)

		/// <summary>
		/// Writes a 32-bit integer, low byte first.
		/// </summary>
		public void WriteUInt32(int a)
		{
			scratch[0]=(byte)(255 & a);
			scratch[1]=(byte)(255 & a>>8);
			scratch[2]=(byte)(255 & a>>16);
			scratch[3]=(byte)(255 & a>>24);
			WriteRange(scratch,0,4);
		}

		#endregion WriteUInt32(int a)

		#region WriteUInt64(long a)

		/// <summary>
		/// Writes a 64-bit integer, low byte first.
		/// </summary>
		public void WriteUInt64(long a)
		{
			scratch[0]=(byte)(255L & a);
			scratch[1]=(byte)(255L & a>>8);
			scratch[2]=(byte)(255L & a>>16);
			scratch[3]=(byte)(255L & a>>24);
			scratch[4]=(byte)(255L & a>>32);
			scratch[5]=(byte)(255L & a>>40);
			scratch[6]=(byte)(255L & a>>48);
			scratch[7]=(byte)(255L & a>>56);
			WriteRange(scratch,0,8);
		}

		#endregion WriteUInt64(long a)

		#region WriteBytes(byte[] a)

		/// <summary>
		/// Writes all bytes of the array.
		/// </summary>
		public void WriteBytes(byte[] a)
		{
			WriteRange(a,0,a.Length);
		}

		#endregion WriteBytes(byte[] a)

		#region WriteString(string a, Encoding b)

		/// <summary>
		/// Writes the string in the given Encoding.
		/// </summary>
		/// <returns>The number of bytes written.</returns>
		public int WriteString(string a, System.Text.Encoding b)
		{
			// A null string gives null bytes, and WriteBytes then fails on the length.
			byte[] bytes=GetStringBytes(a,b);
			WriteBytes(bytes);
			return bytes.Length;
		}

		#endregion WriteString(string a, Encoding b)

		#region WriteSingleBE(float a)

		/// <summary>
		/// Writes a big-endian float.
		/// </summary>
		public void WriteSingleBE(float a)
		{
			byte[] bytes=GetSingleBytes(a);
			// Reverses the platform order; this is big-endian only on little-endian hardware.
			bytes=ReverseBytes(bytes);
			WriteBytes(bytes);
		}

		#endregion WriteSingleBE(float a)

		#region WriteSingle(float a)

		/// <summary>
		/// Writes a float in the platform byte order.
		/// </summary>
		public void WriteSingle(float a)
		{
			byte[] bytes=GetSingleBytes(a);
			WriteBytes(bytes);
		}

		#endregion WriteSingle(float a)

		#region WriteDoubleBE(double a)

		/// <summary>
		/// Writes a big-endian double.
		/// </summary>
		public void WriteDoubleBE(double a)
		{
			byte[] bytes=GetDoubleBytes(a);
			bytes=ReverseBytes(bytes);
			WriteBytes(bytes);
		}

		#endregion WriteDoubleBE(double a)

		#region WriteDouble(double a)

		/// <summary>
		/// Writes a double in the platform byte order.
		/// </summary>
		public void WriteDouble(double a)
		{
			byte[] bytes=GetDoubleBytes(a);
			WriteBytes(bytes);
		}

		#endregion WriteDouble(double a)

		#region GetSingleBytes(float a)

		public static byte[] GetSingleBytes(float a)
		{
			return BitConverter.GetBytes(a);
		}

		#endregion GetSingleBytes(float a)

		#region GetDoubleBytes(double a)

		public static byte[] GetDoubleBytes(double a)
		{
			return BitConverter.GetBytes(a);
		}

		#endregion GetDoubleBytes(double a)

		#region GetStringBytes(String a, Encoding b)

		/// <summary>
		/// Converts String into byte[] according to the Encoding.
		/// </summary>
		/// <param name="a">The String to be converted.</param>
		/// <param name="b">Specifies the Encoding.</param>
		/// <returns>The byte[] converted.</returns>
		public static byte[] GetStringBytes(string a,System.Text.Encoding b)
		{
			if(a==null)
			{
				return (null);
			}
			try
			{
				return (b.GetBytes(a));
			}
			catch(Exception e)
			{
				// Encoding failures are rethrown as IOException with the cause kept.
				throw (new System.IO.IOException((string)null,(Exception)(e)));
			}
		}

		#endregion GetStringBytes(String a, Encoding b)

		#region RaiseWriteError(Exception a)

		/// <summary>
		/// Throws an IOException for a failed write.
		/// </summary>
		/// <param name="a">Exception that caused the failure.</param>
		protected void RaiseWriteError(System.Exception a)
		{
			if(a!=null)
			{
				// Only the message is kept; the original exception is not attached as the cause.
				throw (new System.IO.IOException(a.Message));
			}
			else
			{
				throw (new System.IO.IOException("Cannot write bytes to the stream."));
			}
		}

		#endregion RaiseWriteError(Exception a)

		#region ReverseBytes(byte[] a)

		/// <summary>
		/// Returns a copy of the array in reversed order.
		/// </summary>
		/// <param name="a">The byte array to be converted.</param>
		/// <returns>The array converted.</returns>
		public static byte[] ReverseBytes(byte[] a)
		{
			// Returns a new array; the input is not changed.
			byte[] b=new byte[a.Length];
			int d=a.Length-1;
			foreach(byte i in a)
			{
				b[d--]=i;
			}
			return(b);
		}

		#endregion ReverseBytes(byte[] a)
	}
}
