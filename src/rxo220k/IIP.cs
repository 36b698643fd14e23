/*
 * Decompresses a BZip2 stream one byte at a time from an ICm source and exposes the result through
 * the ICm read methods LW and QW. A bit reader (bsR and its inline copies) pulls bytes from
 * sourceStream into bsBuff. initialiseInternalState parses each block header, and
 * getAndMoveToFrontDecode builds the block's Huffman tables and fills ll8 by undoing the run and
 * move-to-front coding. setupBlock then links tt so the block can be walked in output order, and
 * LW steps a small state machine that expands runs, undoes randomisation for randomised blocks and
 * rolls on to the next block when one ends. Callers must read the signature with u and then call
 * H(false), or call f, before reading.
 */
using System;
using System.IO;
namespace rxo220k
{
	/// <summary> An input stream that decompresses data in the BZip2 format
	/// to be read as any other stream.
	/// </summary>
	internal sealed class IIP:ICm, Iaa
	{
		/// <summary>
		/// States for the LW step machine: A states emit the next block byte, B states count
		/// repeats of it, and C states replay a stored repeat count. The RAND variants are used
		/// when the block header's randomised bit is set.
		/// </summary>
		private const int START_BLOCK_STATE = 1;
		private const int RAND_PART_A_STATE = 2;
		private const int RAND_PART_B_STATE = 3;
		private const int RAND_PART_C_STATE = 4;
		private const int NO_RAND_PART_A_STATE = 5;
		private const int NO_RAND_PART_B_STATE = 6;
		private const int NO_RAND_PART_C_STATE = 7;

		private int last;
		private int origPtr;
		private int blockSize100k;
		private bool blockRandomised;
		/// <summary>
		/// bsBuff holds unread input bits in its low bsLive bits; bsR tops it up a byte at a time
		/// and takes bits from the high end of that window.
		/// </summary>
		private int bsBuff;
		private int bsLive;
		private int nInUse;
		/// <summary>
		/// tt links each block position to the next one in output order, and ll8 holds the decoded
		/// block bytes; allocateBlockStructures sizes both from the block-size digit.
		/// </summary>
		private int[] tt;
		private char[] ll8;
		private ICm sourceStream;
		private bool input_EOF;
		private int storedBlockCRC;
		private int streamStoredCrc;
		private int computedBlockCRC;
		private int streamComputedCrc;
		/// <summary>
		/// Iteration state for the step machine: i2 counts block positions consumed, tPos is the
		/// current tt link, ch2 and chPrev are the last two bytes taken, count is the current
		/// repeat length, z and j2 are the repeat count and how many of it were emitted, and rNToGo
		/// and rTPos walk the IIH.d table.
		/// </summary>
		internal int i2;
		internal int count;
		internal int chPrev;
		internal int ch2;
		internal int blockIndex;
		internal int tPos;
		internal int rNToGo;
		internal int rTPos;
		internal int j2;
		internal char z;
		private long _fileSize;
		
		/// <summary>
		/// Every error path in the class ends here, throwing IKy with code 127 and the same message
		/// whatever the cause.
		/// </summary>
		private static void  Panic()
		{
			throw new IKy(127, "The checksum is incorrect.");
		}
		
		private static void  CompressedStreamEOF()
		{
			IIP.Panic();
		}
		
		/// <summary>
		/// Builds dense symbol maps from inUse, giving used byte values consecutive indices in
		/// ascending order. Example: with only 'A' and 'C' in use, seqToUnseq starts ['A','C'],
		/// unseqToSeq['C'] is 1 and nInUse is 2.
		/// </summary>
		private void  MakeMaps()
		{
			int i;
			nInUse = 0;
			for (i = 0; i < 256; i++)
			{
				if (inUse[i])
				{
					seqToUnseq[nInUse] = (char) i;
					unseqToSeq[i] = (char) nInUse;
					nInUse++;
				}
			}
		}
		
		/// <summary>
		/// A size of -1 makes the other constructor ask the source's LA for the size.
		/// </summary>
		public IIP(ICm zin):this(zin, -1)
		{
		}

