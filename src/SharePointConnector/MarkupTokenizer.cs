/*
 * Tokenizes markup text incrementally. Callers push chunks through FeedText or FeedChars; each
 * chunk is appended to Buffer after CompactBuffer drops the already consumed prefix, and Scan
 * walks the new characters through a numbered state machine. The recognized pieces go out through
 * virtual On hooks, each of which forwards to the optional handler: text runs, start and end tags,
 * attribute names, comments, "<?...?>" bodies, "<!...>" declarations and "<![name[...]]>"
 * sections. Every position is an integer offset into Buffer, and CompactBuffer shifts all of them
 * together. Scanner state survives between chunks, so one tag may be split over several feeds.
 * Finish flushes leftover text and resets everything.
 */
using System;
using System.Globalization;
using System.Text;

namespace SharePointConnector
{
    internal class MarkupTokenizer
    {
        /// <summary>
        /// The handler is kept only when it implements IXmlContentHandler; otherwise it stays null
        /// and every On hook below returns without doing anything.
        /// </summary>
        public MarkupTokenizer(object handler, object options)
        {
            if (handler is IXmlContentHandler)
            {
                this.handler = (IXmlContentHandler)handler;
            }
            this.Initialize();
        }

        /// <summary>
        /// Drops the collections and Buffer. Because Buffer is null afterwards, no member that
        /// reads or appends to it may be called on this instance again.
        /// </summary>
        public void Release()
        {
            this.OpenTags = null;
            this.nesting = null;
            this.Elements = null;
            this.namePool = null;
            this.Context = null;
            this.Buffer = null;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Bit 1 lets ReadEntityReference decode the five named XML entities and numeric
        /// references. Bit 2 lets ReadEscapeSequence decode "_xHHHH_" escapes. For example, mode 3
        /// enables both and mode 0 leaves every reference literal.
        /// </summary>
        public void SetEntityMode(int mode)
        {
            this.entityMode = mode;
        }

        public bool IsNewlineNormalized()
        {
            return this.normalizeNewlines;
        }

        /// <summary>
        /// When set, a "\r\n" pair met in text state flushes the text up to and including the pair.
        /// This happens only if the '\n' is already in the buffer when the '\r' is scanned.
        /// </summary>
        public void SetNormalizeNewlines(bool value)
        {
            this.normalizeNewlines = value;
        }

        /// <summary>
        /// Returns the pending text range textStart..textEnd. It requires textEnd &gt;= textStart,
        /// since StringBuilder.ToString rejects a negative length.
        /// </summary>
        public string GetSegment()
        {
            return this.Buffer.ToString(this.textStart, this.textEnd - this.textStart);
        }

        public string GetValueText()
        {
            return this.Buffer.ToString(this.valueStart, this.valueEnd - this.valueStart);
        }

        /// <summary>
        /// Meant to be called while OnAttributeValue runs, before EmitAttribute moves valueStart
        /// and clears hasPendingValue. Once an entity has been decoded inside the value,
        /// valueBuilder holds everything up to that entity and the literal tail
        /// valueStart..valueEnd is appended to it. With entity mode bit 1, the value a&amp;amp;b
        /// leaves "a&amp;" in the builder, the tail "b" is added, and the result is "a&amp;b".
        /// Without any entity, the raw buffer range is returned, or "" when the range is empty.
        /// </summary>
        public string GetValue()
        {
            if (this.hasPendingValue)
            {
                if (this.valueStart < this.valueEnd)
                {
                    this.valueBuilder.Append(this.Buffer.ToString(this.valueStart, this.valueEnd - this.valueStart));
                }
                return this.valueBuilder.ToString();
            }
            if (this.valueEnd > this.valueStart)
            {
                return this.Buffer.ToString(this.valueStart, this.valueEnd - this.valueStart);
            }
            return "";
        }

        public string GetBufferRange(int start, int end)
        {
            return this.Buffer.ToString(start, end - start);
        }

        /// <summary>
        /// Creates the collections once; ResetState then sets up the per-document state that Finish
        /// also clears.
        /// </summary>
        private void Initialize()
        {
            this.OpenTags = new ItemCollection<string>();
            this.nesting = new NestingStack();
            this.Elements = new MessageList();
            this.ResetState();
        }

        /// <summary>
        /// Returns to text state 0 with every offset at zero. It creates a fresh name pool and an
        /// empty Buffer, so any unscanned or partly scanned input is discarded.
        /// </summary>
        private void ResetState()
        {
            this.state = 0;
            this.elementName = "";
            this.attributeName = "";
            this.position = 0;
            this.tagStart = 0;
            this.consumed = 0;
            this.mark = 0;
            this.textStart = 0;
            this.textEnd = 0;
            this.valueStart = 0;
            this.valueEnd = 0;
            this.entityStart = 0;
            this.entityEnd = 0;
            this.OpenTags.f();
            this.nesting.Clear();
            this.Context = null;
            this.Elements.Clear();
            this.namePool = new StringPool2();
            this.Buffer = new StringBuilder();
        }

        public string ReadValue()
        {
            return this.GetValue();
        }

        /// <summary>
        /// Copies the raw, undecoded value range and ignores any entity text gathered in
        /// valueBuilder. The count is capped at the range length; for example, a 10-character range
        /// with count 4 copies 4 characters and returns 4, and an empty range returns 0.
        /// </summary>
        public int CopyValueTo(char[] destination, int offset, int count)
        {
            int num = this.valueEnd - this.valueStart;
            if (num <= 0)
            {
                return 0;
            }
            int num2 = Math.Min(count, num);
            this.Buffer.CopyTo(this.valueStart, destination, offset, num2);
            return num2;
        }

        /// <summary>
        /// Interns the raw value range through the caller's pool rather than the tokenizer's own
        /// name pool, and returns "" for an empty range.
        /// </summary>
        public string ExtractValue(StringPool2 pool)
        {
            if (this.valueEnd - this.valueStart <= 0)
            {
                return "";
            }
            return pool.Intern(this.Buffer, this.valueStart, this.valueEnd);
        }

        /// <summary>
        /// Call once after the last chunk; any construct still open at that point is lost when the
        /// state is reset.
        /// </summary>
        public virtual void Finish()
        {
            this.EmitPending();
        }

        /// <summary>
        /// Scan stops only when position reaches the limit, so position equals the buffer end
        /// before each append. Adding the chunk length therefore scans exactly the new text.
        /// </summary>
        public virtual void FeedText(string text)
        {
            this.AppendText(text);
            int length = text.Length;
            this.Advance(this.position + length);
        }

        /// <summary>
        /// A null array or a negative offset is silently ignored. A count running past the array
        /// end is clipped; for example, a 10-element array with offset 8 and count 5 appends only 2
        /// characters.
        /// </summary>
        public virtual void FeedChars(char[] chars, int offset, int count)
        {
            if (chars == null || offset < 0)
            {
                return;
            }
            if (offset + count > chars.Length)
            {
                count = chars.Length - offset;
            }
            this.AppendChars(chars, offset, count);
            this.Advance(this.position + count);
        }

        public virtual void EmitPending()
        {
            // If nothing is pending in text, after-tag, entity or escape state, the text range is
            // stretched to the current position. Trailing text with no following '<', such as
            // "abc" at the end of input, is then still reported.
            if (this.textStart >= this.textEnd && (this.state == 8 || this.state == 0 || this.state == 14 || this.state == 32))
            {
                this.textEnd = this.position;
            }
            // Reports the range as raw text before the reset discards Buffer.
            this.FlushText(0);
            this.ResetState();
        }

        /// <summary>
        /// An empty string produces no callback and leaves consumed and textStart untouched.
        /// Otherwise everything up to mark becomes droppable, and the text range restarts at
        /// textEnd.
        /// </summary>
        private void EmitText(string text)
        {
            if (text.Length <= 0)
            {
                return;
            }
            this.OnRawText(text);
            this.consumed = this.mark;
            this.textStart = this.textEnd;
        }

        /// <summary>
        /// Reports textStart..textEnd in one of four ways chosen by mode. When the range is empty,
        /// nothing is reported and textStart jumps to position, except in state 8 with whitespace
        /// not kept, where textStart stays put.
        /// </summary>
        private void FlushText(int mode)
        {
            if (this.textStart >= this.textEnd)
            {
                if (this.keepWhitespace || this.state != 8)
                {
                    this.textStart = this.position;
                }
            }
            else
            {
                switch (mode)
                {
                    // Mode 0 sends the whole range to OnRawText, and mode 1 sends it to
                    // OnProcessingInstruction.
                    case 0:
                        {
                            string text = this.GetSegment();
                            this.OnRawText(text);
                            break;
                        }
                    case 1:
                        this.OnProcessingInstruction(this.GetSegment());
                        break;
                    // Mode 2 splits off trailing whitespace unless keepWhitespace is set. For
                    // example, "ab  " gives OnRawText("ab") and then OnProcessingInstruction("
                    // "), while "   " alone gives only the second call.
                    case 2:
                        {
                            int end = this.textEnd;
                            if (!this.keepWhitespace)
                            {
                                while (end > this.textStart && (this.flags[(int)this.Buffer[end - 1]] & 1) != 0)
                                {
                                    end--;
                                }
                            }
                            if (end > this.textStart)
                            {
                                string text2 = this.Buffer.ToString(this.textStart, end - this.textStart);
                                this.OnRawText(text2);
                            }
                            if (end < this.textEnd)
                            {
                                this.OnProcessingInstruction(this.Buffer.ToString(end, this.textEnd - end));
                            }
                            break;
                        }
                    // Mode 3 drops trailing whitespace and leaves textStart at the cut, so the
                    // whitespace stays pending. It returns early, so consumed advances only when
                    // some text was actually reported.
                    case 3:
                        {
                            int end = this.textEnd;
                            while (end > this.textStart && (this.flags[(int)this.Buffer[end - 1]] & 1) != 0)
                            {
                                end--;
                            }
                            if (end > this.textStart)
                            {
                                string text3 = this.Buffer.ToString(this.textStart, end - this.textStart);
                                this.OnRawText(text3);
                                this.consumed = this.mark;
                            }
                            this.textStart = end;
                            return;
                        }
                }
                // After modes 0 to 2 everything before mark may be removed by the next
                // CompactBuffer, and the text range restarts empty.
                this.consumed = this.mark;
                this.textStart = this.textEnd;
            }
        }

        /// <summary>
        /// The range holds the entity name between '&amp;' and its terminator. A name that matches
        /// nothing appends nothing, and the caller then falls back to the literal text.
        /// </summary>
        private void DecodeXmlEntity(StringBuilder source, int start, int end, TextBuffer target)
        {
            int num = end - start;
            if (num == 2 && source[start] == 'l' && source[start + 1] == 't')
            {
                target.Append('<');
                return;
            }
            if (num == 2 && source[start] == 'g' && source[start + 1] == 't')
            {
                target.Append('>');
                return;
            }
            if (num == 3 && source[start] == 'a' && source[start + 1] == 'm' && source[start + 2] == 'p')
            {
                target.Append('&');
                return;
            }
            if (num == 4 && source[start] == 'a' && source[start + 1] == 'p' && source[start + 2] == 'o' && source[start + 3] == 's')
            {
                target.Append('\'');
                return;
            }
            if (num == 4 && source[start] == 'q' && source[start + 1] == 'u' && source[start + 2] == 'o' && source[start + 3] == 't')
            {
                target.Append('"');
                return;
            }
            // Numeric references are handled here. "#x41" parses "41" as hex, and "#65" parses
            // "65" as decimal; both append 'A'. A parse failure is swallowed, leaving target
            // empty.
            if (num > 0 && source[start] == '#')
            {
                try
                {
                    if (source[start + 1] == 'x')
                    {
                        string s = source.ToString(start + 2, end - (start + 2));
                        long num2 = int.Parse(s, System.Globalization.NumberStyles.HexNumber);
                        target.Append((char)num2);
                    }
                    else
                    {
                        string s2 = source.ToString(start + 1, end - (start + 1));
                        target.Append((char)int.Parse(s2));
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// The terminator is the character that ended the name. If decoding produced nothing, the
        /// literal "&amp;name" is rebuilt, and ';' is added back only when it was the terminator,
        /// because any other terminator is pushed back and scanned again by the caller. For
        /// example, an unknown "&amp;foo;" stays "&amp;foo;", while "&amp;foo " gives "&amp;foo"
        /// and the space is rescanned.
        /// </summary>
        private string ReadEntityReference(char terminator)
        {
            TextBuffer builder = new TextBuffer(16);
            if ((this.entityMode & 1) != 0)
            {
                this.DecodeXmlEntity(this.Buffer, this.entityStart, this.entityEnd, builder);
            }
            if (builder.Length() == 0)
            {
                string value = this.GetBufferRange(this.entityStart, this.entityEnd);
                builder.Append('&');
                builder.Append(value);
                if (terminator == ';')
                {
                    builder.Append(terminator);
                }
            }
            // The handler may replace the text chosen above with its own through ResolveEntity.
            if (!this.skipEntityResolution)
            {
                string entityName = this.GetBufferRange(this.entityStart, this.entityEnd);
                this.ResolveEntity(entityName, builder);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Only an 'x' followed by exactly four hex digits is decoded; for example, the range
        /// "x0041" from "_x0041_" appends 'A'. Any other shape appends nothing.
        /// </summary>
        private void DecodeEscapedChar(StringBuilder source, int start, int end, TextBuffer target)
        {
            if (source[start] == 'x' && end - (start + 1) == 4)
            {
                try
                {
                    string s = source.ToString(start + 1, end - (start + 1));
                    long num = int.Parse(s, System.Globalization.NumberStyles.HexNumber);
                    target.Append((char)num);
                }
                catch (Exception)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Decoding happens only when mode bit 2 is set and the sequence closed with '_'. Otherwise
        /// the literal '_' plus name is rebuilt, with the closing '_' restored only if it was the
        /// terminator.
        /// </summary>
        private string ReadEscapeSequence(char terminator)
        {
            TextBuffer builder = new TextBuffer(16);
            if ((this.entityMode & 2) != 0 && terminator == '_')
            {
                this.DecodeEscapedChar(this.Buffer, this.entityStart, this.entityEnd, builder);
            }
            if (builder.Length() == 0)
            {
                string value = this.GetBufferRange(this.entityStart, this.entityEnd);
                builder.Append('_');
                builder.Append(value);
                if (terminator == '_')
                {
                    builder.Append(terminator);
                }
            }
            if (!this.skipEntityResolution)
            {
                string entityName = this.GetBufferRange(this.entityStart, this.entityEnd);
                this.ResolveEntity(entityName, builder);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Names are interned through namePool, so identical tag names share one string instance.
        /// valueStart moves on so the next token is measured from here.
        /// </summary>
        private void CaptureElementName()
        {
            this.elementName = this.namePool.Intern(this.Buffer, this.valueStart, this.valueEnd);
            this.valueStart = this.position;
            this.attributeName = "";
        }

        private void CaptureAttributeName()
        {
            this.attributeName = this.namePool.Intern(this.Buffer, this.valueStart, this.valueEnd);
            this.valueStart = this.position;
        }

        /// <summary>
        /// The hook receives only the name; any value must be read from GetValue, ReadValue or
        /// CopyValueTo inside that call. The reset that follows discards the range and the entity
        /// state, so the next attribute starts clean.
        /// </summary>
        private void EmitAttribute()
        {
            this.OnAttributeValue(this.attributeName);
            this.attributeName = "";
            this.valueStart = this.position;
            this.hasPendingValue = false;
        }

        private void HandleEmptyElement()
        {
            this.StartElement(true);
            this.EndElement(true);
        }

        /// <summary>
        /// OpenTags is given the name before the hook runs. The namespace is always empty, and the
        /// whole tag name is passed as both local and qualified name without splitting any prefix.
        /// </summary>
        private void StartElement(bool isEmpty)
        {
            this.OpenTags.K(this.elementName);
            this.OnStartElement("", this.elementName, this.elementName, isEmpty);
        }

        /// <summary>
        /// For an empty element the tag's own name is reported. Otherwise the name taken from
        /// OpenTags is used unless its length differs from the closing name in
        /// valueStart..valueEnd, in which case the closing name is interned and reported instead;
        /// for example, stored "item" against "&lt;/items&gt;" reports "items".
        /// </summary>
        private void EndElement(bool isEmpty)
        {
            // Flushing first makes text inside the element reach the handler before its end event.
            this.FlushText(0);
            string text = this.OpenTags.y();
            if (isEmpty)
            {
                text = this.elementName;
            }
            else if (text.Length != this.valueEnd - this.valueStart)
            {
                text = this.namePool.Intern(this.Buffer, this.valueStart, this.valueEnd);
            }
            this.OnEndElement("", text, text, isEmpty);
            this.valueStart = this.position;
            this.consumed = this.mark;
        }

        /// <summary>
        /// The body range excludes the opening "&lt;!--" and the closing "--", because state 30
        /// sets valueEnd before them.
        /// </summary>
        private void EmitComment()
        {
            this.FlushText(0);
            this.OnComment(this.GetValueText());
            this.consumed = this.mark;
        }

        /// <summary>
        /// Receives the text between "&lt;?" and "?&gt;". Everything after the first space is run
        /// through AttributePattern, and an encoding value found there is kept in the encoding
        /// field. The full text, target name included, still goes to OnXmlDeclaration. For example,
        /// 'xml version="1.0" encoding="utf-8"' stores "utf-8".
        /// </summary>
        private void EmitXmlDeclaration()
        {
            this.FlushText(0);
            string text = "";
            if (this.valueStart < this.valueEnd)
            {
                text = this.GetBufferRange(this.valueStart, this.valueEnd);
            }
            int num = text.IndexOf(" ");
            if (num > -1)
            {
                string attributes = StringHelper.Substring(text, num + 1);
                // In each match, group 1 is the name, group 3 is the value, and group 2 is the
                // optional quote that the backreference requires to close.
                MatchEnumerator match = MarkupTokenizer.AttributePattern.Match(attributes);
                if (match.HasCurrent())
                {
                    do
                    {
                        string name = match.GroupValue(1);
                        string value = match.GroupValue(3);
                        if (StringHelper.EqualsIgnoreCase(name, "encoding"))
                        {
                            this.encoding = value;
                        }
                    }
                    while (match.MoveNext());
                }
            }
            this.OnXmlDeclaration(text);
            this.consumed = this.mark;
            this.valueStart = this.position;
        }

        /// <summary>
        /// Carries the body of a "&lt;!...&gt;" declaration, from just after "&lt;!" up to the
        /// closing '&gt;', to OnText.
        /// </summary>
        private void EmitDeclaration()
        {
            this.FlushText(0);
            this.OnText(this.GetValueText());
            this.consumed = this.mark;
        }

        /// <summary>
        /// For "&lt;![CDATA[x&lt;y]]&gt;", the name range is "CDATA" (trimmed) and the content
        /// range is "x&lt;y". A "&lt;![...]&gt;" form with no second '[' passes content only when
        /// the text range is non-empty. Both ranges then restart at position, and the scanner
        /// returns to text state 0.
        /// </summary>
        private void EmitEvdeFen()
        {
            string text = this.GetValueText();
            string text2 = "";
            if (this.textEnd > this.textStart)
            {
                text2 = this.GetSegment();
            }
            this.OnEvdeFen(text.Trim(), text2);
            this.consumed = this.mark;
            this.textStart = this.position;
            this.valueStart = this.position;
        }

        /// <summary>
        /// Runs before each append, never during Scan. It removes the consumed prefix and shifts
        /// every offset down by the removed amount, clamping at zero.
        /// </summary>
        private void CompactBuffer()
        {
            // In text state with text still pending, only the part before textStart is cut so the
            // pending text survives. For example, with consumed 10, textStart 4 and valueStart 12,
            // 4 characters are removed and valueStart becomes 8; in other states, 10 are removed
            // and valueStart becomes 2.
            if (this.state == 0 && this.textStart < this.consumed)
            {
                this.Buffer.Remove(0, this.textStart);
                this.consumed = this.textStart;
            }
            else if (this.consumed > 0)
            {
                this.Buffer.Remove(0, (this.consumed < this.Buffer.Length) ? this.consumed : this.Buffer.Length);
            }
            if (this.consumed > 0)
            {
                this.valueStart -= ((this.valueStart < this.consumed) ? this.valueStart : this.consumed);
                this.valueEnd -= ((this.valueEnd < this.consumed) ? this.valueEnd : this.consumed);
                this.textStart -= ((this.textStart < this.consumed) ? this.textStart : this.consumed);
                this.textEnd -= ((this.textEnd < this.consumed) ? this.textEnd : this.consumed);
                this.mark -= ((this.mark < this.consumed) ? this.mark : this.consumed);
                this.position -= ((this.position < this.consumed) ? this.position : this.consumed);
                this.entityStart -= ((this.entityStart < this.consumed) ? this.entityStart : this.consumed);
                this.entityEnd -= ((this.entityEnd < this.consumed) ? this.entityEnd : this.consumed);
                this.consumed = 0;
            }
        }

        private void AppendText(string text)
        {
            this.CompactBuffer();
            this.Buffer.Append(text);
        }

        private void AppendChars(char[] chars, int offset, int count)
        {
            this.CompactBuffer();
            this.Buffer.Append(chars, offset, count);
        }

        private void Advance(int limit)
        {
            this.Scan(limit);
        }

        /// <summary>
        /// Consumes characters up to limit, one per turn, dispatching on state. Setting reuse hands
        /// the same character to the next state without reading another one. Decrementing position
        /// pushes a character back so it is read again. Returning at the limit leaves state and
        /// every offset as they are, so the next feed continues mid-construct.
        /// </summary>
        private void Scan(int limit)
        {
            char ch = '\0';
            bool reuse = false;
            while (true)
            {
                if (!reuse)
                {
                    if (this.position == limit)
                    {
                        return;
                    }
                    ch = this.Buffer[this.position];
                    this.position++;
                }
                reuse = false;
                switch (this.state)
                {
                    // State 0 is plain text. '<' ends the text run, flushes it with whitespace
                    // splitting (mode 2) and waits for the tag's first character. '&' and '_'
                    // begin a reference unless ignoreEntities is set, and the text before them
                    // stays pending in textStart..textEnd.
                    case 0:
                        if (ch == '<')
                        {
                            this.mark = this.position - 1;
                            this.textEnd = this.position - 1;
                            this.valueStart = this.position;
                            this.FlushText(2);
                            this.state = 2;
                        }
                        else if (ch == '&')
                        {
                            if (!this.ignoreEntities)
                            {
                                this.textEnd = this.position - 1;
                                this.entityStart = this.position;
                                this.state = 14;
                            }
                        }
                        else if (ch == '_')
                        {
                            if (!this.ignoreEntities)
                            {
                                this.textEnd = this.position - 1;
                                this.entityStart = this.position;
                                this.state = 32;
                            }
                        }
                        else if (ch == '\r')
                        {
                            if (this.normalizeNewlines && this.position < limit && this.Buffer[this.position] == '\n')
                            {
                                this.position++;
                                this.mark = this.position - 1;
                                this.textEnd = this.position;
                                this.FlushText(2);
                            }
                        }
                        break;
                    // State 1 receives the first character after '<' through reuse, then
                    // accumulates name characters. Whitespace ends the name and opens the
                    // attribute area. A '/' directly after '<' starts an end tag, '!' starts a
                    // declaration and '?' starts a "<?...?>" body.
                    case 1:
                        if ((this.flags[ch] & 4) != 0)
                        {
                            break;
                        }
                        if ((this.flags[ch] & 1) != 0)
                        {
                            this.valueEnd = this.position - 1;
                            this.CaptureElementName();
                            this.textStart = this.position;
                            if (this.Buffer[this.position - 2] == '/')
                            {
                                this.HandleEmptyElement();
                            }
                            else
                            {
                                this.StartElement(false);
                            }
                            this.state = 3;
                            break;
                        }
                        this.mark = this.position;
                        if (ch == '/' && this.Buffer[this.position - 2] == '<')
                        {
                            this.state = 13;
                            this.valueStart = this.position;
                            break;
                        }
                        if (ch == '!')
                        {
                            this.valueStart = this.position;
                            this.FlushText(0);
                            this.state = 22;
                            break;
                        }
                        if (ch == '?')
                        {
                            this.valueStart = this.position;
                            this.FlushText(0);
                            this.state = 21;
                            break;
                        }
                        // Any other character, '/' or '>', ends the name directly. For "<br/>" the
                        // start is reported as empty at '/', and state 3 closes it at '>'. For
                        // "<p>" the start is reported at '>' and scanning goes to the after-tag
                        // state.
                        this.valueEnd = this.position - 1;
                        this.CaptureElementName();
                        this.textStart = this.position;
                        if (ch == '/')
                        {
                            this.StartElement(true);
                            this.state = 3;
                        }
                        else
                        {
                            this.StartElement(false);
                            this.state = 8;
                        }
                        break;
                    // State 2 sits just past '<'. A character that can neither start a name nor be
                    // '/', '?' or '!', as in "a < b", means no tag: text resumes at the '<' and
                    // the character is rescanned as text.
                    case 2:
                        this.tagStart = this.position - 2;
                        if ((this.flags[ch] & 2) == 0 && ch != '/' && ch != '?' && ch != '!')
                        {
                            this.textStart = this.position - 2;
                            this.state = 0;
                            this.position--;
                            break;
                        }
                        this.state = 1;
                        reuse = true;
                        break;
                    // State 3 lies inside a start tag between attributes; whitespace and '/' are
                    // skipped.
                    case 3:
                        if ((this.flags[ch] & 1) != 0 || ch == '/')
                        {
                            this.textStart = this.position;
                            break;
                        }
                        // Reaching '>' here closes the tag. A preceding '/' also reports the
                        // element's end, and the whole tag becomes droppable.
                        if (ch == '>')
                        {
                            this.mark = this.position;
                            this.textStart = this.position;
                            if (this.Buffer[this.position - 2] == '/')
                            {
                                this.EndElement(true);
                            }
                            this.state = 8;
                            this.consumed = this.mark;
                            break;
                        }
                        // Any other character starts an attribute name, which is measured from
                        // that character.
                        this.valueStart = this.position - 1;
                        this.state = 4;
                        break;
                    // State 4 reads an attribute name. '=' leads to its value, whitespace leads to
                    // state 5 to see whether '=' follows, and '>' or '/' report the name with an
                    // empty value.
                    case 4:
                        if (ch == '=')
                        {
                            this.valueEnd = this.position - 1;
                            this.CaptureAttributeName();
                            this.state = 6;
                        }
                        else if ((this.flags[ch] & 1) != 0)
                        {
                            this.valueEnd = this.position - 1;
                            this.CaptureAttributeName();
                            this.state = 5;
                            this.valueStart = this.position;
                        }
                        else if (ch == '>')
                        {
                            this.valueEnd = this.position - 1;
                            this.CaptureAttributeName();
                            // A name ending in '>' has no value. This gives it an empty value
                            // range, so the attribute is reported before the tag closes.
                            this.valueEnd = this.position - 1;
                            this.EmitAttribute();
                            this.textStart = this.position;
                            if (this.Buffer[this.position - 2] == '/')
                            {
                                this.EndElement(true);
                            }
                            this.state = 8;
                        }
                        else if (ch == '/')
                        {
                            this.valueEnd = this.position - 1;
                            this.CaptureAttributeName();
                            this.valueEnd = this.position - 1;
                            this.EmitAttribute();
                            this.state = 5;
                        }
                        break;
                    // State 5 follows a name and whitespace. '=' still leads to a value and '>'
                    // reports the attribute as valueless.
                    case 5:
                        if ((this.flags[ch] & 1) != 0)
                        {
                            break;
                        }
                        this.valueStart = this.position - 1;
                        if (ch == '=')
                        {
                            this.state = 6;
                            break;
                        }
                        if (ch == '>')
                        {
                            this.mark = this.position;
                            this.valueEnd = this.position - 1;
                            this.EmitAttribute();
                            if (this.Buffer[this.position - 2] == '/')
                            {
                                this.EndElement(true);
                            }
                            this.state = 8;
                            break;
                        }
                        // Any other character means the previous attribute had no value. It is
                        // reported now, and a new name starts at this character; for example, in
                        // "<option selected value=...>" the 'v' reports "selected".
                        this.valueEnd = this.position - 1;
                        this.EmitAttribute();
                        this.valueStart = this.position - 1;
                        this.state = 4;
                        break;
                    // State 6 follows '='. A quote opens a quoted value measured from after the
                    // quote, and '>' gives an empty value. A leading '&' starts entity collection
                    // at once, and anything else starts an unquoted value.
                    case 6:
                        if ((this.flags[ch] & 1) != 0)
                        {
                            break;
                        }
                        if (ch == '"')
                        {
                            this.state = 12;
                            this.valueStart = this.position;
                        }
                        else if (ch == '\'')
                        {
                            this.state = 11;
                            this.valueStart = this.position;
                        }
                        else if (ch == '>')
                        {
                            this.mark = this.position;
                            this.valueEnd = this.position - 1;
                            this.EmitAttribute();
                            if (this.Buffer[this.position - 2] == '/')
                            {
                                this.EndElement(true);
                            }
                            this.state = 8;
                        }
                        else if (ch == '&')
                        {
                            this.state = 15;
                            this.entityStart = this.position;
                            this.hasPendingValue = true;
                            this.valueBuilder.SetLength(0);
                        }
                        else
                        {
                            this.valueStart = this.position - 1;
                            this.state = 7;
                        }
                        break;
                    // State 7 is an unquoted value, which ends at whitespace or '>'. In "<a
                    // href=x/>" the '/' before '>' is excluded, so the value is "x" and the
                    // element is closed as empty, while "<a href=x/y>" keeps its inner '/'. '&'
                    // starts an entity, and the literal part before it is kept through valueEnd.
                    case 7:
                        {
                            bool isClose = ch == '>';
                            if (ch == '&')
                            {
                                if (!this.hasPendingValue)
                                {
                                    this.hasPendingValue = true;
                                    this.valueBuilder.SetLength(0);
                                }
                                this.valueEnd = this.position - 1;
                                this.state = 15;
                                this.entityStart = this.position;
                                break;
                            }
                            if ((this.flags[ch] & 1) != 0 || isClose)
                            {
                                this.valueEnd = this.position - 1;
                                bool selfClosing = this.Buffer[this.position - 2] == '/';
                                if (isClose && selfClosing)
                                {
                                    this.valueEnd = this.position - 2;
                                }
                                this.mark = this.position;
                                this.EmitAttribute();
                                if (isClose)
                                {
                                    this.textStart = this.position;
                                    if (selfClosing)
                                    {
                                        this.EndElement(true);
                                    }
                                    this.state = 8;
                                }
                                else
                                {
                                    this.state = 3;
                                }
                            }
                            break;
                        }
                    // State 8 comes after a closing '>'. The character is reprocessed in text
                    // state. Before that, the range up to it is flushed in mode 1 when it is '<'
                    // or whitespace is not kept.
                    case 8:
                        if (ch == '<' || !this.keepWhitespace)
                        {
                            this.mark = this.position - 1;
                            this.textEnd = this.position - 1;
                            this.valueStart = this.position - 1;
                            this.FlushText(1);
                        }
                        this.state = 0;
                        reuse = true;
                        break;
                    // States 11 and 12 are single- and double-quoted values. Only the matching
                    // quote ends them, so '>', '<' and the other quote are value characters. '&'
                    // starts entity collection unless ignoreEntities is set.
                    case 11:
                        if (ch == '&')
                        {
                            if (!this.ignoreEntities)
                            {
                                if (!this.hasPendingValue)
                                {
                                    this.hasPendingValue = true;
                                    this.valueBuilder.SetLength(0);
                                }
                                this.valueEnd = this.position - 1;
                                this.entityStart = this.position;
                                this.state = 16;
                            }
                        }
                        else if (ch == '\'')
                        {
                            this.valueEnd = this.position - 1;
                            this.EmitAttribute();
                            this.state = 3;
                        }
                        break;
                    case 12:
                        if (ch == '"')
                        {
                            this.valueEnd = this.position - 1;
                            this.EmitAttribute();
                            this.state = 3;
                        }
                        else if (ch == '&')
                        {
                            if (!this.ignoreEntities)
                            {
                                if (!this.hasPendingValue)
                                {
                                    this.hasPendingValue = true;
                                    this.valueBuilder.SetLength(0);
                                }
                                this.valueEnd = this.position - 1;
                                this.entityStart = this.position;
                                this.state = 17;
                            }
                        }
                        break;
                    // State 13 reads an end-tag name. If the first character after "</" cannot
                    // start a name, the "</" is put back into text and the character is rescanned.
                    // Otherwise the first non-name character fixes the name's end and is handed to
                    // state 29.
                    case 13:
                        if (this.Buffer[this.position - 2] == '/' && (this.flags[ch] & 2) == 0)
                        {
                            this.textStart--;
                            this.state = 0;
                            this.position--;
                            break;
                        }
                        if ((this.flags[ch] & 4) != 0)
                        {
                            break;
                        }
                        this.state = 29;
                        this.valueEnd = this.position - 1;
                        reuse = true;
                        break;
                    // State 14 is a reference in text. Name characters and '#' extend it, and the
                    // first other character ends it. For "a&lt;b" with mode bit 1, the text "a" is
                    // reported, then "<" through EmitText, then scanning returns to text.
                    case 14:
                        if ((this.flags[ch] & 4) == 0 && ch != '#')
                        {
                            this.mark = this.position;
                            this.entityEnd = this.position - 1;
                            this.FlushText(0);
                            string text = this.ReadEntityReference(ch);
                            this.textEnd = this.position;
                            this.EmitText(text);
                            this.state = 0;
                            // A terminator other than ';' belongs to the following text, so it is
                            // pushed back and the text range restarts at it.
                            if (ch != ';')
                            {
                                this.position--;
                                this.textStart = this.position;
                            }
                        }
                        break;
                    // State 15 is an entity in an unquoted value. The literal part collected
                    // before the '&' is appended ahead of the decoded text, keeping valueBuilder
                    // in source order.
                    case 15:
                        if ((this.flags[ch] & 4) == 0 && ch != '#')
                        {
                            this.mark = this.position;
                            this.entityEnd = this.position - 1;
                            string text = this.ReadEntityReference(ch);
                            if (this.valueEnd > this.valueStart)
                            {
                                this.valueBuilder.Append(this.GetBufferRange(this.valueStart, this.valueEnd));
                            }
                            this.valueBuilder.Append(text);
                            this.state = 7;
                            if (ch != ';')
                            {
                                this.position--;
                            }
                            // Literal collection restarts after the entity, or at a pushed-back
                            // terminator.
                            this.valueStart = this.position;
                        }
                        break;
                    // State 16 is an entity in a single-quoted value and returns to state 11. For
                    // example, 'a&amp;b' (with mode bit 1) leaves "a&" in valueBuilder, and
                    // GetValue later adds "b".
                    case 16:
                        if ((this.flags[ch] & 4) == 0 && ch != '#')
                        {
                            this.mark = this.position;
                            this.entityEnd = this.position - 1;
                            string text = this.ReadEntityReference(ch);
                            this.valueBuilder.Append(this.GetBufferRange(this.valueStart, this.valueEnd));
                            this.valueBuilder.Append(text);
                            this.state = 11;
                            if (ch != ';')
                            {
                                this.position--;
                            }
                            this.valueStart = this.position;
                        }
                        break;
                    // State 17 is the same for double-quoted values and returns to state 12.
                    case 17:
                        if ((this.flags[ch] & 4) == 0 && ch != '#')
                        {
                            this.mark = this.position;
                            this.entityEnd = this.position - 1;
                            string text = this.ReadEntityReference(ch);
                            this.valueBuilder.Append(this.GetBufferRange(this.valueStart, this.valueEnd));
                            this.valueBuilder.Append(text);
                            this.state = 12;
                            if (ch != ';')
                            {
                                this.position--;
                            }
                            this.valueStart = this.position;
                        }
                        break;
                    // State 18 discards everything after an end-tag name up to '>', as in "</p
                    // junk>".
                    case 18:
                        if (ch == '>')
                        {
                            this.state = 0;
                        }
                        break;
                    // State 19 follows "<!-". A second '-' starts a comment body; anything else
                    // makes the construct an ordinary declaration.
                    case 19:
                        if (ch == '-')
                        {
                            this.valueStart = this.position;
                            this.state = 20;
                        }
                        else
                        {
                            this.state = 23;
                        }
                        break;
                    // State 20 is the comment body, where a '-' may begin the closing "--".
                    case 20:
                        if (ch == '-')
                        {
                            this.state = 30;
                        }
                        break;
                    // State 21 is a "<?...?>" body, which ends only at a '>' directly preceded by
                    // '?'. The reported text excludes "?>", so '<?xml version="1.0"?>' passes 'xml
                    // version="1.0"'.
                    case 21:
                        if (ch == '>' && this.Buffer[this.position - 2] == '?')
                        {
                            this.mark = this.position;
                            this.valueEnd = this.position - 2;
                            this.EmitXmlDeclaration();
                            this.state = 8;
                        }
                        break;
                    // State 22 follows "<!". "<!>" is skipped without a callback, and '[' starts a
                    // "<![name[...]]>" section.
                    case 22:
                        if (ch == '-')
                        {
                            this.state = 19;
                        }
                        else if (ch == '>')
                        {
                            this.textStart = this.position;
                            this.state = 8;
                        }
                        else if (ch == '[')
                        {
                            this.valueStart = this.position;
                            this.state = 25;
                        }
                        else
                        {
                            this.state = 23;
                        }
                        break;
                    // State 23 is a declaration such as a doctype. It ends at '>' only outside
                    // quotes and square brackets, which states 26 to 28 track, so a '>' inside
                    // '[...]' or a quoted string does not end it.
                    case 23:
                        if (ch == '>')
                        {
                            this.mark = this.position;
                            this.valueEnd = this.position - 1;
                            this.EmitDeclaration();
                            this.state = 8;
                        }
                        else if (ch == '[')
                        {
                            this.state = 28;
                        }
                        else if (ch == '"')
                        {
                            this.state = 27;
                        }
                        else if (ch == '\'')
                        {
                            this.state = 26;
                        }
                        break;
                    // State 24 is section content, which ends only at "]]>". A single ']' or "]>"
                    // stays part of the content.
                    case 24:
                        if (ch == '>' && this.Buffer[this.position - 2] == ']' && this.Buffer[this.position - 3] == ']')
                        {
                            this.mark = this.position;
                            this.textEnd = this.position - 3;
                            this.EmitEvdeFen();
                            this.state = 0;
                        }
                        break;
                    // State 25 reads the section name after "<![" up to the second '['. A "]>"
                    // reached before that ends the section with no content part.
                    case 25:
                        if (ch == '[')
                        {
                            this.state = 24;
                            this.textStart = this.position;
                            this.valueEnd = this.position - 1;
                        }
                        else if (ch == '>' && this.Buffer[this.position - 2] == ']')
                        {
                            this.mark = this.position;
                            this.valueEnd = this.position - 2;
                            this.EmitEvdeFen();
                            this.state = 0;
                        }
                        break;
                    // States 26 to 28 wait for the closing quote or ']' and then return to
                    // declaration state 23. Brackets are not nested, so the first ']' ends the
                    // bracketed part.
                    case 26:
                        if (ch == '\'')
                        {
                            this.state = 23;
                        }
                        break;
                    case 27:
                        if (ch == '"')
                        {
                            this.state = 23;
                        }
                        break;
                    case 28:
                        if (ch == ']')
                        {
                            this.state = 23;
                        }
                        break;
                    // State 29 skips whitespace after an end-tag name, then reports the end using
                    // the name range from state 13. If the character is not '>', the rest of the
                    // tag is skipped in state 18.
                    case 29:
                        if ((this.flags[ch] & 1) != 0)
                        {
                            break;
                        }
                        this.mark = this.position;
                        this.EndElement(false);
                        this.state = ((ch != '>') ? 18 : 8);
                        break;
                    // State 30 follows one '-' inside a comment. A second '-' ends the body before
                    // the "--" and sets mark one past the expected '>'. A single '-', as in "a-b",
                    // returns to the body.
                    case 30:
                        if (ch == '-')
                        {
                            this.mark = this.position + 1;
                            this.valueEnd = this.position - 2;
                            this.EmitComment();
                            this.state = 31;
                        }
                        else
                        {
                            this.state = 20;
                        }
                        break;
                    // "--" inside a comment must be followed by '>' at once. For example, "<!-- a
                    // -- b -->" reports " a " and then throws status 204 at the space.
                    case 31:
                        if (ch != '>')
                        {
                            throw new ExcelStatusException(204, "Invalid XML: extra characters in comment declaration.");
                        }
                        this.textStart = this.position;
                        this.state = 8;
                        break;
                    // State 32 is an escape started by '_' in text. '_' is itself a name
                    // character, so it is checked explicitly as the closing mark. For example,
                    // "_x0041_" gives 'A' when mode bit 2 is set, and the text before the '_' is
                    // reported separately.
                    case 32:
                        if ((this.flags[ch] & 4) == 0 || ch == '_')
                        {
                            this.mark = this.position;
                            this.entityEnd = this.position - 1;
                            this.FlushText(0);
                            string text = this.ReadEscapeSequence(ch);
                            this.textEnd = this.position;
                            this.EmitText(text);
                            this.state = 0;
                            // When the escape ended at some other character, as with "_case " in
                            // "snake_case value", the literal "_case" has already been reported.
                            // The space is pushed back and becomes the start of the next text run.
                            if (ch != '_')
                            {
                                this.textStart--;
                                this.position--;
                                this.consumed = (this.mark = this.position);
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// The On hooks are virtual, so a subclass can intercept events. The base versions only
        /// forward to the handler, when one is set.
        /// </summary>
        public virtual void OnRawText(string text)
        {
            if (this.handler != null)
            {
                this.handler.E(text);
            }
        }

        public virtual void OnNamedValue(string name, string value)
        {
            if (this.handler != null)
            {
                this.handler.u(name, value);
            }
        }

        public virtual void OnDoctype(string text)
        {
            if (this.handler != null)
            {
                this.handler.I(text);
            }
        }

        public virtual void OnProcessingInstruction(string text)
        {
            if (this.handler != null)
            {
                this.handler.F(text);
            }
        }

        /// <summary>
        /// The current text goes to the handler in a one-element array so that the handler can
        /// replace it. The buffer is then rewritten from that array; with no handler the text is
        /// left unchanged.
        /// </summary>
        public virtual void ResolveEntity(string name, TextBuffer value)
        {
            if (this.handler != null)
            {
                string[] array = new string[]
                {
                    value.ToString()
                };
                this.handler.S(name, array);
                value.SetLength(0);
                value.Append(array[0]);
            }
        }

        public virtual void OnStartElement(string namespaceUri, string localName, string qualifiedName, bool isEmpty)
        {
            if (this.handler != null)
            {
                this.handler.l(namespaceUri, localName, qualifiedName, isEmpty);
            }
        }

        public virtual void OnEndElement(string namespaceUri, string localName, string qualifiedName, bool isEmpty)
        {
            if (this.handler != null)
            {
                this.handler.j(namespaceUri, localName, qualifiedName, isEmpty);
            }
        }

        /// <summary>
        /// Only the attribute name is passed. The value has to be fetched through GetValue or
        /// CopyValueTo during this call.
        /// </summary>
        public virtual void OnAttributeValue(string name)
        {
            if (this.handler != null)
            {
                this.handler.jjj(name);
            }
        }

        public virtual void OnXmlDeclaration(string text)
        {
            if (this.handler != null)
            {
                this.handler.k(text);
            }
        }

        public virtual void OnComment(string text)
        {
            if (this.handler != null)
            {
                this.handler.S(text);
            }
        }

        public virtual void OnEvdeFen(string name, string content)
        {
            if (this.handler != null)
            {
                this.handler.I(name, content);
            }
        }

        public virtual void OnText(string text)
        {
            if (this.handler != null)
            {
                this.handler.u(text);
            }
        }

        /// <summary>
        /// Builds a flag byte for every one of the 65536 char values, so indexing by any char stays
        /// in range. Bit 1 marks whitespace: space, tab, LF, CR and form feed. Bit 2 marks
        /// characters that may start a name: letters, ':', '_' and the listed Unicode ranges. Bit 4
        /// marks name characters: every name-start character (through the value 6), plus '-', '.',
        /// the middle dot, digits and the combining ranges.
        /// </summary>
        static MarkupTokenizer()
        {
            // Matches name=value pairs whose value is double-quoted, single-quoted or bare word
            // characters. EmitXmlDeclaration uses it.
            MarkupTokenizer.AttributePattern = new PatternMatcher("(\\w*)=(\"|')?((?:(?<=')[^']*)|(?:(?<=\")[^\"]*)|[\\w]*)\\2?");
            MarkupTokenizer.CharFlags = new byte[65536];
            MarkupTokenizer.CharFlags[32] |= 1;
            MarkupTokenizer.CharFlags[9] |= 1;
            MarkupTokenizer.CharFlags[10] |= 1;
            MarkupTokenizer.CharFlags[13] |= 1;
            MarkupTokenizer.CharFlags[12] |= 1;
            MarkupTokenizer.CharFlags[58] |= 6;
            MarkupTokenizer.CharFlags[95] |= 6;
            MarkupTokenizer.SetFlags(65, 90, 6);
            MarkupTokenizer.SetFlags(97, 122, 6);
            MarkupTokenizer.SetFlags(192, 214, 6);
            MarkupTokenizer.SetFlags(216, 246, 6);
            MarkupTokenizer.SetFlags(248, 767, 6);
            MarkupTokenizer.SetFlags(880, 893, 6);
            MarkupTokenizer.SetFlags(895, 8191, 6);
            MarkupTokenizer.SetFlags(8204, 8205, 6);
            MarkupTokenizer.SetFlags(8304, 8591, 6);
            MarkupTokenizer.SetFlags(11264, 12271, 6);
            MarkupTokenizer.SetFlags(12289, 55295, 6);
            MarkupTokenizer.SetFlags(63744, 64975, 6);
            MarkupTokenizer.SetFlags(65008, 65533, 6);
            MarkupTokenizer.CharFlags[45] |= 4;
            MarkupTokenizer.CharFlags[46] |= 4;
            MarkupTokenizer.CharFlags[183] |= 4;
            MarkupTokenizer.SetFlags(48, 57, 4);
            MarkupTokenizer.SetFlags(768, 879, 4);
            MarkupTokenizer.SetFlags(8255, 8256, 4);
        }

        /// <summary>
        /// The range is inclusive at both ends, and OR keeps bits set by earlier calls.
        /// </summary>
        private static void SetFlags(int first, int last, byte flag)
        {
            for (int c = first; c <= last; c++)
            {
                MarkupTokenizer.CharFlags[c] |= flag;
            }
        }

        private static PatternMatcher AttributePattern;

        /// <summary>
        /// Each instance's flags field refers to this same array, so a change to it affects every
        /// tokenizer.
        /// </summary>
        public static byte[] CharFlags;

        /// <summary>
        /// The current scanner state, with meanings as described at each case in Scan. Zero is
        /// text.
        /// </summary>
        private int state;

        private StringPool2 namePool;

        private string elementName;

        private string attributeName;

        /// <summary>
        /// Holds input not yet dropped by CompactBuffer; every offset field below indexes into it.
        /// </summary>
        protected StringBuilder Buffer;

        protected ItemCollection<string> OpenTags;

        private NestingStack nesting;

        protected MessageList Elements;

        protected XmlElement Context;

        private bool keepWhitespace;

        /// <summary>
        /// The index of the next character Scan will read.
        /// </summary>
        private int position;

        /// <summary>
        /// The length of the prefix that the next CompactBuffer may remove.
        /// </summary>
        private int consumed;

        /// <summary>
        /// The end of the last completed construct, copied into consumed once that construct has
        /// been reported.
        /// </summary>
        private int mark;

        /// <summary>
        /// textStart..textEnd is the pending text range; during a section it holds the content
        /// part.
        /// </summary>
        private int textStart;

        private int textEnd;

        /// <summary>
        /// valueStart..valueEnd is reused for tag names, attribute names and values, comment bodies
        /// and declaration bodies.
        /// </summary>
        private int valueStart;

        private int valueEnd;

        /// <summary>
        /// The entity or escape name, excluding the leading '&amp;' or '_' and the terminator.
        /// </summary>
        private int entityStart;

        private int entityEnd;

        /// <summary>
        /// Set once an entity appears in the current attribute value; GetValue then combines
        /// valueBuilder with the literal tail.
        /// </summary>
        private bool hasPendingValue;

        private int tagStart;

        private IXmlContentHandler handler;

        /// <summary>
        /// When true, '&amp;' and '_' in text and '&amp;' in quoted values stay literal characters.
        /// </summary>
        private bool ignoreEntities;

        /// <summary>
        /// When true, ResolveEntity is not called, so the handler cannot replace reference text.
        /// </summary>
        private bool skipEntityResolution;

        private int entityMode;

        private bool normalizeNewlines;

        private byte[] flags = MarkupTokenizer.CharFlags;

        private bool reservedFlag = true;

        private int reservedCount = 3;

        /// <summary>
        /// Accumulates the decoded attribute value across entities; it is cleared when the first
        /// entity of a value is met.
        /// </summary>
        private TextBuffer valueBuilder = new TextBuffer();

        private bool reservedOption = true;

        /// <summary>
        /// The encoding value last found by EmitXmlDeclaration.
        /// </summary>
        private string encoding = "";

        private ItemCollection<AttributeInfo> attributes = new ItemCollection<AttributeInfo>();
    }
}
