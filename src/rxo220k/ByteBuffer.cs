using System;
using System.Text;

namespace rxo220k
{
    // Буфер байтів змінної довжини
    class ByteBuffer
    {
        public static byte[] Empty = new byte[0];

        private byte[] buffer;
        private int length;
        private int position;
        /// <summary>
        /// The value -1 means the capacity is not fixed. Clear only shrinks back when a capacity
        /// was given.
        /// </summary>
        private int initialCapacity = -1;
        // Чи потрібен Garbage Collector
        private bool collectGarbage;
        public ByteBuffer()
        {
            buffer = new byte[256];
            initialCapacity = -1;
        }

        public ByteBuffer(string s) : this(WnC.vq(s))
        {

        }
        // Конструктор із масиву байтів
        public ByteBuffer(byte[] data) : this(data, 0, data.Length)
        {
        }

        // Ініціалізує масив байтів
        // data: окремий масив байтів
        // offset: зміщення в масиві байтів
        // count: довжина
        public ByteBuffer(byte[] data, int offset, int count)
        {
            buffer = new byte[256];
            initialCapacity = -1;
            Initialize(data, offset, count);
        }

        // Конструктор із заданою ємністю
        public ByteBuffer(int capacity)
        {
            buffer = new byte[capacity];
            initialCapacity = capacity;
        }

        public int GetPosition()
        {
            return position;
        }

        // Кодування за замовчуванням
        private string encoding = "utf-8";

        // Встановлює кодування, яким рядки записуються в буфер і читаються з нього
        public ByteBuffer SetEncoding(string encodingName)
        {
            encoding = encodingName;
            return this;
        }

        // Очистити
        public void Clear()
        {
            length = 0;
            // Clear keeps the contents and only resets the length. A buffer that grew past its
            // requested capacity is replaced so that memory is released.
            if (initialCapacity != -1 && buffer.Length != initialCapacity)
                buffer = new byte[initialCapacity];
        }

        // Ініціалізувати буфер
        // offset: зміщення в масиві байтів
        public ByteBuffer Initialize(byte[] data, int offset, int count)
        {
            // If the buffer is too small, it is replaced by a copy of the data range.
            if (buffer.Length > count)
                Jly.N(data, offset, buffer, 0, count);
            else buffer = CopyRange(data, offset, count);
            length = count;
            return this;
        }

        // Запис у буфер рядка в поточному кодуванні
        public ByteBuffer Append(string text)
        {
            return Append(WnC.Wg(text, encoding));
        }

        // Запис у буфер масиву байтів
        public ByteBuffer Append(byte[] data)
        {
            return Append(data, 0, data.Length);
        }

        // Запис у буфер частини масиву від start до end
        public ByteBuffer Append(byte[] data, int start, int end)
        {
            if (data != null)
            {
                // The third argument is an end index, not a count, so the bytes copied are end -
                // start.
                int count = end - start;
                EnsureCapacity(count);
                Jly.N(data, start, buffer, length, count);
                length += count;
            }
            return this;
        }

        // Запис у буфер окремого байта
        public ByteBuffer Append(byte value)
        {
            EnsureCapacity(1);
            buffer[length++] = value;
            return this;
        }

        // Видалити символи з позначеного місця масива
        // start: початок 
        // end: кінець 
        public ByteBuffer Remove(int start, int end)
        {
            // A range that is out of bounds or empty is ignored rather than throwing.
            if (0 <= start && start < end && end <= length)
            {
                Jly.N(buffer, end, buffer, start, length - end);
                length -= (end - start);
            }
            return this;
        }

        // Перевіряє, чи є місце для наступних байтів; якщо ні, 
        // збільшує ємність буфера.
        private void EnsureCapacity(int count)
        {
            int required = length + count;
            if (buffer.Length < required)
            {
                // Growth is 25% above the requirement. For example, 256 bytes holding 250 and
                // needing 10 more grows to 260 + 65 = 325.
                byte[] enlarged = new byte[required + required / 4];
                Jly.N(buffer, 0, enlarged, 0, length);
                buffer = enlarged;
                if (collectGarbage) GC.Collect();
            }
        }

        // Отримує кількість байтів буфера
        public int GetLength()
        {
            return length;
        }

        // Збирає новий масив
        public byte[] GetByteArray()
        {
            byte[] a = new byte[length];
            Jly.N(buffer, 0, a, 0, length);
            return a;
        }

        // Повертає копію частини масиву байтів
        // source: масив байтів
        // index: зміщення в масиві
        // count: довжина
        public static byte[] CopyRange(byte[] source, int index, int count)
        {
            if (source == null)
                return Empty;
            if (index < 0)
                index = 0;
            else if (index > source.Length)
                index = source.Length;
            if (count < 0)
                count = 0;
            // The count is clamped so that the copy never reads past the source, and a null source
            // gives the shared empty array.
            if (index + count > source.Length) /* overflow */
                count = source.Length - index;
            return CopyBytes(source, index, count);
        }

        // Повертає копію частини масиву байтів
        // source: масив байтів
        // index: зміщення в масиві
        // count: довжина
        private static byte[] CopyBytes(byte[] source, int index, int count)
        {
            byte[] bytes = new byte[count];
            Jly.N(source, index, bytes, 0, count);
            return bytes;
        }

        static byte[] leadByteMasks = new byte[] { (byte)192, (byte)224, (byte)240, (byte)248, (byte)252 };

        // Отримати String з повних символів UTF-8 і видалити їх з буфера;
        // неповні символи в кінці залишаються в буфері.
        public string TakeUtf8String()
        {
            int numCommitedBytes = 0;
            if (length == 0)
            {
                return "";
            }
            int i = 0;
            do
            {
                // This scans backwards from the end over continuation bytes to the last lead byte
                // and checks whether its sequence is complete.
                byte _byte = buffer[length - 1 - i];
                if ((_byte & 0x80) == 0)
                    break;
                bool found = false;
                // Masks are tested from the longest sequence down so that a lead byte matches its
                // own length. Here j is the sequence length minus one, and if it equals the
                // trailing bytes seen (i), the sequence is complete and nothing is held back.
                for (int j = leadByteMasks.Length; j > 0; j--)
                {
                    if ((_byte & leadByteMasks[j - 1]) == leadByteMasks[j - 1])
                    {
                        numCommitedBytes = j - i == 0 ? 0 : i + 1;
                        found = true;
                        break;
                    }
                }
                if (found)
                {
                    break;
                }
                i++;
            } while (i < length);

            // The trailing bytes of an incomplete character stay in the buffer for the next call
            // and are joined with later data. The decode always uses UTF-8, whatever encoding is
            // set.
            string temp = WnC.p(buffer, 0, length - numCommitedBytes, "utf-8");
            this.Remove(0, length - numCommitedBytes);
            return temp;
        }

        // Отримує рядок масива байтів
        public string ToDefaultString()
        {
            // Code page 0 is the platform default encoding, not the buffer's encoding.
            return System.Text.Encoding.GetEncoding(0).GetString(buffer, 0, length);
        }

        // Отримує рядок масива байтів
        public string GetString()
        {
            return WnC.p(buffer, 0, length, encoding);
        }
    }
}
