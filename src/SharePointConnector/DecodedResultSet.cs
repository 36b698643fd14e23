/*
 * Wraps a result set whose rows each carry an xid and a text data payload, and turns it into a
 * forward-only result set of decoded table rows. The constructor builds the output schema from the
 * table columns plus an xid column and, when any key column exists, a _cdatasync_deleted column,
 * and hands that schema to the ChangeParser so its rows are sized to match. Next reads stream
 * rows, asks the parser to split each payload into a queue of DecodedRow values, and returns them
 * one at a time with the stream row's xid filled in. GetValue then converts the stored values by
 * type code.
 */
namespace SharePointConnector
{
    internal class DecodedResultSet : global::EvdeFen.Sql.IResultSet
	{
		/* Current row. */
		public DecodedRow currentRow;

		/// <summary>
		/// Counts rows handed out by Next; commit rows from parsers other than WalJsonParser are
		/// not counted.
		/// </summary>
		private int rowsAffected = 0;

		private global::EvdeFen.Sql.MetaInfo[] metadata;
		private global::EvdeFen.Sql.IDataStatement statement;

		/* Underlying row stream. */
		public global::EvdeFen.Sql.IResultSet innerResultSet = null;

		/// <summary>
		/// Its columns field is overwritten in the constructor with this set's metadata, so parsed
		/// rows have slots for xid and the deleted flag.
		/// </summary>
		public ChangeParser changeParser;

		/* Rows waiting to be returned.
		 * A row in the stream represents a transaction and may contain multiple rows. */
		private System.Collections.Generic.Queue<DecodedRow> pending = new System.Collections.Generic.Queue<DecodedRow>();

        /// <summary>
		/// Ordinal for 'xid'.
		/// </summary>
		public int xidOrdinal = -1;


        /// <summary>
        /// Ordinal for 'data'.
        /// </summary>
        public int dataOrdinal = -1;

        /// <summary>
        /// True when at least one entry in keyColumns reports GetIsKey; decides whether deletes are
        /// returned and whether the deleted flag column exists.
        /// </summary>
        private bool hasKey;

		public string sourceName = null;

        /// <summary>
        /// Array positions, not ordinals, of the extra columns in metadata and in each row's
        /// values: xidIndex is columns.Length and deletedIndex is columns.Length + 1, or -1 without
        /// a key.
        /// </summary>
        public int xidIndex = -1;
        public int deletedIndex = -1;
        public ValueConverter converter = new ValueConverter();

        public DecodedResultSet(global::EvdeFen.Sql.ColumnInfo[] columns, global::EvdeFen.Sql.ColumnInfo[] keyColumns, global::EvdeFen.Sql.IDataStatement statement, global::EvdeFen.Sql.IResultSet resultSet, ChangeParser parser)
		{
            foreach (global::EvdeFen.Sql.ColumnInfo column in keyColumns)
            {
                if (column.GetIsKey())
                {
                    this.hasKey = true;
                    break;
                }
            }

            // One slot per table column, then xid, then _cdatasync_deleted if keyed, so 3 columns
            // with a key give 5 entries. columns must be non-empty because columns[0] supplies the
            // starting ordinal and the table names of the extra columns.
            global::EvdeFen.Sql.MetaInfo[] meta = new global::EvdeFen.Sql.MetaInfo[this.hasKey ? columns.Length + 2 : columns.Length + 1];
            int maxOrdinal = columns[0].GetOrdinal();
			for (int i = 0; i < columns.Length; ++i)
			{
                meta[i] = new global::EvdeFen.Sql.MetaInfo(columns[i].GetOrdinal(), columns[i].GetCatalogName(), columns[i].GetSchemaName(), columns[i].GetTableName(), columns[i].GetTableName(), columns[i].GetColumnName(), columns[i].GetColumnName(), columns[i].GetDataType(), columns[i].GetBinaryDataType(), columns[i].GetColumnSize(), columns[i].GetPrecision(), columns[i].GetScale(), false, false, false, true, false, false, false, columns[i].GetDescription(), columns[i].GetReference(), global::EvdeFen.Sql.InfoUtilities.GetExtraInfo(columns[i]));
                // Tracks the largest source ordinal so the extra columns get ordinals past every
                // real one: ordinals 1, 2 and 5 give xid ordinal 6 and the deleted column ordinal
                // 7.
                maxOrdinal = columns[i].GetOrdinal() > maxOrdinal ? columns[i].GetOrdinal() : maxOrdinal;
			}
            this.xidIndex = columns.Length;
            meta[this.xidIndex] = new global::EvdeFen.Sql.MetaInfo(maxOrdinal + 1, columns[0].GetCatalogName(), columns[0].GetSchemaName(), columns[0].GetTableName(), columns[0].GetTableName(), "xid", "xid", 16, 0, 10, 0, 0, false, false, false, true, false, false, false, "", null, null);
            if (this.hasKey)
            {
                this.deletedIndex = columns.Length + 1;
                meta[this.deletedIndex] = new global::EvdeFen.Sql.MetaInfo(maxOrdinal + 2, columns[0].GetCatalogName(), columns[0].GetSchemaName(), columns[0].GetTableName(), columns[0].GetTableName(), "_cdatasync_deleted", "_cdatasync_deleted", 3, 0, 5, 0, 0, false, false, false, true, false, false, false, "", null, null);
            }

			this.metadata = meta;
			this.statement = statement;
			this.innerResultSet = resultSet;
            this.changeParser = parser;
            // The parsers size each DecodedRow.values from columns.Length, which is what lets Next
            // write into xidIndex and deletedIndex without resizing.
            this.changeParser.columns = meta;
        }

