/*
 * Reads nodes of a binary JSON encoding out of a shared byte array and turns scalar payloads into
 * text. JsonValue describes one node and finds its keys and elements by computing entry offsets
 * and handing the bytes it finds to JsonFormat helpers. JsonBuffer is the read cursor those
 * lookups move over the array. TemporalFormatter and DecimalFormatter decode packed temporal
 * values and binary decimals into TemporalValue and DecimalBuffer, then write them as digits into
 * a TextBuffer using the DigitPairs table. JsonObjectEnumerator walks an object's members in index
 * order, pairing each key with a JsonDocument wrapping its value.
 */
using System;

namespace SharePointConnector
{
            /// <summary>
            /// One decoded node: its type tag plus whichever payload its constructor filled.
            /// Containers keep a buffer view, a byte length, an element count and the large-layout
            /// flag, and resolve children lazily through GetElement and GetKeyAt. Fields a
            /// constructor does not set keep their default zero, false or null.
            /// </summary>
            internal class JsonValue
            {
                private JsonType type;
                private JsonBuffer buffer;
                /// <summary>
                /// Filled only by the constructor that takes a JsonType and a long. GetInt64 and
                /// GetLong both return it.
                /// </summary>
                private long longValue;
                private double doubleValue;
                /// <summary>
                /// Upper bound, exclusive, for the index checks in GetElement and GetKeyAt. It also
                /// sizes the key table that GetValueEntryOffset skips for objects.
                /// </summary>
                private int elementCount;
                /// <summary>
                /// Byte length of this node's data, measured from the base position. Child value
                /// and key offsets are checked against it.
                /// </summary>
                private int length;
                private int intValue;
                /// <summary>
                /// Passed to every JsonFormat size and offset helper, so the same index lands on
                /// different entry offsets in the two layouts.
                /// </summary>
                private bool isLarge;

                /// <summary>
                /// Container constructor. count and large must match the bytes in data, because the
                /// entry offsets are computed from them without reading any header.
                /// </summary>
                protected internal JsonValue(JsonType valueType, JsonBuffer data, int dataLength, int count, bool large)
                {
                    type = valueType;
                    buffer = data;
                    length = dataLength;
                    elementCount = count;
                    isLarge = large;
                }

                /// <summary>
                /// Opaque payload: intValue carries the integer argument and the bytes stay
                /// reachable through GetDataBuffer.
                /// </summary>
                protected internal JsonValue(int value, JsonBuffer data, int dataLength)
                {
                    type = JsonType.Opaque;
                    intValue = value;
                    buffer = data;
                    length = dataLength;
                }

                /// <summary>
                /// String node whose bytes are the dataLength bytes of the data view. GetKeyAt
                /// builds keys this way.
                /// </summary>
                protected internal JsonValue(JsonBuffer data, int dataLength)
                {
                    type = JsonType.String;
                    buffer = data;
                    length = dataLength;
                }

                protected internal JsonValue(JsonType valueType, long value)
                {
                    type = valueType;
                    longValue = value;
                }

                protected internal JsonValue(double value)
                {
                    type = JsonType.Double;
                    doubleValue = value;
                }

                /// <summary>
                /// Node that carries only its type and no payload.
                /// </summary>
                protected internal JsonValue(JsonType valueType)
                {
                    type = valueType;
                }

                protected internal JsonType GetValueType()
                {
                    return type;
                }

                protected internal int GetInt()
                {
                    return intValue;
                }

                /// <summary>
                /// Only String and Opaque nodes expose their bytes. Every other type gets null here
                /// even when a buffer was stored, as containers do.
                /// </summary>
                protected internal JsonBuffer GetDataBuffer()
                {
                    if (type == JsonType.String || type == JsonType.Opaque)
                    {
                        return buffer;
                    }
                    return null;
                }

                protected internal double GetDouble()
                {
                    return doubleValue;
                }

                protected internal long GetInt64()
                {
                    return longValue;
                }

                protected internal int GetLength()
                {
                    return length;
                }

                protected internal long GetLong()
                {
                    return longValue;
                }

                protected internal int GetElementCount()
                {
                    return elementCount;
                }

                /// <summary>
                /// Resolves element index by reading its value entry. Inlined types are decoded
                /// straight from the entry. Any other type is stored at an offset relative to the
                /// base position and comes back as a new view over the same byte array. The node's
                /// own buffer is left positioned at the base position.
                /// </summary>
                protected internal JsonValue GetElement(int index)
                {
                    if (index >= elementCount)
                    {
                        throw new System.Exception("JSON wrapper: Invalid index: " + index + ". Index must be within the range of: " + elementCount + ".");
                    }
                    // Entry size from JsonFormat.i. The inlined decode gets this size minus the
                    // one type byte already read.
                    int valueEntrySize = JsonFormat.i(isLarge);
                    int entryOffset = GetValueEntryOffset(index);
                    // Every entry offset and value offset in this node is added to this base
                    // position.
                    int basePosition = JsonFormat.B.Ic(JsonFormat.X);
                    buffer.SetPosition(basePosition + entryOffset);
                    byte valueType = buffer.ReadByte();
                    if (IsInlinedValue(valueType, isLarge))
                    {
                        return JsonFormat.D(valueType, buffer, valueEntrySize - 1);
                    }
                    // Reads the value's offset from the entry just after the type byte.
                    // JsonFormat.o decides the width from isLarge.
                    int valueOffset = JsonFormat.o(buffer, isLarge);
                    // Only types 0 through 3 go through JsonFormat.B.q before the offset check,
                    // using the absolute start of the value.
                    if (valueType == 0 || valueType == 1 || valueType == 2 || valueType == 3)
                    {
                        JsonFormat.B.q(JsonFormat.X + 1, basePosition + valueOffset);
                    }
                    // The value must start past the end of its own entry and not beyond the node's
                    // length. Offset 40 in a 100-byte node passes; offset 120 or an offset inside
                    // the entry table throws.
                    if (length < valueOffset || valueOffset < entryOffset + valueEntrySize)
                    {
                        throw new System.Exception("JSON wrapper: Invalid value offset: " + valueOffset + ". Offset must be within a valid range.");
                    }
                    buffer.SetPosition(basePosition);
                    // The child view starts at base + valueOffset and gets the remaining length -
                    // valueOffset bytes. With length 100 and offset 40 it gets 60 bytes. The
                    // child's exact size is left to JsonFormat.J.
                    JsonBuffer valueBuffer = new JsonBuffer(buffer.GetBuffer(), basePosition + valueOffset, length - valueOffset);
                    return JsonFormat.J(valueType, valueBuffer, length - valueOffset);
                }

