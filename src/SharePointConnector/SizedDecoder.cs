/*
 * Gathers incoming bytes and passes them to OnBlock in chunks whose size a subclass sets through
 * SetRemaining; a remaining of 0 means finished, which IsComplete reports.
 */
namespace SharePointConnector
{
	internal class SizedDecoder
	{
		private int remaining;
		private int blockOffset;
		private ByteBuffer buffer = new ByteBuffer();

		public SizedDecoder()
		{
			this.Reset();
		}

		public bool IsComplete()
		{
			return (remaining == 0);
		}

		public void Reset()
		{
			buffer.f();
			remaining = 0;
			blockOffset = 0;
		}

		public void SetRemaining(int count)
		{
            remaining = count;
        }

		public int Decode(byte[] data, int start, int count)
		{
			int position = start;
			byte[] input = new byte[count];
			System.Array.Copy(data, start, input, 0, count);
			buffer.f(input, count);
			while (remaining > 0 && count > 0)
			{
                int available = buffer.o() - blockOffset;
				if (remaining <= available)
				{
					// consumed is count minus the bytes buffered beyond this block: with count 10,
					// blockOffset 0, buffer.o() 10 and remaining 3 it gives 3, leaving 7 for the
					// next block. Input after the final block is not counted in the return value.
					int consumed = (count + remaining + blockOffset - buffer.o());
					position += consumed;
					count -= consumed;
					int size = remaining;
					this.OnBlock(buffer.y(), blockOffset, size);
					blockOffset += size;
				}
				else
				{
					position += count;
					count = 0;
					break;
				}
			}
			return (position - start);
		}

		public virtual void OnBlock(byte[] data, int offset, int count)
		{
		}
	}
}
