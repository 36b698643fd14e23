using System;

namespace SharePointConnector
{

	/// <summary>
	/// A character-driven state machine that splits delimited text into fields and rows. States: 0
	/// row start, 1 field start, 2 unquoted text, 3 after a closing quote, 4 matching the field
	/// delimiter, 5 quoted text, 6 quote seen in quoted text, 7 comment line, 8 after an escape, 9
	/// matching the row delimiter.
	/// </summary>
	internal class CsvParser : IStreamListener, TextParserBase
	{

		/// <summary>
		/// The character currently being used as the field delimiter. For example: 
		/// ',' would mean that the csv file is comma-delimited.
		/// </summary>
		public readonly string FieldDelimiter;

		/// <summary>
		/// The character that marks the end of one record. ie. when we see this
		/// char in the input stream, its time to write a new row.
		/// </summary>
		private readonly string rowDelimiter;
		/// <summary>
		/// When set to -1 there is no limit; otherwise characters beyond the limit are dropped
		/// silently and the field is not split.
		/// </summary>
		public int MaxFieldLength = -1;

		/// <summary>
		/// The internal state of the machine.
		/// </summary>
		private int state;

		private bool commentsEnabled = true;

		private TextBuffer fieldBuffer = new TextBuffer();

		private bool inComment;

		/// <summary>
		/// This is true when whitespace in text fields that are not delimited by quotations is kept. Ex: 1,  ,3 has (1, "  ", 3) fields rather than (1, "", 3)
		/// </summary>
		private bool keepWhitespace;

		/// <summary>
		/// This is true once the delimiters have been checked.
		/// </summary>
		private bool delimitersChecked;

		/// <summary>
		/// Buffer length just after the last non-whitespace character, used to cut trailing
		/// whitespace from unquoted fields.
		/// </summary>
		private int trimIndex;

		/// <summary>
		/// This is the number of chars we've seen in the field delimiter.
		/// </summary>
		private int fieldDelimiterMatched;

		/// <summary>
		/// Set while chars of a partly matched delimiter are written out again,
		/// so that they are not taken as the start of a field delimiter.
		/// </summary>
		private bool replayingFieldChars;

		/// <summary>
		/// Set while chars of a partly matched row delimiter are written out again,
		/// so that they are not taken as the start of a row delimiter.
		/// </summary>
		private bool replayingRowChars;

		/// <summary>
		/// Stores the value of the character we first saw that could've
		/// been in the middle of matching the row end delim.
		/// </summary>
		private char lastRowChar;

		private RowSinkBase sink;

		/// <summary>
		/// Tells us if the current field was quoted.
		/// </summary>
		private bool quoted;

		/// <summary>
		/// Tells us if we've ever successfully written a row.
		/// </summary>
		private bool rowWritten;

		/// <summary>
		/// The character that divides encapsulated fields. (QUOTE char)
		/// </summary>
		private char quoteChar;

		/// <summary>
		/// The prefix character that indicates an escape.
		/// </summary>
		private char escapeChar;
		private int rowDelimiterMatched;

		public CsvParser(RowSinkBase c, string d, bool g) : this(c, d, g, null)
		{
		}

		public CsvParser(RowSinkBase c, string d, bool g, string i)
		{
			// An empty or null field delimiter falls back to a comma. An empty row delimiter means
			// a bare '\r', '\n' or "\r\n" ends a row.
			if (AttributeMatcher.IsNullOrEmpty(d))
			{
				d = ",";
			}

			this.FieldDelimiter = d;
			this.rowDelimiter = AttributeMatcher.IsNullOrEmpty(i) ? null : i;
			sink = c;
			// The flag passed in is a trim flag, so it is inverted here; passing true drops
			// surrounding whitespace.
			this.keepWhitespace = !g;
			quoteChar = '"';
			escapeChar = (char)0;
			delimitersChecked = false;
			this.ResetState();
		}

