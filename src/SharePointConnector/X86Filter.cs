/*
 * Rewrites addresses after each byte 0xE8 or 0xE9 (value with the low bit cleared equal to 0xE8),
 * converting the following four-byte little-endian field between relative and absolute form.
 * Encoding adds the field's stream offset and decoding subtracts it, so both directions must see
 * the bytes at the same stream offsets. Across calls it keeps the total count of processed bytes
 * and a 3-bit mask of recent matches.
 */
namespace SharePointConnector
{

    sealed class X86Filter : IBranchFilter
    {
        internal int position;
        internal int prevMask;

        public void Reset()
        {
            prevMask = 0;
        }

        /// <summary>
        /// Returns how many bytes were fully processed and adds that to position; the caller passes
        /// the rest again together with new data.
        /// </summary>
        public int Filter(byte[] data, int size, bool encoder)
        {
            int a = BCJ_X86_Conv(data, size, this.position, this.prevMask, encoder);
            this.position += a;
            return a;
        }

        public byte[] GetProperties()
        {
            return new byte[0];
        }

        public void SetProperties(byte[] filterProp)
        {
        }

        /// <summary>
        /// True for 0x00 and 0xFF, the only top-byte values for which a field is converted.
        /// </summary>
        private static bool END_FILTER(int v)
        {
            v &= 0xff;
            return v == 0x00 || v == 0xff;
        }

        private int BCJ_X86_Conv(byte[] data, int size, int pos, int prevMask, bool encoder)
        {
            byte[] s = new byte[]{1, 1, 1, 0, 1, 0, 0, 0};
            byte[] MASK_TO_BIT_NUMBER = new byte[]{0, 1, 2, 2, 3, 3, 3, 3};
            int literal_pos = 0;

            int prev = -1;
            int mask = prevMask & 0x7;

            // Fewer than 5 bytes cannot hold a full match, so nothing is processed.
            if (size < 0x5)
            {
                return 0;
            }

            // pos + literal_pos is then the stream offset just past the 5-byte match.
            pos += 5;

            prev = -1;
            do
            {
                int p = literal_pos;
                // Matches are searched only where 4 bytes follow, so at least the last 4 bytes are
                // left for the next call.
                int limit = size - 4;
                for (; p < limit; p++)
                {
                    if ((data[p] & 0xfe) == 0xe8)
                    {
                        break;
                    }
                }
                literal_pos = p;

                if (p >= limit)
                {
                    break;
                }

                // 直前の e8 から最後に調査した e8 まで差が空いていたら、マスクをリセットする。
                prev = literal_pos - prev;
                // prev is the distance since the previous match. A gap over 3 clears the mask;
                // otherwise the mask is shifted by the gap, and matches that the mask and tables
                // mark are skipped one byte at a time.
                if (prev > 3)
                {
                    mask = 0;
                }
                else
                {
                    mask = (mask << (prev - 1)) & 0x7;
                    if (mask != 0)
                    {
                        byte b = data[p + 4 - MASK_TO_BIT_NUMBER[mask]];
                        if (s[mask] == 0 || END_FILTER(b))
                        {
                            prev = literal_pos;
                            mask = ((mask << 1) & 0x7) | 1;
                            literal_pos++;
                            continue;
                        }
                    }
                }

                prev = literal_pos;

                if (END_FILTER(data[p + 4]))
                {

                    // Assembles bytes p+1 to p+4 as a little-endian 32-bit value.
                    int dest = (int)(data[p + 4] << 24 & 0xff000000 | data[p + 3] << 16 & 0x00ff0000 | data[p + 2] << 8 & 0x0000ff00 | data[p + 1] & 0x000000ff);
                    int src;
                    for (; ; )
                    {
                        if (encoder)
                        {
                            src = (int)(pos + literal_pos + dest);
                        }
                        else
                        {
                            src = dest - (int)(pos + literal_pos);
                        }
                        // With a nonzero mask, the result is checked again: while the byte the
                        // mask selects is 0x00 or 0xFF, dest is XORed and the conversion repeated.
                        if (mask == 0)
                        {
                            break;
                        }

                        int s3 = MASK_TO_BIT_NUMBER[mask] * 8;
                        if (!END_FILTER((src >> (24 - s3)) & 0xff))
                        {
                            break;
                        }

                        dest = src ^ ((1 << (32 - s3)) - 1);
                    }
                    // The top byte becomes 0x00 when bit 24 of the result is 0, and 0xFF when it
                    // is 1. Example: a match at index 95 with position 0 gives pos + literal_pos =
                    // 100, so field 10 00 00 00 encodes to 74 00 00 00, and decoding subtracts 100
                    // again.
                    data[p + 4] = (byte)(~(((src >> 24) & 1) - 1) & 0xff);
                    data[p + 3] = (byte)((src >> 16) & 0xff);
                    data[p + 2] = (byte)((src >> 8) & 0xff);
                    data[p + 1] = (byte)((src) & 0xff);

                    literal_pos += 5;
                }
                else
                {
                    // A match whose top byte is not 0x00 or 0xFF is left unchanged and recorded in
                    // the mask.
                    mask = ((mask << 1) & 0x7) | 1;
                    literal_pos++;
                }
            }
            while (true);

            // ここで返ってきた値を加算して pos を足します。
            prev = literal_pos - prev;
            // The mask is aged by the distance from the last match to the end of the processed
            // data, and saved for the next call.
            this.prevMask = prev > 3 ? 0 : (mask << (prev - 1)) & 0x7;
            return literal_pos;
        }
    }
}