		private IIE cs = new IIE();
		private bool[] inUse = new bool[256];
		private char[] seqToUnseq = new char[256];
		private char[] unseqToSeq = new char[256];
		private char[] selector = new char[IIH.M];
		private char[] selectorMtf = new char[IIH.M];
		private int[] unzftab = new int[256];
		private int[][] limit = new int[IIH.b][];
		private int[][] basev = new int[IIH.b][];
		private int[][] perm = new int[IIH.b][];
		private int[] minLens = new int[IIH.b];
		private int currentChar = - 1;
		private int currentState = START_BLOCK_STATE;
		private bool _close_source = true;

		/// <summary>
		/// Allocates one limit, basev and perm row per table group before attaching the source.
		/// When fileSize is -1 the size comes from zin.LA(), falling back to 0 if that throws
		/// IOException.
		/// </summary>
		public IIP(ICm zin, long fileSize)
		{
			for (int m_iInd = 0; m_iInd < IIH.b; m_iInd++) 
			{
				limit[m_iInd] = new int[IIH.s];
			}
			for (int m_iInd = 0; m_iInd < IIH.b; m_iInd++) 
			{
				basev[m_iInd] = new int[IIH.s];
			}
			for (int m_iInd = 0; m_iInd < IIH.b; m_iInd++) 
			{
				perm[m_iInd] = new int[IIH.s];
			}
			bsSetStream(zin);
			
			if (fileSize == -1)
			{
				try
				{
					this._fileSize = zin.LA();
				}
				catch (System.IO.IOException ioe)
				{
					this._fileSize = 0;
				}
			}
			else
			{
				this._fileSize = fileSize;
			}
		}
		
		/// <summary>
		/// Fills b from offs with up to len bytes from LW and returns how many were stored. It
		/// returns early with a shorter count at end of data, so 0 means nothing was left.
		/// </summary>
		public override int QW(byte[] b, int offs, int len)
		{
			for (int i = 0; i < len; i++)
			{
				int c = LW();
				if (c == - 1)
					return (i);
				b[offs + i] = (byte) c;
			}
			return len;
		}

		/// <summary>
		/// The byte returned was computed by the previous step; the switch then prepares the next
		/// one into currentChar. Only B and C states step here, because every path that produces a
		/// byte leaves one of them. Once input_EOF is set, every call returns -1.
		/// </summary>
		public override int LW()
		{
			if (input_EOF)
				return - 1;

			int oneByte = this.currentChar;

			switch (currentState)
			{
				case RAND_PART_B_STATE:  SetupRandPartB();  break;
				case RAND_PART_C_STATE:  SetupRandPartC();  break;
				case NO_RAND_PART_B_STATE:  SetupNoRandPartB();  break;
				case NO_RAND_PART_C_STATE:  SetupNoRandPartC();  break;
				case START_BLOCK_STATE:  break;
				case RAND_PART_A_STATE:  break;
				default: break;
			}
			return oneByte;
		}

		/// <summary>
		/// Closes the source only when _close_source allows it (see c), then drops the reference so
		/// LA returns 0. An IOException from closing is swallowed.
		/// </summary>
		public override void Lh()
		{
			try
			{
				if ((sourceStream != null) && _close_source)
				{
					sourceStream.Lh();
					sourceStream = null;
				}
			}
			catch (System.IO.IOException e)
			{
			}
		}

		/// <summary>
		/// Clears the block buffers and the bit reader, then requires the three signature bytes
		/// 'B', 'Z', 'h'; anything else throws IKy with code 104. It must run before H(false),
		/// which reads the block-size digit that follows the signature.
		/// </summary>
		public void u()
		{
			ll8 = null;
			tt = null;

			input_EOF = false;

			bsLive = 0;
			bsBuff = 0;

			char sig1 = BsGetUChar();
			char sig2 = BsGetUChar();
			char sig3 = BsGetUChar();

			if (!(sig1 == 'B' && sig2 == 'Z' && sig3 == 'h'))
			{
				throw new IKy(104, "The BZIP2 header is invalid.");
			}
		}

