/*
 * Reads spreadsheet package data and builds rows cell by cell. Constructors open a PackageSession
 * from a path or stream. Initialize then loads and completes the workbook, per-sheet table
 * readers, workbook relations, shared strings and styles, reusing any passed in a PartContext.
 * OpenSheet resolves a sheet name to its part and creates a SheetReader with this object as its
 * IPageLayout. The row calls must come in order: SetTop starts a row, SetCell stores values, and
 * SetLeft finishes the row and passes it to the IGridSink. Style categories are cached per style
 * index and dates follow the workbook's 1904 setting.
 */
using System;
using System.Globalization;

namespace SharePointConnector {
    /**
     * Excelデータ読み込み処理（XLSX)
     */
    internal sealed class SheetReader3 : IPageLayout {
        /*嵌套类*/
        private static class DateConverter {
            /*方法*/public static DateTime ToDateTime(double serial, bool date1904) {
                // Serials above this limit return the maximum value instead of being converted.
                if (serial > 2.95846599E+06) return DateTime.MaxValue;
                // The 1904 date system counts from a later day, so 1462 days are added to line up
                // with the 1900 system.
                if (date1904) serial += 1462.0;
                // Below 60 one day is added, because 1900-based serials count a nonexistent
                // February 29, 1900. For example, serial 59 becomes 60 and converts to 1900-02-28.
                if (serial < 60.0) serial += 1.0;
                return DateConverter.ToDateTimeRaw(serial);
            }
            
            /*方法*/public static TimeSpan ToTimeSpan(double serial, bool date1904) {
                if (serial > 2.95846599E+06) return TimeSpan.MaxValue;
                if (date1904) serial += 1462.0;
                if (serial < 60.0) serial += 1.0;
                return DateConverter.ToTimeSpanRaw(serial);
            }
            
            /*方法*/public static DateTime ToDateTimeRaw(double serial) {
                // This follows the same arithmetic as DateTime.FromOADate. 693593 days is the tick
                // offset of 1899-12-30, the OLE Automation date epoch. For example, serial 2.5
                // gives 216,000,000 ms and converts to 1900-01-01 12:00.
                int millisPerDay = 86400000;
                long ticksPerMillisecond = 10000L;
                long oaBaseTicks = 693593L * 864000000000L;
                // Rounds to the nearest millisecond, away from zero for negative serials.
                long num = (long)(serial * millisPerDay + ((serial >= 0.0) ? 0.5 : (-0.5)));
                // For negative serials the fraction counts forward within the day. For example,
                // -1.5 becomes -129,600,000 ms, then -43,200,000 ms, which is 1899-12-29 12:00.
                if (num < 0L) num -= num % millisPerDay * 2L;
                num += oaBaseTicks / ticksPerMillisecond;
                num *= ticksPerMillisecond;
                return new DateTime(num);
            }
            
            /*方法*/public static TimeSpan ToTimeSpanRaw(double serial) {
                int millisPerDay = 86400000;
                long ticksPerMillisecond = 10000L;
                long oaBaseTicks = 693593L * 864000000000L;
                // The arithmetic matches ToDateTimeRaw, so the resulting ticks include the epoch
                // offset as well as the time of day.
                long num = (long)(serial * millisPerDay + ((serial >= 0.0) ? 0.5 : (-0.5)));
                if (num < 0L) num -= num % millisPerDay * 2L;
                num += oaBaseTicks / ticksPerMillisecond;
                num *= ticksPerMillisecond;
                return new TimeSpan(num);
            }
        }

        /// <summary>
        /// The row layout is chosen once per read. Growing collects cells in a list, Fixed writes
        /// into an array sized from the dimension, and Uninitialized means no row has started yet.
        /// </summary>
        private enum ReadState {
            Uninitialized,
            Growing,
            Fixed
        }
        