                /// <summary>
                /// Returns the key of member index as a String node over the key bytes. Each key
                /// entry holds an offset followed by a 16-bit little-endian length.
                /// </summary>
                protected internal JsonValue GetKeyAt(int index)
                {
                    if (index >= elementCount)
                    {
                        throw new System.Exception("JSON wrapper: Invalid index: " + index + ". Index must be within the range of: " + elementCount + ".");
                    }
                    // The result of this JsonFormat.y call is not used; only the calls that follow
                    // affect the lookup.
                    JsonFormat.y(isLarge);
                    int keyEntrySize = JsonFormat.w(isLarge);
                    int valueEntrySize = JsonFormat.i(isLarge);
                    int entryOffset = GetKeyEntryOffset(index);
                    int basePosition = JsonFormat.B.Ic(JsonFormat.X);
                    buffer.SetPosition(basePosition + entryOffset);
                    int keyOffset = JsonFormat.o(buffer, isLarge);
                    int keyLength = buffer.ReadUInt16LittleEndian();
                    // Key bytes must begin at or after the end of both entry tables. For 3 members
                    // at index 1, entryOffset is 2y + k, and adding the remaining 2 key entries
                    // and 3 value entries gives 2y + 3k + 3v. The key must also end within length.
                    if (keyOffset < entryOffset + (elementCount - index) * keyEntrySize + elementCount * valueEntrySize || length < keyOffset + keyLength)
                    {
                        throw new System.Exception("JSON wrapper: Invalid key offset or length during key extraction.");
                    }
                    buffer.SetPosition(basePosition);
                    // The key view shares the byte array. Its length is the stored key length, not
                    // the rest of the node.
                    return new JsonValue(new JsonBuffer(buffer.GetBuffer(), basePosition + keyOffset, keyLength), keyLength);
                }

                /// <summary>
                /// Key entries follow 2 * y(isLarge) leading bytes and sit back to back, w(isLarge)
                /// bytes each. Index 2 starts at 2y + 2w.
                /// </summary>
                private int GetKeyEntryOffset(int index)
                {
                    return 2 * JsonFormat.y(isLarge) + index * JsonFormat.w(isLarge);
                }

                /// <summary>
                /// Value entries come after the key table for objects only; arrays have no keys.
                /// For an object of 2 members, index 1 is at 2y + 2w + i. In an array it is at 2y +
                /// i.
                /// </summary>
                private int GetValueEntryOffset(int index)
                {
                    int offset = 2 * JsonFormat.y(isLarge);
                    if (type == JsonType.Object)
                    {
                        offset += elementCount * JsonFormat.w(isLarge);
                    }
                    offset += JsonFormat.i(isLarge) * index;
                    return offset;
                }

                /// <summary>
                /// Types 4, 5 and 6 are always decoded from the entry itself. Types 7 and 8 fit
                /// only in the wider large-layout entry. Every other type is stored at an offset.
                /// </summary>
                private static bool IsInlinedValue(byte valueType, bool large)
                {
                    if (valueType == 4 || valueType == 5 || valueType == 6)
                    {
                        return true;
                    }
                    if (valueType == 7 || valueType == 8)
                    {
                        return large;
                    }
                    return false;
                }
            }

            /// <summary>
            /// Read cursor over a byte array. position is an absolute index into the array, so a
            /// view built with a nonzero offset starts reading at that offset.
            /// </summary>
            internal class JsonBuffer
            {
                /** Underlying storage buffer for data. */
                private readonly byte[] data;
                /** Index one past the end of the data. */
                private readonly int limit;
                /** Current read position. */
                private int position;

                /// <summary>
                /// limit is offset + count, one past the last byte of the view. For example, offset
                /// 10 and count 5 give limit 15.
                /// </summary>
                protected internal JsonBuffer(byte[] buffer, int offset, int count)
                {
                    data = buffer;
                    position = offset;
                    limit = position + count;
                }

                /// <summary>
                /// Takes an absolute array index, not a value relative to the view's start.
                /// </summary>
                protected internal void SetPosition(int newPosition)
                {
                    position = newPosition;
                }

                protected internal int GetPosition()
                {
                    return position;
                }

                /// <summary>
                /// Returns the array itself, so views built from it share bytes with this buffer.
                /// </summary>
                protected internal byte[] GetBuffer()
                {
                    return data;
                }

                protected internal int ReadUInt8()
                {
                    return data[position++];
                }

                /// <summary>
                /// Most significant byte first: bytes 01 02 give 258. Used for the decimal digit
                /// groups.
                /// </summary>
                protected internal int ReadUInt16BigEndian()
                {
                    int value = ((data[position] & 0xFF) << 8) | (data[position + 1] & 0xFF);
                    position += 2;
                    return value;
                }

