/*
 * Gathers incoming bytes and hands a subclass pieces of the size it asked for: y sets the count
 * the next Os call needs, Os requests the following count, and zero stops the loop.
 */
namespace rxo220k
{
	internal class IWn
	{
		private int pending = 0;
		private int position = 0;

		private IKE buffer = new IKE();
		public IWn()
		{
			S();
		}

		public bool V()
		{
			return pending == 0;
		}

		public void S()
		{
			buffer.x();
			pending = 0;
			position = 0;
		}

		public void y(int count)
		{
			pending = count;
		}

		public int l(byte[] data, int offset, int length)
		{
			int consumed = offset;
			byte[] chunk = new byte[length];
			System.Array.Copy(data, offset, chunk, 0, length);
			buffer.J(chunk, length);
			while (pending > 0 && length > 0)
			{
				int available = buffer.p() - position;
				if (pending <= available)
				{
					// used counts only the bytes of this call that complete the piece: with p() at
					// 7, position 0, pending 3 and 5 new bytes, used is 1, and Os runs once with 3
					// bytes.
					int used = length + pending + position - buffer.p();
					consumed += used;
					length -= used;
					int count = pending;
					Os(buffer.i(), position, count);
					position += count;
				}
				else
				{
					consumed += length;
					length = 0;
					break;
				}
			}
			return consumed - offset;
		}

		public virtual void Os(byte[] data, int offset, int length)
		{
		}
	}
}
