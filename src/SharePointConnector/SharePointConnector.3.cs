/*
 * Holds several independent helpers: a signed duration kept as whole seconds plus nanoseconds with
 * clock-style formatting, a cache of fixed-offset time zones keyed by an hhmm integer, expansion
 * of %APPDATA% and %PROGRAMFILES% path prefixes, a case-insensitive wildcard matcher, a
 * hash-chained string interning pool, and chunked byte/char transcoders that push output into
 * sinks. The transcoders reuse one output array per instance, so each sink call must finish with
 * the data before the next conversion overwrites it. UriParts wraps System.Uri but recovers the
 * authority's written casing and whether a root path was really present. The path expander and
 * time zone resolver guard their own lazily built state with locks.
 */
using System;
using System.Text;
using System.Runtime.ExceptionServices;

namespace SharePointConnector
{
    /// <summary>
    /// Stores a duration as signed whole seconds plus a signed nanosecond remainder; the component
    /// accessors derive days, hours, minutes and seconds from the seconds total on demand.
    /// </summary>
    internal sealed class Duration : DurationBase
    {
        private int totalSeconds;
        private int nanoseconds;

        /// <summary>
        /// Folds the components into one seconds count and applies the sign to both parts, so a
        /// negative 1h30m becomes totalSeconds -5400. The arithmetic is int, so day counts above
        /// 24855 overflow.
        /// </summary>
        protected internal Duration(bool negative, int days, int hours, int minutes, int seconds, int nanos)
        {
            // For 1 day 2h 3m 4s: 86400 + 7200 + 180 + 4 = 93784.
            totalSeconds = days * 24 * 3600 + hours * 3600 + minutes * 60 + seconds;
            nanoseconds = nanos;
            if (negative)
            {
                totalSeconds = -totalSeconds;
                nanoseconds = -nanoseconds;
            }
        }

        /// <summary>
        /// Takes an already combined seconds total and nanosecond remainder as given, with no
        /// normalization or sign handling.
        /// </summary>
        protected internal Duration(int seconds, int nanos)
        {
            totalSeconds = seconds;
            nanoseconds = nanos;
        }

        /// <summary>
        /// Integer division truncates toward zero, so for negative durations every component is
        /// negative or zero: totalSeconds -93784 gives Days -1, Hours -2, Minutes -3, Seconds -4.
        /// </summary>
        public override int Days()
        {
            return totalSeconds / 24 / 3600;
        }

        public override int Hours()
        {
            return totalSeconds / 3600 % 24;
        }

        public override int Minutes()
        {
            return totalSeconds / 60 % 60;
        }

        public override int Seconds()
        {
            return totalSeconds % 60;
        }

        public override int Milliseconds()
        {
            // Truncates to whole milliseconds: 1,999,999 ns gives 1.
            return nanoseconds / 1000000;
        }

        public override long FractionNanoseconds()
        {
            return (long)nanoseconds;
        }

        public override TimeSpan ToTimeSpan()
        {
            // A tick is 100 ns, so seconds scale by 10,000,000 and nanoseconds divide by 100,
            // dropping anything below a tick: 2 s and 250 ns give 20,000,002 ticks. The seconds
            // are widened to long before multiplying so the product does not overflow int.
            return TimeSpan.FromTicks((long)totalSeconds * 10000000L + (long)nanoseconds / 100L);
        }

        public override string Format(DurationBase.FormatOptions options)
        {
            TextBuffer builder = new TextBuffer(23);
            int days;
            int hours;
            int minutes;
            int seconds;
            // Components are computed from the absolute value so the sign appears once, as a
            // leading minus; that sign is taken from the seconds part alone.
            int absSeconds = Math.Abs(totalSeconds);
            if (totalSeconds < 0)
            {
                builder.Append("-");
            }

            // Bit 1 of the flags selects a separate day field; without it hours absorb whole days.
            // For 93784 seconds the output is "1" + DaySeparator + "02:03:04" with the flag and
            // "26:03:04" without.
            if ((options.Flags & 1) != 0)
            {
                days = absSeconds / 24 / 3600;
                hours = absSeconds / 3600 % 24;
                builder.Append((object)days).Append(options.DaySeparator);
            }
            else
            {
                days = 0;
                hours = absSeconds / 3600;
            }

            minutes = absSeconds / 60 % 60;
            seconds = absSeconds % 60;
            // Each field is zero-padded to two digits; hours may still run to three or more digits
            // when days are not split off.
            builder.Append((hours < 10 ? "0" : "")).Append((object)hours).Append((minutes < 10 ? ":0" : ":")).Append((object)minutes).Append((seconds < 10 ? ":0" : ":")).Append((object)seconds);
            int absNanos = Math.Abs(nanoseconds);
            // The fraction is written only when nonzero, formatted by the base class helper from
            // the absolute nanosecond value.
            if (absNanos > 0)
            {
                DurationBase.AppendFraction(builder, absNanos);
            }

            return builder.ToString();
        }