		/// <summary>
		/// Passes through to the source's LA, or returns 0 once Lh has released the source.
		/// </summary>
		public override int LA()
		{
			if (sourceStream != null)
				return sourceStream.LA();
			else
				return 0;
		}

		/// <summary>
		/// Returns the size fixed at construction, not a live value.
		/// </summary>
		public long i()
		{
			return this._fileSize;
		}

		/// <summary>
		/// True while LA reports more than zero; any exception counts as no more data.
		/// </summary>
		public bool e()
		{
			try
			{
				return (LA() > 0) ? true : false;
			}
			catch (System.Exception hasMore)
			{
				return false;
			}
		}

		public void f()
		{
			this.H(true);
		}

		/// <summary>
		/// Resets the block buffers and bit reader, optionally reads the signature, then reads the
		/// block-size digit and the first block header and prepares the first output byte. The
		/// order matters: initBlockSize allocates the ll8 and tt arrays that block decoding fills.
		/// </summary>
		public void H(bool readSignature)
		{
			ll8 = null;
			tt = null;

			input_EOF = false;
			bsLive = 0;
			bsBuff = 0;

			if (readSignature)
			{
				u();
			}

			initBlockSize();

			initialiseInternalState();

			setupBlock();
		}

		/// <summary>
		/// Returns _fileSize minus LA(), or _fileSize itself when LA throws IOException.
		/// </summary>
		public long Rb()
		{
			try
			{
				return _fileSize - LA();
			}
			catch (System.IO.IOException e)
			{
			}
			return _fileSize;
		}

		/// <summary>
		/// Controls whether Lh closes the underlying source; it is true by default.
		/// </summary>
		internal void c(bool flag)
		{
			_close_source = flag;
		}

		/// <summary>
		/// The digit after the signature gives blockSize100k, so '9' gives 9 and buffers of IIH.e *
		/// 9 entries. A byte outside '1'..'9' ends the stream quietly by setting input_EOF instead
		/// of throwing.
		/// </summary>
		private void initBlockSize()
		{
			char magic4 = BsGetUChar();

			if (magic4 < '1' || magic4 > '9')
			{
				Cleanup();
				input_EOF = true;
				return;
			}

			allocateBlockStructures(magic4 - '0');
			streamComputedCrc = 0;
		}

		/// <summary>
		/// Reads six bytes that either mark the end of the stream, leading to the stream checksum
		/// check, or open a new block; any other value goes to BadBlockHeader.
		/// </summary>
		private void initialiseInternalState()
		{
			char comprCheck1, comprCheck2, comprCheck3, comprCheck4, comprCheck5, comprCheck6;
			comprCheck1 = BsGetUChar();
			comprCheck2 = BsGetUChar();
			comprCheck3 = BsGetUChar();
			comprCheck4 = BsGetUChar();
			comprCheck5 = BsGetUChar();
			comprCheck6 = BsGetUChar();

			// End-of-stream marker: the stored combined checksum follows it.
			if (comprCheck1 == 0x17
				&& comprCheck2 == 0x72
				&& comprCheck3 == 'E'
				&& comprCheck4 == '8'
				&& comprCheck5 == 'P'
				&& comprCheck6 == '\u0090')
			{
				check();
				return;
			}

			// Block header marker: it is followed by the block's 32-bit stored CRC and one
			// randomised bit.
			if (comprCheck1 != 0x31
				|| comprCheck2 != 0x41
				|| comprCheck3 != 'Y'
				|| comprCheck4 != '&'
				|| comprCheck5 != 'S'
				|| comprCheck6 != 'Y')
			{
				BadBlockHeader();
				input_EOF = true;
				return;
			}

			storedBlockCRC = bsGetInt();

			if (bsR(1) == 1)
				blockRandomised = true;
			else 
				blockRandomised = false;

			// An IOException during decoding is reported through the same panic path as corrupt
			// data.
			try
			{
				getAndMoveToFrontDecode();
			}
			catch (System.IO.IOException e)
			{
				IIP.CompressedStreamEOF();
			}
			// cs.N() runs before any of this block's bytes reach cs.J, and complete later reads
			// cs.p() for this block.
			cs.N();
			currentState = START_BLOCK_STATE;
		}

