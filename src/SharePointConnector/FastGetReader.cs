/*
 * Streams a sheet's rows as tabular output. The workbook is opened from the current file input, or
 * from a recalculated copy that is deleted at the end. A reader kept per query id is repositioned
 * to its start, and each requested internal column is mapped to its row index. Every kept row
 * becomes a record whose position 0 is the row id. Header and skipTop rows are dropped, null and
 * empty value modes are applied, and a final record carries the last row id as
 * AggregateFilesToken.
 */
namespace SharePointConnector {
	using System;
	using EvdeFen.Sql;

	class FastGetReader : ExcelCommandBase2, ICommand {
		public string GetDescription() {
			return "";
		}

		public void Execute(ConnectionContext c) {
			IDataConnection d = (IDataConnection)c.GetObject("connection");
			bool e = AttributeMatcher.ToBoolean(d.GetConnectionProperty("EnableOleDbCompatibility"), false);
			// CurrentFileIndex selects which file input to read when several are given; it
			// defaults to 0.
			string g = c.cd("file", AttributeMatcher.ParseInt(c.GetInput("CurrentFileIndex"), 0));
			SheetProvider h = null;
			string copy = null;
			try {
			try {
				// The rows are read from a recalculated copy of the open workbook when ReadsCopy says so.
				if (ReadsCopy(c)) {
					copy = g = WriteCopy(c, g);
				}
				h = Host.OpenPath(d.GetConnectionProperty("_userconnection"), e, g);
			}
			catch (Exception bb) {
				throw new ConnectorException("FastGet", AttributeMatcher.GetMessage(bb));
			}

			ExcelHelper.RequireSheet("sheet", c);
			string j = c.GetInput("sheet");
			// Cells whose text matches any entry in this comma-separated list are treated as null.
			string[] k = AttributeMatcher.DA(c.GetInput("nullvalues"), ',');
			bool l = AttributeMatcher.ToBoolean(d.GetConnectionProperty("Header"), true);
			bool m = AttributeMatcher.EqualsIgnoreCase(d.GetConnectionProperty("emptyvaluemode"), "readasnull");
			bool p = AttributeMatcher.EqualsIgnoreCase(d.GetConnectionProperty("nullvaluemode"), "readasempty");
			bool t = AttributeMatcher.ToBoolean(d.GetConnectionProperty("showemptyrows"), false);
			bool v = AttributeMatcher.ToBoolean(d.GetConnectionProperty("ignorecalcerror"), false);
			bool z = AttributeMatcher.ToBoolean(c.GetInput("includecustomnames"), true);
			string aa = AttributeMatcher.Coalesce(d.GetConnectionProperty("Dimension"), h.GetValue(j));

			int ab = AttributeMatcher.ParseInt(d.GetConnectionProperty("skipTop"), 0);

			int ac = -1;
			SqlParser af = (SqlParser)c.GetObject("query");
			SqlQueryStatement ag = af.GetSelect();
			// LIMIT is applied only when there is no WHERE clause and no ORDER BY, since filtering and
			// sorting are done after these rows are produced; the rows OFFSET skips there are read too.
			if (ag.GetCriteria() == null && ag.GetOrderBy().Size() == 0 && ag.GetLimit() != -1) {
				// For example, LIMIT 10 OFFSET 5 produces at most 15 rows.
				ac = ag.GetLimit() + Math.Max(ag.GetOffset(), 0);
			}

			string ak = (string)c.GetObject("queryid");
			SheetReader2 aj;
			try {
				if (z) {
					string bf = h.GetSharedString(j);
					if (bf != null) {
						j = bf;
					}
				}

				ReadFlags bc = new ReadFlags();
				bc.TrimValues = v;
				// The reader is stored under the query id, so repeated calls for one query reuse
				// it.
				aj = h.GetOrCreateReader(ak, j, -1, 0, aa, bc);
			}
			catch (Exception bj) {
				throw new ConnectorException("FastGet", AttributeMatcher.GetMessage(bj));
			}

			try {
				aj.SeekStart();
			}
			catch (Exception bk) {
				throw new ConnectorException("FastGet", AttributeMatcher.GetMessage(bk));
			}

			int al = 0;
			// With AggregateFiles on, the incoming token offsets row ids so they continue from the
			// previous file.
			if (AttributeMatcher.ToBoolean(d.GetConnectionProperty("AggregateFiles"), false)) {
				al = AttributeMatcher.ParseInt(c.GetInput("AggregateFilesToken"), 0);
			}

			int am = 0;

			SheetDimension an = aj.GetDimension();
			if (an != null) {
				am = an.rowIndex;
			}


			string[] ao = AttributeMatcher.Split(c.GetInput("internalcolumns"), ";");
			// Converts each internal column name to the index of its cell within the row arrays.
			int[] ap = new int[ao.Length];
			for (int bl = 0; bl < ap.Length; bl++) {
				string bm = ao[bl];

				ap[bl] = SheetUtils.ColumnIndexOf(bm);
			}
			JsonNodeBuilder aq = c.GetOutput();
			aq.SetTabular(true);
			ValueMap<string, int> @as = new ValueMap<string, int>();
			// Output positions are shifted by one because position 0 holds rowid.
			int au = 1;
			for (int bn = 0; bn < ao.Length; bn++) {
				string bo = ao[bn];
				@as.MI(bo, bn + au);
			}
			@as.MI("rowid", 0);
			aq.SetColumns(@as);

			int av = 0;
			int ba = al;
			try {
				bool bp = true;
				while (bp && aj.MoveNext()) {
					object[] bq = aj.GetCurrentRow();
					// bq[0] is the sheet row number; adding the token offset gives the row id that
					// is reported.
					ba = (int)bq[0] + al;
					if (am <= ba) {
						// The first reached row is dropped as the header when Header is on. After
						// that, skipTop rows are dropped. A row is counted toward skipTop or
						// emitted only when showemptyrows is on or HasCurrentData is false.
						if (l) {
							l = false;
						} else if (ab > 0) {
							if (t || !aj.HasCurrentData()) {
								ab--;
							}
						} else if (t || !aj.HasCurrentData()) {
							if (bp) {
								ObjectList br = new ObjectList(@as.h());
								br.D(@as.h());
								br.f(0, AttributeMatcher.Df(ba));

								// Stops at the shorter of the requested columns and the row's
								// cells after element 0.
								for (int bs = 0; bs < ao.Length && bs < bq.Length - 1; bs++) {
									object bt = bq[ap[bs]];
									// Null and listed null values are written as "" only in
									// readasempty mode and otherwise left unset. Empty strings are
									// left unset in readasnull mode and otherwise written as "".
									if (bt == null || AttributeMatcher.gc(k, bt + "")) {
										if (p) {
											br.f(bs + au, "");
										}
									} else if ("".Equals(bt)) {
										if (!m) {
											br.f(bs + au, "");
										}
									} else {
										br.f(bs + au, bt + "");
									}
								}

								aq.SetRow(br);
								c.PushRecord();

								av++;
								// Reading stops once ac rows have been emitted; -1 means there is
								// no limit.
								bp = ac == -1 || av < ac;
							}
						}
					}
				}
				// Pushed after the loop as a separate record, so callers receive the last row id
				// even when no rows matched.
				c.SetOutput("AggregateFilesToken", AttributeMatcher.Df(ba));

				c.PushRecord();

				aj.Reset();
			}
			catch (Exception bu) {
				throw new ConnectorException("FastGet", AttributeMatcher.GetMessage(bu));
			}
			}
			finally {
				if (copy != null) {
					// Removes the temporary copy made by WriteCopy, whether or not reading
					// succeeded.
					System.IO.File.Delete(copy);
				}
			}
		}
	}
}
