/*
 * Describes a worksheet's columns as one output record per column. The workbook is opened,
 * sometimes from a temporary recalculated copy that is always deleted at the end. The first rows
 * of the chosen sheet, up to a scan depth set by the type detection scheme, are read to derive
 * header names and type codes. Position 0 is always reported as the synthetic RowId key. Other
 * positions within the column bounds are reported with unique names taken from the headernames
 * input, the header row or the column letters.
 */
namespace SharePointConnector {
	using System;
	using EvdeFen.Sql;

	class FastGetHeaderReader : ExcelCommandBase2, ICommand {
		public string GetDescription() {
			return "";
		}

		public void Execute(ConnectionContext c) {
			IDataConnection d = (IDataConnection)c.GetObject("connection");
			bool e = AttributeMatcher.ToBoolean(d.GetConnectionProperty("EnableOleDbCompatibility"), false);
			string g = c.GetInput("MetadataFile");
			SheetProvider h = null;
			string copy = null;
			// Recognised schemes are rowscan, columnstyle and none, compared ignoring case; any
			// other value keeps the defaults below.
			string ab = GetOrDefault(c, "typedetectionscheme", "NONE");
			try {
			// The inner try wraps open failures as FastGetHeader errors, while the outer finally
			// deletes the copy whichever later step fails.
			try {
				// The columns of the workbook itself are read from its recalculated copy, as FastGetReader reads its rows, when
				// their types are scanned from the values or a buffered session holds changes; names and styles are the file's.
				if (g == c.GetInput("file") && ReadsCopy(c) && (AttributeMatcher.EqualsIgnoreCase(ab, "rowscan") || AttributeMatcher.EqualsIgnoreCase(ab, "columnstyle") || WorkbookSessions.IsCached(c.GetInput("handle")))) {
					copy = g = WriteCopy(c, g);
				}
				h = Host.OpenPath(d.GetConnectionProperty("_userconnection"), e, g);
			}
			catch (Exception @as) {
				throw new ConnectorException("FastGetHeader", AttributeMatcher.GetMessage(@as));
			}

			bool j = AttributeMatcher.ToBoolean(d.GetConnectionProperty("Header"), true);
			bool k = AttributeMatcher.ToBoolean(d.GetConnectionProperty("ignorecalcerror"), false);
			bool l = AttributeMatcher.ToBoolean(d.GetConnectionProperty("UseSimpleNames"), false);
			bool m = AttributeMatcher.ToBoolean(c.GetInput("includecustomnames"), true);

			string p = d.GetConnectionProperty("Dimension");
			// t is how many rows to read. It defaults to 1, which covers only the header; rowscan
			// with rowScandepth 5 and Header on reads 6.
			int t = 1;
			bool v = false;
			bool z = false;
			bool aa = false;
			int ac = AttributeMatcher.ParseInt(d.GetConnectionProperty("skipTop"), 0);
			if (AttributeMatcher.EqualsIgnoreCase(ab, "rowscan")) {
				v = true;
				t = AttributeMatcher.ParseInt(c.GetInput("rowScandepth"), 1);
				if (j) {
					t++;
				}
			} else if (AttributeMatcher.EqualsIgnoreCase(ab, "none")) {
				z = true;
			} else if (AttributeMatcher.EqualsIgnoreCase(ab, "columnstyle")) {
				v = true;
				aa = true;
				t = AttributeMatcher.ParseInt(c.GetInput("rowScandepth"), 1);
				if (j) {
					t++;
				}
			}

			// Throws before anything is read when the sheet input is missing.
			ExcelHelper.RequireSheet("sheet", c);
			string af = c.GetInput("sheet");
			int ak = -1;
			int al = -1;
			int am = -1;
			int ao = 0;

			bool ap = false;

			SheetReader2 aj;
			SheetReference aq;
			try {
				ReadOptions au = new ReadOptions();
				au.Skip = ac;
				au.Options.IncludeEmpty = false;
				au.Options.TrimValues = k;
				au.Options.ReadHeaders = aa;
				au.Filter = p;

				// When custom names are included, a non-null result of h.GetSharedString replaces
				// the sheet name before it is parsed and opened.
				if (m) {
					string av = h.GetSharedString(af);
					if (av != null) {
						af = av;
					}
				}

				// An explicit range in the sheet reference fixes the column bounds and first row;
				// otherwise the sheet's dimension supplies them below.
				aq = SheetReference.Parse(af);
				if (aq != null) {
					ak = aq.Bounds.StartColumn;
					al = aq.Bounds.EndColumn;
					am = aq.Bounds.StartRow;
				}

				aj = h.CreateReader(af, au);
				aj.SeekStart();

				SheetDimension an = aj.GetDimension();
				if (ak == -1 && al == -1 && an != null) {
					ak = an.minColumn;
					al = an.maxColumn;
					ao = an.rowIndex;
				}

				// When the dimension is not a multi-cell range, the bounds are recomputed from the
				// rows read and stored back with SetValue. In that case the scan depth comes from
				// the connection property, overriding the scheme's value.
				if (!SheetUtils.IsMultiCell(an)) {
					ap = true;
					t = AttributeMatcher.ParseInt(d.GetConnectionProperty("rowScandepth"), 1);
					if (j) {
						t++;
					}
				}
			}
			catch (Exception ba) {
				throw new ConnectorException("FastGetHeader", AttributeMatcher.GetMessage(ba));
			}

			try {
				int bb = 0;
				int bc = 0;
				ItemList<object[]> bf = new ItemList<object[]>();
				bool bj = true;
				while (aj.MoveNext()) {
					bj = false;
					object[] bp = aj.GetCurrentRow();
					if (bp == null) {
						continue;
					}
					// Element 0 of each row is its row index. Rows before the dimension's start
					// row or the reference's start row are skipped and not counted.
					int bq = (int)bp[bc];
					if (ao <= bq) {
						if (am == -1 || am <= bq) {
							if (bp != null) {
								bf.Add(bp);
							}

							bb++;
							if (bb >= t) {
								break;
							}
						}
					}
				}

				if (ap) {
					SheetDimension br = ComputeDimension(bf);
					h.SetValue(af, SheetUtils.FormatRange(br));

					if (aq == null) {
						ak = br.minColumn;
						al = br.maxColumn;
					}
				}

				// When no row was read at all, an all-null row spanning the columns plus RowId
				// stands in, so names and types still cover the range.
				if (bj && al != -1) {
					bf.Add(new object[al - ak + 2]);
				}

				// The names array is at least al - ak + 2 long, or the first row's length if that
				// is larger.
				string[] bk = GetHeaderNames(bf, j, al - ak + 2, l);
				int[] bl = GetColumnTypes(bf, aj.GetColumns(), j, v, z);
				string[] bm = new string[0];
				string bn = c.GetInput("headernames");
				if (!AttributeMatcher.IsNullOrEmpty(bn)) {
					bm = AttributeMatcher.Split(bn, ",");
				}

				// Only checked when the stored dimension was used; a recomputed one always fits.
				if (!ap && al != -1 && al >= bk.Length) {
					throw ExcelMessages.CreateException("ExcelException", "The selected range is out of the index.");
				}

				ValueMap<string, int> bo = new ValueMap<string, int>();
				for (int bs = 0; bs < bk.Length; bs++) {
					// 16 is the code GetValueTypeCode gives to any value it does not otherwise
					// recognise. It also replaces 0, meaning no value was seen.
					int bt = 16;
					if (bl != null && bs < bl.Length) {
						bt = bl[bs] == 0 ? 16 : bl[bs];
					}
					if (bs == 0) {
						c.SetOutput("IsKey", "true");
						c.SetOutput("IsReadOnly", "true");
						c.SetOutput("Description", "The auto generated primary key of the table");
						c.SetOutput("DataTypeName", TicksOffset.GetTypeName(bt));
						c.SetOutput("InternalColumnName", "RowId");
						c.SetOutput("ColumnName", "RowId");
						bo.MI(AttributeMatcher.DA("RowId"), 1);
					} else {
						// Positions outside ak..al are skipped without pushing a record.
						if (ak != -1 && ak > bs || al != -1 && al < bs) {
							continue;
						}
						string bu = SheetUtils.ToColumnLetters(bs);
						c.SetOutput("InternalColumnName", bu);
						c.SetOutput("IsKey", "false");
						c.SetOutput("IsReadOnly", "false");
						c.SetOutput("Description", "The column is auto generated and mapped to a column in the worksheet");
						c.SetOutput("DataTypeName", TicksOffset.GetTypeName(bt));

						string bv;
						// The headernames list is indexed by the same positions as the names
						// array. Its first entry therefore lines up with RowId and is never used.
						if (bs < bm.Length) {
							bv = bm[bs];
						} else {
							bv = AttributeMatcher.IsNullOrEmpty(bk[bs]) ? bu : bk[bs];
						}

						// Duplicates are detected on AttributeMatcher.DA of the name, and RowId is
						// registered first. A second "Name" becomes "Name1" and a third "Name2"; a
						// column named RowId becomes "RowId1".
						string by = AttributeMatcher.DA(bv);

						if (bo.ContainsKey(by)) {
							int ca = bo.D(by);
							bv += ca;
							bo.MI(by, ++ca);
						} else {
							bo.MI(by, 1);
						}

						c.SetOutput("ColumnName", bv);
					}
					c.PushRecord();
				}
			}
			catch (Exception cb) {
				throw new ConnectorException("FastGetHeader", AttributeMatcher.GetMessage(cb));
			}
			finally {
				if (aj != null) {
					try {
						// Returns the reader to its start for later use; errors here are dropped
						// so they cannot mask the result.
						aj.Reset();
					}
					catch (Exception) { }
				}
			}
			}
			finally {
				if (copy != null) {
					// Removes the temporary copy made by WriteCopy, even when reading failed.
					System.IO.File.Delete(copy);
				}
			}
		}

