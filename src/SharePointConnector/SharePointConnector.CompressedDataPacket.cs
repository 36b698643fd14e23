/*
 * Stores a one-byte algorithm number and a payload in a packet with tag 8, and runs payload bytes
 * through a Deflate, Zlib or BZip2 codec chosen by algorithm 1, 2 or 3, or passes them through
 * unchanged for 0. Whole-payload work goes through Compress and Decompress on the held data
 * buffer. Streaming work goes through ReadBlock, FlushWrite and CloseWrite, which build a codec
 * chain on first use around PacketReadStream or PacketBufferWriter. Those two helpers adapt the
 * packet's ReadData and WriteData calls to ByteSource, each staging 131072 bytes. A streaming
 * write ends with CloseWrite, after at least one FlushWrite has created the chain.
 */
using System;
using System.IO;

namespace SharePointConnector
{
    internal sealed class CompressedDataPacket : PacketBody
    {
        /// <summary>
        /// Algorithm number: 1 is the constructor default, 0 means no codec in the streaming paths,
        /// and 1, 2 and 3 pick Deflate, Zlib and BZip2.
        /// </summary>
        private byte algorithm;

        /// <summary>
        /// Compression level handed to the encoders when they are built. The default is 4.
        /// </summary>
        private int level;

        /// <summary>
        /// Decoder chain built by the first ReadBlock call and reused afterwards. Changing the
        /// algorithm later does not rebuild it.
        /// </summary>
        internal ByteSource ReadStream;

        /// <summary>
        /// Encoder chain built by the first FlushWrite call and reused until CloseWrite.
        /// </summary>
        internal ByteSource WriteStream;

        /// <summary>
        /// Holds the non-streaming payload. ReadHeader fills it from the packet body, and
        /// AppendData stores new bytes into it.
        /// </summary>
        private ByteBuffer data = new ByteBuffer();

        public CompressedDataPacket()
        {
            SetTag(8);
            this.algorithm = 1;
            level = 4;
            ReadStream = null;
            this.WriteStream = null;
        }

        /// <summary>
        /// Calls EnsureRead before returning, as GetData and GetDataLength do, so a packet still
        /// pending a read is parsed first.
        /// </summary>
        public byte GetAlgorithm()
        {
            EnsureRead();
            return this.algorithm;
        }

        public void SetAlgorithm(byte value)
        {
            // The packet is marked changed only when the value actually differs.
            if (this.algorithm != value)
            {
                this.algorithm = value;
                this.MarkChanged();
            }
        }

        public byte[] GetData()
        {
            EnsureRead();
            return data.GetBytes();
        }

        public int GetDataLength()
        {
            EnsureRead();
            return data.GetLength();
        }

        public void AppendData(byte[] bytes, int length)
        {
            data.SetBytes(bytes, length);
            this.MarkChanged();
        }

        /// <summary>
        /// Does not mark the packet changed, and it affects only encoders created after the call.
        /// </summary>
        public void SetLevel(int value)
        {
            level = value;
        }

        public override int GetPacketTag()
        {
            return 8;
        }

        /// <summary>
        /// Wraps the stored payload in the decoder for algorithm 1, 2 or 3. Any other value, 0
        /// included, keeps the plain memory source, so the payload is copied to output unchanged.
        /// Output is appended to, not cleared.
        /// </summary>
        public void Decompress(ByteBuffer output)
        {
            ByteSource source = new MemoryByteSource(this.GetData());
            try
            {
                switch (this.GetAlgorithm())
                {
                    case 1:
                        source = new DeflateDecoder(source);
                        break;
                    case 2:
                        source = new ZlibDecoder(source);
                        break;
                    case 3:
                        source = new BZip2Decoder(source, new BZip2DecoderState(), 4096, 0, false);
                        break;
                }
                int count = 0;
                byte[] chunk = new byte[65536];
                // Pulls decoded bytes in 64 KiB chunks until Read returns 0 or less. For example,
                // 150000 decoded bytes arrive as 65536, 65536 and 18928 bytes.
                while ((count = source.Read(chunk, 0, chunk.Length)) > 0)
                {
                    output.Append(chunk, count);
                }
                source.Close();
            }
            catch (IOException ex)
            {
                // Only IOException is wrapped, with code 132. Other exception types leave the
                // method as thrown, and the source is not closed on any failure path.
                throw new CodecException((Exception)ex, 132, "Decompress data failed.");
            }
        }

