using System.Text;

namespace HubSpotConnector
{
    /// <summary>
    /// Decodes UTF-8 blocks as they arrive: j takes a block, g gives the text decoded since the
    /// last call (a character split over two blocks comes with the second).
    /// </summary>
    internal sealed class ChunkBuffer
    {
        private readonly Decoder decoder = Encoding.UTF8.GetDecoder();
        private readonly StringBuilder text = new StringBuilder();

        public void j(byte[] block)
        {
            char[] chars = new char[decoder.GetCharCount(block, 0, block.Length)];
            decoder.GetChars(block, 0, block.Length, chars, 0);
            text.Append(chars);
        }

        public string g()
        {
            string decoded = text.ToString();
            text.Clear();
            return decoded;
        }
    }
}
