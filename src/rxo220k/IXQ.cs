/*
 * Shared base for the worksheet operations. A subclass stores the request in ExecuteSubmitData and
 * then calls Initialize, which takes the connection and parsed query from that request. Initialize
 * resolves the workbook, either from an ExcelFile property or from a URI that is read in place or
 * downloaded to a temporary .xlsx. It then copies connection properties, the sheet name, a
 * per-sheet header layout and any criteria, ORDER BY and limit into the schedule data that the
 * subclass later submits. With BufferChanges on, Initialize also opens the workbook and caches the
 * returned handle on the connection, so later operations reuse it. IsExistsTable tests a sheet
 * name against the connection's tables, and PreClose closes a Stream given as ExcelFile together
 * with its entry in a static stream table guarded by a lock.
 */
using EvdeFen.Sql;
using System;
namespace rxo220k
{
	/// <summary>
    /// 操作の共通基底クラス
    /// </summary>
    internal class IXQ
    {
        /// <summary>
        /// 行IDの列名
        /// </summary>
        public static string ROW_ID_COLUMNNAME = "RowId";

        /// <summary>
        /// デフォルトプロパティキー名
        /// </summary>
        private const string DEFAULT_PROPERTY_KEY_NAME = "default_property_key_name";

        /// <summary>
        /// 実行サブミットデータ
        /// </summary>
        protected internal IDn ExecuteSubmitData;

        /// <summary>
        /// 接続オブジェクト
        /// </summary>
        protected internal WEK Connection;

        /// <summary>
        /// 表現オブジェクト
        /// </summary>
        protected internal Wff ExpressionHelper;

        /// <summary>
        /// クエリの処理部分
        /// </summary>
        protected internal EvdeFen.Sql.SqlParser Query;

        /// <summary>
        /// Excelの開くファイル情報
        /// </summary>
        private static readonly Jlz openedStreams = new Jlz();

        /// <summary>
        /// Excelの開くファイルのロック用オブジェクト
        /// </summary>
        private static readonly object streamLock = new object();

        /// <summary>
        /// クエリ実行オブジェクト
        /// </summary>
        protected internal IXn QueryExecuter;

        public IXQ()
        {
        }

