/*
 * Reads the workbook part. Each sheet element adds its upper-cased, unescaped name, its sheetId
 * and its relationship id to three lists kept in step, so one index links a name to both ids.
 * workbookPr marks the 1904 date system, and definedName elements feed a SheetEngine that resolves
 * named formulas. The engine is given this reader as its lookup, and the remaining interface
 * members answer only with fixed limits and empty values.
 */
using System;
namespace SharePointConnector{
    internal class WorkbookReader : QueryBase, IWorkbookLookup, ISheetLocator, IWorkbookSource
    {
        private ItemList<string> sheetNames;
        private ItemList<string> sheetIds;
        private ItemList<string> relationIds;
        private bool date1904;
        private SheetEngine engine;
        private string definedName;
        private string definedNameSheetId;
        private string definedNameHidden;
        public WorkbookReader(LineReaderBase reader, object options) : base(reader, options)
        {
            base.session.Open("xl/workbook.xml");
            this.sheetNames = new ItemList<string>();
            this.sheetIds = new ItemList<string>();
            this.relationIds = new ItemList<string>();
            this.engine = new SheetEngine(this);
            this.engine.continueOnError = true;
            this.engine.PublishEvent(this);
        }
        public string GetSheetRelationId(string sheetName)
        {
            if (AttributeMatcher.IsNullOrEmpty(sheetName))
            {
                throw new EngineException(553, "You must specify a sheet name");
            }
            // Names are stored upper-case, so the lookup ignores case; a blank or unknown name
            // raises error 553.
            int index = this.sheetNames.IndexOf(sheetName.ToUpper());
            if (index > -1)
            {
                return this.relationIds.T(index);
            }
            throw new EngineException(553, "Sheet not exist: " + sheetName);
        }
        public override void SetFlag(string name, bool selfClosing)
        {
            if (name.Equals("sheet"))
            {
                this.sheetNames.Add(SpreadsheetHelpers.UnescapeXml(this.settings.GetAttribute("name")).ToUpper());
                this.sheetIds.Add(this.settings.GetAttribute("sheetId"));
                this.relationIds.Add(this.settings.GetAttribute("id"));
                return;
            }
            if (name.Equals("workbookPr"))
            {
                // Only the exact text "1" switches to the 1904 date system; any other value keeps
                // the default.
                if ("1".Equals(this.settings.GetAttribute("date1904")))
                {
                    this.date1904 = true;
                    this.engine.isInitialized = true;
                    return;
                }
            }
            else if (name.Equals("definedName"))
            {
                this.definedName = this.settings.GetAttribute("name");
                this.definedNameSheetId = this.settings.GetAttribute("localSheetId");
                this.definedNameHidden = this.settings.GetAttribute("hidden");
                // Turning capturing on lets the name's formula text collect in the buffer until
                // ClearFlag.
                this.capturing = true;
            }
        }
        public override void ClearFlag(string name, bool selfClosing)
        {
            if (name.Equals("definedName"))
            {
                // A name marked hidden="1" is never registered. The buffer is cleared either way,
                // so the next name starts empty.
                if (!"1".Equals(this.definedNameHidden))
                {
                    this.engine.DefineName(SpreadsheetHelpers.UnescapeXml(this.definedName), SpreadsheetHelpers.UnescapeXml(this.buffer.ToString()), true, this.definedNameSheetId);
                }
                this.capturing = false;
                this.buffer.SetLength(0);
            }
        }
        public string ResolveDefinedName(string name)
        {
            return this.engine.GetNamedFormulaText(name);
        }
        public bool Uses1904Dates()
        {
            return this.date1904;
        }
        public int GetSheetId(string sheetName)
        {
            // Returns -1 both for an unknown name and when the stored sheetId cannot be parsed.
            int index = this.sheetNames.IndexOf(sheetName.ToUpper());
            try
            {
                if (index > -1)
                {
                    return AttributeMatcher.ParseInt(this.sheetIds.T(index), -1);
                }
            }
            catch (System.Exception)
            {
            }
            return -1;
        }
        public string GetSheetNameById(int sheetId)
        {
            // Matches the sheetId text exactly, so 3 finds "3". The name returned is the stored
            // upper-case form, and an unknown id gives "".
            int index = this.sheetIds.IndexOf("" + sheetId);
            if (index > -1)
            {
                return this.sheetNames.T(index);
            }
            return "";
        }
        public string GetSheetNameByIndex(int index)
        {
            // An index out of range gives "" rather than an error.
            if (index >= 0 && index < this.sheetIds.D())
            {
                return this.sheetNames.T(index);
            }
            return "";
        }
        /// <summary>
        /// The same fixed limits apply to every sheet, and they match the upper bounds CellRange2
        /// treats as a full span.
        /// </summary>
        public int GetMaxRowCount(int sheet)
        {
            return 1048575;
        }
        public int GetMaxColumnCount(int sheet)
        {
            return 16383;
        }
        /// <summary>
        /// These cell members hold no data: reads return null and writes do nothing.
        /// </summary>
        public object GetCellValue(int sheet, int row, int column)
        {
            return null;
        }
        public void SetCellValue(int sheet, int row, int column, string value)
        {
        }
        public void SetCellStyleIndex(int sheet, int row, int column, int style)
        {
        }
        public void W(int code, string message)
        {
        }
        public object CallFunction(object[] args)
        {
            return null;
        }
        public void SetArrayFormula(string reference, string formula, string[] values)
        {
        }
    }
}
