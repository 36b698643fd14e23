using System;
using System.Collections.Generic;

namespace SharePointConnector {
    /// <summary>
    /// The cells, named formulas and chart references of a workbook with their calculation state
    /// </summary>
    internal class SheetEngine {
        /// <summary>
        /// Parse a formula
        /// </summary>
        private FormulaParser parser;

        /// <summary>
        /// The error reported by the last calculation
        /// </summary>
        private FormulaException pendingError;

        /// <summary>
        /// The last change to the rows or columns
        /// </summary>
        private SourceSpan lastChange;

        /// <summary>
        /// The function repository
        /// </summary>
        public FunctionRegistry messenger;

        /// <summary>
        /// The registry of cell dependencies
        /// </summary>
        public DependencyRegistry cellIndex;

        /// <summary>
        /// The workbook
        /// </summary>
        public IWorkbookLookup host;

        /// <summary>
        /// The cells that must be evaluated
        /// </summary>
        private MessageList dirtyCells;

        /// <summary>
        /// The cells that must always be evaluated
        /// </summary>
        private MessageList volatileCells;

        /// <summary>
        /// The cells whose formulas must be rebuilt
        /// </summary>
        private MessageList staleCells;

        /// <summary>
        /// List of sheets
        /// </summary>
        private MessageList sheets;

        public bool isInitialized;

        /// <summary>
        /// Render formulas for display
        /// </summary>
        public bool showFormulas;

        /// <summary>
        /// Report errors instead of throwing them
        /// </summary>
        public bool continueOnError;

        /// <summary>
        /// Are the values current?
        /// </summary>
        public bool isCalculated;

        public bool isClean;

        public bool recalcOnLoad;

        /// <summary>
        /// Calculate on all updates
        /// </summary>
        public bool autoRecalc;

        /// <summary>
        /// Flag for terminating all calculations
        /// </summary>
        public bool cancelRequested;

        public bool isSuspended;

        public int calcState;

        /// <summary>
        /// Named formulas by upper-case name
        /// </summary>
        private LookupTable<string, ExpressionNode> names;

        /// <summary>
        /// References made in charts
        /// </summary>
        private LookupTable<string, ExpressionNode> chartNames;

        /// <summary>
        /// The list separator
        /// </summary>
        public string listSeparator = ",";

        /// <summary>
        /// Setup
        /// </summary>
        public SheetEngine(IWorkbookLookup book) {
            this.host = book;
            this.messenger = new FunctionRegistry();
            this.cellIndex = new DependencyRegistry();
            this.parser = new FormulaParser(this);
            this.dirtyCells = new MessageList();
            this.volatileCells = new MessageList();
            this.staleCells = new MessageList();
            this.sheets = new MessageList();
            this.names = new LookupTable<string, ExpressionNode>();
            this.chartNames = new LookupTable<string, ExpressionNode>();
        }

        /// <summary>
        /// Force eval of formulas that need it
        /// </summary>
        public void Recalculate(bool full) {
            // Marks a calculation in progress until the finally block sets it back to 0, also when
            // an exception leaves the method.
            calcState = 3;

            try {
                if (full) {
                    // A full pass must not keep the clean flag, or the refresh below could only
                    // drop the dirty list instead of reparsing the cells.
                    this.isClean = false;
                }

                if (!isCalculated) {
                    // Pending cell text is parsed first so the formulas queued below are current;
                    // a load recalculation forces the parse even when the sheet is clean.
                    this.RefreshDirtyCells(this.recalcOnLoad);
                }

                if (full) {
                    for (int i = 0; i < this.sheets.o(); i++) {
                        SheetCells sheet = (SheetCells)this.sheets.T(i);

                        if (sheet != null) {
                            // A full pass queues every formula cell, whatever it was marked
                            // before, and a cancel stops it only within the current sheet.
                            foreach (Cell cell in sheet.cells.Values()) {
                                if (cancelRequested) {
                                    break;
                                }

                                if (cell.HasFormula() && !this.dirtyCells.Contains(cell)) {
                                    cell.state = 1;
                                    this.dirtyCells.Add(cell);
                                }
                            }
                        }
                    }
                } else {
                    // A partial pass adds only the volatile cells, such as those calling a
                    // volatile function, to what edits already queued.
                    for (int j = 0; j < this.volatileCells.o(); j++) {
                        if (cancelRequested) {
                            break;
                        }

                        Cell cell = (Cell)this.volatileCells.T(j);

                        if (!this.dirtyCells.Contains(cell)) {
                            cell.state = 1;
                            this.dirtyCells.y(cell);
                        }
                    }
                }

                // The count is read on every pass, so cells appended to the dirty list during
                // evaluation are visited in the same loop.
                for (int i = 0; i < this.dirtyCells.o(); i++) {
                    if (cancelRequested) {
                        break;
                    }

                    Cell cell = (Cell)this.dirtyCells.T(i);

                    // State 0 means already evaluated, for example as a precedent of an earlier
                    // cell in this loop.
                    if (cell.state != 0) {
                        object value = cell.GetValue();

                        // An empty result with a pending error is thrown unless errors are to be
                        // reported; then it is passed to the context and the loop goes on.
                        if (value == ErrorValue.Empty && this.pendingError != null && !continueOnError) {
                            throw new EngineException(508, this.pendingError.GetMessage());
                        }

                        if (value == ErrorValue.Empty && this.pendingError != null && continueOnError) {
                            this.messenger.GetContext().W(this.pendingError.GetErrorCode(), this.pendingError.GetMessage());
                        }
                    }
                }

                // After a cancel the dirty list is kept, so the next call resumes with the cells
                // not yet evaluated.
                if (!cancelRequested) {
                    this.dirtyCells.Clear();
                    this.isClean = true;
                }
            } finally {
                // A cancel request only applies to the calculation running now and is never
                // carried into the next call.
                cancelRequested = false;
                calcState = 0;
            }
        }

