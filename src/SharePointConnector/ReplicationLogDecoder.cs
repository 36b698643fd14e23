/*
 * Decodes replication change payloads into DecodedRow values for DecodedResultSet. ChangeParser
 * sets the contract: a caller sets columns first, then each ParseChange call turns one payload
 * string into a queue of rows. Each row's values array has one slot per entry in columns, filled
 * by column name through ConvertValue. TestDecodingParser walks a text line character by character
 * with a small quote and bracket state machine. WalJsonParser receives element callbacks from a
 * TextAdapter, tracks nesting depth, collects name, type and value lists for each change, and
 * builds a row when each change element closes. The kinds assigned are 0 insert, 1 update, 2
 * delete and 4 commit.
 */
namespace SharePointConnector
{
    /** Base decoder */
    internal abstract class ChangeParser
    {
        /// <summary>
        /// Must be set before ParseChange; both parsers look up slots by column name and size every
        /// row from its length.
        /// </summary>
        public global::EvdeFen.Sql.ColumnInfo[] columns;

        /** Decode string into events */
        public abstract System.Collections.Generic.Queue<DecodedRow> ParseChange(string p0);

        /** Convert the value to the correct type */
        public abstract object ConvertValue(string p0, string p1);

        /// <summary>
        /// Shared by the ConvertValue implementations.
        /// </summary>
        public ValueConverter converter = new ValueConverter();

        protected ChangeParser()
        {
        }
    }

    internal class DecodedRow
    {
        /// <summary>
        /// 0 for insert, 1 for update, 2 for delete and 4 for commit, as assigned by the parsers
        /// here.
        /// </summary>
        public int kind;
        public string tableName;
        /// <summary>
        /// One entry per parser column, in the same order; slots for columns absent from the
        /// payload stay null.
        /// </summary>
        public object[] values;

        public DecodedRow()
        {
        }
    }

    /**
     * Decoder for the test_decoding plugin output.
     * */
    internal class TestDecodingParser : ChangeParser
    {
        /// <summary>
        /// Passed with the payload to StringHelper.f before the operation prefix is matched; commit
        /// lines are matched without it.
        /// </summary>
        private int prefixLength;

        public TestDecodingParser(int prefixLength)
        {
            this.prefixLength = prefixLength;
        }

        /* Adds a character to the output buffer, depending
         * on whether we're reading a key or a value. */
        private void Append(bool isKey, char ch, TextBuffer keyBuffer, TextBuffer valueBuffer)
        {
            if (isKey)
            {
                // This helper only picks the key or value buffer; jFF is the append used on every
                // TextBuffer here.
                keyBuffer.jFF(ch);
            }
            else
            {
                valueBuffer.jFF(ch);
            }
        }