		public void SetCommentsEnabled(bool c)
		{
			this.commentsEnabled = c;
		}

		/// <summary> Sets the quote char.</summary>
		public void SetQuoteChar(char c)
		{
			quoteChar = c;
		}

		/// <summary> Sets the escape char.</summary>
		public void SetEscapeChar(char c)
		{
			escapeChar = c;
		}

		/// <returns> True if this tester has an enabled escape character</returns>
		public bool HasEscapeChar()
		{
			return this.escapeChar != (char)0;
		}

		/// <summary>
		/// To be used to process an encapsulated char.
		/// </summary>
		/// <param name="c"> The char to append to the text of the current field.</param>
		public void AppendChar(char c)
		{
			// The comparison uses the current length, so a field never holds more than
			// MaxFieldLength characters.
			if (MaxFieldLength == -1 || fieldBuffer.Length() < MaxFieldLength)
			{
				fieldBuffer.Append(c);
			}
		}

		/// <summary>
		/// Start processing with a new right-side.
		/// </summary>
		/// <param name="c"> The reference to the right side instance to set.</param>
		public void SetSink(RowSinkBase c)
		{
			sink = c;
		}

		/// <summary>
		/// Processes every char of the given string.
		/// </summary>
		public void ProcessString(string c)
		{
			// The delimiters are checked lazily on first input, so a bad pair is reported at parse
			// time rather than in the constructor.
			if (!delimitersChecked)
			{
				ValidateDelimiters();
			}
			for (int d = 0; d < c.Length; d++)
			{
				ProcessChar(c[d]);
			}
		}

		/// <summary>
		/// Processes every char of the given array.
		/// </summary>
		/// <param name="c"> The array to process char-by-char</param>
		public void ProcessCharArray(char[] c)
		{
			if (!delimitersChecked)
			{
				this.ValidateDelimiters();
			}
			ProcessBlock(c, 0, c.Length);
		}

		/// <summary>
		/// Processes a portion of the char array.
		/// </summary>
		/// <param name="c"> The array to process segments of characters from</param>
		/// <param name="d"> The starting index, inclusive, in c.</param>
		/// <param name="g"> The number of chars to process.</param>
		public void ProcessBlock(char[] c, int d, int g)
		{
			if (!delimitersChecked)
			{
				this.ValidateDelimiters();
			}
			for (int i = 0; i < g; i++)
			{
				ProcessChar(c[d + i]);
			}
		}

		/// <summary>
		/// Resets the parser to its starting state.
		/// </summary>
		public void ResetState()
		{
			state = 0;
			rowWritten = false;
			this.ClearField();
		}

		/// <summary>
		/// Called to say that we're done writing, this will flush any remaining EOL delimiter
		/// that was still pending.  In addition, it will end the write in a controlled fashion.
		/// </summary>
		public void FinishRecord()
		{
			// A pending field or row is ended by feeding the configured row delimiter, or '\n', so
			// the last line needs no terminator. Input that ends inside quotes is reported as an
			// error.
			if (state != 0)
			{
				// If this is true, then we didn't end in state 0
				if (!AttributeMatcher.IsNullOrEmpty(rowDelimiter))
				{
					ProcessString(rowDelimiter);
				}
				else
				{
					ProcessChar('\n');
				}
			}
			if (state == 5)
			{
				// Couldn't end in a QUOTE_MODE
				throw new System.Exception("The format for the csv file is not correct.");
			}
			else
			{
				ResetState();
			}
		}