		/// <summary>
		/// Returns 0 for null, meaning no type evidence. Unlisted object types give 16.
		/// </summary>
		private int GetValueTypeCode(object c) {
			if (c == null) {
				return 0;
			}
			if (c is double) {
				return 8;
			}
			if (c is int) {
				return 11;
			}
			if (c is DateValue) {
				return 5;
			}
			if (c is TimeSpanValue) {
				return 17;
			}
			if (c is DateTimeValue2) {
				return 6;
			}
			if (c is bool) {
				return 3;
			}
			return 16;
		}

		/// <summary>
		/// Names come from the first row only when d is set; otherwise every entry stays null and
		/// the caller falls back to column letters. With g set, each trimmed name also goes through
		/// AttributeMatcher.DK. When there are no rows, a two-element array of nulls is returned.
		/// </summary>
		private string[] GetHeaderNames(ItemList<object[]> c, bool d, int e, bool g) {
			if (c.D() > 0) {
				object[] h = c.T(0);
				string[] j = new string[e > h.Length ? e : h.Length];
				if (d) {
					for (int k = 0; k < j.Length && k < h.Length; k++) {
						if (g) {
							string l = ExcelHelper.ToTrimmedString(h[k]);
							j[k] = AttributeMatcher.DK(l == null ? "" : l);
						} else {
							j[k] = ExcelHelper.ToTrimmedString(h[k]);
						}
					}
				}
				return j;
			} else {
				return new string[2];
			}
		}