        /// <summary>
        /// XORs the two stored parts; for example 5 s and 5 ns hash to 0.
        /// </summary>
        public override int GetHashCode()
        {
            int secondsPart = totalSeconds;
            int nanosPart = nanoseconds;
            return secondsPart ^ nanosPart;
        }

        /// <summary>
        /// Orders Duration instances by seconds first and breaks ties by nanoseconds, returning
        /// only -1, 0 or 1; any other DurationBase subtype is compared by the base implementation.
        /// </summary>
        public override int CompareTo(DurationBase other)
        {
            if (other is Duration)
            {
                int mine = totalSeconds;
                int theirs = ((Duration)other).totalSeconds;
                if (mine > theirs)
                {
                    return 1;
                }

                if (mine < theirs)
                {
                    return -1;
                }

                int difference = nanoseconds - ((Duration)other).nanoseconds;
                if (difference > 0)
                {
                    return 1;
                }

                if (difference < 0)
                {
                    return -1;
                }

                return 0;
            }
            else
            {
                return base.CompareTo(other);
            }
        }
    }

    /// <summary>
    /// Hands out one custom TimeZoneInfo per integer offset, creating it on first request and
    /// caching it for later calls.
    /// </summary>
    internal sealed class TimeZoneResolver
    {
        private LookupTable<int, TimeZoneInfo> cache;

        public TimeZoneResolver()
        {
            cache = new LookupTable<int, TimeZoneInfo>();
        }

        /// <summary>
        /// The offset is read as a signed hhmm number: 530 means +05:30 and -800 means -08:00.
        /// </summary>
        public TimeZoneInfo GetTimeZone(int offset)
        {
            // Offsets already cached return here without taking the lock.
            TimeZoneInfo zone = cache.Get(offset);
            if (zone != null)
            {
                return zone;
            }

            lock (cache)
            {
                // Checked again under the lock so two threads that both missed above create and
                // store only one zone for the offset.
                zone = cache.Get(offset);
                if (zone != null)
                {
                    return zone;
                }

                int value = offset;
                // C# remainder keeps the dividend's sign, so -530 gives -5*3600 + -30*60 = -19800
                // seconds, mirroring +530 at 19800. The id is the raw offset text, such as "UTC
                // -530", used as id and both display names.
                int offsetSeconds = value / 100 * 3600 + value % 100 * 60;
                string id = "UTC " + value;
                zone = TimeZoneInfo.CreateCustomTimeZone(id, TimeSpan.FromSeconds((double)offsetSeconds), id, id);
                cache.Set(offset, zone);
            }

            return zone;
        }
    }

    /// <summary>
    /// Expands a leading %APPDATA% or %PROGRAMFILES% token in a path into the matching system
    /// folder.
    /// </summary>
    internal class PathVariableExpander
    {
        private static ItemList<PathVariable> variables;
        private static object syncRoot = new object();

        /// <summary>
        /// Returns the application data folder, falling back to the relative "./app_data/" when the
        /// platform reports none and AttributeMatcher reports the OS name as Windows; on other
        /// systems an empty result is returned as is.
        /// </summary>
        public static string GetAppDataFolder()
        {
            string osName = AttributeMatcher.GetOsName();
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            if (AttributeMatcher.IsNullOrEmpty(folder) && osName.Equals("Windows"))
            {
                folder = "./app_data/";
            }

            return folder;
        }