        /// <summary>
        /// A null input or a length of zero or less returns without touching the payload. Each
        /// encoder writes into the in-memory builder, whose bytes then become the payload.
        /// Algorithms other than 1 to 3 store the input uncompressed. Example: algorithm 2 at level
        /// 4 with 1000 input bytes builds a ZlibEncoder at level 4, writes the 1000 bytes, and
        /// stores result.ToArray().
        /// </summary>
        public void Compress(byte[] input, int length)
        {
            if (input == null || length <= 0)
            {
                return;
            }
            ByteBuilder result = new ByteBuilder();
            ByteSource encoder = null;
            try
            {
                switch (this.GetAlgorithm())
                {
                    case 1:
                        encoder = new DeflateEncoder((ByteSource)result);
                        ((DeflateEncoder)(object)encoder).SetLevel(level);
                        break;
                    case 2:
                        encoder = new ZlibEncoder(result);
                        ((ZlibEncoder)(object)encoder).SetLevel(level);
                        break;
                    case 3:
                        encoder = new BZip2Encoder(result, level, null);
                        break;
                    default:
                        this.AppendData(input, length);
                        return;
                }
                encoder.Write(input, 0, length);
                // Close runs before ToArray so that any output the encoder still holds has reached
                // the builder when it is copied.
                encoder.Close();
                byte[] compressed = result.ToArray();
                this.AppendData(compressed, compressed.Length);
            }
            catch (IOException ex)
            {
                // Failures on the compressing side use code 133, while the decompressing side uses
                // 132.
                throw new CodecException((Exception)ex, 133, "Decompress data failed.");
            }
        }

        /// <summary>
        /// On the first call this builds ReadStream. A PacketReadStream feeds the packet body
        /// through ReadData and is wrapped by the decoder for the algorithm, or used directly for
        /// 0; any other value throws code 132. Each call resets the inherited buffer window and
        /// fills it with up to 131072 decoded bytes, so the inherited Buffer must hold at least
        /// that many.
        /// </summary>
        protected internal override void ReadBlock()
        {
            try
            {
                int count;
                if (ReadStream == null)
                {
                    PacketReadStream input = new PacketReadStream(this);
                    switch (this.GetAlgorithm())
                    {
                        case 1:
                            ReadStream = new DeflateDecoder((ByteSource)input);
                            break;
                        case 2:
                            ReadStream = new ZlibDecoder((ByteSource)input);
                            break;
                        case 3:
                            ReadStream = new BZip2Decoder(input, new BZip2DecoderState(), 4096, 0, false);
                            break;
                        case 0:
                            ReadStream = input;
                            break;
                        default:
                            throw new CodecException(132, "Unsupported compression algorithm.");
                    }
                }
                BufferPosition = 0;
                BufferLength = 0;
                count = ReadStream.Read(this.Buffer, 0, 131072);
                // At end of data BufferLength stays 0. A negative count, which PacketReadStream
                // returns directly when the algorithm is 0, also closes the chain.
                if (count > 0)
                {
                    BufferLength = count;
                }
                else if (count < 0)
                {
                    ReadStream.Close();
                }
            }
            catch (IOException ex)
            {
                throw new CodecException((Exception)ex, 132, "Decompress data failed.");
            }
        }

