/*
 * Walks a variable-length header as a state machine on IWn. It takes 3 leading bytes, then one
 * flags byte kept in u, then 6 more bytes, after which state 120 picks the optional sections whose
 * bits are set. Those sections are always taken in this order: bit 4 (a two-byte length plus that
 * many bytes), bit 8 and bit 0x10 (both zero-terminated), then bit 2 (two bytes). Every state sets
 * p and asks for its next byte count with y, and y(0) ends the header so V() turns true.
 */
namespace rxo220k
{
	internal sealed class IWG : IWn
	{
		internal int u = 0;
		internal int p = 100;
		internal IKE m = new IKE();
		public IWG()
		{
			y(3);
			p = 100;
		}

		public override void Os(byte[] data, int offset, int length)
		{
			int state = p;
			switch (state)
			{
				case 100:
					{
						p = 110;
						y(1);
						break;
					}
				case 110:
					{
						// flags byte
						u = data[offset];
						p = 120;
						y(6);
						break;
					}
				case 120:
					{
						if ((u & 4) != 0)
						{
							p = 130;
							y(2);
						}
						else if ((u & 8) != 0)
						{
							p = 140;
							y(1);
						}
						else if ((u & 0x10) != 0)
						{
							p = 150;
							y(1);
						}
						else if ((u & 2) != 0)
						{
							p = 160;
							y(2);
						}
						else
						{
							y(0);
						}
						break;
					}
				case 130:
					{
						int low = data[offset] & 0xFF;
						int high = data[offset + 1] & 0xFF;
						// The length is little-endian: bytes 0x10 then 0x01 give 16 + 256 = 272
						// bytes to skip, and a length of zero moves straight on to the next
						// flagged section.
						int extraLength = low + (high << 8);
						if (extraLength > 0)
						{
							p = 131;
							y(extraLength);
						}
						else if ((u & 8) != 0)
						{
							p = 140;
							y(1);
						}
						else if ((u & 0x10) != 0)
						{
							p = 150;
							y(1);
						}
						else if ((u & 2) != 0)
						{
							p = 160;
							y(2);
						}
						else
						{
							y(0);
						}
						break;
					}
				case 131:
					{
						y(0);
						if ((u & 8) != 0)
						{
							p = 140;
							y(1);
						}
						else if ((u & 0x10) != 0)
						{
							p = 150;
							y(1);
						}
						else if ((u & 2) != 0)
						{
							p = 160;
							y(2);
						}
						else
						{
							y(0);
						}
						break;
					}
				case 140:
					{
						byte value = (byte) (data[offset] & 0xFF);
						// Pending stays at 1 while the byte is nonzero, so this state reads one
						// byte per call until the terminating zero.
						if (value == 0)
						{
							if ((u & 0x10) != 0)
							{
								p = 150;
								y(1);
							}
							else if ((u & 2) != 0)
							{
								p = 160;
								y(2);
							}
							else
							{
								y(0);
							}
						}
						break;
					}
				case 150:
					{
						byte value = (byte) (data[offset] & 0xFF);
						if (value == 0)
						{
							if ((u & 2) != 0)
							{
								p = 160;
								y(2);
							}
							else
							{
								y(0);
							}
						}
						break;
					}
				case 160:
					{
						y(0);
						break;
					}
			}
		}
	}
}
