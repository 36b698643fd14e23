/*
 * Exposes a Workbook through simple getter and setter methods and a string-keyed Configure call,
 * and routes the workbook's callbacks out to an optional IConfigListener. Most methods forward one
 * call to the current workbook, and that call's name may differ from the method's own, so the
 * workbook call decides the effect. ResetState, and Clear through it, swap in a new empty workbook
 * and drop the separate source workbook that SetValue opens. Notify and Dispatch do nothing while
 * no listener is set.
 */
using System;

namespace SharePointConnector
{
    internal class WorkbookSettingsBridge : ISheetLocator, IConfigListener
    {
        /// <summary>
        /// The listener is kept only when it implements IConfigListener; otherwise it stays null
        /// until SetListener is called. The new workbook gets this bridge through
        /// SetDataValidation, the same registration that ResetState and SetValue perform for their
        /// workbooks.
        /// </summary>
        public WorkbookSettingsBridge(object listener, object source)
        {
            IConfigListener configListener;
            if ((configListener = (listener as IConfigListener)) != null)
            {
                this.listener = configListener;
            }
            this.workbook = new Workbook();
            this.workbook.SetDataValidation(this);
        }

        /// <summary>Sets the object that receives the workbook's notifications.</summary>
        public void SetListener(IConfigListener listener)
        {
            this.listener = listener;
        }

        public void Clear()
        {
            this.ResetState();
        }

        /// <summary>
        /// Null or empty paths are ignored. The source workbook is created on first use with
        /// continueOnError set on its defined-names engine, then reused by later calls. Each call
        /// opens the file into it and calls RefreshDirtyCells(false). This workbook is separate
        /// from the main workbook that the other methods act on.
        /// </summary>
        public void SetValue(string path)
        {
            if (path == null || path.Equals(""))
            {
                return;
            }
            if (this.sourceWorkbook == null)
            {
                this.sourceWorkbook = new Workbook();
                this.sourceWorkbook.SetDataValidation(this);
                this.sourceWorkbook.GetDefinedNames().continueOnError = true;
            }
            this.sourceWorkbook.OpenFile(path);
            this.sourceWorkbook.GetDefinedNames().RefreshDirtyCells(false);
        }

        public string GetName()
        {
            return this.workbook.GetActiveCellAddress();
        }

        public void SetTitle(string value)
        {
            this.workbook.FillActiveRange(value);
        }

        /// <summary>
        /// Returns the active cell's style id; SetIndex writes the same value.
        /// </summary>
        public int GetCount()
        {
            return this.workbook.GetActiveCellStyleId();
        }

        public void SetIndex(int value)
        {
            this.workbook.SetActiveCellStyleId(value);
        }

        public string GetRange()
        {
            return this.workbook.GetActiveCellFormula();
        }

        public void SetRange(string value)
        {
            this.workbook.SetActiveCellFormula(value);
        }

        /// <summary>
        /// Returns the sheet count; GetOrdinal and SetLimit read and change which sheet is
        /// selected.
        /// </summary>
        public int GetOffset()
        {
            return this.workbook.GetSheetCount();
        }

        public int GetOrdinal()
        {
            return this.workbook.GetSelectedSheet();
        }

        public void SetLimit(int value)
        {
            this.workbook.SelectSheet(value);
        }

        public string GetFormat()
        {
            return this.workbook.GetActiveSheet().GetSheetName();
        }

        public void SetFormat(string value)
        {
            this.workbook.SetSheetName(value);
        }

        /// <summary>
        /// Reads the active sheet's visibility, whereas SetEnabled changes the workbook's overwrite
        /// setting.
        /// </summary>
        public bool IsEnabled()
        {
            return this.workbook.GetActiveSheet().IsVisible();
        }

        public void SetEnabled(bool value)
        {
            this.workbook.SetOverwrite(value);
        }

        public string GetLocation()
        {
            return this.workbook.GetActiveCellNumberFormat();
        }

        /// <summary>
        /// Turns off the workbook's names-as-values setting; no method of this class turns it back
        /// on.
        /// </summary>
        public void ResetFlag()
        {
            this.workbook.SetNamesAsValues(false);
        }

        /// <summary>
        /// Each of these two-argument setters passes its pair to one per-cell index setter: font
        /// here, border in SetExtent, style in SetSpan and number format in SetLimits.
        /// </summary>
        public void SetBounds(int first, int second)
        {
            this.workbook.SetCellFontIndex(first, second);
        }

