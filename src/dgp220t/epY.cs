using System.IO;

namespace dgp220t
{
	/// <summary>
	/// Byte accumulator for input held back between reads.
	/// </summary>
	internal sealed class epY
	{
		private MemoryStream bytes = new MemoryStream();

		public void m(byte[] buffer, int offset, int length)
		{
			bytes.Write(buffer, offset, length);
		}

		public int tt()
		{
			return (int)bytes.Length;
		}

		public byte[] tD()
		{
			return bytes.ToArray();
		}

		public void tK()
		{
			bytes.SetLength(0);
		}
	}
}