		/// <summary>
		/// Compares the cs result with the block's stored CRC, then folds it into the stream value
		/// by rotating left one bit and XORing. Example: 0x80000001 rotates to 0x00000003 before
		/// the XOR.
		/// </summary>
		private void complete()
		{
			computedBlockCRC = cs.p();

			if (storedBlockCRC != computedBlockCRC)
			{
				CrcError();
			}
			streamComputedCrc = (streamComputedCrc << 1) | ((int) ((uint) streamComputedCrc >> 31));
			streamComputedCrc ^= computedBlockCRC;
		}

		/// <summary>
		/// Reads the stored stream checksum that follows the end marker and compares it with the
		/// value complete folded over the blocks. On a match the stream is marked ended.
		/// </summary>
		private void check()
		{
			streamStoredCrc = bsGetInt();
			if (streamStoredCrc != streamComputedCrc)
			{
				CrcError();
			}
			Cleanup();
			input_EOF = true;
		}

		private static void BlockOverrun()
		{
			IIP.Panic();
		}

		private static void BadBlockHeader()
		{
			IIP.Panic();
		}

		private static void CrcError()
		{
			IIP.Panic();
		}

		private void Cleanup()
		{
		}

		private void bsSetStream(ICm io)
		{
			sourceStream = io;
			bsLive = 0;
			bsBuff = 0;
		}

		/// <summary>
		/// Returns the next n bits, most significant first, reading whole bytes from the source as
		/// needed; a -1 or an IOException from the source goes to CompressedStreamEOF. Example:
		/// with 3 bits live and n = 8, one byte is appended (bsLive becomes 11), the result is bits
		/// 10..3 of bsBuff, and 3 bits stay live.
		/// </summary>
		private int bsR(int n)
		{
			while (bsLive < n)
			{
				int zzi;
				int thech = 0;
				
				try
				{
					thech = sourceStream.LW();
				}
				catch (System.IO.IOException e)
				{
					IIP.CompressedStreamEOF();
				}
				if (thech == - 1)
					IIP.CompressedStreamEOF();
				zzi = thech;
				bsBuff = (bsBuff << 8) | (zzi & 0xff);
				bsLive += 8;
			}
			// The unsigned shift stops the high bits of bsBuff from sign-extending into the
			// result, and the mask keeps only n bits.
			int v = (int) (((uint) bsBuff >> (bsLive - n)) & ((1 << n) - 1));
			bsLive -= n;
			return v;
		}

		private char BsGetUChar()
		{
			return (char) bsR(8);
		}

		/// <summary>
		/// Four bytes, most significant first, form a big-endian 32-bit value.
		/// </summary>
		private int bsGetInt32()
		{
			return (int) ((((((0 << 8) | bsR(8)) << 8) | bsR(8)) << 8) | bsR(8)) << 8 | bsR(8);
		}

		private int bsGetIntVS(int numBits)
		{
			return (int) bsR(numBits);
		}

		private int bsGetInt()
		{
			return bsGetInt32();
		}

		/// <summary>
		/// Builds canonical Huffman decode tables for one group. perm lists symbols ordered by code
		/// length and then by symbol, limit[i] is the largest code value of length i, and basev[i]
		/// becomes the value subtracted from a length-i code to index perm. Example: lengths
		/// {1,2,2} give perm [0,1,2], limit[1]=0, limit[2]=3 and basev[2]=1, so code 0 gives symbol
		/// 0, code 10 gives perm[1]=1 and code 11 gives perm[2]=2.
		/// </summary>
		private void hbCreateDecodeTables(int[] limit, int[] basev, int[] perm, char[] length, int minLen, int maxLen, int alphaSize)
		{
			int pp, i, j, vec;
			pp = 0;

			for (i = minLen; i <= maxLen; i++)
			{
				for (j = 0; j < alphaSize; j++)
				{
					if (length[j] == i)
					{
						perm[pp] = j;
						pp++;
					}
				}
			}

			for (i = 0; i < IIH.I; i++)
				basev[i] = 0;

			// basev first counts symbols per length, shifted up one slot, so after the prefix sum
			// index i holds the number of symbols shorter than i.
			for (i = 0; i < alphaSize; i++)
				basev[length[i] + 1]++;

			for (i = 1; i < IIH.I; i++)
				basev[i] += basev[i - 1];

			for (i = 0; i < IIH.I; i++)
				limit[i] = 0;

			vec = 0;

			// vec walks the canonical code values: add this length's symbol count, record the last
			// code as the limit, then double for the next length.
			for (i = minLen; i <= maxLen; i++)
			{
				vec += (basev[i + 1] - basev[i]);
				limit[i] = vec - 1;
				vec <<= 1;
			}

			for (i = minLen + 1; i <= maxLen; i++)
				basev[i] = ((limit[i - 1] + 1) << 1) - basev[i];
		}

