/*
 * Reversible delta filter. Encoding replaces each byte with its difference from the byte distance
 * positions earlier, and decoding adds it back, both modulo 256. The last distance bytes of each
 * buffer are kept in history, so a stream split over several Filter calls gives the same result as
 * a single call.
 */
namespace SharePointConnector
{

    sealed class DeltaFilter : IBranchFilter
    {
        /// <summary>
        /// Ranges from 1 to 256, set from the single property byte plus 1.
        /// </summary>
        internal int distance = 1;
        internal byte[] history = new byte[256];

        private void init()
        {
            for (int i = 0; i < 256; i++)
            {
                history[i] = 0;
            }
        }

        public void Reset()
        {
            init();
        }

        public int Filter(byte[] buffer, int len, bool encoder)
        {
            if (encoder)
            {
                Encode(history, distance, buffer, len);
            }
            else
            {
                Decode(history, distance, buffer, len);
            }
            return len;
        }

        /// <summary>
        /// A distance of 1 is stored as 0, and 256 as 255.
        /// </summary>
        public byte[] GetProperties()
        {
            byte[] ret = new byte[1];
            ret[0] = (byte)(distance - 1);
            return ret;
        }

        public void SetProperties(byte[] prop)
        {
            if (prop != null && prop.Length != 0)
            {
                distance = 1 + prop[0];
            }
        }

        /// <summary>
        /// Example with distance 1 and zero history: 5, 7, 10 encodes to 5, 2, 3, and Decode turns
        /// that back into 5, 7, 10.
        /// </summary>
        private static void Encode(byte[] table, int loc, byte[] buffer, int len)
        {
            byte[] s = new byte[256];
            arrayCopy(s, 0, table, 0, loc);

            int p = 0;
            int q = 0;

            while (q < len)
            {
                for (p = 0; (p < loc) && (q < len); q++, p++)
                {
                    byte t = buffer[q];
                    buffer[q] = (byte)(t - s[p]);
                    s[p] = t;
                }
            }

            // The working copy is rotated into table so that table[0] pairs with the next call's
            // first byte. With distance 2 and input a, b, c, table becomes b, c.
            if (p == loc)
            {
                p = 0;
            }
            arrayCopy(table, 0, s, p, loc - p);
            arrayCopy(table, loc - p, s, 0, p);
        }

        private static void arrayCopy(byte[] table, int stPos, byte[] buffer, int bp, int len)
        {
            for (int i = 0; i < len; i++)
            {
                table[stPos + i] = buffer[bp + i];
            }
        }

        private static void Decode(byte[] table, int loc, byte[] buffer, int len)
        {
            byte[] s = new byte[256];
            int p = 0;
            arrayCopy(s, 0, table, 0, loc);

            int i = 0;
            while (i < len)
            {
                for (p = 0; (p < loc) && (i < len); i++, p++)
                {
                    s[p] = buffer[i] = (byte)((s[p] + buffer[i]) & 0xff);
                }
            }
            if (p == loc)
            {
                p = 0;
            }

            arrayCopy(table, 0, s, p, loc - p);
            arrayCopy(table, loc - p, s, 0, p);
        }
    }
}