        /// <summary>
        /// Only forward reading is supported; Previous and Absolute always report failure.
        /// </summary>
        public bool Previous()
        {
            return false;
        }

        public bool Next()
		{
			if (this.innerResultSet == null)
			{
				return false;
			}

			// if we don't have any rows to return in the buffer, read the next from the context
			DecodedRow row = new DecodedRow();
			if (this.pending == null || this.pending.Count == 0)
			{
				while ((this.pending == null || this.pending.Count == 0) && this.innerResultSet.Next())
				{
					// Ordinals of the stream's xid and data columns are looked up by name through
					// ColumnInfoList.m on the first stream row and reused afterwards.
					if (xidOrdinal < 0 || dataOrdinal < 0)
					{
						ColumnInfoList columnsList = new ColumnInfoList(this.innerResultSet.GetMetadata());
						this.xidOrdinal = columnsList.m("xid", null);
						this.dataOrdinal = columnsList.m("data", null);
					}
					// The data column is cast to string, so a non-string value there throws.
					string data = (string)this.innerResultSet.GetValue(this.dataOrdinal);
					// pending is replaced by the parser's queue; for WalJsonParser that is the
					// same queue object on every call.
					pending = this.changeParser.ParseChange(data);
					// A stream row that decodes to no rows is skipped by reading the next
					// one.
					if (pending.Count == 0)
					{
						// Handling filtered query, trying next
						continue;
					}
				}
			}

			if (pending == null || pending.Count == 0)
			{
				return false;
			}

			// All rows from one payload are returned before the inner set advances, so the xid
			// read here belongs to the stream row that produced this row.
			row = pending.Dequeue();
			row.values[this.xidIndex] = this.innerResultSet.GetValue(this.xidOrdinal);

            if (this.hasKey)
            {
                // Kind 2 is the delete kind the parsers assign, so the flag is true only for
                // deletes.
                row.values[this.deletedIndex] = row.kind == 2;
            }

			// Without a key, only inserts, updates and commits are returned
			if (!this.hasKey && (row.kind != 0 && row.kind != 1 && row.kind != 4))
			{
				// Skipped rows recurse into Next, which continues with the rest of the pending
				// queue or the next stream row.
				return this.Next();
			}

            // Rows of kind 3 are never returned, with or without a key.
            if (row.kind == 3)
            {
                return Next();
            }

            // Commit rows (kind 4) add to the count only when the parser is a WalJsonParser; every
            // other returned row adds one.
            if (row.kind != 4 || this.changeParser is WalJsonParser)
            {
                ++this.rowsAffected;
            }

            currentRow = row;
			return true;
		}

        public bool Absolute(int i)
        {
            return false;
        }