        /*方法*/public PartContext CreateOptions() {
            // Bundles the loaded readers so another SheetReader3 built with this context can skip
            // parsing those parts again.
            PartContext o = new PartContext();
            o.Workbook = workbook;
            o.Relations = relations;
            o.SharedStrings = sharedStrings;
            o.Styles = this.styles;
            o.Tables = tableReaders;
            return o;
        }
        
        /*方法*/public string ResolveSharedString(string name) {
            string text = name;
            // Only a name that is not a sheet is looked up as a defined name. If that lookup is
            // empty, the name is returned unchanged.
            if (workbook != null && AttributeMatcher.IsNullOrEmpty(workbook.FindSheetTarget(name))) {
                string text2 = workbook.ResolveDefinedName(name);
                if (!AttributeMatcher.IsNullOrEmpty(text2)) text = text2;
            }
            return text;
        }
        
        /*方法*/public SheetInfo[] GetSheetInfos() {
            if (workbook != null) {
                ItemList<WorkbookSheetReader.SheetInfo> sheets = workbook.GetSheets();
                if (sheets != null) {
                    // Copies only each sheet's name and hidden flag; a missing sheet list gives an
                    // empty array.
                    SheetInfo[] array = new SheetInfo[sheets.GetCount()];
                    for (int i = 0; i < sheets.GetCount(); i++) {
                        WorkbookSheetReader.SheetInfo sheet = sheets.Get(i);
                        SheetInfo info = new SheetInfo();
                        info.SheetName = sheet.name;
                        info.IsHidden = sheet.isHidden;
                        array[i] = info;
                    }
                    return array;
                }
            }
            return new SheetInfo[0];
        }
        
        /*方法*/public ValueMap<string, string> GetDefinedNames() {
            if (workbook != null) return workbook.GetDefinedNames();
            return new ValueMap<string, string>();
        }
        
        /*方法*/public ValueMap<string, string> GetTableRefs() {
            // Merges table display names from every sheet into one map, each with the
            // sheet-qualified reference that TablePartReader builds.
            ValueMap<string, string> result = new ValueMap<string, string>();
            if (tableReaders != null) {
                for (int i = 0; i < tableReaders.Length; i++) {
                    ValueMap<string, string> names = tableReaders[i].GetTableNames();
                    foreach (string text in tableReaders[i].GetTableNames().L()) {
                        result.MI(text, names.D(text));
                    }
                }
            }
            return result;
        }
        
        /*方法*/public void SetOptions(ReadFlags flags) {
            this.options = flags;
        }
        
        /*方法*/public void SetDimensionRef(string reference) {
            // An empty or null reference leaves any earlier dimension in place.
            if (!AttributeMatcher.IsNullOrEmpty(reference)) {
                int[] array = SheetUtils.ParseDimension(reference);
                this.dimension = new SheetDimension(array[0], array[1], array[2], array[3]);
            }
        }
        
        /*方法*/public void OpenSheet(string sheetName, IGridSink sink) {
            // Only one sheet is read at a time, so a previous sheet reader is closed first.
            if (sheetReader != null) sheetReader.Close();
            string text = workbook.FindSheetTarget(sheetName);
            // A name the workbook cannot resolve to a sheet part throws, carrying the name in the
            // message.
            if (AttributeMatcher.IsNullOrEmpty(text)) throw ExcelMessages.CreateException("", "Sheet is invalid: {0}", new object[] {
                sheetName
            });
            // The workbook relations turn the sheet's relationship target into the entry path
            // inside the archive.
            string target = relations.ResolveTarget(text);
            sheetReader = session.CreateSheetReader(target, this);
            if (keepWhitespace) sheetReader.SetTrimWhitespace(true);
            sheetReader.SetPrefix(workbook.GetPrefix());
            this.gridSink = sink;
            // A dimension set before opening is pushed to the new sink, and lastRow is reset to
            // its row.
            if (this.dimension != null) ApplyDimension(this.dimension);
            if (sheetReader != null) sheetReader.HasPendingText();
        }
        