        public void SetExtent(int first, int second)
        {
            this.workbook.SetCellBorderIndex(first, second);
        }

        public void SetDepth(int value)
        {
            this.workbook.AddSheet(value);
        }

        /// <summary>
        /// Opens the file into the main workbook, unlike SetValue, which opens into the source
        /// workbook.
        /// </summary>
        public void SetText(string value)
        {
            this.workbook.OpenFile(value);
        }

        public void SetSpan(int first, int second)
        {
            this.workbook.SetCellStyleIndex(first, second);
        }

        public void SetLimits(int first, int second)
        {
            this.workbook.SetCellNumberFormatIndex(first, second);
        }

        /// <summary>
        /// Removes whichever sheet is selected at the moment of the call.
        /// </summary>
        public void ApplyOrdinal()
        {
            this.workbook.RemoveSheet(this.GetOrdinal());
        }

        /// <summary>
        /// Refreshes dirty cells on the main workbook's defined-names engine before SaveFile writes
        /// the workbook to value.
        /// </summary>
        public void SetDescription(string value)
        {
            this.workbook.GetDefinedNames().RefreshDirtyCells(false);
            this.workbook.SaveFile(value);
        }

        public void SetRegion(int first, int second, int third, int fourth)
        {
            this.workbook.SelectRange(first, second, third, fourth);
        }

        public void SetCell(int index, string value)
        {
            this.workbook.SetCellFormat(index, value);
        }

        /// <summary>
        /// Replaces the workbook instead of clearing it, so settings applied through Configure to
        /// the old instance are not carried over. The bridge registers itself again with the new
        /// workbook.
        /// </summary>
        public void ResetState()
        {
            this.workbook = new Workbook();
            this.workbook.SetDataValidation(this);
            this.sourceWorkbook = null;
        }