		/// <summary>
		/// Do some basic error checking on the current delimiters that we are
		/// using.  This is mostly required because we keep track of our current
		/// counter on either the RowEnd or the field, we need to make sure that we
		/// know when each one is over.
		/// </summary>
		private void ValidateDelimiters()
		{
			if (FieldDelimiter != null && rowDelimiter != null)
			{
				// The delimiters may not be prefixes of each other. Otherwise the single-character
				// look at state 1 or 2 could not tell which delimiter has started.
				if (FieldDelimiter.StartsWith(rowDelimiter))
				{
					throw new ParseException("CSVParser", "Row delimiter '" + rowDelimiter + "' cannot be a prefix of field delimiter '" + FieldDelimiter + "'");
				}
				else if (rowDelimiter.StartsWith(FieldDelimiter))
				{
					throw new ParseException("CSVParser", "Field delimiter '" + FieldDelimiter + "' cannot be a prefix of row delimiter '" + rowDelimiter + "'");
				}
			}
			delimitersChecked = true;
		}

		private void SetState(int c)
		{
			state = c;
		}

		private void ClearField()
		{
			fieldBuffer.SetLength(0);
			trimIndex = 0;
			fieldDelimiterMatched = 0;
			rowDelimiterMatched = 0;
			quoted = false;
		}

		/// <summary>
		/// Called whenever we get into state 0 and want to write.
		/// </summary>
		private void WriteField(bool c, bool d)
		{
			if (c)
			{
				// If we processed a QUOTE already, then we don't want to
				// trim anything, this is a new field, so we ought to write it
				this.EmitField(false);
			}
			else
			{
				// There weren't quotes, and thus the trailing whitespace
				// started way back, and ought to be purged
				this.EmitField(!d);
			}
		}

		/// <summary>
		/// Called whenever we must actually write
		/// </summary>
		private void EmitField(bool c)
		{
			if (sink != null)
			{
				string astring = "";

				// For unquoted text being trimmed, the field is cut at trimIndex. A field that is
				// only whitespace becomes an empty string.
				if (c)
				{
					// We're going to trim special
					int trimindex = Math.Min(trimIndex, fieldBuffer.Length());
					if (trimindex > 0)
					{
						astring = StringHelper.y(fieldBuffer, 0, trimindex);
					}
				}
				else
				{
					astring = fieldBuffer.ToString();
				}
				sink.AddField(astring);
			}
			this.ClearField();
		}

		/// <summary>
		/// Called whenever we've processed an EOL char.
		/// </summary>
		private void CompleteRow(char c)
		{
			rowWritten = true;
			if (sink != null)
			{ // Make sure that a Reference to right hasn't been lost
				sink.EndRow();
			}
			// Remembers the character that ended the row so state 0 can join "\r\n" into one row
			// end; a repeated '\r' or '\n' gives an empty row.
			lastRowChar = (char)c;
			SetState(0);
		}

