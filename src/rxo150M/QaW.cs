/*
 * Splits a byte buffer into successive chunks, each ending with the delimiter byte 62, and keeps
 * its read position across calls. Q advances to the next chunk, U decodes it as a string and V
 * returns it as raw bytes.
 */
namespace rxo150M
{
    internal sealed class QaW
    {
        public QaW(QSn buffer)
        {
            this.buffer = buffer;
        }

        /// <summary>
        /// Returns false at the buffer's end, and also when the last chunk runs out without the
        /// delimiter; start still marks that tail.
        /// </summary>
        public bool Q()
        {
            int length = this.buffer.Q();
            bool result;
            if (this.position >= length)
            {
                result = false;
            }
            else
            {
                this.start = this.position;
                byte b = 0;
                while (this.position < length)
                {
                    b = this.buffer.G(this.position);
                    this.position++;
                    if (b == 62)
                    {
                        break;
                    }
                }
                result = b == 62;
            }
            return result;
        }

        public string U()
        {
            return QSU.rr(this.buffer.C(this.start, this.position));
        }

        public byte[] V()
        {
            byte[] result;
            // Tests the last byte of the whole buffer, not of the current chunk; an empty buffer
            // gives null.
            if (this.buffer.Q() > 0 && this.buffer.G(this.buffer.Q() - 1) != 62)
            {
                result = this.buffer.C(this.start, this.position);
            }
            else
            {
                result = null;
            }
            return result;
        }

        private QSn buffer;

        private int position = 0;

        private int start = 0;
    }
}
