/*
 * Reads sheet data into output records in one of two modes. If any input name starts with "map:",
 * each such input names a range or defined name, and its cells are copied into an indexed output,
 * with all mappings in one record. Otherwise QueryRows pages through the sheet's data cursor and
 * emits one record per non-empty row, together with paging outputs. The session comes from
 * OpenCached without reopening and is closed afterwards unless it is cached.
 */
namespace SharePointConnector {
	using System;



	internal class SelectCommand: ExcelCommandBase2, ICommand {
		public string GetCatalogName() {
			return "";
		}

		public void Execute(ConnectionContext context) {
			if (! ExcelCommandBase2.IsVersionSupported(context)) {
				throw ExcelMessages.CreateException("QueryException", "This Excel file version is not supported.");
			}
			string text = context.GetInput("sheet");
			if (AttributeMatcher.IsNullOrEmpty(text)) {
				throw ExcelMessages.CreateException("QueryException", "You must specify a sheet");
			}
			ConnectionOptions options = ExcelCommandBase2.BuildOptions(context);
			WorkbookSession2 conn = null;
			try {
				conn = WorkbookSessions.OpenCached(options, false, false);
				conn.Open();
				SheetHandle range = ExcelCommandBase2.OpenSheet(conn, text);
				MessageList mappings = CollectMappings(context);
				if (mappings.o() > 0) {
					WriteMappings(context, conn, range, mappings);
				} else {
					this.QueryRows(context, range);
				}
			} finally {
				if (conn != null && !WorkbookSessions.IsCached(options.SheetName)) {
					conn.Close();
				}
			}
		}

		private MessageList CollectMappings(ConnectionContext context) {
			string[] array = context.GetInput().GetNames("*");
			MessageList mappings = new MessageList();
			int num = 0;
			while (num < array.Length) {
				if (array[num].StartsWith("map:")) {
					mappings.Add(array[num]);
				}
				num++;
			}
			return mappings;
		}

		private void WriteMappings(ConnectionContext context, WorkbookSession2 session, SheetHandle sheet, MessageList mappings) {
			int num = 0;
			while (num < mappings.o()) {
				string text = (string) mappings.T(num);
				string text2 = context.GetInput(text);
				text = StringHelper.Substring(text, "map:".Length);
				if (!AttributeMatcher.IsNullOrEmpty(text2)) {
					// A value without ":" is taken as a defined name and resolved; a value with a
					// colon is used as a range as it stands.
					if (text2.IndexOf(":") < 0) {
						text2 = this.ResolveMapping(text2, session);
					}
					// SetRange clears the handle's cursor, so GetCursor rebuilds it limited to
					// this range; the handle keeps that range afterwards.
					sheet.SetRange(text2);
					RangeCursor cursor = sheet.GetCursor();
					sheet.Rewind();
					if (!cursor.bounds.IsEmpty()) {
						int num2 = 0;
						// Cells go out row by row of the cursor with a running index, so a range
						// of two rows by three columns fills indexes 0 to 5.
						int num3 = cursor.bounds.FirstRow;
						while (num3 <= cursor.bounds.LastRow) {
							cursor.SetRow(num3);
							for (int i = cursor.bounds.FirstColumn; i <= cursor.bounds.LastColumn; i++) {
								cursor.SetColumn(i);
								context.SetOutputAt(text, cursor.GetColumnValue(null), num2);
								num2++;
							}
							num3++;
						}
					}
				}
				num++;
			}
			context.PushRecord();
		}

