/*
 * Parses a binary replication log file in order. Open makes the first read into an 8 MiB buffer,
 * and each ReadEvent call decodes the next event through a small state machine: magic bytes, first
 * header, later headers, then the body. ReadEvent returns null once finished. Every read moves one
 * cursor, kept both as bufferPosition inside the buffer and as position, the absolute file offset,
 * and FillBuffer is called when too few unread bytes remain. Format description and table map
 * events are remembered, because table ids are sized from the former and rows events decode their
 * columns through the latter. With SetSkipRowData(true), a rows event returns right after its
 * table id.
 */
using SharePointConnector;
using System;
using System.Globalization;
using System.IO;

namespace SharePointConnector
{
	internal class BinlogReader
	{
		/// <summary>
		/// Byte source created in Open and passed to jkk by CloseStream.
		/// </summary>
		private FileByteSource stream;

		/// <summary>
		/// Set once a read returns fewer bytes than requested; after that FillBuffer throws instead
		/// of reading.
		/// </summary>
		private bool endOfFile;

		/// <summary>
		/// Count of valid bytes in buffer, counted from index 0.
		/// </summary>
		private int bufferLength;

		/// <summary>
		/// Index of the next unread byte in buffer; FillBuffer resets it to 0.
		/// </summary>
		private int bufferPosition;

		/// <summary>
		/// Absolute file offset of the cursor. It advances with bufferPosition but is never reset
		/// by refills, so it is the value compared with nextPosition and startPosition.
		/// </summary>
		private int position;

		/// <summary>
		/// Offset given to Open; after the format description event the cursor jumps forward to it
		/// when it is greater than 4.
		/// </summary>
		private int startPosition;

		/// <summary>
		/// ReadEvent state: 0 start, 1 expect magic bytes, 2 first event header, 3 later event
		/// header, 4 event body, -1 finished.
		/// </summary>
		private int state;

		/// <summary>
		/// Header fields of the current event, overwritten by each header read in states 2 and 3.
		/// </summary>
		private int timestamp;

		private int eventType;

		private int serverId;

		private int eventSize;

		/// <summary>
		/// Last format description event read; GetPostHeaderLength returns -1 while it is null.
		/// </summary>
		private FormatDescriptionEvent formatDescription;

		/// <summary>
		/// Rows event being built, kept here so ParseRowsData can run after ReadEvent has returned
		/// it.
		/// </summary>
		private RowsEvent currentRowsEvent;

		private bool skipRowData;

		/// <summary>
		/// ReadEvent state 1 compares the first four file bytes with these and throws on any
		/// mismatch.
		/// </summary>
		private static byte[] MagicHeader = new byte[] { 254, 98, 105, 110 };

		/// <summary>
		/// Set by the first event header to 1, 3 or 4, and replaced by a StartV3Event's own
		/// version; headers carry the end-offset and flags fields only above 1.
		/// </summary>
		private int binlogVersion = 1;

		/// <summary>
		/// Chooses between the two encodings of column types 17, 18 and 19.
		/// ReadFormatDescriptionEvent sets it from the server version; without a dot after the
		/// first character it keeps its previous value, true by default.
		/// </summary>
		internal bool hasFractionalTime = true;

		/// <summary>
		/// Absolute file offset where the current event ends; GetRemainingEventBytes and
		/// SkipToEventEnd measure from position to it.
		/// </summary>
		private int nextPosition;

		private int eventFlags;

		/// <summary>
		/// Table map events keyed by table id; ParseRowsData and GetTableMap use the same id.
		/// </summary>
		private ValueMap<long, TableMapEvent> tableMaps = new ValueMap<long, TableMapEvent>();

		/// <summary>
		/// 8 MiB working buffer. EnsureAvailable rejects any single request larger than this, so
		/// each value and each skipped event remainder must fit in it.
		/// </summary>
		private byte[] buffer = new byte[8388608];

		/// <summary>
		/// The offset is only stored here; ReadEvent moves to it after the format description
		/// event. A first read shorter than the buffer marks end of file at once, so no refill is
		/// tried later, and a read of 0 bytes throws.
		/// </summary>
		public void Open(string path, int offset)
		{
			ConfigFile file = new ConfigFile(path);
			if (!file.o() || !file.gf())
			{
				throw new Exception("File not found, path: " + path);
			}
			this.stream = new FileByteSource(file);
			int readCount = this.stream.D(this.buffer, 0, this.buffer.Length);
			if (readCount < this.buffer.Length)
			{
				this.endOfFile = true;
			}
			if (readCount > 0)
			{
				this.bufferLength = readCount;
			}
			else
			{
				throw new Exception("This file is empty, path: " + path);
			}
			this.position = 0;
			this.startPosition = offset;
		}

		/// <summary>
		/// Refills early when fewer than 8192 bytes lie between bufferPosition and the end of the
		/// array, measured against buffer.Length rather than bufferLength. Does nothing once end of
		/// file was seen; ReadEvent calls it after each event and after the start-offset skip.
		/// </summary>
		private void EnsureBufferSpace()
		{
			if (this.endOfFile)
			{
				return;
			}
			if (this.buffer.Length - this.bufferPosition < 8192)
			{
				this.FillBuffer();
			}
		}

		/// <summary>
		/// The unread remainder from bufferPosition is handed to ArrayUtil.p with destination index
		/// 0, and bufferPosition becomes 0. Then stream.D is called with destination index
		/// remaining and count freeSpace. position is left alone because the cursor's file offset
		/// does not change. Example: 608 unread bytes leave 8388000 slots to fill.
		/// </summary>
		private void FillBuffer()
		{
			if (this.endOfFile)
			{
				throw new IOException("Unexpected EOF while parsing");
			}
			int remaining = this.bufferLength - this.bufferPosition;
			ArrayUtil.p(this.buffer, this.bufferPosition, this.buffer, 0, remaining);
			this.bufferLength = remaining;
			this.bufferPosition = 0;
			int freeSpace = this.buffer.Length - remaining;
			int readCount = this.stream.D(this.buffer, remaining, freeSpace);
			// A short read counts as end of file, so the next FillBuffer call throws IOException.
			if (readCount < freeSpace)
			{
				this.endOfFile = true;
			}
			if (readCount > 0)
			{
				this.bufferLength += readCount;
			}
		}

		/// <summary>
		/// When true, ReadRowsEvent stops after the table id. The caller must then call
		/// ParseRowsData or FinishEvent before the next ReadEvent, since the next header is read
		/// from the current position.
		/// </summary>
		public void SetSkipRowData(bool skip)
		{
			this.skipRowData = skip;
		}

		/// <summary>
		/// File offset where the event whose header was read last ends.
		/// </summary>
		public int GetEndPosition()
		{
			return this.nextPosition;
		}