        /** Decode a test decoding string.  */
        public override System.Collections.Generic.Queue<DecodedRow> ParseChange(string data)
        {
            // Output events
            System.Collections.Generic.Queue<DecodedRow> result = new System.Collections.Generic.Queue<DecodedRow>();
            DecodedRow row = new DecodedRow();
            int start;
            bool noTupleData = false;
            string insertPrefix = "INSERT: ";
            string updatePrefix = "UPDATE: ";
            string deletePrefix = "DELETE: ";
            string commitPrefix = "COMMIT";
            // COMMIT is checked on the raw payload before the prefix handling. The commit row gets
            // kind 4 and all-null values, and its start is never used because only kinds 0 to 2
            // are scanned.
            if (data.StartsWith(commitPrefix))
            {
                start = updatePrefix.Length;
                row.kind = 4;
            }
            else
            {
                // Only the string returned here is matched and scanned, and it is also the raw
                // value quoted in parse errors.
                data = StringHelper.f(data, this.prefixLength);
                if (data.StartsWith(insertPrefix))
                {
                    start = insertPrefix.Length;
                    row.kind = 0;
                }
                else if (data.StartsWith(updatePrefix))
                {
                    start = updatePrefix.Length;
                    row.kind = 1;
                }
                else if (data.StartsWith(deletePrefix))
                {
                    // DELETE: and UPDATE: have the same length, so start lands right after either
                    // prefix.
                    start = updatePrefix.Length;
                    row.kind = 2;
                }
                else
                {
                    // Any other text fails the whole payload instead of skipping it.
                    throw new global::System.Exception("Unknown operation type, data: " + data);
                }
            }
            row.values = new object[this.columns.Length];

            // Fetch column index
            ValueMap<string, int> columnIndex = new ValueMap<string, int>();

            // Only operations have columns
            if ((row.kind == 0 || row.kind == 1) || row.kind == 2)
            {
                // There are three modes: inString between single quotes, inIdentifier between
                // double quotes, and inBrackets inside a [type] annotation. Each quote mode copies
                // the other's quote character as text instead of switching modes.
                bool inString = false;
                bool inIdentifier = false;
                bool inBrackets = false;
                // Output buffers
                TextBuffer keyBuffer = new TextBuffer();
                TextBuffer valueBuffer = new TextBuffer();
                TextBuffer typeBuffer = new TextBuffer();
                // Currently reading a key
                bool isKey = true;
                // Inside the "old-key" section
                bool inOldKey = false;
                // escapedKey becomes true when a ] closes while a key is being read, which happens
                // for every key followed by a [type] annotation; it stops (no-tuple-data), old-key
                // and new-tuple being taken as markers. quotedValue records that the value opened
                // with a single quote, so a quoted 'null' stays the text null.
                bool escapedKey = false;
                bool quotedValue = false;
                for (int i = 0; i < this.columns.Length; ++i)
                {
                    // Maps each target column name to its slot; names in the payload that are not
                    // in this map are dropped.
                    columnIndex.MI(this.columns[i].GetColumnName(), i);
                }

                try
                {
                    // Runs one past the end with a virtual space, so the last key/value pair is
                    // flushed like the others. Example: id[integer]:1 name[text]:'O''Brien' yields
                    // key id, type integer, value 1 at the real space, then key name, type text,
                    // value O'Brien at the virtual one.
                    for (int pos = start; pos < data.Length + 1; pos++)
                    {
                        char ch = pos < data.Length ? data[pos] : ' ';
                        // Single quote controls string output
                        if (ch == '\'')
                        {
                            // Single quotes and identifiers do not mix
                            if (!inIdentifier)
                            {
                                // Brackets do not control single quotes
                                if (!inBrackets)
                                {
                                    if (inString)
                                    {
                                        // If quote is doubled up, ignore the second quote
                                        if ((pos + 1) < data.Length && data[pos + 1] == '\'')
                                        {
                                            valueBuffer.jFF(ch);
                                            ++pos;
                                        }
                                        else
                                        {
                                            inString = !inString;
                                        }
                                    }
                                    else
                                    {
                                        inString = !inString;
                                    }

                                    // Only a quote that opens in the value part marks it quoted;
                                    // quotes in a key just group its characters.
                                    if (!isKey & inString)
                                    {
                                        quotedValue = true;
                                    }
                                }
                            }
                            else if (!inBrackets)
                            {
                                this.Append(isKey, '\'', keyBuffer, valueBuffer);
                            }
                        }
                        else // Double quote controls identifier output
                        if (ch == '"')
                        {
                            // Double quote
                            // Quotes don't mix
                            if (!inString)
                            {
                                // Brackets don't control identifiers
                                if (!inBrackets)
                                {
                                    // Double quotes are not copied; they only group characters
                                    // such as spaces or colons into one key or value.
                                    inIdentifier = !inIdentifier;
                                }
                            }
                            else if (!inBrackets)
                            {
                                this.Append(isKey, '"', keyBuffer, valueBuffer);
                            }
                        }
                        else
                        // Opening bracket gives control back to identifiers
                        if (ch == '[')
                        {
                            // Brackets don't mix with strings
                            if (!inIdentifier && !inString)
                            {
                                if (inBrackets)
                                {
                                    // A [ met inside an annotation is kept as type text instead of
                                    // opening a new one.
                                    typeBuffer.jFF(ch);
                                }
                                else
                                {
                                    inBrackets = true;
                                }
                            }
                            else
                            {
                                this.Append(isKey, '[', keyBuffer, valueBuffer);
                            }
                        }
                        else
                        // Closing bracket - bracket content is over, back to identifiers
                        if (ch == ']')
                        {
                            // Brackets don't mix with strings
                            if (!inIdentifier && !inString)
                            {
                                inBrackets = false;
                                if (isKey)
                                {
                                    // found escaped identifiers
                                    escapedKey = true;
                                }
                            }
                            else
                            {
                                this.Append(isKey, ']', keyBuffer, valueBuffer);
                            }
                        }
                        else
                        // Space terminates an identifier or a string, delimits the key and the value
                        if (ch == ' ')
                        {
                            // Space
                            // Spaces don't form strings or identifiers
                            if (!inIdentifier && !inString && !inBrackets)
                            {
                                string key = keyBuffer.ToString();

                                // (no-tuple-data) ends the scan and suppresses the row entirely,
                                // so the caller gets an empty queue for this payload.
                                if (!escapedKey && key.Equals("(no-tuple-data)"))
                                {
                                    noTupleData = true;
                                    break;
                                }

                                string value = valueBuffer.ToString();
                                // Bracketed type name
                                string type = typeBuffer.ToString();
                                // If not escaped, convert "null" into null
                                if (!quotedValue && value.Equals("null"))
                                {
                                    value = null;
                                }

                                // If this is a value, and we're not in the "old key" section
                                if (value != null && !inOldKey)
                                {
                                    // See if column exists, add column value
                                    if (columnIndex.ContainsKey(key))
                                    {
                                        int index = columnIndex.D(key);
                                        if (index == -1)
                                        {
                                            continue;
                                        }

                                        // Each value is converted with the text of its bracketed
                                        // annotation; with no annotation an empty type string is
                                        // passed on.
                                        row.values[index] = this.ConvertValue(value, type);
                                    }
                                }

                                // Reset the buffers and flags
                                keyBuffer.K(0);
                                valueBuffer.K(0);
                                typeBuffer.K(0);
                                isKey = true;
                                escapedKey = false;
                                quotedValue = false;
                            }
                            else if (!inBrackets)
                            {
                                this.Append(isKey, ' ', keyBuffer, valueBuffer);
                            }
                        }
                        else
                        // A colon terminates a key
                        if (ch == ':')
                        {
                            // Colon
                            // Colons don't form strings or identifiers
                            if (!inIdentifier && !inString && !inBrackets)
                            {
                                // old-key: opens the section of old values and new-tuple: closes
                                // it. The ++pos also skips the character right after the colon,
                                // normally the separating space, so it is not taken as the end of
                                // a pair.
                                if (!escapedKey && keyBuffer.ToString().Equals("old-key"))
                                {
                                    inOldKey = true;
                                    keyBuffer.K(0);
                                    ++pos;
                                }
                                else if (inOldKey && !escapedKey && keyBuffer.ToString().Equals("new-tuple"))
                                {
                                    inOldKey = false;

                                    keyBuffer.K(0);
                                    ++pos;
                                }
                                else
                                {
                                    // Any other colon outside quotes and brackets ends the key and
                                    // is not copied, even in an unquoted value; colons in values
                                    // survive only inside quotes.
                                    isKey = false;
                                }
                            }
                            else if (!inBrackets)
                            {
                                this.Append(isKey, ':', keyBuffer, valueBuffer);
                            }
                        }
                        else // For any other character, throw it on the current output buffer
                        if (inBrackets)
                        {
                            typeBuffer.jFF(ch);
                        }
                        else if (isKey)
                        {
                            keyBuffer.jFF(ch);
                        }
                        else
                        {
                            valueBuffer.jFF(ch);
                        }
                    }
                }
                catch (global::System.Exception ex)
                {
                    // Any failure while scanning is wrapped together with the scanned payload.
                    throw new ParseException("[TestDecoding]", "Failed to parse log data, raw value: " + data, ex);
                }
            }

            if (!noTupleData)
            {
                result.Enqueue(row);
            }

            return result;
        }