        /// <summary>
        /// On the first call this builds WriteStream around a PacketBufferWriter, adding the
        /// encoder for the algorithm or using the writer directly for 0; any other value throws
        /// code 133. Each call pushes the BufferLength staged bytes of the inherited Buffer through
        /// the chain, then zeroes BufferLength so staging restarts at the front.
        /// </summary>
        protected internal override void FlushWrite()
        {
            try
            {
                if (this.WriteStream == null)
                {
                    PacketBufferWriter writer = new PacketBufferWriter(this);
                    switch (this.GetAlgorithm())
                    {
                        case 1:
                            this.WriteStream = new DeflateEncoder((ByteSource)writer);
                            ((DeflateEncoder)(object)this.WriteStream).SetLevel(level);
                            break;
                        case 2:
                            this.WriteStream = new ZlibEncoder(writer);
                            ((ZlibEncoder)(object)this.WriteStream).SetLevel(level);
                            break;
                        case 3:
                            this.WriteStream = new BZip2Encoder(writer, level, null);
                            break;
                        case 0:
                            this.WriteStream = writer;
                            break;
                        default:
                            throw new CodecException(133, "Unsupported compression algorithm.");
                    }
                }
                this.WriteStream.Write(this.Buffer, 0, BufferLength);
                BufferLength = 0;
            }
            catch (IOException ex)
            {
                throw new CodecException((Exception)ex, 133, "Decompress data failed.");
            }
        }

        /// <summary>
        /// WriteStream exists only after a FlushWrite call. Closing it for algorithm 0 closes the
        /// writer, whose Close hands its last staged bytes to the packet.
        /// </summary>
        protected internal override void CloseWrite()
        {
            try
            {
                this.WriteStream.Close();
            }
            catch (IOException ex)
            {
                throw new CodecException((Exception)ex, 133, "Decompress data failed.");
            }
        }

        /// <summary>
        /// Writes the algorithm byte from the field without EnsureRead. In streaming mode nothing
        /// follows, because body bytes arrive through FlushWrite. Otherwise the payload must be
        /// non-empty or code 131 is thrown.
        /// </summary>
        protected internal override void WriteBody(ByteBuffer output)
        {
            PacketData.WriteInteger(output, (int)this.algorithm, 1);
            if (!this.IsStreaming())
            {
                if (data.GetLength() <= 0)
                {
                    throw new CodecException(131, CryptoUtil.GetErrorMessage(131));
                }
                output.Append(data.GetBytes(), data.GetLength());
            }
        }

        protected internal override void ReadHeader()
        {
            // The first body byte is the algorithm, and everything after it replaces the held
            // payload.
            this.algorithm = (byte)ReadNumber(1);
            data.Clear();
            ReadRemaining(data, -1);
        }

        public override string ToString()
        {
            // Only the side effect on the shared Output text matters here, since the returned
            // string is discarded. The lines below add to the same Output.
            base.ToString();
            ((PacketData)this).Output.Write("\r\n\tCompression Algorithm: ");
            ((PacketData)this).Output.Write(CryptoUtil.GetCompressionName(this.GetAlgorithm()));
            ((PacketData)this).Output.Write("\r\n\tCompressed Data: ");
            // Streamed content is not held in data, so a placeholder is printed, followed by the
            // stream length when one is known.
            if (base.HasStreamLength() || this.IsStreaming())
            {
                ((PacketData)this).Output.Write("[Dynamic Data]");
                if (base.HasStreamLength())
                {
                    ((PacketData)this).Output.Write(", len = ");
                    ((PacketData)this).Output.WriteNumber(base.GetStreamLength());
                }
            }
            else
            {
                CryptoUtil.AppendEncoded(this.GetData(), this.GetDataLength(), ((PacketData)this).Output);
            }
            return ((PacketData)this).Output.GetText();
        }
    }

    /// <summary>
    /// Collects encoder output into a 131072-byte array and hands each full block to the owning
    /// packet's WriteData. Count is the number of staged bytes.
    /// </summary>
    internal sealed class PacketBufferWriter : ByteSource
    {
        private CompressedDataPacket packet;

        protected internal int Count;

        protected internal byte[] Buffer = new byte[131072];

        internal PacketBufferWriter(CompressedDataPacket owner)
        {
            packet = owner;
        }

        /// <summary>
        /// Flushes before storing when the array is full, so a block is sent only once byte 131073
        /// arrives. Writing 131073 bytes sends one 131072-byte block and leaves 1 byte staged until
        /// Flush or Close. Only the low 8 bits of value are kept.
        /// </summary>
        public override void WriteByte(int value)
        {
            if (Count >= 131072)
            {
                Flush();
            }
            Buffer[Count++] = (byte)(value & 255);
        }

