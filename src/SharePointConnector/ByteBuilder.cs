using System;




/// <summary>
/// A class to hold the fields needed for representing an append-only, growable buffer.  This supports
/// appending items onto the buffer without having to create a new buffer of sufficient size each time.
/// </summary>
namespace SharePointConnector {
    /// <summary>
    /// The used part of the buffer is the first length bytes; bytes beyond it are spare capacity
    /// and may hold stale data.
    /// </summary>
    internal class ByteBuilder {


        private byte[] buffer;

        /// <summary>
        /// The number of used bytes in iBuf and the next available position in iBuf to start putting new bytes.
        /// </summary>
        private int length;

        /// <summary>
        /// The last known position in iBuf where processing has been successfully performed.
        /// </summary>
        private int position;

        /// <summary>
        /// The size of the initial buffer size to use.
        /// </summary>
        private int initialSize;

        /// <summary>
        /// Whether to force a garbage collection after the buffer has grown.
        /// </summary>
        private bool collectOnGrow;

        /// <summary>
        /// The charset encoding of the bytes in this buffer.
        /// </summary>
        private string encoding = "utf-8";

        /// <summary>
        /// Creates a GrowableBuffer with a default buffer size.
        /// </summary>
        public ByteBuilder()
        {
            buffer = new byte[256];
            // An initial size of -1 means Reset keeps whatever buffer has grown, instead of
            // shrinking back to a fixed size.
            initialSize = -1;
        }

        /// <summary>
        /// Creates a GrowableBuffer that is pre-allocated with the bytes from the string provided.
        /// @param string The string to create the GrowableBuffer with.
        /// </summary>
        public ByteBuilder(string text) : this(AttributeMatcher.fA(text))
        {
        }

        /// <summary>
        /// Creates a GrowableBuffer that is pre-allocated with the bytes from the string provided.
        /// @param bytes The byte array to create the GrowableBuffer with.
        /// </summary>
        public ByteBuilder(byte[] bytes) : this(bytes, 0, bytes.Length)
        {
        }

        /// <summary>
        /// Creates a GrowableBuffer that is pre-allocated with the specified bytes.
        /// @param bytes The byte[] holding the bytes to preallocate into the GrowableBuffer.
        /// @param offset The starting position in bytes the preallocated bytes start.
        /// @param size The number of bytes from bytes to preallocate.
        /// </summary>
        public ByteBuilder(byte[] bytes, int offset, int size)
        {
            buffer = new byte[256];
            initialSize = -1;
            this.SetBytes(bytes, offset, size);
        }

        /// <summary>
        /// Creates a GrowableBuffer with a buffer that can grow beyond the specified size.
        /// @param size The number of bytes to initialize the GrowableBuffer to.
        /// </summary>
        public ByteBuilder(int size)
        {
            buffer = new byte[size];
            // Remembering the requested size lets Reset drop a grown buffer and return to this
            // allocation.
            this.initialSize = size;
        }

        /// <summary>
        /// Returns the last position in the buffer that has been successfully processed.
        /// </summary>
        public int GetPosition()
        {
            return position;
        }

        /// <summary>
        /// Sets the preferred charset encoding for the byte buffer represented by this GrowableBuffer.
        /// @param charset The character set encoding.
        /// @return
        /// </summary>
        public ByteBuilder SetEncoding(string charset)
        {
            this.encoding = charset;
            return this;
        }

        /// <summary>
        /// Reset the buffer to allow bytes to be added to it from the beginning.
        /// </summary>
        public void Reset()
        {
            length = 0;
            // Reset clears the length but never clears the bytes, because only the first length
            // bytes are ever read.
            if (initialSize != -1 && buffer.Length != initialSize)
            {
                buffer = new byte[initialSize];
            }
        }

        /// <summary>
        /// Copy the bytes from a new byte[] into the buffer.
        /// @param buf The bytes to copy into the buffer.
        /// @param offset The starting position in buf to start copying.
        /// @param len The number of bytes to copy into the buffer.
        /// @return This GrowableBuffer.
        /// </summary>
        public ByteBuilder SetBytes(byte[] buf, int offset, int len)
        {
            // The copy goes into the existing buffer only when it is strictly larger than len;
            // otherwise a right-sized copy replaces it, so a buffer of equal size is reallocated
            // too.
            if (buffer.Length > len)
            {
                ArrayUtil.p(buf, offset, buffer, 0, len);
            }
            else
            {
                // CopyOf clamps offset and size to the source, so the buffer may end up shorter
                // than len while length is still set to len.
                buffer = ByteBuilder.CopyOf(buf, offset, len);
            }
            this.length = len;
            return this;
        }

        /// <summary>
        /// Append the bytes from a string into the buffer.
        /// @param str The String to copy into the buffer.
        /// @return This GrowableBuffer.
        /// </summary>
        public ByteBuilder AppendString(string str)
        {
            return this.AppendBytes(AttributeMatcher.DW(str, this.encoding));
        }

        /// <summary>
        /// Append the bytes from a new byte[] into the buffer.
        /// @param buf The bytes to copy into the buffer.
        /// @return This GrowableBuffer.
        /// </summary>
        public ByteBuilder AppendBytes(byte[] buf)
        {
            return this.AppendRange(buf, 0, buf.Length);
        }

        /// <summary>
        /// Append the bytes specified from a new byte[] into the buffer.
        /// @param buf The bytes to copy into the buffer.
        /// @param offset The starting position in buf to start copying.
        /// @param end The position in buf to stop copying.
        /// @return This GrowableBuffer.
        /// </summary>
        public ByteBuilder AppendRange(byte[] buf, int offset, int end)
        {
            if (buf != null)
            {
                // The third argument is an end position, not a count; for example, offset 2 and
                // end 7 append 5 bytes.
                var count = end - offset;
                this.EnsureCapacity(count);
                ArrayUtil.p(buf, offset, buffer, length, count);
                length += count;
            }
            return this;
        }