        /// <summary>
        /// Null or empty input is returned unchanged. The token test uses an upper-cased copy, so
        /// "%appdata%\logs" matches, while the remainder is sliced from the trimmed original to
        /// keep its casing.
        /// </summary>
        public static string ExpandPath(string path)
        {
            if (AttributeMatcher.IsNullOrEmpty(path))
            {
                return path;
            }

            lock (syncRoot)
            {
                // The variable list is built once, on first use, under syncRoot; the folder
                // lookups happen at that moment and are not refreshed later.
                if (variables == null)
                {
                    variables = new ItemList<PathVariable>();
                    variables.Add(new PathVariable("%APPDATA%", GetAppDataFolder()));
                    variables.Add(new PathVariable("%PROGRAMFILES%", GetProgramFilesFolder()));
                }
            }

            path = AttributeMatcher.Trim(path);
            string upperPath = path.ToUpper();

            using (ItemEnumerator<PathVariable> enumerator = variables.GetItemEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    PathVariable variable = enumerator.Current;
                    // Tokens are tried in insertion order, %APPDATA% first; a path starting with
                    // neither falls through and is returned trimmed but otherwise unchanged.
                    if (!upperPath.StartsWith(variable.Token))
                    {
                        continue;
                    }

                    string rest = StringHelper.Slice(path, variable.Token.Length);
                    // A token must be followed by the end of the path or a separator, so
                    // "%APPDATA%X" is not expanded; that one separator is dropped because a
                    // platform separator is inserted below.
                    if (rest.Length > 0)
                    {
                        if (rest[0] != '/' && rest[0] != '\\')
                        {
                            continue;
                        }

                        rest = StringHelper.Slice(rest, 1);
                    }

                    string folder = variable.Value;
                    // With folder "C:\Data\" and path "%APPDATA%\logs" the result is "C:\Data" +
                    // separator + "logs". An empty folder yields just the remainder, and a bare
                    // token yields the folder plus a trailing separator.
                    return AttributeMatcher.IsNullOrEmpty(folder) ? rest : TrimTrailingSeparator(folder) + PathSeparator.GetSeparator() + rest;
                }
            }

            return path;
        }

