using System.IO;
using System.Text;

namespace SharePointConnector
{
	/// <summary>Writes characters into a byte stream in the given charset.</summary>
	internal class StreamTextWriter
	{
		private readonly StreamWriter writer;

		public StreamTextWriter(ByteSource2 stream, string encoding)
		{
			writer = new StreamWriter(stream, Encoding.GetEncoding(encoding ?? "utf-8"));
		}

		public void Write(char[] buffer, int offset, int count)
		{
			writer.Write(buffer, offset, count);
		}

		public void Flush()
		{
			writer.Flush();
		}
	}
}