		/// <summary>
		/// This is the main state change driver, and the heart of the output engine.  It first checks
		/// to see if <code>c</code> is important in regards to any change in state.  Then if it is, it will appropriately process the event,
		/// if it isn't, it will simply write the result.  The state is saved into the state variable.
		/// </summary>
		private void ProcessChar(char c)
		{
			switch (state)
			{
			case 0:
				// Check sequence for second char of EOL
				if (lastRowChar == '\r' && c == '\n')
				{
					//Do nothing, we already wrote this row when we Wrote \r
				}
				else if (lastRowChar == '\r' && c == '\r')
				{
					//write another empty row after this one and continue processing
					CompleteRow(c);
				}
				else if (lastRowChar == '\n' && c == '\n')
				{
					//write another empty row after this one and continue processing
					CompleteRow(c);
				}
				else if (commentsEnabled && !rowWritten && c == '#')
				{
					// comment line
					SetState(7);
				}
				else
				{
					SetState(1);
					ProcessChar(c);
				}
				break;
			case 1:
				// if QUOTED, check for clear delim and then use (case 2,
				// fallthru), otherwise, set (case none) and return
				if (!replayingFieldChars && c == FieldDelimiter[0])
				{ // check first char
					SetState(4);
					fieldDelimiterMatched = 1;
					return;
				}
				else if (!replayingRowChars && IsRowDelimiterStart(c))
				{
					// Save the potential first char of the EOL delim, pass on the 'c'
					// to the next state
					SetState(9);
					ProcessChar(c);
					return;
				}
				else if (keepWhitespace && IsTrimmable(c))
				{
					// While in doTrim mode, don't forget to retrigger doTrim detection
					quoted = false;
					SetState(2);
					ProcessChar(c); // this is fallthru logic duplicated
					return;
				}
				else if (IsTrimmable(c))
				{
					// was white space, ignore it
					return;
				}
				else if (this.HasQuoteChar() && c == quoteChar)
				{
					// set doTrim details since we are switching into
					// QUOTE mode
					quoted = true;
					SetState(5);
					return;
				}
				else
				{
					SetState(2);
					ProcessChar(c); // this is fallthru logic duplicated
					return;
				}
			case 2:
				// Check for clear delim first
				if (!replayingFieldChars && c == FieldDelimiter[0])
				{
					// check first char
					SetState(4);
					fieldDelimiterMatched = 1;
					return;
				}
				else if (!replayingRowChars && IsRowDelimiterStart(c))
				{
					// if we have a non-greedy potentially multi-part
					// match, we must save the previous char and pass on to state 9
					SetState(9);
					ProcessChar(c);
					return;
				}
				else
				{
					this.AppendChar(c);
					if (!IsTrimmable(c))
					{
						trimIndex = fieldBuffer.Length();
					}
				}
				break;
			case 5:
				// Detect an escape first, so we don't
				// inadvertently check for another quote
				// under the guise of an escaped quote.
				if (this.HasEscapeChar())
				{
					// When an escape character is set, doubled quotes no longer mean a literal
					// quote; a quote then ends the quoted text.
					if (c == escapeChar)
					{
						SetState(8);
						return;
					}
					else if (c == quoteChar)
					{
						// Save our place on the QUOTE, and wait for
						// a lookahead in case we were escaping the quote here
						quoted = true;
						SetState(3);
						return;
					}
					else
					{
						this.AppendChar(c);
						return;
					}
				}
				else
				{
					if (c == quoteChar)
					{
						// Save our place on the QUOTE, and wait for
						// a lookahead in case we were avoiding closing the quote
						SetState(6);
						return;
					}
					else
					{
						this.AppendChar(c);
						return;
					}
				}
			case 6:
				// If we see another quote immediately, we're inside QUOTE mode
				if (c == quoteChar)
				{
					this.AppendChar(c);
					SetState(5);
					return;
				}
				else
				{
					// We're out of QUOTE mode here, as there was no
					// closing QUOTE
					quoted = true;
					SetState(3);
					ProcessChar(c); // this is fallthru logic duplicated
					return;
				}
			case 8:
				// We've seen an escape character, therefore
				// we should write everything in this state, period
				if (c != quoteChar)
				{
					this.AppendChar(escapeChar);
				}
				this.AppendChar(c);
				SetState(5);
				return;
			case 3:
				// Check first if we've seen a field delim
				if (c == FieldDelimiter[0])
				{
					SetState(4);
					fieldDelimiterMatched = 1;
					return;
				}
				else if (IsRowDelimiterStart(c))
				{
					// Save the potential first char of the EOL delim, pass on the 'c'
					// to the next state if we've seen a field delim before
					SetState(9);
					ProcessChar(c);
					return;
				}
				// Characters between a closing quote and the next delimiter are dropped.
				break;
			case 4:
				if (fieldDelimiterMatched < FieldDelimiter.Length)
				{
					if (c == FieldDelimiter[fieldDelimiterMatched])
					{
						fieldDelimiterMatched++;
						return;
					}
					else
					{
						// Write all the prior chars
						int jToWrite = fieldDelimiterMatched;
						fieldDelimiterMatched = 0;
						replayingFieldChars = true;
						// Continue as field text
						SetState(2);
						for (int i = 0; i < jToWrite; i++)
						{
							ProcessChar(FieldDelimiter[i]);
							replayingFieldChars = false;
						}
						ProcessChar(c);
						return;
					}
				}
				else
				{
					// The whole delimiter has matched; this character already belongs to the next
					// field.
					WriteField(quoted, keepWhitespace);
					SetState(1);
					ProcessChar(c);
					replayingFieldChars = false;
					return;
				}
			case 7:
				// Check sequence for second char of EOL
				inComment = true;
				if (IsRowDelimiterStart(c))
				{
					// Save the potential first char of the EOL delim, pass on the 'c'
					// to the next state
					SetState(9);
					ProcessChar(c);
					return;
				}
				break;
			case 9:
				// Save the char, Try to match more chars.
				// Includes check for rowDelimiter delimiter.
				lastRowChar = (char)c;
				// A single-character or default delimiter ends the row at once. With the default,
				// '\r' and '\n' each end a row, and state 0 absorbs the '\n' of "\r\n".
				if (AttributeMatcher.IsNullOrEmpty(rowDelimiter) || rowDelimiter.Length == 1)
				{
					HandleRowDelimiter(c);
					return;
				}
				else
				{
					// Check immediately because we could
					// have simultaneous EOL chars
					// Or if we want an EOL '\r\n' but have input of
					// 'A\rB\r\n'
					if (this.rowDelimiterMatched > rowDelimiter.Length)
					{
						HandleRowDelimiter(c);
						lastRowChar = (char)0;
						ProcessChar(c);
					}

					if (rowDelimiter[this.rowDelimiterMatched] == c)
					{
						rowDelimiterMatched++;
						if (rowDelimiterMatched == rowDelimiter.Length)
						{
							HandleRowDelimiter(c);
							lastRowChar = (char)0;
							return;
						}
					}
					else
					{
						//Reset the potential match, since we've failed to match a complete delimiter
						int charCount = rowDelimiterMatched;
						rowDelimiterMatched = 0;
						replayingRowChars = true;
						replayingFieldChars = true;
						inComment = false;
						SetState(2);
						//Write the chars that were held back as a possible row delimiter
						for (int i = 0; i < charCount; i++)
						{
							ProcessChar(rowDelimiter[i]);
							//Allow matching of multiple RowEnd matches in a string
							replayingRowChars = false;
							replayingFieldChars = false;
						}

						// Now process the current char
						ProcessChar(c);
					}
				}
				break;
			}
		}

