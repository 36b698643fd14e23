/*
 * Splits a spreadsheet number-format string into tokens, one per ReadNext call, by moving a
 * position index through the text. ReadNext looks at the next character and hands off to
 * ReadQuoted, ReadBracketed, ReadNumber or ReadKeyword. The kinds it produces are 1 for bracketed
 * text, 2 for literal text, 3 for format symbols, numbers and single characters, and 4 for
 * FormatToken.Empty at the end of input. Each result is also kept in current.
 */
using System;

namespace SharePointConnector {
    /**
     * フォーマット文字列分割クラス
     */
    internal sealed class FormatTokenizer2 {
        /*方法*/public FormatToken ReadNext() {
            if (this.AtEnd()) {
                this.current = FormatToken.Empty;
                return FormatToken.Empty;
            }
            // PeekChar does not advance, so each branch below decides how many characters it
            // consumes.
            char c = this.PeekChar();
            this.current = FormatToken.Empty;
            // A backslash escapes the next character, which becomes literal text; for example, \-
            // gives the kind-2 token "-".
            if (c == '\\') {
                if (!this.AtEnd()) {
                    this.ReadChar();
                    this.current = new FormatToken(2, this.ReadChar().ToString());
                }
            } else if (c == '"') {
                this.ReadChar();
                this.current = this.ReadQuoted();
            } else if (c == '[') {
                this.ReadChar();
                this.current = this.ReadBracketed();
            } else if (c == '_') {
                this.ReadChar();
                if (!this.AtEnd()) {
                    this.ReadChar();
                    this.current = new FormatToken(2, " ");
                }
            } else if (c == '*') {
                this.ReadChar();
                if (!this.AtEnd()) this.current = new FormatToken(3, c.ToString() + this.ReadChar());
            } else if (char.IsDigit(c)) this.current = this.ReadNumber();
            else {
                // ReadKeyword leaves the position unchanged, so a matched keyword is skipped here
                // by its length. Anything else is taken as a single-character kind-3 token.
                this.current = this.ReadKeyword();
                if (this.current.Kind == 3) this.position += this.current.Text.Length;
                else {
                    this.ReadChar();
                    this.current = new FormatToken(3, c.ToString());
                }
            }
            return this.current;
        }
        
        /*方法*/public FormatToken ReadKeyword() {
            // Longer markers are listed before their shorter forms, so "AM/PM" wins over "A/P". In
            // the same way, "E+00" yields "E+" rather than "E".
            for (int i = 0; i < FormatTokenizer2.MeridiemMarkers.Length; i++) {
                string marker = FormatTokenizer2.MeridiemMarkers[i];
                if (position < text.Length && StringHelper.Substring(text, position).StartsWith(marker)) return new FormatToken(3, marker);
            }
            for (int j = 0; j < FormatTokenizer2.ExponentMarkers.Length; j++) {
                string marker = FormatTokenizer2.ExponentMarkers[j];
                if (position < text.Length && StringHelper.Substring(text, position).StartsWith(marker)) return new FormatToken(3, marker);
            }
            return FormatToken.Empty;
        }
        
        /*方法*/public FormatToken ReadQuoted() {
            TextBuffer buffer = new TextBuffer();
            // Reads up to the closing quote or the end of the text, without including the quote.
            // An empty pair "" yields FormatToken.Empty.
            while (!this.AtEnd()) {
                char c = this.ReadChar();
                if (c == '"') break;
                buffer.Append(c);
            }
            if (buffer.Length() > 0) return new FormatToken(2, buffer.ToString());
            return FormatToken.Empty;
        }
        
        /*方法*/public FormatToken ReadBracketed() {
            TextBuffer buffer = new TextBuffer();
            // Bracketed text is collected the same way as quoted text; for example, "[Red]" gives
            // the kind-1 token "Red".
            while (!this.AtEnd()) {
                char c = this.ReadChar();
                if (c == ']') break;
                buffer.Append(c);
            }
            if (buffer.Length() > 0) return new FormatToken(1, buffer.ToString());
            return FormatToken.Empty;
        }
        
        /*方法*/public FormatToken ReadNumber() {
            TextBuffer buffer = new TextBuffer();
            while (!this.AtEnd()) {
                char c = this.ReadChar();
                if (!char.IsDigit(c)) {
                    // The first non-digit is given back so that the next ReadNext sees it. For
                    // example, "00.0" yields "00" and leaves "." as the next character.
                    this.StepBack();
                    break;
                }
                buffer.Append(c);
            }
            if (buffer.Length() > 0) return new FormatToken(3, buffer.ToString());
            return FormatToken.Empty;
        }
        
        /*方法*/char ReadChar() {
            // Reading past the end throws, so callers check AtEnd before consuming.
            if (this.AtEnd()) throw new Exception("End of input text was reached.");
            return text[position++];
        }
        
        /*方法*/char PeekChar() {
            return text[position];
        }
        
        /*方法*/public bool AtEnd() {
            return position >= text.Length;
        }
        
        /*方法*/public void StepBack() {
            position--;
        }

        /*字段*/string text;

        /*字段*/int position;

        /*字段*/FormatToken current;

        /*字段*/public static string[] MeridiemMarkers = new string[] {
            "AM/PM",
            "am/pm",
            "A/P",
            "a/p"
        };

        /*字段*/public static string[] ExponentMarkers = new string[] {
            "E+",
            "E-",
            "e+",
            "e-",
            "E",
            "e"
        };
        
        /*构造函数*/public FormatTokenizer2(string format) {
            text = format;
            position = 0;
            current = FormatToken.Empty;
        }
    }
}