		public TableMapEvent GetTableMap(long tableId)
		{
			return this.tableMaps.D(tableId);
		}

		/// <summary>
		/// stream stays null when Open threw before creating it.
		/// </summary>
		public void CloseStream()
		{
			if (this.stream != null)
			{
				this.stream.jkk();
			}
		}

		/// <summary>
		/// Ensures count unread bytes at bufferPosition, refilling at most once. A count above the
		/// buffer capacity throws at once, and a refill that still leaves too few bytes throws a
		/// ParseException giving both sizes. If end of file was already seen, FillBuffer's
		/// IOException surfaces instead.
		/// </summary>
		private void EnsureAvailable(int count)
		{
			int available = this.bufferLength - this.bufferPosition;
			if (available >= count)
			{
				return;
			}
			if (this.buffer.Length < count)
			{
				throw new ParseException((string)null, "Insufficient incoming buffer to read.");
			}
			this.FillBuffer();
			available = this.bufferLength - this.bufferPosition;
			if (available < count)
			{
				throw new ParseException((string)null, string.Concat(new object[]
				{
					"Unread file size is ",
					available,
					", but required size is ",
					count
				}));
			}
		}

		private void SkipByte()
		{
			this.Skip(1);
		}

		/// <summary>
		/// Four bytes, little-endian. The finally block moves both cursors past them even if the
		/// decode throws, as every fixed-size reader here does.
		/// </summary>
		private int ReadInt32()
		{
			this.EnsureAvailable(4);
			int result;
			try
			{
				result = BinaryReaderBase.GetUInt32LE(this.buffer, this.bufferPosition);
			}
			finally
			{
				this.bufferPosition += 4;
				this.position += 4;
			}
			return result;
		}

		private int ReadByte()
		{
			this.EnsureAvailable(1);
			int result;
			try
			{
				result = BinaryReaderBase.GetByte(this.buffer, this.bufferPosition);
			}
			finally
			{
				this.bufferPosition++;
				this.position++;
			}
			return result;
		}

		private int ReadUInt16()
		{
			this.EnsureAvailable(2);
			int result;
			try
			{
				result = BinaryReaderBase.GetUInt16LE(this.buffer, this.bufferPosition);
			}
			finally
			{
				this.bufferPosition += 2;
				this.position += 2;
			}
			return result;
		}

		private int ReadUInt24()
		{
			this.EnsureAvailable(3);
			int result;
			try
			{
				// Little-endian: bytes 01 02 03 give 0x030201 = 197121.
				result = ((int)this.buffer[this.bufferPosition + 2] << 16 | (int)this.buffer[this.bufferPosition + 1] << 8 | (int)this.buffer[this.bufferPosition]);
			}
			finally
			{
				this.bufferPosition += 3;
				this.position += 3;
			}
			return result;
		}

		/// <summary>
		/// Byte i is shifted left by 8*i, so count 2 with bytes 34 12 gives 0x1234 = 4660. The
		/// up-front check stops the per-byte reads from refilling halfway through. A count of 0
		/// returns 0.
		/// </summary>
		private long ReadLittleEndian(int count)
		{
			this.EnsureAvailable(count);
			long value = 0L;
			for (int i = 0; i < count; i++)
			{
				value |= (long)this.ReadByte() << (i << 3);
			}
			return value;
		}

		private long ReadInt64()
		{
			this.EnsureAvailable(8);
			long result;
			try
			{
				result = BinaryReaderBase.GetInt64LE(this.buffer, this.bufferPosition);
			}
			finally
			{
				this.Advance(8, false);
			}
			return result;
		}

		/// <summary>
		/// Each full group of 9 digits takes 4 bytes, and 1 to 8 leftover digits take 1 to 4 bytes
		/// as in the switch. Example: 20 digits give 2*4 = 8 bytes plus 1 for 2 leftover digits, 9
		/// in all; 0 digits give 0.
		/// </summary>
		private int GetDecimalBytes(int digits)
		{
			int fullBytes = digits / 9 * 4;
			int leadingDigits = digits % 9;
			int leadingBytes = 0;
			switch (leadingDigits)
			{
			case 1:
			case 2:
				leadingBytes = 1;
				break;
			case 3:
			case 4:
				leadingBytes = 2;
				break;
			case 5:
			case 6:
				leadingBytes = 3;
				break;
			case 7:
			case 8:
				leadingBytes = 4;
				break;
			}
			return fullBytes + leadingBytes;
		}

		/// <summary>
		/// Returns false and writes nothing for value 0 without pad. Otherwise it passes the text
		/// from Df to builder.jFF and returns true; with pad set, width minus the text length "0"
		/// strings go first. So a 2-character text at width 9 is preceded by seven.
		/// </summary>
		private bool AppendDigits(TextBuffer builder, int width, int value, bool pad)
		{
			if (value == 0 && !pad)
			{
				return false;
			}
			string text = AttributeMatcher.Df(value);
			if (pad)
			{
				int length = text.Length;
				if (width > length)
				{
					for (int i = 0; i < width - length; i++)
					{
						builder.jFF("0");
					}
				}
			}
			builder.jFF(text);
			return true;
		}

		/// <summary>
		/// Renders a big-endian digit field: 4-byte groups of 9 digits plus one partial group of
		/// digits%9 digits, sized as in GetDecimalBytes. The integral part stores the partial group
		/// first and the fraction stores it last, which fixes each group's offset. Returns the
		/// change in builder.m() over the call, or 0 for null or empty data.
		/// </summary>
		private int AppendDecimalDigits(TextBuffer builder, byte[] data, int digits, bool integral)
		{
			int startLength = builder.m();
			if (data == null || data.Length == 0)
			{
				return 0;
			}
			int fullGroups = digits / 9;
			int leadingDigits = digits % 9;
			int leadingBytes = 0;
			int offset = 0;
			// Fraction: full groups come first at offsets 0, 4, 8 and so on, each padded to 9
			// digits, so zeros right after the point are kept.
			if (!integral)
			{
				for (int i = 0; i < fullGroups; i++)
				{
					int group = BinaryReaderBase.GetUInt32BE(data, i * 4);
					this.AppendDigits(builder, 9, group, true);
					offset += 4;
				}
			}
			// The partial group sits after the fraction's full groups, or at 0 for the integral
			// part. The fraction pads it to leadingDigits, so scale 2 with stored value 5 yields
			// "05". The integral part writes it unpadded and skips it when zero.
			if (leadingDigits > 0)
			{
				int partial = 0;
				switch (leadingDigits)
				{
				case 1:
				case 2:
					leadingBytes = 1;
					partial = BinaryReaderBase.GetByte(data, offset);
					break;
				case 3:
				case 4:
					leadingBytes = 2;
					partial = BinaryReaderBase.GetUInt16BE(data, offset);
					break;
				case 5:
				case 6:
					leadingBytes = 3;
					partial = BinaryReaderBase.GetUInt24BE(data, offset);
					break;
				case 7:
				case 8:
					leadingBytes = 4;
					partial = BinaryReaderBase.GetUInt32BE(data, offset);
					break;
				}
				this.AppendDigits(builder, leadingDigits, partial, !integral);
			}
			// Integral: full groups follow the partial group at leadingBytes + i*4. Zero groups
			// are skipped until something has been written; every group after that is padded to 9
			// digits.
			if (integral)
			{
				bool started = builder.m() > 0;
				for (int i = 0; i < fullGroups; i++)
				{
					int group = BinaryReaderBase.GetUInt32BE(data, leadingBytes + i * 4);
					started = this.AppendDigits(builder, 9, group, started);
				}
			}
			return builder.m() - startLength;
		}

