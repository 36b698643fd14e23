/*
 * Parses markup that arrives in chunks through e, B(string) or c. Each chunk is appended to the
 * buffer s, and Parse then walks it one character at a time through an integer state machine. The
 * reader for the current state consumes characters with TryRead. When a chunk ends inside a token,
 * the reader just returns and the same state resumes with the next chunk, so tokens may span
 * chunks. All readers share the position fields into s, and ShiftBuffer drops consumed text before
 * each append. Results leave through virtual methods that forward to the IyB handler, and B() ends
 * a document and resets the parser for reuse.
 */
using System;
using System.Text;

namespace rxo220k
{
    /// <summary>
    /// An incremental markup reader that reports tags, attributes, text,
    /// comments, declarations and processing instructions to a handler.
    /// </summary>
    internal class Iya
    {
        /// <summary>
        /// Finds name=value pairs inside a processing instruction. Group 1 is the name and group 2
        /// an optional quote. Group 3 is the value, read up to the matching quote, or as word
        /// characters when unquoted.
        /// </summary>
        private static IyC AttributePattern;

        /// <summary>
        /// Holds one bit set per UTF-16 code unit, so any char can index it. Bit 1 is tested by
        /// IsSpace, bit 2 by IsNameStart and bit 4 by IsNameChar. Every entry given bit 2 also gets
        /// bit 4. Digits and the other entries given only bit 4 may continue a name but not begin
        /// it.
        /// </summary>
        public static byte[] O;

        /// <summary>
        /// Current state for Parse. For example, 0 is plain text, 2 just after '&lt;', 3 between
        /// attributes, 8 right after a tag or markup closes, and 14 and 32 inside a text entity or
        /// a '_' escape.
        /// </summary>
        private int state;
        /// <summary>
        /// Decodes buffer ranges into element and attribute names; Reset replaces it.
        /// </summary>
        private IyD nameDecoder;
        private string elementName;
        private string attributeName;

        /// <summary>
        /// Buffered input not yet dropped by ShiftBuffer; every position field indexes into it.
        /// </summary>
        protected StringBuilder s;

        /// <summary>
        /// Open element names: StartElement hands each name to v.g, and EndElement takes one back
        /// with v.S.
        /// </summary>
        protected JIy<string> v;

        private IyK attributeTable;

        protected Jlf U;

        protected IyI dst;

        private bool keepWhitespace;

        /// <summary>
        /// position is the next index Parse reads. textStart..textEnd is pending character data,
        /// tokenStart..tokenEnd the current name, value or markup body, and entityStart..entityEnd
        /// the name after '&amp;' or '_'. lastParsed marks the end of the last finished construct.
        /// shiftMark, usually copied from lastParsed, is how many leading characters ShiftBuffer
        /// may drop.
        /// </summary>
        private int position;
        private int shiftMark;
        private int lastParsed;
        private int textStart;
        private int textEnd;
        private int tokenStart;
        private int tokenEnd;
        private int entityStart;
        private int entityEnd;
        /// <summary>
        /// Set when an attribute value contains an entity. S then returns valueBuffer, which holds
        /// the literal pieces and the resolved entities, instead of reading s directly.
        /// </summary>
        private bool valueHasEntities;
        private int tagStart;
        private IyB handler;

        /// <summary>
        /// When true, '&amp;' and '_' in text, and '&amp;' in quoted values, stay ordinary
        /// characters.
        /// </summary>
        private bool ignoreEntities;

        /// <summary>
        /// When true, resolved entities and escapes are not offered to f for rewriting.
        /// </summary>
        private bool skipEntityCallback;

        /// <summary>
        /// Bit 1 lets ResolveEntity decode the five named references and numeric ones; bit 2 lets
        /// ResolveEscape decode '_x' escapes. Set through o.
        /// </summary>
        private int entityOptions;

        /// <summary>
        /// When true, a CR LF pair seen within one chunk ends the current text run; read by K() and
        /// set by d(bool).
        /// </summary>
        private bool splitLines;

        static Iya()
        {
            AttributePattern = new IyC("(\\w*)=(\"|')?((?:(?<=')[^']*)|(?:(?<=\")[^\"]*)|[\\w]*)\\2?");
            O = new byte[65536];

            O[0x20] |= 1;
            O[0x9] |= 1;
            O[0xA] |= 1;
            O[0xD] |= 1;
            O[0xC] |= 1;

            O[':'] |= 2 | 4;
            O['_'] |= 2 | 4;

            for (var b = 'A'; b <= 'Z'; ++b)
                O[b] |= 2 | 4;
            for (var b = 'a'; b <= 'z'; ++b)
                O[b] |= 2 | 4;
            for (var b = 0xC0; b <= 0xD6; ++b)
                O[b] |= 2 | 4;
            for (var b = 0xD8; b <= 0xF6; ++b)
                O[b] |= 2 | 4;
            for (var b = 0xF8; b <= 0x2FF; ++b)
                O[b] |= 2 | 4;
            for (var b = 0x370; b <= 0x37D; ++b)
                O[b] |= 2 | 4;
            for (var b = 0x37F; b <= 0x1FFF; ++b)
                O[b] |= 2 | 4;
            for (var b = 0x200C; b <= 0x200D; ++b)
                O[b] |= 2 | 4;
            for (var b = 0x2070; b <= 0x218F; ++b)
                O[b] |= 2 | 4;
            for (var b = 0x2C00; b <= 0x2FEF; ++b)
                O[b] |= 2 | 4;
            for (var b = 0x3001; b <= 0xD7FF; ++b)
                O[b] |= 2 | 4;
            for (var b = 0xF900; b <= 0xFDCF; ++b)
                O[b] |= 2 | 4;
            for (var b = 0xFDF0; b <= 0xFFFD; ++b)
                O[b] |= 2 | 4;

            O[45] |= 4;
            O[46] |= 4;
            O[183] |= 4;
            for (var b = '0'; b <= '9'; ++b)
                O[b] |= 4;
            for (var b = 0x300; b <= 0x36F; ++b)
                O[b] |= 4;
            for (var b = 0x203F; b <= 0x2040; ++b)
                O[b] |= 4;
        }

