namespace SharePointConnector
{
    using System;
    using System.Text;
    /// <summary> A utility class for generating RTF data. </summary>
    internal sealed class RtfWriter {
        /// <summary>
        /// Written into \ansicpg by Build and used to escape text whose charset is -1.
        /// </summary>
        private int codePage;
        /// <summary>
        /// RTF charset derived from codePage and written for fonts given charset 0 or -1; it is -1
        /// when codePage is not in the table.
        /// </summary>
        private int charset;
        /// <summary>
        /// -1 until the first entry: the first AddFont or AddColor call writes its table keyword,
        /// and every call returns the incremented value, so indexes start at 0.
        /// </summary>
        private int fontIndex = -1, colorIndex = -1;
        /// <summary>
        /// Filled only by Build; the other three buffers collect content until then.
        /// </summary>
        private TextBuffer document = new TextBuffer();
        private TextBuffer fontTable = new TextBuffer();
        private TextBuffer colorTable = new TextBuffer();
        private TextBuffer body = new TextBuffer();
        public RtfWriter(int codePage) {
            this.codePage = codePage;
            charset = CodePageToCharset(codePage);
        }
        /// <summary> Returns the RTF representing the parsed rich text values. </summary>
        /// <returns> The RTF document. </returns>
        public string Build() {
            // The document is one outer group: header control words, the font table group, the
            // color table group, two further control words and the body.
            OpenGroup(document);
            this.AppendControl(document, "rtf1");
            this.AppendControl(document, "ansi");
            this.AppendControl(document, "ansicpg" + codePage);
            this.AppendControl(document, "deff0");
            this.AppendControl(document, "deflang1033");
            this.AppendControl(document, "deflangfe2052");
            // The table groups are written even when empty, giving "{}" if no font or color was
            // added.
            OpenGroup(document);
            this.AppendText(document, fontTable.ToString());
            this.CloseGroup(document);
            OpenGroup(document);
            this.AppendText(document, colorTable.ToString());
            this.CloseGroup(document);
            this.AppendControl(document, "viewkind0");
            this.AppendControl(document, "uc1");
            this.AppendText(document, body.ToString());
            this.CloseGroup(document);
            return document.ToString();
        }
        /// <summary> Parses font information and returns the index of the font 
        /// as per RTF specifications. </summary>
        /// <param name="fontName"> The family name of the font.. </param>
        /// <param name="fontCharset"> The RTF character set of the font. </param>
        /// <returns> The index of the font as per RTF specifications. </returns>
        public int AddFont(string fontName, int fontCharset) {
            // The fonttbl keyword precedes the first entry only. Each entry is its own group, such
            // as {\f0\fnil\fcharset128 name;} for a first call AddFont(name, 128).
            if (fontIndex == -1) {
                this.AppendControl(fontTable, "fonttbl");
            }
            fontIndex++;
            OpenGroup(fontTable);
            this.AppendControl(fontTable, "f" + fontIndex);
            this.AppendControl(fontTable, "fnil");
            // A charset of 0 or -1 is replaced by the writer's own charset from the constructor's
            // code page.
            this.AppendControl(fontTable, "fcharset" + (fontCharset == -1 || fontCharset == 0 ? charset : fontCharset));
            // With charset 0 the name is written unescaped; otherwise it is escaped with the code
            // page of its charset, or with the writer's code page for -1.
            if (fontCharset == 0) {
                this.AppendText(fontTable, " " + fontName);
            }
            else {
                this.AppendText(fontTable, " " + this.EscapeText(fontName, fontCharset == -1 ? codePage : CharsetToCodePage(fontCharset)));
            }
            this.AppendText(fontTable, ";");
            this.CloseGroup(fontTable);
            return fontIndex;
        }
        /// <summary> Adds color information and returns the index of the color 
        /// as per RTF specifications. </summary>
        /// <param name="red"> The red color component. </param>
        /// <param name="green"> The green color component. </param>
        /// <param name="blue"> The blue color component. </param>
        /// <returns> The index of the color as per RTF specifications. </returns>
        public int AddColor(int red, int green, int blue) {
            // Components passed as -1 are left out of the entry, but the entry and its index still
            // count. AddColor(255, 0, 0) as the first call appends \colortbl\red255\green0\blue0;
            // and returns 0.
            if (colorIndex == -1) {
                this.AppendControl(colorTable, "colortbl");
            }
            colorIndex++;
            if (red != -1) {
                this.AppendControl(colorTable, "red" + red);
            }
            if (green != -1) {
                this.AppendControl(colorTable, "green" + green);
            }
            if (blue != -1) {
                this.AppendControl(colorTable, "blue" + blue);
            }
            this.AppendText(colorTable, ";");
            return colorIndex;
        }
        /// <summary> Generates RTF data. </summary>
        /// <param name="text"> The character string to be parsed. </param>
        /// <param name="font"> The font index as per RTF specification. </param>
        /// <param name="color"> The color index as per RTF specification. </param>
        /// <param name="runCharset"> The RTF character set of the text. </param>
        public void AppendRun(string text, int font, int color, int runCharset, int size, bool bold, bool italic, bool strike, bool outline, bool shadow, string underline, string vertAlign) {
            // A null text writes nothing, not even the formatting. The text splits only on "\r\n",
            // and each later line starts with \par\pard, ending the paragraph and resetting
            // paragraph formatting, so the run's character formatting is written again for every
            // line.
            if (text != null) {
                string[] lines = text.Split(new string[]{"\r\n"}, System.StringSplitOptions.None);
                if (lines != null) {
                for (int line = 0; line < lines.Length; line ++) {
                    if (line > 0) {
                        this.AppendControl(body, "par");
                        this.AppendControl(body, "pard");
                    }
                    // closers collects the off-switch of each toggle turned on for this line; they
                    // are written after the line's text.
                    MessageList closers = new MessageList();
                    if (font != -1) {
                        this.AppendControl(body, "f" + font);
                    }
                    if (color != -1) {
                        this.AppendControl(body, "cf" + color);
                    }
                    // Sizes are doubled because \fs counts half-points: size 11 writes \fs22, and
                    // 0 writes nothing.
                    if (size != 0) {
                        this.AppendControl(body, "fs" + size * 2);
                    }
                    if (bold) {
                        this.PushToggle(body, closers, "b", "b0");
                    }
                    if (italic) {
                        this.PushToggle(body, closers, "i", "i0");
                    }
                    if (strike) {
                        this.PushToggle(body, closers, "strike", "strike0");
                    }
                    if (outline) {
                        this.PushToggle(body, closers, "outl", "outl0");
                    }
                    if (shadow) {
                        this.PushToggle(body, closers, "shad", "shad0");
                    }
                    if (underline != null) {
                        if (underline.Equals("single") || underline.Equals("singleAccounting")) {
                            this.PushToggle(body, closers, "ul", "ul0");
                        }
                        else if (underline.Equals("double") || underline.Equals("doubleAccounting")) {
                            this.PushToggle(body, closers, "uldb", "uldb0");
                        }
                        else if (underline.Equals("none")) {
                            this.AppendControl(body, "ul0");
                        }
                    }
                    // Superscript and subscript are both closed with \nosupersub, and "baseline"
                    // writes \nosupersub directly; other values are ignored.
                    if (vertAlign != null) {
                        if (vertAlign.Equals("baseline")) {
                            this.AppendControl(body, "nosupersub");
                        }
                        else if (vertAlign.Equals("superscript")) {
                            this.PushToggle(body, closers, "super", "nosupersub");
                        }
                        else if (vertAlign.Equals("subscript")) {
                            this.PushToggle(body, closers, "sub", "nosupersub");
                        }
                    }
                    // A control word runs until the first character that is not a letter or digit,
                    // so a space is added when the body ends in one, as after "\b" or "\fs22",
                    // keeping text like "old" from turning "\b" into "\bold". An empty body also
                    // gets the space.
                    if (body.Length() > 0) {
                        char last = body.CharAt(body.Length() - 1);
                        if (char.IsLetter(last) || char.IsDigit(last)) {
                            body.Append(" ");
                        }
                    }
                    else {
                        body.Append(" ");
                    }
                    // The line is escaped with the run's charset mapped to a code page, or with
                    // the writer's code page when the charset is -1.
                    this.AppendText(body, this.EscapeText(lines[line], runCharset == -1 ? codePage : CharsetToCodePage(runCharset)));
                    // Closers are written newest first, so bold then italic produces \b\i
                    // text\i0\b0.
                    while (closers.o() > 0) {
                        int lastIndex = closers.o() - 1;
                        string closer = (string)closers.T(lastIndex);
                        closers.RemoveAt(lastIndex);
                        this.AppendControl(body, closer);
                    }
                }
                }
            }
        }
        /// <summary>
        /// Writes the on-switch now and queues its off-switch on closers.
        /// </summary>
        private void PushToggle(TextBuffer buffer, MessageList closers, string control, string closer) {
            this.AppendControl(buffer, control);
            closers.Add(closer);
        }
        private void AppendControl(TextBuffer buffer, string control) {
            buffer.Append("\\").Append(control);
        }
        private void AppendText(TextBuffer buffer, string text) {
            buffer.Append(text);
        }
        private void OpenGroup(TextBuffer buffer) {
            buffer.Append("{");
        }
        private void CloseGroup(TextBuffer buffer) {
            buffer.Append("}");
        }
        protected internal string EscapeText(string text, int textCodePage) {
            if (text == null) {
                return text;
            }
            TextBuffer result = new TextBuffer();
            int position = 0;
            int length = text.Length;
            if (textCodePage == 0) {
                result.Append("\\uc0");
            }
            while (position <= length - 1) {
                char ch = text[position];
                position++;
                // Characters below a space become hex escapes, a tab as \'09.
                if ((ch < ' ' && ch >= '\0') || (ch <= 255 && ch >= 128 && textCodePage == 1252)) {
                    // For code page 1252, characters 128 to 255 are written by their code value,
                    // not encoded through the code page.
                    result.Append("\\'" + this.ToHex((byte)ch));
                }
                else if (ch < 128 && ch >= ' ') {
                    // Backslash and braces are RTF syntax, so they are written as \'5c, \'7b and
                    // \'7d instead of literally.
                    if (ch == '\\') {
                        result.Append("\\'5c");
                    }
                    else if (ch == '{') {
                        result.Append("\\'7b");
                    }
                    else if (ch == '}') {
                        result.Append("\\'7d");
                    }
                    else {
                        result.Append(ch);
                    }
                }
                else if (textCodePage == 0) {
                    result.Append("\\u" + (int)(short)ch + " ");
                } else {
                    // Any other code page encodes the character with Encoding.GetEncoding and
                    // writes each byte as a hex escape, so a character taking two bytes in that
                    // code page yields two escapes.
                    byte[] bytes = Encoding.GetEncoding(textCodePage).GetBytes(ch.ToString() ?? "");
                    for (int index = 0; index < bytes.Length; index++) {
                        result.Append("\\'" + this.ToHex(bytes[index]));
                    }
                }
            }
            if (textCodePage == 0) {
                result.Append("\\ud");
            }
            return result.ToString();
        }
        /// <summary>
        /// Always two lowercase hex digits, so 10 becomes "0a".
        /// </summary>
        public String ToHex(byte value) {
            return value.ToString("x2");
        }
        /// <summary> Maps a .Net encoding standard to an RTF encoding index. </summary>
        /// <param name="codePage"> The encoding standard. </param>
        /// <returns> An index as per RTF specification. </returns>
        public static int CodePageToCharset(int codePage) {
            // Returns the RTF charset number for a code page, or -1 for any code page not listed;
            // 1252 gives 0 and 932 gives 128.
            int result = -1;
            switch (codePage)
            {
                case 1252:
                    result = 0;
                    break;
                case 0:
                    result = 1;
                    break;
                case 42:
                    result = 2;
                    break;
                case 10000:
                    result = 77;
                    break;
                case 10001:
                    result = 78;
                    break;
                case 10003:
                    result = 79;
                    break;
                case 10008:
                    result = 80;
                    break;
                case 10002:
                    result = 81;
                    break;
                case 10005:
                    result = 83;
                    break;
                case 10004:
                    result = 84;
                    break;
                case 10006:
                    result = 85;
                    break;
                case 10081:
                    result = 86;
                    break;
                case 10021:
                    result = 87;
                    break;
                case 10029:
                    result = 88;
                    break;
                case 10007:
                    result = 89;
                    break;
                case 932:
                    result = 128;
                    break;
                case 949:
                    result = 129;
                    break;
                case 1361:
                    result = 130;
                    break;
                case 936:
                    result = 134;
                    break;
                case 950:
                    result = 136;
                    break;
                case 1253:
                    result = 161;
                    break;
                case 1254:
                    result = 162;
                    break;
                case 1258:
                    result = 163;
                    break;
                case 1255:
                    result = 177;
                    break;
                case 1256:
                    result = 178;
                    break;
                case 1257:
                    result = 186;
                    break;
                case 1251:
                    result = 204;
                    break;
                case 874:
                    result = 222;
                    break;
                case 1250:
                    result = 238;
                    break;
                case 437:
                    result = 254;
                    break;
                case 850:
                    result = 255;
                    break;
            }
            return result;
        }
        /// <summary> Maps an RTF encoding index to a .Net encoding standard. </summary>
        /// <param name="charsetIndex"> The RTF encoding index. </param>
        /// <returns> A .Net encoding standard. </returns>
        public static int CharsetToCodePage(int charsetIndex) {
            // Holds the pairs of CodePageToCharset in reverse, so a listed value mapped there and
            // back returns itself; unlisted charsets give -1.
            int result = -1;
            switch (charsetIndex)
            {
                case 0:
                    result = 1252;
                    break;
                case 1:
                    result = 0;
                    break;
                case 2:
                    result = 42;
                    break;
                case 77:
                    result = 10000;
                    break;
                case 78:
                    result = 10001;
                    break;
                case 79:
                    result = 10003;
                    break;
                case 80:
                    result = 10008;
                    break;
                case 81:
                    result = 10002;
                    break;
                case 83:
                    result = 10005;
                    break;
                case 84:
                    result = 10004;
                    break;
                case 85:
                    result = 10006;
                    break;
                case 86:
                    result = 10081;
                    break;
                case 87:
                    result = 10021;
                    break;
                case 88:
                    result = 10029;
                    break;
                case 89:
                    result = 10007;
                    break;
                case 128:
                    result = 932;
                    break;
                case 129:
                    result = 949;
                    break;
                case 130:
                    result = 1361;
                    break;
                case 134:
                    result = 936;
                    break;
                case 136:
                    result = 950;
                    break;
                case 161:
                    result = 1253;
                    break;
                case 162:
                    result = 1254;
                    break;
                case 163:
                    result = 1258;
                    break;
                case 177:
                    result = 1255;
                    break;
                case 178:
                    result = 1256;
                    break;
                case 186:
                    result = 1257;
                    break;
                case 204:
                    result = 1251;
                    break;
                case 222:
                    result = 874;
                    break;
                case 238:
                    result = 1250;
                    break;
                case 254:
                    result = 437;
                    break;
                case 255:
                    result = 850;
                    break;
            }
            return result;
        }
    }
}