		/// <summary>
		/// Integral digits are precision minus scale and fractional digits are scale, each sized by
		/// GetDecimalBytes. For example, precision 10 with scale 2 gives 4 + 1 = 5 bytes. The whole
		/// field is checked up front and skipped in finally even when parsing throws.
		/// </summary>
		private decimal ReadDecimal(int precision, int scale)
		{
			int integralBytes = this.GetDecimalBytes(precision - scale);
			int fractionalBytes = this.GetDecimalBytes(scale);
			this.EnsureAvailable(integralBytes + fractionalBytes);
			decimal result;
			try
			{
				bool negative = false;
				byte[] integral = new byte[integralBytes];
				ArrayUtil.p(this.buffer, this.bufferPosition, integral, 0, integralBytes);
				byte[] fraction = new byte[fractionalBytes];
				ArrayUtil.p(this.buffer, this.bufferPosition + integralBytes, fraction, 0, fractionalBytes);
				// The sign is the high bit of the field's first byte, which is a fraction byte
				// when there are no integral bytes. A clear bit means negative, and then every
				// byte of both parts is inverted before digits are read.
				if ((this.buffer[this.bufferPosition] & 128) == 0)
				{
					negative = true;
					for (int i = 0; i < integral.Length; i++)
					{
						integral[i] = (byte)(~(byte)((int)integral[i] % 256));
					}
					for (int j = 0; j < fraction.Length; j++)
					{
						fraction[j] = (byte)(~(byte)((int)fraction[j] % 256));
					}
				}
				// The sign bit is cleared from the first byte so it does not add to the digit
				// value.
				if (integral.Length > 0)
				{
					integral[0] = (byte)((int)integral[0] & 127);
				}
				else if (fraction.Length > 0)
				{
					fraction[0] = (byte)((int)fraction[0] & 127);
				}
				TextBuffer builder = new TextBuffer(negative ? "-" : "");
				int digitCount = this.AppendDecimalDigits(builder, integral, precision - scale, true);
				// When no integral digits were written a "0" goes first, so the text reads 0.5
				// rather than .5.
				if (digitCount == 0)
				{
					builder.jFF("0");
				}
				else if (digitCount > 28)
				{
					bool outOfRange = false;
					if (digitCount == 29)
					{
						string text = (!negative) ? builder.ToString() : builder.ToString().Substring(1);
						if (text.CompareTo("79228162514264337593543950335") > 0)
						{
							outOfRange = true;
						}
					}
					else
					{
						outOfRange = true;
					}
					if (outOfRange)
					{
						throw new Exception("The Decimal value is out of range, value: " + builder.ToString());
					}
				}
				if (scale > 0)
				{
					builder.jFF(".");
					this.AppendDecimalDigits(builder, fraction, scale, false);
				}
				// Parsed with the invariant culture, so the "." written above is read as the
				// decimal separator.
				result = Convert.ToDecimal(builder.ToString(), CultureInfo.InvariantCulture);
			}
			finally
			{
				this.Advance(integralBytes + fractionalBytes, false);
			}
			return result;
		}

		/// <summary>
		/// Negative lengths throw. The bytes go to AttributeMatcher.gN with "utf-8", and the
		/// cursors move by length bytes, not by the string's character count.
		/// </summary>
		private string ReadString(int length)
		{
			if (length < 0)
			{
				throw new ParseException((string)null, "Invalid length " + length);
			}
			this.EnsureAvailable(length);
			string result;
			try
			{
				result = AttributeMatcher.gN(this.buffer, this.bufferPosition, length, "utf-8");
			}
			finally
			{
				this.bufferPosition += length;
				this.position += length;
			}
			return result;
		}

		private long ReadPackedLength()
		{
			return this.ReadPackedInteger(false);
		}

		/// <summary>
		/// A first byte below 251 is the value itself. 252, 253 and 254 announce a 2-, 3- or 8-byte
		/// little-endian value, and 251 or 255 throw. Example: FC 10 27 gives 0x2710 = 10000.
		/// </summary>
		private long ReadPackedInteger(bool flag)
		{
			int first = this.ReadByte();
			if (first < 251)
			{
				return (long)first;
			}
			if (first == 252)
			{
				return (long)this.ReadUInt16();
			}
			if (first == 253)
			{
				return (long)this.ReadUInt24();
			}
			if (first == 254)
			{
				return this.ReadInt64();
			}
			throw new Exception("Invalid length-encoded integer");
		}

		/// <summary>
		/// The one-byte length prefix limits the text to 255 bytes.
		/// </summary>
		private string ReadShortString()
		{
			int length = this.ReadByte();
			return this.ReadString(length);
		}

		/// <summary>
		/// The result is a new array, so later refills leave it unchanged. A count of 0 returns an
		/// empty array without touching the buffer.
		/// </summary>
		private byte[] ReadBytes(int count)
		{
			if (count < 0)
			{
				throw new ParseException((string)null, "Invalid length " + count);
			}
			if (count == 0)
			{
				return new byte[0];
			}
			this.EnsureAvailable(count);
			byte[] result;
			try
			{
				byte[] bytes = new byte[count];
				ArrayUtil.p(this.buffer, this.bufferPosition, bytes, 0, count);
				result = bytes;
			}
			finally
			{
				this.bufferPosition += count;
				this.position += count;
			}
			return result;
		}

		/// <summary>
		/// Checked advance: all skipped bytes must be in the buffer at once, so skipping more than
		/// its capacity throws.
		/// </summary>
		private void Skip(int count)
		{
			this.Advance(count, true);
		}

		/// <summary>
		/// Moves both cursors together. With check false the caller must already have ensured the
		/// bytes, since nothing here stops bufferPosition from passing bufferLength.
		/// </summary>
		private void Advance(int count, bool check)
		{
			if (check)
			{
				this.EnsureAvailable(count);
			}
			this.bufferPosition += count;
			this.position += count;
		}

