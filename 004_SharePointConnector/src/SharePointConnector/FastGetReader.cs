namespace SharePointConnector {
	using System;
	using EvdeFen.Sql;

	class FastGetReader : ExcelCommandBase2, ICommand {
		public string GetDescription() {
			// Streams the sheet's rows. Column 0 is always the row id, and each internal column
			// fills the next slot.
			return "";
		}

		public void Execute(ActionContext c) {
			IDataConnection d = (IDataConnection)c.zR("connection");
			bool e = StringUtil.gS(d.GetConnectionProperty("EnableOleDbCompatibility"), false);
			string g = c.cd("file", StringUtil.go(c.zH("CurrentFileIndex"), 0));
			SheetProvider h = null;
			try {
				h = Host.D(d.GetConnectionProperty("_userconnection"), e, g);
			}
			catch (Exception bb) {
				throw new ConnectorException("FastGet", StringUtil.fy(bb));
			}

			ExcelHelper.RequireSheet("sheet", c);
			string j = c.zH("sheet");
			string[] k = StringUtil.DA(c.zH("nullvalues"), ',');
			bool l = StringUtil.gS(d.GetConnectionProperty("Header"), true);
			bool m = StringUtil.gh(d.GetConnectionProperty("emptyvaluemode"), "readasnull");
			bool p = StringUtil.gh(d.GetConnectionProperty("nullvaluemode"), "readasempty");
			bool t = StringUtil.gS(d.GetConnectionProperty("showemptyrows"), false);
			bool v = StringUtil.gS(d.GetConnectionProperty("ignorecalcerror"), false);
			bool z = StringUtil.gS(c.zH("includecustomnames"), true);
			string aa = StringUtil.gB(d.GetConnectionProperty("Dimension"), h.GetValue(j));

			int ab = StringUtil.go(d.GetConnectionProperty("skipTop"), 0);

			int ac = -1;
			SqlParser af = (SqlParser)c.zR("query");
			// LIMIT is applied only when there is no WHERE clause, since any filtering is done
			// after these rows are produced.
			if (af.GetSelect().GetCriteria() == null) {
				ac = af.GetSelect().GetLimit();
			}
			if (af.GetSelect().GetOffset() != -1) {
				// OFFSET is added to skipTop, and the combined count is used up on rows that pass
				// the empty-row check.
				ab += af.GetSelect().GetOffset();
			}

			string ak = (string)c.zR("queryid");
			SheetReader2 aj;
			try {
				if (z) {
					// A custom name is turned into the reference it stands for.
					string bf = h.GetSharedString(j);
					if (bf != null) {
						j = bf;
					}
				}

				ReadFlags bc = new ReadFlags();
				bc.TrimValues = v;
				aj = h.GetOrCreateReader(ak, j, -1, 0, aa, bc);
			}
			catch (Exception bj) {
				throw new ConnectorException("FastGet", StringUtil.fy(bj));
			}

			try {
				aj.SeekStart();
			}
			catch (Exception bk) {
				throw new ConnectorException("FastGet", StringUtil.fy(bk));
			}

			int al = 0;
			if (StringUtil.gS(d.GetConnectionProperty("AggregateFiles"), false)) {
				// When files are aggregated, row ids carry on from the previous file's last id.
				al = StringUtil.go(c.zH("AggregateFilesToken"), 0);
			}

			int am = 0;

			SheetDimension an = aj.GetDimension();
			if (an != null) {
				am = an.rowIndex;
			}


			string[] ao = StringUtil.NZ(c.zH("internalcolumns"), ";");
			int[] ap = new int[ao.Length];
			for (int bl = 0; bl < ap.Length; bl++) {
				string bm = ao[bl];

				ap[bl] = SheetUtils.ColumnIndexOf(bm);
			}
			ConnectionSettings aq = c.Ru();
			aq.jlO(true);
			HeaderCollection @as = new HeaderCollection();
			int au = 1;
			for (int bn = 0; bn < ao.Length; bn++) {
				string bo = ao[bn];
				@as.J(bo, bn + au);
			}
			@as.J("rowid", 0);
			aq.jlA(@as);

			int av = 0;
			int ba = al;
			try {
				bool bp = true;
				while (bp && aj.MoveNext()) {
					object[] bq = aj.GetCurrentRow();
					ba = (int)bq[0] + al;
					if (am <= ba) {
						if (l) {
							// The first row at or after the dimension start is the header and is
							// dropped.
							l = false;
						} else if (ab > 0) {
							if (t || !aj.HasCurrentData()) {
								ab--;
							}
						} else if (t || !aj.HasCurrentData()) {
							if (bp) {
								ObjectList br = new ObjectList(@as.D());
								br.D(@as.D());
								br.f(0, StringUtil.Df(ba));

								for (int bs = 0; bs < ao.Length && bs < bq.Length - 1; bs++) {
									object bt = bq[ap[bs]];
									if (bt == null || StringUtil.gc(k, bt + "")) {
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

								aq.jlN(br);
								c.RF();

								av++;
								bp = ac == -1 || av < ac;
							}
						}
					}
				}
				// The last row id is stored so the next aggregated file can continue from it.
				c.cO("AggregateFilesToken", StringUtil.Df(ba));

				c.RF();

				aj.Reset();
			}
			catch (Exception bu) {
				throw new ConnectorException("FastGet", StringUtil.fy(bu));
			}
		}
	}
}