		/// <summary>
		/// Reads the block's symbol map, table-group count, selector list and per-group code
		/// lengths, then builds decode tables for each group. alphaSize is nInUse plus two, and its
		/// highest symbol, nInUse+1, is the one getAndMoveToFrontDecode treats as the end of the
		/// block.
		/// </summary>
		private void recvDecodingTables()
		{
			
			char[][] len = new char[IIH.b][];
			for (int m_iInd = 0; m_iInd < IIH.b; m_iInd++) 
			{
				len[m_iInd] = new char[IIH.s];
			}
			int i, j, t, nGroups, nSelectors, alphaSize;
			int minLen, maxLen;
			bool[] inUse16 = new bool[16];

			// Two-level bitmap: 16 bits say which groups of 16 byte values appear, then each
			// present group has 16 more bits, so byte i*16+j is used when bit j of group i is set.
			for (i = 0; i < 16; i++)
				if (bsR(1) == 1)
				{
					inUse16[i] = true;
				}
				else
				{
					inUse16[i] = false;
				}

			for (i = 0; i < 256; i++)
				inUse[i] = false;

			for (i = 0; i < 16; i++)
				if (inUse16[i])
					for (j = 0; j < 16; j++)
						if (bsR(1) == 1)
							inUse[i * 16 + j] = true;

			MakeMaps();
			alphaSize = nInUse + 2;
			nGroups = bsR(3);
			if (nGroups < 2 || nGroups > IIH.b)
				BadBlockHeader();
			nSelectors = bsR(15);
			if (nSelectors < 1 || nSelectors > selectorMtf.Length)
				BadBlockHeader();

			// Each selector is unary: the count of 1 bits before a 0. A count reaching nGroups is
			// rejected.
			for (i = 0; i < nSelectors; i++)
			{
				for (j = 0; bsR(1) == 1; j++)
				{
					if (j + 1 >= nGroups)
						BadBlockHeader();
				}
				selectorMtf[i] = (char) j;
			}

			// Undoes move-to-front on the selectors: the value at position tmp of pos is output
			// and moved to the front. Example: pos [0,1,2] and index 2 give selector 2 and pos
			// [2,0,1].
			char[] pos = new char[IIH.b];
			char tmp;
			for (tmp = '\x0000'; tmp < nGroups; tmp++)
			{
				pos[(int) tmp] = tmp;
			}

			for (i = 0; i < nSelectors; i++)
			{
				tmp = selectorMtf[i];
				char v = pos[(int) tmp];

				char pp;
				for (pp = tmp; pp > 0; pp--)
				{
					pos[(int) pp] = pos[pp - 1];
				}
				pos[0] = v;
				selector[i] = v;
			}


			// Code lengths are delta coded per group: a 5-bit start value, then for each symbol
			// the pair 10 adds one and the pair 11 subtracts one until a 0 bit ends that symbol.
			// Every length must stay within 1..20.
			for (t = 0; t < nGroups; t++)
			{
				int curr = bsR(5);
				for (i = 0; i < alphaSize; i++)
				{
					while (bsR(1) == 1)
					{
						if (bsR(1) == 0)
						{
							curr++;
						}
						else
						{
							curr--;
						}
						if (curr < 1 || curr > 20)
							BadBlockHeader();
					}

					if (curr < 1 || curr > 20)
						BadBlockHeader();
					len[t][i] = (char) curr;
				}
			}
			// minLen is kept per group because decoding always starts by reading that many bits.
			for (t = 0; t < nGroups; t++)
			{
				minLen = 32;
				maxLen = 0;
				for (i = 0; i < alphaSize; i++)
				{
					if (len[t][i] > maxLen)
						maxLen = len[t][i];
					if (len[t][i] < minLen)
						minLen = len[t][i];
				}
				hbCreateDecodeTables(limit[t], basev[t], perm[t], len[t], minLen, maxLen, alphaSize);
				minLens[t] = minLen;
			}
		}