        /** Convert from String to Test Decoding's type system */
        public override object ConvertValue(string text, string typeName)
        {
            // TicksOffset.o maps the bracketed type name to the numeric code switched on below;
            // null text returns null whatever the type.
            int type = TicksOffset.o(typeName);

            object value = text;
            if (value == null)
            {
                return null;
            }

            // Same code table as DecodedResultSet.GetValue, plus code 9 through converter.o; code
            // 23 has no case here and returns the text unchanged.
            switch (type)
            {
                case 10:
                    {
                        return (short)this.converter.GetValueAsInt(value, 0);
                    }
                case 11:
                    {
                        return this.converter.GetValueAsInt(value, 0);
                    }
                case 12:
                    {
                        return this.converter.GetValueAsLong(value, (long)0);
                    }
                case 7:
                case 21:
                    {
                        if (value is string)
                        {
                            // Edges are trimmed with the same helper the result set uses.
                            value = DecodedResultSet.TrimNumericEdges((string)value);
                        }

                        return this.converter.GetValueAsDecimal(value, decimal.Zero);
                    }
                case 15:
                    {
                        return this.converter.GetValueAsFloat(value, (float)0);
                    }
                case 8:
                    {
                        return this.converter.GetValueAsDouble(value, (double)0);
                    }
                case 16:
                    {
                        return this.converter.GetValueAsString(value, null);
                    }
                case 17:
                    {
                        return this.converter.s(value, null);
                    }
                case 5:
                case 6:
                    {
                        return this.converter.GetValueAsRSBDateTime(value, null);
                    }
                case 3:
                    {
                        return this.converter.GetValueAsBoolean(value, false);
                    }
                case 9:
                    {
                        return this.converter.o(value);
                    }
                default:
                    {
                        return value;
                    }
            }
        }
    }

