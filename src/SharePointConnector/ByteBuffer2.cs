/*
 * Growable byte buffer in which the offset field counts the bytes in use. Text is encoded into it
 * with the selected encoding, UTF-8 by default, and read back either as text or as an array
 * trimmed to that count. Set methods replace the contents, while append methods grow the array as
 * needed.
 */
using System;
using System.Text;
namespace SharePointConnector{
internal sealed class ByteBuffer2
{
		private byte[] data;
		private int offset;

		private string encoding_t = Encoding.UTF8.WebName;
		
		internal ByteBuffer2(){
			data = new byte[256];
		}//ByteBuffer2

		internal ByteBuffer2 SetEncoding(string Encoding)
		{
			encoding_t = Encoding;
			return this;
		}//SetEncoding

		/// <summary>
		/// An existing array longer than length is reused; otherwise it is replaced by a clamped
		/// copy. Either way the used length becomes length.
		/// </summary>
		internal ByteBuffer2 SetBytes(byte[] b,  int offset, int length)
		{
			if (data.Length > length)
				ArrayUtil.p(b,offset,data,0,length);
			else
				data = ByteArrayHelper2.SafeSegment(b,offset,length);
			this.offset = length;
			return this;
		}//SetBytes

		internal ByteBuffer2 SetBytesUpTo(byte[] b, int i)
		{
			return SetBytes(b, 0, i);
		}//SetBytesUpTo

		internal ByteBuffer2 SetAll(byte[] b)
		{
			return SetBytesUpTo(b, b.Length);
		}//SetAll

		internal ByteBuffer2 SetString(string s)
		{
			return SetAll(AttributeMatcher.DW(s,encoding_t));
		}//SetString

		internal ByteBuffer2 AppendText(string s)
		{
			return AppendBytes(AttributeMatcher.DW(s,encoding_t));
		}//AppendText

		internal ByteBuffer2 AppendBytes(byte[] b)
		{
			return AppendSegment(b,0,b.Length);
		}//AppendBytes

		/// <summary>
		/// end is exclusive, so end - start bytes are copied; a null array appends nothing.
		/// </summary>
		internal  ByteBuffer2 AppendSegment(byte[] b, int start, int end)
		{
			if (b != null)
			{
				int l = end-start;
				SizeUp(l);
				ArrayUtil.p(b,start,data,offset,l);
				offset+=l;
			}
			return this;
		}//AppendSegment
		private void SizeUp(int l)
		{
			int len = offset+l;
			if (data.Length < len)
			{
				// Grows a quarter beyond what is needed: 250 bytes in use plus 10 more on a
				// 256-byte array allocate 325 bytes.
				byte[] b = new byte[len + len/4];
				ArrayUtil.p(data,0,b,0,offset);
				data = b;
			}
		}//SizeUp

		internal byte[] ToArray()
		{
			byte[] b = new byte[offset];
			ArrayUtil.p(data,0,b,0,offset);
			return b;
		}//ToArray		

		internal byte[] GetRange(int start,int end)
		{
			byte[] b = new byte[end-start];
			ArrayUtil.p(data,start,b,0,end-start);
			return b;
		}//GetRange

		internal int GetLength()
		{
			return offset;
		}//GetLength
		
		public string ToText(){
			try{
				return AttributeMatcher.gN(data,0,offset,encoding_t);
				} catch (Exception e) {
					throw new ParseException("CustomByteBuffer2", AttributeMatcher.GetMessage(e), e);
				}
		}//ToText
	}// ByteBuffer2
}