        /// <summary>
        /// Parses setting into a ConfigEntry and dispatches on its key. When IsFlag is true, a
        /// branch reads and returns a value; otherwise it writes the entry's value. A branch with
        /// nothing to return for its form falls through to the final empty string. A key that
        /// matches no branch raises EngineException 517 with the setting in the message.
        /// </summary>
        public string Configure(string setting)
        {
            ConfigEntry entry = new ConfigEntry(setting);
            // ActiveSheet returns the active tab as text, or sets it from the integer value.
            if (entry.MatchesKey("ActiveSheet"))
            {
                if (entry.IsFlag())
                {
                    return this.workbook.GetActiveTab().ToString();
                }
                this.workbook.SetActiveTab(entry.AsInt());
            }
            else if (entry.MatchesKey("MergedRangeCount"))
            {
                // MergedRangeCount returns the workbook's GetRowCount as text; its write form does
                // nothing.
                if (entry.IsFlag())
                {
                    return this.workbook.GetRowCount().ToString();
                }
            }
            else if (entry.MatchesKey("MergedRange"))
            {
                if (entry.IsFlag())
                {
                    // MergedRange returns GetCellFormula at the entry's index.
                    int num = entry.GetIndex();
                    return this.workbook.GetCellFormula(num);
                }
            }
            else if (entry.MatchesKey("IgnoreCalculationErrors"))
            {
                // The boolean settings on the defined-names engine are read through bool.ToString,
                // so they return True or False with a capital letter, unlike the lowercase true
                // and false that the other flag branches return.
                if (entry.IsFlag())
                {
                    return this.workbook.GetDefinedNames().continueOnError.ToString();
                }
                this.workbook.GetDefinedNames().continueOnError = entry.AsBool();
            }
            else if (entry.MatchesKey("UseR1C1Reference"))
            {
                if (entry.IsFlag())
                {
                    return this.workbook.GetDefinedNames().showFormulas.ToString();
                }
                this.workbook.GetDefinedNames().showFormulas = entry.AsBool();
            }
            else if (entry.MatchesKey("Use1904Dates"))
            {
                if (entry.IsFlag())
                {
                    return this.workbook.GetDefinedNames().isInitialized.ToString();
                }
                this.workbook.GetDefinedNames().isInitialized = entry.AsBool();
            }
            else if (entry.MatchesKey("RangeRowDelimiter"))
            {
                // RangeRowDelimiter reads and writes the engine's listSeparator as raw text.
                if (entry.IsFlag())
                {
                    return this.workbook.GetDefinedNames().listSeparator;
                }
                this.workbook.GetDefinedNames().listSeparator = entry.GetRaw();
            }
            else if (entry.MatchesKey("FrozenRows"))
            {
                if (entry.IsFlag())
                {
                    return this.workbook.GetActiveSheet().GetSelectedRow().ToString();
                }
            }
            else if (entry.MatchesKey("FrozenColumns"))
            {
                if (entry.IsFlag())
                {
                    return this.workbook.GetActiveSheet().GetSelectedColumn().ToString();
                }
            }
            else if (entry.MatchesKey("AutoRecalculate"))
            {
                if (entry.IsFlag())
                {
                    return this.workbook.GetDefinedNames().autoRecalc.ToString();
                }
                this.workbook.GetDefinedNames().autoRecalc = entry.AsBool();
            }
            else if (entry.MatchesKey("RowCount"))
            {
                // RowCount reads the active sheet's maximum row, but its write form sets the
                // active column width from the integer. ColumnCount likewise reads the maximum
                // column and writes the active row height.
                if (entry.IsFlag())
                {
                    return this.workbook.GetActiveSheet().GetMaxRow().ToString();
                }
                this.workbook.SetActiveColumnWidth(entry.AsInt());
            }
            else if (entry.MatchesKey("ColumnCount"))
            {
                if (entry.IsFlag())
                {
                    return this.workbook.GetActiveSheet().GetMaxColumn().ToString();
                }
                this.workbook.SetActiveRowHeight(entry.AsInt());
            }
            else if (entry.MatchesKey("NamedRange"))
            {
                // NamedRange, RemoveNamedRange and AddNamedRange act only in the non-query form
                // and pass the raw value; only NamedRange returns a result, the value that
                // FindDefinedValue finds.
                if (!entry.IsFlag())
                {
                    return this.workbook.FindDefinedValue(entry.GetRaw());
                }
            }
            else if (entry.MatchesKey("RemoveNamedRange"))
            {
                if (!entry.IsFlag())
                {
                    this.workbook.RemoveDefinedName(entry.GetRaw());
                }
            }
            else if (entry.MatchesKey("AddNamedRange"))
            {
                if (!entry.IsFlag())
                {
                    this.workbook.ParseAndSetDefinedName(entry.GetRaw());
                }
            }
            else if (entry.MatchesKey("ListNamedRanges"))
            {
                // ListNamedRanges returns the workbook's name summary.
                if (entry.IsFlag())
                {
                    return this.workbook.BuildNameSummary();
                }
            }
            else if (entry.MatchesKey("NumberFormatCategory"))
            {
                if (entry.IsFlag())
                {
                    return this.workbook.GetActiveCellText();
                }
            }
            else if (entry.MatchesKey("FormulaParserLog"))
            {
                if (!entry.IsFlag())
                {
                    this.workbook.SetNameFilter(entry.GetRaw());
                }
            }
            else if (entry.MatchesKey("ReadNullAsEmpty"))
            {
                if (entry.IsFlag())
                {
                    return this.workbook.IsActiveSheetVisible() ? "true" : "false";
                }
                else
                {
                    this.workbook.SetActiveSheetFlag(entry.AsBool());
                }
            }
            else if (entry.MatchesKey("EmptyRows"))
            {
                if (entry.IsFlag())
                {
                    if (!this.workbook.ActiveSheetHasRange())
                    {
                        return "false";
                    }
                    return "true";
                }
            }
            else if (entry.MatchesKey("RefDimension"))
            {
                if (entry.IsFlag())
                {
                    return this.workbook.GetActiveSheetTitle();
                }
            }
            else if (entry.MatchesKey("XMLCheckPendingException"))
            {
                if (entry.IsFlag())
                {
                    if (!this.workbook.IsNotifyEnabled())
                    {
                        return "false";
                    }
                    return "true";
                }
                else
                {
                    this.workbook.SetNotifyChanges(entry.AsBool());
                }
            }
            else if (entry.MatchesKey("LoadAllSheet"))
            {
                if (entry.IsFlag())
                {
                    if (!this.workbook.IsFullSaveMode())
                    {
                        return "false";
                    }
                    return "true";
                }
                else
                {
                    this.workbook.SetFullSaveMode(entry.AsBool());
                }
            }
            else if (entry.MatchesKey("InsertWithFormat"))
            {
                if (entry.IsFlag())
                {
                    if (!this.workbook.IsCalcChainKept())
                    {
                        return "false";
                    }
                    return "true";
                }
                else
                {
                    this.workbook.SetCalcChainKept(entry.AsBool());
                }
            }
            else if (entry.MatchesKey("LoadSelectedSheet"))
            {
                // LoadSelectedSheet loads the selected sheet in the query form only and then
                // returns an empty string.
                if (entry.IsFlag())
                {
                    this.workbook.LoadSheet(this.workbook.GetSelectedSheet());
                }
            }
            else if (entry.MatchesKey("CloseInputStreamAfterLoad"))
            {
                if (entry.IsFlag())
                {
                    // The read reports IsPersisting, while the write goes to SetRecalculation.
                    if (!this.workbook.IsPersisting())
                    {
                        return "false";
                    }
                    return "true";
                }
                else
                {
                    this.workbook.SetRecalculation(entry.AsBool());
                }
            }
            else if (entry.MatchesKey("CloseOutputStreamAfterSave"))
            {
                // CloseOutputStreamAfterSave returns the package name in the query form and sets
                // compression from the boolean in the other form.
                if (entry.IsFlag())
                {
                    return this.workbook.GetPackageName();
                }
                this.workbook.SetCompression(entry.AsBool());
            }
            else if (entry.MatchesKey("DPI"))
            {
                if (entry.IsFlag())
                {
                    return this.workbook.GetDpi().ToString();
                }
                this.workbook.SetDpi(entry.AsInt());
            }
            else if (entry.MatchesKey("CommentContent"))
            {
                if (entry.IsFlag())
                {
                    return this.workbook.GetActiveCellComment();
                }
            }
            else if (entry.MatchesKey("ExistComment"))
            {
                if (entry.IsFlag())
                {
                    if (!this.workbook.HasActiveCellComment())
                    {
                        return "false";
                    }
                    return "true";
                }
            }
            else if (entry.MatchesKey("DeleteComment"))
            {
                // DeleteComment calls ClearActiveCellFormat, and does so in the query form only.
                if (entry.IsFlag())
                {
                    this.workbook.ClearActiveCellFormat();
                }
            }
            else if (entry.MatchesKey("CopyStyleWithValue"))
            {
                if (entry.IsFlag())
                {
                    if (!this.workbook.IsTrimValues())
                    {
                        return "false";
                    }
                    return "true";
                }
                else
                {
                    this.workbook.SetTrimValues(entry.AsBool());
                }
            }
            else if (entry.MatchesKey("CellHasStyle") && entry.IsFlag())
            {
                // From CellHasStyle onward, six keys test IsFlag inside the condition itself. A
                // write form of one of them skips its branch, matches no later key and ends in
                // exception 517.
                if (!this.workbook.IsActiveCellLocked())
                {
                    return "false";
                }
                return "true";
            }
            else if (entry.MatchesKey("RowHasStyle") && entry.IsFlag())
            {
                if (!this.workbook.IsActiveCellWrapped())
                {
                    return "false";
                }
                return "true";
            }
            else if (entry.MatchesKey("ColumnHasStyle") && entry.IsFlag())
            {
                if (!this.workbook.IsActiveCellUnderlined())
                {
                    return "false";
                }
                return "true";
            }
            else if (entry.MatchesKey("CellHasDataValidation") && entry.IsFlag())
            {
                if (!this.workbook.IsActiveCellBold())
                {
                    return "false";
                }
                return "true";
            }
            else if (entry.MatchesKey("RowHasDataValidation") && entry.IsFlag())
            {
                if (!this.workbook.IsActiveCellItalic())
                {
                    return "false";
                }
                return "true";
            }
            else if (entry.MatchesKey("ColumnHasDataValidation") && entry.IsFlag())
            {
                if (!this.workbook.IsActiveCellStrikethrough())
                {
                    return "false";
                }
                return "true";
            }
            else if (entry.MatchesKey("AllDimension"))
            {
                if (entry.IsFlag())
                {
                    return this.workbook.GetActiveSheetNote();
                }
            }
            else if (entry.MatchesKey("CopyPrinterSettings"))
            {
                // CopyPrinterSettings calls MoveSheetBefore with the integer value.
                if (!entry.IsFlag())
                {
                    this.workbook.MoveSheetBefore(entry.AsInt());
                }
            }
            else if (entry.MatchesKey("PrinterSettings"))
            {
                if (entry.IsFlag())
                {
                    return this.workbook.GetActiveSheetComment();
                }
            }
            else if (entry.MatchesKey("DirectCopy"))
            {
                if (entry.IsFlag())
                {
                    if (!this.workbook.ShowsBlankCells())
                    {
                        return "false";
                    }
                    return "true";
                }
                else
                {
                    this.workbook.SetShowBlankCells(entry.AsBool());
                }
            }
            else if (entry.MatchesKey("RowValuesLastIndex"))
            {
                if (!entry.IsFlag())
                {
                    // RowValuesLastIndex and ColumnValuesLastIndex need an argument, so they
                    // answer in the non-query form with the width of the given column and the
                    // height of the given row.
                    return this.workbook.GetColumnWidth(entry.AsInt()).ToString();
                }
            }
            else if (entry.MatchesKey("ColumnValuesLastIndex"))
            {
                if (!entry.IsFlag())
                {
                    return this.workbook.GetRowHeight(entry.AsInt()).ToString();
                }
            }
            else if (entry.MatchesKey("ExpandNamedRangeOnNextInsert"))
            {
                // ExpandNamedRangeOnNextInsert reads and writes the engine's isSuspended flag.
                if (entry.IsFlag())
                {
                    return this.workbook.GetDefinedNames().isSuspended.ToString();
                }
                this.workbook.GetDefinedNames().isSuspended = entry.AsBool();
            }
            else if (entry.MatchesKey("RTFCodePage"))
            {
                if (!entry.IsFlag())
                {
                    this.workbook.SetSharedStringLimit(entry.AsInt());
                }
            }
            else if (entry.MatchesKey("DeleteOnSave"))
            {
                if (!entry.IsFlag())
                {
                    this.workbook.SetAutoAdjustReferences(entry.AsBool());
                }
            }
            else if (entry.MatchesKey("ContainsImage"))
            {
                if (entry.IsFlag())
                {
                    if (!this.workbook.IsActiveCellMerged())
                    {
                        return "false";
                    }
                    return "true";
                }
            }
            else if (entry.MatchesKey("CopyImage"))
            {
                // CopyImage sets the selection from the entry's text.
                if (!entry.IsFlag())
                {
                    this.workbook.SetSelectionFromReference(entry.GetText());
                }
            }
            else if (entry.MatchesKey("ResetWorkbook"))
            {
                // ResetWorkbook clears the workbook in both forms.
                this.workbook.ClearWorkbook();
            }
            else
            {
                // ShowDataValidations is tested only after every other key, so reaching this point
                // with any other key means the setting is unknown. Its query form does nothing.
                if (!entry.MatchesKey("ShowDataValidations"))
                {
                    throw new EngineException(517, "Invalid Config: " + setting);
                }
                if (!entry.IsFlag())
                {
                    this.workbook.SetReadOnly(entry.AsBool());
                }
            }
            return "";
        }