		/// <summary>
		/// Advances the state machine held in state. States 0, 1 and 2 each run once per file and
		/// recurse into the next state; 3 reads every later header and 4 decodes the body. Returns
		/// null in state -1 or any unknown state.
		/// </summary>
		public BinlogEvent ReadEvent()
		{
			int currentState = this.state;
			switch (currentState)
			{
			case 0:
				this.state = 1;
				return this.ReadEvent();
			case 1:
			{
				byte[] header = this.ReadBytes(4);
				// The first four bytes must equal MagicHeader, or the file is rejected.
				for (int i = 0; i < BinlogReader.MagicHeader.Length; i++)
				{
					if (header[i] != BinlogReader.MagicHeader[i])
					{
						throw new Exception("This is not a Binlog file.");
					}
				}
				this.state = 2;
				return this.ReadEvent();
			}
			// First header: 4-byte timestamp, 1-byte type, 4-byte server id and 4-byte size. Only
			// type 1 with size 69 (version 1), type 1 with size 75 (version 3) or type 15 (version
			// 4) is accepted; anything else throws.
			case 2:
				this.timestamp = this.ReadInt32();
				this.eventType = this.ReadByte();
				this.serverId = this.ReadInt32();
				this.eventSize = this.ReadInt32();
				if (this.eventType == 1)
				{
					if (this.eventSize == 69)
					{
						this.binlogVersion = 1;
					}
					else
					{
						if (this.eventSize != 75)
						{
							throw new Exception("Invalid event size " + this.eventSize);
						}
						this.binlogVersion = 3;
					}
				}
				else
				{
					if (this.eventType != 15)
					{
						throw new Exception("Unexpected first event " + this.eventType);
					}
					this.binlogVersion = 4;
				}
				// Above version 1 the header also holds the end offset, taken straight from the
				// header here, and a 2-byte flags field.
				if (this.binlogVersion > 1)
				{
					this.nextPosition = this.ReadInt32();
					this.eventFlags = this.ReadUInt16();
				}
				this.state = 4;
				return this.ReadEvent();
			// Later headers: the stored end-offset field is read and dropped, and nextPosition is
			// computed from the event start instead. Start 120 with size 65 gives 185.
			case 3:
			{
				int eventStart = this.position;
				this.timestamp = this.ReadInt32();
				this.eventType = this.ReadByte();
				this.serverId = this.ReadInt32();
				this.eventSize = this.ReadInt32();
				if (this.binlogVersion > 1)
				{
					this.ReadInt32();
					this.nextPosition = eventStart + this.eventSize;
					this.eventFlags = this.ReadUInt16();
				}
				this.state = 4;
				return this.ReadEvent();
			}
			// Bodies are dispatched by type. Types not decoded here go through SkipEvent so the
			// cursor lands on the next header, and a type outside 1 to 35 throws.
			case 4:
			{
				BinlogEvent binlogEvent = null;
				if (this.eventType == 1)
				{
					binlogEvent = this.ReadStartV3Event();
				}
				else if (this.eventType == 2)
				{
					binlogEvent = this.ReadQueryEvent();
				}
				else if (this.eventType == 3)
				{
					binlogEvent = this.SkipEvent();
				}
				else if (this.eventType == 4)
				{
					binlogEvent = this.ReadRotateEvent();
				}
				else if (this.eventType == 5)
				{
					binlogEvent = this.SkipEvent();
				}
				else if (this.eventType == 6)
				{
					binlogEvent = this.SkipEvent();
				}
				else if (this.eventType == 7)
				{
					binlogEvent = this.SkipEvent();
				}
				else if (this.eventType == 8)
				{
					binlogEvent = this.SkipEvent();
				}
				else if (this.eventType == 9)
				{
					binlogEvent = this.SkipEvent();
				}
				else if (this.eventType == 10)
				{
					binlogEvent = this.SkipEvent();
				}
				else if (this.eventType == 11)
				{
					binlogEvent = this.SkipEvent();
				}
				else if (this.eventType == 12)
				{
					binlogEvent = this.SkipEvent();
				}
				else if (this.eventType == 13)
				{
					binlogEvent = this.SkipEvent();
				}
				else if (this.eventType == 14)
				{
					binlogEvent = this.SkipEvent();
				}
				else if (this.eventType == 15)
				{
					binlogEvent = this.ReadFormatDescriptionEvent();
					this.formatDescription = (FormatDescriptionEvent)binlogEvent;
					// A start offset past the 4 magic bytes moves the cursor there in steps
					// bounded by the buffered bytes, refilling whenever the buffer is used up. The
					// offset must be the start of an event header, because state 3 reads one next.
					if (this.startPosition > 4)
					{
						while (this.position < this.startPosition)
						{
							if (this.bufferPosition >= this.bufferLength)
							{
								this.FillBuffer();
							}
							this.Advance(Math.Min(this.startPosition - this.position, this.bufferLength - this.bufferPosition), false);
						}
						this.EnsureBufferSpace();
					}
				}
				else if (this.eventType == 16)
				{
					binlogEvent = this.SkipEvent();
				}
				else if (this.eventType == 17)
				{
					binlogEvent = this.SkipEvent();
				}
				else if (this.eventType == 18)
				{
					binlogEvent = this.SkipEvent();
				}
				else if (this.eventType == 19)
				{
					binlogEvent = this.ReadTableMapEvent();
				}
				else if (this.eventType == 20)
				{
					binlogEvent = this.ReadRowsEvent();
				}
				else if (this.eventType == 21)
				{
					binlogEvent = this.ReadRowsEvent();
				}
				else if (this.eventType == 22)
				{
					binlogEvent = this.ReadRowsEvent();
				}
				else if (this.eventType == 23)
				{
					binlogEvent = this.ReadRowsEvent();
				}
				else if (this.eventType == 24)
				{
					binlogEvent = this.ReadRowsEvent();
				}
				else if (this.eventType == 25)
				{
					binlogEvent = this.ReadRowsEvent();
				}
				else if (this.eventType == 26)
				{
					binlogEvent = this.SkipEvent();
				}
				else if (this.eventType == 27)
				{
					binlogEvent = this.SkipEvent();
				}
				else if (this.eventType == 28)
				{
					binlogEvent = this.SkipEvent();
				}
				else if (this.eventType == 29)
				{
					binlogEvent = this.SkipEvent();
				}
				else if (this.eventType == 30)
				{
					binlogEvent = this.ReadRowsEvent();
				}
				else if (this.eventType == 31)
				{
					binlogEvent = this.ReadRowsEvent();
				}
				else if (this.eventType == 32)
				{
					binlogEvent = this.ReadRowsEvent();
				}
				else if (this.eventType == 33)
				{
					binlogEvent = this.SkipEvent();
				}
				else if (this.eventType == 34)
				{
					binlogEvent = this.SkipEvent();
				}
				else
				{
					if (this.eventType != 35)
					{
						throw new Exception("Unknown event type " + this.eventType);
					}
					binlogEvent = this.SkipEvent();
				}
				// The header values are copied onto whichever event object was built.
				binlogEvent.ServerId = this.serverId;
				binlogEvent.Timestamp = this.timestamp;
				// Reading stops after a rotate event or once bufferPosition reaches bufferLength.
				// Both set state -1, so later calls return null.
				if (this.eventType == 4 || this.bufferPosition >= this.bufferLength)
				{
					this.state = -1;
				}
				else
				{
					this.state = 3;
				}
				this.EnsureBufferSpace();
				return binlogEvent;
			}
			case -1:
				return null;
			default:
				return null;
			}
		}