		/// <summary>
		/// Handled a processed rowDelimiter delim
		/// </summary>
		private void HandleRowDelimiter(char c)
		{
			// A row delimiter that ends a comment line discards the buffered text and writes no
			// row.
			if (!inComment)
			{
				// Only write once for two matching chars
				WriteField(quoted, keepWhitespace);
				CompleteRow(c);
			}
			else
			{
				ClearField();
			}
			SetState(0);
			inComment = false;
			replayingFieldChars = false;
		}

		/// <returns>
		/// True if  quoteChar != (char)0, ie. if the quote char is enabled for this delimiter set.
		/// </returns>
		private bool HasQuoteChar()
		{
			return quoteChar != (char)0;
		}

		/// <returns>
		/// True if c matches the custom or default EOL delim.
		/// </returns>
		private bool IsRowDelimiterStart(char c)
		{
			if (rowDelimiter != null)
			{
				return c == rowDelimiter[0];
			}
			else
			{
				return c == '\r' || c == '\n';
			}
		}

		/// <returns>
		/// True if c is a char we might doTrim
		/// </returns>
		private bool IsTrimmable(char c)
		{
			// Uses Unicode whitespace, so tabs and non-breaking spaces are trimmed as well as
			// spaces.
			return char.IsWhiteSpace(c);
		}
		public void Write(char[] c, int d, int g)
		{
			ProcessBlock(c, d, g);
		}
		void ICharSink.WriteChars(char[] c, int d, int g) { ProcessBlock(c, d, g); }
		void IStreamListener.End() { FinishRecord(); }
	}
}