    /** Decoder for the Postgres JSON plugin. */
    internal class WalJsonParser : ChangeParser, XmlHandlerBase, IJsonParserHandler
    {
        /// <summary>
        /// Created once and returned by every ParseChange call, so rows collect in this one queue
        /// until the consumer dequeues them.
        /// </summary>
        private System.Collections.Generic.Queue<DecodedRow> changes;
        private DecodedRow currentRow;
        /// <summary>
        /// Nesting level of the element being read. OnElementStart raises it and OnElementEnd
        /// lowers it after handling, so each case in OnElementEnd sees the level of the element
        /// that just closed.
        /// </summary>
        private int depth;
        /// <summary>
        /// Text gathered for the current element through AppendText; cleared at each element end.
        /// </summary>
        private TextBuffer buffer;
        /// <summary>
        /// Set from a timestamp element at depth 2; it is not copied into rows.
        /// </summary>
        public string timestamp;
        /// <summary>
        /// Name of the depth 4 field being read, or of a keynames, keyvalues or keytypes element at
        /// depth 5; decides which list the array items go into.
        /// </summary>
        private string currentKey;
        private string changeKind;
        /// <summary>
        /// Parallel lists: entry n of names, values and types describes the same column, and
        /// likewise for the key lists; all six are cleared after each change.
        /// </summary>
        private ItemList<string> columnNames;
        private ItemList<string> columnValues;
        private ItemList<string> columnTypes;
        private ItemList<string> keyNames;
        private ItemList<string> keyValues;
        private ItemList<string> keyTypes;

        /** Create a decoder. */
        public WalJsonParser()
            : base()
        {
            this.changes = new System.Collections.Generic.Queue<DecodedRow>();
            this.depth = 0;
            this.columnValues = new ItemList<string>();
            this.columnNames = new ItemList<string>();
            this.columnTypes = new ItemList<string>();
            this.keyNames = new ItemList<string>();
            this.keyValues = new ItemList<string>();
            this.keyTypes = new ItemList<string>();
            this.buffer = new TextBuffer();
        }

        /** Parse a log. */
        public override System.Collections.Generic.Queue<DecodedRow> ParseChange(string data)
        {
            // The adapter calls back the handler methods below while reading data; only element
            // starts, element ends and text are acted on.
            TextAdapter adapter = new TextAdapter((XmlHandlerBase)this);
            adapter.G(data);
            adapter.U();
            return this.changes;
        }

        public void AppendText(string text)
        {
            this.buffer.jFF(text);
        }

        public void OnStart()
        {
        }