		/// <summary>
		/// Above version 1 an 8-byte position comes first. The file name length is eventSize minus
		/// 19 (16 at version 1), minus 8 for that position, minus 4 for the trailing value. Version
		/// 4 with eventSize 60 gives 60 - 19 - 8 - 4 = 29 bytes.
		/// </summary>
		private BinlogEvent ReadRotateEvent()
		{
			RotateEvent rotateEvent = new RotateEvent();
			if (this.binlogVersion > 1)
			{
				rotateEvent.Position = this.ReadInt64();
			}
			int length = this.eventSize - ((this.binlogVersion > 1) ? 19 : 16) - ((this.binlogVersion > 1) ? 8 : 0) - 4;
			rotateEvent.FileName = this.ReadString(length);
			rotateEvent.TrailingValue = this.ReadInt32();
			return rotateEvent;
		}

		/// <summary>
		/// Returns a bare BinlogEvent carrying only the type, after skipping to nextPosition; the
		/// rest of the event must fit in the buffer.
		/// </summary>
		private BinlogEvent SkipEvent()
		{
			if (this.binlogVersion < 1)
			{
				throw new Exception("This binlog version does not support skipping event " + this.eventType);
			}
			BinlogEvent result = new BinlogEvent(this.eventType);
			this.Skip(this.nextPosition - this.position);
			return result;
		}

		/// <summary>
		/// The event's 2-byte version overrides binlogVersion; a 50-byte server version and a
		/// 4-byte create time follow it.
		/// </summary>
		private BinlogEvent ReadStartV3Event()
		{
			StartV3Event startEvent = new StartV3Event();
			startEvent.BinlogVersion = this.ReadUInt16();
			startEvent.ServerVersion = this.ReadString(50);
			startEvent.CreateTime = this.ReadInt32();
			this.binlogVersion = startEvent.BinlogVersion;
			return startEvent;
		}

		/// <summary>
		/// After the 2-byte version and the 50-byte server version, sets hasFractionalTime from the
		/// numbers of the first three dot-separated parts. A first part above 5 gives true and
		/// below 5 gives false. At 5, the second part decides against 6 the same way. At 5 and 6, a
		/// third part below 4 gives false, otherwise true. So parts 5, 6, 4 give true and 5, 6, 3
		/// give false.
		/// </summary>
		private BinlogEvent ReadFormatDescriptionEvent()
		{
			FormatDescriptionEvent formatEvent = new FormatDescriptionEvent();
			formatEvent.BinlogVersion = this.ReadUInt16();
			formatEvent.ServerVersion = this.ReadString(50);
			if (formatEvent.ServerVersion.IndexOf('.') > 0)
			{
				string[] parts = formatEvent.ServerVersion.Split(new char[]
				{
					'.'
				});
				for (int i = 0; i < parts.Length; i++)
				{
					string value = parts[i];
					int number = AttributeMatcher.go(value, 0);
					if (i == 0)
					{
						if (number > 5)
						{
							this.hasFractionalTime = true;
							break;
						}
						if (number < 5)
						{
							this.hasFractionalTime = false;
							break;
						}
					}
					else if (i == 1)
					{
						if (number > 6)
						{
							this.hasFractionalTime = true;
							break;
						}
						if (number < 6)
						{
							this.hasFractionalTime = false;
							break;
						}
					}
					else if (i == 2)
					{
						if (number < 4)
						{
							this.hasFractionalTime = false;
							break;
						}
						this.hasFractionalTime = true;
					}
				}
			}
			// The post-header length table takes the rest: eventSize 116 with HeaderLength 19
			// leaves 116 - 19 - 2 - 50 - 4 - 1 = 40 bytes.
			formatEvent.CreateTime = this.ReadInt32();
			formatEvent.HeaderLength = this.ReadByte();
			int length = this.eventSize - formatEvent.HeaderLength - 2 - 50 - 4 - 1;
			formatEvent.PostHeaderLengths = this.ReadBytes(length);
			return formatEvent;
		}

		/// <summary>
		/// The status block exists only from version 4 and is skipped, and one byte after the
		/// database name is skipped. The statement takes all but the last 4 bytes of the event: 30
		/// remaining bytes give a 26-byte statement. SkipToEventEnd then passes those 4.
		/// </summary>
		private BinlogEvent ReadQueryEvent()
		{
			QueryEvent queryEvent = new QueryEvent();
			queryEvent.ThreadId = this.ReadInt32();
			queryEvent.ExecutionTime = this.ReadInt32();
			int databaseLength = this.ReadByte();
			queryEvent.ErrorCode = this.ReadUInt16();
			int statusLength = 0;
			if (this.binlogVersion >= 4)
			{
				statusLength = this.ReadUInt16();
			}
			this.Skip(statusLength);
			queryEvent.Database = this.ReadString(databaseLength);
			this.SkipByte();
			queryEvent.Statement = this.ReadString(this.GetRemainingEventBytes() - 4);
			this.SkipToEventEnd();
			return queryEvent;
		}

		/// <summary>
		/// A post-header length of 6 for this event type means a 4-byte id. Anything else,
		/// including -1 before any format description, means a 6-byte id.
		/// </summary>
		private long ReadTableId()
		{
			if (this.GetPostHeaderLength(this.eventType) == 6)
			{
				return this.ReadLittleEndian(4);
			}
			return this.ReadLittleEndian(6);
		}

