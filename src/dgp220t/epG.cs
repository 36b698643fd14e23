using System.IO;

namespace dgp220t
{
	/// <summary>
	/// Byte input from a file; vv closes it.
	/// </summary>
	internal sealed class epG : eRb
	{
		private readonly FileStream file;

		public epG(string path)
		{
			file = File.OpenRead(path);
		}

		public int s(byte[] buffer)
		{
			int read = file.Read(buffer, 0, buffer.Length);
			return read == 0 ? -1 : read;
		}

		public void vv()
		{
			file.Dispose();
		}
	}
}
