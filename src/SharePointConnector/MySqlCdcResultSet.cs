/*
 * Turns a MySQL binary log into a forward-only result set of row changes for one table. The first
 * Next call asks the connection to download the binlog file, then a BinlogReader walks its events
 * and stops at row events for the configured table. Each matched row is returned as a result set
 * row, with the mapped table columns followed by a log position column and, when the table has a
 * key, a deleted flag. SetBinlogStart must be called before the first Next; Close deletes the
 * downloaded file.
 */
using System;
using EvdeFen.Sql;

namespace SharePointConnector
{
	internal class MySqlCdcResultSet : IResultSet
	{
	  private int serverId;
	  private string binlogFileName;
	  private int binlogPosition;
	  private BinlogReader reader;
	  private ItemList<object[]> rows;
	  private int rowIndex;
	  private CdcConnection connection;
	  private SqlTable table;
	  private MetaInfo[] metadata;
	  private bool hasKey;
	  private string logPosition;
	  private bool deleted;
	  private int rowsMatched;
	  private int[] columnMap;
	  private object eventTime;
	  private string operation;

	  /// <summary>
	  /// Example: file "bin.000003" and position "1200" give "mysql_cdc,bin.000003,1200";
	  /// SplitLogPosition splits it back into its three comma-separated parts.
	  /// </summary>
	  public static string BuildLogPosition(string fileName, string position) {
		return "mysql_cdc," + fileName + "," + position;
	  }

	  public static string[] SplitLogPosition(string value) {
		return StringHelper.Split(value, ",");
	  }

	  /// <summary>
	  /// Next runs as a state machine: 1 means the file still has to be downloaded, 2 means events
	  /// are being scanned, 3 means a batch of rows is being walked, and 4 means the file is used
	  /// up.
	  /// </summary>
	  private int state = 1;
	  private string downloadFolder = AttributeMatcher.GetDownloadFolder();
	  private Dialect dialect = new MySQLDialect();
	  private ValueConverter converter = new ValueConverter();

	  public MySqlCdcResultSet(CdcConnection p1, SqlTable p2, ColumnInfo[] p3, ColumnInfo[] p4) {
		foreach (ColumnInfo c in p4) {
		  if (c.GetIsKey()) {
			hasKey = true;
			break;
		  }
		}
		// The metadata holds the selected columns plus log_pos, and also _cdatasync_deleted when
		// any column in p4 is a key. For example, 5 columns with a key give 7 entries.
		metadata = new MetaInfo[hasKey ? p3.Length + 2 : p3.Length + 1];
		int ordinal = p3[0].GetOrdinal();
		columnMap = new int[p3.Length];
		for (int i = 0; i < p3.Length; i++) {
		  int dataType = p3[i].GetDataType();
		  int columnSize = p3[i].GetColumnSize();
		  // Type 3 columns are reported as type 12, with the precision as their size, so GetValue
		  // reads their values through the long branch.
		  if (dataType == 3) {
			dataType = 12;
			columnSize = p3[i].GetPrecision();
		  }
		  metadata[i] = new MetaInfo(p3[i].GetOrdinal(), p3[i].GetCatalogName(), p3[i].GetSchemaName(), p3[i].GetTableName(), p3[i].GetTableName(), p3[i].GetColumnName(), p3[i].GetColumnName(), dataType, p3[i].GetBinaryDataType(), columnSize, p3[i].GetPrecision(), p3[i].GetScale(), false, false, false, true, false, false, false, p3[i].GetDescription(), p3[i].GetReference(), InfoUtilities.GetExtraInfo(p3[i]));
		  // The largest ordinal is tracked so the synthetic columns can be numbered after it.
		  // Ordinals 1 to 5 give log_pos 6 and _cdatasync_deleted 7.
		  ordinal = p3[i].GetOrdinal() > ordinal ? p3[i].GetOrdinal() : ordinal;
		  // columnMap[i] is the index in p4, which is also the index in a binlog row, of selected
		  // column i. A column with no match in p4 keeps index 0.
		  for (int j = 0; j < p4.Length; j++) {
			if (AttributeMatcher.AreEqual(p4[j].GetColumnName(), p3[i].GetColumnName())) {
			  columnMap[i] = j;
			  break;
			}
		  }
		}
		metadata[p3.Length] = new MetaInfo(ordinal + 1, p3[0].GetCatalogName(), p3[0].GetSchemaName(), p3[0].GetTableName(), p3[0].GetTableName(), "log_pos", "log_pos", 16, 0, 10, 0, 0, false, false, false, true, false, false, false, "", null, null);
		if (hasKey) {
		  metadata[p3.Length + 1] = new MetaInfo(ordinal + 2, p3[0].GetCatalogName(), p3[0].GetSchemaName(), p3[0].GetTableName(), p3[0].GetTableName(), "_cdatasync_deleted", "_cdatasync_deleted", 3, 0, 5, 0, 0, false, false, false, true, false, false, false, "", null, null);
		}
		connection = p1;
		table = p2;
	  }