        public void OnElementEnd(string name)
        {
            switch (this.depth)
            {
                // Depth 2 holds fields of the outer object; only timestamp is kept.
                case 2:
                    {
                        // End time
                        if (AttributeMatcher.gh(name, "timestamp"))
                        {
                            this.timestamp = this.ReadValue(this.buffer);
                        }

                        break;
                    }
                case 3:
                    {
                        // End change
                        try
                        {
                            // A change element closing at depth 3 turns the lists gathered since
                            // it opened into a row; BuildRow returns null for changes without
                            // values, and those are not queued.
                            this.currentRow = this.BuildRow(this.columns, this.changeKind, this.columnNames, this.columnTypes, this.columnValues, this.keyTypes, this.keyValues);
                        }
                        catch (global::System.Exception ex)
                        {
                            throw new global::System.Exception("Failed to parse log data, raw value: ", ex);
                        }

                        // Clearing here keeps the next change's columns from mixing with this
                        // one's.
                        this.columnValues.Clear();
                        this.columnNames.Clear();
                        this.columnTypes.Clear();
                        this.keyNames.Clear();
                        this.keyValues.Clear();
                        this.keyTypes.Clear();

                        if (this.currentRow != null)
                        {
                            this.changes.Enqueue(this.currentRow);
                        }

                        this.currentRow = null;
                        break;
                    }
                case 4:
                    {
                        // Depth 4 closes a field of a change; only kind is read here, while array
                        // field names were already stored in currentKey when they opened.
                        if (AttributeMatcher.gh(name, "kind"))
                        {
                            this.changeKind = this.ReadValue(this.buffer);
                        }

                        break;
                    }
                case 5:
                    {
                        // Depth 5 items belong to the array named by currentKey; together with the
                        // depth 6 case this yields the parallel lists in document order.
                        if (AttributeMatcher.gh(this.currentKey, "columnnames"))
                        {
                            this.columnNames.Add(this.ReadValue(this.buffer));
                        }
                        else if (AttributeMatcher.gh(this.currentKey, "columnvalues"))
                        {
                            this.columnValues.Add(this.ReadValue(this.buffer));
                        }
                        else if (AttributeMatcher.gh(this.currentKey, "columntypes"))
                        {
                            this.columnTypes.Add(this.ReadValue(this.buffer));
                        }

                        break;
                    }
                case 6:
                    {
                        // Key arrays sit one level deeper, under a depth 4 field whose keynames,
                        // keyvalues or keytypes child set currentKey when it opened.
                        if (AttributeMatcher.gh(this.currentKey, "keynames"))
                        {
                            this.keyNames.Add(this.ReadValue(this.buffer));
                        }
                        else if (AttributeMatcher.gh(this.currentKey, "keyvalues"))
                        {
                            this.keyValues.Add(this.ReadValue(this.buffer));
                        }
                        else if (AttributeMatcher.gh(this.currentKey, "keytypes"))
                        {
                            this.keyTypes.Add(this.ReadValue(this.buffer));
                        }

                        break;
                    }
            }

            --this.depth;
            this.buffer.K(0);
        }

        public void OnIndexedValue(int index, string value)
        {
        }

        public void OnNamedValue(string name)
        {
        }

        public void OnComment(string text)
        {
        }

        public void OnEnd()
        {
        }

        public void OnElementStart(string name)
        {
            ++this.depth;
            if (this.depth == 3)
            {
                // A fresh row marks the start of a change; the row actually queued is the one
                // BuildRow creates.
                this.currentRow = new DecodedRow();
                return;
            }

            if (this.depth == 4)
            {
                this.currentKey = name;
                return;
            }

            if (this.depth == 5)
            {
                // Only the three key array names replace currentKey at this level; other depth 5
                // elements, such as array items, leave the depth 4 field name in place.
                if (AttributeMatcher.gh(name, "keynames") || AttributeMatcher.gh(name, "keyvalues") || AttributeMatcher.gh(name, "keytypes"))
                {
                    this.currentKey = name;
                }
            }
        }

