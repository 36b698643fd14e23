/*
 * Collects written bytes in a 4096-byte buffer. On each Flush it hands the buffered run to one
 * destination, either the ByteSource or the FileAccessor given to the constructor, and then to
 * crc.G and the optional progress sink. totalWritten counts bytes when they are accepted, so it
 * can run ahead of the destination until Flush or Close.
 */
using System;
using System.IO;

namespace SharePointConnector
{
	internal sealed class BufferedHashStream : Stream, IOutSink
	{
		/// <summary>
		/// Set only by the constructor: true sends Flush output to target, false sends it to
		/// fileAccessor.
		/// </summary>
		private bool writesToStream;

		private FileAccessor fileAccessor;

		private ByteSource target;

		private long length;

		private long totalWritten;

		private IProgressSink progress;

		/// <summary>
		/// Number of pending bytes in buffer, from 0 to 4096.
		/// </summary>
		private int bufferCount;

		private Crc32Hash crc = new Crc32Hash();

		private byte[] singleByte = new byte[1];

		private byte[] buffer = new byte[4096];

		public BufferedHashStream(FileAccessor fileAccessor, IProgressSink progress)
		{
			this.fileAccessor = fileAccessor;
			writesToStream = false;
			this.progress = progress;
		}

		public BufferedHashStream(ByteSource target, IProgressSink progress)
		{
			this.target = target;
			writesToStream = true;
			this.progress = progress;
		}

		public long GetLength()
		{
			return length;
		}

		public void SetLogicalLength(long value)
		{
			length = value;
		}

		public ByteSource AsChunkStream()
		{
			return (ByteSource)(Stream)this;
		}

		/// <summary>
		/// Covers only bytes already flushed, so call Flush or Close first for a value over
		/// everything written.
		/// </summary>
		public int GetCrc32()
		{
			return (int)crc.L();
		}

		public long GetTotalWritten()
		{
			return totalWritten;
		}

		public void AppendByte(int value)
		{
			totalWritten++;
			// Flushes only when the buffer is already full, so a full buffer stays pending until
			// the next byte or an explicit Flush.
			if (bufferCount >= 4096)
			{
				Flush();
			}
			buffer[bufferCount] = (byte)(value & 0xFF);
			bufferCount++;
		}

		public override void Write(byte[] data, int offset, int count)
		{
			totalWritten += count;
			int capacity = 4096;
			int pos = offset;
			// Example: with bufferCount 4000 and count 200, the first pass copies 96 bytes, and
			// the next pass flushes and copies the remaining 104.
			while (count > 0)
			{
				if (bufferCount >= capacity)
				{
					Flush();
				}
				int free = capacity - bufferCount;
				int chunk = ((free < count) ? free : count);
				for (int i = 0; i < chunk; i++)
				{
					buffer[bufferCount + i] = data[pos + i];
				}
				pos += chunk;
				bufferCount += chunk;
				count -= chunk;
			}
		}

		public override void WriteByte(byte value)
		{
			AppendByte(value);
		}

		public override void Close()
		{
			Flush();
			// Flushes first so that pending bytes reach the destination before the base stream
			// closes.
			base.Close();
		}

		public override void Flush()
		{
			try
			{
				if (writesToStream)
				{
					// With a null target the bytes still go to crc.G and progress but are not
					// stored anywhere.
					if (target != null)
					{
						target.WH(buffer, 0, bufferCount);
					}
				}
				else
				{
					fileAccessor.b(buffer, 0, bufferCount);
				}
				crc.G(buffer, 0u, (uint)bufferCount);
				if (progress != null)
				{
					progress.Ez(buffer, 0, bufferCount);
				}
				// Reached only when every step succeeds; on an IOException the bytes stay buffered
				// and the error is rethrown as CodecException.
				bufferCount = 0;
			}
			catch (IOException ex)
			{
				throw new CodecException(ex);
			}
		}

		public override bool CanRead => false;

		public override bool CanSeek => false;

		public override bool CanWrite => true;

		public override long Length => GetLength();

		public override long Position
		{
			get
			{
				return GetTotalWritten();
			}
			set
			{
			}
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException("no need to implement");
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException("no need to implement");
		}

		public override int Read(byte[] data, int offset, int count)
		{
			throw new NotSupportedException("no need to implement");
		}
	}
}