        /// <summary>
        /// Table as the exists
        /// </summary>
        /// <param name="con">Connection object</param>
        /// <param name="TableName">Judging table name</param>
        /// <returns>Result of judgment</returns>
        public static bool IsExistsTable(WEK con, string TableName)
        {
            try
            {
                // All tables are requested with null filters, and each name is compared with
                // WnC.Ep; the first match returns true.
                EvdeFen.Sql.TableInfo[] tables = con.GetTables(null, null, null);

                if (tables != null)
                {
                    for (int i = 0; i < tables.Length; i++)
                    {
                        if (WnC.Ep(tables[i].GetTableName(), TableName))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure while listing tables becomes an IDH "TableExistException" carrying
                // the cause, so an error is never reported as false.
                throw new IDH("TableExistException", "", e);
            }
            // A null table array also ends here as false.
            return false;
        }

        /// <summary>
        /// initialization
        /// </summary>
        /// <param name="p_SubmitData">SubmitData object</param>
        protected internal void Initialize(IDt p_SubmitData)
        {
            this.ExpressionHelper = new Wff();

            // Initialize depends on ExecuteSubmitData already being set, because the connection
            // and the query are read from its "connection" and "query" entries. IXH, IXf, IXm and
            // IXP all assign it first.
            this.Connection = (WEK)ExecuteSubmitData.nj("connection");
            this.Query = (EvdeFen.Sql.SqlParser)ExecuteSubmitData.nj("query");
            this.QueryExecuter = new IXn(Connection, Query);

            // The ExcelFile property is tried first. The URI branch is reached only when the
            // WnC.mU test on excelFile holds, and the same test is then applied to the result of
            // IUI.c.
            string excelFile = Connection.GetConnectionProperty("ExcelFile");
            if (!WnC.mU(excelFile))
            {
                this.Connection.p(WPR.e, "ReadingLocalFile");
                p_SubmitData.CR("file", excelFile);
            }
            else if (!WnC.mU(IUI.c(Connection, p_SubmitData)))
            {
                string uri = IUI.c(Connection, p_SubmitData);
                // JKa.y classifies the URI. JJv.None throws as unsupported, LocalFile is read in
                // place, and every other kind is fetched through DownloadFile.
                JJv type = JKa.y(uri, Connection);
                if (type != JJv.None)
                {
                    // Validating whether the uri is valid or not.
                    string ext = WnC.x(uri);
                    // The extension comes from WnC.x and is checked with WnC.Ex against IyS.dtj,
                    // so a URI that fails this check throws before anything is downloaded.
                    if (!WnC.Ex(IyS.dtj, WnC.mt(ext)))
                    {
                        throw Iym.l("ExecuteOperationException", "You must specify an Excel file: Set the URI property to an .xlsx file or .xlsm file.");
                    }

                    // The original URI is kept in the schedule data alongside the resolved "file"
                    // path.
                    p_SubmitData.CR("URI", uri);

                    // For remote kinds, "file" ends up holding the temporary local path returned
                    // by DownloadFile.
                    if (type != JJv.LocalFile)
                    {
                        excelFile = this.DownloadFile(p_SubmitData);
                    }
                    else
                    {
                        if (uri.Contains("://"))
                        {
                            excelFile = JIt.K(uri, 7);
                        }
                        this.Connection.p(WPR.e, "ReadingLocalFile");
                    }
                    p_SubmitData.CR("file", excelFile);
                }
                else
                {
                    throw Iym.l("ExecuteOperationException", WnC.Wy("The value \"{0}\" is not supported in the URI.", new string[] { uri }));
                }
            }

            // Reached with an empty path when neither ExcelFile nor a usable URI produced one.
            if (WnC.mU(excelFile))
            {
                throw Iym.l("ExecuteOperationException", "You must specify an Excel file: Set the URI property to an .xlsx file or .xlsm file.");
            }

            string AllowFormula = Connection.GetConnectionProperty("AllowFormula");
            if (!WnC.mU(AllowFormula))
            {
                p_SubmitData.CR("AllowFormula", AllowFormula);
            }
            string HasCrossSheetReferences = Connection.GetConnectionProperty("HasCrossSheetReferences");
            if (!WnC.mU(HasCrossSheetReferences))
            {
                p_SubmitData.CR("HasCrossSheetReferences", HasCrossSheetReferences);
            }
            
            string LogFile = Connection.GetConnectionProperty("LogFile");
            if (!WnC.mU(LogFile))
            {
                p_SubmitData.CR("LogFile", LogFile);
            }
            // ReadOnly is forwarded only when the WnC.Ef test passes, with false given as its
            // second argument.
            if (WnC.Ef(Connection.GetConnectionProperty("ReadOnly"), false))
            {
                p_SubmitData.CR("ReadOnly", "true");
            }
            // BufferChanges, read with true as its fallback argument, decides two things: the
            // "CloseFile" value here and, at the end of Initialize, whether the workbook is opened
            // once and its handle cached. A CloseFile of "true" is what makes IXm request a reopen
            // after each modification.
            bool BufferChanges = WnC.Ef(Connection.GetConnectionProperty("BufferChanges"), true);
            if (BufferChanges)
            {
                p_SubmitData.CR("CloseFile", "false");
            }
            else
            {
                p_SubmitData.CR("CloseFile", "true");
            }
            string userConnection = Connection.GetConnectionProperty("_userconnection");
            if (!WnC.mU(userConnection))
            {
                p_SubmitData.CR("ConnectionId", userConnection);
            }
            string PageSize = Connection.GetConnectionProperty("PageSize");
            if (!WnC.mU(PageSize))
            {
                p_SubmitData.CR("Count", PageSize);
            }
            string TempDb = Connection.GetConnectionProperty("TempDb");
            if (!WnC.mU(TempDb))
            {
                p_SubmitData.CR("TempDb", TempDb);
            }
            string emptyMode = Connection.GetConnectionProperty("EmptyValueReadMode");
            if (!WnC.mU(emptyMode))
            {
                p_SubmitData.CR("EmptyValueReadMode", emptyMode);
            }
            string nullMode = Connection.GetConnectionProperty("NullValueReadMode");
            if (!WnC.mU(nullMode))
            {
                p_SubmitData.CR("NullValueReadMode", nullMode);
            }

            bool showEmptyRows = WnC.Ef(Connection.GetConnectionProperty("ShowEmptyRows"), false);
            if (showEmptyRows)
            {
                p_SubmitData.CR("showemptyrows", "true");
            }
            // includecustomnames is always written, as "true" or "false", with true given to
            // WnC.Ef as the fallback.
            bool includecust = WnC.Ef(Connection.GetConnectionProperty("includecustomnames"), true);
            if (includecust)
            {
                p_SubmitData.CR("includecustomnames", "true");
            }
            else
            {
                p_SubmitData.CR("includecustomnames", "false");
            }
            string nullValue = Connection.GetConnectionProperty("NullValues");
            if (!WnC.mU(nullValue))
            {
                p_SubmitData.CR("nullvalues", nullValue);
            }

            // Each DefineTables entry maps a lowercased alias to a value. The aliases and values
            // are also sent as two parallel indexed lists, "DefineTableName" and
            // "DefineTableValue".
            string defineTables = Connection.GetConnectionProperty("DefineTables");
            JIR<string, string> defineTableMap = new JIR<string, string>();
            if (!WnC.mU(defineTables))
            {
                string[] defineTablesArray = WnC.B(defineTables, true, ",", true);
                for (int i = 0; i < defineTablesArray.Length; i++)
                {
                    string[] kv = WnC.B(defineTablesArray[i], false, "=", true);
                    // Entries without exactly two parts, or with an empty side, are skipped. The
                    // index passed to Xs is still the entry's position in defineTablesArray, not a
                    // count of accepted entries.
                    if (kv.Length == 2)
                    {
                        if (!WnC.mU(kv[0]) && !WnC.mU(kv[1]))
                        {
                            // The value is passed through WnC.iQ with "!" and "#" before it is
                            // stored.
                            kv[1] = WnC.iQ(kv[1], "!", "#");
                            string dtableName = kv[0].ToLower();
                            defineTableMap.hn(dtableName, kv[1]);
                            p_SubmitData.Xs("DefineTableName", dtableName, i);
                            p_SubmitData.Xs("DefineTableValue", kv[1], i);
                        }
                    }
                }
            }

            // The target sheet comes from the request's "Table" entry, falling back to
            // "TableName".
            string table = ExecuteSubmitData.nO("Table");
            if (WnC.mU(table))
            {
                table = ExecuteSubmitData.nO("TableName");
            }

            if (!WnC.mU(table))
            {
                string tableName = table.ToLower();
                // Lookup uses the lowercased name. For example, if the map holds "sales", a Table
                // of "Sales" is sent as "sheet" with the mapped value instead.
                if (defineTableMap.ContainsKey(tableName))
                {
                    table = defineTableMap.q(tableName);
                }
                p_SubmitData.CR("sheet", table);
            }

            string EnhancedSQL = Connection.GetConnectionProperty("SupportEnhancedSQL");
            if (!WnC.mU(EnhancedSQL))
            {
                p_SubmitData.CR("SupportEnhancedSQL", EnhancedSQL);
            }

            // Setting the type judging method.
            string TypeDetectionScheme = Connection.GetConnectionProperty("TypeDetectionScheme");
            // The depth read here is used only by the rowscan and columnstyle schemes.
            // columnformat sends -1, an empty or "none" scheme sends 0, and any other name throws.
            // Scheme names are lowercased before comparison, so "RowScan" matches.
            int RowScanDepth = WnC.EC(Connection.GetConnectionProperty("RowScanDepth"), 0);
            if (!WnC.mU(TypeDetectionScheme) && !TypeDetectionScheme.ToLower().Equals("none"))
            {
                if (TypeDetectionScheme.ToLower().Equals("rowscan"))
                {
                    p_SubmitData.CR("RowScanDepth", RowScanDepth + "");
                }
                else if (TypeDetectionScheme.ToLower().Equals("columnformat"))
                {
                    p_SubmitData.CR("RowScanDepth", "-1");
                }
                else if (TypeDetectionScheme.ToLower().Equals("columnstyle"))
                {
                    p_SubmitData.CR("RowScanDepth", RowScanDepth + "");
                }
                else
                {
                    throw new IDH("Excel Exception", "Unknown TypeDetectionScheme [" + TypeDetectionScheme + "]");
                }
            }
            else
            {
                p_SubmitData.CR("RowScanDepth", "0");
            }

            string emptyTextMode = Connection.GetConnectionProperty("EmptyTextMode");
            if (!WnC.mU(emptyTextMode))
            {
                p_SubmitData.CR("EmptyTextMode", emptyTextMode);
            }

            // Setting
            string Recalculate = Connection.GetConnectionProperty("Recalculate");
            // Recalculate defaults to "true" and IgnoreCalcError to "false" when unset, whereas
            // most properties here are simply omitted when empty.
            if (!WnC.mU(Recalculate))
            {
                p_SubmitData.CR("Recalculate", Recalculate);
            }
            else
            {
                // Defaults case
                p_SubmitData.CR("Recalculate", "true");
            }

            // Setting
            string IgnoreCalcError = Connection.GetConnectionProperty("IgnoreCalcError");
            if (!WnC.mU(IgnoreCalcError))
            {
                p_SubmitData.CR("IgnoreCalcError", IgnoreCalcError);
            }
            else
            {
                // Defaults case
                p_SubmitData.CR("IgnoreCalcError", "false");
            }

            string FormulaExtension = Connection.GetConnectionProperty("FormulaExtension");
            if (!WnC.mU(FormulaExtension))
            {
                p_SubmitData.CR("FormulaExtension", FormulaExtension);
            }

            // The scheme name is also forwarded as given, in addition to the depth derived from it
            // above.
            string Type = Connection.GetConnectionProperty("TypeDetectionScheme");
            if (!WnC.mU(Type))
            {
                p_SubmitData.CR("TypeDetectionScheme", Type);
            }
            // This runs after the scheme block and only fires when RowScanDepth is set, so an
            // empty value never replaces a depth already computed.
            string RowScan = Connection.GetConnectionProperty("RowScanDepth");
            if (!WnC.mU(RowScan))
            {
                p_SubmitData.CR("RowScanDepth", RowScan);
            }

            // setting header row
            string header = Connection.GetConnectionProperty("Header");
            // Header defaults to "false" and Orientation to "vertical". Each is then parsed into a
            // per-sheet map, where an item without a sheet name becomes the default entry.
            if (WnC.mU(header))
            {
                header = "false";
            }
            string orientation = Connection.GetConnectionProperty("Orientation");
            if (WnC.mU(orientation))
            {
                orientation = "vertical";
            }

            JIR<string, string> headerMap = parse(header);
            JIR<string, string> orientMap = parse(orientation);

            // The sheet list is the header map's keys, each passed through WnC.mt, followed by any
            // orientation keys not already present. A sheet named in either setting therefore gets
            // exactly one entry.
            JIa<string> list = new JIa<string>();
            JlP it = headerMap.x();
            while (it.PmQ())
            {
                string key = (string)it.PmP();
                list.Add(WnC.mt(key));
            }

            it = orientMap.x();
            while (it.PmQ())
            {
                string key = (string)it.PmP();
                if (!list.Contains(WnC.mt(key)))
                {
                    list.Add(WnC.mt(key));
                }
            }

            // headerlocation holds one segment per listed sheet: the WnC.mF form of the name, "=",
            // the lookup result and "&", each appended through zj.
            JWR temp = new JWR();
            for (int i = 0; i < list.XD(); i++)
            {
                string sheetname = list.XG(i);
                string g = lookup(sheetname, headerMap, orientMap);
                temp.zj(WnC.mF(sheetname)).zj("=");
                temp.zj(g);
                temp.zj("&");
            }

            p_SubmitData.CR("headerlocation", temp.ToString());

            // Criteria, ORDER BY and limit come only from a parsed statement; without one, none of
            // these keys is written.
            if (Query != null && Query.GetStatement() != null)
            {
                string d = ExpressionHelper.i(Query.GetStatement());
                EvdeFen.Sql.SqlTable t = Query.GetStatement().GetTable();
                string tableCatalog = t.GetCatalog();
                string tableSchema = t.GetSchema();
                // Any exception while building the column map or the criteria is caught and
                // dropped, so the request proceeds without "criteria".
                try
                {
                    WmB colMap = new WmB(Wfy.a(Connection, tableCatalog, tableSchema, d));

                    string criteria = ExpressionHelper.o(Query.GetStatement(), colMap, true);

                    if (!WnC.mU(criteria))
                    {
                        p_SubmitData.CR("criteria", criteria);
                    }
                }
                catch (Exception)
                {
                }

                string d2 = ExpressionHelper.o(Query.GetStatement(), true);

                if (!WnC.mU(d2))
                {
                    p_SubmitData.CR("OrderBy", d2);
                }

                string limit = ExpressionHelper.u(Query.GetStatement());
                if (!WnC.mU(limit))
                {
                    p_SubmitData.CR("limit", limit);
                }
            }

            // With buffering on, the first operation on a connection submits ISG with an IXB
            // receiver, which copies the response's "handle" entry. The handle is then stored as
            // the connection property "_excelFileHandle". Later operations on the same connection
            // skip the open and send that cached handle.
            if (BufferChanges)
            {
                string cacheIDExcel = Connection.GetConnectionProperty("_excelFileHandle");
                if (WnC.mU(cacheIDExcel))
                {
                    IXB c0 = new IXB();
                    ((aHU)ExecuteSubmitData).XI(new ISG(), p_SubmitData, c0);

                    // An empty handle after the submit is treated as a failed open.
                    if (WnC.mU(c0.Handle))
                    {
                        throw Iym.l("ExcelException", "The open operation failed.");
                    }
                    string handle = c0.Handle;
                    p_SubmitData.CR("handle", handle);


                    // A failure to store the handle on the connection is also reported as a failed
                    // open, with the cause attached.
                    try
                    {
                        Connection.SetConnectionProperty("_excelFileHandle", c0.Handle);
                    }
                    catch (Exception e)
                    {
                        throw Iym.l("ExcelException", "The open operation failed.", e);
                    }
                }
                else
                {
                    p_SubmitData.CR("handle", cacheIDExcel);
                }
            }
        }

        /// <summary>
        /// close predecessors operation of
        /// </summary>
        protected internal void PreClose()
        {
            // Only an ExcelFile value that is a Stream is handled here; any other value leaves
            // nothing for PreClose to do.
            Object uriObj = this.Connection.i("ExcelFile");
            if (uriObj is System.IO.Stream)
            {
                // The key is the stream's hash code as text.
                string key = uriObj.GetHashCode() + "";

                // The lock serialises the lookup, close and removal in the shared table across
                // instances. Close failures are ignored, so the entry is still removed and the
                // connection's own stream is still closed.
                lock (streamLock)
                {
                    if (openedStreams.ContainsKey(key))
                    {
                        System.IO.Stream instream = (System.IO.Stream)openedStreams.J(key);
                        try
                        {
                            instream.Close();
                        }
                        catch (Exception) { }
                        openedStreams.Remove(key);
                    }
                    try
                    {
                        ((System.IO.Stream)uriObj).Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// default_property_key_name -> A, vertical -> B, horizontal -> C, A=D, A=horizontal, B=E, C=Fをlookupする
        /// </summary>
        /// <param name="sheetname">sheetname</param>
        /// <param name="header">header</param>
        /// <param name="orient">orient</param>
        /// <returns>lookup result</returns>
        private string lookup(string sheetname, JIR<string, string> header, JIR<string, string> orient)
        {
            // Each property is taken from the sheet's own entry, otherwise from the default entry,
            // otherwise "". For example, with header {default: "true"} and orient {"Sheet2":
            // "horizontal"}, Sheet2 takes property1 "true" from the default and property2
            // "horizontal" from its own entry.
            string property1 = null;
            if (header.ContainsKey(sheetname))
            {
                property1 = header.q(sheetname);
            }
            else if (header.ContainsKey(DEFAULT_PROPERTY_KEY_NAME))
            {
                property1 = header.q(DEFAULT_PROPERTY_KEY_NAME);
            }
            else
            {
                property1 = "";
            }

            string property2 = null;
            if (orient.ContainsKey(sheetname))
            {
                property2 = orient.q(sheetname);
            }
            else if (orient.ContainsKey(DEFAULT_PROPERTY_KEY_NAME))
            {
                property2 = orient.q(DEFAULT_PROPERTY_KEY_NAME);
            }
            else
            {
                property2 = "";
            }

            string returnvalue = null;

            // When WnC.Ef(property1, true) holds, the result is "Top" if the orientation is empty
            // or matches "vertical", and "Left" otherwise. When it does not hold, the same
            // orientation test picks "None" or "NoneVertical".
            if (WnC.Ef(property1, true))
            {
                if (WnC.mU(property2) || WnC.Ep(property2, "vertical"))
                {
                    returnvalue = "Top";
                }
                else
                {
                    returnvalue = "Left";
                }
            }
            else
            {
                if (WnC.mU(property2) || WnC.Ep(property2, "vertical"))
                {
                    returnvalue = "None";
                }
                else
                {
                    returnvalue = "NoneVertical";
                }
            }

            return returnvalue;
        }

        /// <summary>
        /// Splits the passed "A = b" strings and stores the key and value of each in the map
        /// </summary>
        /// <param name="value">"A = b" or "A = b, C = d " ... 'C = D' character string</param>
        /// <returns>"A -> B" and "C -> D" based structure map</returns>
        private JIR<string, string> parse(string value)
        {
            // Empty input gives an empty map, as does a null result from WnC.g.
            JIR<string, string> map = new JIR<string, string>();
            if (WnC.mU(value))
            {
                return map;
            }

            // Split the value to key=value form with ',' separator.
            string[] temp = WnC.g(value, true, ',', true, true);

            if (temp == null)
            {
                return map;
            }

            for (int i = 0; i < temp.Length; i++)
            {
                // Split the value to key and value with '=' separator.
                string[] temp2 = WnC.g(temp[i], true, '=', true, true);
                // Store key and value to map.
                if (temp2 != null)
                {
                    // An item that WnC.g returns as one part is stored under
                    // DEFAULT_PROPERTY_KEY_NAME. Two parts go under WnC.mt of the first part, and
                    // items of any other length are dropped.
                    if (temp2.Length == 1)
                    {
                        map.hn(DEFAULT_PROPERTY_KEY_NAME, temp2[0]);
                    }
                    else if (temp2.Length == 2)
                    {
                        map.hn(WnC.mt(temp2[0]), temp2[1]);
                    }
                }
            }
            return map;
        }

        /// <summary>
        /// Downloads a cloud file to a local file and returns the path of the local file
        /// </summary>
        /// <param name="data">Submit data</param>
        /// <returns>File path</returns>
        private string DownloadFile(IDt data)
        {
            // When a TemporaryExcelFile entry is already present, its path is returned without
            // downloading again.
            string download = (string)IPB.l(this.ExecuteSubmitData, "TemporaryExcelFile");
            if (WnC.mU(download))
            {
                IDt temp = this.ExecuteSubmitData.nL();
                WnC.LX(data, temp, false);
                Wfy.p(temp, Connection);
                IUI.J(ExecuteSubmitData, temp, Connection);
                JKI jro = new JKI(this.ExecuteSubmitData, temp);


                // The local file name always ends in ".xlsx", whatever extension the URI had.
                download = WnC.p(WnC.N(), WnC.V() + ".xlsx");
                aUP fos = null;

                JJQ hw = null;
                try
                {
                    // Any exception while creating the output file or running the transfer is
                    // rethrown as ExecuteOperationException, using WnC.vp's text for the cause.
                    fos = new aUo(download, false);
                    jro.zz(fos);
                    hw = JKl.N().N(jro);
                    hw.zW(new JJz(jro.M(), jro.N()));
                }
                catch (Exception e)
                {
                    throw Iym.l("ExecuteOperationException", "Downloading the excel file failed. Error: {0}", WnC.vp(e));
                }
                finally
                {
                    // The finally block calls UL on fos, ignoring its errors, and then on hw, but
                    // only for whichever of them was created. An exception from hw.UL is not
                    // caught here.
                    if (fos != null)
                    {
                        try
                        {
                            fos.UL();
                        }
                        catch (Exception)
                        {
                        }
                    }
                    if (hw != null)
                    {
                        hw.UL();
                    }
                }

                // The path is recorded only after a successful transfer, because a failure has
                // already thrown.
                IPB.c(ExecuteSubmitData, "TemporaryExcelFile", download);
            }

            return download;
        }
    }
}
