/*
 * Keeps formula cells for a set of sheets, tracks which of them need recomputing, and rebases
 * formulas when rows or columns are inserted or deleted. Text reaches a Cell through SetSource or
 * SetFormulaText. Cell.Parse turns that text into a QHe through the shared parser, and SetFormula
 * registers the result, marks the cell dirty and, when QHk.k() holds, volatile. Calculate parses
 * anything pending, then evaluates each dirty cell; every changed value marks its direct and range
 * dependents dirty in the same shared dirtyCells list. Structure changes parse first, queue the
 * affected cells, detach them and rebuild their formulas, and only then move the cells inside
 * their SheetCells map.
 */
using System;
using System.Collections.Generic;

namespace rxo150M
{
    /// <summary>
    /// Owns the sheets, the named ranges and the dirty, volatile and adjust work lists; the nested
    /// SheetCells and Cell types reach straight into its private fields, so those lists are state
    /// shared by all three types.
    /// </summary>
    internal sealed class FormulaEngine
    {
        /// <summary>
        /// Shared by DefineName and every Cell.Parse; Reset replaces it with a new instance bound
        /// to this engine.
        /// </summary>
        private QBi parser;

        /// <summary>
        /// Holds whatever SetError last stored; Calculate reads it only when a cell evaluates to
        /// QYQ.q, and Reset leaves it as it is.
        /// </summary>
        private QYi lastError;

        /// <summary>
        /// Replaced by each row or column insert or delete before formulas are adjusted, and handed
        /// out by GetLastStructureChange.
        /// </summary>
        private QBc lastStructureChange;

        /// <summary>
        /// Receives parse and evaluation errors through n().NR; Reset keeps it, so listeners added
        /// with AddListener stay attached.
        /// </summary>
        private QLQ notifier;

        /// <summary>
        /// Position index queried by sheet, row and column for cells to mark dirty when that
        /// position changes, beyond a cell's own Dependents; cells leave it on SetFormula,
        /// ClearCell, detach and deletion.
        /// </summary>
        public QBU RangeDependents;

        /// <summary>
        /// Receives each evaluated cell's type code and display text; built once from the
        /// constructor argument and kept by Reset.
        /// </summary>
        public QaS CellStore;

        /// <summary>
        /// Cells waiting for evaluation; a cell is appended only when not already present, and
        /// State is set to 1 whenever it is queued. Calculate empties the list only after a run
        /// that was not cancelled.
        /// </summary>
        private QBz dirtyCells;

        /// <summary>
        /// Formula cells that every Calculate(false) queues again, whether or not their inputs
        /// changed.
        /// </summary>
        private QBz volatileCells;

        /// <summary>
        /// Cells whose formulas must be rebuilt after a structure change; filled by
        /// CollectDependents and CollectFormulas and emptied by AdjustFormulas.
        /// </summary>
        private QBz cellsToAdjust;

        /// <summary>
        /// SheetCells instances, one per SheetIndex as created by GetCell; lookups scan it in
        /// order.
        /// </summary>
        private QBz sheets;

        /// <summary>
        /// Keyed by the upper-cased name, so lookups ignore case; entries are cast to QHG wherever
        /// they are read.
        /// </summary>
        private QLi<string, QHe> namedRanges;

        public bool Enabled = false;

        public bool UseR1C1 = false;

        /// <summary>
        /// When true, evaluation and parse errors are reported to the notifier; when false,
        /// Calculate and Cell.Parse throw QSc with code 508 instead.
        /// </summary>
        public bool ThrowOnError = false;

        /// <summary>
        /// Cleared whenever a cell's source text changes; set only by a ParseFormulas run that was
        /// not cancelled.
        /// </summary>
        public bool FormulasParsed = false;

        /// <summary>
        /// Set by a completed Calculate and cleared by any source text change; while true, a
        /// non-forced ParseFormulas does no parsing.
        /// </summary>
        public bool Calculated = false;

        /// <summary>
        /// Passed as the force argument when Calculate finds formulas still unparsed.
        /// </summary>
        public bool ForceParse = false;

        /// <summary>
        /// When true, SetFormula, ClearCell and the four row and column operations finish with
        /// Calculate(false).
        /// </summary>
        public bool AutoCalculate = false;

        /// <summary>
        /// Set by Cancel only while State is 3; loops in Calculate and ParseFormulas stop at their
        /// next check, and Calculate's finally block clears it again.
        /// </summary>
        public bool CancelRequested = false;

        /// <summary>
        /// 3 while Calculate runs and 0 otherwise; Cancel checks it.
        /// </summary>
        public int State = 0;

        public string ListSeparator = ",";

        /// <summary>
        /// Only CellStore depends on the argument; every list and index starts empty.
        /// </summary>
        public FormulaEngine(Qxo source)
        {
            CellStore = new QaS(source);
            notifier = new QLQ();
            RangeDependents = new QBU();
            parser = new QBi(this);
            dirtyCells = new QBz();
            volatileCells = new QBz();
            cellsToAdjust = new QBz();
            sheets = new QBz();
            namedRanges = new QLi<string, QHe>();
        }