	  public void SetBinlogStart(int p1, string p2, int p3) {
		serverId = p1;
		binlogFileName = p2;
		binlogPosition = p3;
	  }

	  public bool Previous() {
		return false;
	  }

	  public bool Next() {
		if (state == 1) {
		  // Only a start position past 4 is passed to the reader. Otherwise -1 is passed and the
		  // file is read from its start.
		  bool flag = binlogPosition > 4;
		  SQLQuery query = new SQLQuery(SqlParser.Parse("SYS_COM_BINLOG_DUMP"), 4);
		  IDataStatement statement = new QueryAttachable(null, query);
		  QueryParameterCollection queryParameterCollection = new QueryParameterCollection();
		  queryParameterCollection.Add(new QueryParameter("server_id", 11, (object) serverId));
		  queryParameterCollection.Add(new QueryParameter("binlog_filename", 16, (object) binlogFileName));
		  queryParameterCollection.Add(new QueryParameter("binlog_pos", 11, (object) binlogPosition));
		  queryParameterCollection.Add(new QueryParameter("download_folder", 16, (object) downloadFolder));
		  IResultSet iResultSet = null;
		  try {
			iResultSet = connection.ExecuteQuery(statement, queryParameterCollection, 0);
		  } catch (Exception ex) {
			throw new ParseException("[MySQLCDCResultSet]", AttributeMatcher.Format("Failed to call SYS_COM_BINLOG_DUMP, error: {0}. Parameters: server_id={1}, binlog_filename={2}, binlog_pos={3}, download_folder={4}.", new string[] { AttributeMatcher.GetMessage(ex), serverId.ToString(), binlogFileName, binlogPosition.ToString(), downloadFolder }), ex);
		  } finally {
			// The dump call's result set is only used to trigger the download. It is closed even
			// when the call throws.
			if (iResultSet != null) {
			  iResultSet.Close();
			}
		  }
		  reader = new BinlogReader();
		  reader.Open(AttributeMatcher.CombinePath(downloadFolder, binlogFileName), flag ? binlogPosition : -1);
		  // Row data is skipped by default and only parsed once the event's table map matches the
		  // target table.
		  reader.SetSkipRowData(true);
		  state = 2;
		}
		if (state == 2) {
		  BinlogEvent binlogEvent;
		  while ((binlogEvent = reader.ReadEvent()) != null) {
			if (binlogEvent is RowsEvent) {
			  TableMapEvent tableMap = reader.GetTableMap(((RowsEvent) binlogEvent).TableId);
			  // Events for other tables are finished unparsed, so the reader can move on to the
			  // next event.
			  if (!tableMap.TableName.Equals(table.GetName()) || !tableMap.DatabaseName.Equals(table.GetSchema())) {
				reader.FinishEvent();
				continue;
			  }
			  reader.ParseRowsData();
			  RowsEvent rowsEvent = (RowsEvent) binlogEvent;
			  switch (rowsEvent.EventType) {
				case 20:
				case 23:
				case 30:
				  deleted = false;
				  rows = rowsEvent.Rows;
				  // The event timestamp is in seconds and is scaled to milliseconds for the
				  // UNIXMILIS parse.
				  eventTime = DateTimeValue2.Parse((rowsEvent.Timestamp * 1000L).ToString(), "UNIXMILIS");
				  operation = "I";
				  break;
				case 21:
				case 24:
				case 31:
				  deleted = false;
				  rows = rowsEvent.NewRows;
				  eventTime = DateTimeValue2.Parse((rowsEvent.Timestamp * 1000L).ToString(), "UNIXMILIS");
				  operation = "U";
				  break;
				case 22:
				case 25:
				case 32:
				  // Without a key column there is no deleted flag column to report a delete, so
				  // delete events are passed over.
				  if (!hasKey) {
					continue;
				  }
				  deleted = true;
				  rows = rowsEvent.Rows;
				  eventTime = DateTimeValue2.Parse((rowsEvent.Timestamp * 1000L).ToString(), "UNIXMILIS");
				  operation = "D";
				  break;
				default:
				  throw new ParseException("[MySQLCDCResultSet]", "The type of ROW_EVENT is unknown.");
			  }
			  // An event with no rows goes on to the next event. A non-empty event moves to state
			  // 3, and its first row counts as matched.
			  if (rows != null && rows.Count() != 0) {
				// The stored position is the end of the current event, so resuming from it starts
				// after this event.
				logPosition = BuildLogPosition(binlogFileName, AttributeMatcher.LongToString(reader.GetEndPosition()));
				rowIndex = 0;
				rowsMatched++;
				state = 3;
				return true;
			  }
			} else if (binlogEvent is RotateEvent) {
			  // A rotate event ends the current file. The local copy is deleted, the position
			  // resets to 4, and the recursive Next downloads the named file.
			  reader.CloseStream();
			  AttributeMatcher.DeleteFile(AttributeMatcher.CombinePath(downloadFolder, binlogFileName));
			  RotateEvent rotateEvent = (RotateEvent) binlogEvent;
			  binlogFileName = rotateEvent.FileName;
			  binlogPosition = 4;
			  state = 1;
			  connection.Log("This is a ROTATE_EVENT, will download the next binlog file: " + rotateEvent.FileName, 1);
			  return Next();
			}
		  }

		  state = 4;
		  connection.Log("All events have been read", 1);
		}
		if (state == 3) {
		  // At the last row of the batch, the recursive call returns to scanning, so the next
		  // event's first row is returned in the same call.
		  if (rowIndex == rows.Count() - 1) {
			state = 2;
			return Next();
		  }
		  rowIndex++;
		  rowsMatched++;
		  return true;
		}
		// Reached once the file is used up, and again on each later call, which keeps returning
		// false.
		connection.Log(string.Concat(new object[] { "Rows matched: [", rowsMatched, "], binlog: ", binlogFileName }), 1);
		return false;
	  }