        /*方法*/public void CloseAll() {
            if (session != null) session.CloseArchive();
            if (workbook != null) workbook.Close();
            if (relations != null) relations.Close();
            if (sharedStrings != null) sharedStrings.Close();
            if (this.styles != null) this.styles.Close();
            if (sheetReader != null) sheetReader.Close();
            // Resetting the state makes the next row choose Fixed or Growing afresh.
            this.state = ReadState.Uninitialized;
        }
        
        /*方法*/public bool AdvanceRow() {
            return sheetReader != null && sheetReader.HasPendingText();
        }
        
        /*方法*/public void SetBounds(int firstColumn, int lastColumn, int row, int shift) {
            // The first bounds win: a dimension already set, by SetDimensionRef or an earlier
            // call, is kept.
            if (this.dimension == null) {
                this.dimension = new SheetDimension(firstColumn, lastColumn, row, shift);
                ApplyDimension(this.dimension);
            }
        }
        
        /*方法*/public void SetTop(int row) {
            // A row counts as empty until SetCell stores a non-null value.
            rowEmpty = true;
            this.EnsureReadState();
            int num = row - lastRow;
            // Skipped rows are flagged in the sink. For example, with lastRow 3 and row 6, num is
            // 3, and rows 4 and 5 are flagged.
            if (num > 1) for (int i = 0; i < num - 1; i++) this.gridSink.SetFlagAt(lastRow + 1 + i, true);
            if (this.fixedWidth) {
                // The array has maxColumn + 1 slots because slot 0 holds the row number, so column
                // n is stored at index n.
                this.rowValues = new object[this.dimension.maxColumn + 1];
                this.rowValues[0] = row;
                return;
            }
            this.rowList = new ItemList<object>();
            // The growing list also starts with the row number, so its count begins at 1 and
            // column indexes line up with list indexes.
            this.rowList.Add(row);
        }
        
        /*方法*/public void SetLeft(int row) {
            // In Growing mode the row was collected in rowList, so rowValues is taken from it
            // before being sent.
            if (this.state == ReadState.Growing) this.rowValues = this.rowList.f();
            // An empty row is only flagged and not sent; lastRow still moves on, so gap detection
            // in SetTop stays correct.
            if (rowEmpty) this.gridSink.SetFlagAt(row, true);
            else {
                this.gridSink.SetFlagAt(row, false);
                this.gridSink.SetRow(this.rowValues);
            }
            lastRow = row;
        }
        