		/// <summary>
		/// g selects type detection from the values. Otherwise the reader's column info gives each
		/// code via GetWidth, and the none scheme (h) forces 16 on every position after 0. With no
		/// column info, the result is the single code 11.
		/// </summary>
		private int[] GetColumnTypes(ItemList<object[]> c, ColumnInfo4[] d, bool e, bool g, bool h) {
			int[] j = null;
			if (g) {
				j = DetectColumnTypes(c, e);
			} else {
				if (d != null) {
					j = new int[d.Length];
					for (int k = 0; k < d.Length; k++) {
						if (h && k != 0) {
							j[k] = 16;
						} else {
							j[k] = d[k].GetWidth();
						}
					}
				} else {
					j = new int[] { 11 };
				}
			}
			return j;
		}

		/// <summary>
		/// The header row is skipped when d is set. The array is sized by the first scanned row,
		/// and cells beyond that length in later rows are ignored. A position whose codes disagree,
		/// such as 8 then 11, becomes 16. The result is null when no data rows were scanned.
		/// </summary>
		private int[] DetectColumnTypes(ItemList<object[]> c, bool d) {
			int[] e = null;
			int g = c.D();
			for (int h = d ? 1 : 0; h < g; h++) {
				object[] j = c.T(h);
				if (e == null) {
					e = new int[j.Length];
				}
				for (int k = 0; k < j.Length; k++) {
					if (k < e.Length) {
						int l = GetValueTypeCode(j[k]);
						if (l != 0) {
							if (e[k] == 0) {
								e[k] = l;
							} else if (e[k] != l) {
								e[k] = 16;
							}
						}
					}
				}
			}
			return e;
		}

		/// <summary>
		/// d[1] ends as the largest position that holds a value. d[2] counts from 1 the leading
		/// rows read before any value is seen, because e is never reset to true.
		/// </summary>
		private SheetDimension ComputeDimension(ItemList<object[]> c) {
			int[] d = new int[] { 1, 1, 1, 1 };
			bool e = true;
			for (int g = 0; g < c.D(); g++) {
				object[] h = c.T(g);
				for (int j = 0; j < h.Length; j++) {
					if (h[j] != null) {
						d[0] = d[0] <= j + 1 ? d[0] : j + 1;
						d[1] = d[1] >= j ? d[1] : j;
						e = false;
					}
				}
				if (e) {
					d[2]++;
				}
			}
			d[3] = 0;
			return new SheetDimension(d[0], d[1], d[2], d[3]);
		}
	}
}