        /// <summary>
        /// Set the error of the sheet
        /// </summary>
        public void SetPendingError(FormulaException error) {
            this.pendingError = error;
        }

        /// <summary>
        /// Clear sheet
        /// </summary>
        public void Reset() {
            this.cellIndex.Clear();
            this.parser.Reset();
            this.dirtyCells.Clear();
            this.volatileCells.Clear();
            this.staleCells.Clear();
            this.sheets.Clear();
            this.names.Clear();

            if (this.chartNames == null) {
                this.chartNames = new LookupTable<string, ExpressionNode>();
            } else {
                this.chartNames.Clear();
            }
        }

        public void AttachContext(CalcContext context) {
            this.parser.SetDiagnosticSink(context);
        }

        public FunctionRegistry GetMessenger() {
            return this.messenger;
        }

        public SourceSpan GetLastChange() {
            return this.lastChange;
        }

        /// <summary>
        /// Find a named formula, also as scoped to the given sheet
        /// </summary>
        public ExpressionNode FindNamedFormula(string name, int sheetIndex) {
            if (name == null || name.Equals("")) {
                return null;
            }

            // Names are stored upper case, so the lookup ignores case; a workbook-wide name wins
            // over a name scoped to the sheet.
            string key = name.ToUpper();

            if (this.names.ContainsKey(key)) {
                return this.names.Get(key);
            } else {
                string sheetName = this.host.GetSheetNameById(sheetIndex);

                if (!AttributeMatcher.IsNullOrEmpty(sheetName)) {
                    // A name scoped to a sheet is keyed as "SHEET!NAME", the same form DefineName
                    // writes.
                    key = (sheetName + "!" + name).ToUpper();
                    if (this.names.ContainsKey(key)) {
                        return this.names.Get(key);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Retrieve a cell given specified indices
        /// </summary>
        public Cell GetCell(int sheetIndex, int column, int row, bool create) {
            // Sheets are searched in order of addition; a missing sheet is only created when
            // create is true.
            for (int j = 0; j < this.sheets.o(); j++) {
                SheetCells sheet = (SheetCells)this.sheets.T(j);

                if (sheet.sheetIndex == sheetIndex) {
                    return sheet.GetOrCreateCell(column, row, create);
                }
            }

            if (create) {
                SheetCells added = new SheetCells(sheetIndex, this);
                this.sheets.Add(added);
                return added.GetOrCreateCell(column, row, create);
            }

            return null;
        }

        /// <summary>
        /// Fetch a cell's string representation
        /// </summary>
        public string GetCellText(int sheetIndex, int column, int row) {
            Cell cell = this.GetCell(sheetIndex, column, row, false);

            if (cell != null) {
                return cell.GetText();
            }

            return null;
        }

        /// <summary>
        /// Fetch a cell's formula
        /// </summary>
        public string GetCellFormula(int sheetIndex, int column, int row) {
            Cell cell = this.GetCell(sheetIndex, column, row, false);

            if (cell != null && cell.HasFormula()) {
                return cell.GetDisplayText();
            }

            return null;
        }

        /// <summary>
        /// Fetch the node that generated a cell's value
        /// </summary>
        public ExpressionNode GetCellValue(int sheetIndex, int column, int row) {
            Cell cell = this.GetCell(sheetIndex, column, row, false);

            if (cell != null) {
                return cell.GetFormulaValue();
            }

            return null;
        }

        /// <summary>
        /// Collect the names, formulas and addresses of the named references
        /// </summary>
        public void CollectReferences(MessageList nameList, MessageList formulaList, MessageList addressList, bool includeUnresolved, bool rangesOnly) {
            // Formula text is rendered in plain mode here and the setting is restored afterwards;
            // an exception in between leaves it false.
            bool previous = showFormulas;
            showFormulas = false;

            foreach (string key in this.names.Keys()) {
                ExpressionNode node = this.names.Get(key);

                if (node is NameReferenceNode) {
                    NameReferenceNode reference = (NameReferenceNode)node;

                    // Only names that resolve to something other than an error are listed, and
                    // with rangesOnly only those pointing to a range or cell.
                    if (reference != ExpressionNode.NullRef && reference.Resolve() != ExpressionNode.NullRef && !(reference.Resolve() is ErrorNode)) {
                        if (!rangesOnly || reference.Resolve() is RangeNode || reference.Resolve() is CellReference) {
                            string name = reference.ToFormula(0, 0, 0);
                            string formula = reference.Resolve().ToFormula(0, 0, 0);

                            // Names whose text is empty or whose formula holds the invalid
                            // reference error are left out, so the three lists keep the same
                            // length.
                            if (!AttributeMatcher.IsNullOrEmpty(name) && !AttributeMatcher.IsNullOrEmpty(formula) && !formula.Contains(ErrorValue.InvalidReference.GetText())) {
                                nameList.y(name);
                                formulaList.y(formula);
                                addressList.y(((NameReferenceNode)node).GetAddress());
                            }
                        }
                    } else if (includeUnresolved) {
                        // An unresolved name is listed with its text and sheet in place of a
                        // formula.
                        nameList.Add(((NameReferenceNode)node).GetText());
                        formulaList.Add(((NameReferenceNode)node).GetSheet());
                        addressList.y(((NameReferenceNode)node).GetAddress());
                    }
                }
            }

            // restore
            showFormulas = previous;
        }

        public int CountNamedFormulas() {
            return this.names.Count();
        }

        /// <summary>
        /// Get the formula text of a named formula
        /// </summary>
        public string GetNamedFormulaText(string name) {
            if (name == null || name.Equals("")) {
                return "";
            }

            name = name.ToUpper();
            bool previous = showFormulas;

            showFormulas = false;
            string result = "";

            if (this.names.ContainsKey(name)) {
                ExpressionNode node = this.names.Get(name);

                if (node is NameReferenceNode) {
                    NameReferenceNode reference = (NameReferenceNode)node;

                    if (reference != ExpressionNode.NullRef && reference.Resolve() != ExpressionNode.NullRef) {
                        result = reference.Resolve().ToFormula(0, 0, 0);
                    }
                }
            }

            // restore
            showFormulas = previous;
            return result;
        }

        /// <summary>
        /// Get the formula text of a chart reference
        /// </summary>
        public string GetChartFormulaText(string key) {
            if (key == null || key.Equals("")) {
                return "";
            }

            bool previous = showFormulas;
            showFormulas = false;
            string result = "";

            if (this.chartNames.ContainsKey(key)) {
                ExpressionNode node = this.chartNames.Get(key);

                if (node is NameReferenceNode) {
                    NameReferenceNode reference = (NameReferenceNode)node;

                    if (reference != ExpressionNode.NullRef && reference.Resolve() != ExpressionNode.NullRef) {
                        result = reference.Resolve().ToFormula(0, 0, 0);
                    }
                }
            }

            // restore
            showFormulas = previous;
            return result;
        }

        /// <summary>
        /// Set string representation for cell location
        /// </summary>
        public void SetCellText(int sheetIndex, int column, int row, string text) {
            this.GetCell(sheetIndex, column, row, true).SetPendingText(text);

            if (this.autoRecalc) {
                this.Recalculate(false);
            }
        }

        public void SetCellRawText(int sheetIndex, int column, int row, string text) {
            this.GetCell(sheetIndex, column, row, true).SetTextDirect(text);
        }

        public void SetCellFormula(int sheetIndex, int column, int row, ExpressionNode node) {
            this.GetCell(sheetIndex, column, row, true).SetFormula(node);
        }

        /// <summary>
        /// Add a named reference
        /// </summary>
        public void DefineName(string name, string formula, bool flag, string sheet) {
            // The key is upper case to match the lookups; the sheet argument is a sheet index
            // given as text, with 0 when it does not parse.
            string key = name.ToUpper();

            // Names scoped to a sheet are keyed with the sheet name as prefix
            if (!AttributeMatcher.IsNullOrEmpty(sheet)) {
                string sheetName = host.GetSheetNameByIndex(SpreadsheetHelpers.ParseIntOrDefault(sheet, 0));

                if (!AttributeMatcher.IsNullOrEmpty(sheetName)) {
                    key = (sheetName + "!" + name).ToUpper();
                }
            }

            // The formula text is stored unparsed with a pending target and is parsed when the
            // name is first resolved.
            this.names.Set(key, new NameReferenceNode(name, ExpressionNode.PendingRef, this, formula, sheet));
        }

        /// <summary>
        /// Add a reference made in a chart
        /// </summary>
        public string RegisterChart(string formula) {
            // Keys follow the count, so "chartkey0", "chartkey1" and so on; a failed parse still
            // returns the key, which then has no entry.
            int count = chartNames.Count();

            string key = "chartkey" + count;

            bool previous = this.showFormulas;
            this.showFormulas = false;

            try {
                ExpressionNode node = this.EvaluateFormula(formula, 0);

                // The setting is restored on both the success and the error path because parsing
                // may throw.
                this.showFormulas = previous;

                if (node != ExpressionNode.NullRef) {
                    // The parsed node is reset before it is stored as the target of the chart
                    // reference.
                    node.Reset();
                    chartNames.Set(key, new NameReferenceNode(key, node, this));
                } else {
                    throw new FormulaException(508, "Unable to parse the reference or formula defined in chart {" + formula + "}.");
                }
            } catch (FormulaException ex) {
                this.showFormulas = previous;

                // A chart reference that cannot be parsed is reported and never thrown.
                this.messenger.GetContext().W(ex.GetErrorCode(), ex.GetMessage());
            }

            return key;
        }

        /// <summary>
        /// Remove a named reference
        /// </summary>
        public void RemoveNamedFormula(string name) {
            string key = name.ToUpper();

            if (names.ContainsKey(key)) {
                names.Remove(key);
            }
        }

        public void PublishEvent(ISheetLocator locator) {
            this.messenger.SetContext(locator);
        }

        /// <summary>
        /// Delete a cell and mark the cells that depend on it
        /// </summary>
        public void ClearCell(int sheetIndex, int column, int row, object value) {
            SheetCells sheet = this.FindSheet(sheetIndex);

            if (sheet != null) {
                Cell cell = sheet.GetOrCreateCell(column, row, false);

                if (cell != null && cell.dependents != null) {
                    // Any cells that are dependent must be recalculated
                    for (int i = 0; i < cell.dependents.Count; i++) {
                        Cell dependent = (Cell)cell.dependents[i];
                        dependent.state = 1;

                        if (!this.dirtyCells.Contains(dependent)) {
                            this.dirtyCells.y(dependent);
                        }
                    }
                }

                if (cell != null) {
                    sheet.RemoveCell(column, row);
                    this.dirtyCells.Remove(cell);
                    this.volatileCells.Remove(cell);
                    this.cellIndex.Remove(cell);
                }
            }

            // Cells that reference this address by key, not through a dependent list, such as
            // cells inside ranges, are queued as well.
            ItemList<Cell> matches = this.cellIndex.FindMatchingKeys(sheetIndex, column, row);

            if (matches != null) {
                for (int i = 0; i < matches.Count; i++) {
                    Cell match = matches[i];
                    match.state = 1;

                    if (!this.dirtyCells.Contains(match)) {
                        this.dirtyCells.y(match);
                    }
                }
            }

            if (this.autoRecalc) {
                this.Recalculate(false);
            }
        }

        /// <summary>
        /// Update the cells after a change of kind 1 to the rows
        /// </summary>
        public void InsertRows(int sheetIndex, int row, int count) {
            if (count <= 0) {
                return;
            }

            // Must update the values now for new refs to be calculated
            if (!isCalculated) {
                this.RefreshDirtyCells(true);
            }

            // Order matters: dependents are collected and stale cells marked while the cells are
            // still at their old positions; the shift of the cell map comes last.
            CollectDependents(sheetIndex, -1, row);

            // For inserted rows, cells from row + count on are taken as stale; the rows in between
            // are collected only as dependents.
            MarkStale(sheetIndex, -1, row + count);

            // Save information for the next group of cell calculations
            lastChange = new SourceSpan(sheetIndex, 1, row, count);

            // Clear the caches of dependent cells
            DetachFormulas(sheetIndex, -1, row);
            ResetStaleCells();

            SheetCells sheet = this.FindSheet(sheetIndex);

            if (sheet != null) {
                sheet.RemoveRowRange(row, count);
            }

            if (this.autoRecalc) {
                this.Recalculate(false);
            }
        }

        /// <summary>
        /// Update the cells after a change of kind 2 to the rows
        /// </summary>
        public void DeleteRows(int sheetIndex, int row, int count) {
            if (count <= 0) {
                return;
            }

            // Must update the values now for new refs to be calculated
            if (!isCalculated) {
                this.RefreshDirtyCells(true);
            }

            CollectDependents(sheetIndex, -1, row);

            // For deleted rows, cells from the first deleted row on are stale.
            MarkStale(sheetIndex, -1, row);

            // Save information for the next group of cell calculations
            lastChange = new SourceSpan(sheetIndex, 2, row, count);

            // Clear the caches of dependent cells
            DetachFormulas(sheetIndex, -1, row);
            ResetStaleCells();

            SheetCells sheet = this.FindSheet(sheetIndex);

            if (sheet != null) {
                sheet.ShiftRowsDown(row, count);
            }

            if (this.autoRecalc) {
                this.Recalculate(false);
            }
        }

        /// <summary>
        /// Update the cells after a change of kind 4 to the columns
        /// </summary>
        public void InsertColumns(int sheetIndex, int column, int count) {
            if (count <= 0) {
                return;
            }

            // Must update the values now for new refs to be calculated
            if (!isCalculated) {
                this.RefreshDirtyCells(true);
            }

            CollectDependents(sheetIndex, column, -1);

            // Like InsertRows, but for columns: cells from column + count on are stale.
            MarkStale(sheetIndex, column + count, -1);

            // Save information for the next group of cell calculations
            lastChange = new SourceSpan(sheetIndex, 4, column, count);

            // Clear the caches of dependent cells
            DetachFormulas(sheetIndex, column, -1);
            ResetStaleCells();

            SheetCells sheet = this.FindSheet(sheetIndex);

            if (sheet != null) {
                sheet.RemoveColumnRange(column, count);
            }

            if (this.autoRecalc) {
                this.Recalculate(false);
            }
        }

        /// <summary>
        /// Update the cells after a change of kind 3 to the columns
        /// </summary>
        public void DeleteColumns(int sheetIndex, int column, int count) {
            if (count <= 0) {
                return;
            }

            // Must update the values now for new refs to be calculated
            if (!isCalculated) {
                this.RefreshDirtyCells(true);
            }

            CollectDependents(sheetIndex, column, -1);

            MarkStale(sheetIndex, column, -1);

            // Save information for the next group of cell calculations
            lastChange = new SourceSpan(sheetIndex, 3, column, count);

            // Clear the caches of dependent cells
            DetachFormulas(sheetIndex, column, -1);
            ResetStaleCells();

            SheetCells sheet = this.FindSheet(sheetIndex);

            if (sheet != null) {
                sheet.ShiftColumnsRight(column, count);
            }

            if (this.autoRecalc) {
                this.Recalculate(false);
            }
        }

        /// <summary>
        /// Delete the worksheet
        /// </summary>
        public void RemoveSheet(int sheetIndex) {
            SheetCells sheet = this.FindSheet(sheetIndex);

            // Only the cell map of the sheet is dropped; names and dependents that point into it
            // are left as they are.
            if (sheet != null) {
                this.sheets.Remove(sheet);
            }
        }

        /// <summary>
        /// Parse the pending formulas of all cells
        /// </summary>
        public void RefreshDirtyCells(bool force) {
            // When the sheet is clean and no force is given, nothing is reparsed and the pending
            // list is dropped.
            if (!force && this.isClean) {
                this.dirtyCells.Clear();
            } else {
                for (int i = 0; i < this.sheets.o(); i++) {
                    SheetCells sheet = (SheetCells)this.sheets.T(i);

                    if (sheet != null) {
                        // The cells are copied first because parsing can change the cell map while
                        // it is enumerated.
                        MessageList cellList = new MessageList();

                        foreach (Cell cell in sheet.cells.Values()) {
                            cellList.Add(cell);
                        }

                        for (int j = 0; j < cellList.o(); j++) {
                            Cell cell = (Cell)cellList.T(j);

                            if (cancelRequested) {
                                break;
                            }

                            cell.Evaluate();
                        }
                    }
                }

                if (this.isClean) {
                    this.dirtyCells.Clear();
                }

                // The values only count as current when every cell was parsed without a cancel.
                if (!cancelRequested) {
                    this.isCalculated = true;
                }
            }
        }

        /// <summary>
        /// Parse the formula
        /// </summary>
        public ExpressionNode EvaluateFormula(string formula, int sheetIndex) {
            return this.parser.Parse(sheetIndex, 0, 0, formula);
        }
        #region Protected Methods

        /// <summary>
        /// Rebuild the formulas of the stale cells and turn the named
        /// and chart references into static values
        /// </summary>
        private void ResetStaleCells() {
            // Dirty cells are moved into the stale list so each of them is rebuilt once at the new
            // positions.
            for (int i = 0; i < this.dirtyCells.o(); i++) {
                Cell cell = (Cell)this.dirtyCells.T(i);

                if (!this.staleCells.Contains(cell)) {
                    this.staleCells.y(cell);
                }
            }

            this.dirtyCells.Clear();

            // first reset the state of the dependent cells
            for (int i = 0; i < this.staleCells.o(); i++) {
                ((Cell)this.staleCells.T(i)).Recompile();
            }

            this.staleCells.Clear();

            // now reset the global names
            foreach (ExpressionNode node in this.names.Values()) {
                try {
                    ExpressionNode target = ((NameReferenceNode)node).Resolve();

                    // A copy of each target is rebased so references shift by the last change;
                    // targets that cannot be rebased are left unchanged.
                    target = (ExpressionNode)target.Clone();
                    target = target.WithOffset(0, 0, 0);
                    ((NameReferenceNode)node).SetTarget(target);
                } catch (System.Exception) {
                }
            }

            // now reset the references made in charts
            foreach (ExpressionNode node in this.chartNames.Values()) {
                try {
                    ExpressionNode target = ((NameReferenceNode)node).Resolve();

                    target = (ExpressionNode)target.Clone();
                    target = target.WithOffset(0, 0, 0);
                    ((NameReferenceNode)node).SetTarget(target);
                } catch (System.Exception) {
                }
            }
        }

        /// <summary>
        /// Detach the formulas of the cells at or after a position
        /// </summary>
        private void DetachFormulas(int sheetIndex, int column, int row) {
            // A negative position means the whole axis: -1 for the column covers every column from
            // 0.
            column = column < 0 ? 0 : column;
            row = row < 0 ? 0 : row;

            SheetCells sheet = this.FindSheet(sheetIndex);

            if (sheet != null) {
                foreach (Cell cell in sheet.cells.Values()) {
                    if (cell.column >= column && cell.row >= row) {
                        this.cellIndex.Remove(cell);
                        cell.DetachFormula();
                    }
                }
            }
        }

        /// <summary>
        /// Collect the dependents of the cells at or after a position
        /// </summary>
        private void CollectDependents(int sheetIndex, int column, int row) {
            column = column < 0 ? 0 : column;
            row = row < 0 ? 0 : row;

            SheetCells sheet = this.FindSheet(sheetIndex);

            if (sheet != null) {
                foreach (Cell cell in sheet.cells.Values()) {
                    if (cell.column >= column && cell.row >= row && cell.dependents != null) {
                        for (int i = 0; i < cell.dependents.o(); i++) {
                            if (!this.staleCells.Contains(cell.dependents.T(i))) {
                                this.staleCells.y(cell.dependents.T(i));
                            }
                        }
                    }
                }
            }

            // Every cell in the dependency registry is also made stale, since any of them may
            // refer to the shifted area.
            IDataValueProvider registered = this.cellIndex.GetRegistrations().GetKeys();

            while (registered.HasValue()) {
                Cell cell = (Cell)registered.GetValue();

                if (!this.staleCells.Contains(cell)) {
                    this.staleCells.Add(cell);
                }
            }
        }

        /// <summary>
        /// Unregister the cells at or after a position and mark their formulas stale
        /// </summary>
        private void MarkStale(int sheetIndex, int column, int row) {
            column = column < 0 ? 0 : column;
            row = row < 0 ? 0 : row;

            SheetCells sheet = this.FindSheet(sheetIndex);

            if (sheet != null) {
                foreach (Cell cell in sheet.cells.Values()) {
                    if (cell.column >= column && cell.row >= row) {
                        this.cellIndex.Remove(cell);

                        if (cell.HasFormula() && !this.staleCells.Contains(cell)) {
                            this.staleCells.y(cell);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get the cells of a sheet
        /// </summary>
        private SheetCells FindSheet(int sheetIndex) {
            for (int i = 0; i < this.sheets.o(); i++) {
                SheetCells sheet = (SheetCells)this.sheets.T(i);

                if (sheet.sheetIndex == sheetIndex) {
                    return sheet;
                }
            }

            return null;
        }
        #endregion
        #region Nested Types

        /// <summary>
        /// The cells of one sheet, keyed by column and row
        /// </summary>
        public sealed class SheetCells {
            public LookupTable<long, Cell> cells;
            public SheetEngine owner;

            /// <summary>
            /// Sheet index
            /// </summary>
            public int sheetIndex = -1;

            public SheetCells(int sheetIndex, SheetEngine owner) {
                this.sheetIndex = sheetIndex;
                this.cells = new LookupTable<long, Cell>();
                this.owner = owner;
            }

            public long MakeKey(int column, int row) {
                // The column goes in the high 32 bits and the row in the low bits: column 2, row 5
                // gives 0x0000000200000005. A negative row would set the high bits, so rows are
                // expected to be 0 or more.
                return (long)column << 32 | row;
            }

            public bool RemoveCell(int column, int row) {
                long key = MakeKey(column, row);

                if (this.cells.ContainsKey(key)) {
                    this.cells.Remove(key);
                    return true;
                }

                return false;
            }

            public Cell GetOrCreateCell(int column, int row, bool create) {
                Cell cell = null;
                long key = MakeKey(column, row);

                if (this.cells.ContainsKey(key)) {
                    return this.cells.Get(key);
                }

                if (create) {
                    cell = new Cell(this.sheetIndex, column, row, this.owner);
                    this.cells.Set(key, cell);
                }

                return cell;
            }

            public void RemoveRowRange(int row, int count) {
                LookupTable<long, Cell> kept = new LookupTable<long, Cell>();

                foreach (Cell cell in this.cells.Values()) {
                    // Cells in [row, row + count) are removed from every list, and the cells after
                    // them are moved back by count under new keys.
                    if (cell.row >= row && cell.row < row + count) {
                        this.owner.dirtyCells.Remove(cell);
                        this.owner.volatileCells.Remove(cell);
                        this.owner.cellIndex.Remove(cell);
                    } else {
                        cell.ShiftRow(row, -count);
                        long key = MakeKey(cell.column, cell.row);
                        kept.Set(key, cell);
                    }
                }

                // A new map is built because the keys change with the positions; filling the old
                // map in place could overwrite cells that have not moved yet.
                this.cells = kept;
            }

            public void ShiftRowsDown(int row, int count) {
                LookupTable<long, Cell> kept = new LookupTable<long, Cell>();

                foreach (Cell cell in this.cells.Values()) {
                    cell.ShiftRow(row, count);
                    long key = MakeKey(cell.column, cell.row);
                    kept.Set(key, cell);
                }

                this.cells = kept;
            }

            public void RemoveColumnRange(int column, int count) {
                LookupTable<long, Cell> kept = new LookupTable<long, Cell>();

                foreach (Cell cell in this.cells.Values()) {
                    if (cell.column >= column && cell.column < column + count) {
                        this.owner.dirtyCells.Remove(cell);
                        this.owner.volatileCells.Remove(cell);
                        this.owner.cellIndex.Remove(cell);
                    } else {
                        cell.ShiftColumn(column, -count);
                        long key = MakeKey(cell.column, cell.row);
                        kept.Set(key, cell);
                    }
                }

                this.cells = kept;
            }

            public void ShiftColumnsRight(int column, int count) {
                LookupTable<long, Cell> kept = new LookupTable<long, Cell>();

                foreach (Cell cell in this.cells.Values()) {
                    cell.ShiftColumn(column, count);
                    long key = MakeKey(cell.column, cell.row);
                    kept.Set(key, cell);
                }

                this.cells = kept;
            }
        }

        /// <summary>
        /// A cell in the sheet
        /// </summary>
        public sealed partial class Cell {
            /// <summary>
            /// The formula of the cell
            /// </summary>
            public ExpressionNode formula;

            /// <summary>
            /// The formula text as rendered without formula display
            /// </summary>
            private string plainText;

            /// <summary>
            /// The formula text as rendered with formula display
            /// </summary>
            private string formulaText;

            /// <summary>
            /// The text which is set and not yet parsed
            /// </summary>
            private string pendingText;

            /// <summary>
            /// The value of the cell
            /// </summary>
            private object value;

            /// <summary>
            /// The sheet
            /// </summary>
            private SheetEngine owner;

            /// <summary>
            /// The flag for determining whether or not to reevaluate
            /// </summary>
            public byte state;

            /// <summary>
            /// Any dependent cells
            /// </summary>
            public MessageList dependents;

            /// <summary>
            /// Sheet index
            /// </summary>
            public int sheetIndex = -1;

            /// <summary>
            /// Cell row
            /// </summary>
            public int row = -1;

            /// <summary>
            /// Cell column
            /// </summary>
            public int column = -1;

            /// <summary>
            /// Create a new cell instance
            /// </summary>
            public Cell(int sheetIndex, int column, int row, SheetEngine owner) {
                this.sheetIndex = sheetIndex;
                this.column = column;
                this.row = row;
                this.owner = owner;
            }

            public void ShiftRow(int from, int count) {
                if (this.row >= from) {
                    this.row += count;
                }
            }

            public void ShiftColumn(int from, int count) {
                if (this.column >= from) {
                    this.column += count;
                }
            }

            public void SetValue(object newValue) {
                this.formula = null;
                this.plainText = null;
                this.formulaText = null;
                this.UpdateValue(newValue);
            }

            /// <summary>
            /// Store a new value and mark the cells that depend on it
            /// </summary>
            private void UpdateValue(object newValue) {
                // Storing the same value again (by Equals) does nothing, so unchanged results do
                // not queue the cells that depend on them.
                if ((newValue == null && newValue == this.value) || (newValue != null && newValue.Equals(this.value))) {
                    return;
                }

                this.value = newValue;

                // Mark cells which must be recalculated as a result of this cell's change
                if (this.dependents != null) {
                    for (int i = 0; i < this.dependents.Count; i++) {
                        Cell cell = (Cell)this.dependents[i];
                        cell.state = 1;

                        if (!this.owner.dirtyCells.Contains(cell)) {
                            this.owner.dirtyCells.y(cell);
                        }
                    }
                }

                // Cells registered for this address, such as range formulas, are queued as well as
                // direct dependents.
                ItemList<Cell> matches = this.owner.cellIndex.FindMatchingKeys(this.sheetIndex, this.column, this.row);

                if (matches != null) {
                    for (int i = 0; i < matches.Count; i++) {
                        Cell cell = matches[i];
                        cell.state = 1;

                        if (!this.owner.dirtyCells.Contains(cell)) {
                            this.owner.dirtyCells.y(cell);
                        }
                    }
                }
            }

            /// <summary>
            /// Return the current value of the cell
            /// </summary>
            public object GetValue() {
                if ((formula != null) && (this.state != 0) && (formula != ExpressionNode.NullRef)) {
                    byte current = this.state;

                    if (current == 1) {
                        // State 2 marks a cell under evaluation; meeting it again through a
                        // reference means a cycle.
                        this.state = 2; //Is currently calculating

                        object result = formula.Evaluate(column, row, sheetIndex);

                        // The sentinel leaves the cell at state 1 so it is evaluated again on a
                        // later pass, and the sentinel is returned in place of a stored value.
                        if (result != ExpressionNode.Sentinel) {
                            UpdateValue(result);

                            // Gather stats
                            if (result is ErrorValue) {
                                // The numbers passed to the host give the value type: 3 error, 2
                                // boolean, 4 text, 1 other.
                                owner.host.SetCellStyleIndex(sheetIndex, column, row, 3);
                            } else if (result is bool) {
                                owner.host.SetCellStyleIndex(sheetIndex, column, row, 2);
                            } else if (result is string) {
                                owner.host.SetCellStyleIndex(sheetIndex, column, row, 4);
                            } else {
                                owner.host.SetCellStyleIndex(sheetIndex, column, row, 1);
                            }

                            owner.host.SetCellValue(sheetIndex, column, row, FormulaHelpers.ToDisplayString(result));

                            this.state = 0;
                        } else {
                            this.state = 1;

                            return result;
                        }
                    } else if (current == 2) {
                        // Circular reference
                        UpdateValue(ErrorValue.CircularReference);
                    }
                }

                return this.value;
            }

            public bool HasFormula() {
                return formula != null;
            }

            /// <summary>
            /// Return the formula text rendered without formula display
            /// </summary>
            public string GetDisplayText() {
                if ((plainText == null) && (formula != null) && (formula != ExpressionNode.NullRef)) {
                    bool previous = this.owner.showFormulas;

                    owner.showFormulas = false;
                    plainText = formula.ToFormula(column, row, sheetIndex);

                    // restore
                    owner.showFormulas = previous;
                }

                return plainText;
            }

            /// <summary>
            /// Return the formula text rendered with formula display
            /// </summary>
            public string GetFormulaText() {
                if ((formulaText == null) && (formula != null)) {
                    bool previous = this.owner.showFormulas;

                    owner.showFormulas = true;
                    formulaText = formula.ToFormula(column, row, sheetIndex);

                    // restore
                    owner.showFormulas = previous;
                }

                return formulaText;
            }

            /// <summary>
            /// Return the string as visible from a cell selection
            /// </summary>
            public string GetText() {
                Evaluate();

                if (owner.showFormulas) {
                    return GetFormulaText();
                } else {
                    return GetDisplayText();
                }
            }

            /// <summary>
            /// Set the cell's text, to be parsed later
            /// </summary>
            public void SetPendingText(string text) {
                if (value != null) {
                    UpdateValue(null);
                }

                // Only update the cell if anything has actually changed
                if ((text == null && formula == null) || (text != null && (text.Equals(plainText) || text.Equals(formulaText) || text.Equals(this.pendingText)))) {
                    return;
                }

                this.pendingText = text;
                owner.isCalculated = false;
                owner.isClean = false;
            }

            public void SetTextDirect(string text) {
                this.plainText = this.pendingText = text;
                owner.isCalculated = false;
                owner.isClean = false;
            }

            /// <summary>
            /// Rebuild the cell formula
            /// </summary>
            public void Recompile() {
                if (formula != null) {
                    try {
                        ExpressionNode copy = (ExpressionNode)formula.Clone();

                        // The copy is rebased to the cell's current position after a shift;
                        // formulas that cannot be copied keep their old references.
                        copy = copy.WithOffset(column, row, sheetIndex);
                        SetFormula(copy);
                    } catch (System.NotSupportedException) {
                    }
                }
            }

            /// <summary>
            /// Parse the pending text of this cell
            /// </summary>
            internal void Evaluate() {
                if (this.pendingText == null || this.pendingText.Length <= 0) {
                    return;
                }

                bool previous = owner.showFormulas;

                // Parsing uses the same display mode in which the cell's text was last rendered,
                // so the text reads back the same way.
                if (plainText != null && plainText.Length > 0) {
                    owner.showFormulas = false;
                } else if (formulaText != null && formulaText.Length > 0) {
                    owner.showFormulas = true;
                }

                ExpressionNode parsed = null;

                try {
                    parsed = owner.parser.Parse(sheetIndex, column, row, this.pendingText);

                    if (parsed == ExpressionNode.NullRef) {
                        owner.messenger.GetContext().W(508, "Invalid formula: " + this.pendingText);
                    }
                } catch (FormulaException ex) {
                    if (!owner.continueOnError) {
                        // Parse errors are thrown unless errors are to be reported; when reported,
                        // parsed stays null and the cell formula is cleared.
                        owner.showFormulas = previous;
                        throw new EngineException(508, AttributeMatcher.GetMessage(ex));
                    }

                    owner.messenger.GetContext().W(ex.GetErrorCode(), AttributeMatcher.GetMessage(ex));
                }

                owner.showFormulas = previous;
                SetFormula(parsed);

                // On a parse result of NullRef the pending text is kept; it is only cleared after
                // a real formula was set.
                if (parsed != ExpressionNode.NullRef) {
                    this.pendingText = null;
                    plainText = null;
                    formulaText = null;
                }
            }

            /// <summary>
            /// Parse this cell and return its formula
            /// </summary>
            public ExpressionNode GetFormulaValue() {
                Evaluate();

                return formula;
            }

            /// <summary>
            /// Set the cell with a new formula value
            /// </summary>
            public void SetFormula(ExpressionNode node) {
                // The cell is removed from the volatile list and the registry before the new
                // formula tracks it again, so it is never registered twice.
                owner.volatileCells.Remove(this);

                // Adjust the graph of dependents
                owner.cellIndex.Remove(this);

                if (formula != null) {
                    formula.Untrack(this);
                }

                formula = node;

                if (formula != null) {
                    formula.Track(this);
                }

                // Clear the strings so they are rebuilt as requested
                plainText = null;
                formulaText = null;
                this.pendingText = null;

                if ((formula != null) && (formula != ExpressionNode.NullRef)) {
                    this.state = 1;

                    if (!owner.dirtyCells.Contains(this)) {
                        owner.dirtyCells.y(this);
                    }

                    // Only a volatile function at the top of the formula makes the cell volatile.
                    if ((formula is FunctionCallNode) && ((FunctionCallNode)formula).IsVolatile()) {
                        // Must always reevaluate this cell
                        owner.volatileCells.Add(this);
                    }
                }
            }

            /// <summary>
            /// Detach the cell from its formula
            /// </summary>
            public void DetachFormula() {
                if (formula != null) {
                    formula.Untrack(this);
                }
            }
        }
        #endregion
    }
}