		/// <summary>
		/// Reads id, flags, then database and table names, each followed by one skipped byte, then
		/// one type byte per column and the metadata bytes, each stored as an int. Both packed
		/// counts must fit in the bytes left in the event. The map is then stored under TableId for
		/// ParseRowsData.
		/// </summary>
		private BinlogEvent ReadTableMapEvent()
		{
			TableMapEvent tableMap = new TableMapEvent();
			tableMap.TableId = this.ReadTableId();
			tableMap.Flags = this.ReadUInt16();
			tableMap.DatabaseName = this.ReadShortString();
			this.SkipByte();
			tableMap.TableName = this.ReadShortString();
			this.SkipByte();
			long packedColumnCount = this.ReadPackedLength();
			if (packedColumnCount < 0L || packedColumnCount > (long)this.GetRemainingEventBytes())
			{
				throw new ParseException((string)null, "Invalid column count " + packedColumnCount);
			}
			int columnCount = (int)packedColumnCount;
			tableMap.ColumnTypes = new int[columnCount];
			for (int i = 0; i < tableMap.ColumnTypes.Length; i++)
			{
				tableMap.ColumnTypes[i] = this.ReadByte();
			}
			long packedMetadataLength = this.ReadPackedLength();
			if (packedMetadataLength < 0L || packedMetadataLength > (long)this.GetRemainingEventBytes())
			{
				throw new ParseException((string)null, "Invalid metadata length " + packedMetadataLength);
			}
			int metadataLength = (int)packedMetadataLength;
			tableMap.ColumnMetadata = new int[metadataLength];
			for (int j = 0; j < metadataLength; j++)
			{
				tableMap.ColumnMetadata[j] = this.ReadByte();
			}
			// One null bit per column, rounded up to whole bytes: 10 columns give 2 bytes.
			int bitmapLength = (columnCount + 7) / 8;
			tableMap.NullBitmap = this.ReadBytes(bitmapLength);
			this.SkipToEventEnd();
			this.tableMaps.MI(tableMap.TableId, tableMap);
			return tableMap;
		}

		/// <summary>
		/// The event is kept in currentRowsEvent so that ParseRowsData can complete it later when
		/// skipRowData is set.
		/// </summary>
		private BinlogEvent ReadRowsEvent()
		{
			this.currentRowsEvent = new RowsEvent(this.eventType);
			this.currentRowsEvent.TableId = this.ReadTableId();
			if (!this.skipRowData)
			{
				this.ParseRowsData();
			}
			return this.currentRowsEvent;
		}

		/// <summary>
		/// Decodes the row images of currentRowsEvent from the cursor to the event end, using the
		/// table map stored for its TableId. Types 24 and 31 carry a second image per row, added to
		/// NewRows at the same index as Rows.
		/// </summary>
		public void ParseRowsData()
		{
			RowsEvent rowsEvent = this.currentRowsEvent;
			rowsEvent.Rows = new ItemList<object[]>();
			rowsEvent.NewRows = new ItemList<object[]>();
			// This first 2-byte field is stored in ColumnCount; the count used for decoding comes
			// from the packed length below.
			rowsEvent.ColumnCount = this.ReadUInt16();
			// For types 30, 31 and 32 the extra-data length includes its own 2 bytes, so 2 means
			// no extra data.
			if (this.eventType == 31 || this.eventType == 30 || this.eventType == 32)
			{
				int extraLength = this.ReadUInt16();
				rowsEvent.ExtraData = this.ReadBytes(extraLength - 2);
			}
			long columnCount = this.ReadPackedLength();
			// The count may be at most 8 per remaining byte. The (count+7)/8 bytes after it are
			// read and dropped, twice for types 24 and 31.
			if (columnCount < 0L || columnCount > (long)this.GetRemainingEventBytes() * 8L)
			{
				throw new ParseException((string)null, "Invalid column count " + columnCount);
			}
			this.ReadBytes(((int)columnCount + 7) / 8);
			if (this.eventType == 24 || this.eventType == 31)
			{
				this.ReadBytes(((int)columnCount + 7) / 8);
			}
			TableMapEvent tableMap = this.tableMaps.D(rowsEvent.TableId);
			// A stored table map with at least this many column types is required, or a
			// ParseException is thrown.
			if (tableMap == null || tableMap.ColumnTypes == null || columnCount > (long)tableMap.ColumnTypes.Length)
			{
				throw new ParseException((string)null, "Column count " + columnCount + " does not match table map for table " + rowsEvent.TableId);
			}
			// At least one row is read, and rows continue while more than 4 bytes of the event
			// remain; SkipToEventEnd passes the rest.
			do
			{
				byte[] nullBitmap = this.ReadBytes(((int)columnCount + 7) / 8);
				object[] row = new object[(int)columnCount];
				// ColumnMetadata is one flat list, so each column's metadata starts after the
				// lengths of all earlier columns: types 3, 15, 5 give offsets 0, 0, 2. A null
				// column still advances the offset and leaves null in the row.
				int metadataOffset = 0;
				for (int i = 0; i < (int)columnCount; i++)
				{
					int metadataLength = this.GetMetadataLength(tableMap.ColumnTypes[i]);
					if (BinlogReader.IsBitSet(nullBitmap, i))
					{
						metadataOffset += metadataLength;
					}
					else
					{
						row[i] = this.ReadColumnValue(tableMap.ColumnTypes[i], tableMap.ColumnMetadata, metadataOffset);
						metadataOffset += metadataLength;
					}
				}
				rowsEvent.Rows.Add(row);
				if (this.eventType == 24 || this.eventType == 31)
				{
					byte[] newNullBitmap = this.ReadBytes(((int)columnCount + 7) / 8);
					object[] newRow = new object[(int)columnCount];
					metadataOffset = 0;
					for (int j = 0; j < (int)columnCount; j++)
					{
						int metadataLength = this.GetMetadataLength(tableMap.ColumnTypes[j]);
						if (BinlogReader.IsBitSet(newNullBitmap, j))
						{
							metadataOffset += metadataLength;
						}
						else
						{
							newRow[j] = this.ReadColumnValue(tableMap.ColumnTypes[j], tableMap.ColumnMetadata, metadataOffset);
							metadataOffset += metadataLength;
						}
					}
					rowsEvent.NewRows.Add(newRow);
				}
			}
			while (this.GetRemainingEventBytes() > 4);
			this.SkipToEventEnd();
		}

		/// <summary>
		/// Skips whatever is left of the current event, for rows events whose data was not parsed.
		/// </summary>
		public void FinishEvent()
		{
			this.SkipToEventEnd();
		}

		private double ReadDouble()
		{
			this.EnsureAvailable(8);
			double result;
			try
			{
				result = BinaryReaderBase.GetDoubleLE(this.buffer, this.bufferPosition);
			}
			finally
			{
				this.Skip(8);
			}
			return result;
		}

		private float ReadFloat()
		{
			this.EnsureAvailable(4);
			float result;
			try
			{
				result = BinaryReaderBase.GetSingleLE(this.buffer, this.bufferPosition);
			}
			finally
			{
				this.Skip(4);
			}
			return result;
		}

