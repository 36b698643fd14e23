/*
 * Static helpers for cell references, column letters, dimension strings, sheet-name quoting and
 * number-format classification. Columns count from 1 in letter form, so A is 1, Z is 26 and AA is
 * 27, both when parsing and when printing. The format classifiers scan tokens from
 * FormatTokenizer2 and reduce them to the small numeric codes that GetCellType in FastSheetWriter
 * maps to cell types.
 */
namespace SharePointConnector
{
    using System;

    internal sealed class SheetUtils
    {
        /// <summary>
        /// Error values that IsErrorCode compares against, with case significant.
        /// </summary>
        public static string[] ErrorCodes = new string[]
        {
            "#DIV/0!",
            "#N/A",
            "#NAME?",
            "#NULL!",
            "#NUM!",
            "#REF!",
            "#VALUE!",
            "#CIRCULARREF!"
        };
        private SheetUtils()
        {
        }
        /// <summary>
        /// Letters build the column in base 26 with A as 1, digits build the row, '$' is skipped
        /// and any other character throws. Letters and digits need not come in order. "$B$12" gives
        /// [12, 2], "AA3" gives [3, 27] and "" gives [0, 0].
        /// </summary>
        public static int[] ParseCellRef(string reference)
        {
            int column = 0;
            int row = 0;
            for (int i = 0; i < reference.Length; i++)
            {
                char c = reference[i];
                if (c >= 'a' && c <= 'z')
                {
                    int letter = (int)(c - 'a' + '\u0001');
                    column = column * 26 + letter;
                }
                else if (c >= 'A' && c <= 'Z')
                {
                    int letter = (int)(c - 'A' + '\u0001');
                    column = column * 26 + letter;
                }
                else if (c >= '0' && c <= '9')
                {
                    int digit = (int)(c - '0');
                    row = row * 10 + digit;
                }
                else
                {
                    if (c != '$')
                    {
                        throw new Exception("Invalid Range: " + reference + ".");
                    }
                }
            }
            return new int[]
            {
                row,
                column
            };
        }
        /// <summary>
        /// Reads leading letters only and stops at the first other character: "AB12" gives 28 and
        /// "12" gives 0.
        /// </summary>
        public static int ColumnIndexOf(string text)
        {
            int i = 0;
            int length = text.Length;
            char c = '\0';
            int column = 0;
            while (i < length)
            {
                c = text[i++];
                if (c >= 'a' && c <= 'z')
                {
                    column = column * 26 + (int)(c - 'a' + '\u0001');
                }
                else
                {
                    if (c < 'A' || c > 'Z')
                    {
                        break;
                    }
                    column = column * 26 + (int)(c - 'A' + '\u0001');
                }
            }
            return column;
        }
        /// <summary>
        /// Same rule as ColumnIndexOf, applied to chars[start..end).
        /// </summary>
        public static int ParseColumnLetters(char[] chars, int start, int end)
        {
            int pos = start;
            char c = '\0';
            int column = 0;
            while (pos < end)
            {
                c = chars[pos++];
                if (c >= 'a' && c <= 'z')
                {
                    column = column * 26 + (int)(c - 'a' + '\u0001');
                }
                else
                {
                    if (c < 'A' || c > 'Z')
                    {
                        break;
                    }
                    column = column * 26 + (int)(c - 'A' + '\u0001');
                }
            }
            return column;
        }
        /// <summary>
        /// "General" in any case, or an empty string, gives -99. Otherwise, tokens of kind 3 are
        /// judged by their first character, read until the tokenizer returns kind 4. Number signs
        /// or digits mark a number, and date or time letters or a meridiem marker mark a date. A
        /// date wins over a number: 6 for a date, 8 for a number, 16 for neither. Exceptions are
        /// swallowed and the flags found so far decide, so a null format throws in ToLower and
        /// gives 16.
        /// </summary>
        public static int ClassifyFormat(string format)
        {
            bool isNumber = false;
            bool isDate = false;
            try
            {
                if (format.ToLower().Equals("general") || format.ToLower().Equals(""))
                {
                    return -99;
                }
                FormatTokenizer2 tokenizer = new FormatTokenizer2(format);
                FormatToken token;
                while ((token = tokenizer.ReadNext()).Kind != 4)
                {
                    if (token.Kind == 3)
                    {
                        char c = token.Text[0];
                        if ("#0?%,.Ee".IndexOf(c) >= 0 || char.IsDigit(c) || SheetUtils.ContainsToken(token.Text, FormatTokenizer2.ExponentMarkers))
                        {
                            isNumber = true;
                        }
                        else if ("ymdhsYMDHS".IndexOf(c) >= 0 || SheetUtils.ContainsToken(token.Text, FormatTokenizer2.MeridiemMarkers))
                        {
                            isDate = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            int result;
            if (isDate)
            {
                result = 6;
            }
            else if (isNumber)
            {
                result = 8;
            }
            else
            {
                result = 16;
            }
            return result;
        }
        /// <summary>
        /// Works like ClassifyFormat but separates dates from times. y or d sets the date flag, and
        /// h, s or a meridiem marker sets the time flag; a token counted as a number sets neither,
        /// and neither do tokens starting with m or M. The result is 6 for both, 5 for date only,
        /// 17 for time only, 8 for a number and 16 otherwise.
        /// </summary>
        public static int ClassifyFormatDetail(string format)
        {
            bool isNumber = false;
            bool hasDate = false;
            bool hasTime = false;
            try
            {
                if (format.ToLower().Equals("general") || format.ToLower().Equals(""))
                {
                    return -99;
                }
                FormatTokenizer2 tokenizer = new FormatTokenizer2(format);
                FormatToken token;
                while ((token = tokenizer.ReadNext()).Kind != 4)
                {
                    if (token.Kind == 3)
                    {
                        char c = token.Text[0];
                        if ("#0?%,.Ee".IndexOf(c) >= 0 || char.IsDigit(c) || SheetUtils.ContainsToken(token.Text, FormatTokenizer2.ExponentMarkers))
                        {
                            isNumber = true;
                        }
                        else
                        {
                            if ("ydYD".IndexOf(c) >= 0)
                            {
                                hasDate = true;
                            }
                            if ("hsHS".IndexOf(c) >= 0 || SheetUtils.ContainsToken(token.Text, FormatTokenizer2.MeridiemMarkers))
                            {
                                hasTime = true;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            int result;
            if (hasDate & hasTime)
            {
                result = 6;
            }
            else if (hasDate)
            {
                result = 5;
            }
            else if (hasTime)
            {
                result = 17;
            }
            else if (isNumber)
            {
                result = 8;
            }
            else
            {
                result = 16;
            }
            return result;
        }
        /// <summary>
        /// Bijective base 26, where a remainder of 0 stands for Z. For 28, 28 % 26 = 2 gives B and
        /// (28 - 2) / 26 = 1 gives A, so the result is "AB". 26 gives "Z", and 0 or less gives "".
        /// </summary>
        public static string ToColumnLetters(int column)
        {
            TextBuffer builder = new TextBuffer();
            while (column > 0)
            {
                int letter = column % 26;
                letter = ((letter == 0) ? 26 : letter);
                column = (column - letter) / 26;
                builder.Insert(0, ((char)(65 + letter - 1)).ToString() ?? "");
            }
            return builder.ToString();
        }
        /// <summary>
        /// Returns [first column, last column, first row, last row]. A single ref serves as both
        /// ends, and when both rows are 0, as in "B:D", they become 1. "A1:C10" gives [1, 3, 1,
        /// 10], "B:D" gives [2, 4, 1, 1] and "C5" gives [3, 3, 5, 5].
        /// </summary>
        public static int[] ParseDimension(string dimension)
        {
            string[] parts = AttributeMatcher.Split(dimension, ":");
            int[] start = new int[]
            {
                1,
                1
            };
            int[] end = new int[]
            {
                1,
                1
            };
            if (parts.Length != 0)
            {
                start = SheetUtils.ParseCellRef(parts[0]);
                end = start;
            }
            if (parts.Length > 1)
            {
                end = SheetUtils.ParseCellRef(parts[1]);
            }
            if (start[0] == 0 && end[0] == 0)
            {
                start[0] = 1;
                end[0] = 1;
            }
            return new int[]
            {
                start[1],
                end[1],
                start[0],
                end[0]
            };
        }
        /// <summary>
        /// A name that does not start with ' comes back unchanged if it has no quote, and throws if
        /// it has one. A name quoted at both ends loses those quotes, and inside it each '' becomes
        /// one '. A lone ' inside, or a missing closing quote, throws ParseException. "'It''s'"
        /// gives "It's", and null gives null.
        /// </summary>
        public static string UnquoteSheetName(string name)
        {
            string result;
            if (name == null)
            {
                result = name;
            }
            else
            {
                TextBuffer builder = new TextBuffer();
                char[] chars = name.ToCharArray();
                bool pendingQuote = false;
                bool quoted = false;
                for (int i = 0; i < chars.Length; i++)
                {
                    char c = chars[i];
                    if (c == '\'')
                    {
                        if (i == 0)
                        {
                            quoted = true;
                        }
                        else if (i == chars.Length - 1)
                        {
                            if (quoted)
                            {
                                quoted = false;
                            }
                            else
                            {
                                throw new ParseException("core.XlsxUtils", AttributeMatcher.DX("Invalid Sheet Name \"{0}\". The sheet name does not start with \"'\".", new string[]
                                {
                                    name
                                }));
                            }
                        }
                        else
                        {
                            if (!quoted)
                            {
                                throw new ParseException("core.XlsxUtils", AttributeMatcher.DX("Invalid Sheet Name \"{0}\". The sheet name should quota with \"'\".", new string[]
                                {
                                    name
                                }));
                            }
                            if (pendingQuote)
                            {
                                builder.Append(c);
                                pendingQuote = false;
                            }
                            else
                            {
                                pendingQuote = true;
                            }
                        }
                    }
                    else
                    {
                        if (pendingQuote)
                        {
                            throw new ParseException("core.XlsxUtils", AttributeMatcher.DX("Invalid Sheet Name \"{0}\". The sheet name should use \"''\" instead of \"'\".", new string[]
                            {
                                name
                            }));
                        }
                        builder.Append(c);
                    }
                }
                if (quoted)
                {
                    throw new ParseException("core.XlsxUtils", AttributeMatcher.DX("Invalid Sheet Name \"{0}\". The sheet name does not end with \"'\".", new string[]
                    {
                        name
                    }));
                }
                result = builder.ToString();
            }
            return result;
        }
        /// <summary>
        /// Always adds outer quotes and doubles inner ones, the inverse of UnquoteSheetName: "It's"
        /// gives "'It''s'".
        /// </summary>
        public static string QuoteSheetName(string name)
        {
            string result;
            if (name == null)
            {
                result = name;
            }
            else
            {
                TextBuffer builder = new TextBuffer();
                char[] chars = name.ToCharArray();
                builder.Append('\'');
                for (int i = 0; i < chars.Length; i++)
                {
                    char c = chars[i];
                    if (c == '\'')
                    {
                        builder.Append('\'');
                    }
                    builder.Append(c);
                }
                builder.Append('\'');
                result = builder.ToString();
            }
            return result;
        }
        /// <summary>
        /// text only gates the check: when it is null or empty the result is false. Otherwise value
        /// is matched exactly against ErrorCodes.
        /// </summary>
        public static bool IsErrorCode(string text, string value)
        {
            if (!AttributeMatcher.IsNullOrEmpty(text))
            {
                string[] codes = SheetUtils.ErrorCodes;
                for (int i = 0; i < codes.Length; i++)
                {
                    string code = codes[i];
                    if (code.Equals(value))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// True unless the dimension is exactly one cell at A1, with all four fields equal to 1;
        /// null gives false.
        /// </summary>
        public static bool IsMultiCell(SheetDimension dimension)
        {
            return dimension != null && ((dimension.minColumn != 1 || dimension.maxColumn != 1 || dimension.rowIndex != 1 || dimension.offset != 1));
        }
        /// <summary>
        /// Prints minColumn letters with rowIndex, a colon, then maxColumn letters with offset.
        /// dimension must not be null.
        /// </summary>
        public static string FormatRange(SheetDimension dimension)
        {
            TextBuffer builder = new TextBuffer();
            builder.Append(SheetUtils.ToColumnLetters(dimension.minColumn)).Append(AttributeMatcher.Df(dimension.rowIndex));
            builder.Append(":");
            builder.Append(SheetUtils.ToColumnLetters(dimension.maxColumn)).Append(AttributeMatcher.Df(dimension.offset));
            return builder.ToString();
        }
        /// <summary>
        /// Compares whole tokens for equality rather than searching for substrings.
        /// </summary>
        private static bool ContainsToken(string token, string[] markers)
        {
            for (int i = 0; i < markers.Length; i++)
            {
                if (markers[i].Equals(token))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
