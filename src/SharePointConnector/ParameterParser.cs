namespace SharePointConnector
{
    /* 
     * Reads a parameter string and parses it into a table of entries.
     * */
    sealed internal class ParameterParser
    {
        private string str;
        private ItemList<string> keys;
        private ValueMap<string, ParameterEntry> hash;

        /**
         * Parse the given parameter string.
         * @param text string to parse
         * */
        public void Parse(string text)
        {
            // Kept so Fail can quote the whole input and quoted values can be copied as written.
            str = text;
            // Both collections are rebuilt on every call, so a second Parse discards what the
            // first one read.
            keys = new ItemList<string>();
            hash = new ValueMap<string, ParameterEntry>();
            Tokenizer tokenizer = new Tokenizer(text);
            while (true)
            {
                // A null name means the input is used up, which ends the loop through the break at
                // the bottom.
                var name = tokenizer.NextToken();
                if (!string.IsNullOrEmpty(name))
                {
                    Expect(tokenizer, "=");
                    var value = ReadValue(tokenizer);
                    // A null value stops parsing without an error; entries read before it are
                    // kept.
                    if ((name == null) || ((name.Length <= 0) || (value == null)))
                    {
                        break;
                    }

                    // Names are stored upper-cased, so GetParameter finds them only by their
                    // upper-case spelling. A repeated name is added to keys once for each time it
                    // appears.
                    var entry = new ParameterEntry(name.ToUpper(), value);
                    this.keys.Add(entry.Name());
                    this.hash.MI(entry.Name(), entry);
                    continue;
                }

                break;
            }
        }

        /**
         * Get the entry stored under the given name.
         * */
        public ParameterEntry GetParameter(string name)
        {
            // The name is used as given, so pass it upper-cased to match what Parse stored.
            var entry = this.hash.D(name);
            return entry;
        }

        /**
         * Read the elements following a left parenthesis.
         * */
        private MessageList ReadList(ParameterParser.Tokenizer tokenizer)
        {
            // Reads one or more "(NAME=value)" groups in a row, so "(A=1)(B=2)" gives two entries.
            // A value can itself be a list, because ReadValue calls back here.
            var list = new MessageList();
            string next;
            do
            {
                Expect(tokenizer, "(");
                var name = tokenizer.NextToken();
                Expect(tokenizer, "=");
                var value = ReadValue(tokenizer);
                Expect(tokenizer, ")");
                var entry = new ParameterEntry(name.ToUpper(), value);
                list.Add(entry);
                // Peeking leaves the next "(" in place for the Expect at the top of the loop.
                next = tokenizer.PeekToken();
            } while ((next != null) && next.Equals("("));

            return list;
        }

        /**
         * Read a value from the parameter string.
         * */
        private object ReadValue(ParameterParser.Tokenizer tokenizer)
        {
            // Peeked rather than read, so a "(" or a quote is still there for ReadList or the
            // quoted branch to consume.
            var token = tokenizer.PeekToken();
            if (AttributeMatcher.IsNullOrEmpty(token))
            {
                return null;
            }

            if (!token.Equals("\""))
            {
                if (token.Equals("("))
                {
                    return this.ReadList(tokenizer);
                }

                // An unquoted value is a single token, ending at the next = ( ) or quote.
                return tokenizer.NextToken();
            }
            else
            {
                var buffer = new TextBuffer();
                // Drops the opening quote.
                tokenizer.NextToken();
                var start = tokenizer.GetPosition();
                while (true)
                {
                    // The tokenizer skips whitespace, so the value is copied from the input as
                    // written. Any = ( or ) inside the quotes is taken as text.
                    token = tokenizer.PeekToken();
                    if (AttributeMatcher.IsNullOrEmpty(token))
                    {
                        // Reports a missing closing quote: Expect throws unless the next token is
                        // a quote.
                        Expect(tokenizer, "\"");
                    }

                    if (token.Equals("\""))
                    {
                        break;
                    }

                    tokenizer.NextToken();
                    buffer.Append(token);
                }

                // Consumes the closing quote that the peek above found.
                tokenizer.NextToken();
                return this.str.Substring(start, tokenizer.GetPosition() - 1 - start);
            }
        }

        /**
         * Expect a specific character. 
         * */
        private void Expect(ParameterParser.Tokenizer tokenizer, string expected)
        {
            // The token is consumed even when it does not match. A mismatch or the end of input
            // always throws through Fail.
            var found = tokenizer.NextToken();
            if ((found == null) || (!found.Equals(expected)))
            {
                Fail(AttributeMatcher.DX("Expected {0} but found {1} instead at position {2}.", new string[3] { expected, found, string.Concat(tokenizer.GetPosition()) }));
            }
        }

        /// <summary>
        /// Always throws. The message carries the full input and the tokenizer position.
        /// </summary>
        private void Fail(string message)
        {
            throw new global::System.Exception("Malformed Oracle Parameters: " + this.str + "\r\n " + message);
        }

        /* 
    * Lexical parser for the properties string.
    * Recognized symbols are: =()" and any whitespace
    */
        sealed internal class Tokenizer
        {
            private string text; // Original string
            private int position; // Current parsing position
            private TextBuffer token; // Content of the current token

            public Tokenizer(string text)
            {
                // Store the arguments, and initialize the parsing position
                this.text = text;
                this.position = 0;
                this.token = new TextBuffer();
            }

            /**
             * Find the next token, but don't advance the parsing position.
             * */
            public string PeekToken()
            {
                // Store the current position,
                // fetch the next token,
                // and then restore the position
                var saved = this.position;
                // Restoring the position makes the next NextToken call return this same token
                // again.
                var result = this.NextToken();
                this.position = saved;
                return result;
            }

            /**
             * Find the next token and advance the parsing position to that token.
             * */
            public string NextToken()
            {
                // If we're at the end of the string, return null
                if (this.position >= this.text.Length)
                {
                    return null;
                }

                // Read the remainder of the string, skipping over any whitespace
                while (this.position < this.text.Length)
                {
                    char ch = this.text[this.position];
                    // Whitespace is skipped but does not end a token, so "ab cd" comes back as the
                    // single token "abcd".
                    if (ch == ' ' || ch == '\r' || ch == '\n' || ch == '\t')
                    {
                        ++this.position;
                    }
                    else if (ch == '=' || ch == '(' || ch == ')' || ch == '"')
                    {
                        // If we're at the beginning of the current token, this is a valid symbol
                        if (this.token.Length() == 0)
                        {
                            // A symbol is never merged into a word. For example, "A=1" is returned
                            // as "A", "=" and "1".
                            this.token.Append(ch);
                            ++this.position;
                        }

                        // Otherwise we're in the middle of a token, return it now
                        break;
                    }
                    else
                    {
                        // Add any non-whitespace, non-symbol character to the current token
                        this.token.Append(ch);
                        ++this.position;
                    }
                }

                var result = this.token.ToString();
                this.token.SetLength(0);
                return result;
            }

            public int GetPosition()
            {
                return this.position;
            }
        }
    }
}