        /// <summary>
        /// Add a byte into the buffer.
        /// @param b The byte to add into the buffer.
        /// @return This GrowableBuffer.
        /// </summary>
        public ByteBuilder AppendByte(byte b)
        {
            this.EnsureCapacity(1);
            buffer[length++] = b;
            return this;
        }

        /// <summary>
        /// Remove all bytes from a position in the buffer.
        /// @param startPos The starting position to start removing bytes at.
        /// @param endPos The ending position to stop removing bytes.
        /// @return This GrowableBuffer.
        /// </summary>
        public ByteBuilder RemoveRange(int startPos, int endPos)
        {
            // A range that is empty, reversed or past the used length is ignored without error.
            if (0 <= startPos && startPos < endPos && endPos <= length)
            {
                // The tail after endPos is shifted down over the removed range, and length shrinks
                // by the width of that range.
                ArrayUtil.p(buffer, endPos, buffer, startPos, length - endPos);
                length -= endPos - startPos;
            }
            return this;
        }

        private void EnsureCapacity(int extra)
        {
            var required = length + extra;
            if (buffer.Length < required)
            {
                // The buffer grows by a quarter beyond the need, so repeated small appends
                // reallocate rarely; for example, needing 100 bytes allocates 125.
                var grown = new byte[required + required / 4];
                ArrayUtil.p(buffer, 0, grown, 0, length);
                buffer = grown;
                if (collectOnGrow)
                {
                    System.GC.Collect();
                }
            }
        }

        /// <summary>
        /// Returns a byte[] of the actual data bytes in the buffer.
        /// @return The buffer's bytes.
        /// </summary>
        public byte[] ToArray()
        {
            var result = new byte[length];
            ArrayUtil.p(buffer, 0, result, 0, length);
            return result;
        }

        /// <summary>
        /// Returns the number of actual data bytes used in this buffer.
        /// @return The number of bytes used in this buffer.
        /// </summary>
        public int GetLength()
        {
            return length;
        }

        /// <summary>
        /// Return a byte[] of the bytes from a byte[], starting at the specified position and copying the specified number of bytes
        /// @param buf The byte[] buffer to extract bytes from.
        /// @param offset The starting position in buf to start copying.
        /// @param size The number of bytes from buf to return.
        /// @return The extracted bytes in a new byte[].
        /// </summary>
        public static byte[] CopyOf(byte[] buf, int offset, int size)
        {
            // A null source yields the shared empty array rather than an exception.
            if (buf == null)
            {
                return ByteBuilder.EmptyBytes;
            }
            if (offset < 0)
            {
                offset = 0;
            }
            else if (offset > buf.Length)
            {
                offset = buf.Length;
            }
            if (size < 0)
            {
                size = 0;
            }
            // The size is cut so the copy ends at the end of the source; for example, offset 8,
            // size 10 and a 12-byte source copy 4 bytes.
            if (offset + size > buf.Length)
            {
                size = buf.Length - offset;
            }
            return ByteBuilder.CopyRange(buf, offset, size);
        }

        private static byte[] CopyRange(byte[] buf, int offset, int size)
        {
            var result = new byte[size];
            ArrayUtil.p(buf, offset, result, 0, size);
            return result;
        }

        /// <summary>
        /// Extracts the complete UTF-8 characters from the buffer and returns them as a string.  If the last character
        /// is incomplete, its bytes are left in the buffer for next time.
        /// @return The decoded complete characters, or an empty string if the buffer is empty.
        /// </summary>
        public string ExtractCompleteText()
        {
            // Back counts how many bytes from the end have been examined; incomplete is how many
            // trailing bytes to keep for the next call.
            var back = 0;
            var incomplete = 0;
            if (length == 0)
            {
                return "";
            }
            do
            {
                var current = buffer[length - 1 - back];
                // A byte below 0x80 is a complete single-byte character, so nothing at the end is
                // left pending.
                if ((current & 0x80) == 0)
                {
                    break;
                }
                var found = false;
                // Masks are tried from the longest lead-byte pattern down, so a lead byte is
                // matched by its exact width before a shorter pattern would also match.
                for (var index = ByteBuilder.LeadByteMasks.Length; index > 0; index--)
                {
                    if ((current & ByteBuilder.LeadByteMasks[index - 1]) == ByteBuilder.LeadByteMasks[index - 1])
                    {
                        // When a lead byte is found, incomplete is set to back + 1, so the bytes
                        // from that lead byte to the end stay in the buffer.
                        incomplete = index - back == 0 ? 0 : back + 1;
                        found = true;
                        break;
                    }
                }
                if (found)
                {
                    break;
                }
            } while ((back += 1) < length);
            var text = AttributeMatcher.gN(buffer, 0, length - incomplete, "utf-8");
            // Only the decoded bytes are removed, so the pending partial character moves to the
            // front for the next append.
            this.RemoveRange(0, length - incomplete);
            return text;
        }

        public string GetAsciiString()
        {
            return System.Text.Encoding.GetEncoding(0).GetString(buffer, 0, length);
        }

        public string GetEncodedString()
        {
            return AttributeMatcher.gN(buffer, 0, length, this.encoding);
        }

        /// <summary>
        /// This array is shared by every caller, so it must never be written to.
        /// </summary>
        public static byte[] EmptyBytes = new byte[0];
        /// <summary>
        /// Each mask marks a UTF-8 lead byte for sequences of two to six bytes.
        /// </summary>
        private static byte[] LeadByteMasks = new byte[] { 0xc0, 0xe0, 0xf0, 0xf8, 0xfc };
    }
}
