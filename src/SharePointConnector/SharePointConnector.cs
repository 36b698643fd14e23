/*
 * Builds Deflate dynamic-Huffman blocks, and separately decrypts an AES-CBC data stream.
 * DeflateBlockWriter buffers up to 16384 literals and matches and tallies symbol frequencies as
 * they arrive. WriteBlock then turns those tallies into length-limited canonical codes through
 * HuffmanTable and HuffmanHeap, run-encodes the code lengths with RunLengthHuffmanTable, and
 * passes the header, tables, data and end-of-block symbol to a BitWriter. WriteBlock clears
 * neither Count nor the tables, so Reset has to run before the writer is filled again.
 * AesDecryptStream reads a key header and derives keys in its constructor, then decrypts the
 * source in 64 KiB chunks on demand.
 */
using System;
using System.IO;
using System.Security.Cryptography;
namespace SharePointConnector {
	/// <summary>
	/// Binary min-heap of HuffmanNode ordered by L, stored in Nodes[0..Count) with the children of
	/// index i at 2i+1 and 2i+2.
	/// </summary>
	internal sealed class HuffmanHeap {
		internal HuffmanNode[] Nodes;
		public int Count;
		/// <summary>
		/// Restores heap order below index by swapping with the smaller child and recursing. A
		/// child past Count reads as Sentinel, so it loses to any real node whose L is below
		/// 50000000.
		/// </summary>
		private void SiftDown(int index) {
			int left = ((((2 * (index)) + 1) < Count) ? Nodes[((2 * (index)) + 1)].L
			: Sentinel);
			int right = ((((2 * (index)) + 2) < Count) ? Nodes[((2 * (index)) + 2)].L
			: Sentinel);
			int smallest = index;
			if ((left < Nodes[index].L)) {
				smallest = ((2 * (index)) + 1);
			}
			if ((right < Nodes[smallest].L)) {
				smallest = ((2 * (index)) + 2);
			}
			if ((smallest != index)) {
				HuffmanNode temp = Nodes[index];
				Nodes[index] = Nodes[smallest];
				Nodes[smallest] = temp;
				SiftDown(smallest);
			}
		}
		/// <summary>
		/// Adds one leaf per symbol with nonzero frequency, holding the frequency and the symbol
		/// index, then heapifies bottom-up from the last parent. With fewer than two such leaves it
		/// throws code 132, which HuffmanTable treats as the single-symbol case.
		/// </summary>
		public HuffmanHeap(short[] frequencies, int capacity) {
			Nodes = new HuffmanNode[capacity];
			Count = 0;
			for (int symbol = 0; (symbol < frequencies.Length); symbol = (symbol + 1)) {
				if ((frequencies[symbol] != 0)) {
					Nodes[(Count++)] = new HuffmanNode(((int)(frequencies[symbol])), symbol);
				}
			}
			if ((Count < 2)) {
				throw new CodecException(132, "Trivial heap exception.");
			}
			for (int index = ((Count / 2) - 1); (index >= 0); index = (index - 1)) {
				SiftDown(index);
			}
		}
		public HuffmanNode ExtractMin() {
			if ((Count < 1)) {
				throw new CodecException(199, "extract attempted of empty heap");
			}
			HuffmanNode min = Nodes[0];
			Nodes[0] = Nodes[(Count - 1)];
			Count--;
			SiftDown(0);
			return min;
		}
		/// <summary>
		/// Sifts up by moving larger parents down into the hole; a node whose L ties its parent's
		/// stays below it.
		/// </summary>
		public void Insert(HuffmanNode node) {
			if ((Count == Nodes.Length)) {
				throw new CodecException(199, "heap too large");
			}
			Count++;
			int index = (Count - 1);
			while (((index > 0) 
			&& (Nodes[((index - 1) / 2)].L > node.L))) {
				Nodes[index] = Nodes[((index - 1) / 2)];
				index = ((index - 1) / 2);
			}
			Nodes[index] = node;
		}
		public static int Sentinel = 50000000;
	}
	/// <summary>
	/// Huffman state for one alphabet: callers add to Frequencies, BuildCodes fills CodeLengths and
	/// bit-reversed Codes, and WriteSymbol sends through the writer given to SetOutput, which must
	/// be set first.
	/// </summary>
	internal class HuffmanTable {
		public short[] Frequencies;
		public short[] Codes;
		public byte[] CodeLengths;
		BitWriter Output;
		public byte MaxBits = 15;
		public HuffmanTable(int symbolCount, int maxBits) {
			MaxBits = ((byte)(maxBits));
			Frequencies = new short[symbolCount];
			Codes = new short[symbolCount];
			CodeLengths = new byte[symbolCount];
			for (int index = 0; (index < symbolCount); index = (index + 1)) {
				Frequencies[index] = 0;
				Codes[index] = 0;
				CodeLengths[index] = 0;
			}
		}
		/// <summary>
		/// Builds the tree, lets the root's D fill CodeLengths, caps lengths at MaxBits in
		/// CountLengths, and assigns canonical codes. On 132 (fewer than two used symbols), the
		/// lone used symbol, or symbol 0 if none is used, gets length 1 and keeps code 0. Other
		/// codec errors are rethrown.
		/// </summary>
		public void BuildCodes() {
			try {
				BuildTree(Frequencies).D(CodeLengths, 0);
				short[] counts = CountLengths(CodeLengths);
				AssignCodes(CodeLengths, counts);
			}
			catch (CodecException ex) {
				if ((ex.D() == 132)) {
					AssignSingleCode();
				}
				else {
					throw ex;
				}
			}
		}
		public void SetOutput(BitWriter writer) {
			Output = writer;
		}
		public void WriteSymbol(int symbol) {
			Output.q(Codes[symbol], CodeLengths[symbol]);
		}
		/// <summary>
		/// Returns one past the last nonzero length, never less than 1. For example, lengths ending
		/// at symbol 265 give 266, which WriteBlock sends as HLIT 9.
		/// </summary>
		public int CountUsed() {
			int index = (CodeLengths.Length - 1);
			while (((CodeLengths[index] == 0) 
			&& (index > 0))) {
				index = (index - 1);
			}
			return (index + 1);
		}
		/// <summary>
		/// Merges the two lowest nodes until one remains. The heap never outgrows its starting
		/// count, because each pass removes two nodes and adds one.
		/// </summary>
		private HuffmanNode BuildTree(short[] frequencies) {
			HuffmanHeap heap = new HuffmanHeap(frequencies, frequencies.Length);
			while ((heap.Count > 1)) {
				HuffmanNode first = heap.ExtractMin();
				HuffmanNode second = heap.ExtractMin();
				heap.Insert(new HuffmanNode(first, second));
			}
			return heap.ExtractMin();
		}
		/// <summary>
		/// Runs after every overlong length has been set to MaxBits; overflow is the excess from
		/// CountOverflow. Each step moves one code from the deepest nonempty length below MaxBits
		/// one level deeper and subtracts 2^(MaxBits - bits). For example, with MaxBits 15, moving
		/// a code from 14 to 15 subtracts 2.
		/// </summary>
		private void LimitLengths(byte[] lengths, short[] counts, int overflow) {
			int bits = MaxBits;
			while (true) {
				if ((counts[(bits = (bits - 1))] != 0)) {
					do {
						counts[bits]--;
						counts[(bits + 1)]++;
						overflow -= 1 << (int)(MaxBits - bits);
						bits++;
					}
					while (((overflow > 0) 
					&& (bits < MaxBits)));
					if ((overflow <= 0)) {
						break;
					}
				}
			}
			// A negative remainder moves |overflow| / 2 codes from MaxBits back to MaxBits - 1.
			if ((overflow < 0)) {
				counts[MaxBits] += ((short)((overflow / 2)));
				counts[(MaxBits - 1)] -= ((short)((overflow / 2)));
			}
			// Lengths are then handed out again: a fresh heap yields symbols from least to most
			// frequent, and these take the longest lengths first.
			try {
				HuffmanHeap heap = new HuffmanHeap(Frequencies, Frequencies.Length);
				for (int length = MaxBits; (length >= 1); length = (length - 1)) {
					for (int n = 0; (n < counts[length]); n = (n + 1)) {
						lengths[heap.ExtractMin().E] = ((byte)(length));
					}
				}
			}
			catch (CodecException ex) {
				// Reported as 199 so that BuildCodes does not mistake it for the single-symbol
				// case.
				if ((ex.D() == 132)) {
					throw new CodecException(199, "Unexpected trivial heap.");
				}
				else {
					throw ex;
				}
			}
		}
		/// <summary>
		/// Walks the lengths above MaxBits from deepest to shallowest, halving a carry at each
		/// level and adding that level's count plus the carry to the total; an odd carry throws.
		/// For example, MaxBits 15 with two symbols at length 17: level 17 adds 2 and carries 2,
		/// level 16 halves the carry to 1 and adds it, giving 3.
		/// </summary>
		private int CountOverflow(byte[] overflowCounts) {
			int total = 0;
			int carry = 0;
			for (int bits = ((MaxBits + 100) - 1); (bits >= (MaxBits + 1)); bits--) {
				if (((carry % 2) != 0)) {
					throw new CodecException(199, "Uneven overflow.");
				}
				carry = (carry / 2);
				total = (total + (overflowCounts[bits] + carry));
				carry = (carry + overflowCounts[bits]);
			}
			return total;
		}
		/// <summary>
		/// Counts symbols per length, with counts[0] holding unused ones. Lengths over MaxBits are
		/// tallied in overflowCounts and rewritten in place to MaxBits; LimitLengths then rewrites
		/// lengths again.
		/// </summary>
		private short[] CountLengths(byte[] lengths) {
			byte[] overflowCounts = new byte[(MaxBits + 100)];
			bool overflowed;
			short[] counts;
			for (int index = 0; (index < (MaxBits + 100)); index = (index + 1)) {
				overflowCounts[index] = 0;
			}
			overflowed = false;
			counts = new short[(MaxBits + 1)];
			for (int bits = 0; (bits <= MaxBits); bits = (bits + 1)) {
				counts[bits] = 0;
			}
			for (int symbol = 0; (symbol < lengths.Length); symbol = (symbol + 1)) {
				if ((lengths[symbol] > MaxBits)) {
					overflowCounts[lengths[symbol]]++;
					lengths[symbol] = MaxBits;
					overflowed = true;
				}
				counts[lengths[symbol]]++;
			}
			if (overflowed) {
				LimitLengths(lengths, counts, CountOverflow(overflowCounts));
			}
			return counts;
		}
		/// <summary>
		/// Each length's first code is the running total of shorter codes, left-aligned in 16 bits
		/// so that all lengths share one scale. A complete code sums to exactly 65536. For example,
		/// lengths 1, 2, 2 give 0x0000, 0x8000 and 0xC000, that is codes 0, 10 and 11.
		/// </summary>
		private void AssignCodes(byte[] lengths, short[] counts) {
			int code = 0;
			int[] nextCode;
			counts[0] = 0;
			nextCode = new int[(MaxBits + 1)];
			for (int bits = 1; (bits <= MaxBits); bits = (bits + 1)) {
				nextCode[bits] = code;
				code = (code + (counts[bits] << (16 - bits)));
			}
			if ((code != 65536)) {
				throw new CodecException(199, "Codes do not add up");
			}
			for (int symbol = 0; (symbol < lengths.Length); symbol = (symbol + 1)) {
				if ((lengths[symbol] != 0)) {
					// Bit-reversal puts a code's first bit in bit 0. For example, 0x8000 (code 10)
					// becomes 0x0001, which reads 1 then 0 from bit 0 upward.
					Codes[symbol] = ReverseBits(((int)(nextCode[lengths[symbol]])));
					nextCode[lengths[symbol]] = (nextCode[lengths[symbol]] + (1 << (16 - lengths[symbol])));
				}
			}
		}
		private void AssignSingleCode() {
			int symbol = 0;
			while (((symbol < Frequencies.Length) 
			&& (Frequencies[symbol] == 0))) {
				symbol = (symbol + 1);
			}
			if ((symbol != Frequencies.Length)) {
				CodeLengths[symbol] = 1;
			}
			else {
				CodeLengths[0] = 1;
			}
		}
		/// <summary>
		/// Builds the 4-bit reversal table from 0, 8, 4, 12: setting input bit 2, bit 3 or both
		/// adds 2, 1 or 3 to the reversed value. For example, index 5 gives 8 + 2 = 10.
		/// </summary>
		static HuffmanTable() {
			ReversedNibbles = new byte[16];
			ReversedNibbles[0] = 0;
			ReversedNibbles[1] = 8;
			ReversedNibbles[2] = 4;
			ReversedNibbles[3] = 12;
			for (int index = 0; (index < 4); index = (index + 1)) {
				ReversedNibbles[(4 + index)] = ((byte)((((ReversedNibbles[index] + 2) & 15))));
				ReversedNibbles[(8 + index)] = ((byte)((((ReversedNibbles[index] + 1) & 15))));
				ReversedNibbles[(12 + index)] = ((byte)((((ReversedNibbles[index] + 3) & 15))));
			}
		}
		private static byte[] ReversedNibbles;
		/// <summary>
		/// Reverses each nibble and swaps the nibble positions. value must be below 65536, because
		/// the top nibble index is not masked.
		/// </summary>
		public static short ReverseBits(int value) {
			return ((short)(((((ReversedNibbles[(value & 15)] << 12) 
			| (ReversedNibbles[((value >> 4) & 15)] << 8)) 
			| (ReversedNibbles[((value >> 8) & 15)] << 4)) 
			| (ReversedNibbles[(value >> 12)] & 15))));
		}
	}
	/// <summary>
	/// Adds the run-length form of CodeLengths, written in the 19-symbol code-length alphabet, with
	/// per-symbol extra bits.
	/// </summary>
	internal sealed class RunLengthHuffmanTable : HuffmanTable {
		public RunLengthHuffmanTable(int symbolCount, int maxBits) : 
				base(symbolCount, maxBits) {
			SymbolCount = 0;
		}
		/// <summary>
		/// Counts the entries from start that equal value, stopping at the array end, at a mismatch
		/// or at limit.
		/// </summary>
		private int CountRun(int value, int start, int limit) {
			int run = 0;
			while (((((start < CodeLengths.Length) 
			&& (run < limit)) 
			&& (CodeLengths[start++] == value)))) {
				run++;
			}
			return run;
		}
		/// <summary>
		/// Must run after BuildCodes. Zero runs become 18 (11 to 138 zeros, 7 extra bits of run -
		/// 11), 17 (3 to 10 zeros, 3 bits of run - 3) or single 0s. A nonzero length is sent once
		/// and, if 3 to 6 copies follow, is followed by 16 with 2 bits of copies - 3.
		/// </summary>
		public void EncodeRuns() {
			int position = 0;
			Symbols = new byte[CodeLengths.Length];
			ExtraBits = new int[CodeLengths.Length];
			ExtraBitLengths = new int[CodeLengths.Length];
			while ((position < CodeLengths.Length)) {
				if ((CodeLengths[position] == 0)) {
					int zeroRun = (1 + CountRun(0, (position + 1), 137));
					// A zero run that reaches the end is dropped, because CountUsed already cuts
					// the sent table at the last nonzero length; only a table with nothing emitted
					// yet gets a single 0.
					if (((position + zeroRun) == CodeLengths.Length)) {
						if ((SymbolCount == 0)) {
							Symbols[(SymbolCount++)] = 0;
						}
						return;
					}
					if ((zeroRun >= 11)) {
						ExtraBitLengths[SymbolCount] = 7;
						ExtraBits[SymbolCount] = (zeroRun - 11);
						Symbols[(SymbolCount++)] = 18;
						position = (position + zeroRun);
					}
					else {
						if ((zeroRun >= 3)) {
							ExtraBitLengths[SymbolCount] = 3;
							ExtraBits[SymbolCount] = (zeroRun - 3);
							Symbols[(SymbolCount++)] = 17;
							position = (position + zeroRun);
						}
						else {
							Symbols[(SymbolCount++)] = 0;
							position = (position + 1);
						}
					}
				}
				else {
					// For example, five 8s give run 5: the code emits 8, then 16 with extra 1
					// (four copies), and position moves past all five.
					int run = (1 + CountRun(CodeLengths[position], (position + 1), 6));
					Symbols[(SymbolCount++)] = CodeLengths[position];
					position = (position + 1);
					if ((run >= 4)) {
						// Stored at the index the 16 will take, because SymbolCount has already
						// advanced past the length.
						ExtraBits[SymbolCount] = ((byte)((run - 4)));
						ExtraBitLengths[SymbolCount] = 2;
						Symbols[(SymbolCount++)] = 16;
						position = (position + (run - 1));
					}
				}
			}
		}
		/// <summary>
		/// Writes each run symbol with codeLengthTable, whose codes must already be built, and
		/// after 16, 17 or 18 passes its extra value and width to q.
		/// </summary>
		public void WriteTo(BitWriter writer, HuffmanTable codeLengthTable) {
			codeLengthTable.SetOutput(writer);
			for (int index = 0; (index < SymbolCount); index = (index + 1)) {
				codeLengthTable.WriteSymbol(Symbols[index]);
				if ((Symbols[index] > 15)) {
					writer.q(ExtraBits[index], ExtraBitLengths[index]);
				}
			}
		}
		/// <summary>
		/// Adds the run symbols into table.Frequencies, so one code-length table serves both
		/// alphabets.
		/// </summary>
		public void CountFrequencies(HuffmanTable table) {
			for (int index = 0; (index < SymbolCount); index = (index + 1)) {
				table.Frequencies[Symbols[index]]++;
			}
		}
		internal byte[] Symbols;
		internal int[] ExtraBits;
		internal int[] ExtraBitLengths;
		internal int SymbolCount;
	}
	internal sealed class DeflateBlockWriter {
		public DeflateBlockWriter() {
			// The fixed Deflate order for the 3-bit code-length-code lengths; rarely used entries
			// come last, so HCLEN can cut them off.
			CodeLengthOrder[0] = 16;
			CodeLengthOrder[1] = 17;
			CodeLengthOrder[2] = 18;
			CodeLengthOrder[3] = 0;
			CodeLengthOrder[4] = 8;
			CodeLengthOrder[5] = 7;
			CodeLengthOrder[6] = 9;
			CodeLengthOrder[7] = 6;
			CodeLengthOrder[8] = 10;
			CodeLengthOrder[9] = 5;
			CodeLengthOrder[10] = 11;
			CodeLengthOrder[11] = 4;
			CodeLengthOrder[12] = 12;
			CodeLengthOrder[13] = 3;
			CodeLengthOrder[14] = 13;
			CodeLengthOrder[15] = 2;
			CodeLengthOrder[16] = 14;
			CodeLengthOrder[17] = 1;
			CodeLengthOrder[18] = 15;
			LiteralLengthTable = new RunLengthHuffmanTable(286, 15);
			DistanceTable = new RunLengthHuffmanTable(30, 15);
			CodeLengthTable = new HuffmanTable(19, 7);
			// For each entry, Bytes holds a literal or a match length - 3, and Distances holds the
			// match distance, with 0 marking a literal.
			Bytes = new byte[16384];
			Distances = new short[16384];
			Count = 0;
		}
		public void Reset() {
			LiteralLengthTable = new RunLengthHuffmanTable(286, 15);
			DistanceTable = new RunLengthHuffmanTable(30, 15);
			CodeLengthTable = new HuffmanTable(19, 7);
			for (int index = 0; (index < 16384); index = (index + 1)) {
				Bytes[index] = 0;
				Distances[index] = 0;
			}
			Count = 0;
		}
		/// <summary>
		/// Takes match length - 3 (0 to 255); each halving while the value is 8 or more moves up
		/// one group of four codes. For example, 10 (match 13) halves once to 5 and gives 261 + 5 =
		/// 266, while 255 maps straight to 285.
		/// </summary>
		private int GetLengthCode(int length) {
			if ((length == 255)) {
				return 285;
			}
			int code = 257;
			while ((length >= 8)) {
				code = (code + 4);
				length = (length >> 1);
			}
			return (code + length);
		}
		/// <summary>
		/// Works on distance - 1, shifting by 8, 4, 2 and 1 bits while adding 16, 8, 4 and 2 to the
		/// code. For example, distance 100: 99 adds 8 and leaves 6, then adds 2 and leaves 3,
		/// giving 13.
		/// </summary>
		private int GetDistanceCode(int distance) {
			distance--;
			int code = 0;
			if ((distance > 511)) {
				code = (code + 16);
				distance = (distance >> 8);
			}
			if ((distance > 31)) {
				code = (code + 8);
				distance = (distance >> 4);
			}
			if ((distance > 7)) {
				code = (code + 4);
				distance = (distance >> 2);
			}
			if ((distance > 3)) {
				code = (code + 2);
				distance = (distance >> 1);
			}
			return (code + distance);
		}
		/// <summary>
		/// Returns true once 16384 entries are stored; the caller then writes the block and calls
		/// Reset before adding more.
		/// </summary>
		public bool AddLiteral(int literal) {
			Bytes[Count] = ((byte)(literal));
			Distances[Count] = 0;
			Count = (Count + 1);
			LiteralLengthTable.Frequencies[literal]++;
			return (Count == 16384);
		}
		/// <summary>
		/// Frequencies are tallied here, so WriteBlock builds codes without rescanning the buffer.
		/// </summary>
		public bool AddMatch(int length, int distance) {
			Bytes[Count] = ((byte)((length - 3)));
			Distances[Count] = ((short)(distance));
			Count = (Count + 1);
			LiteralLengthTable.Frequencies[GetLengthCode((length - 3))]++;
			DistanceTable.Frequencies[GetDistanceCode(distance)]++;
			return (Count == 16384);
		}
		/// <summary>
		/// The order of steps matters: 256 is counted before codes are built, both main tables are
		/// built before run-encoding, and run symbols are counted before the code-length table is
		/// built.
		/// </summary>
		public void WriteBlock(BitWriter writer, bool isFinal) {
			LiteralLengthTable.Frequencies[256]++;
			LiteralLengthTable.BuildCodes();
			DistanceTable.BuildCodes();
			LiteralLengthTable.EncodeRuns();
			DistanceTable.EncodeRuns();
			LiteralLengthTable.CountFrequencies(CodeLengthTable);
			DistanceTable.CountFrequencies(CodeLengthTable);
			CodeLengthTable.BuildCodes();
			// Finds the last position in CodeLengthOrder with a nonzero length, keeping at least
			// 4; once that position is set, the loop condition ends the scan.
			int codeLengthCount = 4;
			for (int order = 18; (order > codeLengthCount); order = (order - 1)) {
				if ((CodeLengthTable.CodeLengths[CodeLengthOrder[order]] != 0)) {
					codeLengthCount = (order + 1);
				}
			}
			// Fields in Deflate order: final flag, type 2, HLIT, HDIST and HCLEN offsets, then
			// 3-bit lengths in CodeLengthOrder.
			writer.q((isFinal ? 1 : 0), 1);
			writer.q(2, 2);
			writer.q((LiteralLengthTable.CountUsed() - 257), 5);
			writer.q((DistanceTable.CountUsed() - 1), 5);
			writer.q((codeLengthCount - 4), 4);
			for (int order = 0; (order < codeLengthCount); order = (order + 1)) {
				writer.q(CodeLengthTable.CodeLengths[CodeLengthOrder[order]], 3);
			}
			LiteralLengthTable.WriteTo(writer, CodeLengthTable);
			DistanceTable.WriteTo(writer, CodeLengthTable);
			LiteralLengthTable.SetOutput(writer);
			DistanceTable.SetOutput(writer);
			for (int index = 0; (index < Count); index = (index + 1)) {
				if ((Distances[index] == 0)) {
					LiteralLengthTable.WriteSymbol((Bytes[index] & 255));
				}
				else {
					int length = (Bytes[index] & 255);
					// Distances up to 32768 are stored in the short as negative numbers, and the
					// mask restores their unsigned value.
					int distance = (Distances[index] & 65535);
					int lengthCode = GetLengthCode(length);
					int distanceCode = GetDistanceCode(distance);
					LiteralLengthTable.WriteSymbol(lengthCode);
					// Codes 261 to 284 carry (code - 261) / 4 extra bits of length - 3. For
					// example, code 266 gets 1 bit: 10 & 1 = 0.
					if (((lengthCode >= 261) 
					&& (lengthCode <= 284))) {
						int lengthExtraBits = ((lengthCode - 261) / 4);
						writer.q((length & ((1 << lengthExtraBits) - 1)), lengthExtraBits);
					}
					DistanceTable.WriteSymbol(distanceCode);
					// From code 4 on, code c carries (c - 2) / 2 bits of distance - 1. For
					// example, code 13 carries 5 bits of 99 & 31 = 3.
					if ((distanceCode >= 4)) {
						int distanceExtraBits = ((distanceCode - 2) / 2);
						writer.q(((distance - 1) & ((1 << distanceExtraBits) - 1)), distanceExtraBits);
					}
				}
			}
			LiteralLengthTable.WriteSymbol(256);
		}
		internal byte[] CodeLengthOrder = new byte[19];
		internal RunLengthHuffmanTable LiteralLengthTable;
		internal RunLengthHuffmanTable DistanceTable;
		internal HuffmanTable CodeLengthTable;
		internal byte[] Bytes;
		internal short[] Distances;
		internal int Count;
	}
	/// <summary>
	/// remaining starts at length; the IV size and header size are then subtracted, which leaves
	/// the count FillBuffer uses to spot the last chunk.
	/// </summary>
	internal sealed class AesDecryptStream : ByteSource {
		public AesDecryptStream(ByteSource source, byte[] password, long length, long crc, long uncompressedSize) {
			try {
				this.source = source;
				remaining = length;
				int ivSize = ReadUInt16();
				byte[] iv = null;
				// An IV size of 0 builds the IV from crc (4 bytes) and uncompressedSize (8 bytes),
				// little-endian. Only these 12 bytes are hashed later; the cipher gets all 16
				// bytes, the last 4 being zero.
				if ((ivSize == 0)) {
					ivSize = 12;
					iv = new byte[16];
					iv[0] = ((byte)((crc & 255)));
					iv[1] = ((byte)(((crc >> 8) & 255)));
					iv[2] = ((byte)(((crc >> 16) & 255)));
					iv[3] = ((byte)(((crc >> 24) & 255)));
					iv[4] = ((byte)((uncompressedSize & 255)));
					iv[5] = ((byte)(((uncompressedSize >> 8) & 255)));
					iv[6] = ((byte)(((uncompressedSize >> 16) & 255)));
					iv[7] = ((byte)(((uncompressedSize >> 24) & 255)));
					iv[8] = ((byte)(((uncompressedSize >> 32) & 255)));
					iv[9] = ((byte)(((uncompressedSize >> 40) & 255)));
					iv[10] = ((byte)(((uncompressedSize >> 48) & 255)));
					iv[11] = ((byte)(((uncompressedSize >> 56) & 255)));
				}
				else {
					iv = new byte[ivSize];
					source.Read(iv, 0, iv.Length);
					remaining = (remaining - ivSize);
				}
				int headerSize = this.ReadUInt32();
				// 6 covers the 2-byte IV-size field and the 4-byte header-size field.
				remaining = (remaining - (6 + headerSize));
				ReadUInt16();
				ReadUInt16();
				// Key size in bits; for example, 256 cuts each 40-byte derived key to 32 bytes.
				int bitLength = ReadUInt16();
				// Only headers with bit 0 of this field set are handled; any other value throws
				// 702.
				if (((ReadUInt16() & 1) 
				!= 1)) {
					throw new CodecException(702, "Not implemented.");
				}
				byte[] encryptedRandomData = new byte[ReadUInt16()];
				source.Read(encryptedRandomData, 0, encryptedRandomData.Length);
				byte[] reserved = new byte[4];
				source.Read(reserved, 0, reserved.Length);
				byte[] verificationData = new byte[ReadUInt16()];
				source.Read(verificationData, 0, verificationData.Length);
				algorithm = CryptoFactory.h("aes");
				CryptoFactory.f(algorithm, System.Security.Cryptography.CipherMode.CBC);
				// A SHA-1 of the password, run through DeriveKey, gives the master key, which
				// decrypts the random data. A second SHA-1 over the IV and all but the last 16
				// bytes of that data gives the file key, and the decryptor built from the file key
				// is the one kept for the data.
				HashAlgorithm hash = CryptoFactory.a("SHA1");
				hash.Initialize();
				hash.TransformFinalBlock(password, 0, password.Length);
				byte[] digest = hash.Hash;
				byte[] masterKey = ByteArrayHelper.K(DeriveKey(digest), 0, (bitLength / 8));
				decryptor = algorithm.CreateDecryptor(masterKey, iv);
				byte[] randomData = decryptor.TransformFinalBlock(encryptedRandomData, 0, encryptedRandomData.Length);
				hash.Initialize();
				hash.TransformBlock(iv, 0, ivSize, iv, 0);
				hash.TransformFinalBlock(randomData, 0, (randomData.Length - 16));
				digest = hash.Hash;
				byte[] fileKey = ByteArrayHelper.K(DeriveKey(digest), 0, (bitLength / 8));
				decryptor = algorithm.CreateDecryptor(fileKey, iv);
				algorithm.CreateDecryptor(fileKey, iv).TransformBlock(verificationData, 0, verificationData.Length, verificationData, 0);
			}
			catch (System.Exception) {
				throw new CodecException(199, "Error creating keys.");
			}
		}
		/// <summary>
		/// Expands a digest to twice its length: 64-byte blocks of 54s and of 92s each get the
		/// digest XORed into their start and are hashed with SHA-1, and the two hashes are joined
		/// inner first.
		/// </summary>
		byte[] DeriveKey(byte[] digest) {
			byte[] key = new byte[(digest.Length * 2)];
			try {
				byte[] pad = new byte[64];
				for (int i = 0; (i < pad.Length); i = (i + 1)) {
					pad[i] = 54;
					if ((i < digest.Length)) {
						pad[i] = ((byte)((((int)(pad[i])) 
						^ digest[i])));
					}
				}
				HashAlgorithm sha = CryptoFactory.a("SHA1");
				byte[] innerHash = sha.ComputeHash(pad);
				ArrayCopier.D(innerHash, 0, key, 0, innerHash.Length);
				pad = new byte[64];
				for (int j = 0; (j < pad.Length); j = (j + 1)) {
					pad[j] = 92;
					if ((j < digest.Length)) {
						pad[j] = ((byte)((((int)(pad[j])) 
						^ digest[j])));
					}
				}
				byte[] outerHash = sha.ComputeHash(pad);
				ArrayCopier.D(outerHash, 0, key, innerHash.Length, outerHash.Length);
			}
			catch (System.Exception) {
				throw new CodecException(199, "Error creating keys.");
			}
			return key;
		}
		private int ReadUInt16() {
			return ReadLittleEndian(2);
		}
		private int ReadUInt32() {
			return ReadLittleEndian(4);
		}
		/// <summary>
		/// Joins bytes with the first one lowest, so 0x34, 0x12 gives 0x1234. A 4-byte value with
		/// its top bit set comes back negative.
		/// </summary>
		private int ReadLittleEndian(int byteCount) {
			byte[] bytes = new byte[byteCount];
			for (int index = 0; (index < byteCount); index = (index + 1)) {
				int value = source.ReadByte();
				if ((value == -1)) {
					throw new IOException("Could not read from underlying input stream.");
				}
				bytes[index] = ((byte)(value));
			}
			return ToInt(bytes, 0, byteCount);
		}
		private int ToInt(byte[] bytes, int offset, int count) {
			int result = 0;
			for (int index = (count - 1); (index >= 0); index = (index - 1)) {
				result = ((result << 8) 
				+ (bytes[(offset + index)] & 255));
			}
			return result;
		}
		/// <summary>
		/// Fills up to count bytes one ReadByte at a time and returns how many were stored.
		/// </summary>
		public override int Read(byte[] buffer, int offset, int count) {
			int read = 0;
			for (; (read < count); read++) {
				int value = ReadByte();
				if ((value == -1)) {
					break;
				}
				buffer[(offset + read)] = ((byte)(value));
			}
			return read;
		}
		/// <summary>
		/// Serves bytes from decrypted[position..available) and refills when they run out,
		/// returning -1 when FillBuffer fails.
		/// </summary>
		public override int ReadByte() {
			if ((position >= available)) {
				position = 0;
				if ((FillBuffer() == false)) {
					return -1;
				}
			}
			return (decrypted[(position++)] & 255);
		}
		/// <summary>
		/// When totalRead reaches remaining, the chunk is treated as the last one and goes through
		/// TransformFinalBlock. Otherwise TransformBlock writes into a buffer one 16-byte AES block
		/// larger than the read, and available takes whatever count the transform reports.
		/// </summary>
		private bool FillBuffer() {
			byte[] encrypted = new byte[65536];
			int count = source.Read(encrypted, 0, encrypted.Length);
			if ((count < 0)) {
				return false;
			}
			totalRead = (totalRead + count);
			if ((totalRead == remaining)) {
				try {
					decrypted = decryptor.TransformFinalBlock(encrypted, 0, count);
				}
				catch (System.Exception) {
					throw new CodecException(199, "Error decrypting data.");
				}
				available = decrypted.Length;
			}
			else {
				decrypted = new byte[65552];
				try {
					available = decryptor.TransformBlock(encrypted, 0, count, decrypted, 0);
				}
				catch (System.Exception) {
					throw new CodecException(199, "Error decrypting data.");
				}
			}
			return true;
		}
		ByteSource source;
		SymmetricAlgorithm algorithm;
		ICryptoTransform decryptor;
		long remaining;
		int available;
		int position;
		int totalRead;
		byte[] decrypted;
	}
}