	  public bool Absolute(int p1) {
		return false;
	  }

	  public void Close() {
		// The reader exists only after the first Next, so a set that was never read has no file to
		// delete.
		if (reader != null) {
		  reader.CloseStream();
		  AttributeMatcher.DeleteFile(AttributeMatcher.CombinePath(downloadFolder, binlogFileName));
		}
	  }

	  public ColumnInfo[] GetMetadata() {
		ColumnInfo[] result = metadata;
		return result;
	  }

	  public object GetValue(int pos) {
		return GetValue(pos, metadata[pos].GetDataType());
	  }

	  /// <summary>
	  /// The synthetic columns come last: the deleted flag is at the end, with log_pos just before
	  /// it, or log_pos alone at the end when there is no key.
	  /// </summary>
	  public object GetValue(int pos, int dataType) {
		if (hasKey) {
		  if (pos == metadata.Length - 1) {
			return deleted;
		  }
		  if (pos == metadata.Length - 2) {
			return logPosition;
		  }
		} else if (pos == metadata.Length - 1) {
		  return logPosition;
		}
		// The bounds check uses the metadata position before it is mapped through columnMap.
		if (pos >= rows.Get(rowIndex).Length) {
		  return null;
		}
		pos = columnMap[pos];
		object value = rows.Get(rowIndex)[pos];
		if (value == null) {
		  return null;
		}
		switch (dataType) {
		  case 2:
			return converter.GetValueAsByte(value, 0);

		  case 10:
			return (short) converter.GetValueAsInt(value, 0);

		  case 11:
			return converter.GetValueAsInt(value, 0);

		  case 12:
		  {
			if (value is byte[]) {
			  byte[] bytes = (byte[]) value;
			  // Bytes are read big-endian, with the last byte least significant. For example,
			  // {0x01, 0x02} gives 1×256 + 2 = 258.
			  long num = 0L;
			  int i = bytes.Length - 1;
			  int num2 = 0;
			  while (i >= 0) {
				num += (long) bytes[i] << num2 * 8;
				i--;
				num2++;
			  }
			  return num;
			}
			return converter.GetValueAsLong(value, 0L);
		  }

		  case 7:
		  case 21:
			return converter.GetValueAsDecimal(value, 0m);

		  case 15:
			return converter.GetValueAsFloat(value, 0f);

		  case 8:
			return converter.GetValueAsDouble(value, 0.0);

		  case 16:
		  case 23:
			if (value is byte[]) {
			  return AttributeMatcher.BytesToString((byte[]) value);
			}
			return converter.GetValueAsString(value, null);

		  case 1:
			if (value is byte[]) {
			  return value;
			}
			if (value is string) {
			  return AttributeMatcher.StringToBytes((string) value);
			}
			return converter.GetValueAsBytes(value, (byte[]) null);

		  case 17:
		  {
			TimeValue time = (TimeValue) value;
			return TimeSpanValue.Create(time.Hours, time.Minutes, time.Seconds, time.Microseconds);
		  }

		  case 5:
		  {
			if (value is DateTimeValue) {
			  DateTimeValue date = (DateTimeValue) value;
			  DateTimeValue2 result = new DateTimeValue2(date.Year, date.Month, date.Day);
			  result.SetKind(1);
			  return result;
			}
			// A bare int is treated as a year and becomes January 1 of that year.
			if (value is int) {
			  DateTimeValue2 result = new DateTimeValue2((int) value, 1, 1);
			  result.SetKind(1);
			  return result;
			}
			return converter.GetValueAsRSBDateTime(value, null);
		  }

		  case 6:
		  {
			if (value is DateTimeValue) {
			  DateTimeValue dateTime = (DateTimeValue) value;
			  DateTimeValue2 result = new DateTimeValue2(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second, dateTime.Microsecond);
			  result.SetPrecision(result.GetMaxPrecision());
			  return result;
			}
			if (value is TimestampValue) {
			  TimestampValue timestamp = (TimestampValue) value;
			  long epochTicks = 621355968000000000L;
			  long ticksPerMillisecond = 10000L;
			  // Seconds and microseconds become 100-nanosecond ticks added to epochTicks. For
			  // example, 1 s and 500 µs add 10,000,000 + 5,000 ticks.
			  return new DateTimeValue2(epochTicks + timestamp.Seconds * 1000L * ticksPerMillisecond + timestamp.Microseconds * (ticksPerMillisecond / 1000L));
			}
			return converter.GetValueAsRSBDateTime(value, null);
		  }

		  case 3:
		  {
			if (value is byte[]) {
			  byte[] array = (byte[]) value;
			  // For a byte array, only the first byte decides the value, and an empty array reads
			  // as false.
			  if (array.Length != 0) {
				value = array[0];
			  } else {
				value = false;
			  }
			}
			return converter.GetValueAsBoolean(value, false);
		  }

		  default:
			return value;
		}
	  }

	  public int GetColumnCount() {
		return metadata.Length;
	  }

	  public int GetRowsAffected() {
		// The count of returned rows, with each row of a multi-row event counted separately.
		return rowsMatched;
	  }

	  public void AddNextPageWatcher(INextPageWatcher iNextPageWatcher) {
	  }

	  /// <summary>
	  /// Timestamp of the event that supplied the current row, shared by all rows in that event.
	  /// </summary>
	  public object GetEventTime() {
		return eventTime;
	  }

	  /// <summary>
	  /// Is "I", "U" or "D" depending on the event group, and for updates the rows come from
	  /// NewRows.
	  /// </summary>
	  public object GetOperation() {
		return operation;
	  }
	}
}