                /// <summary>
                /// Least significant byte first: bytes 01 02 give 513. GetKeyAt reads key lengths
                /// this way.
                /// </summary>
                protected internal int ReadUInt16LittleEndian()
                {
                    int value = (data[position] & 0xFF) | ((data[position + 1] & 0xFF) << 8);
                    position += 2;
                    return value;
                }

                protected internal int ReadUInt24BigEndian()
                {
                    int value = ((data[position] & 0xFF) << 16)
                                 | ((data[position + 1] & 0xFF) << 8)
                                 | (data[position + 2] & 0xFF);
                    position += 3;
                    return value;
                }

                /// <summary>
                /// The result is a signed int, so a first byte of 0x80 or more gives a negative
                /// value. DecimalFormatter relies on this when it XORs with its sign mask.
                /// </summary>
                protected internal int ReadUInt32BigEndian()
                {
                    int value = ((data[position] & 0xFF) << 24)
                                 | ((data[position + 1] & 0xFF) << 16)
                                 | ((data[position + 2] & 0xFF) << 8)
                                 | (data[position + 3] & 0xFF);
                    position += 4;
                    return value;
                }

                protected internal int ReadUInt32LittleEndian()
                {
                    int value = (data[position] & 0xFF)
                                 | ((data[position + 1] & 0xFF) << 8)
                                 | ((data[position + 2] & 0xFF) << 16)
                                 | ((data[position + 3] & 0xFF) << 24);
                    position += 4;
                    return value;
                }

                /// <summary>
                /// Byte i lands at bit 8 * i, so the top bit of the last byte becomes the sign of
                /// the long. This is how negative packed temporal values arrive.
                /// </summary>
                protected internal long ReadUInt64LittleEndian()
                {
                    long value = 0;
                    for (int i = 0; i < 8; ++i)
                    {
                        value |= (long)(data[position + i] & 0xFF) << (8 * i);
                    }
                    position += 8;
                    return value;
                }

                protected internal byte ReadByte()
                {
                    return data[position++];
                }

                /// <summary>
                /// The position moves past count bytes after the ArrayUtil.p call, so the next read
                /// starts right after them.
                /// </summary>
                protected internal byte[] ReadBytes(int count)
                {
                    byte[] result = new byte[count];
                    ArrayUtil.p(data, position, result, 0, count);
                    position += count;
                    return result;
                }

                protected internal void SkipBytes(int count)
                {
                    position += count;
                }
            }

            /// <summary>
            /// Broken-down temporal value. TemporalFormatter's Set methods fill it and its Write
            /// methods read it back, with Kind choosing the output form.
            /// </summary>
            internal sealed class TemporalValue
            {
                public int Year;
                public int Month;
                public int Day;
                public int Hour;
                public int Minute;
                public int Second;
                /// <summary>
                /// Holds the low 24 bits of the packed value; WriteFraction treats this as a
                /// six-digit fraction.
                /// </summary>
                public long Microsecond;

                /// <summary>
                /// Set from the sign of the packed value. Only WriteTime prints it.
                /// </summary>
                public bool IsNegative;
                public TemporalKind Kind;
                /// <summary>
                /// Offset in seconds: WriteDateTime turns 19800 into " +05:30". SetDateTime resets
                /// it to 0.
                /// </summary>
                public int UtcOffset;
            }

            /// <summary>
            /// This class provides functionality for conversion of MySQL time data types.</summary>

            internal sealed class TemporalFormatter
            {
                /// <summary>
                /// These field type codes choose the decoding in SetFromPacked. Timestamp and
                /// datetime share one layout.
                /// </summary>
                private const int FieldTypeTimestamp = 7;
                private const int FieldTypeDate = 10;
                private const int FieldTypeTime = 11;
                private const int FieldTypeDateTime = 12;

                /// <summary>
                /// Reads eight little-endian bytes as one packed long and decodes it by field type
                /// into value. Any other field type throws.
                /// </summary>
                protected internal static void ReadTemporal(JsonBuffer buffer, int fieldType, TemporalValue value)
                {
                    SetFromPacked(value, fieldType, buffer.ReadUInt64LittleEndian());
                }

                private static void SetFromPacked(TemporalValue value, int fieldType, long packed)
                {
                    switch (fieldType)
                    {
                        case FieldTypeTime:
                            SetTime(value, packed);
                            break;
                        case FieldTypeDate:
                            SetDate(value, packed);
                            break;
                        case FieldTypeTimestamp:
                        case FieldTypeDateTime:
                            SetDateTime(value, packed);
                            break;
                        default:
                            throw new System.Exception("JSON wrapper: Unsupported MySQL datetime field type: " + fieldType);
                    }
                }

                /// <summary>
                /// In the packed form the low 24 bits are the fraction. Above them, seconds take 6
                /// bits, minutes the next 6, and hours start at bit 12. For 10:30:15 the integer
                /// part is 10&lt;&lt;12 | 30&lt;&lt;6 | 15 = 42895.
                /// </summary>
                private static void SetTime(TemporalValue value, long packed)
                {
                    // Records the sign, then works on the magnitude, so both part extractors see a
                    // non-negative value.
                    if (value.IsNegative = (packed < 0))
                    {
                        packed = -packed;
                    }
                    long integerPart = GetIntegerPart(packed);
                    value.Year = 0;
                    value.Month = 0;
                    value.Day = 0;
                    // The hour keeps 10 bits (mod 1024), so it can exceed 24; WriteTime widens its
                    // output to fit.
                    value.Hour = (int)((integerPart >> 12) % 1024);
                    value.Minute = (int)((integerPart >> 6) % 64);
                    value.Second = (int)(integerPart % 64);
                    value.Microsecond = GetFractionalPart(packed);
                    value.Kind = TemporalKind.Time;
                }

