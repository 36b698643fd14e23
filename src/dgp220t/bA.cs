using System.Text;

namespace dgp220t
{
	/// <summary>
	/// Decodes UTF-8 bytes, which may arrive split anywhere, into characters for a sink.
	/// </summary>
	internal sealed class bA
	{
		private readonly Decoder decoder = new UTF8Encoding(false).GetDecoder();

		private readonly char[] characters;

		private readonly Nb sink;

		public bA(int size, Nb sink)
		{
			characters = new char[size + 1];
			this.sink = sink;
		}

		public void O(byte[] buffer, int offset, int length)
		{
			while (length > 0)
			{
				int take = System.Math.Min(length, characters.Length - 1);
				int count = decoder.GetChars(buffer, offset, take, characters, 0);
				sink.v(characters, 0, count);
				offset += take;
				length -= take;
			}
		}
	}
}