        /*方法*/public void SetCell(int row, int column, object value, string style, string type) {
            // A null value is ignored and does not make the row non-empty.
            if (value == null) return;
            // In Fixed mode, cells beyond the preallocated width are dropped.
            if (this.state == ReadState.Fixed && column >= this.rowValues.Length) return;
            // With TrimValues set, strings starting with "#" that IsErrorCode accepts are skipped
            // and leave the row's empty flag unchanged.
            if (this.options != null && this.options.TrimValues && value != null && value is string && ((string)value).StartsWith("#") && SheetUtils.IsErrorCode("FORMULA", (string)value)) return;
            rowEmpty = false;
            // Type "s" means the value is an index into the shared-string list, so "4" stores the
            // fifth string.
            if ("s".Equals(type)) {
                int n = int.Parse((string)value);
                object o = sharedStrings.GetString(n);
                this.StoreValue(column, o);
                return;
            }
            if ("str".Equals(type) || "inlineStr".Equals(type)) {
                this.StoreValue(column, value);
                return;
            }
            if ("b".Equals(type)) {
                object o;
                // Only "1" becomes true; any other text becomes false.
                if ("1".Equals(value)) o = true;
                else o = false;
                this.StoreValue(column, o);
                return;
            }
            if (style != null) {
                int p;
                // Each style index is classified once and cached under its string, so later cells
                // with the same style skip parsing.
                if (this.styleCache.ContainsKey(style)) p = this.styleCache.D(style); 
                else {
                    int t = int.Parse(style);
                    // With ReadHeaders set, the styles reader's own type is tried first, and -99
                    // falls back to classifying the number-format code.
                    if (this.options != null && this.options.ReadHeaders) {
                        p = this.styles.GetFormatType(t);
                        if (p == -99) p = SheetUtils.ClassifyFormatDetail(this.styles.GetNumberFormat(t));
                    }
                    else p = SheetUtils.ClassifyFormat(this.styles.GetNumberFormat(t));
                    this.styleCache.MI(style, p);
                }
                switch (p) {
                case 5: {
                    // Categories 5 and 6 both parse the value as a serial date. 5 stores a
                    // DateValue and 6 stores a DateTimeValue2.
                    DateTime dateTime = DateConverter.ToDateTime(double.Parse((string)value, NumberFormatInfo.InvariantInfo), this.date1904);
                    object o = DateValue.FromDateTime(dateTime);
                    this.StoreValue(column, o);
                    return;
                }
                case 6: {
                    DateTime dateTime2 = DateConverter.ToDateTime(double.Parse((string)value, NumberFormatInfo.InvariantInfo), this.date1904);
                    object o = new DateTimeValue2(dateTime2);
                    this.StoreValue(column, o);
                    return;
                }
                case 8:
                    // With IncludeEmpty set, numeric categories keep the raw text instead of
                    // converting it.
                    if (this.options != null && this.options.IncludeEmpty) {
                        this.StoreValue(column, value);
                        return;
                    }
                    try {
                        object o = double.Parse((string)value, NumberFormatInfo.InvariantInfo);
                        this.StoreValue(column, o);
                    }
                    catch (Exception) {
                        // Text that is not a number is stored as it came.
                        this.StoreValue(column, value);
                    }
                    return;
                case 11:
                    if (this.options != null && this.options.IncludeEmpty) {
                        this.StoreValue(column, value);
                        return;
                    }
                    try {
                        // int.Parse rejects decimals, so "3.5" in an integer-styled cell is stored
                        // as the string "3.5".
                        object o = int.Parse((string)value);
                        this.StoreValue(column, o);
                    }
                    catch (Exception) {
                        this.StoreValue(column, value);
                    }
                    return;
                case 16:
                    this.StoreValue(column, value);
                    return;
                case 17: {
                    TimeSpan timeSpan = DateConverter.ToTimeSpan(double.Parse((string)value, NumberFormatInfo.InvariantInfo), this.date1904);
                    object o = TimeSpanValue.D(timeSpan);
                    this.StoreValue(column, o);
                    return;
                }
                }
            }
            // This point is reached when there is no style, or when the style's category has no
            // case above.
            if (this.options != null && this.options.IncludeEmpty) {
                this.StoreValue(column, value);
                return;
            }
            object result;
            try {
                // A value that does not parse as a number is stored as its original text.
                double num = double.Parse((string)value, NumberFormatInfo.InvariantInfo);
                // With ReadHeaders set, whole numbers within an int's range become int, for example
                // "42" gives 42 while "42.5" and "3000000000" stay doubles.
                if (this.options != null && this.options.ReadHeaders && num % 1.0 == 0.0 && num >= int.MinValue && num <= int.MaxValue) result = int.Parse((string)value);
                else result = num;
            }
            catch (Exception) {
                this.StoreValue(column, value);
                return;
            }
            this.StoreValue(column, result);
        }
        
        /*方法*/public void SetCellText(int column, string style) {
            this.EnsureReadState();
            int num;
            // Cells without a style are treated as category 16, and the category is passed to the
            // sink with the column.
            if (style != null) {
                int num2 = int.Parse(style);
                if (this.options != null && this.options.ReadHeaders) {
                    num = this.styles.GetFormatType(num2);
                    if (num == -99) num = SheetUtils.ClassifyFormatDetail(this.styles.GetNumberFormat(num2));
                }
                else num = SheetUtils.ClassifyFormat(this.styles.GetNumberFormat(num2));
            }
            else num = 16;
            this.gridSink.SetSpan(column, num);
        }
        