        /// <summary>
        /// Instance reference to the shared static table.
        /// </summary>
        private byte[] charClasses = O;

        private bool autoParse = true;

        private int initialMode = 3;

        /// <summary>
        /// Collects an attribute value once an entity appears in it; H(0) is called when the first
        /// entity of a value is met.
        /// </summary>
        private JWR valueBuffer = new JWR();

        private bool strictMode = true;

        /// <summary>
        /// Value of an encoding pair found in a processing instruction.
        /// </summary>
        private string declaredEncoding = "";

        private JIy<IyJ> declarations = new JIy<IyJ>();

        /// <summary>
        /// A handler that is not an IyB is not kept, so every callback then does nothing.
        /// </summary>
        public Iya(object handler, object owner)
        {
            if (handler is IyB reader)
            {
                this.handler = reader;
            }
            Init();
        }

        /// <summary>
        /// Releases the buffer and helpers. Afterwards s and v are null, so feeding more text
        /// throws NullReferenceException.
        /// </summary>
        public void H()
        {
            v = null;
            attributeTable = null;
            U = null;
            nameDecoder = null;
            dst = null;
            s = null;
            GC.SuppressFinalize(this);
        }

        public void o(int options)
        {
            entityOptions = options;
        }

        public bool K()
        {
            return splitLines;
        }

        public void d(bool value)
        {
            splitLines = value;
        }

        public string p()
        {
            return s.ToString(textStart, textEnd - textStart);
        }

        public string N()
        {
            return s.ToString(tokenStart, tokenEnd - tokenStart);
        }

        /// <summary>
        /// When the value held entities, the literal tail after the last entity is added first. For
        /// example, a="x&amp;amp;y" with entity option bit 1 builds "x" and "&amp;" during parsing,
        /// and this step adds "y" to give "x&amp;y". ReportAttribute moves tokenStart and clears
        /// valueHasEntities right after Yd returns, so a handler has to read the value while still
        /// inside that callback.
        /// </summary>
        public string S()
        {
            if (valueHasEntities)
            {
                if (tokenStart < tokenEnd)
                {
                    valueBuffer.zj(s.ToString(tokenStart, tokenEnd - tokenStart));
                }

                return valueBuffer.ToString();
            }

            if (tokenEnd > tokenStart)
            {
                return s.ToString(tokenStart, tokenEnd - tokenStart);
            }

            return "";
        }

        public string K(int begin, int end)
        {
            return s.ToString(begin, end - begin);
        }

        /// <summary>
        /// v, attributeTable and U must exist before Reset, which clears them.
        /// </summary>
        private void Init()
        {
            v = new JIy<string>();
            attributeTable = new IyK();
            U = new Jlf();
            Reset();
        }

        /// <summary>
        /// Called by Init and B. Clears every position, v, the attribute table and U, and starts a
        /// fresh buffer and name decoder so the instance can parse another document.
        /// </summary>
        private void Reset()
        {
            state = 0;
            elementName = "";
            attributeName = "";
            position = 0;
            tagStart = 0;
            shiftMark = 0;
            lastParsed = 0;
            textStart = 0;
            textEnd = 0;
            tokenStart = 0;
            tokenEnd = 0;
            entityStart = 0;
            entityEnd = 0;
            v.c();
            attributeTable.x();
            dst = null;
            U.Clear();
            nameDecoder = new IyD();
            s = new StringBuilder();
        }

        public string r()
        {
            return S();
        }

        /// <summary>
        /// Copies up to len characters of the current token into cbuf from index 0 and returns the
        /// count. A 10-character token with len 4 copies 4; an empty token copies none.
        /// </summary>
        public int J(char[] cbuf, int start, int len)
        {
            var num = tokenEnd - tokenStart;
            if (num <= 0)
            {
                return 0;
            }

            var num2 = Math.Min(len, num);
            s.CopyTo(tokenStart, cbuf, 0, num2);
            return num2;
        }

        /// <summary>
        /// Decodes the current token with the given IyD; an empty range gives "" without calling
        /// it.
        /// </summary>
        public string M(IyD encoding)
        {
            var num = tokenEnd - tokenStart;
            if (num <= 0)
            {
                return "";
            }

            return encoding.K(s, tokenStart, tokenEnd);
        }

        public void B(string str)
        {
            e(str);
        }

        public virtual void d()
        {
            B();
        }

        /// <summary>
        /// Parse returns only when position equals the end it was given, so after the append,
        /// position + length is the end of the new text.
        /// </summary>
        public virtual void e(string str)
        {
            Append(str);
            var length = str.Length;
            ParseTo(position + length);
        }

        /// <summary>
        /// A null array or a negative start is ignored, and len is clipped to the array: length 10,
        /// start 8, len 5 appends 2 characters.
        /// </summary>
        public virtual void c(char[] ch, int start, int len)
        {
            if (ch == null || start < 0)
            {
                return;
            }

            if (start + len > ch.Length)
            {
                len = ch.Length - start;
            }

            Append(ch, start, len);
            ParseTo(position + len);
        }

        /// <summary>
        /// Ends the input. When no text is pending in a text state (0, 8, 14 or 32), everything
        /// from textStart to position becomes pending, so a document "abc" fed alone is reported
        /// through x as "abc". Reset then prepares for a new document.
        /// </summary>
        public virtual void B()
        {
            if (textStart >= textEnd && (state == 8 || state == 0 || state == 14 || state == 32))
            {
                textEnd = position;
            }

            Flush(0);
            Reset();
        }

        /// <summary>
        /// textEnd has already been moved past the entity, so setting textStart to it restarts text
        /// after the entity, and shiftMark lets ShiftBuffer drop everything up to lastParsed.
        /// </summary>
        private void ReportEntityText(string str)
        {
            if (str.Length <= 0)
            {
                return;
            }

            x(str);
            shiftMark = lastParsed;
            textStart = textEnd;
        }