		/// <summary>
		/// ColumnMetadata bytes used by each column type: 2, 1, or 0 for all other types.
		/// ParseRowsData sums these to find each column's offset, so changing one shifts the
		/// metadata of every later column.
		/// </summary>
		private int GetMetadataLength(int columnType)
		{
			switch (columnType)
			{
			case 0:
			case 15:
			case 16:
			case 246:
			case 247:
			case 248:
			case 253:
			case 254:
				return 2;
			case 4:
			case 5:
			case 17:
			case 18:
			case 19:
			case 245:
			case 252:
				return 1;
			default:
				return 0;
			}
		}

		/// <summary>
		/// Decodes one non-null value at the cursor, using the column's metadata from offset. It
		/// returns an int, long, float, double, decimal, string, byte[] or one of the value
		/// classes, depending on the type.
		/// </summary>
		private object ReadColumnValue(int columnType, int[] metadata, int offset)
		{
			int realLength = 0;
			// For type 254 whose first metadata byte lacks both bits of 48, that byte with the
			// bits set becomes the type. The missing bits, inverted and shifted, become the high
			// part of realLength: metadata 206, 44 give type 254 and realLength 44 | 768 = 812.
			if (columnType == 254 && (metadata[offset] & 48) != 48)
			{
				columnType = (metadata[offset] | 48);
				realLength = (metadata[offset + 1] | (((metadata[offset] & 48) ^ 48) << 4));
			}
			switch (columnType)
			{
			// Precision and scale are the two metadata bytes.
			case 0:
			case 246:
				return this.ReadDecimal(metadata[offset], metadata[offset + 1]);
			case 1:
				return this.ReadByte();
			case 2:
				return this.ReadUInt16();
			case 3:
				return this.ReadInt32();
			case 4:
				return this.ReadFloat();
			case 5:
				return this.ReadDouble();
			case 7:
				return new TimestampValue(this.ReadInt32(), 0);
			// An 8-byte number packed as year*10^10 + month*10^8 + day*10^6 + hour*10^4 +
			// minute*100 + second. datePart 10203 gives year 1, month 2, day 3; timePart 123045
			// gives 12:30:45. A value of 0 returns the shared Zero.
			case 12:
			{
				int month = 0;
				int day = 0;
				int hour = 0;
				int minute = 0;
				int second = 0;
				int microsecond = 0;
				long packed = this.ReadInt64();
				if (packed == 0L)
				{
					return DateTimeValue.Zero;
				}
				long datePart = packed / 1000000L;
				long timePart = packed % 1000000L;
				month = (int)(datePart % 10000L / 100L);
				day = (int)(datePart % 100L);
				hour = (int)(timePart / 10000L);
				minute = (int)(timePart % 10000L / 100L);
				second = (int)(timePart % 100L);
				return new DateTimeValue((int)(datePart / 10000L), month, day, hour, minute, second, microsecond);
			}
			case 8:
				return this.ReadInt64();
			case 9:
				return this.ReadUInt24();
			// Three bytes read as a little-endian 24-bit value: day in bits 0-4, month in bits 5-8
			// and the year above them. Bytes 43 02 00 give year 1, month 2, day 3.
			case 10:
			{
				byte[] bytes = this.ReadBytes(3);
				int year = ((int)bytes[2] % 256 << 7) + ((int)(bytes[1] % 256) & 254) / 2;
				int month = ((int)(bytes[1] % 256) & 1) * 8 + ((int)(bytes[0] % 256) & 224) / 32;
				int day = (int)(bytes[0] % 256) & 31;
				return new DateTimeValue(year, month, day, 0, 0, 0, 0);
			}
			// A length byte selects the layout. 0 returns the shared Zero. 8 reads days, a sign
			// byte (0 means negative), hours, minutes and seconds, and 12 adds 4 bytes of
			// microseconds. Any other length throws.
			case 11:
			{
				bool isNegative = true;
				int hours = 0;
				int minutes = 0;
				int seconds = 0;
				int microseconds = 0;
				int length = this.ReadByte();
				if (length == 0)
				{
					return TimeValue.Zero;
				}
				switch (length)
				{
				case 8:
				case 12:
				{
					int days = this.ReadInt32();
					isNegative = (this.ReadByte() == 0);
					hours = this.ReadByte();
					minutes = this.ReadByte();
					seconds = this.ReadByte();
					if (length == 12)
					{
						microseconds = this.ReadInt32();
					}
					return new TimeValue(days, isNegative, hours, minutes, seconds, microseconds);
				}
				default:
					throw new Exception("Invalid binary length for type " + columnType);
				}
			}
			// One byte counted from 1900, so 0 gives 1900.
			case 13:
				return this.ReadByte() + 1900;
			// The maximum length held little-endian in the two metadata bytes selects a 1-byte
			// length prefix below 256 and a 2-byte prefix otherwise.
			case 15:
			{
				long maxLength = (long)BinaryReaderBase.GetUInt16LE(new byte[]
				{
					(byte)metadata[offset],
					(byte)metadata[offset + 1]
				}, 0);
				long length = 0L;
				if (maxLength < 256L)
				{
					length = (long)this.ReadByte();
				}
				else
				{
					length = (long)this.ReadUInt16();
				}
				return this.ReadString((int)length);
			}
			// The byte count is the second metadata byte, plus one when the first is non-zero:
			// metadata 5, 2 give 3 raw bytes.
			case 16:
			{
				int byteCount = ((metadata[offset] > 0) ? 1 : 0) + metadata[offset + 1];
				return this.ReadBytes(byteCount);
			}
			// The 4 seconds bytes are combined big-endian; without fractional time they are
			// reversed first, which reads the older layout as little-endian. A fractional part
			// sized by the metadata precision follows.
			case 17:
			{
				byte[] bytes = this.ReadBytes(4);
				if (!this.hasFractionalTime)
				{
					int swap = (int)bytes[0];
					bytes[0] = bytes[3];
					bytes[3] = (byte)swap;
					swap = (int)bytes[1];
					bytes[1] = bytes[2];
					bytes[2] = (byte)swap;
				}
				int seconds = (int)bytes[0] % 256 << 24 | ((int)bytes[1] % 256 & 255) << 16 | ((int)bytes[2] % 256 & 255) << 8 | ((int)bytes[3] % 256 & 255);
				int microseconds = this.ReadFractionalSeconds(metadata[offset]);
				return new TimestampValue(seconds, microseconds);
			}
			case 18:
			{
				// Fractional layout: after the masked top bit, 40 big-endian bits hold 17 bits of
				// year*13+month, then 5 bits of day, 5 of hour, 6 of minute and 6 of second.
				// yearMonth 27 gives year 2, month 1.
				if (this.hasFractionalTime)
				{
					byte[] bytes = this.ReadBytes(5);
					int yearMonth = ((int)(bytes[0] % 256) & 127) << 10 | ((int)(bytes[1] % 256) & 255) << 2 | ((int)(bytes[2] % 256) & 192) / 64;
					int day = ((int)(bytes[2] % 256) & 62) / 2;
					int hour = ((int)(bytes[2] % 256) & 1) * 16 + ((int)(bytes[3] % 256) & 240) / 16;
					int minute = ((int)(bytes[3] % 256) & 15) * 4 + ((int)(bytes[4] % 256) & 192) / 64;
					int second = (int)(bytes[4] % 256) & 63;
					int fraction = this.ReadFractionalSeconds(metadata[offset]);
					return new DateTimeValue(yearMonth / 13, yearMonth % 13, day, hour, minute, second, fraction);
				}
				// Older layout: two little-endian 4-byte numbers holding date digits as YYYYMMDD
				// and time digits as hhmmss. Date 10203 gives year 1, month 2, day 3.
				int packedDate = (int)this.ReadByte() + ((int)this.ReadByte() << 8) + ((int)this.ReadByte() << 16) + ((int)this.ReadByte() << 24);
				int dateDay = packedDate % 100;
				int dateMonth = packedDate % 10000 / 100;
				int dateYear = packedDate / 10000;
				int packedTime = (int)this.ReadByte() + ((int)this.ReadByte() << 8) + ((int)this.ReadByte() << 16) + ((int)this.ReadByte() << 24);
				int timeSecond = packedTime % 100;
				int timeMinute = packedTime % 10000 / 100;
				int timeHour = packedTime / 10000;
				return new DateTimeValue(dateYear, dateMonth, dateDay, timeHour, timeMinute, timeSecond, 0);
			}
			case 19:
			{
				// Fractional layout: a clear top bit means negative. Hours come from the low 6
				// bits of byte 0 and the high 4 bits of byte 1, then 6 bits of minutes and 6 of
				// seconds, followed by the fractional part.
				if (this.hasFractionalTime)
				{
					byte[] bytes = this.ReadBytes(3);
					bool isNegative = ((int)bytes[0] & 128) >> 7 == 0;
					int hours = ((int)bytes[0] & 63) << 4 | ((int)bytes[1] & 240) >> 4;
					int minutes = ((int)bytes[1] & 15) << 2 | ((int)bytes[2] & 192) >> 6;
					int seconds = (int)bytes[2] & 63;
					int fraction = this.ReadFractionalSeconds(metadata[offset]);
					return new TimeValue(0, isNegative, hours, minutes, seconds, fraction);
				}
				// Older layout: a 3-byte little-endian seconds count split into days, hours,
				// minutes and seconds; 90061 gives 1 day and 1:01:01.
				int packedTime = (int)this.ReadByte() + ((int)this.ReadByte() << 8) + ((int)this.ReadByte() << 16);
				int timeSecond = packedTime % 60;
				int timeMinute = packedTime % 3600 / 60;
				int timeHour = packedTime % 86400 / 3600;
				return new TimeValue(packedTime / 86400, false, timeHour, timeMinute, timeSecond, 0);
			}
			// The length prefix has metadata[offset] bytes. The range check keeps the int cast
			// exact before the bytes are passed to JsonFormat.T and then skipped.
			case 245:
			{
				long length = this.ReadLittleEndian(metadata[offset]);
				if (length < 0L || length > (long)int.MaxValue)
				{
					throw new ParseException((string)null, "Invalid length " + length);
				}
				this.EnsureAvailable((int)length);
				string result = JsonFormat.T(this.buffer, this.bufferPosition, (int)length, "utf-8");
				this.Advance((int)length, true);
				return result;
			}
			// Stored in metadata[offset + 1] little-endian bytes.
			case 247:
			case 248:
				return this.ReadLittleEndian(metadata[offset + 1]);
			// A length prefix of metadata[offset] bytes, then that many raw bytes.
			case 252:
			{
				long length = this.ReadLittleEndian(metadata[offset]);
				return this.ReadBytes((int)length);
			}
			case 253:
			case 254:
				// A first metadata byte of 247 or 248 means a little-endian value of
				// metadata[offset + 1] bytes. Otherwise realLength, set only by the 254 rewrite
				// above, selects a 1- or 2-byte length prefix for the string.
				if (metadata[offset] == 247 || metadata[offset] == 248)
				{
					return this.ReadLittleEndian(metadata[offset + 1]);
				}
				long charLength;
				if (realLength < 256)
				{
					charLength = (long)this.ReadByte();
				}
				else
				{
					charLength = (long)this.ReadUInt16();
				}
				return this.ReadString((int)charLength);
			// A length prefix of metadata[offset] bytes, then the text.
			case 255:
			{
				long length = this.ReadLittleEndian(metadata[offset]);
				return this.ReadString((int)length);
			}
			default:
				throw new Exception("Unknown MySQL data type " + columnType);
			}
		}

