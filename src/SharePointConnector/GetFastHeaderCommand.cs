/*
 * Lists a sheet's columns as schema records through a SheetProvider opened from the connection's
 * "_userconnection" property, instead of through a workbook session. It reads the reader's first
 * row for header names and the reader's column list for internal names and types. It then emits a
 * read-only RowId key record followed by one record per column. A failure while opening or reading
 * is rethrown as a ParseException with the "FastGetHeader" code.
 */
namespace SharePointConnector {
	using EvdeFen.Sql;

	using System;


	internal class GetFastHeaderCommand: ExcelCommandBase2, ICommand {
		public string GetCatalogName() {
			return "";
		}

		public void Execute(ConnectionContext c) {
			IDataConnection con = (IDataConnection) c.GetObject("connection");
			SheetProvider provider;
			try {
				provider = ExcelCommandBase2.Host.OpenFile(con.GetConnectionProperty("_userconnection"), c);
			} catch (Exception ex) {
				throw new ParseException("FastGetHeader", AttributeMatcher.GetMessage(ex));
			}
			ExcelHelper.RequireSheet("sheet", c);
			string text = c.GetInput("sheet");
			SheetReader2 rs = null;
			bool useHeader = AttributeMatcher.ToBoolean(con.GetConnectionProperty("Header"), true);
			string dimension = con.GetConnectionProperty("Dimension");
			bool ignoreCalcErrors = AttributeMatcher.ToBoolean(con.GetConnectionProperty("ignorecalcerror"), false);
			string queryId = (string) c.GetObject("queryid");
			ColumnInfo4[] array;
			object[] array2;
			try {
				ReadFlags flags = new ReadFlags() {
					TrimValues = ignoreCalcErrors
				};
				rs = provider.GetOrCreateReader(queryId, text, -1, 0, dimension, flags);
				rs.SeekStart();
				rs.MoveNext();
				array2 = rs.GetCurrentRow();
				array = rs.GetColumns();
			} catch (Exception ex) {
				throw new ParseException("FastGetHeader", AttributeMatcher.GetMessage(ex));
			} finally {
				if (rs != null) {
					try {
						rs.Reset();
					} catch (Exception) {
					}
				}
			}
			c.SetOutput("ColumnName", "RowId");
			c.SetOutput("InternalColumnName", "RowId");
			c.SetOutput("DataTypeName", "int");
			c.SetOutput("IsKey", "true");
			c.SetOutput("IsReadOnly", "true");
			c.SetOutput("Description", "The auto generated primary key of the table");
			c.PushRecord();
			// Counting starts at 1, so the reader's column 0 gets no record of its own and the
			// RowId record stands first instead. string.Concat turns a null header cell into an
			// empty name.
			int num = 1;
			while (num < array.Length) {
				ColumnInfo4 column = array[num];
				if (useHeader) {
					c.SetOutput("ColumnName", string.Concat(array2[num]));
				} else {
					c.SetOutput("ColumnName", column.Name);
				}
				c.SetOutput("InternalColumnName", column.Name);
				c.SetOutput("DataTypeName", TicksOffset.GetTypeName(column.GetWidth()));
				c.SetOutput("IsKey", "false");
				c.SetOutput("IsReadOnly", "false");
				c.SetOutput("Description", "The column is auto generated and mapped to a column in the worksheet");
				c.PushRecord();
				num++;
			}
		}
	}
}
