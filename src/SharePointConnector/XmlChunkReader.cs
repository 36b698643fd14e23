/*
 * Splits a byte buffer into tokens that each end at a '>' byte (0x3E). It also returns the
 * unterminated tail so it can be joined with the next chunk of input.
 */
namespace SharePointConnector
{
    internal sealed class XmlChunkReader
    {
        private byte[] data;
        private int position;
        private int tokenStart;

        public XmlChunkReader(byte[] a)
        {
            this.data = a;
        }

        /// <summary>
        /// Advances from the current position through the next '&gt;'. Returns false when nothing
        /// is left or when the data ends first, leaving tokenStart at the start of that partial
        /// token.
        /// </summary>
        public bool ReadToken()
        {
            int length = this.data.Length;
            if (this.position >= length)
            {
                return false;
            }
            this.tokenStart = this.position;
            byte num2 = 0;
            while (this.position < length)
            {
                num2 = this.data[this.position];
                this.position++;
                if (num2 == 0x3e)
                {
                    break;
                }
            }
            if (num2 == 0x3e)
            {
                return true;
            }
            return false;
        }

        public string GetToken()
        {
            return AttributeMatcher.JS(this.data, this.tokenStart, this.position - this.tokenStart);
        }

        public byte[] GetPendingBytes()
        {
            // Example: for the bytes of "<a><b", the first ReadToken yields "<a>", and the second
            // returns false with tokenStart 3 and position 5, so the two bytes "<b" are returned.
            // A buffer ending in '>' has no tail and gives null.
            if ((this.data.Length == 0) || (this.data[this.data.Length - 1] == 0x3e))
            {
                return null;
            }
            byte[] buffer = new byte[this.position - this.tokenStart];
            ArrayUtil.p(this.data, this.tokenStart, buffer, 0, this.position - this.tokenStart);
            return buffer;
        }
    }
}