        /*方法*/void Initialize(PartContext context) {
            // Readers supplied by the context are reused; any still missing are created below and
            // completed right away.
            if (context != null) {
                workbook = context.Workbook;
                relations = context.Relations;
                sharedStrings = context.SharedStrings;
                this.styles = context.Styles;
            }
            // The workbook is loaded first, because the table readers need its sheet count and
            // names.
            if (workbook == null) {
                workbook = session.CreateSharedStrings();
                workbook.Complete();
            }
            if (tableReaders == null) {
                // Relations files are chosen by position, so the third sheet reads sheet3.xml.rels
                // whatever the sheet is named.
                this.tableReaders = new TablePartReader[workbook.GetSheets().GetCount()];
                for (int i = 0; i < tableReaders.Length; i++) {
                    RelationshipsReader2 sheetRelations = session.CreateSheetRelations((i + 1) + "");
                    sheetRelations.Complete();
                    ItemList<string> targets = sheetRelations.GetAllTargets();
                    ItemList<string> tablePaths = new ItemList<string>();
                    for (int k = 0; k < targets.GetCount(); k++) {
                        string text = targets.Get(k);
                        string text2 = sheetRelations.ResolveTarget(text);
                        // Only table targets are kept, with every "../" removed. For example,
                        // "../tables/table1.xml" becomes "tables/table1.xml" and
                        // "xl/../tables/table1.xml" becomes "xl/tables/table1.xml".
                        if (text2.StartsWith("xl/../tables/") || text2.StartsWith("../tables/")) tablePaths.Add(text2.Replace("../", ""));
                    }
                    this.tableReaders[i] = session.CreateTableReader(workbook.GetSheets().Get(i).name, tablePaths);
                    tableReaders[i].Complete();
                }
            }
            if (relations == null) {
                relations = session.CreateWorkbookRelations();
                relations.Complete();
            }
            if (sharedStrings == null) {
                sharedStrings = session.CreateStyles();
                // keepWhitespace must be set before Complete, because the text is read during
                // Complete.
                if (keepWhitespace) sharedStrings.SetPreserveWhitespace(true);
                sharedStrings.Complete();
            }
            if (this.styles == null) {
                this.styles = session.CreateWorkbook();
                this.styles.Complete();
            }
            // The workbook's date system is captured here, so every later date conversion uses it.
            if (workbook != null) this.date1904 = workbook.GetDate1904();
            // The style cache starts empty for each initialization.
            this.styleCache = new ValueMap<string, int>();
        }
        
        /*方法*/void LoadSheetList(bool loadTables) {
            // Loads only the workbook and, if asked, the table readers. Relations, shared strings
            // and styles stay null, so only the members that use the workbook and the table
            // readers have data.
            if (workbook == null) {
                workbook = session.CreateSharedStrings();
                workbook.Complete();
            }
            if (loadTables) {
                this.tableReaders = new TablePartReader[workbook.GetSheets().GetCount()];
                for (int i = 0; i < tableReaders.Length; i++) {
                    WorkbookSheetReader.SheetInfo sheet = workbook.GetSheets().Get(i);
                    RelationshipsReader2 sheetRelations = session.CreateSheetRelations((i + 1) + "");
                    sheetRelations.Complete();
                    ItemList<string> targets = sheetRelations.GetAllTargets();
                    ItemList<string> tablePaths = new ItemList<string>();
                    for (int k = 0; k < targets.GetCount(); k++) {
                        string text = targets.Get(k);
                        string text2 = sheetRelations.ResolveTarget(text);
                        if (text2.StartsWith("xl/../tables/") || text2.StartsWith("../tables/")) tablePaths.Add(text2.Replace("../", ""));
                    }
                    this.tableReaders[i] = session.CreateTableReader(sheet.name, tablePaths);
                    tableReaders[i].Complete();
                }
            }
        }
        