		/// <summary>
		/// Precision 1-2, 3-4 and 5-6 read 1, 2 and 3 big-endian bytes; any other precision reads
		/// nothing and gives 0. Odd precisions drop the last digit: precision 3 with bytes 04 D2
		/// gives 1234 / 10 = 123.
		/// </summary>
		private int ReadFractionalSeconds(int precision)
		{
			int byteCount = 0;
			if (precision == 1 || precision == 2)
			{
				byteCount = 1;
			}
			else if (precision == 3 || precision == 4)
			{
				byteCount = 2;
			}
			else if (precision == 5 || precision == 6)
			{
				byteCount = 3;
			}
			byte[] bytes = this.ReadBytes(byteCount);
			int value = 0;
			for (int i = 0; i < bytes.Length; i++)
			{
				byte b = bytes[i];
				value += ((int)b & 255) << (bytes.Length - 1 - i) * 8;
			}
			if (precision % 2 == 1)
			{
				value /= 10;
			}
			return value;
		}

		/// <summary>
		/// Tests bit index%8 of byte index/8, lowest bit first: index 10 tests mask 4 in byte 1.
		/// </summary>
		private static bool IsBitSet(byte[] bitmap, int index)
		{
			int mask = 1 << index % 8;
			return (((int)bitmap[index / 8] & 255) & mask) != 0;
		}

		/// <summary>
		/// The remaining span goes through Skip, so it must fit in the buffer at once.
		/// </summary>
		private void SkipToEventEnd()
		{
			int remaining = this.nextPosition - this.position;
			this.Skip(remaining);
		}

		private int GetRemainingEventBytes()
		{
			return this.nextPosition - this.position;
		}

		/// <summary>
		/// Indexes PostHeaderLengths directly by event type.
		/// </summary>
		private int GetPostHeaderLength(int type)
		{
			if (this.formatDescription != null)
			{
				return this.formatDescription.PostHeaderLengths[type];
			}
			return -1;
		}
	}
}