                /// <summary>
                /// Uses the datetime decoding, so the time fields are filled too. With Kind set to
                /// Date, WriteTemporal ignores them.
                /// </summary>
                private static void SetDate(TemporalValue value, long packed)
                {
                    SetDateTime(value, packed);
                    value.Kind = TemporalKind.Date;
                }

                /// <summary>
                /// The integer part stores hour&lt;&lt;12 | minute&lt;&lt;6 | second in its low 17
                /// bits, the day in the next 5 bits, and year * 13 + month above that. For
                /// 2024-03-05 12:34:56, the 26315 above the day bits gives month 26315 % 13 = 3 and
                /// year 26315 / 13 = 2024.
                /// </summary>
                private static void SetDateTime(TemporalValue value, long packed)
                {
                    if (value.IsNegative = (packed < 0))
                    {
                        packed = -packed;
                    }
                    value.Microsecond = GetFractionalPart(packed);
                    long integerPart = GetIntegerPart(packed);
                    long yearMonthDay = integerPart >> 17;
                    long yearMonth = yearMonthDay >> 5;
                    long timePart = integerPart % (1 << 17);
                    value.Day = (int)(yearMonthDay % 32);
                    value.Month = (int)(yearMonth % 13);
                    value.Year = (int)(yearMonth / 13);
                    value.Second = (int)(timePart % 64);
                    value.Minute = (int)((timePart >> 6) % 64);
                    // The hour is not masked; the 17-bit time part limits it to at most 31.
                    value.Hour = (int)(timePart >> 12);
                    value.Kind = TemporalKind.DateTime;
                    value.UtcOffset = 0;
                }

                private static long GetIntegerPart(long packed)
                {
                    return packed >> 24;
                }

                private static long GetFractionalPart(long packed)
                {
                    // Only correct on a non-negative value; both callers negate before calling.
                    return packed % (1L << 24);
                }

                /// <summary>
                /// Appends value as text. Precision is the number of fraction digits, and 0 omits
                /// the point. None and Error append a single '\0' character; kinds not listed
                /// append nothing.
                /// </summary>
                protected internal static void WriteTemporal(TemporalValue value, TextBuffer builder, int precision)
                {
                    switch (value.Kind)
                    {
                        case TemporalKind.DateTime:
                        case TemporalKind.DateTimeTz:
                            WriteDateTime(value, builder, precision);
                            break;
                        case TemporalKind.Date:
                            WriteDate(value, builder);
                            break;
                        case TemporalKind.Time:
                            WriteTime(value, builder, precision);
                            break;
                        case TemporalKind.None:
                        case TemporalKind.Error:
                            builder.jFF('\0');
                            break;
                    }
                }

                private static void WriteDateTime(TemporalValue value, TextBuffer builder, int precision)
                {
                    WriteDateTimePart(value, builder);
                    if (precision != 0)
                    {
                        WriteFraction(builder, value.Microsecond, precision);
                    }
                    if (value.Kind == TemporalKind.DateTimeTz)
                    {
                        int offset = value.UtcOffset;
                        // Hours are the whole hours of the offset, and minutes come from its
                        // absolute value, e.g. 19800 gives " +05:30".
                        string offsetText = string.Format(" {0:+00}:{1:00}", (offset / 3600), Math.Abs(offset) / 60 % 60);
                        builder.jFF(offsetText);
                    }
                }

                /// <summary>
                /// Writes the year as two digit pairs, so 2024 gives "20" then "24". A year of
                /// 10000 or more makes the first pair out of range, and it prints as "00".
                /// </summary>
                private static void WriteDate(TemporalValue value, TextBuffer builder)
                {
                    WriteTwoDigits(value.Year / 100, builder);
                    WriteTwoDigits(value.Year % 100, builder);
                    builder.jFF('-');
                    WriteTwoDigits(value.Month, builder);
                    builder.jFF('-');
                    WriteTwoDigits(value.Day, builder);
                }

                private static void WriteTime(TemporalValue value, TextBuffer builder, int precision)
                {
                    if (value.IsNegative)
                    {
                        builder.jFF('-');
                    }

                    // The hour is at least two digits wide but grows with its size: 5 prints as
                    // "05" and 838 as "838".
                    WriteDigits(value.Hour, Math.Max(2, CountDigits(value.Hour)), builder);
                    builder.jFF(':');

                    WriteTwoDigits(value.Minute, builder);
                    builder.jFF(':');
                    WriteTwoDigits(value.Second, builder);

                    if (precision != 0)
                    {
                        WriteFraction(builder, value.Microsecond, precision);
                    }
                }

                private static void WriteDateTimePart(TemporalValue value, TextBuffer builder)
                {
                    WriteTwoDigits(value.Year / 100, builder);
                    WriteTwoDigits(value.Year % 100, builder);
                    builder.jFF('-');

                    WriteTwoDigits(value.Month, builder);
                    builder.jFF('-');

                    WriteTwoDigits(value.Day, builder);
                    builder.jFF(' ');

                    WriteTwoDigits(value.Hour, builder);
                    builder.jFF(':');

                    WriteTwoDigits(value.Minute, builder);
                    builder.jFF(':');

                    WriteTwoDigits(value.Second, builder);
                }

                /// <summary>
                /// Values outside 0..99 print as "00". This also keeps the DigitPairs lookup in
                /// range.
                /// </summary>
                private static void WriteTwoDigits(int number, TextBuffer builder)
                {
                    if (number < 0 || number >= 100)
                    {
                        number = 0;
                    }
                    WriteDigitPair(number, builder);
                }