        /*方法*/void ApplyDimension(SheetDimension bounds) {
            if (bounds != null) {
                this.gridSink.SetRegion(bounds.minColumn, bounds.maxColumn, bounds.rowIndex, bounds.offset);
                // lastRow starts at the dimension's first row, so SetTop counts gaps from there.
                // For example, rowIndex 1 and a first row of 4 flag rows 2 and 3.
                lastRow = bounds.rowIndex;
            }
        }
        
        /*方法*/void StoreValue(int column, object value) {
            // In Fixed mode the array already has a slot for each column up to maxColumn.
            if (this.fixedWidth) {
                this.rowValues[column] = value;
                return;
            }
            if (column == this.rowList.GetCount()) {
                this.rowList.Add(value);
                return;
            }
            if (column < this.rowList.GetCount()) {
                this.rowList.y(column, value);
                return;
            }
            // Missing columns are padded with nulls. For example, with count 2 and column 5, nulls
            // fill indexes 2 to 4 and the value goes at 5.
            int missing = column - this.rowList.GetCount();
            for (int i = 0; i < missing; i++) this.rowList.Add(null);
            this.rowList.Add(value);
        }
        
        /*方法*/void EnsureReadState() {
            if (this.state == ReadState.Uninitialized) {
                // The mode is decided once, from the dimension, when the first row or cell text
                // arrives. The sink is told whether the fixed layout is in use.
                if (SheetUtils.IsMultiCell(this.dimension)) {
                    this.state = ReadState.Fixed;
                    this.fixedWidth = true;
                }
                else {
                    this.state = ReadState.Growing;
                    this.fixedWidth = false;
                }
                this.gridSink.SetVisible(this.fixedWidth);
            }
        }
        
        /*构造函数*/public SheetReader3(string path, bool preserveWhitespace) {
            // keepWhitespace is set before Initialize, which reads it when loading shared strings.
            this.keepWhitespace = preserveWhitespace;
            // The syncRoot field initializer runs before this body, so the lock object exists when
            // it is passed to the session.
            this.session = new PackageSession(this.syncRoot);
            this.session.OpenArchive(path);
            this.Initialize(null);
        }
        
        /*构造函数*/public SheetReader3(string path, PartContext context, bool preserveWhitespace) {
            this.keepWhitespace = preserveWhitespace;
            this.session = new PackageSession(this.syncRoot);
            this.session.OpenArchive(path);
            this.Initialize(context);
        }
        
        /*构造函数*/public SheetReader3(string path, bool sheetListOnly, bool loadTables) {
            // This constructor leaves keepWhitespace false. With sheetListOnly, only the workbook
            // and optionally the tables are loaded.
            this.session = new PackageSession(this.syncRoot);
            this.session.OpenArchive(path);
            if (sheetListOnly) this.LoadSheetList(loadTables); 
            else this.Initialize(null);
        }
        
        /*构造函数*/public SheetReader3(ByteSource2 stream, bool preserveWhitespace) {
            this.keepWhitespace = preserveWhitespace;
            this.session = new PackageSession(this.syncRoot);
            this.session.OpenStream(stream);
            this.Initialize(null);
        }

        /*字段*/ReadState state;

        /*字段*/object[] rowValues;

        /*字段*/object syncRoot = new object();

        /*字段*/int lastRow;

        /*字段*/SheetReader sheetReader;

        /*字段*/StylesReader2 styles;

        /*字段*/PackageSession session;

        /*字段*/SharedStringsReader2 sharedStrings;

        /*字段*/WorkbookSheetReader workbook;

        /*字段*/RelationshipsReader2 relations;

        /*字段*/bool fixedWidth;

        /*字段*/TablePartReader[] tableReaders;

        /*字段*/bool date1904;

        /*字段*/SheetDimension dimension;

        /*字段*/ReadFlags options;

        /*字段*/ItemList<object> rowList;

        /*字段*/IGridSink gridSink;

        /*字段*/ValueMap<string, int> styleCache;

        /*字段*/bool keepWhitespace;

        /*字段*/bool rowEmpty;
    }
}