        /// <summary>
        /// keyNames is read from the field rather than passed in; the other lists come as
        /// arguments.
        /// </summary>
        private DecodedRow BuildRow(global::EvdeFen.Sql.ColumnInfo[] columns, string kind, ItemList<string> names, ItemList<string> types, ItemList<string> values, ItemList<string> keyTypes, ItemList<string> keyValues)
        {
            DecodedRow row = new DecodedRow();
            object value;
            ValueMap<string, int> columnIndex = new ValueMap<string, int>();
            row.values = new object[columns.Length];
            for (int i = 0; i < columns.Length; ++i)
            {
                columnIndex.MI(columns[i].GetColumnName(), i);
            }

            // The kind text sets the row kind; any other text leaves it 0, the insert kind.
            if (AttributeMatcher.gh(kind, "insert"))
            {
                row.kind = 0;
            }
            else if (AttributeMatcher.gh(kind, "update"))
            {
                row.kind = 1;
            }
            else if (AttributeMatcher.gh(kind, "delete"))
            {
                row.kind = 2;
            }

            // For deletes only the old-key values are used, each placed in the slot of the column
            // named by the matching key name.
            if (row.kind == 2)
            {
                int index;
                // A delete with no key values yields no row.
                if (keyValues.uI() == 0)
                {
                    return null;
                }

                // Key values are matched to columns by the key name at the same position: keynames
                // [id], keyvalues [7] and keytypes [integer] put ConvertValue("7", "integer") in
                // the slot of column id. Names that are not among the columns are ignored.
                for (index = 0; index < keyValues.uI(); index++)
                {
                    value = this.ConvertValue(keyValues.Ic(index), keyTypes.Ic(index));
                    if (columnIndex.ContainsKey(this.keyNames.Ic(index)))
                    {
                        row.values[columnIndex.D(this.keyNames.Ic(index))] = value;
                    }
                }
            }
            else
            {
                foreach (global::EvdeFen.Sql.ColumnInfo column in columns)
                {
                    int index = 0;
                    int position = 0;
                    // An insert or update with no column values yields no row.
                    if (values.uI() == 0)
                    {
                        return null;
                    }

                    index = columnIndex.D(column.GetColumnName());
                    // Target columns absent from names keep a null slot; otherwise the value and
                    // type at the name's position in the lists are used.
                    if (index != -1 && names.Contains(column.GetColumnName()))
                    {
                        position = names.IndexOf(column.GetColumnName());
                        value = this.ConvertValue(values.Ic(position), types.Ic(position));
                        row.values[index] = value;
                    }
                }
            }

            return row;
        }

        public override object ConvertValue(string text, string typeName)
        {
            // The same code table as TestDecodingParser.ConvertValue.
            int type = TicksOffset.o(typeName);

            object value = text;
            if (value == null)
            {
                return null;
            }

            switch (type)
            {
                case 10:
                    {
                        return (short)this.converter.GetValueAsInt(value, 0);
                    }
                case 11:
                    {
                        return this.converter.GetValueAsInt(value, 0);
                    }
                case 12:
                    {
                        return this.converter.GetValueAsLong(value, (long)0);
                    }
                case 7:
                case 21:
                    {
                        if (value is string)
                        {
                            value = DecodedResultSet.TrimNumericEdges((string)value);
                        }

                        return this.converter.GetValueAsDecimal(value, global::System.Decimal.Zero);
                    }
                case 15:
                    {
                        return this.converter.GetValueAsFloat(value, (float)0);
                    }
                case 8:
                    {
                        return this.converter.GetValueAsDouble(value, (double)0);
                    }
                case 16:
                    {
                        return this.converter.GetValueAsString(value, null);
                    }
                case 17:
                    {
                        return this.converter.s(value, null);
                    }
                case 5:
                case 6:
                    {
                        return this.converter.GetValueAsRSBDateTime(value, null);
                    }
                case 3:
                    {
                        return this.converter.GetValueAsBoolean(value, false);
                    }
                case 9:
                    {
                        return this.converter.o(value);
                    }
                default:
                    {
                        return value;
                    }
            }
        }

        /// <summary>
        /// Turns the collected element text into a value. Empty text gives null, text starting with
        /// a double quote goes through AttributeMatcher.Ne, and text that AttributeMatcher.gh
        /// matches to null gives null. Anything else, such as a number, stays as written.
        /// </summary>
        private string ReadValue(TextBuffer text)
        {
            if (text == null || text.m() == 0)
            {
                return null;
            }

            string result = text.ToString();
            if (result.StartsWith("\""))
            {
                return AttributeMatcher.Ne(result, true);
            }

            if (AttributeMatcher.gh("null", result))
            {
                return null;
            }

            return result;
        }
    }
}
