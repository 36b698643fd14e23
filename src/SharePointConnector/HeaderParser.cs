/*
 * Walks a header as a state machine on top of SizedDecoder, where each OnBlock call receives
 * exactly the bytes asked for by the previous SetRemaining and then picks the next state and size.
 * Three opening bytes are skipped, one flag byte is kept and six more are skipped. Optional
 * sections then follow in the order 0x04, 0x08, 0x10, 0x02, one for each flag bit that is set.
 * SetRemaining(0) ends parsing.
 */
namespace SharePointConnector
{
	internal sealed class HeaderParser: SizedDecoder
	{
		public HeaderParser()
		{
			this.SetRemaining(3);
			this.state = 100;
		}

		public override void OnBlock(byte[] data, int offset, int count)
		{
			int current = this.state;
			switch (current)
			{
				case 100:
					this.state = 110;
					this.SetRemaining(1);
					break;
				
				case 110:
					// flags is the only header byte kept; every later state reads it to decide
					// which sections still follow.
					flags = data[offset];
					
					this.state = 120;
					this.SetRemaining(6);
					
					break;
				
				case 120:
					// Each state tests only the bits for sections after its own, so each section
					// is visited at most once and in fixed order; with no bits set, remaining 0
					// ends the header.
					if ((flags & 0x04) != 0)
					{
						this.state = 130;
						this.SetRemaining(2);
					}
					else if ((flags & 0x08) != 0)
					{
						this.state = 140;
						this.SetRemaining(1);
					}
					else if ((flags & 0x10) != 0)
					{
						this.state = 150;
						this.SetRemaining(1);
					}
					else if ((flags & 0x02) != 0)
					{
						this.state = 160;
						this.SetRemaining(2);
					}
					else
					{
						this.SetRemaining(0);
					}
					break;
				
				case 130:
					int low = (data[offset] & 0xff);
					int high = (data[offset + 1] & 0xff);
					// This is a little-endian 16-bit length: bytes 0x05, 0x01 give 5 + 256 = 261
					// bytes to skip in state 131, and a zero length moves straight on to the next
					// flagged section.
					int length = (low + (high << 8));
					if (length > 0)
					{
						this.state = 131;
						this.SetRemaining(length);
						
					}
					else if ((flags & 0x08) != 0)
					{
						this.state = 140;
						this.SetRemaining(1);
					}
					else if ((flags & 0x10) != 0)
					{
						this.state = 150;
						this.SetRemaining(1);
					}
					else if ((flags & 0x02) != 0)
					{
						this.state = 160;
						this.SetRemaining(2);
					}
					else
					{
						this.SetRemaining(0);
					}
					break;
				
				case 131:
					this.SetRemaining(0);
					if ((flags & 0x08) != 0)
					{
						this.state = 140;
						this.SetRemaining(1);
					}
					else if ((flags & 0x10) != 0)
					{
						this.state = 150;
						this.SetRemaining(1);
					}
					else if ((flags & 0x02) != 0)
					{
						this.state = 160;
						this.SetRemaining(2);
					}
					else
					{
						this.SetRemaining(0);
					}
					break;
				
				case 140:
					byte nameByte = (byte) (data[offset] & 0xff);
					// Name and comment are zero-terminated. A non-zero byte leaves state and
					// remaining 1 unchanged, so Decode delivers the next byte here until the zero
					// arrives.
					if (nameByte == 0)
					{
						if ((flags & 0x10) != 0)
						{
							this.state = 150;
							this.SetRemaining(1);
						}
						else if ((flags & 0x02) != 0)
						{
							this.state = 160;
							this.SetRemaining(2);
						}
						else
						{
							this.SetRemaining(0);
						}
					}
					break;
				
				case 150:
					byte commentByte = (byte) (data[offset] & 0xff);
					if (commentByte == 0)
					{
						if ((flags & 0x02) != 0)
						{
							this.state = 160;
							this.SetRemaining(2);
						}
						else
						{
							this.SetRemaining(0);
						}
					}
					break;
				
				case 160:
					// The two bytes are not checked; parsing just ends.
					this.SetRemaining(0);
					break;
			}
			
		}
		
		internal int flags;
		internal int state = 100;
		internal ByteBuffer pendingBuffer = new ByteBuffer();
	}
}