                /// <summary>
                /// The microsecond value has six digits, so 6 - precision of its low digits are
                /// dropped. 123456 at precision 3 gives ".123".
                /// </summary>
                private static void WriteFraction(TextBuffer builder, long fraction, int precision)
                {
                    builder.jFF('.');
                    for (int i = 6 - precision; i > 0; i--)
                    {
                        fraction /= 10;
                    }

                    WriteDigits(fraction, precision, builder);
                }

                /// <summary>
                /// Used to size output in WriteTime and to find leading zero digits in
                /// RemoveLeadingZeroes.
                /// </summary>
                protected internal static int CountDigits(long number)
                {
                    return AttributeMatcher.DR(number).Length;
                }

                /// <summary>
                /// Writes exactly digitCount characters, filling from the right. An odd count takes
                /// one low digit alone, then two-digit pairs. Missing high digits become zeros and
                /// any digits beyond the count are dropped: 7 with 3 gives "007", and 1234 with 2
                /// gives "34".
                /// </summary>
                protected internal static void WriteDigits(long number, int digitCount, TextBuffer builder)
                {
                    char[] digits = new char[digitCount];
                    int remaining = digitCount;
                    if (digitCount % 2 != 0)
                    {
                        digits[--remaining] = (char)('0' + (int)number % 10);
                        number = number / 10;
                    }
                    while (remaining > 0)
                    {
                        remaining -= 2;
                        ArrayUtil.p(GetDigitPair((int)number % 100), 0, digits, remaining, 2);
                        number = number / 100;
                    }

                    builder.Oc(digits, 0, digits.Length);
                }

                private static void WriteDigitPair(int number, TextBuffer builder)
                {
                    DigitPairs.WriteDigitPair(number, builder);
                }

                private static char[] GetDigitPair(int number)
                {
                    return DigitPairs.GetDigitPair(number);
                }
            }

            /// <summary>
            /// Decimal held in base one billion: each word stores nine decimal digits. The fraction
            /// words are left-aligned, so .45 is stored as 450000000. Nine words allow at most 81
            /// digits before reading truncates.
            /// </summary>
            internal sealed class DecimalBuffer
            {
                public int integerDigits;         /* Number of digits before the point */
                public int fractionDigits;        /* Number of digits after the point */
                public int capacity;              /* Number of words available */
                public bool isNegative;           /* Flag: true means negative decimal */

                public int[] words;               /* Groups of nine decimal digits */
                /// <summary>
                /// Set by RemoveLeadingZeroes, WriteDecimal starts reading words at this index.
                /// </summary>
                public int leadingWordIndex;      /* Index to normalized value */
                /// <summary>
                /// Count of words filled by ReadDecimalCore.
                /// </summary>
                public int wordCount;             /* Number of words in use */
                internal DecimalBuffer()
                {
                    words = new int[9];
                    capacity = words.Length;
                }
            }

            internal sealed class DecimalFormatter
            {
                /// <summary>
                /// The first two bytes are precision and scale, and the rest must be exactly the
                /// binary size they imply. Precision 10 with scale 2 has 8 integer digits (4 bytes)
                /// and 2 fraction digits (1 byte), so length must be 7. Returns the truncation code
                /// from ReadDecimalCore.
                /// </summary>
                protected internal static int ReadDecimalBinary(JsonBuffer buffer, int length, DecimalBuffer value)
                {
                    if (length < 2)
                    {
                        throw new System.Exception("JSON wrapper: Binary data length is too short.");
                    }

                    int precision = buffer.ReadByte();
                    int scale = buffer.ReadByte();

                    if (GetBinarySize(precision, scale) != length - 2)
                    {
                        throw new System.Exception("JSON wrapper: Mismatch in binary data size and expected size.");
                    }
                    return ReadDecimal(buffer, value, precision, scale, true);
                }