        public override void WriteBytes(byte[] bytes)
        {
            this.Write(bytes, 0, bytes.Length);
        }

        public override void Write(byte[] bytes, int offset, int length)
        {
            if (bytes == null)
            {
                throw new System.NullReferenceException();
            }
            // The offset + length < 0 test catches int overflow, which the other bounds tests
            // would miss.
            if (offset < 0 || offset > bytes.Length || length < 0 || offset + length > bytes.Length || offset + length < 0)
            {
                throw new System.Exception();
            }
            if (length == 0)
            {
                return;
            }
            for (int index = 0; index < length; index++)
            {
                this.WriteByte((int)bytes[offset + index]);
            }
        }

        public override void WriteString(string value)
        {
            this.WriteBytes(ByteArrayHelper.GetBytes(value));
        }

        /// <summary>
        /// Like WriteChar, this stores just the low 8 bits as a single byte.
        /// </summary>
        public override void WriteLong(long value)
        {
            this.WriteByte((int)value);
        }

        public override void WriteChar(char value)
        {
            this.WriteByte((int)value);
        }

        public override void FlushAll()
        {
            Flush();
        }

        public override void Close()
        {
            Flush();
        }

        /// <summary>
        /// Calls WriteData even when Count is 0. Clearing Count afterwards lets the array be
        /// refilled from the start.
        /// </summary>
        protected internal void Flush()
        {
            if (packet == null)
            {
                throw new CodecException(106, CryptoUtil.GetErrorMessage(106));
            }
            packet.WriteData(Buffer, Count);
            Count = 0;
        }
    }

    /// <summary>
    /// Serves bytes from a 131072-byte array that is refilled from the owning packet's ReadData.
    /// Position is the next byte to hand out and Length the number of valid bytes.
    /// </summary>
    internal sealed class PacketReadStream : ByteSource
    {
        private CompressedDataPacket packet;

        protected internal int Position;

        protected internal int Length;

        protected internal byte[] Buffer = new byte[131072];

        internal PacketReadStream(CompressedDataPacket owner)
        {
            packet = owner;
        }

        /// <summary>
        /// When the array is used up it refills. A refill that yields nothing returns -1 as the
        /// end-of-data marker.
        /// </summary>
        public override int ReadByte()
        {
            int value = -1;
            if (this.Position >= this.Length)
            {
                this.Fill();
                if (this.Length == 0)
                {
                    return value;
                }
            }
            value = this.Buffer[this.Position++] & 255;
            return value;
        }

        public override int ReadBytes(byte[] bytes)
        {
            return Read(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// A request for zero bytes returns 0. When no byte is available at the start it returns -1
        /// rather than 0. Otherwise it copies byte by byte until length bytes are read or data
        /// ends. An IOException after the first byte is swallowed, and the count read so far is
        /// returned.
        /// </summary>
        public override int Read(byte[] bytes, int offset, int length)
        {
            if (bytes == null)
            {
                throw new System.NullReferenceException();
            }
            if (offset < 0 || length < 0 || length > bytes.Length - offset)
            {
                throw new System.Exception();
            }
            if (length == 0)
            {
                return 0;
            }
            int value = ReadByte();
            if (value == -1)
            {
                return -1;
            }
            bytes[offset] = (byte)value;
            int count = 1;
            try
            {
                for (; count < length; count++)
                {
                    value = ReadByte();
                    if (value == -1)
                    {
                        break;
                    }
                    bytes[offset + count] = (byte)value;
                }
            }
            catch (System.IO.IOException)
            {
            }
            return count;
        }

        /// <summary>
        /// Clears Position and Length before reading. A result of zero or less leaves Length at 0,
        /// which ReadByte treats as end of data.
        /// </summary>
        protected internal void Fill()
        {
            if (packet == null)
            {
                throw new CodecException(105, CryptoUtil.GetErrorMessage(105));
            }
            this.Position = 0;
            this.Length = 0;
            int count = ((PacketBody)packet).ReadData(this.Buffer, 131072);
            if (count > 0)
            {
                this.Length = count;
            }
        }
    }
}