        private static string GetProgramFilesFolder()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
        }

        /// <summary>
        /// Removes at most one trailing slash or backslash.
        /// </summary>
        private static string TrimTrailingSeparator(string folder)
        {
            if (folder.EndsWith("/") || folder.EndsWith("\\"))
            {
                folder = StringHelper.Slice(folder, 0, folder.Length - 1);
            }

            return folder;
        }
    }

    internal sealed class PathVariable
    {
        public readonly string Token;
        public readonly string Value;

        public PathVariable(string token, string value)
        {
            Token = token;
            Value = value;
        }
    }

    /// <summary>
    /// Matches text against a wildcard pattern in which '*' spans any run of characters, '?'
    /// exactly one, and &lt;...&gt; one character from a set of single characters and ranges such
    /// as a-z; every other pattern character must match literally.
    /// </summary>
    internal class GlobMatcher
    {
        internal static char NegationChar = '^';
        internal static char ClassOpenChar = '<';
        internal static char ClassCloseChar = '>';

        /// <summary>
        /// Both sides are lower-cased first, making the match case-insensitive; MatchesPattern
        /// itself is case-sensitive.
        /// </summary>
        public static bool IsMatch(string text, string pattern)
        {
            return MatchesPattern(text.ToLower(), pattern.ToLower());
        }

        public static bool MatchesPattern(string text, string pattern)
        {
            char rangeEnd;
            int patternIndex = 0;
            int textIndex = 0;
            while (true)
            {
                // Pattern exhausted: succeed only if the text is exhausted too.
                if (pattern.Length == patternIndex)
                {
                    if (text.Length != textIndex)
                    {
                        return false;
                    }

                    return true;
                }
                else if (text.Length == textIndex && pattern[patternIndex] != '*')
                {
                    // Text ran out while the pattern still needs a character; only '*' can match
                    // empty text. This check also keeps the later text[textIndex] reads in range.
                    return false;
                }

                if (pattern[patternIndex] == '*')
                {
                    patternIndex++;
                    // A trailing '*' matches whatever text remains.
                    if (pattern.Length == patternIndex)
                    {
                        return true;
                    }
                    else
                    {
                        // Otherwise the rest of the pattern is tried against each suffix of the
                        // text, shortest skip first, down to the empty suffix; for "*.txt" on
                        // "a.txt" the suffixes "a.txt" then ".txt" are tried and the second
                        // matches.
                        while (true)
                        {
                            if (MatchesPattern(text.Substring(textIndex), pattern.Substring(patternIndex)))
                            {
                                return true;
                            }
                            else if (text.Length == textIndex)
                            {
                                return false;
                            }

                            textIndex++;
                        }
                    }
                }
                else if (pattern[patternIndex] == '?')
                {
                    patternIndex++;
                    textIndex++;
                }
                else if (pattern[patternIndex] == ClassOpenChar)
                {
                    // Scans the class entries until one covers the current character; reaching the
                    // closing bracket or the pattern end without a hit fails the whole match.
                    patternIndex++;
                    bool matched = false;
                    while (!matched)
                    {
                        if (pattern.Length == patternIndex || pattern[patternIndex] == ClassCloseChar)
                        {
                            return false;
                        }
                        else if (pattern[patternIndex] == text[textIndex])
                        {
                            matched = true;
                        }
                        else if (patternIndex + 1 < pattern.Length && pattern[patternIndex + 1] == '-')
                        {
                            // A dash right after an entry makes a range, which needs a third
                            // character; the range may be written in either order, so <c-a>
                            // accepts b just like <a-c>.
                            if (pattern.Length <= patternIndex + 2)
                            {
                                return false;
                            }

                            rangeEnd = pattern[patternIndex + 2];
                            if ((pattern[patternIndex] <= text[textIndex] && rangeEnd >= text[textIndex]) || (pattern[patternIndex] >= text[textIndex] && rangeEnd <= text[textIndex]))
                            {
                                matched = true;
                            }
                            else
                            {
                                // A range that misses is skipped as a whole, three characters.
                                patternIndex += 3;
                            }
                        }
                        else
                        {
                            patternIndex++;
                        }
                    }

                    // After a hit, skip the remaining entries up to the closing bracket.
                    while (patternIndex < pattern.Length && pattern[patternIndex] != ClassCloseChar)
                    {
                        patternIndex++;
                    }

                    // If no closing bracket exists, step back one so the increment below lands
                    // exactly at the pattern end instead of past it.
                    if (pattern.Length == patternIndex)
                    {
                        patternIndex--;
                    }

                    patternIndex++;
                    textIndex++;
                }
                else
                {
                    if (pattern[patternIndex] != text[textIndex])
                    {
                        return false;
                    }

                    patternIndex++;
                    textIndex++;
                }
            }
        }
    }

    /// <summary>
    /// Interns text held in a TextBuffer, returning the same string instance for equal character
    /// runs; buckets are chained lists indexed by hash &amp; mask, so the bucket count stays a
    /// power of two.
    /// </summary>
    internal class StringPool
    {
        /// <summary>
        /// Chain heads; the array length stays mask + 1, a power of two.
        /// </summary>
        private StringPool.PoolEntry[] buckets;
        /// <summary>
        /// Number of interned entries, used to trigger growth.
        /// </summary>
        private int count;
        private int mask;
        /// <summary>
        /// Mixed into the starting value of each hash function.
        /// </summary>
        private int seed;
        /// <summary>
        /// Selects the hash: 0 all characters forward, 1 the second half backward, 2 three sampled
        /// characters; any other value makes each non-empty lookup throw.
        /// </summary>
        private int hashKind;
        /// <summary>
        /// 0 compares candidates front to back, anything else back to front; both give the same
        /// answer.
        /// </summary>
        private int compareMode;

        public StringPool() : this(0, 0)
        {
        }

        public StringPool(int hashKind, int compareMode)
        {
            this.hashKind = hashKind;
            this.compareMode = compareMode;
            // Starts with 32 buckets.
            mask = 31;
            buckets = new StringPool.PoolEntry[mask + 1];
            seed = (int)ArrayUtil.GetSeed();
        }

        public string Intern(TextBuffer buffer)
        {
            return InternRange(buffer, 0, buffer.Length());
        }

        /// <summary>
        /// Interns from start to the end of the buffer.
        /// </summary>
        public string Intern(TextBuffer buffer, int start)
        {
            return InternRange(buffer, start, buffer.Length() - start);
        }

        public string InternRange(TextBuffer buffer, int start, int length)
        {
            // Empty ranges return "" without being hashed or stored, since the hash functions read
            // at least one character.
            if (length == 0)
            {
                return "";
            }

            int hash = 0;
            switch (hashKind)
            {
                case 0:
                    hash = HashForward(buffer, start, length);
                    break;
                case 1:
                    hash = HashBackward(buffer, start, length);
                    break;
                case 2:
                    hash = HashSampled(buffer, start, length);
                    break;
                default:
                    throw new ArgumentException("hashKind");
            }

            StringPool.PoolEntry entry;
            // Walks the bucket's chain, checking the stored hash before the character comparison.
            for (entry = buckets[hash & mask]; entry != null; entry = entry.Next)
            {
                if (entry.Hash == hash && MatchesText(entry.Text, buffer, start, length))
                {
                    return entry.Text;
                }
            }

            // On a miss the range is copied into a new string, Slice taking an end index hence
            // start + length, and that string becomes the pooled instance.
            string text = StringHelper.Slice(buffer, start, start + length);
            return AddEntry(text, buffer, hash);
        }

        private int HashForward(TextBuffer buffer, int start, int length)
        {
            int hash = seed + length;
            // Shift-add over every character in order, then three subtract-shift steps spread high
            // bits into the low bits that the bucket mask keeps.
            hash += buffer.CharAt(start) ^ hash << 7;
            for (int index = start + 1; index < start + length; index++)
            {
                hash += buffer.CharAt(index) ^ hash << 7;
            }

            hash -= hash >> 17;
            hash -= hash >> 11;
            hash -= hash >> 5;
            return hash;
        }

        private int HashBackward(TextBuffer buffer, int start, int length)
        {
            int hash = seed + length;
            // Only indices from length - 1 down to length / 2 are hashed: for length 5 that is 4,
            // 3 and 2, so strings differing only in their first half share a hash and are told
            // apart by MatchesText.
            for (int index = length - 1; index >= length / 2; index--)
            {
                hash += buffer.CharAt(start + index) ^ hash << 7;
            }

            hash -= hash >> 17;
            hash -= hash >> 11;
            hash -= hash >> 5;
            return hash;
        }

        private int HashSampled(TextBuffer buffer, int start, int length)
        {
            int hash = seed;
            // Uses only the first, middle and last characters plus the length; for length 1 all
            // three samples are the same character.
            hash = (31) * hash * buffer.CharAt(start).GetHashCode();
            hash = (31) * hash * buffer.CharAt(start + length / 2).GetHashCode();
            hash = (31) * hash * buffer.CharAt(start + length - 1).GetHashCode();
            hash = (31) * hash * length;
            return hash;
        }

        private string AddEntry(string text, TextBuffer buffer, int hash)
        {
            int bucket = hash & mask;
            // New entries go to the head of their chain.
            StringPool.PoolEntry entry = new StringPool.PoolEntry(text, hash, buckets[bucket]);
            buckets[bucket] = entry;
            // count is compared before it is incremented, so with mask 31 the 32nd entry triggers
            // growth to 64 buckets; the table doubles whenever entries reach the bucket count.
            if (count++ == mask)
            {
                Rehash();
            }

            return text;
        }

        private void Rehash()
        {
            // 31 becomes 63, 63 becomes 127, keeping the mask all ones. Entries are relinked by
            // their stored hash, so nothing is rehashed from text; chains come out reversed, which
            // lookups do not depend on.
            int newMask = (mask << 1) + 1;
            StringPool.PoolEntry[] newBuckets = new StringPool.PoolEntry[newMask + 1];
            StringPool.PoolEntry entry;
            foreach (StringPool.PoolEntry head in buckets)
            {
                entry = head;
                StringPool.PoolEntry next;
                for (; entry != null; entry = next)
                {
                    int bucket = entry.Hash & newMask;
                    next = entry.Next;
                    entry.Next = newBuckets[bucket];
                    newBuckets[bucket] = entry;
                }
            }

            buckets = newBuckets;
            mask = newMask;
        }

        private bool MatchesText(string text, TextBuffer buffer, int start, int length)
        {
            // Strings of different lengths cannot be equal, so this cheap check runs before any
            // character comparison.
            if (text.Length != length)
            {
                return false;
            }

            if (compareMode == 0)
            {
                for (int index = 0; index < text.Length; index++)
                {
                    if (buffer.CharAt(start + index) != text[index])
                    {
                        return false;
                    }
                }
            }
            else
            {
                for (int index = length - 1; index >= 0; index--)
                {
                    if (buffer.CharAt(start + index) != text[index])
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        internal sealed class PoolEntry
        {
            public string Text;
            public int Hash;
            public StringPool.PoolEntry Next;

            public PoolEntry(string text, int hash, StringPool.PoolEntry next)
            {
                Text = text;
                Hash = hash;
                Next = next;
            }
        }
    }

    /// <summary>
    /// Turns a stream of byte chunks into characters in the named encoding and passes each decoded
    /// run to the sink; the Decoder object carries partial multi-byte sequences between Write
    /// calls.
    /// </summary>
    internal sealed class StreamingDecoder
    {
        private ICharSink sink;
        private Decoder decoder;
        private byte[] pending;
        private char[] chars;
        /// <summary>
        /// Set only for UTF-8 with replacement text; '\0' means Emit does no substitution.
        /// </summary>
        private char replacement;

        public StreamingDecoder(string encoding, ICharSink sink) : this(4096, encoding, null, sink)
        {
        }

        public StreamingDecoder(int bufferSize, ICharSink sink) : this(bufferSize, "utf-8", null, sink)
        {
        }

        public StreamingDecoder(int bufferSize, string encoding, string replacementText, ICharSink sink)
        {
            this.sink = sink;
            // Without replacement text, invalid input makes Convert throw
            // DecoderFallbackException; with it, invalid bytes become that text.
            if (string.IsNullOrEmpty(replacementText))
            {
                decoder = Encoding.GetEncoding(AttributeMatcher.NormalizeEncodingName(encoding), new EncoderExceptionFallback(), new DecoderExceptionFallback()).GetDecoder();
            }
            else
            {
                decoder = Encoding.GetEncoding(AttributeMatcher.NormalizeEncodingName(encoding), new EncoderExceptionFallback() , new DecoderReplacementFallback(replacementText)).GetDecoder();
            }

            // This char buffer is reused for every conversion and sink call.
            chars = new char[bufferSize];
            if (AttributeMatcher.EqualsIgnoreCase(encoding, "utf-8") && !string.IsNullOrEmpty(replacementText))
            {
                replacement = replacementText[0];
            }
        }

        public void Write(byte[] data, int offset, int count)
        {
            // Leftover bytes from the previous call are decoded first so output keeps input order.
            if (pending != null)
            {
                DecodePending();
            }

            int remaining = count;
            bool completed = false;
            while (!completed && remaining > 0)
            {
                int bytesUsed = 0;
                int charsUsed = 0;
                // flush is false, so an incomplete trailing sequence is held in the decoder state
                // for the next Write rather than treated as invalid. Each pass fills at most
                // chars.Length characters; with a 4096-char buffer, 10000 ASCII bytes in UTF-8
                // take passes of 4096, 4096 and 1808.
                decoder.Convert(data, offset, remaining, chars, 0, chars.Length, false, out bytesUsed, out charsUsed, out completed);
                offset += bytesUsed;
                remaining -= bytesUsed;
                Emit(charsUsed);
            }

            if (remaining > 0)
            {
                pending = new byte[remaining];
                Array.Copy(data, offset, pending, 0, remaining);
            }
            else
            {
                pending = null;
            }
        }

        /// <summary>
        /// discard drops only the pending bytes, not the decoder state. Otherwise a final Convert
        /// with flush true makes the decoder finish any sequence it still holds through the
        /// configured fallback: it throws under the exception fallback or becomes the replacement
        /// text.
        /// </summary>
        public void Flush(bool discard)
        {
            if (discard)
            {
                pending = null;
            }
            else
            {
                byte[] empty = new byte[0];
                bool completed = false;
                int bytesUsed;
                int charsUsed;
                decoder.Convert(empty, 0, 0, chars, 0, chars.Length, true, out bytesUsed, out charsUsed, out completed);
                Emit(charsUsed);
            }
        }

        private bool HasReplacement()
        {
            return replacement != '\u0000';
        }

        private void DecodePending()
        {
            bool completed = false;
            int bytesUsed;
            int charsUsed;
            decoder.Convert(pending, 0, pending.Length, chars, 0, chars.Length, false, out bytesUsed, out charsUsed, out completed);
            Emit(charsUsed);
        }

        /// <summary>
        /// When a replacement character is set, every U+FFFD in the decoded run is overwritten with
        /// it before the sink sees the characters; the loop condition skips the scan otherwise.
        /// </summary>
        private void Emit(int count)
        {
            if (sink != null && count > 0)
            {
                for (int index = 0; HasReplacement() && index < count; index++)
                {
                    if (chars[index] == '\ufffd')
                    {
                        chars[index] = replacement;
                    }
                }

                sink.WriteChars(chars, 0, count);
            }
        }
    }

    /// <summary>
    /// Encodes character runs into a fixed byte buffer and writes each filled portion to the byte
    /// sink.
    /// </summary>
    internal sealed class StreamingEncoder
    {
        private IByteSink sink;
        private Encoder encoder;
        private byte[] buffer;
        private char[] charBuffer;

        public StreamingEncoder(string encoding, IByteSink sink) : this(4096, encoding, sink)
        {
        }

        public StreamingEncoder(int bufferSize, string encoding, IByteSink sink) : this(bufferSize, GetEncoding(encoding), sink)
        {
        }

        public StreamingEncoder(int bufferSize, Encoding encoding, IByteSink sink)
        {
            buffer = new byte[bufferSize];
            encoder = encoding.GetEncoder();
            this.sink = sink;
            charBuffer = new char[256];
        }

        public void Write(string text)
        {
            WriteChars(text.ToCharArray(), 0, text.Length);
        }

        public void WriteChars(char[] data, int offset, int count)
        {
            int remaining = count;
            bool completed = false;
            while (!completed)
            {
                int charsUsed = 0;
                int bytesUsed = 0;
                // Produces at most buffer.Length bytes per pass and loops until Convert reports
                // all characters consumed. flush is false, so a trailing high surrogate stays in
                // the encoder until the next call supplies its pair.
                encoder.Convert(data, offset, remaining, buffer, 0, buffer.Length, false, out charsUsed, out bytesUsed, out completed);
                offset += charsUsed;
                remaining -= charsUsed;
                Emit(bytesUsed);
            }
        }

        /// <summary>
        /// Clears encoder state, dropping any held surrogate; Reset does the same.
        /// </summary>
        public void ResetState()
        {
            encoder.Reset();
        }

        public void Reset()
        {
            ResetState();
        }

        private void Emit(int count)
        {
            if (sink != null && count > 0)
            {
                sink.Write(buffer, 0, count);
            }
        }

        /// <summary>
        /// Encoding.GetEncoding throws ArgumentException for a name it does not recognise.
        /// </summary>
        private static Encoding GetEncoding(string encoding)
        {
            return Encoding.GetEncoding(AttributeMatcher.NormalizeEncodingName(encoding));
        }
    }

    internal class NameValuePair2
    {
        public string Name;
        public string Value;

        public NameValuePair2(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }

    /// <summary>
    /// Wraps System.Uri for one URI string while keeping the original text, which lets the
    /// authority keep its written casing and lets a missing root path be detected.
    /// </summary>
    internal class UriParts
    {
        private Uri uri;
        private readonly string original;

        public UriParts(string text)
        {
            // The Uri constructor throws UriFormatException for text it cannot parse, so a
            // constructed instance holds a parsed URI.
            uri = new Uri(text);
            original = text;
        }

        public string GetAuthority()
        {
            string authority = uri.Authority;
            if (authority != null && authority.Length > 0)
            {
                int start = original.ToLower().IndexOf(authority.ToLower());
                authority = StringHelper.Slice(original, start, start + authority.Length);
            }

            return authority;
        }

        public string GetHost()
        {
            return uri.Host;
        }

        public string GetAbsolutePath()
        {
            // Percent escapes are decoded, so %20 becomes a space.
            return NormalizeRootPath(Uri.UnescapeDataString(uri.AbsolutePath));
        }

        public string GetLocalPath()
        {
            return NormalizeRootPath(uri.LocalPath);
        }

        public int GetPort()
        {
            return uri.Port;
        }

        public string GetScheme()
        {
            return uri.Scheme;
        }

        public bool IsDefaultPort()
        {
            return uri.IsDefaultPort;
        }

        private string NormalizeRootPath(string path)
        {
            if (!path.Equals("/"))
            {
                return path;
            }

            string lowerOriginal = original.ToLower();
            string authority = uri.Authority.ToLower();
            int end = lowerOriginal.IndexOf(authority) + authority.Length;
            if (lowerOriginal.Substring(end).StartsWith("/"))
            {
                return "/";
            }

            return "";
        }
    }
}