                /// <summary>
                /// Writes value as text and returns 0 when complete, 1 when fraction digits were
                /// cut and 2 when integer digits were cut. A nonzero fixedPrecision gives a
                /// fixed-width result: the integer part is zero-padded to fixedPrecision -
                /// fixedDecimals and the fraction is padded to fixedDecimals. Otherwise output is
                /// trimmed to fit bufferLength less one.
                /// </summary>
                protected internal static int WriteDecimal(DecimalBuffer value, TextBuffer builder, int bufferLength, int fixedPrecision, int fixedDecimals)
                {
                    int integerDigits = RemoveLeadingZeroes(value);
                    int[] words = value.words;
                    int wordIndex = value.leadingWordIndex;
                    int fixedIntegerDigits = fixedPrecision != 0 ? fixedPrecision - fixedDecimals : 0;
                    int integerLength = Math.Max(1, fixedPrecision != 0 ? fixedIntegerDigits : integerDigits);
                    int fractionDigits = value.fractionDigits;
                    int fractionLength = fixedPrecision != 0 ? fixedDecimals : fractionDigits;
                    // Predicted width: sign, integer part of at least one digit, point, fraction.
                    // -123.45 gives 1 + 3 + 1 + 2 = 7.
                    int length = (value.isNegative ? 1 : 0)
                        + integerLength + (fractionDigits != 0 ? 1 : 0) + fractionLength;
                    int result = 0;

                    if (fixedPrecision != 0)
                    {
                        if (fractionDigits > fixedDecimals)
                        {
                            result = 1;
                            fractionDigits = fixedDecimals;
                        }
                        if (integerDigits > fixedIntegerDigits)
                        {
                            result = 2;
                            integerDigits = fixedIntegerDigits;
                        }
                    }
                    else if (length > --bufferLength)
                    {
                        int excess = length - bufferLength;
                        result = fractionDigits != 0 && excess <= fractionDigits + 1 ? 1 : 2;
                        if (fractionDigits != 0 && excess >= fractionDigits + 1)
                        {
                            --excess;
                        }
                        if (excess > fractionDigits)
                        {
                            integerDigits = integerDigits - (excess - fractionDigits);
                            fractionDigits = 0;
                        }
                        else
                            fractionDigits -= excess;
                        fractionLength = fractionDigits;
                    }

                    if (value.isNegative)
                        builder.jFF('-');

                    if (fixedPrecision != 0)
                    {
                        // When the integer part is empty, one fewer pad is written because the
                        // lone '0' below fills that place.
                        int padding = integerLength - integerDigits;
                        if (integerDigits == 0)
                        {
                            padding--;
                        }
                        while (padding > 0)
                        {
                            builder.jFF('0');
                            padding--;
                        }
                    }
                    if (integerDigits != 0)
                    {
                        // The first word holds integerDigits % 9 digits. It is reduced modulo that
                        // power of ten in case truncation left higher digits in it.
                        int leadingDigits = integerDigits % 9;
                        if (leadingDigits != 0)
                        {
                            int part = words[wordIndex++];
                            if (part >= Powers10[leadingDigits])
                                part %= Powers10[leadingDigits];
                            TemporalFormatter.WriteDigits(part, leadingDigits, builder);
                            integerDigits -= leadingDigits;
                        }

                        while (integerDigits > 0)
                        {
                            TemporalFormatter.WriteDigits(words[wordIndex++], 9, builder);
                            integerDigits -= 9;
                        }

                        // A leftover here means the digit count and the words disagree.
                        if (integerDigits != 0)
                            throw new System.Exception("JSON wrapper: Error occurred while converting integer part of decimal to string.");
                    }
                    else
                        builder.jFF('0');

                    if (fractionDigits != 0)
                    {
                        int trailingZeroes = fractionLength - fractionDigits;
                        builder.jFF('.');
                        for (; fractionDigits >= 9; fractionDigits -= 9)
                            TemporalFormatter.WriteDigits(words[wordIndex++], 9, builder);
                        if (fractionDigits < 0 || fractionDigits >= 9)
                            throw new System.Exception("JSON wrapper: Error occurred while converting fractional part of decimal to string.");

                        // The last fraction word is left-aligned, so dividing by 10^(9 - digits)
                        // keeps just the wanted digits: 450000000 with 2 digits gives 45.
                        if (fractionDigits > 0)
                            TemporalFormatter.WriteDigits(DivideByPowerOfTen(words[wordIndex++], 9 - fractionDigits), fractionDigits, builder);

                        // Only fixed-width output can need these zeros; otherwise fractionLength
                        // equals fractionDigits.
                        for (int i = 0; i < trailingZeroes; i++)
                            builder.jFF('0');
                    }
                    return result;
                }

                private static int GetBinarySize(int precision, int scale)
                {
                    return ComputeBinarySize(precision, scale);
                }

                /// <summary>
                /// Each full group of nine digits takes 4 bytes and a leftover group takes
                /// DigitsToBytes bytes, for the integer and fraction parts separately. A negative
                /// scale, a precision of zero or less, or a scale greater than the precision
                /// throws.
                /// </summary>
                private static int ComputeBinarySize(int precision, int scale)
                {
                    if (scale < 0 || precision <= 0 || scale > precision)
                    {
                        throw new System.Exception("JSON wrapper: Invalid precision and scale values for decimalBinSizeInline.");
                    }
                    int integerDigits = precision - scale;
                    int integerWords = integerDigits / 9;
                    int integerRemainder = integerDigits - integerWords * 9;
                    int fractionWords = scale / 9;
                    int fractionRemainder = scale - fractionWords * 9;

                    return integerWords * 4 + DigitsToBytes[integerRemainder] + fractionWords * 4 + DigitsToBytes[fractionRemainder];
                }

                private static int ReadDecimal(JsonBuffer buffer, DecimalBuffer value, int precision, int scale, bool keepZeroWords)
                {
                    return ReadDecimalCore(buffer, value, precision, scale, keepZeroWords);
                }