        /// <summary>
        /// Reports textStart..textEnd in the way chosen by mode. Mode 0 sends it all to x and mode
        /// 1 all to Yo. Mode 2 sends the run without trailing whitespace to x and that whitespace
        /// to Yo, or everything to x while keepWhitespace is set. Mode 3 sends the trimmed run to x
        /// but leaves the trailing whitespace pending. With mode 2, "ab  " gives x("ab") and Yo("
        /// ").
        /// </summary>
        private void Flush(int mode)
        {
            // With nothing pending, textStart catches up with position, except in state 8 while
            // whitespace is not kept.
            if (textStart >= textEnd)
            {
                if (keepWhitespace || state != 8)
                {
                    textStart = position;
                }
                return;
            }

            int num;
            switch (mode)
            {
                case 2:
                    num = textEnd;
                    if (!keepWhitespace)
                    {
                        for (; num > textStart && IsSpace(s[num - 1]); num--)
                        {
                        }
                    }

                    if (num > textStart)
                    {
                        var content = s.ToString(textStart, num - textStart);
                        x(content);
                    }

                    if (num < textEnd)
                    {
                        Yo(s.ToString(num, textEnd - num));
                    }
                    break;
                case 0:
                    {
                        var content2 = p();
                        x(content2);
                    }
                    break;
                case 1:
                    Yo(p());
                    break;
                case 3:
                    num = textEnd;
                    for (; num > textStart && IsSpace(s[num - 1]); num--)
                    {
                    }

                    if (num > textStart)
                    {
                        var content3 = s.ToString(textStart, num - textStart);
                        x(content3);
                        shiftMark = lastParsed;
                    }

                    textStart = num;
                    return;
            }

            // Modes 0 to 2 consume the whole run; mode 3 has already returned with textStart at
            // the whitespace.
            shiftMark = lastParsed;
            textStart = textEnd;
        }

