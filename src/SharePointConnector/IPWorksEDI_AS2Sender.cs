/*
 * Finds repeated byte runs in an input stream, keeps the circular history a decoder writes into,
 * and wraps several engine objects behind small facades. SlidingWindow reads the stream into one
 * byte array and tracks a logical position that does not change when data is moved down the array.
 * LzEncoder builds on that window with hash tables and a binary tree of earlier positions,
 * reporting (length, distance) candidates for each position and then stepping forward one byte.
 * OutputWindow is the decoding side: it appends literal bytes, copies earlier runs, and writes to
 * its stream when full or on Flush. Each component class owns one engine, forwards setters and
 * getters to it, turns a CodecException into ComponentException or ConnectionCloseException, and
 * passes engine callbacks to an optional listener.
 */
using System;
using System.IO;

namespace SharePointConnector
{
    /// <summary>
    /// Match finder over the inherited window. The call order is SetMode (optional), Initialize,
    /// SetStream2 and Reset2; after that, each FindMatches or SkipMatches call handles the current
    /// position and advances it by one. Stored positions count from 1, so 0 in any hash or tree
    /// slot means empty.
    /// </summary>
    internal sealed class LzEncoder : SlidingWindow, IEncoder, IEncoderProperties
    {
        /// <summary>
        /// Most tree nodes visited for one position. Initialize sets it to 16 plus half the maximum
        /// match length, e.g. 16 + 273/2 = 152.
        /// </summary>
        uint cutValue = 255;
        /// <summary>
        /// True selects the 4-byte main hash with the 2-byte and 3-byte side tables; false selects
        /// a direct 2-byte key with no side tables.
        /// </summary>
        bool useLongHash = true;
        /// <summary>
        /// Fewest bytes that must remain ahead of the position for it to be hashed. Near the end of
        /// the data, positions with fewer bytes left are only stepped over and never enter the
        /// tables.
        /// </summary>
        uint minimumMatch = 4;
        /// <summary>
        /// Start of the main hash area inside hashTable. The 1024 slots of the 2-byte side table
        /// plus the 65536 slots of the 3-byte one give 66560. It is 0 in 2-byte mode.
        /// </summary>
        uint hashOffset = 66560;
        /// <summary>
        /// Must run before Initialize, because Initialize sizes the table from useLongHash and
        /// hashOffset. Any value above 2 picks long mode. With 2 or less, the key is the two bytes
        /// themselves, so both bytes are known equal and directBytes tells the tree walk to start
        /// comparing at byte 2.
        /// </summary>
        public void SetMode(int hashBytes)
        {
            useLongHash = (hashBytes > 2);
            if (useLongHash)
            {
                directBytes = 0;
                minimumMatch = 4;
                hashOffset = 66560;
            }
            else
            {
                directBytes = 2;
                minimumMatch = 3;
                hashOffset = 0;
            }
        }
        public void SetStream2(Stream input)
        {
            SetStream(input);
        }
        public void CloseStream2()
        {
            CloseStream();
        }
        /// <summary>
        /// Must follow Initialize and SetStream2. Reset refills the buffer and the hash heads are
        /// zeroed. ShiftOffsets(-1) raises position from 0 to 1 while bufferStart wraps to
        /// uint.MaxValue, so bufferStart + position still indexes byte 0 and no real position is
        /// ever stored as 0.
        /// </summary>
        public void Reset2()
        {
            Reset();
            Array.Clear(hashTable, 0, (int)hashTableSize);
            cyclicPos = 0;
            ShiftOffsets(-1);
        }
        /// <summary>
        /// Moves the tree slot and the window together. cyclicPos wraps at cyclicSize, so a slot is
        /// reused once its position has left the history range.
        /// </summary>
        public void MovePosition()
        {
            if (++cyclicPos >= cyclicSize)
            {
                cyclicPos = 0;
            }
            Advance();
            // At 2147483647, Normalize lowers every stored position by position - cyclicSize
            // before the uint sums can overflow. Positions older than the history become 0, which
            // reads as empty.
            if (position == 2147483647)
            {
                Normalize();
            }
        }
        /// <summary>
        /// offset is relative to the current position; the only bounds check is the array's own.
        /// </summary>
        public byte GetByte(int offset)
        {
            return PeekByte(offset);
        }
        /// <summary>
        /// Current slot in links. Slot i is the pair links[2*i] and links[2*i+1], holding the two
        /// child positions of the tree node for the position that owns the slot.
        /// </summary>
        uint cyclicPos;
        /// <summary>
        /// distance uses the same minus-one form as the pairs FindMatches writes.
        /// </summary>
        public uint GetMatchLength2(int offset, uint distance, uint limit)
        {
            return GetMatchLength(offset, distance, limit);
        }
        /// <summary>
        /// Bytes loaded from the current position up to the end of the buffered data.
        /// </summary>
        public uint GetAvailable2()
        {
            return GetAvailable();
        }
        /// <summary>
        /// Number of tree slots: history size plus one, so every position within the history has
        /// its own slot.
        /// </summary>
        uint cyclicSize;
        /// <summary>
        /// Longest match FindMatches reports; byte comparison stops at this length.
        /// </summary>
        uint maxMatchLength;
        uint[] links;
        /// <summary>
        /// In long mode, slots 0..1023 are the 2-byte side table, 1024..66559 the 3-byte table, and
        /// the main heads start at hashOffset. Each slot keeps the most recent position with that
        /// hash.
        /// </summary>
        uint[] hashTable;
        /// <summary>
        /// Mask for the main hash, always of the form 2^n - 1.
        /// </summary>
        uint hashMask;
        uint hashTableSize;
        /// <summary>
        /// Sizes the window, tree and tables. Calling it again with equal sizes reuses the arrays.
        /// keepBefore and keepAfter add to the history and lookahead regions of the buffer.
        /// </summary>
        public void Initialize(uint historySize, uint keepBefore, uint matchMax, uint keepAfter)
        {
            if (historySize > 2147483391)
            {
                throw new Exception();
            }
            cutValue = (uint)(16 + (matchMax >> 1));
            // Extra room so MoveBlock does not run on every step: half the total of history and
            // lookahead, plus 256.
            uint reserve = (uint)((historySize + keepBefore + matchMax + keepAfter) / 2 + 256);
            Allocate(historySize + keepBefore, matchMax + keepAfter, reserve);
            this.maxMatchLength = matchMax;
            uint size = historySize + 1;
            if (cyclicSize != size)
            {
                // Two uints per slot, one for each child.
                links = new uint[(cyclicSize = size) * 2];
            }
            uint hashSize = 65536;
            if (useLongHash)
            {
                // Sets every bit below the top bit of historySize - 1, then halves the result. For
                // 4194304: 4194303 is already 0x3FFFFF, which halves to 0x1FFFFF and covers 65535.
                // The mask is then 0x1FFFFF, and the table gets 2097152 + 66560 = 2163712 slots.
                hashSize = historySize - 1;
                hashSize |= hashSize >> 1;
                hashSize |= hashSize >> 2;
                hashSize |= hashSize >> 4;
                hashSize |= hashSize >> 8;
                hashSize >>= 1;
                // Keeps the mask at 16 bits or more, so small histories still get a 65536-slot
                // main table.
                hashSize |= 65535;
                // Halves very large masks once more to cap the table size.
                if (hashSize > 16777216)
                {
                    hashSize >>= 1;
                }
                hashMask = hashSize;
                hashSize++;
                hashSize += hashOffset;
            }
            // In 2-byte mode the table has 65536 slots, one per two-byte key, and hashMask is not
            // used.
            if (hashSize != hashTableSize)
            {
                hashTable = new uint[(int)(hashTableSize = hashSize)];
            }
        }
        uint directBytes;
        /// <summary>
        /// Writes (length, distance - 1) pairs into distances with strictly increasing lengths. It
        /// returns how many uints were written, twice the number of matches, and the array must
        /// have room for every pair. Example: a 5-byte match 40 bytes back stores 5 and 39. The
        /// call also inserts the current position into the tree and advances, so every position
        /// must pass through this method or SkipMatches.
        /// </summary>
        public uint FindMatches(uint[] distances)
        {
            uint lengthLimit;
            // Caps matches at maxMatchLength, or at the bytes left when the buffered data ends
            // sooner.
            if ((position + maxMatchLength) <= bufferEnd)
            {
                lengthLimit = (uint)maxMatchLength;
            }
            else
            {
                lengthLimit = (uint)(bufferEnd - position);
                // Too few bytes left to hash. The position is stepped over without being inserted,
                // and 0 is returned.
                if (lengthLimit < minimumMatch)
                {
                    MovePosition();
                    return 0;
                }
            }
            uint count = 0;
            // Candidates at or below this position are outside the history. The same test rejects
            // empty slots, which hold 0.
            uint matchMinPos = (position > cyclicSize) ? (position - cyclicSize) : 0;
            uint cur = bufferStart + position;
            // Longest length recorded so far. A candidate is reported only when it beats this,
            // which keeps the reported lengths increasing.
            uint maxLen = 1;
            uint hashValue;
            uint hash2 = 0;
            uint hash3 = 0;
            if (useLongHash)
            {
                // Builds three hashes from the same bytes: hash2 from two bytes (10 bits), hash3
                // from three (16 bits), and hashValue from four, masked by hashMask. Shift binds
                // tighter than ^, so each shifted byte is shifted before the xor.
                uint temp = Crc32Hash.A[buffer[(int)cur]] ^ buffer[(int)cur + 1];
                hash2 = temp & 1023;
                int temp3 = (int)(temp ^ (uint)buffer[(int)cur + 2] << 8);
                hash3 = (uint)(temp3 & 65535);
                hashValue = (uint)(((uint)temp3 ^ (uint)Crc32Hash.A[buffer[(int)cur + 3]] << 5) & hashMask);
            }
            else
            {
                // The 2-byte key is the first byte in the low 8 bits and the second in the high 8,
                // so equal keys mean equal bytes.
                hashValue = (uint)(buffer[(int)cur] ^ (uint)buffer[(int)cur + 1] << 8);
            }
            // Head of the chain for this hash, read before the slot is overwritten with the
            // current position.
            uint curMatch = hashTable[hashOffset + hashValue];
            uint ptr1, ptr0, len1, len0, remaining;
            if (useLongHash)
            {
                // The side tables supply short candidates the tree may not reach. Both slots are
                // updated to the current position after their old values are read.
                uint match2 = hashTable[hash2];
                uint match3 = (uint)hashTable[1024 + hash3];
                hashTable[hash2] = position;
                hashTable[1024 + hash3] = position;
                // Compares only the first byte here; the hash stands in for the rest.
                if (match2 > matchMinPos && buffer[(int)(bufferStart + match2)] == buffer[(int)cur])
                {
                    distances[count++] = maxLen = 2;
                    distances[count++] = (uint)(position - match2 - 1);
                }
                if (match3 > matchMinPos && buffer[(int)(bufferStart + match3)] == buffer[(int)cur])
                {
                    // The same earlier position matched both side tables, so its length-2 pair is
                    // removed and replaced by the length-3 pair.
                    if (match3 == match2)
                    {
                        count -= 2;
                    }
                    distances[count++] = maxLen = 3;
                    distances[count++] = position - match3 - 1;
                    match2 = match3;
                }
                // If the last short candidate is also the tree head, its pair is dropped and
                // maxLen reset to 1, because the tree walk below reports that position with its
                // full length.
                if (count > 0 && match2 == curMatch)
                {
                    count -= 2;
                    maxLen = 1;
                }
            }
            hashTable[hashOffset + hashValue] = position;
            // ptr1 and ptr0 are the open child links where the next larger and smaller nodes will
            // hang. They start at the current position's own slot, so the current position becomes
            // the root of the tree.
            ptr1 = (cyclicPos << 1) + 1;
            ptr0 = cyclicPos << 1;
            // Bytes already known equal for every node on each side: directBytes in 2-byte mode, 0
            // in long mode.
            len1 = len0 = (uint)directBytes;
            // The tree walk records a candidate only after byte len matches. In 2-byte mode, a
            // head whose third byte differs would therefore be missed, so it is recorded here as a
            // 2-byte match.
            if (directBytes > 0 && curMatch > matchMinPos && buffer[(int)(bufferStart + curMatch + directBytes)] != buffer[(int)(cur + directBytes)])
            {
                distances[count++] = maxLen = directBytes;
                distances[count++] = (uint)(position - curMatch - 1);
            }
            // Visit budget. When it runs out, or the chain reaches a position outside the history,
            // both open links are closed with 0.
            remaining = cutValue;
            do
            {
                if (curMatch <= matchMinPos || remaining-- == 0)
                {
                    links[ptr1] = links[ptr0] = 0;
                    break;
                }
                uint delta = position - curMatch;
                // Slot of the candidate, counted back from cyclicPos with wraparound. Example:
                // cyclicPos 10, delta 40 and cyclicSize 1001 give 10 - 40 + 1001 = 971, so its
                // links are 1942 and 1943.
                uint cyclicIndex = (delta <= cyclicPos) ? cyclicPos - delta : cyclicPos - delta + cyclicSize;
                cyclicIndex <<= 1;
                uint matchStart = bufferStart + curMatch;
                // Every node between the two bounds shares at least the shorter of their known
                // prefixes, so comparison can start there.
                uint len = Math.Min(len1, len0);
                if (buffer[(int)(matchStart + len)] == buffer[(int)(cur + len)])
                {
                    // Extends the match until a byte differs or the limit is reached; len then
                    // holds the match length.
                    while ((len = len + 1) != lengthLimit)
                    {
                        if (buffer[(int)(matchStart + len)] != buffer[(int)(cur + len)])
                        {
                            break;
                        }
                    }
                    if (maxLen < len)
                    {
                        distances[count++] = maxLen = len;
                        distances[count++] = delta - 1;
                        // At full length the candidate's children become the current node's. This
                        // unlinks the older equal node, so the tree never holds two
                        // full-length-equal entries.
                        if (len == lengthLimit)
                        {
                            links[ptr0] = links[cyclicIndex];
                            links[ptr1] = links[cyclicIndex + 1];
                            break;
                        }
                    }
                }
                // Orders by the first differing byte. A smaller candidate hangs on the ptr0 side
                // and the walk moves to its larger child; otherwise it hangs on the ptr1 side and
                // the walk moves to its smaller child.
                if (buffer[(int)(matchStart + len)] < buffer[(int)(cur + len)])
                {
                    links[ptr0] = curMatch; ptr0 = cyclicIndex + 1; curMatch = links[ptr0]; len0 = len;
                }
                else
                {
                    links[ptr1] = curMatch; ptr1 = cyclicIndex; curMatch = links[ptr1]; len1 = len;
                }
            }
            while (true);
            // Advances whether or not any match was found.
            MovePosition();
            return count;
        }
        /// <summary>
        /// Applies the same tree and table update as FindMatches to count consecutive positions
        /// without collecting matches. count must be at least 1: the body runs before the test, and
        /// a 0 would wrap on the first decrement.
        /// </summary>
        public void SkipMatches(uint count)
        {
            do
            {
                uint lengthLimit;
                if ((position + maxMatchLength) <= bufferEnd)
                {
                    lengthLimit = (uint)maxMatchLength;
                }
                else
                {
                    lengthLimit = (uint)(bufferEnd - position);
                    if (lengthLimit < minimumMatch)
                    {
                        MovePosition();
                        // In a do-while, continue jumps to the loop test, so the skipped position
                        // still counts toward count.
                        continue;
                    }
                }
                uint matchMinPos = (position > cyclicSize) ? (position - cyclicSize) : 0;
                uint cur = bufferStart + position;
                uint hashValue, curMatch, ptr1, ptr0, len1, len0, remaining;
                if (useLongHash)
                {
                    uint temp = Crc32Hash.A[buffer[(int)cur]] ^ buffer[(int)cur + 1];
                    uint hash2 = temp & 1023;
                    // The side tables still receive the current position, so later FindMatches
                    // calls see it.
                    hashTable[(int)hash2] = position;
                    int temp3 = (int)(temp ^ (uint)buffer[(int)cur + 2] << 8);
                    uint hash3 = (uint)(temp3 & 65535);
                    hashTable[1024 + (int)hash3] = position;
                    hashValue = (uint)(((uint)temp3 ^ (uint)Crc32Hash.A[buffer[(int)cur + 3]] << 5) & hashMask);
                }
                else
                {
                    hashValue = (uint)(buffer[(int)cur] ^ (uint)buffer[(int)cur + 1] << 8);
                }
                curMatch = hashTable[hashOffset + hashValue];
                hashTable[hashOffset + hashValue] = position;
                ptr1 = (cyclicPos << 1) + 1;
                ptr0 = cyclicPos << 1;
                len0 = len1 = (uint)directBytes;
                remaining = cutValue;
                do
                {
                    if (curMatch <= matchMinPos || remaining-- == 0)
                    {
                        links[ptr1] = links[ptr0] = 0;
                        break;
                    }
                    uint delta = position - curMatch;
                    uint cyclicIndex = (delta <= cyclicPos) ? cyclicPos - delta : cyclicPos - delta + cyclicSize;
                    cyclicIndex <<= 1;
                    uint matchStart = bufferStart + curMatch;
                    uint len = Math.Min(len1, len0);
                    if (buffer[(int)(matchStart + len)] == buffer[(int)(cur + len)])
                    {
                        while ((len = len + 1) != lengthLimit)
                        {
                            if (buffer[(int)(matchStart + len)] != buffer[(int)(cur + len)])
                            {
                                break;
                            }
                        }
                        // A full-length match replaces the older node, as in FindMatches.
                        if (len == lengthLimit)
                        {
                            links[ptr0] = links[cyclicIndex];
                            links[ptr1] = links[cyclicIndex + 1];
                            break;
                        }
                    }
                    if (buffer[(int)(matchStart + len)] < buffer[(int)(cur + len)])
                    {
                        links[ptr0] = curMatch; ptr0 = cyclicIndex + 1; curMatch = links[ptr0]; len0 = len;
                    }
                    else
                    {
                        links[ptr1] = curMatch; ptr1 = cyclicIndex; curMatch = links[ptr1]; len1 = len;
                    }
                }
                while (true);
                MovePosition();
            }
            while (--count != 0);
        }
        /// <summary>
        /// Lowers the first count entries by subValue. Any entry at or below subValue becomes 0,
        /// meaning empty, instead of wrapping.
        /// </summary>
        private void NormalizeLinks(uint[] items, uint count, uint subValue)
        {
            for (uint index = 0; index < count; index++)
            {
                uint value = items[index];
                if (value <= subValue)
                {
                    value = 0;
                }
                else
                {
                    value -= subValue;
                }
                items[index] = value;
            }
        }
        /// <summary>
        /// Lowers every stored position and the window offsets by position - cyclicSize. position
        /// becomes cyclicSize, while bufferStart + position still indexes the same byte.
        /// </summary>
        private void Normalize()
        {
            uint subValue = position - cyclicSize;
            NormalizeLinks(links, cyclicSize * 2, subValue);
            NormalizeLinks(hashTable, hashTableSize, subValue);
            ShiftOffsets((int)subValue);
        }
    }
    /// <summary>
    /// Input window. The buffer holds up to keepBefore bytes behind the position and keepAfter
    /// bytes ahead of it. position and bufferEnd are counted from bufferStart, which may wrap as a
    /// uint; the sum is always the array index.
    /// </summary>
    internal class SlidingWindow
    {
        public byte[] buffer;
        Stream stream;
        /// <summary>
        /// Last position that still has keepAfter bytes loaded ahead of it; going past it makes
        /// Advance refill. After the stream ends it marks the end of usable data.
        /// </summary>
        uint positionLimit;
        bool streamEnded;
        /// <summary>
        /// Array index past which Advance moves data down: bufferTotal minus keepAfter.
        /// </summary>
        uint blockLimit;
        /// <summary>
        /// Array index of logical position 0.
        /// </summary>
        public uint bufferStart;
        /// <summary>
        /// Length of buffer.
        /// </summary>
        public uint bufferTotal;
        public uint position;
        uint keepBefore;
        uint keepAfter;
        /// <summary>
        /// Logical position one past the last byte read.
        /// </summary>
        public uint bufferEnd;
        /// <summary>
        /// Moves the live data to the start of the array, keeping keepBefore bytes plus one behind
        /// the current position. bufferStart drops by the same amount, so logical positions do not
        /// change. Example: bufferStart 0, position 5000, keepBefore 4096 gives offset 903; bytes
        /// from 903 move to 0, bufferStart wraps to -903, and bufferStart + position becomes 4097.
        /// </summary>
        public void MoveBlock()
        {
            uint offset = bufferStart + position - keepBefore;
            if (offset > 0)
            {
                offset--;
            }
            uint numBytes = bufferStart + bufferEnd - offset;
            // Copies forward one byte at a time. The destination is always below the source, so
            // the overlapping ranges copy correctly.
            for (uint index = 0; index < numBytes; index++)
            {
                buffer[index] = buffer[offset + index];
            }
            bufferStart -= offset;
        }
        /// <summary>
        /// Fills the free tail of the array from the stream until it is full or Read returns 0.
        /// Once the end has been seen, it returns at once.
        /// </summary>
        public virtual void ReadBlock()
        {
            if (streamEnded)
            {
                return;
            }
            while (true)
            {
                // Free bytes after the data: bufferTotal - (bufferStart + bufferEnd).
                int size = 0 - (int)bufferStart + (int)bufferTotal - (int)bufferEnd;
                if (size == 0)
                {
                    return;
                }
                int read = stream.Read(buffer, (int)(bufferStart + bufferEnd), size);
                if (read == 0)
                {
                    // At end of stream every loaded byte becomes reachable, limited to the part
                    // below blockLimit.
                    positionLimit = bufferEnd;
                    if (bufferStart + positionLimit > blockLimit)
                    {
                        positionLimit = blockLimit - bufferStart;
                    }
                    streamEnded = true;
                    return;
                }
                bufferEnd += (uint)read;
                // Positions with at least keepAfter bytes loaded ahead of them may be visited.
                if (bufferEnd >= (position + keepAfter))
                {
                    positionLimit = (uint)(bufferEnd - keepAfter);
                }
            }
        }
        private void FreeBuffer()
        {
            buffer = null;
        }
        /// <summary>
        /// Reuses the array when the total size matches; otherwise replaces it. blockLimit is set
        /// again either way.
        /// </summary>
        public void Allocate(uint before, uint after, uint reserve)
        {
            keepBefore = before;
            keepAfter = after;
            uint size = before + after + reserve;
            if (buffer == null || bufferTotal != size)
            {
                FreeBuffer();
                bufferTotal = size;
                buffer = new byte[bufferTotal];
            }
            blockLimit = bufferTotal - after;
        }
        public void SetStream(Stream input)
        {
            stream = input;
        }
        public void CloseStream()
        {
            stream = null;
        }
        /// <summary>
        /// Starts over with all offsets at 0 and reads the first block; SetStream must come first.
        /// </summary>
        public void Reset()
        {
            bufferStart = position = bufferEnd = 0;
            streamEnded = false;
            ReadBlock();
        }
        /// <summary>
        /// Refills only after going past positionLimit. Data is moved down first when the array
        /// index has entered the lookahead area at the end of the array.
        /// </summary>
        public void Advance()
        {
            position++;
            if (position > positionLimit)
            {
                if ((bufferStart + position) > blockLimit)
                {
                    this.MoveBlock();
                }
                ReadBlock();
            }
        }
        public byte PeekByte(int offset)
        {
            return buffer[bufferStart + position + offset];
        }
        /// <summary>
        /// Counts bytes that equal the byte distance + 1 back, starting offset bytes ahead of the
        /// position, up to limit. After end of stream, limit is cut to the data left. Example:
        /// distance 0 compares each byte with the one before it.
        /// </summary>
        public uint GetMatchLength(int offset, uint distance, uint limit)
        {
            if (streamEnded && (position + offset + limit > bufferEnd))
            {
                limit = (uint)(bufferEnd - (position + offset));
            }
            distance++;
            uint start = bufferStart + position + (uint)offset;
            uint length = 0;
            for (; length < limit && buffer[start + length] == buffer[start + length - distance]; length++)
            {
            }
            return length;
        }
        public uint GetAvailable()
        {
            return bufferEnd - position;
        }
        /// <summary>
        /// Subtracts from position, positionLimit and bufferEnd and adds to bufferStart, so array
        /// indices stay the same. Reset2 passes -1, which uint wraparound turns into a shift up by
        /// one.
        /// </summary>
        public void ShiftOffsets(int subValue)
        {
            bufferStart += (uint)subValue;
            positionLimit -= (uint)subValue;
            position -= (uint)subValue;
            bufferEnd -= (uint)subValue;
        }
    }
    /// <summary>
    /// Decoder output history. Bytes go into a circular window and reach the stream in order;
    /// writePos wraps to 0 only inside Flush.
    /// </summary>
    internal sealed class OutputWindow
    {
        byte[] window;
        uint writePos;
        uint windowSize;
        /// <summary>
        /// Index up to which window contents have been written to the stream.
        /// </summary>
        uint flushedPos;
        Stream stream;
        public uint processedBytes;
        /// <summary>
        /// Allocates only when the size changes, and always resets both positions.
        /// </summary>
        public void Initialize(uint size)
        {
            if (windowSize != size)
            {
                window = new byte[size];
            }
            windowSize = size;
            writePos = flushedPos = 0;
        }
        /// <summary>
        /// Flushes to the previous stream first. With solid false, the positions and processedBytes
        /// reset. With solid true, the positions are kept, so later copies can still refer to the
        /// previous output's bytes.
        /// </summary>
        public void SetOutput(Stream output, bool solid)
        {
            this.Close();
            stream = output;
            if (!solid)
            {
                flushedPos = writePos = processedBytes = 0;
            }
        }
        public void Close()
        {
            this.Flush();
            stream = null;
        }
        /// <summary>
        /// Writes the bytes between flushedPos and writePos. When the window end has been reached,
        /// writing restarts at index 0.
        /// </summary>
        public void Flush()
        {
            uint size = writePos - flushedPos;
            if (size == 0)
            {
                return;
            }
            stream.Write(window, (int)flushedPos, (int)size);
            if (writePos >= windowSize)
            {
                writePos = 0;
            }
            flushedPos = writePos;
        }
        /// <summary>
        /// distance is one less than the back distance, as in the encoder's pairs. Example:
        /// windowSize 4096, writePos 10, distance 20 gives 10 - 21, which wraps to a huge uint;
        /// adding 4096 gives 4085.
        /// </summary>
        public void CopyMatch(uint distance, uint length)
        {
            uint source = writePos - distance - 1;
            if (source >= windowSize)
            {
                source += windowSize;
            }
            // Copies one byte at a time, so a length longer than distance + 1 repeats the pattern;
            // e.g. distance 0 with length 5 repeats the last byte five times. The source wraps
            // here, and the write side wraps through Flush.
            while (length-- > 0)
            {
                if (source >= windowSize)
                {
                    source = 0;
                }
                window[writePos++] = window[source++];
                if (writePos >= windowSize)
                {
                    this.Flush();
                }
            }
        }
        public void PutByte(byte value)
        {
            window[writePos++] = value;
            if (writePos >= windowSize)
            {
                this.Flush();
            }
        }
        /// <summary>
        /// Applies the same wrap rule as CopyMatch and reads without changing any state.
        /// </summary>
        public byte GetByteAt(uint distance)
        {
            uint index = writePos - distance - 1;
            if (index >= windowSize)
            {
                index += windowSize;
            }
            return window[index];
        }
    }
    /// <summary>
    /// Exception used by NativeComponent and StringComponent. When built from a CodecException, the
    /// value of inner.y() becomes the message and inner.D() becomes errorCode; otherwise errorCode
    /// stays -1.
    /// </summary>
    internal class ComponentException : Exception
    {
        private int errorCode = -1;
        public ComponentException()
        {
        }
        internal ComponentException(CodecException inner)
            : this(inner.y(), inner)
        {
        }
        public ComponentException(string message, Exception inner)
            : base(message, inner)
        {
            if (inner != null && inner is CodecException)
            {
                errorCode = ((CodecException)inner).D();
            }
        }
    }
    /// <summary>
    /// Facade over one WorkbookSettingsBridge. Setters and some getters convert a CodecException
    /// into ComponentException, while the other getters let exceptions through unchanged. Callbacks
    /// go to an optional DriverHandle.
    /// </summary>
    internal class NativeComponent : IWorkbookSource, IDisposable
    {
        WorkbookSettingsBridge settings;
        DriverHandle listener;
        public NativeComponent()
            : this(null)
        {
        }
        public NativeComponent(DriverHandle handle)
            : this(handle, null)
        {
        }
        /// <summary>
        /// owner defaults to this instance. A CodecException during setup is caught, so
        /// construction does not fail; settings stays null only if the bridge constructor itself
        /// throws.
        /// </summary>
        public NativeComponent(DriverHandle handle, object owner)
            : base()
        {
            listener = handle;
            try
            {
                settings = new WorkbookSettingsBridge(this, ((owner == null)) ? ((object)this) : owner);
                settings.SetIndex(0);
                settings.SetValue("");
            }
            catch (CodecException)
            {
            }
        }
        /// <summary>
        /// Clears and drops the bridge. A second call does nothing, and other members cannot be
        /// used afterwards.
        /// </summary>
        public void Dispose()
        {
            if (settings != null)
            {
                settings.Clear();
                settings = null;
            }
        }
        public void SetListener(DriverHandle handle)
        {
            listener = handle;
        }
        /// <summary>
        /// Unlike the setters, this getter does not convert exceptions.
        /// </summary>
        public string GetLastMessage()
        {
            return settings.GetName();
        }
        public void SetText(string value)
        {
            try
            {
                settings.SetTitle(value);
            }
            catch (CodecException ex)
            {
                throw new ComponentException(ex);
            }
        }
        public int GetCount()
        {
            return settings.GetCount();
        }
        public void SetNumber(int value)
        {
            try
            {
                settings.SetIndex(value);
            }
            catch (CodecException ex)
            {
                throw new ComponentException(ex);
            }
        }
        public string GetResult()
        {
            return settings.GetRange();
        }
        public void SetName(string value)
        {
            try
            {
                settings.SetRange(value);
            }
            catch (CodecException ex)
            {
                throw new ComponentException(ex);
            }
        }
        public void SetFlag(bool value)
        {
            try
            {
                settings.SetEnabled(value);
            }
            catch (CodecException ex)
            {
                throw new ComponentException(ex);
            }
        }
        public int GetStatus()
        {
            return settings.GetOffset();
        }
        public int GetIndex()
        {
            return settings.GetOrdinal();
        }
        public void SetIndex(int value)
        {
            try
            {
                settings.SetLimit(value);
            }
            catch (CodecException ex)
            {
                throw new ComponentException(ex);
            }
        }
        public string GetRecord()
        {
            return settings.GetFormat();
        }
        public void SetHeader(string value)
        {
            try
            {
                settings.SetFormat(value);
            }
            catch (CodecException ex)
            {
                throw new ComponentException(ex);
            }
        }
        public bool IsReady()
        {
            return settings.IsEnabled();
        }
        public string GetValue(string name)
        {
            try
            {
                return settings.Configure(name);
            }
            catch (CodecException ex)
            {
                throw new ComponentException(ex);
            }
        }
        public void SetRange(int first, int second)
        {
            try
            {
                settings.SetSpan(first, second);
            }
            catch (CodecException ex)
            {
                throw new ComponentException(ex);
            }
        }
        public void SetLimit(int first, int second)
        {
            try
            {
                settings.SetLimits(first, second);
            }
            catch (CodecException ex)
            {
                throw new ComponentException(ex);
            }
        }
        public void Clear()
        {
            try
            {
                settings.ApplyOrdinal();
            }
            catch (CodecException ex)
            {
                throw new ComponentException(ex);
            }
        }
        public string GetAll()
        {
            try
            {
                return settings.GetLocation();
            }
            catch (CodecException ex)
            {
                throw new ComponentException(ex);
            }
        }
        public int ReadCount(int index)
        {
            try
            {
                return settings.GetStyleIndex(index);
            }
            catch (CodecException ex)
            {
                throw new ComponentException(ex);
            }
        }
        public void SetPair(int first, int second)
        {
            try
            {
                settings.SetBounds(first, second);
            }
            catch (CodecException ex)
            {
                throw new ComponentException(ex);
            }
        }
        public void ApplyPair(int first, int second)
        {
            try
            {
                settings.SetExtent(first, second);
            }
            catch (CodecException ex)
            {
                throw new ComponentException(ex);
            }
        }
        public void ApplyOption(int value)
        {
            try
            {
                settings.SetDepth(value);
            }
            catch (CodecException ex)
            {
                throw new ComponentException(ex);
            }
        }
        public void SetOption(string value)
        {
            try
            {
                settings.SetText(value);
            }
            catch (CodecException ex)
            {
                throw new ComponentException(ex);
            }
        }
        public void Commit()
        {
            try
            {
                settings.ResetFlag();
            }
            catch (CodecException ex)
            {
                throw new ComponentException(ex);
            }
        }
        public void Append(string value)
        {
            try
            {
                settings.SetDescription(value);
            }
            catch (CodecException ex)
            {
                throw new ComponentException(ex);
            }
        }
        public void SetDimensions(int first, int second, int third, int fourth)
        {
            try
            {
                settings.SetRegion(first, second, third, fourth);
            }
            catch (CodecException ex)
            {
                throw new ComponentException(ex);
            }
        }
        public void SetItem(int index, string value)
        {
            try
            {
                settings.SetCell(index, value);
            }
            catch (CodecException ex)
            {
                throw new ComponentException(ex);
            }
        }
        /// <summary>
        /// The cast throws InvalidCastException unless input is a ByteSource2 or null; only a
        /// CodecException is converted.
        /// </summary>
        public void ReadStream(Stream input)
        {
            try
            {
                settings.Apply((ByteSource2)input);
            }
            catch (CodecException ex)
            {
                throw new ComponentException(ex);
            }
        }
        /// <summary>
        /// Virtual, so a subclass can handle the event itself. With no listener set, the event is
        /// dropped.
        /// </summary>
        public virtual void OnLog(int level, string message)
        {
            if (listener != null)
            {
                listener.XN(level, message);
            }
        }
        public virtual void OnMessage(string name, string text, string[] values)
        {
            if (listener != null)
            {
                listener.Fu(name, text, values);
            }
        }
    }
    /// <summary>
    /// Same facade pattern over a WorkbookSession, with progress callbacks going to an optional
    /// SessionHandle.
    /// </summary>
    internal class StringComponent : ErrorReporter, IDisposable
    {
        WorkbookSession session;
        SessionHandle listener;
        public StringComponent()
            : this(null)
        {
        }
        public StringComponent(SessionHandle handle)
            : this(handle, null)
        {
        }
        public StringComponent(SessionHandle handle, object owner)
            : base()
        {
            listener = handle;
            try
            {
                // owner defaults to this instance. A CodecException is caught, leaving session
                // null if the constructor throws.
                session = new WorkbookSession(this, ((owner == null)) ? ((object)this) : owner);
            }
            catch (CodecException)
            {
            }
        }
        /// <summary>
        /// Only drops the reference; the session is not closed here.
        /// </summary>
        public void Dispose()
        {
            if (session != null)
            {
                session = null;
            }
        }
        public string GetResponse()
        {
            return session.GetDimension();
        }
        public string GetHeader()
        {
            return session.GetCellType();
        }
        public int GetLength()
        {
            return session.GetColumnCount();
        }
        public int GetOffset()
        {
            return session.GetRowCount();
        }
        public void Execute()
        {
            try
            {
                session.Close();
            }
            catch (CodecException ex)
            {
                throw new ComponentException(ex);
            }
        }
        public string Transform(string name)
        {
            try
            {
                return session.GetConfigValue(name);
            }
            catch (CodecException ex)
            {
                throw new ComponentException(ex);
            }
        }
        public string ReadAll()
        {
            try
            {
                return session.GetSharedStrings();
            }
            catch (CodecException ex)
            {
                throw new ComponentException(ex);
            }
        }
        public string ReadChunk(int index)
        {
            try
            {
                return session.GetCellText(index);
            }
            catch (CodecException ex)
            {
                throw new ComponentException(ex);
            }
        }
        public void WriteText(string value)
        {
            try
            {
                session.SelectSheet(value);
            }
            catch (CodecException ex)
            {
                throw new ComponentException(ex);
            }
        }
        public bool IsComplete()
        {
            try
            {
                return session.HasCells();
            }
            catch (CodecException ex)
            {
                throw new ComponentException(ex);
            }
        }
        public void SetPath(string path)
        {
            try
            {
                session.SetFileName(path);
            }
            catch (CodecException ex)
            {
                throw new ComponentException(ex);
            }
        }
        public void SetStream(Stream input)
        {
            try
            {
                // The cast throws InvalidCastException unless input is a ByteSource2 or null.
                session.SetInputStream((ByteSource2)input);
            }
            catch (CodecException ex)
            {
                throw new ComponentException(ex);
            }
        }
        public virtual void OnProgress(int code, string message)
        {
            if (listener != null)
            {
                listener.XX(code, message);
            }
        }
    }
    /// <summary>
    /// Adds only constructors; the parameterless form passes null to the base.
    /// </summary>
    internal class ConfigAdapter : ConnectionStringBuilder
    {
        public ConfigAdapter()
            : this(null)
        {
        }
        public ConfigAdapter(FileSource source)
            : base(source)
        {
        }
    }
    /// <summary>
    /// Adds only constructors; the parameterless form passes a null listener.
    /// </summary>
    internal class FilterAdapter : SslComponentNovemberTwo
    {
        public FilterAdapter()
            : this(null)
        {
        }
        public FilterAdapter(IFilterListener filterListener)
            : base(filterListener)
        {
        }
    }
    /// <summary>
    /// Adds constructors and one helper; the parameterless form passes a null handler.
    /// </summary>
    internal class TextAdapter : SslComponentPapaTwo
    {
        public TextAdapter()
            : this(null)
        {
        }
        public TextAdapter(XmlHandlerBase handler)
            : base(handler)
        {
        }
        /// <summary>
        /// Passes the text to G and then calls U, in that order.
        /// </summary>
        public void ProcessText(string text)
        {
            this.G(text);
            U();
        }
    }
    /// <summary>
    /// Marked obsolete at class and constructor level, so any use produces compiler warnings.
    /// </summary>
    [Obsolete]
    internal class LegacyAdapter : SslComponentIndiaThree
    {
        [Obsolete]
        public LegacyAdapter()
            : base()
        {
        }
        [Obsolete]
        public LegacyAdapter(IRequestListener requestListener)
            : base(requestListener)
        {
        }
    }
    /// <summary>
    /// Exception used by the cipher and protocol facades. GetErrorCode returns -1 unless the
    /// exception was built from a CodecException, whose D() value it then holds.
    /// </summary>
    internal class ConnectionCloseException : Exception
    {
        private int errorCode = -1;
        public ConnectionCloseException()
        {
        }
        internal ConnectionCloseException(CodecException inner)
            : this(inner.y(), inner)
        {
        }
        public ConnectionCloseException(string message, Exception inner)
            : base(message, inner)
        {
            if (inner != null && inner is CodecException)
            {
                errorCode = ((CodecException)inner).D();
            }
        }
        public int GetErrorCode()
        {
            return errorCode;
        }
    }
    /// <summary>
    /// Facade over one CipherEngine. Every engine error from a setter or operation becomes
    /// ConnectionCloseException, and status and progress callbacks go to an optional listener.
    /// </summary>
    internal class SslComponentHotel : CipherBase, ICipher, IDisposable
    {
        CipherEngine engine;
        AER listener;
        public SslComponentHotel()
            : this(null)
        {
        }
        public SslComponentHotel(AER events)
            : this(events, null)
        {
        }
        public SslComponentHotel(AER events, object owner)
            : base()
        {
            listener = events;
            try
            {
                // owner defaults to this instance. Each engine property then gets an empty, zero
                // or false default; a CodecException here is swallowed.
                engine = new CipherEngine(this, ((owner == null)) ? ((object)this) : owner);
                engine.m(0);
                engine.o("");
                engine.w(new byte[0]);
                engine.K(new byte[0]);
                engine.x(new byte[0]);
                engine.KN("");
                engine.f("");
                engine.e(false);
                engine.D(0);
                engine.U(false);
            }
            catch (CodecException)
            {
            }
        }
        /// <summary>
        /// Disposes the engine once; later calls do nothing.
        /// </summary>
        public void Dispose()
        {
            if (engine != null)
            {
                engine.Dispose();
                engine = null;
            }
        }
        public void SetModeIndex(int mode)
        {
            try
            {
                engine.m(mode);
            }
            catch (CodecException ex)
            {
                throw new ConnectionCloseException(ex);
            }
        }
        /// <summary>
        /// Names are matched after ToUpper, so "gcm" selects index 6. A null or unknown name raises
        /// CodecException inside the try, and the catch turns it into ConnectionCloseException like
        /// any engine error.
        /// </summary>
        public void SetMode(string mode)
        {
            try
            {
                if (mode == null)
                {
                    throw new CodecException("The Enum string value can't be null.");
                }
                switch (mode.ToUpper())
                {
                    case "CBC":
                        // A ConnectionCloseException from SetModeIndex is not a CodecException, so
                        // it passes through the outer catch unchanged.
                        SetModeIndex(0);
                        break;
                    case "ECB":
                        SetModeIndex(1);
                        break;
                    case "OFB":
                        SetModeIndex(2);
                        break;
                    case "CFB":
                        SetModeIndex(3);
                        break;
                    case "CTS":
                        SetModeIndex(4);
                        break;
                    case "8OFB":
                        SetModeIndex(5);
                        break;
                    case "GCM":
                        SetModeIndex(6);
                        break;
                    case "8CFB":
                        SetModeIndex(7);
                        break;
                    case "CTR":
                        SetModeIndex(8);
                        break;
                    case "XTS":
                        SetModeIndex(9);
                        break;
                    default:
                        throw new CodecException("The Enum string value '" + mode + "' is invalid.");
                }
            }
            catch (CodecException ex)
            {
                throw new ConnectionCloseException(ex);
            }
        }
        public void SetKey(byte[] key)
        {
            try
            {
                engine.w(key);
            }
            catch (CodecException ex)
            {
                throw new ConnectionCloseException(ex);
            }
        }
        public void SetIv(byte[] iv)
        {
            try
            {
                engine.K(iv);
            }
            catch (CodecException ex)
            {
                throw new ConnectionCloseException(ex);
            }
        }
        /// <summary>
        /// SetAuthData, SetDataRange and SetKeyText all store through engine.x, so whichever is
        /// called last takes effect.
        /// </summary>
        public void SetAuthData(byte[] data)
        {
            try
            {
                engine.x(data);
            }
            catch (CodecException ex)
            {
                throw new ConnectionCloseException(ex);
            }
        }
        public void SetDataRange(byte[] data, int offset, int length)
        {
            try
            {
                // Passes data, offset and length through ByteArrayHelper.K and stores the result.
                engine.x(ByteArrayHelper.K(data, offset, length));
            }
            catch (CodecException ex)
            {
                throw new ConnectionCloseException(ex);
            }
        }
        public void SetKeyText(string text)
        {
            try
            {
                // Converts the text with StringEncoder.L, passing engine.tX(), and stores the
                // resulting bytes.
                engine.x(StringEncoder.L(text, engine.tX()));
            }
            catch (CodecException ex)
            {
                throw new ConnectionCloseException(ex);
            }
        }
        /// <summary>
        /// Does not convert exceptions.
        /// </summary>
        public byte[] GetOutput()
        {
            return engine.m();
        }
        public void SetPaddingIndex(int padding)
        {
            try
            {
                engine.D(padding);
            }
            catch (CodecException ex)
            {
                throw new ConnectionCloseException(ex);
            }
        }
        /// <summary>
        /// Uses the same matching as SetMode: PKCS7 0, ZEROS 1, NONE 2, ANSIX923 3, ISO10126 4.
        /// Null or unknown names become ConnectionCloseException.
        /// </summary>
        public void SetPadding(string padding)
        {
            try
            {
                if (padding == null)
                {
                    throw new CodecException("The Enum string value can't be null.");
                }
                switch (padding.ToUpper())
                {
                    case "PKCS7":
                        SetPaddingIndex(0);
                        break;
                    case "ZEROS":
                        SetPaddingIndex(1);
                        break;
                    case "NONE":
                        SetPaddingIndex(2);
                        break;
                    case "ANSIX923":
                        SetPaddingIndex(3);
                        break;
                    case "ISO10126":
                        SetPaddingIndex(4);
                        break;
                    default:
                        throw new CodecException("The Enum string value '" + padding + "' is invalid.");
                }
            }
            catch (CodecException ex)
            {
                throw new ConnectionCloseException(ex);
            }
        }
        public string Transform(string name)
        {
            try
            {
                return engine.FX(name);
            }
            catch (CodecException ex)
            {
                throw new ConnectionCloseException(ex);
            }
        }
        public void Begin()
        {
            try
            {
                engine.Z();
            }
            catch (CodecException ex)
            {
                throw new ConnectionCloseException(ex);
            }
        }
        /// <summary>
        /// The last flag is passed to the engine unchanged, as it is in Decrypt.
        /// </summary>
        public byte[] Encrypt(byte[] data, bool last)
        {
            try
            {
                return engine.f(data, last);
            }
            catch (CodecException ex)
            {
                throw new ConnectionCloseException(ex);
            }
        }
        public void Clear()
        {
            try
            {
                engine.J();
            }
            catch (CodecException ex)
            {
                throw new ConnectionCloseException(ex);
            }
        }
        public byte[] Decrypt(byte[] data, bool last)
        {
            try
            {
                return engine.v(data, last);
            }
            catch (CodecException ex)
            {
                throw new ConnectionCloseException(ex);
            }
        }
        public virtual void OnStatus(int code, string message)
        {
            if (listener != null)
            {
                listener.L(code, message);
            }
        }
        public virtual void OnProgress(long bytes, int percent)
        {
            if (listener != null)
            {
                listener.j(bytes, percent);
            }
        }
    }
    /// <summary>
    /// Facade over one ProtocolEngine. Certificate setters and GetValue convert engine errors to
    /// ConnectionCloseException, and the many event methods forward to an optional IProtocolEvents
    /// listener.
    /// </summary>
    internal class SslComponentIndia : ProtocolBase, ITlsKeyEvents, IDisposable
    {
        ProtocolEngine engine;
        IProtocolEvents listener;
        public SslComponentIndia()
            : this(null)
        {
        }
        public SslComponentIndia(IProtocolEvents events)
            : this(events, null)
        {
        }
        public SslComponentIndia(IProtocolEvents events, object owner)
            : base()
        {
            listener = events;
            try
            {
                // owner defaults to this instance. The engine gets fixed starting values, and a
                // CodecException during setup is swallowed.
                engine = new ProtocolEngine(this, ((owner == null)) ? ((object)this) : owner);
                engine.NQ(0);
                engine.Og("");
                engine.gp(0);
                engine.OO(60);
            }
            catch (CodecException)
            {
            }
        }
        public void Dispose()
        {
            if (engine != null)
            {
                engine.Dispose();
                engine = null;
            }
        }
        /// <summary>
        /// Builds a Certificate from one string and passes it to the engine; SetParameter uses the
        /// four-part form and the same engine setter.
        /// </summary>
        public void SetHeader(string value)
        {
            try
            {
                engine.NN(new Certificate(value));
            }
            catch (CodecException ex)
            {
                throw new ConnectionCloseException(ex);
            }
        }
        public void SetParameter(int storeType, string store, string password, string subject)
        {
            try
            {
                engine.NN(new Certificate(storeType, store, password, subject));
            }
            catch (CodecException ex)
            {
                throw new ConnectionCloseException(ex);
            }
        }
        public string GetValue(string name)
        {
            try
            {
                return engine.FX(name);
            }
            catch (CodecException ex)
            {
                throw new ConnectionCloseException(ex);
            }
        }
        /// <summary>
        /// Each event method forwards its arguments unchanged when a listener is set; otherwise the
        /// event is dropped.
        /// </summary>
        public virtual void OnStart(int code, string text)
        {
            if (listener != null)
            {
                listener.j(code, text);
            }
        }
        public virtual void OnPart(string name, int code, string text)
        {
            if (listener != null)
            {
                listener.l(name, code, text);
            }
        }
        public virtual void OnEnd(int code, string text)
        {
            if (listener != null)
            {
                listener.D(code, text);
            }
        }
        public virtual void OnDetail(int code, string text)
        {
            if (listener != null)
            {
                listener.B(code, text);
            }
        }
        public virtual void OnSummary(string text, int code)
        {
            if (listener != null)
            {
                listener.A(text, code);
            }
        }
        public virtual void OnRecord(int code, string name, string value)
        {
            if (listener != null)
            {
                listener.R(code, name, value);
            }
        }
        public virtual void OnFileInfo(string first, int firstCode, string second, int secondCode, string third, int[] values)
        {
            if (listener != null)
            {
                listener.N(first, firstCode, second, secondCode, third, values);
            }
        }
        public virtual void OnFileData(string first, int firstCode, string second, int secondCode, string third)
        {
            if (listener != null)
            {
                listener.x(first, firstCode, second, secondCode, third);
            }
        }
        public virtual void OnComplete(string first, int firstCode, string second, int secondCode, string third, int thirdCode, int fourthCode)
        {
            if (listener != null)
            {
                listener.X(first, firstCode, second, secondCode, third, thirdCode, fourthCode);
            }
        }
        /// <summary>
        /// accept is passed as an array, so the listener can write a result back into it for the
        /// caller to read.
        /// </summary>
        public virtual void OnData(byte[] data, string first, string second, string third, bool[] accept)
        {
            if (listener != null)
            {
                listener.v(data, first, second, third, accept);
            }
        }
        public virtual void OnMessage(string message)
        {
            if (listener != null)
            {
                listener.G(message);
            }
        }
    }
    /// <summary>
    /// Facade over one ReceiverEngine, with the same pattern: certificate setters and GetValue
    /// convert engine errors, and events go to an optional IReceiverEvents listener.
    /// </summary>
    internal class SslComponentJuliet : ReceiverBase, ITlsKeyEvents, IDisposable
    {
        ReceiverEngine engine;
        IReceiverEvents listener;
        public SslComponentJuliet()
            : this(null)
        {
        }
        public SslComponentJuliet(IReceiverEvents events)
            : this(events, null)
        {
        }
        public SslComponentJuliet(IReceiverEvents events, object owner)
            : base()
        {
            listener = events;
            try
            {
                // owner defaults to this instance. Four string properties start empty and one flag
                // starts false; a CodecException is swallowed.
                engine = new ReceiverEngine(this, ((owner == null)) ? ((object)this) : owner);
                engine.h("");
                engine.n("");
                engine.UR("");
                engine.UB("");
                engine.Um(false);
            }
            catch (CodecException)
            {
            }
        }
        public void Dispose()
        {
            if (engine != null)
            {
                engine.Dispose();
                engine = null;
            }
        }
        /// <summary>
        /// SetPath and SetOptions both build a Certificate and pass it to engine.Uf, so the later
        /// call replaces the earlier one.
        /// </summary>
        public void SetPath(string value)
        {
            try
            {
                engine.Uf(new Certificate(value));
            }
            catch (CodecException ex)
            {
                throw new ConnectionCloseException(ex);
            }
        }
        public void SetOptions(int storeType, string store, string password, string subject)
        {
            try
            {
                engine.Uf(new Certificate(storeType, store, password, subject));
            }
            catch (CodecException ex)
            {
                throw new ConnectionCloseException(ex);
            }
        }
        public string GetValue(string name)
        {
            try
            {
                return engine.FX(name);
            }
            catch (CodecException ex)
            {
                throw new ConnectionCloseException(ex);
            }
        }
        public virtual void OnHeader(string name, string value)
        {
            if (listener != null)
            {
                listener.h(name, value);
            }
        }
        public virtual void OnSignature(string name, string value)
        {
            if (listener != null)
            {
                listener.S(name, value);
            }
        }
        /// <summary>
        /// accept is an array, so the listener can set a result that the caller reads back.
        /// </summary>
        public virtual void OnVerify(string first, string second, bool[] accept)
        {
            if (listener != null)
            {
                listener.l(first, second, accept);
            }
        }
        public virtual void OnStatus(int code, string message)
        {
            if (listener != null)
            {
                listener.L(code, message);
            }
        }
        public virtual void OnAttachment(string name, byte[] data)
        {
            if (listener != null)
            {
                listener.f(name, data);
            }
        }
        public virtual void OnPartInfo(string first, string second, string third, string fourth)
        {
            if (listener != null)
            {
                listener.l(first, second, third, fourth);
            }
        }
        public virtual void OnPartData(string first, string second, string third, byte[] data)
        {
            if (listener != null)
            {
                listener.q(first, second, third, data);
            }
        }
        public virtual void OnDocument(byte[] data, string first, string second, string third, bool[] accept)
        {
            if (listener != null)
            {
                listener.L(data, first, second, third, accept);
            }
        }
        public virtual void OnMessageText(string message)
        {
            if (listener != null)
            {
                listener.C(message);
            }
        }
    }
    /// <summary>
    /// Facade over one As2Engine. Certificate setters and GetValue convert engine errors, and each
    /// event method forwards to an optional IAs2Events listener when one is set.
    /// </summary>
    internal class SslComponentKilo : As2Base, ITlsKeyEvents, IDisposable
    {
        As2Engine engine;
        IAs2Events listener;
        public SslComponentKilo()
            : this(null)
        {
        }
        public SslComponentKilo(IAs2Events events)
            : this(events, null)
        {
        }
        public SslComponentKilo(IAs2Events events, object owner)
            : base()
        {
            listener = events;
            try
            {
                // owner defaults to this instance. The engine then gets its defaults, and a
                // CodecException during setup is swallowed, leaving any later settings unset.
                engine = new As2Engine(this, ((owner == null)) ? ((object)this) : owner);
                engine.r("");
                engine.T("");
                engine.q("");
                engine.D(0);
                // Defaults include the string "3DES", "sha-256", and an options string that asks
                // for an optional pkcs7-signature receipt with sha-256.
                engine.L("3DES");
                engine.rE("");
                engine.w("");
                engine.a("");
                engine.n("signed-receipt-protocol=optional, pkcs7-signature; signed-receipt-micalg=optional, sha-256");
                engine.U("");
                engine.x("");
                engine.rL("");
                engine.Z("sha-256");
                engine.gp(0);
                engine.rD("");
                engine.OO(60);
                engine.ll("");
                engine.rJ(false);
                engine.rT(false);
                engine.lC("IPWorks EDI AS2Sender Component - www.componentvendor.example");
            }
            catch (CodecException)
            {
            }
        }
        public void Dispose()
        {
            if (engine != null)
            {
                engine.Dispose();
                engine = null;
            }
        }
        /// <summary>
        /// SetSender and SetHeaders both build a Certificate and pass it to engine.NN, so the later
        /// call replaces the earlier one.
        /// </summary>
        public void SetSender(string value)
        {
            try
            {
                engine.NN(new Certificate(value));
            }
            catch (CodecException ex)
            {
                throw new ConnectionCloseException(ex);
            }
        }
        public void SetHeaders(int storeType, string store, string password, string subject)
        {
            try
            {
                engine.NN(new Certificate(storeType, store, password, subject));
            }
            catch (CodecException ex)
            {
                throw new ConnectionCloseException(ex);
            }
        }
        public string GetValue(string name)
        {
            try
            {
                return engine.FX(name);
            }
            catch (CodecException ex)
            {
                throw new ConnectionCloseException(ex);
            }
        }
        public virtual void OnReceipt(int code, string text)
        {
            if (listener != null)
            {
                listener.p(code, text);
            }
        }
        public virtual void OnSignal(int code, string text)
        {
            if (listener != null)
            {
                listener.U(code, text);
            }
        }
        public virtual void OnCode(int code)
        {
            if (listener != null)
            {
                listener.x(code);
            }
        }
        public virtual void OnNote(int code, string text)
        {
            if (listener != null)
            {
                listener.K(code, text);
            }
        }
        public virtual void OnInfo(string name, string value)
        {
            if (listener != null)
            {
                listener.l(name, value);
            }
        }
        public virtual void OnBody(string name, byte[] data)
        {
            if (listener != null)
            {
                listener.R(name, data);
            }
        }
        public virtual void OnRequest(string first, string second, string third, string fourth, string fifth, bool flag)
        {
            if (listener != null)
            {
                listener.l(first, second, third, fourth, fifth, flag);
            }
        }
        public virtual void OnAttachmentData(string first, string second, string third, byte[] data)
        {
            if (listener != null)
            {
                listener.X(first, second, third, data);
            }
        }
        /// <summary>
        /// accept is an array so the listener can return a decision through it.
        /// </summary>
        public virtual void OnMessage(byte[] data, string first, string second, string third, bool[] accept)
        {
            if (listener != null)
            {
                listener.L(data, first, second, third, accept);
            }
        }
        public virtual void OnText(string message)
        {
            if (listener != null)
            {
                listener.Y(message);
            }
        }
        public virtual void OnCount(int count)
        {
            if (listener != null)
            {
                listener.V(count);
            }
        }
        /// <summary>
        /// Forwards the index, offset, length and data of each chunk unchanged.
        /// </summary>
        public virtual void OnChunk(int index, long offset, int length, byte[] data)
        {
            if (listener != null)
            {
                listener.g(index, offset, length, data);
            }
        }
    }
}