                /// <summary>
                /// Decodes the sign-encoded binary decimal into value.words, integer words first
                /// and then fraction words. Returns 0, or 1 or 2 when the fraction or the integer
                /// part had to be truncated to fit value.capacity.
                /// </summary>
                private static int ReadDecimalCore(JsonBuffer buffer, DecimalBuffer value, int precision, int scale, bool keepZeroWords)
                {
                    int result = 0;

                    int integerDigits = precision - scale;
                    int integerWords = integerDigits / 9;
                    int fractionWords = scale / 9;
                    int integerRemainder = integerDigits - integerWords * 9;
                    int fractionRemainder = scale - fractionWords * 9;
                    int integerWordsNeeded = integerWords + (integerRemainder > 0 ? 1 : 0);
                    int fractionWordsNeeded = fractionWords + (fractionRemainder > 0 ? 1 : 0);
                    int[] words = value.words;
                    int wordIndex = 0;

                    int startPosition = buffer.GetPosition();
                    // A set high bit on the first byte means non-negative (mask 0). A clear bit
                    // means negative (mask -1): every digit byte is stored inverted, and the XOR
                    // with the mask restores it.
                    int mask = (buffer.ReadByte() & 0x80) != 0 ? 0 : -1;
                    // The byte was only peeked; the position is restored so ReadBytes takes the
                    // whole number.
                    buffer.SetPosition(startPosition);

                    int binarySize = ComputeBinarySize(precision, scale);
                    byte[] bytes = buffer.ReadBytes(binarySize);
                    // The copy gets its high bit flipped so the first digit group reads as plain
                    // digits. Later reads go through a buffer over this copy.
                    bytes[0] ^= (byte)0x80;

                    buffer = new JsonBuffer(bytes, 0, binarySize);
                    // If even the integer words exceed capacity, only capacity integer words are
                    // kept and the fraction is dropped (code 2). Otherwise the fraction words are
                    // shrunk to fit (code 1).
                    if (integerWordsNeeded + fractionWordsNeeded > value.capacity)
                    {
                        if (integerWordsNeeded > value.capacity)
                        {
                            integerWordsNeeded = value.capacity;
                            fractionWordsNeeded = 0;
                            result = 2;
                        }
                        else
                        {
                            fractionWordsNeeded = value.capacity - integerWordsNeeded;
                            result = 1;
                        }
                    }
                    else
                    {
                        result = 0;
                    }
                    if (result > 0)
                    {
                        if (integerWordsNeeded < integerWords + (integerRemainder > 0 ? 1 : 0))
                        {
                            // Skips the leading partial group and the most significant full words
                            // so the lowest integer words remain. It then reads only full words.
                            buffer.SkipBytes(DigitsToBytes[integerRemainder] + 4 * (integerWords - integerWordsNeeded));
                            integerRemainder = fractionRemainder = fractionWords = 0;
                            integerWords = integerWordsNeeded;
                        }
                        else
                        {
                            fractionRemainder = 0;
                            fractionWords = fractionWordsNeeded;
                        }
                    }
                    value.isNegative = mask != 0;
                    value.integerDigits = integerWords * 9 + integerRemainder;
                    value.fractionDigits = fractionWords * 9 + fractionRemainder;
                    if (integerRemainder != 0)
                    {
                        int byteCount = DigitsToBytes[integerRemainder];
                        int digit = 0;
                        switch (byteCount)
                        {
                            case 1: digit = buffer.ReadUInt8(); break;
                            case 2: digit = buffer.ReadUInt16BigEndian(); break;
                            case 3: digit = buffer.ReadUInt24BigEndian(); break;
                            case 4: digit = buffer.ReadUInt32BigEndian(); break;
                            default: throw new System.Exception("JSON wrapper: Invalid digit length during conversion.");
                        }
                        // MaskToBytes removes the high bits that the XOR with -1 sets. Byte 0xFA
                        // inverted and masked to one byte gives 5.
                        words[wordIndex] = MaskToBytes(digit ^ mask, byteCount);
                        if (words[wordIndex] >= Powers10[integerRemainder + 1])
                        {
                            throw new System.Exception("JSON wrapper: Digit value exceeds allowed range.");
                        }

                        // A zero leading group is dropped unless keepZeroWords, and its digits are
                        // taken off integerDigits. ReadDecimalBinary always passes true.
                        if (words[wordIndex] != 0 || keepZeroWords)
                        {
                            ++wordIndex;
                        }
                        else
                        {
                            value.integerDigits -= integerRemainder;
                        }
                    }
                    // Each full word is 4 big-endian bytes and must not exceed 999999999.
                    int endPosition = buffer.GetPosition() + integerWords * 4;
                    while (buffer.GetPosition() < endPosition)
                    {
                        words[wordIndex] = buffer.ReadUInt32BigEndian() ^ mask;
                        if (words[wordIndex] > 999999999)
                        {
                            throw new System.Exception("JSON wrapper: Digit value exceeds allowed range.");
                        }
                        if (words[wordIndex] != 0 || keepZeroWords)
                        {
                            ++wordIndex;
                        }
                        else
                        {
                            value.integerDigits -= 9;
                        }
                    }
                    if (value.integerDigits < 0)
                    {
                        throw new System.Exception("JSON wrapper: Invalid integer part length.");
                    }
                    endPosition = buffer.GetPosition() + fractionWords * 4;
                    while (buffer.GetPosition() < endPosition)
                    {
                        words[wordIndex] = buffer.ReadUInt32BigEndian() ^ mask;
                        if (words[wordIndex] > 999999999)
                        {
                            throw new System.Exception("JSON wrapper: Digit value exceeds allowed range.");
                        }
                        ++wordIndex;
                    }
                    if (fractionRemainder != 0)
                    {
                        int byteCount = DigitsToBytes[fractionRemainder];
                        int digit = 0;
                        switch (byteCount)
                        {
                            case 1: digit = buffer.ReadUInt8(); break;
                            case 2: digit = buffer.ReadUInt16BigEndian(); break;
                            case 3: digit = buffer.ReadUInt24BigEndian(); break;
                            case 4: digit = buffer.ReadUInt32BigEndian(); break;
                            default: throw new System.Exception("JSON wrapper: Invalid digit length during conversion.");
                        }
                        // The partial fraction group is scaled to be left-aligned: a two-digit 45
                        // becomes 450000000, which is what WriteDecimal's division expects.
                        words[wordIndex] = MaskToBytes(digit ^ mask, byteCount) * Powers10[9 - fractionRemainder];
                        ++wordIndex;
                    }
                    value.wordCount = wordIndex;
                    // No digits left means zero: SetZero stores a single 0 integer digit and
                    // clears the sign, so zero never prints as "-0".
                    if (value.integerDigits == 0 && value.fractionDigits == 0)
                    {
                        SetZero(value);
                    }
                    return result;
                }

                /// <summary>
                /// Keeps only the low byteCount bytes. A four-byte group is returned as it is.
                /// </summary>
                private static int MaskToBytes(int number, int byteCount)
                {
                    return byteCount < 4 ? number & ((1 << (8 * byteCount)) - 1) : number;
                }

                private static void SetZero(DecimalBuffer value)
                {
                    value.words[0] = 0;
                    value.integerDigits = 1;
                    value.fractionDigits = 0;
                    value.isNegative = false;
                }