        /// <summary>
        /// Forwards to the listener when one is set; otherwise the notification is dropped.
        /// </summary>
        public void Notify(int code, string message)
        {
            if (this.listener != null)
            {
                this.listener.Notify(code, message);
            }
        }

        public void Dispatch(string name, string arguments, string[] result)
        {
            if (this.listener != null)
            {
                this.listener.Dispatch(name, arguments, result);
            }
        }

        /// <summary>
        /// ISheetLocator's W and CallFunction route into Notify and InvokeConfig.
        /// </summary>
        void ISheetLocator.W(int code, string message) { this.Notify(code, message); }
        object ISheetLocator.CallFunction(object[] args) { return this.InvokeConfig(args); }

        /// <summary>
        /// parameters[0] is the function name and the remaining elements are joined with commas, so
        /// {"F", 1, 2} dispatches F with "1,2"; null elements add nothing to the string. The
        /// listener may write into result[0], which starts empty and is returned, so the call
        /// returns an empty string when there is no listener. An empty array throws at
        /// parameters[0].
        /// </summary>
        public object InvokeConfig(object[] parameters)
        {
            string text = "";
            for (int i = 1; i < parameters.Length; i++)
            {
                text += parameters[i];
                if (i != parameters.Length - 1)
                {
                    text += ",";
                }
            }
            string[] array = new string[]
            {
                ""
            };
            this.Dispatch((string)parameters[0], text, array);
            return array[0];
        }

        /// <summary>
        /// Hands the stream to the workbook as its package stream.
        /// </summary>
        public void Apply(ByteSource2 stream)
        {
            this.workbook.SetPackageStream(stream);
        }

        public int GetStyleIndex(int index)
        {
            return this.workbook.GetCellStyleId(index);
        }

        /// <summary>
        /// The workbook that every forwarding method acts on; ResetState replaces it.
        /// </summary>
        private Workbook workbook;

        private IConfigListener listener;

        /// <summary>
        /// Opened by SetValue; null until then and again after ResetState.
        /// </summary>
        private Workbook sourceWorkbook;
    }
}