		/// <summary>
		/// Decodes one block's symbols into ll8 and per-byte counts into unzftab, choosing the
		/// Huffman group from the next selector every IIH.h symbols. Symbols IIH.X and IIH.t build
		/// a repeat count for aint[0]'s byte, other symbols below j2 are move-to-front positions,
		/// and j2 ends the block. last ends as the index of the final byte.
		/// </summary>
		private void getAndMoveToFrontDecode()
		{
			int[] aint = new int[256];
			int j;
			int l2;
			int minLen;
			
			// k2 is the block capacity, the same product that sizes ll8 and tt.
			int k2 = IIH.e * blockSize100k;
			origPtr = bsGetIntVS(24);
			if (origPtr < 0 || origPtr >= k2)
				BadBlockHeader();

			recvDecodingTables();
			
			int j2 = nInUse + 1;
			int centinel2 = -1;
			int i = 0;

			for (j = 0; j <= 255; j++)
			{
				unzftab[j] = 0;
				aint[j] = j;
			}

			last = -1;

			// i counts the symbols left under the current selector. This first check always fires
			// because i starts at 0, which loads selector 0.
			if (i == 0)
			{
				centinel2++;
				i = IIH.h;
			}
			i--;
			int v = selector[centinel2];
			minLen = minLens[v];
			int m_temp;
			// Reads the group's shortest code, then adds one bit at a time until the value fits
			// under limit for its length; the inner loop is bsR(1) written out.
			int l1 = bsR(minLen);
			while (l1 > limit[v][minLen])
			{
				minLen++;

				int bitIn;
				while (bsLive < 1)
				{
					int zzi;
					int thech = 0;

					try
					{
						thech = sourceStream.LW();
					}
					catch (System.IO.IOException e)
					{
						IIP.CompressedStreamEOF();
					}

					if (thech == -1)
						IIP.CompressedStreamEOF();
					zzi = thech;
					bsBuff = (bsBuff << 8) | (zzi & 0xff);
					bsLive += 8;
				}

				bitIn = (int)(((uint)bsBuff >> (bsLive - 1)) & 1);
				bsLive--;

				l1 = (l1 << 1) | bitIn;
			}
			m_temp = perm[v][l1 - basev[v][minLen]];

			while (m_temp != j2)
			{
				if (m_temp == IIH.X || m_temp == IIH.t)
				{
					// Repeat counts use doubling weights: IIH.X adds jump, IIH.t adds twice jump,
					// and the final +1 cancels the -1 start. Example: IIH.X then IIH.t gives -1 +
					// 1 + 4, then + 1, for 5 copies.
					int es = -1;
					int jump = 1;
					do
					{
						if (m_temp == IIH.X)
							es += jump;
						else if (m_temp == IIH.t)
							es += jump * 2;

						jump <<= 1;

						if (i == 0)
						{
							centinel2++;
							i = IIH.h;
						}
						i--;
						int v1 = selector[centinel2];
						minLen = minLens[v1];
						l1 = bsR(minLen);

						while (l1 > limit[v1][minLen])
						{
							minLen++;
							
							int bitIn;
							while (bsLive < 1)
							{
								int zzi;
								int thech = 0;

								try
								{
									thech = sourceStream.LW();
								}
								catch (System.IO.IOException e)
								{
									IIP.CompressedStreamEOF();
								}

								if (thech == -1)
									IIP.CompressedStreamEOF();
								zzi = thech;
								bsBuff = (bsBuff << 8) | (zzi & 0xff);
								bsLive += 8;
							}

							bitIn = (int)(((uint)bsBuff >> (bsLive - 1)) & 1);
							bsLive--;

							l1 = (l1 << 1) | bitIn;
						}

						m_temp = perm[v1][l1 - basev[v1][minLen]];
					}
					while (m_temp == IIH.X || m_temp == IIH.t);
					es += 1;

					char ch = seqToUnseq[aint[0]];
					
					// The run must fit in the space left in ll8, and k2 - (last + 1) is the number
					// of free slots.
					if (es < 0 || es > k2 - (last + 1))
						BlockOverrun();

					unzftab[ch] += es;

					ICf.QG(ll8, last + 1, (last + 1) + es, ch);
					last += es;
					es = 0;
					if (last >= k2)
						BlockOverrun();
				}
				else
				{
					// A non-run symbol m_temp selects position m_temp-1 of the move-to-front list
					// aint; that entry is emitted and stored at the front of aint.
					last++;
					
					if (last >= k2)
						BlockOverrun();

					int j3 = aint[m_temp - 1];
					unzftab[seqToUnseq[j3]]++;
					ll8[last] = seqToUnseq[j3];
					l2 = m_temp - 1;
					ICW.a(aint, 0, aint, 1, l2);
					aint[0] = j3;

					if (i == 0)
					{
						centinel2++;
						i = IIH.h;
					}
					i--;
					int v2 = selector[centinel2];
					minLen = minLens[v2];
					l1 = bsR(minLen);

					while (l1 > limit[v2][minLen])
					{
						minLen++;
						
						int bitIn;
						while (bsLive < 1)
						{
							int thech = sourceStream.LW();

							if (thech == -1)
								IIP.CompressedStreamEOF();
							bsBuff = (bsBuff << 8) | (thech & 0xff);
							bsLive += 8;
						}

						bitIn = (int)(((uint)bsBuff >> (bsLive - 1)) & 1);
						bsLive--;

						l1 = (l1 << 1) | bitIn;
					}

					m_temp = perm[v2][l1 - basev[v2][minLen]];
				}
			}

			// origPtr indexes the decoded block, so it must not exceed last.
			if (origPtr > last)
				BadBlockHeader();
		}

