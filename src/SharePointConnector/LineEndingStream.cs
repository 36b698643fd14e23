/*
 * Reads a byte source in blocks of up to 4096 bytes. When normalization is on, it rewrites each
 * bare LF in a block as CRLF. Unread puts bytes back in front of the unread data.
 */
using System.IO;
namespace SharePointConnector
{
	// Streams implement a recursive structure, reading data from
	// a data source or filter them on the fly. This stream adds
	// clear text line return normalization.
	internal sealed class LineEndingStream : ByteSource
	{
		private int position;

		private int count;

		private byte[] buffer = new byte[4096];

		private ByteSource source;

		private bool normalizeLineEndings;

		public LineEndingStream(ByteSource source)
		{
			this.source = source;
		}

		public LineEndingStream(ByteSource source, bool normalize)
			: this(source)
		{
			this.normalizeLineEndings = normalize;
		}

		public override int Available()
		{
			// Adds the bytes still buffered here to what the source reports; negative totals
			// become 0.
			int available = this.count - position + source.Available();
			if (available <= 0)
			{
				return 0;
			}
			return available;
		}

		/// <summary>
		/// Loops over refills until length bytes are copied, returns a partial total at end of
		/// source, and returns -1 only when nothing was read.
		/// </summary>
		public override int Read(byte[] target, int offset, int length)
		{
			int total = 0;
			while (total < length)
			{
				if (position >= count)
				{
					Fill();
					if (count == 0)
					{
						if (total != 0)
						{
							return total;
						}
						return -1;
					}
				}
				int chunk = length - total;
				if (count - position < chunk)
				{
					chunk = count - position;
				}
				ArrayCopier.D(buffer, position, target, offset, chunk);
				position += chunk;
				offset += chunk;
				total += chunk;
			}
			return total;
		}

		public override int Read(byte[] target)
		{
			return Read(target, 0, target.Length);
		}

		/// <summary>
		/// At end of data this throws instead of returning -1.
		/// </summary>
		public override int ReadByte()
		{
			if (position >= count)
			{
				Fill();
				if (count == 0)
				{
					throw new IOException("No more data.");
				}
			}
			return buffer[position++] & 255;
		}

		public override void Close()
		{
			source.Close();
		}

		/// <summary>
		/// Example: unreading 3 bytes while 10 are buffered builds a new 4096-byte buffer holding
		/// those 3, then the 10, with count 13.
		/// </summary>
		public void Unread(byte[] data)
		{
			int total = data.Length + count - position;
			byte[] newBuffer = new byte[total > 4096 ? total : 4096];
			ArrayCopier.D(data, 0, newBuffer, 0, data.Length);
			ArrayCopier.D(buffer, position, newBuffer, data.Length, count - position);
			buffer = newBuffer;
			position = 0;
			count = total;
		}

		private void Fill()
		{
			if (normalizeLineEndings)
			{
				position = 0;
				count = 0;
				// Only 4095 bytes are read, leaving room for one more byte when the block ends in
				// CR, so a CR LF pair is not split across blocks.
				count = source.Read(buffer, position, 4095);
				if (count < 0)
				{
					count = 0;
				}
				if (count > 0)
				{
					if (buffer[count - 1] == 13 && source.Read(buffer, count, 1) == 1)
					{
						count++;
					}
					ByteComparer normalized = new ByteComparer(count);
					int lineStart = 0;
					for (int index = 0; index < count; index++)
					{
						if (buffer[index] == 10)
						{
							// An LF after a CR is kept as is; any other LF, including one at index
							// 0, has CRLF written in its place.
							if (index == 0 || (index > 0 && buffer[index - 1] != 13))
							{
								normalized.x(buffer, lineStart, index);
								normalized.p("\r\n");
								lineStart = index + 1;
							}
						}
					}
					if (lineStart < count)
					{
						normalized.x(buffer, lineStart, count);
					}
					// Output that fits is copied back into the buffer; longer output replaces the
					// buffer with the larger array.
					if (normalized.e() <= 4096)
					{
						ArrayCopier.D(normalized.a(), 0, buffer, 0, normalized.e());
					}
					else
					{
						buffer = normalized.a();
					}
					count = normalized.e();
				}
			}
			else
			{
				position = 0;
				count = 0;
				count = source.Read(buffer, position, 4096);
				if (count < 0)
				{
					count = 0;
				}
			}
		}
	}
}
