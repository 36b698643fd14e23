/*
 * Lists a workbook's sheets, table references and, optionally, defined names as output records
 * read through a SheetReader3 opened on the MetadataFile input. The reader is closed even when
 * listing fails.
 */
namespace SharePointConnector {
	using System;
	using System.Collections.Generic;
	using EvdeFen.Sql;

	class SheetListReader : ExcelCommandBase2, ICommand {
		private ConnectionContext context;
		internal static int[] sheetIndices;
		private object syncRoot = new object();

		public string GetDescription() {
			return "";
		}

		/// <summary>
		/// Every sheet is emitted, then the table references once, then the defined names when
		/// includecustomnames is on. Every entry is reported as TABLE.
		/// </summary>
		public void Execute(ConnectionContext c) {
			context = c;
			SheetReader3 d = null;
			try {
				ExcelHelper.RequireSheet("MetadataFile", context);
				bool e = AttributeMatcher.ToBoolean(context.GetInput("includecustomnames"), false);
				// The includecustomnames input, default off, is passed to the reader and also
				// controls whether defined names are emitted.
				d = new SheetReader3(context.GetInput("MetadataFile"), true, e);
				SheetInfo[] g = d.GetSheetInfos();
				for (int h = 0; h < g.Length; h++) {
					context.SetOutput("sheet", g[h].SheetName);
					context.SetOutput("ishidden", AttributeMatcher.Dy(g[h].IsHidden));
					context.SetOutput("TableType", "TABLE");
					context.PushRecord();
				}
				ValueMap<string,string> k = d.GetTableRefs();
				IDataValueProvider l = k.f();
				while (l.HasValue()) {
					string m = (string)l.GetValue();
					context.SetOutput("sheet", m);
					// The value field carries the text the table map holds for that name.
					context.SetOutput("value", k.D(m));
					context.SetOutput("TableType", "TABLE");
					context.PushRecord();
				}
				if (e) {
					ValueMap<string, string> p = d.GetDefinedNames();
					IDataValueProvider v = p.f();
					while (v.HasValue()) {
						string z = (string)v.GetValue();
						context.SetOutput("sheet", z);
						context.SetOutput("value", p.D(z));
						context.SetOutput("TableType", "TABLE");
						context.PushRecord();
					}
				}
			} catch (Exception aa) {
				// Any failure, including a missing MetadataFile, is rethrown with this fixed
				// message and the original exception as its cause.
				throw new ConnectorException("FastListSheets", "List sheets is failed", aa);
			} finally {
				if (d != null) {
					// Runs on both success and failure, so the workbook is not left open.
					d.CloseAll();
				}
			}
		}
	}
}