		/// <summary>
		/// Sets up the inverse transform. cftab gives, for each byte value, how many bytes in the
		/// block are smaller, and the counting pass links tt in sorted order; following tt from
		/// tt[origPtr] then visits ll8 in output order. Example: ll8 "ba" gives tt[0]=1 and
		/// tt[1]=0.
		/// </summary>
		private void setupBlock()
		{
			int[] cftab = new int[257];
			cftab[0] = 0;

			for (blockIndex = 1; blockIndex <= 256; blockIndex++)
				cftab[blockIndex] = unzftab[blockIndex - 1];

			for (blockIndex = 1; blockIndex <= 256; blockIndex++)
				cftab[blockIndex] += cftab[blockIndex - 1];

			for (blockIndex = 0; blockIndex <= last; blockIndex++)
			{
				char ch = ll8[blockIndex];
				tt[cftab[ch]] = blockIndex;
				cftab[ch]++;
			}
			cftab = null;

			tPos = tt[origPtr];
			count = 0;
			i2 = 0;
			// 256 is outside the byte range, so the first byte never counts as a repeat of chPrev.
			ch2 = 256;

			if (blockRandomised)
			{
				rNToGo = 0;
				rTPos = 0;
				SetupRandPartA();
			}
			else
			{
				SetupNoRandPartA();
			}
		}