        /// <summary>
        /// Closes the inner set before the statement, swallowing each failure so the second close
        /// still runs.
        /// </summary>
        public void Close()
		{
            if (this.innerResultSet != null)
			{
				try
				{
                    this.innerResultSet.Close();
				}
				catch (global::System.Exception)
				{
				}
			}

			if (this.statement != null)
			{
				try
				{
					this.statement.Close();
				}
				catch (global::System.Exception)
				{
				}
			}
		}

		public global::EvdeFen.Sql.ColumnInfo[] GetMetadata()
		{
			global::EvdeFen.Sql.ColumnInfo[] result = this.metadata;
			return result;
		}

		/// <summary>
		/// Converts to the declared type of the column at that ordinal, which here is an index into
		/// metadata.
		/// </summary>
		public object GetValue(int ordinal)
		{
			return this.GetValue(ordinal, metadata[ordinal].GetDataType());
		}

		public object GetValue(int ordinal, int desiredType)
		{
			// Requires a prior Next that returned true; before that currentRow is null. A null
			// stored value is returned as null for every type code.
			object value = currentRow.values[ordinal];
			
			if (value == null)
			{
				return null;
			}

			switch (desiredType)
			{
				case 10:
					{
						return (short)converter.GetValueAsInt(value, 0);
					}
				case 11:
					{
						return converter.GetValueAsInt(value, 0);
					}
				case 12:
					{
						return converter.GetValueAsLong(value, (long)0);
					}
				case 7:
				case 21:
					{
						if (value is string)
						{
							// Decimal codes 7 and 21 trim non-numeric edges first, so text such as
							// "$12.50 USD" reaches the converter as its numeric part.
							value = DecodedResultSet.TrimNumericEdges((string)value);
						}

						return converter.GetValueAsDecimal(value, decimal.Zero);
					}
				case 15:
					{
						return converter.GetValueAsFloat(value, (float)0);
					}
				case 8:
					{
						return converter.GetValueAsDouble(value, (double)0);
					}
				case 16:
				case 23:
					{
						return converter.GetValueAsString(value, null);
					}
				case 17:
					{
						return converter.s(value, null);
					}
				case 5:
				case 6:
					{
						return converter.GetValueAsRSBDateTime(value, null);
					}
				case 3:
					{
						return converter.GetValueAsBoolean(value, false);
					}
				default:
					{
						return value;
					}
			}
		}

		public int GetColumnCount()
		{
            if (metadata != null)
            {
                return metadata.Length;
            }
			else
			{
				return 0;
			}
		}

        /// <summary>
        /// Returns the number of affected rows.
        /// </summary>
        public int GetRowsAffected()
        {
            return rowsAffected;
        }

		public void AddNextPageWatcher(global::EvdeFen.Sql.INextPageWatcher watcher)
		{
		}

		/// <summary>
		/// Finds the first and last characters that are digits or one of + , - . and passes those
		/// bounds to StringHelper.f; anything between them, letters included, is kept.
		/// </summary>
		public static string TrimNumericEdges(string text)
		{
			int i = 0;
			bool scanning = true;
			while (scanning && i < text.Length)
			{
				switch (text[i])
				{
					case '+':
					case ',':
					case '-':
					case '.':
					case '0':
					case '1':
					case '2':
					case '3':
					case '4':
					case '5':
					case '6':
					case '7':
					case '8':
					case '9':
						{
							scanning = false;
							break;
						}
					default:
						{
							++i;
							break;
						}
				}
			}

			// The forward scan stops at the first numeric character: for "$12.50 USD" start is 1.
			// If none is found, start equals text.Length.
			int start = i;
			i = text.Length - 1;
			scanning = true;
			// The backward scan stops at the last numeric character but never examines index 0:
			// for "$12.50 USD" it stops at index 5, so end is 6.
			while (scanning && i > 0)
			{
				switch (text[i])
				{
					case '+':
					case ',':
					case '-':
					case '.':
					case '0':
					case '1':
					case '2':
					case '3':
					case '4':
					case '5':
					case '6':
					case '7':
					case '8':
					case '9':
						{
							scanning = false;
							break;
						}
					default:
						{
							--i;
							break;
						}
				}
			}

			// When no numeric character lies at or after start, end equals start and the range is
			// empty; "abc" gives 3 and 3, an empty input gives 0 and 0.
			int end = start > i ? start : i + 1;
			return StringHelper.f(text, start, end);
		}
	}
}