        /// <summary>
        /// Appends the character for one reference name in escb[start..end). The names lt, gt, amp,
        /// apos and quot match exactly, and '#' forms are read in decimal, or in hex after 'x', so
        /// "#x41" and "#65" both give 'A'. A number that fails to parse, including one too large
        /// for int, appends nothing, and the caller falls back to the raw text. A parsed value is
        /// cast to char, which keeps only its low 16 bits.
        /// </summary>
        private void DecodeEntity(StringBuilder escb, int start, int end, JWR retb)
        {
            var num = end - start;
            if (num == 2 && escb[start] == 'l' && escb[start + 1] == 't')
            {
                retb.zj('<');
                return;
            }

            if (num == 2 && escb[start] == 'g' && escb[start + 1] == 't')
            {
                retb.zj('>');
                return;
            }

            if (num == 3 && escb[start] == 'a' && escb[start + 1] == 'm' && escb[start + 2] == 'p')
            {
                retb.zj('&');
                return;
            }

            if (num == 4 && escb[start] == 'a' && escb[start + 1] == 'p' && escb[start + 2] == 'o' &&
                escb[start + 3] == 's')
            {
                retb.zj('\'');
                return;
            }

            if (num == 4 && escb[start] == 'q' && escb[start + 1] == 'u' && escb[start + 2] == 'o' &&
                escb[start + 3] == 't')
            {
                retb.zj('"');
                return;
            }

            if (num <= 0 || escb[start] != '#')
            {
                return;
            }

            try
            {
                if (escb[start + 1] == 'x')
                {
                    var num2 = int.Parse(escb.ToString(start + 2, end - (start + 2)), System.Globalization.NumberStyles.HexNumber);
                    retb.zj((char) num2);
                }
                else
                {
                    retb.zj((char) int.Parse(escb.ToString(start + 1, end - (start + 1))));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// c is the character that ended the name. If decoding is off or found nothing, the raw
        /// reference is rebuilt: "&amp;foo;" stays "&amp;foo;" and "&amp;foo " becomes "&amp;foo",
        /// with the space read again as text. The result is then offered to f unless
        /// skipEntityCallback is set.
        /// </summary>
        private string ResolveEntity(char c)
        {
            var jwr = new JWR(16);
            if ((entityOptions & 1) != 0)
            {
                DecodeEntity(s, entityStart, entityEnd, jwr);
            }

            if (jwr.w() == 0)
            {
                var str = K(entityStart, entityEnd);
                jwr.zj('&');
                jwr.zj(str);
                if (c == ';')
                {
                    jwr.zj(c);
                }
            }

            if (!skipEntityCallback)
            {
                var unknownEntity = K(entityStart, entityEnd);
                f(unknownEntity, jwr);
            }

            return jwr.ToString();
        }

        /// <summary>
        /// Accepts only 'x' followed by exactly four characters, parsed as hex: the escape
        /// "_x0041_" gives 'A'. Any other length, or a parse failure, appends nothing.
        /// </summary>
        private void DecodeEscape(StringBuilder escb, int start, int end, JWR retb)
        {
            if (escb[start] == 'x' && end - (start + 1) == 4)
            {
                try
                {
                    var num = int.Parse(escb.ToString(start + 1, end - (start + 1)), System.Globalization.NumberStyles.HexNumber);
                    retb.zj((char) num);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Decodes only when option bit 2 is set and the escape was closed by '_'. Otherwise it
        /// rebuilds '_' plus the name, adding a closing '_' when one was read, so the too-short
        /// "_x12_" stays "_x12_".
        /// </summary>
        private string ResolveEscape(char c)
        {
            var jwr = new JWR(16);
            if ((entityOptions & 2) != 0 && c == '_')
            {
                DecodeEscape(s, entityStart, entityEnd, jwr);
            }

            if (jwr.w() == 0)
            {
                var str = K(entityStart, entityEnd);
                jwr.zj('_');
                jwr.zj(str);
                if (c == '_')
                {
                    jwr.zj(c);
                }
            }
            if (!skipEntityCallback)
            {
                var unknownEntity = K(entityStart, entityEnd);
                f(unknownEntity, jwr);
            }

            return jwr.ToString();
        }

        /// <summary>
        /// A new element starts, so any attribute name from the previous tag is cleared, and
        /// tokenStart moves past the name for the next token.
        /// </summary>
        private void TakeElementName()
        {
            elementName = nameDecoder.K(s, tokenStart, tokenEnd);
            tokenStart = position;
            attributeName = "";
        }

        private void TakeAttributeName()
        {
            attributeName = nameDecoder.K(s, tokenStart, tokenEnd);
            tokenStart = position;
        }

        private void ReportAttribute()
        {
            Yd(attributeName);
            attributeName = "";
            tokenStart = position;
            valueHasEntities = false;
        }

        /// <summary>
        /// Used when '/' directly precedes the closing '&gt;': sends a start and an end event, both
        /// marked empty.
        /// </summary>
        private void EmptyElement()
        {
            StartElement(true);
            EndElement(true);
        }

        private void StartElement(bool empty)
        {
            v.g(elementName);
            a("", elementName, elementName, empty);
        }

        /// <summary>
        /// Pending text is flushed first so it arrives before the end event. An empty element uses
        /// the current elementName. Otherwise the name from v.S is kept when its length equals the
        /// end tag's, and the end tag's own name is decoded when the lengths differ, as with
        /// &lt;ab&gt; closed by &lt;/x&gt;.
        /// </summary>
        private void EndElement(bool empty)
        {
            Flush(0);
            var text = v.S();
            if (empty)
                text = elementName;
            else if (text.Length != tokenEnd - tokenStart)
                text = nameDecoder.K(s, tokenStart, tokenEnd);

            M("", text, text, empty);
            tokenStart = position;
            shiftMark = lastParsed;
        }

        /// <summary>
        /// Flushes pending text first so the comment follows it in order, then marks the comment
        /// consumed.
        /// </summary>
        private void ReportComment()
        {
            Flush(0);
            YB(N());
            shiftMark = lastParsed;
        }

        /// <summary>
        /// Sends the body between "&lt;?" and "?&gt;" to YM. When the body contains a space, JIt.K
        /// is given the body and the index after the first space, and its result is matched with
        /// AttributePattern. A match whose t(1) passes JIt.o against "encoding" stores its t(3) in
        /// declaredEncoding.
        /// </summary>
        private void ReportProcessingInstruction()
        {
            Flush(0);
            string text;
            if (tokenStart < tokenEnd)
            {
                text = K(tokenStart, tokenEnd);
            }
            else
            {
                text = "";
            }

            var num = text.IndexOf(" ");
            if (num > -1)
            {
                var input = JIt.K(text, num + 1);
                var matches = AttributePattern.a(input);
                if (matches.a())
                {
                    do
                    {
                        var name = matches.t(1);
                        var value = matches.t(3);
                        if (JIt.o(name, "encoding"))
                        {
                            declaredEncoding = value;
                        }
                    } while (matches.r());
                }
            }

            YM(text);
            shiftMark = lastParsed;
            tokenStart = position;
        }

        /// <summary>
        /// Sends the body after "&lt;!" up to '&gt;' to Ye once pending text is out, for example
        /// "DOCTYPE html".
        /// </summary>
        private void ReportDeclaration()
        {
            Flush(0);
            Ye(N());
            shiftMark = lastParsed;
        }

        /// <summary>
        /// Sends the trimmed keyword before the inner '[' together with the section content; for
        /// &lt;![CDATA[a&lt;b]]&gt; that is "CDATA" and "a&lt;b". When "]&gt;" ends the keyword
        /// with no '[', the content is whatever text was already pending.
        /// </summary>
        private void ReportMarkedSection()
        {
            var text = N();
            var current = "";
            if (textEnd > textStart)
            {
                current = p();
            }

            J(text.Trim(), current);
            shiftMark = lastParsed;
            textStart = position;
            tokenStart = position;
        }

        /// <summary>
        /// Removes from the internal buffer all text which has already been read
        /// and moves every index back by the removed length.
        /// <para>
        /// It is called each time before new text is appended to the buffer.
        /// </para>
        /// </summary>
        private void ShiftBuffer()
        {
            // In text state, when pending text starts before shiftMark, only the characters before
            // textStart are dropped so that text survives. With textStart 5 and shiftMark 9, five
            // characters are removed and every index moves back 5.
            if (state == 0 && textStart < shiftMark)
            {
                s.Remove(0, textStart);
                shiftMark = textStart;
            }
            else if (shiftMark > 0)
            {
                // Otherwise the first shiftMark characters go, clamped to the buffer length.
                s.Remove(0, (shiftMark < s.Length) ? shiftMark : s.Length);
            }

            if (shiftMark <= 0)
            {
                return;
            }
            // Indexes that fell inside the removed part clamp to 0 instead of going negative.
            tokenStart = tokenStart < shiftMark ? 0 : tokenStart - shiftMark;
            tokenEnd = tokenEnd < shiftMark ? 0 : tokenEnd - shiftMark;
            textStart = textStart < shiftMark ? 0 : textStart - shiftMark;
            textEnd = textEnd < shiftMark ? 0 : textEnd - shiftMark;
            lastParsed = lastParsed < shiftMark ? 0 : lastParsed - shiftMark;
            position = position < shiftMark ? 0 : position - shiftMark;
            entityStart = entityStart < shiftMark ? 0 : entityStart - shiftMark;
            entityEnd = entityEnd < shiftMark ? 0 : entityEnd - shiftMark;
            shiftMark = 0;
        }

        private void Append(string str)
        {
            ShiftBuffer();
            s.Append(str);
        }

        private void Append(char[] ch, int start, int len)
        {
            ShiftBuffer();
            s.Append(ch, start, len);
        }

        private void ParseTo(int end)
        {
            Parse(end);
        }

        private bool IsSpace(char c)
        {
            return (charClasses[c] & 1) != 0;
        }

        private bool IsNameStart(char c)
        {
            return (charClasses[c] & 2) != 0;
        }

        private bool IsNameChar(char c)
        {
            return (charClasses[c] & 4) != 0;
        }

        /// <summary>
        /// Returning false at the end of the chunk lets a reader stop mid-token. Its state stays
        /// set, so the next chunk resumes the same scan.
        /// </summary>
        private bool TryRead(int end, ref char c)
        {
            if (position == end)
            {
                return false;
            }

            c = s[position++];
            return true;
        }

        /// <summary>
        /// Each step reads one character and advances position before calling the reader. Readers
        /// therefore see c at position - 1, look back with s[position - 2], and decrement position
        /// when a character must be read again.
        /// </summary>
        private void Parse(int end)
        {
            while (position != end)
            {
                var c = s[position++];
                switch (state)
                {
                    case 0:
                        ReadText(c, end);
                        break;
                    case 1:
                        ReadTagName(c, end);
                        break;
                    case 2:
                        ReadTagOpen(c, end);
                        break;
                    case 3:
                        ReadAttributeStart(c, end);
                        break;
                    case 4:
                        ReadAttributeName(c);
                        break;
                    case 5:
                        ReadAfterAttributeName(c, end);
                        break;
                    case 6:
                        ReadBeforeAttributeValue(c, end);
                        break;
                    case 7:
                        ReadUnquotedValue(c, end);
                        break;
                    case 8:
                        ReadContent(c, end);
                        break;
                    case 11:
                        ReadQuotedValue(c, end, '\'', 16);
                        break;
                    case 12:
                        ReadQuotedValue(c, end, '"', 17);
                        break;
                    case 13:
                        ReadEndTag(c, end);
                        break;
                    case 14:
                        ReadTextEntity(c, end);
                        break;
                    case 15:
                        ReadValueEntity(c, end, true, 7);
                        break;
                    case 16:
                        ReadValueEntity(c, end, false, 11);
                        break;
                    case 17:
                        ReadValueEntity(c, end, false, 12);
                        break;
                    case 18:
                        if (c == '>')
                        {
                            state = 0;
                        }
                        break;
                    case 19:
                        ReadCommentStart(c);
                        break;
                    case 20:
                        ReadComment(c, end);
                        break;
                    case 21:
                        ReadProcessingInstruction(c, end);
                        break;
                    case 22:
                        ReadMarkupStart(c);
                        break;
                    case 23:
                        ReadDeclaration(c, end);
                        break;
                    case 24:
                        ReadMarkedSection(c, end);
                        break;
                    case 25:
                        ReadMarkedSectionKeyword(c, end);
                        break;
                    case 26:
                        SkipDeclarationPart(c, end, '\'');
                        break;
                    case 27:
                        SkipDeclarationPart(c, end, '"');
                        break;
                    case 28:
                        SkipDeclarationPart(c, end, ']');
                        break;
                    case 29:
                        ReadAfterEndTagName(c);
                        break;
                    case 30:
                        ReadCommentDash(c);
                        break;
                    case 31:
                        ReadCommentEnd(c);
                        break;
                    case 32:
                        ReadEscape(c, end);
                        break;
                }
            }
        }

        /// <summary>
        /// Runs on the character after '&lt;'. Anything that cannot open a tag, as in "a &lt; b",
        /// turns the '&lt;' back into text: textStart moves to it and the character is read again
        /// in state 0.
        /// </summary>
        private void ReadTagOpen(char c, int end)
        {
            tagStart = position - 2;
            if (!IsNameStart(c) && c != '/' && c != '?' && c != '!')
            {
                textStart = position - 2;
                state = 0;
                position--;
                return;
            }

            state = 1;
            ReadTagName(c, end);
        }

        /// <summary>
        /// The start event is sent as soon as the name ends, before any attribute is read, so
        /// attributes reach the handler through Yd after it.
        /// </summary>
        private void ReadTagName(char c, int end)
        {
            while (IsNameChar(c))
            {
                if (!TryRead(end, ref c))
                {
                    return;
                }
            }

            if (IsSpace(c))
            {
                tokenEnd = position - 1;
                TakeElementName();
                textStart = position;
                CloseStartTag();
                state = 3;
                return;
            }

            lastParsed = position;
            switch (c)
            {
                case '/':
                    // '/' means an end tag only right after '<', as in "</a"; in "<a/" the name
                    // ends and an empty start follows.
                    if (s[position - 2] == '<')
                    {
                        state = 13;
                        tokenStart = position;
                        return;
                    }
                    break;
                case '!':
                    tokenStart = position;
                    Flush(0);
                    state = 22;
                    return;
                case '?':
                    tokenStart = position;
                    Flush(0);
                    state = 21;
                    return;
            }

            tokenEnd = position - 1;
            TakeElementName();
            textStart = position;
            if (c == '/')
            {
                StartElement(true);
                state = 3;
                return;
            }

            StartElement(false);
            state = 8;
        }

        /// <summary>
        /// A '/' just before the current character marks a self-closing tag, which gets both
        /// events; otherwise only the start event is sent.
        /// </summary>
        private void CloseStartTag()
        {
            if (s[position - 2] == '/')
            {
                EmptyElement();
            }
            else
            {
                StartElement(false);
            }
        }

        /// <summary>
        /// Handles the first character after a tag or markup closes. On '&lt;', or on any character
        /// while whitespace is not kept, pending text ending before it is sent to Yo. Scanning then
        /// continues as plain text with the same character.
        /// </summary>
        private void ReadContent(char c, int end)
        {
            if (c == '<' || !keepWhitespace)
            {
                lastParsed = position - 1;
                textEnd = position - 1;
                tokenStart = position - 1;
                Flush(1);
            }

            state = 0;
            ReadText(c, end);
        }

        /// <summary>
        /// Scans character data up to '&lt;', '&amp;' or '_', leaving textStart..textEnd as the
        /// pending run. '&lt;' flushes with mode 2, so trailing whitespace before a tag goes to Yo.
        /// '&amp;' and '_' keep the text before them pending and hand over to the entity and escape
        /// states.
        /// </summary>
        private void ReadText(char c, int end)
        {
            while (true)
            {
                switch (c)
                {
                    case '<':
                        lastParsed = position - 1;
                        textEnd = position - 1;
                        tokenStart = position;
                        Flush(2);
                        state = 2;
                        return;
                    case '&':
                        if (!ignoreEntities)
                        {
                            textEnd = position - 1;
                            entityStart = position;
                            state = 14;
                            return;
                        }
                        break;
                    case '_':
                        if (!ignoreEntities)
                        {
                            textEnd = position - 1;
                            entityStart = position;
                            state = 32;
                            return;
                        }
                        break;
                    case '\r':
                        // A following '\n' is consumed only when it lies before end. A pair in the
                        // same chunk flushes the line.
                        if (splitLines && position < end && s[position] == '\n')
                        {
                            // The LF joins the run: for "ab\r\n", textEnd covers all four
                            // characters, and while whitespace is not kept, Flush(2) sends "ab" to
                            // x and "\r\n" to Yo.
                            position++;
                            lastParsed = position - 1;
                            textEnd = position;
                            Flush(2);
                        }
                        break;
                }

                if (!TryRead(end, ref c))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Skips whitespace and stray '/' between attributes, keeping textStart just past them. On
        /// '&gt;', the end event is sent only when '/' directly precedes it, as in &lt;a/&gt; or
        /// &lt;a x="1"/&gt;, because the start event already went out; everything through '&gt;'
        /// may then be dropped. Any other character begins an attribute name.
        /// </summary>
        private void ReadAttributeStart(char c, int end)
        {
            while (IsSpace(c) || c == '/')
            {
                textStart = position;
                if (!TryRead(end, ref c))
                {
                    return;
                }
            }

            if (c == '>')
            {
                lastParsed = position;
                textStart = position;
                if (s[position - 2] == '/')
                {
                    EndElement(true);
                }

                state = 8;
                shiftMark = lastParsed;
                return;
            }

            tokenStart = position - 1;
            state = 4;
        }

        /// <summary>
        /// Sees one character per call; any character other than '=', whitespace, '&gt;' or '/'
        /// just extends the name. TakeAttributeName moves tokenStart to position, so setting
        /// tokenEnd to position - 1 afterwards gives an empty range, and a bare attribute such as
        /// &lt;a b&gt; reports an empty value.
        /// </summary>
        private void ReadAttributeName(char c)
        {
            if (c == '=')
            {
                tokenEnd = position - 1;
                TakeAttributeName();
                state = 6;
                return;
            }

            if (IsSpace(c))
            {
                tokenEnd = position - 1;
                TakeAttributeName();
                state = 5;
                tokenStart = position;
                return;
            }

            if (c == '>')
            {
                tokenEnd = position - 1;
                TakeAttributeName();
                tokenEnd = position - 1;
                ReportAttribute();
                textStart = position;
                CloseStartTag();
                state = 8;
                return;
            }

            if (c != '/')
            {
                return;
            }

            // A '/' ends a bare attribute, as in <a b/>, and state 5 handles what follows.
            tokenEnd = position - 1;
            TakeAttributeName();
            tokenEnd = position - 1;
            ReportAttribute();
            state = 5;
        }

        /// <summary>
        /// After whitespace, '=' still gives the name a value. Any other character reports the name
        /// with an empty value and starts a new name, so &lt;a b c=1&gt; yields b with "" and then
        /// c.
        /// </summary>
        private void ReadAfterAttributeName(char c, int end)
        {
            while (IsSpace(c))
            {
                if (!TryRead(end, ref c))
                {
                    return;
                }
            }

            tokenStart = position - 1;
            switch (c)
            {
                case '=':
                    state = 6;
                    return;
                case '>':
                    lastParsed = position;
                    tokenEnd = position - 1;
                    ReportAttribute();
                    CloseStartTag();
                    state = 8;
                    return;
            }

            tokenEnd = position - 1;
            ReportAttribute();
            tokenStart = position - 1;
            state = 4;
        }

        /// <summary>
        /// A quote starts a quoted value after it, and '&amp;' starts an unquoted value with an
        /// entity, resetting valueBuffer. '&gt;' closes the tag with an empty value; anything else
        /// starts an unquoted value at this character.
        /// </summary>
        private void ReadBeforeAttributeValue(char c, int end)
        {
            while (IsSpace(c))
            {
                if (!TryRead(end, ref c))
                {
                    return;
                }
            }

            switch (c)
            {
                case '"':
                    state = 12;
                    tokenStart = position;
                    return;
                case '\'':
                    state = 11;
                    tokenStart = position;
                    return;
                case '>':
                    lastParsed = position;
                    tokenEnd = position - 1;
                    ReportAttribute();
                    CloseStartTag();
                    state = 8;
                    return;
                case '&':
                    state = 15;
                    entityStart = position;
                    valueHasEntities = true;
                    valueBuffer.H(0);
                    return;
                default:
                    tokenStart = position - 1;
                    state = 7;
                    return;
            }
        }

        /// <summary>
        /// An unquoted value ends at whitespace or '&gt;'. When '/' directly precedes '&gt;', it is
        /// left out of the value and the tag is reported as empty, so &lt;a x=1/&gt; gives x = "1"
        /// followed by a start and an end event.
        /// </summary>
        private void ReadUnquotedValue(char c, int end)
        {
            while (true)
            {
                var isClose = c == '>';
                if (c == '&')
                {
                    if (!valueHasEntities)
                    {
                        valueHasEntities = true;
                        valueBuffer.H(0);
                    }

                    tokenEnd = position - 1;
                    state = 15;
                    entityStart = position;
                    return;
                }

                if (IsSpace(c) || isClose)
                {
                    tokenEnd = position - 1;
                    var selfClosing = s[position - 2] == '/';
                    if (isClose && selfClosing)
                    {
                        tokenEnd = position - 2;
                    }

                    lastParsed = position;
                    ReportAttribute();
                    if (isClose)
                    {
                        textStart = position;
                        if (selfClosing)
                        {
                            EmptyElement();
                        }
                        else
                        {
                            StartElement(false);
                        }

                        state = 8;
                        return;
                    }

                    state = 3;
                    return;
                }

                if (!TryRead(end, ref c))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// The other quote character is ordinary here. Each '&amp;' hands over to entityState,
        /// which comes back to this state once the entity is resolved.
        /// </summary>
        private void ReadQuotedValue(char c, int end, char quote, int entityState)
        {
            while (true)
            {
                if (c == '&' && !ignoreEntities)
                {
                    if (!valueHasEntities)
                    {
                        valueHasEntities = true;
                        valueBuffer.H(0);
                    }

                    tokenEnd = position - 1;
                    entityStart = position;
                    state = entityState;
                    return;
                }

                if (c == quote)
                {
                    tokenEnd = position - 1;
                    ReportAttribute();
                    state = 3;
                    return;
                }

                if (!TryRead(end, ref c))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Runs on the character after "&lt;/". If it cannot start a name, the "&lt;/" is handed
        /// back to text: textStart steps back one and the character is read again in state 0.
        /// </summary>
        private void ReadEndTag(char c, int end)
        {
            if (s[position - 2] == '/' && !IsNameStart(c))
            {
                textStart--;
                state = 0;
                position--;
                return;
            }

            while (IsNameChar(c))
            {
                if (!TryRead(end, ref c))
                {
                    return;
                }
            }

            state = 29;
            tokenEnd = position - 1;
            ReadAfterEndTagName(c);
        }

        /// <summary>
        /// Whitespace after the name is skipped, and the first other character ends the tag. Unless
        /// that character is '&gt;', state 18 discards everything up to the next '&gt;', so "&lt;/a
        /// x&gt;" still closes a.
        /// </summary>
        private void ReadAfterEndTagName(char c)
        {
            if (IsSpace(c))
            {
                return;
            }

            lastParsed = position;
            EndElement(false);
            state = c != '>' ? 18 : 8;
        }

        /// <summary>
        /// Scans the reference name after '&amp;', accepting '#' for numeric forms. Pending text
        /// before the '&amp;' is flushed first so order is kept. A ';' terminator is consumed, and
        /// any other terminator is read again as text, so "&amp;lt b" with option bit 1 yields
        /// "&lt;" and then " b".
        /// </summary>
        private void ReadTextEntity(char c, int end)
        {
            while (IsNameChar(c) || c == '#')
            {
                if (!TryRead(end, ref c))
                {
                    return;
                }
            }

            lastParsed = position;
            entityEnd = position - 1;
            Flush(0);
            var str = ResolveEntity(c);
            textEnd = position;
            ReportEntityText(str);
            state = 0;
            if (c != ';')
            {
                position--;
                textStart = position;
            }
        }

        /// <summary>
        /// The literal run before the '&amp;' is appended first, then the resolved text. For an
        /// unquoted value that run is skipped when empty, since tokenStart may lie past tokenEnd.
        /// tokenStart then restarts after ';', or at any other terminator, which is read again.
        /// </summary>
        private void ReadValueEntity(char c, int end, bool unquoted, int valueState)
        {
            while (IsNameChar(c) || c == '#')
            {
                if (!TryRead(end, ref c))
                {
                    return;
                }
            }

            lastParsed = position;
            entityEnd = position - 1;
            var str = ResolveEntity(c);
            if (!unquoted || tokenEnd > tokenStart)
            {
                valueBuffer.zj(K(tokenStart, tokenEnd));
            }

            valueBuffer.zj(str);
            state = valueState;
            if (c != ';')
            {
                position--;
                tokenStart = position;
                return;
            }

            tokenStart = position;
        }

        /// <summary>
        /// Ends only at "?&gt;"; tokenEnd excludes both characters, and tokenStart already sits
        /// just after "&lt;?".
        /// </summary>
        private void ReadProcessingInstruction(char c, int end)
        {
            while (c != '>' || s[position - 2] != '?')
            {
                if (!TryRead(end, ref c))
                {
                    return;
                }
            }

            lastParsed = position;
            tokenEnd = position - 2;
            ReportProcessingInstruction();
            state = 8;
        }

        /// <summary>
        /// Runs on the character after "&lt;!". '-' may begin a comment, '&gt;' ends an empty
        /// "&lt;!&gt;" with no report, and '[' begins a marked section keyword. Anything else is a
        /// declaration whose body starts at this character.
        /// </summary>
        private void ReadMarkupStart(char c)
        {
            switch (c)
            {
                case '-':
                    state = 19;
                    return;
                case '>':
                    textStart = position;
                    state = 8;
                    return;
            }

            if (c == '[')
            {
                tokenStart = position;
                state = 25;
                return;
            }

            state = 23;
        }

        /// <summary>
        /// A '&gt;' ends the declaration only outside quotes and brackets. '[', '"' and '\'' switch
        /// to states that skip to the matching terminator and then return here, so an internal
        /// subset like [&lt;!ENTITY e "x"&gt;] does not end it.
        /// </summary>
        private void ReadDeclaration(char c, int end)
        {
            while (true)
            {
                switch (c)
                {
                    case '>':
                        lastParsed = position;
                        tokenEnd = position - 1;
                        ReportDeclaration();
                        state = 8;
                        return;
                    case '[':
                        state = 28;
                        return;
                    case '"':
                        state = 27;
                        return;
                    case '\'':
                        state = 26;
                        return;
                }

                if (!TryRead(end, ref c))
                {
                    return;
                }
            }
        }

        private void SkipDeclarationPart(char c, int end, char terminator)
        {
            while (c != terminator)
            {
                if (!TryRead(end, ref c))
                {
                    return;
                }
            }

            state = 23;
        }

        /// <summary>
        /// Reads a marked section keyword up to its '['; a "]&gt;" met first ends the section with
        /// only the keyword.
        /// </summary>
        private void ReadMarkedSectionKeyword(char c, int end)
        {
            while (true)
            {
                if (c == '[')
                {
                    state = 24;
                    textStart = position;
                    tokenEnd = position - 1;
                    return;
                }

                if (c == '>' && s[position - 2] == ']')
                {
                    lastParsed = position;
                    tokenEnd = position - 2;
                    ReportMarkedSection();
                    state = 0;
                    return;
                }

                if (!TryRead(end, ref c))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Only "]]&gt;" ends the section. textEnd excludes those three characters, so '&lt;',
        /// '&amp;' and single ']' inside stay in the content.
        /// </summary>
        private void ReadMarkedSection(char c, int end)
        {
            while (c != '>' || s[position - 2] != ']' || s[position - 3] != ']')
            {
                if (!TryRead(end, ref c))
                {
                    return;
                }
            }

            lastParsed = position;
            textEnd = position - 3;
            ReportMarkedSection();
            state = 0;
        }

        /// <summary>
        /// A "&lt;!-" not followed by a second '-' is handled as a declaration.
        /// </summary>
        private void ReadCommentStart(char c)
        {
            if (c == '-')
            {
                tokenStart = position;
                state = 20;
                return;
            }

            state = 23;
        }

        private void ReadComment(char c, int end)
        {
            while (c != '-')
            {
                if (!TryRead(end, ref c))
                {
                    return;
                }
            }

            state = 30;
        }

        /// <summary>
        /// A second '-' closes the body, with tokenEnd before the "--", while a single '-' returns
        /// to the body, so "&lt;!--a-b--&gt;" reports "a-b". lastParsed is set one past the '&gt;'
        /// that must follow.
        /// </summary>
        private void ReadCommentDash(char c)
        {
            if (c == '-')
            {
                lastParsed = position + 1;
                tokenEnd = position - 2;
                ReportComment();
                state = 31;
                return;
            }

            state = 20;
        }

        /// <summary>
        /// Anything but '&gt;' after "--" raises IXv with code 204, so "--" cannot appear inside a
        /// comment.
        /// </summary>
        private void ReadCommentEnd(char c)
        {
            if (c != '>')
            {
                throw new IXv(204, "Invalid XML: extra characters in comment declaration.");
            }

            textStart = position;
            state = 8;
        }

        /// <summary>
        /// Scans name characters after '_' up to a closing '_'. When the scan ends on another
        /// character, ResolveEscape has built the text without a closing '_', and that character is
        /// read again. For example, "snake_case " gives "snake" and "_case" through x, and text
        /// then resumes at the space.
        /// </summary>
        private void ReadEscape(char c, int end)
        {
            while (IsNameChar(c) && c != '_')
            {
                if (!TryRead(end, ref c))
                {
                    return;
                }
            }

            lastParsed = position;
            entityEnd = position - 1;
            Flush(0);
            var str = ResolveEscape(c);
            textEnd = position;
            ReportEntityText(str);
            state = 0;
            if (c == '_')
            {
                return;
            }

            textStart--;
            position--;
            lastParsed = position;
            shiftMark = position;
        }

        /// <summary>
        /// Receives character data and resolved entity or escape text.
        /// </summary>
        public virtual void x(string @string)
        {
            if (handler != null)
            {
                handler.C(@string);
            }
        }

        public virtual void r(string entityValue, string entityIgnoreReason)
        {
            if (handler != null)
            {
                handler.Y(entityValue, entityIgnoreReason);
            }
        }

        public virtual void Z(string @string)
        {
            if (handler != null)
            {
                handler.X(@string);
            }
        }

        /// <summary>
        /// Receives whole runs flushed with mode 1 and trailing whitespace split off by mode 2.
        /// </summary>
        public virtual void Yo(string @string)
        {
            if (handler != null)
            {
                handler.I(@string);
            }
        }

        /// <summary>
        /// Offers resolved entity text to the handler in a one-element array; whatever the handler
        /// leaves in element 0 replaces the contents of retb.
        /// </summary>
        public virtual void f(string unknownEntity, JWR retb)
        {
            if (handler != null)
            {
                var array = new string[]
                {
                    retb.ToString()
                };
                handler.O(unknownEntity, array);
                retb.H(0);
                retb.zj(array[0]);
            }
        }

        /// <summary>
        /// Start and end events pass "" as the namespace, and the same name as both local and
        /// qualified name.
        /// </summary>
        public virtual void a(string uri, string localName, string qName, bool ss)
        {
            if (handler != null)
            {
                handler.m(uri, localName, qName, ss);
            }
        }

        public virtual void M(string uri, string localName, string qName, bool ss)
        {
            if (handler != null)
            {
                handler.P(uri, localName, qName, ss);
            }
        }

        /// <summary>
        /// Announces one attribute by name; its value is read through S or r during this call.
        /// </summary>
        public virtual void Yd(string procName)
        {
            if (handler != null)
            {
                handler.FL(procName);
            }
        }

        public virtual void YM(string procData)
        {
            if (handler != null)
            {
                handler.G(procData);
            }
        }

        public virtual void YB(string chars)
        {
            if (handler != null)
            {
                handler.O(chars);
            }
        }

        /// <summary>
        /// Receives a marked section's keyword and its content.
        /// </summary>
        public virtual void J(string pitarget, string pidata)
        {
            if (handler != null)
            {
                handler.X(pitarget, pidata);
            }
        }

        public virtual void Ye(string chars)
        {
            if (handler != null)
            {
                handler.Y(chars);
            }
        }
    }
}