                /// <summary>
                /// Returns the number of significant integer digits and sets leadingWordIndex to
                /// the first nonzero integer word. For integerDigits 12 with words [123,
                /// 456789012], the count rounds up to 18 and then drops the six unused digits of
                /// 123, giving 12. If every integer word is zero it returns 0.
                /// </summary>
                private static int RemoveLeadingZeroes(DecimalBuffer value)
                {
                    int integerDigits = WordsForDigits(value.integerDigits) * 9;
                    int[] words = value.words;
                    int wordIndex = 0;

                    for (; integerDigits > 0 && words[wordIndex] == 0; wordIndex++, integerDigits -= 9)
                    {
                    }

                    if (integerDigits > 0)
                    {
                        int digitCount = TemporalFormatter.CountDigits(words[wordIndex]);
                        if (digitCount > 9)
                            throw new System.Exception("JSON wrapper: Invalid digit count while removing leading zeroes.");

                        integerDigits -= 9 - digitCount;
                        if (integerDigits <= 0)
                            throw new System.Exception("JSON wrapper: Invalid digit count while removing leading zeroes.");
                    }
                    value.leadingWordIndex = wordIndex;
                    return integerDigits;
                }

                /// <summary>
                /// Ceiling division by nine: 10 digits need 2 words.
                /// </summary>
                private static int WordsForDigits(int digits)
                {
                    return (digits + 9 - 1) / 9;
                }

                /// <summary>
                /// Integer division by 10^pow: 0 through 8 use constant divisors and any higher pow
                /// uses Powers10. Negative input throws.
                /// </summary>
                private static int DivideByPowerOfTen(int a, int pow)
                {
                    if (a < 0)
                    {
                        throw new Exception("JSON wrapper: Negative input value for divByPow10.");
                    }

                    switch (pow)
                    {
                        case 0: return a / 1;
                        case 1: return a / 10;
                        case 2: return a / 100;
                        case 3: return a / 1000;
                        case 4: return a / 10000;
                        case 5: return a / 100000;
                        case 6: return a / 1000000;
                        case 7: return a / 10000000;
                        case 8: return a / 100000000;
                        default: return a / Powers10[pow];
                    }
                }

                /// <summary>
                /// Powers of ten from 10^0 to 10^9, indexed by exponent.
                /// </summary>
                private static int[] Powers10 = new int[] { 1, 10, 100, 1000, 10000, 100000, 1000000, 10000000, 100000000, 1000000000 };
                /// <summary>
                /// Bytes needed to store 0 to 9 leftover digits, as in the binary decimal format.
                /// </summary>
                private static int[] DigitsToBytes = new int[] { 0, 1, 1, 2, 2, 3, 3, 4, 4, 4 };
            }

            /// <summary>
            /// Precomputed characters "00" to "99", so digits are written two at a time without
            /// division per digit.
            /// </summary>
            internal sealed class DigitPairs
            {
                private static char[][] pairs;

                static DigitPairs()
                {
                    pairs = new char[100][];
                    for (int i = 0; i < 100; i++)
                    {
                        pairs[i] = new char[2];
                        pairs[i][0] = (char)('0' + i / 10);
                        pairs[i][1] = (char)('0' + i % 10);
                    }
                }

                protected internal static void WriteDigitPair(int number, TextBuffer builder)
                {
                    builder.jFF(pairs[number][0]).jFF(pairs[number][1]);
                }

                /// <summary>
                /// Returns the table's own two-character array, not a copy. A number outside 0..99
                /// fails with an index error.
                /// </summary>
                protected internal static char[] GetDigitPair(int number)
                {
                    return pairs[number];
                }

            }

            /// <summary>
            /// Forward iterator over an object node's members. Call MoveNext before reading
            /// CurrentKey or CurrentValue; until then both are null.
            /// </summary>
            internal sealed class JsonObjectEnumerator
            {
                private JsonDocument document;

                private JsonValue value;

                private int index;

                private JsonKey currentKey;

                private JsonDocument currentValue;

                protected internal JsonObjectEnumerator(JsonDocument source, bool fromStart)
                {
                    document = source;
                    value = source.y();
                    // Starting from the end puts the index at the element count, so HasNext is
                    // false at once.
                    index = fromStart ? 0 : value.GetElementCount();
                }

                protected internal bool HasNext()
                {
                    return index < value.GetElementCount();
                }

                /// <summary>
                /// Loads the member at the current index first and then advances, so after a true
                /// result the current pair is the one just passed.
                /// </summary>
                protected internal bool MoveNext()
                {
                    if (index < value.GetElementCount())
                    {
                        LoadCurrent();
                        index++;
                        return true;
                    }
                    return false;
                }

                protected internal JsonKey CurrentKey()
                {
                    return currentKey;
                }

                protected internal JsonDocument CurrentValue()
                {
                    return currentValue;
                }

                private void LoadCurrent()
                {
                    if (index >= value.GetElementCount())
                    {
                        throw new System.Exception("JSON wrapper: Invalid index: " + index + ". Index must be within the range of: "
                            + value.GetElementCount() + ".");
                    }
                    JsonValue key = value.GetKeyAt(index);
                    JsonValue element = value.GetElement(index);
                    // The key node is String-typed, so GetDataBuffer returns its byte view here.
                    currentKey = new JsonKey(key.GetDataBuffer(), key.GetLength());
                    // The value is wrapped together with document.f(), so every member's
                    // JsonDocument shares that part of its parent.
                    currentValue = new JsonDocument(element, document.f());
                }
            }

            /// <summary>
            /// Bytes and length of one object key, as taken from GetKeyAt. The buffer shares the
            /// node's byte array.
            /// </summary>
            internal sealed class JsonKey
            {
                public readonly JsonBuffer Data;
                public readonly int Length;

                public JsonKey(JsonBuffer data, int length)
                {
                    Data = data;
                    Length = length;
                }
            }
}