		private void QueryRows(ConnectionContext context, SheetHandle sheet) {
			int count = AttributeMatcher.ParseInt(context.GetInput("count"), 100);
			int limit = AttributeMatcher.ParseInt(context.GetInput("limit"), int.MaxValue);
			int nextRow = AttributeMatcher.ParseInt(context.GetInput("rows@next"), -1);
			string criteria = context.GetInput("criteria");
			string orderby = context.GetInput("orderby");
			bool showEmptyRows = AttributeMatcher.ToBoolean(context.GetInput("ShowEmptyRows"), false);
			// Criteria or ordering require SupportEnhancedSQL, and they lift limit to
			// int.MaxValue.
			if (!AttributeMatcher.IsNullOrEmpty(criteria) || !AttributeMatcher.IsNullOrEmpty(orderby)) {
				if (!AttributeMatcher.ToBoolean(context.GetInput("SupportEnhancedSQL"), false)) {
					throw ExcelMessages.CreateException("QueryException", "Enable SupportEnhancedSQL to support queries.");
				}
				limit = int.MaxValue;
			}
			string[] columns;
			string[] columnTypes;
			if (AttributeMatcher.IsNullOrEmpty(context.GetInput("internalcolumns"))) {
				ItemList<ColumnInfo3> infos = ExcelCommandBase2.ReadTable(context, sheet.GetName());
				int size = infos.D();
				columns = new string[size];
				columnTypes = new string[size];
				int i = 0;
				while (i < infos.D()) {
					columns[i] = infos.T(i).SheetColumnName;
					columnTypes[i] = infos.T(i).DataType;
					i++;
				}
			} else {
				columns = AttributeMatcher.Split(context.GetInput("internalcolumns"), ";");
				columnTypes = AttributeMatcher.Split(context.GetInput("columntypes"), ";");
			}
			// rtfColumns is read by column offset below. null means a typed read, and a value
			// equal to the column name means the raw value replaces the typed one. Any other name
			// receives the raw value next to the typed one.
			string[] rtfColumns = ExcelCommandBase2.MapValues(columns, context.GetInput("rtfcolumns"), context.GetInput("rtfmappingcolumns"));
			sheet.Rewind();
			RangeCursor cursor = sheet.GetCursor();
			int returned = 0;
			int total = 0;
			// rows@next is the nextrow cursor row from the previous page, and the rows before it
			// count toward limit: with FirstRow 1 and rows@next 101, total starts at 100.
			if (nextRow > 0) {
				total += nextRow - cursor.bounds.FirstRow;
				cursor.SetRow(nextRow);
			}
			int row = cursor.CurrentRow();
			bool rowEmpty = true;
			// A row's record is pushed only when the cursor reaches the next row, after all that
			// row's column outputs have been set.
			do {
				if (row != cursor.CurrentRow()) {
					if (returned == count || total >= limit) {
						break;
					}
					if (rowEmpty) {
						// With ShowEmptyRows, an empty row still yields a record with its rowid,
						// which counts toward count and limit; otherwise the row is skipped and
						// not counted.
						if (row < cursor.CurrentRow() & showEmptyRows) {
							do {
								context.SetOutput("rowid", string.Concat(ExcelCommandBase2.Increment(row)));
								context.PushRecord();
								row++;
								returned++;
								total++;
								if (row == cursor.CurrentRow() || returned == count) {
									break;
								}
							}
							while (total < limit);
						} else {
							row = cursor.CurrentRow();
						}
					} else {
						rowEmpty = true;
						returned++;
						total++;
						context.SetOutput("rowid", string.Concat(ExcelCommandBase2.Increment(row)));
						row = cursor.CurrentRow();
						// A full page whose limit is not reached reports the next cursor row. With
						// count 2 over rows 5, 6 and 7, rows 5 and 6 are pushed and 7 is reported.
						if (returned == count && limit > total) {
							context.SetOutput("rows@next", string.Concat(cursor.CurrentRow()));
							context.SetOutput("nextrow", string.Concat(cursor.CurrentRow()));
						}
						context.PushRecord();
					}
				}
				// index is the offset from the first column, so columns, columnTypes and
				// rtfColumns must each cover every column of the cursor's bounds.
				int index = cursor.CurrentColumn() - cursor.bounds.FirstColumn;
				string text;
				if (rtfColumns[index] == null) {
					text = cursor.GetColumnValue(columnTypes[index]);
				} else if (AttributeMatcher.EqualsIgnoreCase(rtfColumns[index], columns[index])) {
					text = cursor.GetValue();
				} else {
					context.SetOutput(rtfColumns[index], cursor.GetValue());
					text = cursor.GetColumnValue(columnTypes[index]);
				}
				if (rowEmpty) {
					rowEmpty = AttributeMatcher.IsNullOrEmpty(text);
				}
				context.SetOutput(columns[index], text);
			}
			while (cursor.MoveNext());
			// The loop ends inside the last row, which has not been pushed yet. MoveNext has moved
			// past that row, so it is emitted here if it is non-empty and within count and limit.
			if (!rowEmpty && row != cursor.CurrentRow() && returned < count && total < limit) {
				returned++;
				total++;
				context.SetOutput("rowid", string.Concat(ExcelCommandBase2.Increment(row)));
				if (returned == count && limit > total) {
					context.SetOutput("rows@next", string.Concat(cursor.CurrentRow()));
					context.SetOutput("nextrow", string.Concat(cursor.CurrentRow()));
				}
				context.PushRecord();
			}
		}

		/// <summary>
		/// A resolved value such as Sheet1!$A$1:$B$2 becomes A1:B2. A name that does not resolve,
		/// or a value with nothing before "!", is returned as given.
		/// </summary>
		protected string ResolveMapping(string text, WorkbookSession2 session) {
			int num = -1;
			string text2 = session.ResolveName(text);
			if (!AttributeMatcher.IsNullOrEmpty(text2)) {
				num = text2.IndexOf("!");
				if (num > 0) {
					return AttributeMatcher.Replace(StringHelper.Substring(text2, num + 1), "$", "");
				}
			}
			return text;
		}
	}
}