		/// <summary>
		/// Emits the next block byte, flipping its low bit when the randomising countdown reaches
		/// 1; rNToGo reloads from IIH.d, whose index wraps at 512. When the block is exhausted, it
		/// checks the block and moves on to the next block header.
		/// </summary>
		private void SetupRandPartA()
		{
			if (i2 <= last)
			{
				chPrev = ch2;
				ch2 = ll8[tPos];
				tPos = tt[tPos];
				if (rNToGo == 0)
				{
					rNToGo = IIH.d[rTPos];
					rTPos++;
					if (rTPos == 512)
						rTPos = 0;
				}
				rNToGo--;
				ch2 ^= (int) ((rNToGo == 1) ? 1 : 0);
				i2++;

				currentChar = ch2;
				currentState = RAND_PART_B_STATE;
				cs.J(ch2);
			}
			else
			{
				complete();
				initialiseInternalState();
				setupBlock();
			}
		}

		/// <summary>
		/// Same as SetupRandPartA without the randomising countdown.
		/// </summary>
		private void SetupNoRandPartA()
		{
			if (i2 <= last)
			{
				chPrev = ch2;
				ch2 = ll8[tPos];
				tPos = tt[tPos];
				i2++;

				currentChar = ch2;
				currentState = NO_RAND_PART_B_STATE;
				cs.J(ch2);
			}
			else
			{
				complete();
				initialiseInternalState();
				setupBlock();
			}
		}

		/// <summary>
		/// Counts equal consecutive bytes; after the fourth, the next ll8 entry is a repeat count z
		/// rather than data. Example: "aaaa" followed by z = 2 yields six 'a' bytes.
		/// </summary>
		private void SetupRandPartB()
		{
			if (ch2 != chPrev)
			{
				currentState = RAND_PART_A_STATE;
				count = 1;
				SetupRandPartA();
			}
			else
			{
				count++;
				if (count >= 4)
				{
					z = ll8[tPos];
					tPos = tt[tPos];
					if (rNToGo == 0)
					{
						rNToGo = IIH.d[rTPos];
						rTPos++;
						if (rTPos == 512)
							rTPos = 0;
					}
					rNToGo--;
					z ^= (char) ((rNToGo == 1) ? 1 : 0);
					j2 = 0;
					currentState = RAND_PART_C_STATE;
					SetupRandPartC();
				}
				else
				{
					currentState = RAND_PART_A_STATE;
					SetupRandPartA();
				}
			}
		}

		/// <summary>
		/// Emits ch2 again until j2 reaches z, so z = 0 goes straight back to the A state. The i2++
		/// accounts for the block position that held z.
		/// </summary>
		private void SetupRandPartC()
		{
			if (this.j2 < z)
			{
				currentChar = ch2;
				cs.J(ch2);
				this.j2++;
			}
			else
			{
				currentState = RAND_PART_A_STATE;
				i2++;
				count = 0;
				SetupRandPartA();
			}
		}

		/// <summary>
		/// Same run counting as SetupRandPartB without randomisation.
		/// </summary>
		private void SetupNoRandPartB()
		{
			if (ch2 != chPrev)
			{
				currentState = NO_RAND_PART_A_STATE;
				count = 1;
				SetupNoRandPartA();
			}
			else
			{
				count++;
				if (count >= 4)
				{
					z = ll8[tPos];
					tPos = tt[tPos];
					currentState = NO_RAND_PART_C_STATE;
					j2 = 0;
					SetupNoRandPartC();
				}
				else
				{
					currentState = NO_RAND_PART_A_STATE;
					SetupNoRandPartA();
				}
			}
		}

		/// <summary>
		/// Same as SetupRandPartC without randomisation.
		/// </summary>
		private void SetupNoRandPartC()
		{
			if (this.j2 < z)
			{
				currentChar = ch2;
				cs.J(ch2);
				this.j2++;
			}
			else
			{
				currentState = NO_RAND_PART_A_STATE;
				i2++;
				count = 0;
				SetupNoRandPartA();
			}
		}

		/// <summary>
		/// A size of 0 would leave the buffers unallocated; initBlockSize only passes values 1..9.
		/// </summary>
		private void allocateBlockStructures(int blockSize100k)
		{
			this.blockSize100k = blockSize100k;

			if (blockSize100k == 0)
				return;

			int bufferSize = IIH.e * blockSize100k;

			this.ll8 = new char[bufferSize];
			this.tt = new int[bufferSize];
		}
	}
}
