/*
 * Splits a number-format string into Token values one call at a time by advancing a read position
 * through the text. Bracket contents get kind 1. Quoted text, an escaped character and the space
 * for an underscore pair get kind 2. Digit runs, AM/PM and exponent markers, star pairs and other
 * single characters get kind 3. For example, 0.00E+00 gives 0, ., 00, E+ and 00.
 */
using System;

namespace SharePointConnector
{
	sealed class FormatTokenizer
	{
		private System.String text;
		private int position;
		private Token current;

		public FormatTokenizer(System.String S)
		{
			text = S;
			position = 0;
			current = Token.Empty;
		}

		public Token NextToken()
		{
			if (this.IsAtEnd())
			{
				current = Token.Empty;
				return Token.Empty;
			}

			char ch = Peek();
			current = Token.Empty;
			if (ch == '\\')
			{
				if (!this.IsAtEnd())
				{
					Advance();
					current = new Token(2, "" + Advance());
				}
			}
			else if (ch == '\"')
			{
				Advance();
				current = ReadQuoted();
			}
			else if (ch == '[')
			{
				Advance();
				current = ReadBracketed();
			}
			else if (ch == '_')
			{
				// The underscore and the character after it are both consumed and stand for one
				// space; an underscore at the very end gives Token.Empty.
				Advance();
				if (!this.IsAtEnd())
				{
					Advance(); // eat it
					current = new Token(2, " ");
				}
			}
			else if (ch == '*')
			{
				Advance();
				if (!this.IsAtEnd())
				{
					current = new Token(3, "" + ch + Advance());
				}
			}
			else if (System.Char.IsDigit(text[position]))
			{
				current = ReadNumber();
			}
			else
			{
				current = ReadOperator();
				// ReadOperator only looks ahead, so a matched marker is consumed here by its
				// length; without a match, one character is taken as its own token.
				if (current.Kind == 3)
				{
					position += current.Text.Length;
				}
				else
				{
					Advance();
					current = new Token(3, "" + ch);
				}
			}
			return current;
		}

		public Token ReadOperator()
		{
			for (int i = 0; i < ampmMarkers.Length; i++)
			{
				System.String fs = ampmMarkers[i];
				if (position < text.Length && StringHelper.Substring(text, position).StartsWith(fs))
				{
					return new Token(3, fs);
				}
			}
			for (int i = 0; i < exponentMarkers.Length; i++)
			{
				System.String fs = exponentMarkers[i];
				if (position < text.Length && StringHelper.Substring(text, position).StartsWith(fs))
				{
					return new Token(3, fs);
				}
			}

			return Token.Empty;
		}

		public Token ReadQuoted()
		{
			char ch;
			TextBuffer sb = new TextBuffer();
			while (this.IsAtEnd() == false)
			{
				ch = Advance();
				if (ch == '\"')
					break;
				sb.Append(ch);
			}

			// Empty quotes give Token.Empty, the same token as the end of input.
			if (sb.Length() <= 0)
				return Token.Empty;

			return new Token(2, sb.ToString());
		}

		public Token ReadBracketed()
		{
			char ch;
			TextBuffer sb = new TextBuffer();
			while (this.IsAtEnd() == false)
			{
				ch = Advance();
				if (ch == ']')
					break;
				sb.Append(ch);
			}

			if (sb.Length() <= 0)
				return Token.Empty;

			return new Token(1, sb.ToString());
		}

		public Token ReadNumber()
		{
			TextBuffer sb = new TextBuffer();
			while (this.IsAtEnd() == false)
			{
				char ch = Advance();
				if (System.Char.IsDigit(ch))
					sb.Append(ch);
				else
				{
					// The first non-digit is pushed back so that the next call starts on it.
					this.Unread();
					break;
				}
			}

			if (sb.Length() <= 0)
				return Token.Empty;

			return new Token(3, sb.ToString());
		}

		private char Advance()
		{
			if (this.IsAtEnd() == true)
				throw new System.Exception("End of input text was reached.");
			return text[position++];
		}
		private char Peek()
		{
			return text[position];
		}
		public bool IsAtEnd()
		{
			return position >= text.Length;
		}
		public void Unread()
		{
			position--;
		}

		private static string[] ampmMarkers = new string[] { "AM/PM", "am/pm", "A/P", "a/p" };
		/// <summary>
		/// "E+" and "E-" are listed before "E", so the sign stays in the marker; AM/PM forms are
		/// tried before any exponent marker.
		/// </summary>
		private static string[] exponentMarkers = new string[] { "E+", "E-", "e+", "e-", "E", "e" };
	}
}