        /// <summary>
        /// A full run queues every formula cell on every sheet; a partial run adds only volatile
        /// cells to whatever is already dirty. Unparsed formulas are parsed first, then each queued
        /// cell whose State is not 0 is evaluated in list order.
        /// </summary>
        public void Calculate(bool full)
        {
            State = 3;
            try
            {
                // A full run clears Calculated, so the ParseFormulas call below cannot skip
                // parsing because of an earlier completed run.
                bool flag = !full;
                if (!flag)
                {
                    Calculated = false;
                }
                flag = FormulasParsed;
                if (!flag)
                {
                    ParseFormulas(ForceParse);
                }

                if (full)
                {
                    for (int i = 0; i < sheets.V(); i++)
                    {
                        SheetCells sheet = (SheetCells)sheets.U(i);
                        flag = sheet == null;
                        if (!flag)
                        {
                            // Cells already in dirtyCells keep their place and State; only formula
                            // cells not yet listed are marked and appended.
                            foreach (Cell item in sheet.Cells.r())
                            {
                                flag = CancelRequested;
                                if (flag)
                                {
                                    break;
                                }

                                flag = !item.HasFormula();
                                if (!flag)
                                {
                                    flag = dirtyCells.Contains(item);
                                    if (!flag)
                                    {
                                        item.State = 1;
                                        dirtyCells.Add(item);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Volatile cells are queued on every partial run, whatever their inputs did.
                    for (int j = 0; j < volatileCells.V(); j++)
                    {
                        flag = CancelRequested;
                        if (flag)
                        {
                            break;
                        }

                        Cell cell = (Cell)volatileCells.U(j);
                        flag = dirtyCells.Contains(cell);
                        if (!flag)
                        {
                            cell.State = 1;
                            dirtyCells.G(cell);
                        }
                    }
                }

                // Evaluate can append dependents to dirtyCells through UpdateValue; the bound is
                // re-read on every pass, so such cells can be processed in this same run. Cells
                // evaluated earlier in the run have State 0 and are skipped.
                for (int k = 0; k < dirtyCells.V(); k++)
                {
                    flag = CancelRequested;
                    if (flag)
                    {
                        break;
                    }

                    Cell dirtyCell = (Cell)dirtyCells.U(k);
                    flag = dirtyCell.State == 0;
                    if (flag)
                    {
                        continue;
                    }

                    object obj = dirtyCell.Evaluate();
                    // Action is taken only when the result is QYQ.q and SetError has stored an
                    // error: with ThrowOnError false a QSc 508 is thrown, with it true the error
                    // goes to the notifier. Any other result needs nothing here.
                    flag = obj != QYQ.q || lastError == null || ThrowOnError;
                    if (flag)
                    {
                        flag = obj != QYQ.q || lastError == null || !ThrowOnError;
                        if (!flag)
                        {
                            notifier.n().NR(lastError.M(), lastError.V());
                        }
                    }
                    else
                    {
                        throw new QSc(508, lastError.V());
                    }
                }

                // A cancelled run keeps dirtyCells and does not set Calculated, so the cells not
                // yet reached stay queued for the next Calculate.
                flag = CancelRequested;
                if (!flag)
                {
                    dirtyCells.Clear();
                    Calculated = true;
                }
            }
            finally
            {
                // Runs even when a QSc is thrown, so a cancel request never outlives the run and
                // State always returns to 0.
                CancelRequested = false;
                State = 0;
            }
        }

        /// <summary>
        /// The only place in this engine where lastError is assigned.
        /// </summary>
        public void SetError(QYi error)
        {
            lastError = error;
        }

        /// <summary>
        /// Drops sheets, named ranges, the work lists and the range index, and builds a new parser;
        /// CellStore, the notifier and every flag, FormulasParsed and Calculated included, keep
        /// their values.
        /// </summary>
        public void Reset()
        {
            RangeDependents = new QBU();
            parser = new QBi(this);
            dirtyCells = new QBz();
            volatileCells = new QBz();
            cellsToAdjust = new QBz();
            sheets = new QBz();
            namedRanges = new QLi<string, QHe>();
        }

        /// <summary>
        /// Has no effect outside Calculate; the request is polled by the loops, not acted on
        /// immediately.
        /// </summary>
        public void Cancel()
        {
            bool flag = State == 3;
            if (flag)
            {
                CancelRequested = true;
            }
        }

        public void SetParserContext(QYf context)
        {
            parser.l(context);
        }

        public QLQ GetNotifier()
        {
            QLQ result = notifier;
            return result;
        }

        public QBc GetLastStructureChange()
        {
            QBc result = lastStructureChange;
            return result;
        }

        /// <summary>
        /// Null or empty names give null; otherwise the name is upper-cased first, so "Total" and
        /// "TOTAL" find the same entry.
        /// </summary>
        public QHe GetNamedRange(string name)
        {
            bool flag = name == null || name.Equals("");
            QHe result;
            if (flag)
            {
                result = null;
            }
            else
            {
                string key = name.ToUpper();
                flag = namedRanges.D(key);
                if (flag)
                {
                    result = namedRanges.M(key);
                }
                else
                {
                    result = null;
                }
            }

            return result;
        }

        /// <summary>
        /// Scans sheets in order. With create true, a missing sheet is added and the cell is
        /// created in it; with create false, a missing sheet or cell gives null.
        /// </summary>
        public Cell GetCell(int sheetIndex, int row, int column, bool create)
        {
            for (int i = 0; i < sheets.V(); i++)
            {
                SheetCells sheet = (SheetCells)sheets.U(i);
                if (sheet.SheetIndex == sheetIndex)
                {
                    return sheet.GetCell(row, column, create);
                }
            }

            bool flag = !create;
            Cell result;
            if (flag)
            {
                result = null;
            }
            else
            {
                SheetCells newSheet = new SheetCells(sheetIndex, this);
                sheets.Add(newSheet);
                result = newSheet.GetCell(row, column, create);
            }

            return result;
        }

        /// <summary>
        /// Gives null when the cell does not exist or has no parsed Formula; source text that has
        /// not been parsed yet counts as no formula here.
        /// </summary>
        public string GetFormulaText(int sheetIndex, int row, int column)
        {
            Cell cell = GetCell(sheetIndex, row, column, false);
            bool flag = cell == null || !cell.HasFormula();
            string result;
            if (flag)
            {
                result = null;
            }
            else
            {
                result = cell.GetFormulaText();
            }

            return result;
        }

        /// <summary>
        /// Unlike GetFormulaText, this goes through Cell.GetFormula, which parses any pending
        /// source text first.
        /// </summary>
        public QHe GetFormula(int sheetIndex, int row, int column)
        {
            Cell cell = GetCell(sheetIndex, row, column, false);
            bool flag = cell == null;
            QHe result;
            if (flag)
            {
                result = null;
            }
            else
            {
                result = cell.GetFormula();
            }

            return result;
        }

        /// <summary>
        /// Appends each named range's name text and reference text to the two lists in step, so
        /// entry i of names matches entry i of references. Entries that are QHe.A, or whose
        /// reference is QHe.A, are skipped. UseR1C1 is off while the text is produced and is then
        /// restored.
        /// </summary>
        public void GetNamedRangeDefinitions(QBz names, QBz references)
        {
            bool previousStyle = UseR1C1;
            UseR1C1 = false;
            foreach (string item in namedRanges.U())
            {
                QHG namedRange = (QHG)namedRanges.M(item);
                bool flag = namedRange == QHe.A || namedRange.Xh() == QHe.A;
                if (!flag)
                {
                    names.G(namedRange.ug(0, 0, 0));
                    references.G(namedRange.Xh().ug(0, 0, 0));
                }
            }

            UseR1C1 = previousStyle;
        }

        /// <summary>
        /// Gives an empty string for null or empty names, unknown names and entries whose reference
        /// is QHe.A; the name is matched without regard to case.
        /// </summary>
        public string GetNamedRangeReference(string name)
        {
            bool flag = name == null || name.Equals("");
            string result;
            if (flag)
            {
                result = "";
            }
            else
            {
                name = name.ToUpper();
                bool previousStyle = UseR1C1;
                UseR1C1 = false;
                string text = "";
                flag = namedRanges.D(name);
                if (flag)
                {
                    QHG namedRange = (QHG)namedRanges.M(name);
                    flag = namedRange == QHe.A || namedRange.Xh() == QHe.A;
                    if (!flag)
                    {
                        text = namedRange.Xh().ug(0, 0, 0);
                    }
                }

                UseR1C1 = previousStyle;
                result = text;
            }

            return result;
        }

        /// <summary>
        /// Only stores the text through SetSource; parsing waits for Calculate or GetFormula unless
        /// AutoCalculate starts a run here.
        /// </summary>
        public void SetFormula(int sheetIndex, int row, int column, string formula)
        {
            Cell cell = GetCell(sheetIndex, row, column, true);
            cell.SetSource(formula);
            bool flag = !AutoCalculate;
            if (!flag)
            {
                Calculate(false);
            }
        }

        /// <summary>
        /// Also stores the text as formulaText, so Cell.Parse will read it with UseR1C1 off; no
        /// recalculation is started.
        /// </summary>
        public void SetFormulaText(int sheetIndex, int row, int column, string formula)
        {
            Cell cell = GetCell(sheetIndex, row, column, true);
            cell.SetFormulaText(formula);
        }

        /// <summary>
        /// Installs an already parsed formula; SetFormula marks the cell dirty.
        /// </summary>
        public void SetParsedFormula(int sheetIndex, int row, int column, QHe formula)
        {
            Cell cell = GetCell(sheetIndex, row, column, true);
            cell.SetFormula(formula);
        }

        /// <summary>
        /// Parses the reference with UseR1C1 off and stores a QHG under the upper-cased name,
        /// keeping the original spelling inside the QHG. A duplicate name without replace, or an
        /// unparsable reference, raises QYi inside the try, so both reach the notifier rather than
        /// the caller.
        /// </summary>
        public void DefineName(string name, string reference, bool replace)
        {
            bool previousStyle = UseR1C1;
            UseR1C1 = false;
            try
            {
                QHe formula = Parse(reference);
                // The style is restored straight after parsing, before anything can throw, and
                // again in the catch block.
                UseR1C1 = previousStyle;
                bool flag = formula != QHe.A;
                if (flag)
                {
                    formula.Xj();
                    string key = name.ToUpper();
                    flag = namedRanges.D(key);
                    if (flag)
                    {
                        flag = !replace;
                        if (flag)
                        {
                            throw new QYi(QYe.N, "A named range with this name already exists.");
                        }

                        // With replace set, the old entry is removed before the new one is added
                        // under the same key.
                        namedRanges.O(key);
                    }

                    namedRanges.D(key, new QHG(name, formula, this));
                }
                else
                {
                    throw new QYi(508, "Unable to parse the reference or formula defined by {" + name + "}.");
                }
            }
            catch (QYi ex)
            {
                UseR1C1 = previousStyle;
                notifier.n().NR(ex.M(), ex.V());
            }
        }

        /// <summary>
        /// Ignores case like the lookups; an unknown name is ignored.
        /// </summary>
        public void RemoveName(string name)
        {
            string key = name.ToUpper();
            bool flag = namedRanges.D(key);
            if (flag)
            {
                namedRanges.O(key);
            }
        }

        public void AddListener(QaY listener)
        {
            notifier.W(listener);
        }

        /// <summary>
        /// Marks the cell's direct dependents dirty, removes the cell from its sheet, from the
        /// dirty and volatile lists and from the range index, then marks the range dependents of
        /// the position dirty.
        /// </summary>
        public void ClearCell(int sheetIndex, int row, int column, object value)
        {
            SheetCells sheet = FindSheet(sheetIndex);
            bool flag = sheet != null;
            if (flag)
            {
                Cell cell = sheet.GetCell(row, column, false);
                flag = cell != null && cell.Dependents != null;
                if (flag)
                {
                    for (int i = 0; i < cell.Dependents.Count; i++)
                    {
                        Cell dependent = (Cell)cell.Dependents[i];
                        dependent.State = 1;
                        flag = dirtyCells.Contains(dependent);
                        if (!flag)
                        {
                            dirtyCells.G(dependent);
                        }
                    }
                }

                flag = cell != null;
                if (flag)
                {
                    sheet.Remove(row, column);
                    dirtyCells.p(cell);
                    volatileCells.Remove(cell);
                    RangeDependents.e(cell);
                }
            }

            // Looked up by position even when no sheet or cell existed, so cells registered for
            // this position are still recomputed.
            List<Cell> list = RangeDependents.e(sheetIndex, row, column);
            flag = list != null;
            if (flag)
            {
                for (int j = 0; j < list.Count; j++)
                {
                    Cell rangeDependent = list[j];
                    rangeDependent.State = 1;
                    flag = dirtyCells.Contains(rangeDependent);
                    if (!flag)
                    {
                        dirtyCells.G(rangeDependent);
                    }
                }
            }

            flag = !AutoCalculate;
            if (!flag)
            {
                Calculate(false);
            }
        }

        /// <summary>
        /// Order matters: dependents of everything from column onwards are queued, formula cells
        /// right of the deleted band are queued, the change is recorded, affected cells are
        /// detached and rebuilt, and only then are cells moved. Deleting 2 columns at 3 queues
        /// dependents of columns 3 and up, queues formula cells in columns 5 and up, then drops
        /// columns 3 and 4 and moves column 5 to 3.
        /// </summary>
        public void DeleteColumns(int sheetIndex, int column, int count)
        {
            bool flag = count <= 0;
            if (!flag)
            {
                flag = FormulasParsed;
                if (!flag)
                {
                    // Adjustment works on parsed formulas, so pending source text is parsed first,
                    // with force.
                    ParseFormulas(true);
                }

                // -1 is clamped to 0 by the helpers, so every row of the sheet takes part.
                CollectDependents(sheetIndex, -1, column);
                CollectFormulas(sheetIndex, -1, column + count);
                // Kind code 1 here; InsertColumns uses 2, InsertRows 3 and DeleteRows 4. It is
                // stored before AdjustFormulas, so it is already in place while formulas are
                // rebuilt.
                lastStructureChange = new QBc(sheetIndex, 1, column, count);
                DetachFormulas(sheetIndex, -1, column);
                // Formulas are rebuilt while cells still have their old coordinates, which Adjust
                // passes to uu.
                AdjustFormulas();
                SheetCells sheet = FindSheet(sheetIndex);
                flag = sheet != null;
                if (flag)
                {
                    // Cells are moved last, after their formulas have been rebuilt.
                    sheet.DeleteColumns(column, count);
                }

                flag = !AutoCalculate;
                if (!flag)
                {
                    Calculate(false);
                }
            }
        }

        /// <summary>
        /// Same sequence as DeleteColumns, but formula cells are collected from column itself,
        /// because every cell there moves right by count.
        /// </summary>
        public void InsertColumns(int sheetIndex, int column, int count)
        {
            bool flag = count <= 0;
            if (!flag)
            {
                flag = FormulasParsed;
                if (!flag)
                {
                    ParseFormulas(true);
                }

                CollectDependents(sheetIndex, -1, column);
                CollectFormulas(sheetIndex, -1, column);
                lastStructureChange = new QBc(sheetIndex, 2, column, count);
                DetachFormulas(sheetIndex, -1, column);
                AdjustFormulas();
                SheetCells sheet = FindSheet(sheetIndex);
                flag = sheet != null;
                if (flag)
                {
                    sheet.InsertColumns(column, count);
                }

                flag = !AutoCalculate;
                if (!flag)
                {
                    Calculate(false);
                }
            }
        }

        /// <summary>
        /// Row counterpart of DeleteColumns: deleting 3 rows at 10 queues formula cells from row 13
        /// and finally moves row 13 to row 10.
        /// </summary>
        public void DeleteRows(int sheetIndex, int row, int count)
        {
            bool flag = count <= 0;
            if (!flag)
            {
                flag = FormulasParsed;
                if (!flag)
                {
                    ParseFormulas(true);
                }

                CollectDependents(sheetIndex, row, -1);
                CollectFormulas(sheetIndex, row + count, -1);
                lastStructureChange = new QBc(sheetIndex, 4, row, count);
                DetachFormulas(sheetIndex, row, -1);
                AdjustFormulas();
                SheetCells sheet = FindSheet(sheetIndex);
                flag = sheet != null;
                if (flag)
                {
                    sheet.DeleteRows(row, count);
                }

                flag = !AutoCalculate;
                if (!flag)
                {
                    Calculate(false);
                }
            }
        }

        /// <summary>
        /// Row counterpart of InsertColumns; cells at row and below move down by count.
        /// </summary>
        public void InsertRows(int sheetIndex, int row, int count)
        {
            bool flag = count <= 0;
            if (!flag)
            {
                flag = FormulasParsed;
                if (!flag)
                {
                    ParseFormulas(true);
                }

                CollectDependents(sheetIndex, row, -1);
                CollectFormulas(sheetIndex, row, -1);
                lastStructureChange = new QBc(sheetIndex, 3, row, count);
                DetachFormulas(sheetIndex, row, -1);
                AdjustFormulas();
                SheetCells sheet = FindSheet(sheetIndex);
                flag = sheet != null;
                if (flag)
                {
                    sheet.InsertRows(row, count);
                }

                flag = !AutoCalculate;
                if (!flag)
                {
                    Calculate(false);
                }
            }
        }

        /// <summary>
        /// Only the SheetCells entry is dropped; an unknown index does nothing.
        /// </summary>
        public void RemoveSheet(int sheetIndex)
        {
            SheetCells sheet = FindSheet(sheetIndex);
            bool flag = sheet != null;
            if (flag)
            {
                sheets.p(sheet);
            }
        }

        /// <summary>
        /// Parses only when forced or when the last Calculate did not complete; otherwise it just
        /// empties dirtyCells. When a forced parse runs on an already calculated engine, the dirty
        /// marks that SetFormula adds during parsing are discarded as well.
        /// </summary>
        public void ParseFormulas(bool force)
        {
            bool flag = force || !Calculated;
            if (flag)
            {
                for (int i = 0; i < sheets.V(); i++)
                {
                    SheetCells sheet = (SheetCells)sheets.U(i);
                    flag = sheet != null;
                    if (flag)
                    {
                        // Cells are copied into a separate list before any is parsed, so parsing
                        // works from a fixed set even if the sheet map is replaced meanwhile.
                        QBz snapshot = new QBz();
                        System.Collections.Generic.IEnumerator<Cell> enumerator = sheet.Cells.r().GetEnumerator();
                        try
                        {
                            while (enumerator.MoveNext())
                            {
                                Cell item = enumerator.Current;
                                snapshot.Add(item);
                            }
                        }
                        finally
                        {
                            flag = enumerator == null;
                            if (!flag)
                            {
                                enumerator.Dispose();
                            }
                        }

                        for (int j = 0; j < snapshot.V(); j++)
                        {
                            Cell cell = (Cell)snapshot.U(j);
                            // A cancel breaks this sheet's loop; later sheets break on their first
                            // cell, and FormulasParsed stays false.
                            flag = CancelRequested;
                            if (flag)
                            {
                                break;
                            }

                            cell.Parse();
                        }
                    }
                }

                flag = !Calculated;
                if (!flag)
                {
                    dirtyCells.Clear();
                }

                flag = CancelRequested;
                if (!flag)
                {
                    FormulasParsed = true;
                }
            }
            else
            {
                dirtyCells.Clear();
            }
        }

        /// <summary>
        /// Moves everything dirty into cellsToAdjust without duplicates, empties dirtyCells,
        /// rebuilds each queued cell's formula, then rebuilds every named range reference.
        /// SetFormula puts each rebuilt cell back into dirtyCells with State 1, so the next
        /// Calculate evaluates it.
        /// </summary>
        private void AdjustFormulas()
        {
            for (int i = 0; i < dirtyCells.V(); i++)
            {
                Cell cell = (Cell)dirtyCells.U(i);
                bool flag = !cellsToAdjust.Contains(cell);
                if (flag)
                {
                    cellsToAdjust.G(cell);
                }
            }

            // Cleared before the Adjust loop, because each Adjust adds its cell back to
            // dirtyCells.
            dirtyCells.Clear();
            for (int j = 0; j < cellsToAdjust.V(); j++)
            {
                ((Cell)cellsToAdjust.U(j)).Adjust();
            }

            cellsToAdjust.Clear();
            // Each named range reference is rebuilt on a clone at origin 0,0,0. Exceptions are
            // swallowed per entry, so a failing name keeps its old reference and the remaining
            // names are still processed.
            System.Collections.Generic.IEnumerator<QHe> enumerator = namedRanges.r().GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    QHe current = enumerator.Current;
                    try
                    {
                        QHe reference = ((QHG)current).Xh();
                        reference = (QHe)reference.Clone();
                        reference = reference.uu(0, 0, 0);
                        ((QHG)current).O(reference);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            finally
            {
                bool flag = enumerator == null;
                if (!flag)
                {
                    enumerator.Dispose();
                }
            }
        }

        /// <summary>
        /// A negative row or column acts as 0. Every cell at or beyond both bounds leaves the range
        /// index and has Detach called, before its formula is rebuilt or the cell is dropped.
        /// </summary>
        private void DetachFormulas(int sheetIndex, int row, int column)
        {
            row = ((row < 0) ? 0 : row);
            column = ((column < 0) ? 0 : column);
            SheetCells sheet = FindSheet(sheetIndex);
            bool flag = sheet != null;
            if (flag)
            {
                System.Collections.Generic.IEnumerator<Cell> enumerator = sheet.Cells.r().GetEnumerator();
                try
                {
                    while (enumerator.MoveNext())
                    {
                        Cell current = enumerator.Current;
                        flag = current.Row >= row && current.Column >= column;
                        if (flag)
                        {
                            RangeDependents.e(current);
                            current.Detach();
                        }
                    }
                }
                finally
                {
                    flag = enumerator == null;
                    if (!flag)
                    {
                        enumerator.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Queues the direct Dependents of every cell at or beyond both bounds, then every cell
        /// that RangeDependents.e() yields.
        /// </summary>
        private void CollectDependents(int sheetIndex, int row, int column)
        {
            row = ((row < 0) ? 0 : row);
            column = ((column < 0) ? 0 : column);
            SheetCells sheet = FindSheet(sheetIndex);
            bool flag = sheet != null;
            if (flag)
            {
                System.Collections.Generic.IEnumerator<Cell> enumerator = sheet.Cells.r().GetEnumerator();
                try
                {
                    while (enumerator.MoveNext())
                    {
                        Cell current = enumerator.Current;
                        flag = current.Row >= row && current.Column >= column;
                        if (flag)
                        {
                            flag = current.Dependents == null;
                            if (flag)
                            {
                                continue;
                            }

                            // Dependents can live on any sheet; only the cell being scanned has to
                            // be inside the bounds.
                            for (int i = 0; i < current.Dependents.V(); i++)
                            {
                                flag = cellsToAdjust.Contains(current.Dependents.U(i));
                                if (!flag)
                                {
                                    cellsToAdjust.G(current.Dependents.U(i));
                                }
                            }
                        }
                    }
                }
                finally
                {
                    flag = enumerator == null;
                    if (!flag)
                    {
                        enumerator.Dispose();
                    }
                }
            }

            // This second pass adds range-registered cells with no position or sheet filter
            // applied here.
            System.Collections.IEnumerator enumerator2 = QSk.W(RangeDependents.e());
            while (enumerator2.MoveNext())
            {
                Cell value = (Cell)enumerator2.Current;
                flag = cellsToAdjust.Contains(value);
                if (!flag)
                {
                    cellsToAdjust.Add(value);
                }
            }
        }

        private void CollectFormulas(int sheetIndex, int row, int column)
        {
            row = ((row < 0) ? 0 : row);
            column = ((column < 0) ? 0 : column);
            SheetCells sheet = FindSheet(sheetIndex);
            bool flag = sheet != null;
            if (flag)
            {
                System.Collections.Generic.IEnumerator<Cell> enumerator = sheet.Cells.r().GetEnumerator();
                try
                {
                    while (enumerator.MoveNext())
                    {
                        Cell current = enumerator.Current;
                        flag = current.Row >= row && current.Column >= column;
                        if (flag)
                        {
                            // Every cell at or beyond the bounds leaves the range index, with or
                            // without a formula.
                            RangeDependents.e(current);
                            // Cells with a formula are queued so that Adjust rebases them; they are
                            // removed from the range index here and are re-registered later when
                            // Adjust calls SetFormula.
                            flag = current.HasFormula();
                            if (flag)
                            {
                                flag = cellsToAdjust.Contains(current);
                                if (!flag)
                                {
                                    cellsToAdjust.G(current);
                                }
                            }
                        }
                    }
                }
                finally
                {
                    flag = enumerator == null;
                    if (!flag)
                    {
                        enumerator.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Same scan as GetCell, but it never creates a sheet.
        /// </summary>
        private SheetCells FindSheet(int sheetIndex)
        {
            for (int i = 0; i < sheets.V(); i++)
            {
                SheetCells sheet = (SheetCells)sheets.U(i);
                bool flag = sheet.SheetIndex == sheetIndex;
                if (flag)
                {
                    return sheet;
                }
            }

            return null;
        }

        /// <summary>
        /// Parses with origin row 0, column 0; DefineName is its caller.
        /// </summary>
        private QHe Parse(string text)
        {
            QHe result = parser.A(0, 0, text);
            return result;
        }

        /// <summary>
        /// Cells of one sheet keyed by packed row and column; since the key depends on position,
        /// every operation that moves cells rebuilds the whole map.
        /// </summary>
        public sealed class SheetCells
        {
            /// <summary>
            /// Replaced wholesale by the four structure methods, so a reference taken earlier then
            /// points at the old map.
            /// </summary>
            public QLi<long, Cell> Cells;

            public FormulaEngine Engine;

            public int SheetIndex = -1;

            public SheetCells(int sheetIndex, FormulaEngine engine)
            {
                SheetIndex = sheetIndex;
                Cells = new QLi<long, Cell>();
                Engine = engine;
            }

            /// <summary>
            /// Row goes in the upper 32 bits and column in the lower: row 2, column 5 gives 2 ×
            /// 4294967296 + 5 = 8589934597.
            /// </summary>
            public long MakeKey(int row, int column)
            {
                long result = ((long)row << 32) | column;
                return result;
            }

            /// <summary>
            /// Returns false when no cell is stored at that position.
            /// </summary>
            public bool Remove(int row, int column)
            {
                long key = MakeKey(row, column);
                bool flag = Cells.D(key);
                bool result;
                if (flag)
                {
                    Cells.O(key);
                    result = true;
                }
                else
                {
                    result = false;
                }

                return result;
            }

            /// <summary>
            /// Returns the stored cell, a new cell added to the map when create is true, or null.
            /// </summary>
            public Cell GetCell(int row, int column, bool create)
            {
                Cell cell = null;
                long key = MakeKey(row, column);
                bool flag = Cells.D(key);
                Cell result;
                if (flag)
                {
                    result = Cells.M(key);
                }
                else
                {
                    flag = create;
                    if (flag)
                    {
                        cell = new Cell(SheetIndex, row, column, Engine);
                        Cells.D(key, cell);
                    }

                    result = cell;
                }

                return result;
            }

            /// <summary>
            /// Cells in columns column to column + count - 1 are dropped and taken out of the
            /// engine's dirty, volatile and range lists; the others get offset -count, which
            /// ShiftColumn applies only at or past column. For 2 at column 3, column 4 is dropped,
            /// column 7 becomes 5 and column 1 stays.
            /// </summary>
            public void DeleteColumns(int column, int count)
            {
                QLi<long, Cell> newCells = new QLi<long, Cell>();
                System.Collections.Generic.IEnumerator<Cell> enumerator = Cells.r().GetEnumerator();
                try
                {
                    while (enumerator.MoveNext())
                    {
                        Cell current = enumerator.Current;
                        bool flag = current.Column >= column && current.Column < column + count;
                        if (flag)
                        {
                            Engine.dirtyCells.p(current);
                            Engine.volatileCells.p(current);
                            Engine.RangeDependents.e(current);
                            continue;
                        }

                        current.ShiftColumn(column, -count);
                        long key = MakeKey(current.Row, current.Column);
                        newCells.D(key, current);
                    }
                }
                finally
                {
                    bool flag = enumerator == null;
                    if (!flag)
                    {
                        enumerator.Dispose();
                    }
                }

                // The rebuilt map replaces the old one only after the enumeration has finished.
                Cells = newCells;
            }

            /// <summary>
            /// Every cell at column or beyond moves right by count and none is dropped; inserting 2
            /// at column 3 moves column 3 to 5 and leaves column 2.
            /// </summary>
            public void InsertColumns(int column, int count)
            {
                QLi<long, Cell> newCells = new QLi<long, Cell>();
                System.Collections.Generic.IEnumerator<Cell> enumerator = Cells.r().GetEnumerator();
                try
                {
                    while (enumerator.MoveNext())
                    {
                        Cell current = enumerator.Current;
                        current.ShiftColumn(column, count);
                        long key = MakeKey(current.Row, current.Column);
                        newCells.D(key, current);
                    }
                }
                finally
                {
                    bool flag = enumerator == null;
                    if (!flag)
                    {
                        enumerator.Dispose();
                    }
                }

                Cells = newCells;
            }

            /// <summary>
            /// Row counterpart of DeleteColumns: deleting 1 row at 4 drops row 4, moves row 9 to 8
            /// and leaves row 3.
            /// </summary>
            public void DeleteRows(int row, int count)
            {
                QLi<long, Cell> newCells = new QLi<long, Cell>();
                System.Collections.Generic.IEnumerator<Cell> enumerator = Cells.r().GetEnumerator();
                try
                {
                    while (enumerator.MoveNext())
                    {
                        Cell current = enumerator.Current;
                        bool flag = current.Row >= row && current.Row < row + count;
                        if (flag)
                        {
                            Engine.dirtyCells.p(current);
                            Engine.volatileCells.p(current);
                            Engine.RangeDependents.e(current);
                            continue;
                        }

                        current.ShiftRow(row, -count);
                        long key = MakeKey(current.Row, current.Column);
                        newCells.D(key, current);
                    }
                }
                finally
                {
                    bool flag = enumerator == null;
                    if (!flag)
                    {
                        enumerator.Dispose();
                    }
                }

                Cells = newCells;
            }

            /// <summary>
            /// Row counterpart of InsertColumns: inserting 2 rows at 5 moves row 5 to 7.
            /// </summary>
            public void InsertRows(int row, int count)
            {
                QLi<long, Cell> newCells = new QLi<long, Cell>();
                System.Collections.Generic.IEnumerator<Cell> enumerator = Cells.r().GetEnumerator();
                try
                {
                    while (enumerator.MoveNext())
                    {
                        Cell current = enumerator.Current;
                        current.ShiftRow(row, count);
                        long key = MakeKey(current.Row, current.Column);
                        newCells.D(key, current);
                    }
                }
                finally
                {
                    bool flag = enumerator == null;
                    if (!flag)
                    {
                        enumerator.Dispose();
                    }
                }

                Cells = newCells;
            }
        }

        /// <summary>
        /// One cell with either a formula or a plain value. State is 0 when up to date, 1 while
        /// waiting for evaluation and 2 while its own evaluation is running.
        /// </summary>
        public sealed class Cell
        {
            /// <summary>
            /// Null for plain values; it can also be QHe.A, which SetFormula stores but never
            /// queues.
            /// </summary>
            public QHe Formula;

            /// <summary>
            /// Cached text of the parsed formula made by GetFormulaText, or text stored by
            /// SetFormulaText; when present, Parse runs with UseR1C1 off.
            /// </summary>
            private string formulaText;

            /// <summary>
            /// When present and formulaText is empty, Parse switches UseR1C1 on.
            /// </summary>
            private string alternateText;

            /// <summary>
            /// Text waiting to be parsed; Parse does nothing while it is null or empty.
            /// </summary>
            private string sourceText;

            /// <summary>
            /// Last stored result; UpdateValue replaces it only when the new value differs.
            /// </summary>
            private object value;

            private FormulaEngine engine;

            public byte State;

            /// <summary>
            /// Cells marked dirty whenever this cell's value changes; it may be null.
            /// </summary>
            public QBz Dependents;

            /// <summary>
            /// Position fields are changed in place by ShiftRow and ShiftColumn, so the owning map
            /// has to be rebuilt afterwards.
            /// </summary>
            public int Sheet = -1;

            public int Column = -1;

            public int Row = -1;

            public Cell(int sheetIndex, int row, int column, FormulaEngine owner)
            {
                Sheet = sheetIndex;
                Row = row;
                Column = column;
                engine = owner;
            }

            /// <summary>
            /// Moves the cell by offset only when it sits at or past start; deletions pass a
            /// negative offset.
            /// </summary>
            public void ShiftColumn(int start, int offset)
            {
                bool flag = Column >= start;
                if (flag)
                {
                    Column += offset;
                }
            }

            public void ShiftRow(int start, int offset)
            {
                bool flag = Row >= start;
                if (flag)
                {
                    Row += offset;
                }
            }

            /// <summary>
            /// Turns the cell into a plain value: the formula and its cached texts are dropped, and
            /// the value goes through UpdateValue so dependents are marked.
            /// </summary>
            public void SetValue(object newValue)
            {
                Formula = null;
                formulaText = null;
                alternateText = null;
                UpdateValue(newValue);
            }

            /// <summary>
            /// Equal values, or null replacing null, change nothing and mark no dependents, which
            /// stops recalculation from spreading past unchanged results. Otherwise direct
            /// Dependents and range dependents of this position get State 1 and are appended to
            /// dirtyCells once each.
            /// </summary>
            private void UpdateValue(object newValue)
            {
                bool flag = (newValue == null && newValue == value) || (newValue != null && newValue.Equals(value));
                if (!flag)
                {
                    value = newValue;
                    flag = Dependents != null;
                    if (flag)
                    {
                        for (int i = 0; i < Dependents.Count; i++)
                        {
                            Cell dependent = (Cell)Dependents[i];
                            dependent.State = 1;
                            flag = engine.dirtyCells.Contains(dependent);
                            if (!flag)
                            {
                                engine.dirtyCells.G(dependent);
                            }
                        }
                    }

                    List<Cell> list = engine.RangeDependents.e(Sheet, Row, Column);
                    flag = list != null;
                    if (flag)
                    {
                        for (int k = 0; k < list.Count; k++)
                        {
                            Cell rangeDependent = list[k];
                            rangeDependent.State = 1;
                            flag = engine.dirtyCells.Contains(rangeDependent);
                            if (!flag)
                            {
                                engine.dirtyCells.G(rangeDependent);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// QYQ.q and QYQ.g give an empty string and other QYQ values their p() text; a QGz with
            /// Y() above 1 shows QYQ.X's text, otherwise its first item or an empty string;
            /// anything else goes through QYU.e.
            /// </summary>
            public string GetText()
            {
                bool flag = value is QYQ;
                string result;
                if (flag)
                {
                    flag = value == QYQ.q || value == QYQ.g;
                    if (flag)
                    {
                        result = "";
                    }
                    else
                    {
                        result = ((QYQ)value).p();
                    }
                }
                else
                {
                    flag = value is QGz;
                    if (flag)
                    {
                        QGz array = (QGz)value;
                        flag = array.Y() > 1;
                        if (flag)
                        {
                            result = QYQ.X.p();
                        }
                        else
                        {
                            object[] items = array.A(false);
                            flag = items.Length == 0;
                            if (flag)
                            {
                                result = "";
                            }
                            else
                            {
                                result = ((items[0] == null) ? "" : items[0].ToString());
                            }
                        }
                    }
                    else
                    {
                        result = QYU.e(value);
                    }
                }

                return result;
            }

            public object Evaluate()
            {
                // With no formula, a QHe.A formula or State 0, the stored value is returned
                // without evaluating.
                bool flag = Formula == null || State == 0 || Formula == QHe.A;
                if (!flag)
                {
                    switch (State)
                    {
                        // Reached when Evaluate runs on this cell again before its own evaluation
                        // has reset State; the cell takes QYQ.g as its value instead of evaluating
                        // again.
                        case 2:
                            UpdateValue(QYQ.g);
                            break;
                        case 1:
                            // State 2 is set before evaluating, so a repeat call during this
                            // evaluation lands in case 2.
                            State = 2;
                            object obj = Formula.V(Row, Column, Sheet);
                            // QHe.bsp is never stored: State goes back to 1 so the cell stays
                            // queued, and the marker itself is returned to the caller.
                            flag = obj != QHe.bsp;
                            if (flag)
                            {
                                UpdateValue(obj);
                                flag = obj is QYQ;
                                if (flag)
                                {
                                    // Type codes sent to CellStore: 3 for QYQ results, 2 for bool,
                                    // 4 for string and 1 for anything else, null included.
                                    engine.CellStore.r(Sheet, Row, Column, 3);
                                }
                                else
                                {
                                    flag = obj is bool;
                                    if (flag)
                                    {
                                        engine.CellStore.r(Sheet, Row, Column, 2);
                                    }
                                    else
                                    {
                                        flag = obj is string;
                                        if (flag)
                                        {
                                            engine.CellStore.r(Sheet, Row, Column, 4);
                                        }
                                        else
                                        {
                                            engine.CellStore.r(Sheet, Row, Column, 1);
                                        }
                                    }
                                }

                                // The text is built from the value just stored, so it matches what
                                // GetText gives afterwards.
                                engine.CellStore.Q(Sheet, Row, Column, GetText());
                                State = 0;
                            }
                            else
                            {
                                State = 1;
                                object result = obj;
                                return result;
                            }

                            break;
                    }
                }

                object result2 = value;
                return result2;
            }

            public bool HasFormula()
            {
                bool result = Formula != null;
                return result;
            }

            /// <summary>
            /// Renders Formula at this cell's position with UseR1C1 off and caches the text until
            /// SetFormula clears it; the cached or stored text is returned as is and can be null.
            /// </summary>
            public string GetFormulaText()
            {
                bool flag = formulaText == null && Formula != null && Formula != QHe.A;
                if (flag)
                {
                    bool previousStyle = engine.UseR1C1;
                    engine.UseR1C1 = false;
                    formulaText = Formula.ug(Row, Column, Sheet);
                    engine.UseR1C1 = previousStyle;
                }

                string result = formulaText;
                return result;
            }

            /// <summary>
            /// Clears any stored value first, which marks dependents dirty. The text is kept for
            /// parsing only when it differs from all three cached texts, and null while a formula
            /// exists also counts as a change. Passing "=A1+1" when formulaText already holds it
            /// leaves the engine flags untouched.
            /// </summary>
            public void SetSource(string text)
            {
                bool flag = value != null;
                if (flag)
                {
                    UpdateValue(null);
                }

                flag = (text != null || Formula != null) && (text == null || (!text.Equals(formulaText) && !text.Equals(alternateText) && !text.Equals(sourceText)));
                if (flag)
                {
                    sourceText = text;
                    engine.FormulasParsed = false;
                    engine.Calculated = false;
                }
            }

            /// <summary>
            /// Unlike SetSource, this always resets the engine flags and leaves the stored value
            /// alone.
            /// </summary>
            public void SetFormulaText(string text)
            {
                formulaText = (sourceText = text);
                engine.FormulasParsed = false;
                engine.Calculated = false;
            }

            /// <summary>
            /// Works on a clone, so the current Formula is still intact when SetFormula passes it
            /// to Xj; uu receives the cell's current coordinates. A NotSupportedException is
            /// swallowed, and one raised before SetFormula leaves the formula unchanged.
            /// </summary>
            public void Adjust()
            {
                bool flag = Formula != null;
                if (flag)
                {
                    try
                    {
                        QHe adjusted = (QHe)Formula.Clone();
                        adjusted = adjusted.uu(Row, Column, Sheet);
                        SetFormula(adjusted);
                    }
                    catch (NotSupportedException)
                    {
                    }
                }
            }

            /// <summary>
            /// Chooses UseR1C1 from the cached texts, parses sourceText at this cell's row and
            /// column, and installs the result through SetFormula even when it is QHe.A. With
            /// ThrowOnError false a QYi becomes a QSc 508 once the style is restored; with it true
            /// the error is reported, parsed stays null and SetFormula(null) removes the formula.
            /// </summary>
            internal void Parse()
            {
                bool flag = sourceText == null || sourceText.Length <= 0;
                if (!flag)
                {
                    bool previousStyle = engine.UseR1C1;
                    // formulaText takes precedence over alternateText; with neither, the engine's
                    // current style is used.
                    flag = formulaText != null && formulaText.Length > 0;
                    if (flag)
                    {
                        engine.UseR1C1 = false;
                    }
                    else
                    {
                        flag = alternateText != null && alternateText.Length > 0;
                        if (flag)
                        {
                            engine.UseR1C1 = true;
                        }
                    }

                    QHe parsed = null;
                    try
                    {
                        parsed = engine.parser.A(Row, Column, sourceText);
                        flag = parsed == QHe.A;
                        if (flag)
                        {
                            engine.notifier.n().NR(508, "Invalid formula: " + sourceText);
                        }
                    }
                    catch (QYi ex)
                    {
                        flag = engine.ThrowOnError;
                        if (!flag)
                        {
                            engine.UseR1C1 = previousStyle;
                            throw new QSc(508, ex.V());
                        }

                        engine.notifier.n().NR(ex.M(), ex.V());
                    }

                    engine.UseR1C1 = previousStyle;
                    SetFormula(parsed);
                    flag = parsed != QHe.A;
                    if (flag)
                    {
                        sourceText = null;
                        formulaText = null;
                        alternateText = null;
                    }
                }
            }

            /// <summary>
            /// Parses pending source text first; a parse that returns normally leaves sourceText
            /// null, so repeat calls do not parse again.
            /// </summary>
            public QHe GetFormula()
            {
                Parse();
                QHe result = Formula;
                return result;
            }

            /// <summary>
            /// Drops this cell's volatile and range registrations, calls Xj on the old formula and
            /// XN on the new one, and clears the cached texts. Null or QHe.A stop there, leaving
            /// the cell neither queued nor volatile; any other formula gets State 1, is queued
            /// once, and joins volatileCells when it is a QHk whose k() is true.
            /// </summary>
            public void SetFormula(QHe formula)
            {
                // Removing first lets a cell that stays volatile be added again below without
                // appearing twice.
                engine.volatileCells.p(this);
                engine.RangeDependents.e(this);
                bool flag = Formula != null;
                if (flag)
                {
                    Formula.Xj(this);
                }

                Formula = formula;
                flag = Formula != null;
                if (flag)
                {
                    Formula.XN(this);
                }

                formulaText = null;
                alternateText = null;
                sourceText = null;
                flag = Formula != null && Formula != QHe.A;
                if (!flag)
                {
                    return;
                }

                State = 1;
                flag = !engine.dirtyCells.Contains(this);
                if (flag)
                {
                    engine.dirtyCells.G(this);
                }

                flag = Formula is QHk && ((QHk)Formula).k();
                if (flag)
                {
                    engine.volatileCells.Add(this);
                }
            }

            /// <summary>
            /// Makes the same Xj call that SetFormula makes on an outgoing formula, but keeps
            /// Formula in place so Adjust can still clone it.
            /// </summary>
            public void Detach()
            {
                bool flag = Formula != null;
                if (flag)
                {
                    Formula.Xj(this);
                }
            }
        }
    }
}
