/*
 * Turns a stream of JSON parser events into tabular records, and builds JSON text from
 * slash-separated paths. JsonRowParser receives start, value and end callbacks through
 * IJsonParserHandler. It tracks the current path in PathBuilder and gathers values into
 * ObjectScope (column names found under RootPath) or RowScope (rows under RowPath), then flushes
 * them to OutputSink or RowHandler. JsonFieldNamer extends JsonStream with two extra path builders
 * that form ElementMap lookup keys, and with generated counter columns ending in IdSuffix.
 * JsonXPathBuilder walks each added path through a JsonTreeNode tree, creating or reusing nodes by
 * name and bracket index, and ToString writes the tree out. Callback failures are kept in an Error
 * field instead of thrown, and ParseChars and Finish call ThrowIfError, so input is fed by
 * repeated ParseChars or Write calls and ended with Finish or End.
 */
using System;
namespace SharePointConnector
{
    /// <summary>
    /// Keeps PrimaryPath and SecondaryPath in step with the base path stack as tokens open and
    /// close. Their text forms the keys looked up in ElementMap. When CollectRows is set and
    /// NamingMode is 1 or 2, it also adds counter columns named with IdSuffix each time a row
    /// object starts.
    /// </summary>
    internal class JsonFieldNamer : JsonStream
    {
        /// <summary>
        /// Both builders are created with the same pathOptions, and whatever each one's w() returns
        /// is kept in the matching buffer field.
        /// </summary>
        public JsonFieldNamer(ConnectionContext context) : base(context)
        {
            this.PrimaryPath = new PathBuilder(this.pathOptions);
            this.PrimaryBuffer = this.PrimaryPath.w();
            this.SecondaryPath = new PathBuilder(this.pathOptions);
            SecondaryBuffer = this.SecondaryPath.w();
        }
        /// <summary>
        /// After the base stores the map, every key is scanned once to set two flags.
        /// HasTrailingIndex is set when any key ends in "]". HasInnerIndex is set when any key has
        /// '[' after its first character. For example, "/json/items[2]" sets both, "/a[1]/b" sets
        /// only HasInnerIndex, and a key starting with '[' does not count as inner. This method
        /// only ever sets the flags to true.
        /// </summary>
        public override void SetElementMap(PropertyDictionary map)
        {
            base.SetElementMap(map);
            if (hasElementMap)
            {
                IDataValueProvider keys = ElementMap.GetKeys();
                while (keys.HasValue())
                {
                    string key = (string) keys.GetValue();
                    if (!this.HasTrailingIndex && key.EndsWith("]"))
                    {
                        this.HasTrailingIndex = true;
                    }
                    if (!this.HasInnerIndex && key.IndexOf('[') > 0)
                    {
                        this.HasInnerIndex = true;
                    }
                }
            }
        }
        /// <summary>
        /// Forwards the same flag to both extra builders, so all three path representations use one
        /// escaping setting.
        /// </summary>
        public override void SetEscapePaths(bool escape)
        {
            base.SetEscapePaths(escape);
            this.PrimaryPath.s(escape);
            this.SecondaryPath.s(escape);
        }
        /// <summary>
        /// Returns at once when an earlier callback has already stored an error, so the rest of the
        /// stream is ignored for this class. The token is used as returned by SetContentType.
        /// Exceptions are stored in Error rather than thrown, because this runs inside the parser's
        /// callback.
        /// </summary>
        public override void OnStart(string token)
        {
            if (this.Error != null)
            {
                return;
            }
            base.OnStart(token);
            token = SetContentType(token);
            // The secondary path is updated before the elementState.K() gate, so it follows every
            // start token, while the primary path below only moves when K() is true.
            if (UseSecondary)
            {
                try
                {
                    UpdateSecondaryPath(token, isArray, isObject);
                }
                catch (Exception ex)
                {
                    this.Error = ex;
                    return;
                }
            }
            if (!elementState.K())
            {
                return;
            }
            try
            {
                this.UpdatePrimaryPath(token, isArray, isObject);
                // Opening an object while rows are collected starts a new repeat, so
                // OnRepeatBoundary adds the generated id columns for it.
                if (CollectRows && isObject)
                {
                    OnRepeatBoundary();
                }
            }
            catch (Exception ex)
            {
                this.Error = ex;
            }
        }
        /// <summary>
        /// For an empty name, the primary path is updated before base.OnEnd runs, so
        /// UpdatePrimaryPath reads base.pathStack and the parser names as they stood before the
        /// base handled the end. For a named end, both builders get i() afterwards, and the
        /// secondary one only when UseSecondary is set.
        /// </summary>
        public override void OnEnd(string token)
        {
            if (this.Error != null)
            {
                return;
            }
            string name = SetContentType(token);
            try
            {
                if (AttributeMatcher.IsNullOrEmpty(name) && this.PrimaryPath.y() <= elementState.D().Length)
                {
                    this.UpdatePrimaryPath(name, false, false);
                }
                base.OnEnd(token);
                if (!AttributeMatcher.IsNullOrEmpty(name))
                {
                    this.PrimaryPath.i();
                    if (UseSecondary)
                    {
                        this.SecondaryPath.i();
                    }
                }
            }
            catch (Exception ex)
            {
                this.Error = ex;
            }
        }
        /// <summary>
        /// Works in three stages. When keys end in an index and the value is empty, the parser's
        /// last name is added to each path to form an indexed key. When keys hold inner indexes,
        /// the current path texts are tried next, and a hit returns early. Otherwise the value is
        /// recorded under the primary path text, unless a repeat path applies. Only the mapped hits
        /// are recorded with their ElementMap column name.
        /// </summary>
        protected internal override void StoreElement(string value)
        {
            if (this.HasTrailingIndex && AttributeMatcher.IsNullOrEmpty(value))
            {
                // CountNames() - 1 addresses the last parser entry. Its o() result is appended to
                // the path for the lookup, and the key is taken between p() and i().
                int position = parser.CountNames() - 1;
                this.PrimaryPath.p(parser.o(position));
                string indexedKey = this.PrimaryPath.ToString();
                this.PrimaryPath.i();
                if (ElementMap.ContainsKey(indexedKey))
                {
                    elementState.D(indexedKey, (string) ElementMap.Get(indexedKey), base.currentValue);
                }
                if (UseSecondary)
                {
                    this.SecondaryPath.p(parser.o(position));
                    string indexedSecondaryKey = this.SecondaryPath.ToString();
                    this.SecondaryPath.i();
                    if (ElementMap.ContainsKey(indexedSecondaryKey))
                    {
                        elementState.D(indexedSecondaryKey, (string) ElementMap.Get(indexedSecondaryKey), base.currentValue);
                    }
                }
            }
            // The primary key is tried before the secondary one. On either hit the generic stage
            // below is skipped, and StoreValue only runs when the builder's p() is true and the
            // key length differs from base.pathStack.y().
            if (this.HasInnerIndex)
            {
                string mappedKey = this.PrimaryPath.ToString();
                if (ElementMap.ContainsKey(mappedKey))
                {
                    elementState.D(mappedKey, (string) ElementMap.Get(mappedKey), base.currentValue);
                    if (this.PrimaryPath.p() && mappedKey.Length != base.pathStack.y())
                    {
                        base.StoreValue(value, true);
                    }
                    return;
                }
                if (UseSecondary)
                {
                    string mappedSecondaryKey = this.SecondaryPath.ToString();
                    if (ElementMap.ContainsKey(mappedSecondaryKey))
                    {
                        elementState.D(mappedSecondaryKey, (string) ElementMap.Get(mappedSecondaryKey), base.currentValue);
                        if (this.SecondaryPath.p() && mappedSecondaryKey.Length != base.pathStack.y())
                        {
                            base.StoreValue(value, true);
                        }
                        return;
                    }
                }
            }
            // Repeat paths go to the base StoreElement unchanged, which skips the StoreValue call
            // at the end of this method.
            if (captureValues && elementState.K())
            {
                if (base.hasRepeatPaths && repeatPathList.Contains(elementState.D()))
                {
                    base.StoreElement(value);
                    return;
                }
                string pathKey = this.PrimaryPath.ToString();
                // Keys that ElementMap maps are not passed to y() here, since mapped keys are only
                // recorded through D() with their column name.
                if (!hasElementMap || !ElementMap.ContainsKey(pathKey))
                {
                    elementState.y(pathKey, base.currentValue);
                }
            }
            base.StoreValue(value, true);
        }
        protected internal override void EmitResults()
        {
            bool emitted = false;
            ObjectList lastRow = null;
            while (elementState.o())
            {
                RequestPage();
                JsonNodeBuilder row = context.GetOutput();
                row.SetTabular(true);
                row.SetRow(elementState.T());
                row.SetColumns(elementState.y());
                if (NamingMode == 2 && !AttributeMatcher.IsNullOrEmpty(idPrefix))
                {
                    // While idColumnIndex is still -1, every row is held back in this mode, and so
                    // is a row whose id cell is empty.
                    if (idColumnIndex < 0 || AttributeMatcher.IsNullOrEmpty(row.jlu(idColumnIndex)))
                    {
                        // Only the last held-back row is kept. The as-cast yields null when GetRow
                        // returns something other than an ObjectList, which sends the outer-value
                        // step to its other branch.
                        lastRow = row.GetRow() as ObjectList;
                        continue;
                    }
                }
                emitted = true;
                if (resultHandler == null)
                {
                    context.PushRecord();
                }
                else
                {
                    resultHandler.jjP(context);
                }
            }
            if (!emitted && isRootClosed && base.emitOuterValue)
            {
                JsonNodeBuilder outer = context.GetOutput();
                outer.SetTabular(true);
                if (lastRow != null)
                {
                    PropertyDictionary columns = elementState.y();
                    int outerIndex;
                    // The column index for "@isoutervalue" is reused when already registered.
                    // Otherwise columns.D() becomes the index, and the name is registered with
                    // that same value, so the padded row and the column map agree.
                    if (columns.ContainsKey("@isoutervalue"))
                    {
                        outerIndex = (int) columns.Get("@isoutervalue");
                    }
                    else
                    {
                        outerIndex = columns.D();
                        columns.J("@isoutervalue", columns.D());
                    }
                    while (lastRow.o() <= outerIndex)
                    {
                        lastRow.Add(null);
                    }
                    lastRow.f(outerIndex, "true");
                    outer.SetRow(lastRow);
                }
                else
                {
                    // With no held-back row, the flag is recorded under the fixed path
                    // "/json/@isoutervalue" and the row comes from elementState after J().
                    elementState.D("/json/@isoutervalue", "@isoutervalue", "true");
                    elementState.J();
                    outer.SetRow(elementState.T());
                }
                outer.SetColumns(elementState.y());
                if (resultHandler == null)
                {
                    context.PushRecord();
                    return;
                }
                resultHandler.jjP(context);
            }
        }
        /// <summary>
        /// Chooses one of three updates by comparing PrimaryPath.y() with the length of
        /// elementState.D(). When greater, a start token looks at the parser entry one below the
        /// last: if that entry is "[" the builder gets p() with its o() value, otherwise C(); a
        /// plain name gets f(name). When not greater, a nested array start is handled the same way,
        /// and any other token re-seeds the builder with f() and the base path stack's text.
        /// </summary>
        private void UpdatePrimaryPath(string name, bool arrayStart, bool objectStart)
        {
            if (this.PrimaryPath.y() > elementState.D().Length)
            {
                // The non-short-circuit | on two bools gives the same result as ||.
                if (arrayStart | objectStart)
                {
                    int position = parser.CountNames() - 2;
                    if (parser.f(position).Equals("["))
                    {
                        this.PrimaryPath.p(parser.o(position));
                        return;
                    }
                    this.PrimaryPath.C();
                    return;
                }
                this.PrimaryPath.f(name);
                return;
            }
            // IsNestedArrayAt is checked for the last parser entry, and then the entry one below
            // it decides between p() and C().
            if (arrayStart && JsonStreamBase.IsNestedArrayAt(parser, parser.CountNames() - 1))
            {
                int parentPosition = parser.CountNames() - 2;
                if (parser.f(parentPosition).Equals("["))
                {
                    this.PrimaryPath.p(parser.o(parentPosition));
                    return;
                }
                this.PrimaryPath.C();
                return;
            }
            this.PrimaryPath.f();
            this.PrimaryPath.o(base.pathStack.ToString());
        }
        /// <summary>
        /// Unlike the primary path, there is no depth comparison, so this runs on every start token
        /// whenever UseSecondary is set. A nested array start and any other array or object start
        /// both test the parser entry one below the last for "[". A plain name is passed to f().
        /// </summary>
        private void UpdateSecondaryPath(string name, bool arrayStart, bool objectStart)
        {
            if (arrayStart && JsonStreamBase.IsNestedArrayAt(parser, parser.CountNames() - 1))
            {
                int position = parser.CountNames() - 2;
                if (parser.f(position).Equals("["))
                {
                    this.SecondaryPath.p(parser.o(position));
                    return;
                }
                this.SecondaryPath.C();
                return;
            }
            if (arrayStart | objectStart)
            {
                int parentPosition = parser.CountNames() - 2;
                if (parser.f(parentPosition).Equals("["))
                {
                    this.SecondaryPath.p(parser.o(parentPosition));
                    return;
                }
                this.SecondaryPath.C();
                return;
            }
            this.SecondaryPath.f(name);
        }
        /// <summary>
        /// Row boundaries reached from OnStart are never nested, so the extra length of 2 in
        /// EmitColumnKeys does not apply.
        /// </summary>
        protected internal override void OnRepeatBoundary()
        {
            EmitColumnKeys(false);
        }
        /// <summary>
        /// Does nothing unless CollectRows is set and NamingMode is nonzero. It proceeds only when
        /// PrimaryPath.y() equals the length of elementState.D(), or when D() is one of the repeat
        /// paths. Mode 2 uses counters[0] for the outer count and counters[1] for a running row id.
        /// Mode 1 keeps one counter slot per distinct D() path.
        /// </summary>
        protected internal void EmitColumnKeys(bool nested)
        {
            if (!CollectRows || NamingMode == 0)
            {
                return;
            }
            if (this.PrimaryPath.y() == elementState.D().Length || base.hasRepeatPaths && repeatPathList.Contains(elementState.D()))
            {
                if (NamingMode == 2)
                {
                    // At PrimaryPath.y() of 0 with repeat paths on, the base path stack supplies
                    // the text instead of the primary builder.
                    PathBuilder path = this.PrimaryPath.y() == 0 && base.hasRepeatPaths ? base.pathStack : this.PrimaryPath;
                    string pathText = path.ToString();
                    int length = pathText.Length;
                    // Paths shorter than baseLength are ignored. A path of exactly baseLength only
                    // increments counters[0], which later becomes the value of the prefix column.
                    if (length >= baseLength)
                    {
                        if (length == baseLength)
                        {
                            counters[0]++;
                            return;
                        }
                        // This is the row-level case. For example, pathText "/json/items" has
                        // length 11, and with nested true it matches a D() of length 13.
                        if (pathText.Length + (nested ? 2 : 0) == elementState.D().Length)
                        {
                            string idKey;
                            if (!AttributeMatcher.IsNullOrEmpty(idPrefix))
                            {
                                // The prefix column name is idPrefix plus IdSuffix, for example
                                // "parent" becomes "parent_id" with the default suffix. It is
                                // taken from ElementMap when mapped, and its value is the outer
                                // count in counters[0].
                                path.f(idPrefix + IdSuffix);
                                string prefixKey = path.ToString();
                                path.i();
                                if (ElementMap.ContainsKey(prefixKey))
                                {
                                    elementState.D(prefixKey, (string) ElementMap.Get(prefixKey), AttributeMatcher.Df(counters[0]));
                                }
                                else
                                {
                                    elementState.D(prefixKey, idPrefix + IdSuffix, AttributeMatcher.Df(counters[0]));
                                }
                            }
                            // The row counter is incremented before it is recorded, so the first
                            // row gets id 1.
                            counters[1]++;
                            path.f(IdSuffix);
                            idKey = path.ToString();
                            path.i();
                            if (ElementMap.ContainsKey(idKey))
                            {
                                string columnName = (string) ElementMap.Get(idKey);
                                elementState.D(idKey, columnName, AttributeMatcher.Df(counters[1]));
                                // idColumnIndex is set once, from the first row whose id column
                                // name already appears in elementState.y(). EmitResults then uses
                                // it to test each row's id cell.
                                if (idColumnIndex < 0 && elementState.y().ContainsKey(columnName))
                                {
                                    idColumnIndex = (int) elementState.y().Get(columnName);
                                    return;
                                }
                            }
                            else
                            {
                                elementState.D(idKey, IdSuffix, AttributeMatcher.Df(counters[1]));
                                if (idColumnIndex < 0 && elementState.y().ContainsKey(IdSuffix))
                                {
                                    idColumnIndex = (int) elementState.y().Get(IdSuffix);
                                    return;
                                }
                            }
                        }
                        else
                        {
                            // Here the path is not at row level. The keys are only added when
                            // PathBuilder.o accepts D() against the parent path that PathBuilder.y
                            // derives from pathText. The key strings are built by concatenation
                            // with "/" and escaped names, rather than through the builder.
                            string parentPath = PathBuilder.y(pathText, escapePaths);
                            if (PathBuilder.o(elementState.D(), parentPath))
                            {
                                string idPath;
                                if (!AttributeMatcher.IsNullOrEmpty(idPrefix))
                                {
                                    // The prefix key is based on elementState.D(), while the id
                                    // key below is based on parentPath.
                                    string prefixPath = elementState.D() + "/" + PathBuilder.D(idPrefix + IdSuffix, escapePaths);
                                    if (ElementMap.ContainsKey(prefixPath))
                                    {
                                        elementState.D(prefixPath, (string) ElementMap.Get(prefixPath), AttributeMatcher.Df(counters[0]));
                                    }
                                    else
                                    {
                                        elementState.D(prefixPath, idPrefix + IdSuffix, AttributeMatcher.Df(counters[0]));
                                    }
                                }
                                counters[1]++;
                                idPath = parentPath + "/" + PathBuilder.D(IdSuffix, escapePaths);
                                if (ElementMap.ContainsKey(idPath))
                                {
                                    string mappedName = (string) ElementMap.Get(idPath);
                                    elementState.D(idPath, mappedName, AttributeMatcher.Df(counters[1]));
                                    if (idColumnIndex < 0 && elementState.y().ContainsKey(mappedName))
                                    {
                                        idColumnIndex = (int) elementState.y().Get(mappedName);
                                        return;
                                    }
                                }
                                else
                                {
                                    elementState.D(idPath, IdSuffix, AttributeMatcher.Df(counters[1]));
                                    if (idColumnIndex < 0 && elementState.y().ContainsKey(IdSuffix))
                                    {
                                        idColumnIndex = (int) elementState.y().Get(IdSuffix);
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }
                else if (NamingMode == 1)
                {
                    int slot;
                    string counterKey;
                    // On first sight of a D() path, the next free slot from pathIndexes.h() is
                    // taken and the arrays are grown if needed. The slot's counter is reset, and
                    // its column name is built from PathHelpers.D plus the separator and IdSuffix,
                    // so with the defaults it ends in ":_id".
                    if (!pathIndexes.ContainsKey(elementState.D()))
                    {
                        slot = pathIndexes.h();
                        if (slot >= counters.Length)
                        {
                            GrowCounters();
                        }
                        pathIndexes.MI(elementState.D(), slot);
                        counters[slot] = 0;
                        columnNames[slot] = PathHelpers.D(elementState.D(), separator, base.hasRepeatPaths) + separator + IdSuffix;
                        // With repeat paths, a name equal to any earlier slot's name is rebuilt
                        // once with PathHelpers.J and its extra true argument. Only the first
                        // collision found triggers the rebuild.
                        if (base.hasRepeatPaths)
                        {
                            for (int other = slot - 1; other >= 0; other--)
                            {
                                if (columnNames[slot].Equals(columnNames[other]))
                                {
                                    columnNames[slot] = PathHelpers.J(elementState.D(), separator, base.hasRepeatPaths, true) + separator + IdSuffix;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        slot = pathIndexes.D(elementState.D());
                    }
                    // The slot's counter is incremented before it is recorded, so the first
                    // occurrence of each path gets 1.
                    counters[slot]++;
                    // A repeat path forms its lookup key by plain concatenation. Any other path
                    // appends IdSuffix through the primary builder and takes the string between
                    // f() and i().
                    if (base.hasRepeatPaths && repeatPathList.Contains(elementState.D()))
                    {
                        counterKey = elementState.D() + "/" + IdSuffix;
                    }
                    else
                    {
                        this.PrimaryPath.f(IdSuffix);
                        counterKey = this.PrimaryPath.ToString();
                        this.PrimaryPath.i();
                    }
                    // A column name from ElementMap replaces the generated name from columnNames.
                    if (ElementMap.ContainsKey(counterKey))
                    {
                        elementState.D(counterKey, (string) ElementMap.Get(counterKey), AttributeMatcher.Df(counters[slot]));
                        return;
                    }
                    elementState.D(counterKey, columnNames[slot], AttributeMatcher.Df(counters[slot]));
                }
            }
        }
        /// <summary>
        /// Doubles both parallel arrays together, from 12 to 24 and then 48. It copies the entries
        /// from index 0 up to pathIndexes.h() - 1.
        /// </summary>
        private void GrowCounters()
        {
            int size = counters.Length * 2;
            int[] newCounters = new int[size];
            string[] newNames = new string[size];
            for (int index = 0; index < pathIndexes.h(); index++)
            {
                newCounters[index] = counters[index];
                newNames[index] = columnNames[index];
            }
            counters = newCounters;
            columnNames = newNames;
        }
        /// <summary>
        /// Set by SetElementMap when some map key has '[' after its first character. StoreElement
        /// then tries the current path texts as keys.
        /// </summary>
        protected internal bool HasInnerIndex;
        /// <summary>
        /// Set by SetElementMap when some map key ends in "]". StoreElement then tries keys with
        /// the parser's last name appended.
        /// </summary>
        protected internal bool HasTrailingIndex;
        protected internal PathBuilder PrimaryPath;
        protected internal TextBuffer PrimaryBuffer;
        protected internal PathBuilder SecondaryPath;
        protected internal TextBuffer SecondaryBuffer;
        protected internal bool CollectRows;
        /// <summary>
        /// When false, SecondaryPath is never updated or consulted in the shown code.
        /// </summary>
        protected internal bool UseSecondary;
        private string idPrefix;
        /// <summary>
        /// Zero turns counter columns off. 1 uses per-path counters, and 2 uses an outer count plus
        /// a row id, with an optional prefix column.
        /// </summary>
        protected internal int NamingMode;
        protected internal string IdSuffix = "_id";
        /// <summary>
        /// Starts at -1, so in mode 2 no path is treated as shorter than it until it is changed.
        /// </summary>
        private int baseLength = - 1;
        /// <summary>
        /// Used only between the path part and IdSuffix in the mode 1 column names.
        /// </summary>
        private string separator = ":";
        /// <summary>
        /// Parallel to columnNames and indexed by the slot from pathIndexes. Mode 2 uses only
        /// indexes 0 and 1.
        /// </summary>
        private int[] counters = new int[12];
        private string[] columnNames = new string[12];
        private ValueMap<string, int> pathIndexes = new ValueMap<string, int>();
        /// <summary>
        /// Position of the id column in the row, or -1 until EmitColumnKeys finds it.
        /// </summary>
        private int idColumnIndex = - 1;
    }
    /// <summary>
    /// Receives parser callbacks through IJsonParserHandler and builds the current path in
    /// PathBuilder. Before RowMatched, values under RootPath fill ObjectScope, and values at
    /// ItemPath become entries in ColumnNames. Afterwards, values under RowPath fill RowScope and
    /// are assigned to columns by ColumnIndex. Both scopes are drained into tabular records on
    /// OutputSink, or handed to RowHandler when it is set.
    /// </summary>
    internal class JsonRowParser : JsonStreamBase, IStreamListener, IJsonParserHandler
    {
        /// <summary>
        /// Calls ThrowIfError and ValidateMarkup before the chunk reaches the parser. A parser
        /// exception whose message contains "Invalid JSON" becomes an XmlErrors error with code
        /// "500" and the original message, and any other exception becomes a ParseException with
        /// code "500".
        /// </summary>
        public void ParseChars(char[] buffer, int offset, int count)
        {
            ThrowIfError();
            base.ValidateMarkup();
            try
            {
                TokenReader.p(buffer, offset, count);
            }
            catch (Exception ex)
            {
                if (AttributeMatcher.GetMessage(ex).Contains("Invalid JSON"))
                {
                    throw XmlErrors.J("500", "{0} Expected json, but could not parse the response.", new object[]{AttributeMatcher.GetMessage(ex)});
                }
                throw new ParseException("500", AttributeMatcher.GetMessage(ex));
            }
        }
        /// <summary>
        /// RowScope.e() runs before the final ThrowIfError, so an error stored while finishing the
        /// row scope is still reported.
        /// </summary>
        public void Finish()
        {
            this.RowScope.e();
            ThrowIfError();
        }
        /// <summary>
        /// ColumnMap is the normalized copy built with lowerCase and IgnoreCase. HasRowData is true
        /// only for a non-null map whose D() is above zero, and TryEmitValue and FlushRowScope
        /// check it before using ColumnMap.
        /// </summary>
        public virtual void SetColumns(PropertyDictionary columns)
        {
            ColumnMap = base.NormalizeMap(columns, lowerCase, IgnoreCase);
            HasRowData = columns != null && columns.D() > 0;
        }
        /// <summary>
        /// The value stored depends on TokenReader.y(): for 5 CurrentValue becomes null, for 2
        /// escapes are decoded, and otherwise the text is kept as given. pendingValue always keeps
        /// the raw text, for CloseToken to pass to the index tracker.
        /// </summary>
        public virtual void ApplyStringValue(string value)
        {
            if (base.Error != null)
            {
                return;
            }
            try
            {
                if (TokenReader.y() == 5)
                {
                    CurrentValue = null;
                }
                else if (TokenReader.y() == 2)
                {
                    CurrentValue = AttributeMatcher.DecodeEscapes(value, true);
                }
                else
                {
                    CurrentValue = value;
                }
                if (!this.indexTracker.h())
                {
                    pendingValue = value;
                }
                // A value arriving means the array opened just before was not empty, so the flag
                // that CloseToken tests is cleared.
                HasPendingArray = false;
            }
            catch (Exception ex)
            {
                base.Error = ex;
            }
        }
        /// <summary>
        /// "{" and "[" set IsObjectOpen or IsArrayStarting, and any other token is a name passed to
        /// PathBuilder.f. For containers, the pending scope is flushed first. The container's path
        /// then starts ObjectScope when it matches RootPath before rows are found, or RowScope when
        /// it matches RowPath. CurrentValue is cleared so a name token is not taken as a value.
        /// </summary>
        public virtual void OpenToken(string token)
        {
            if (base.Error != null)
            {
                return;
            }
            HasPendingArray = false;
            try
            {
                IsObjectOpen = false;
                IsArrayStarting = false;
                if (token.Equals("{"))
                {
                    IsObjectOpen = true;
                }
                else if (token.Equals("["))
                {
                    IsArrayStarting = true;
                }
                else
                {
                    this.PathBuilder.f(token);
                }
                if (IsObjectOpen || IsArrayStarting)
                {
                    // ObjectScope is flushed only before RowMatched. Otherwise RowScope is
                    // flushed, each when its K() is false.
                    if (!ObjectScope.K() && !RowMatched)
                    {
                        FlushObjectScope();
                    }
                    else if (!this.RowScope.K())
                    {
                        FlushRowScope();
                    }
                    string path = this.PathBuilder.ToString();
                    if (!RowMatched && PathBuilder.o(RootPath, path))
                    {
                        ObjectScope.h(path);
                    }
                    else
                    {
                        // With UseColumnPrefix, the path is replaced by RowPath when it matches
                        // the wildcard pattern, or by an empty string when it does not.
                        if (UseColumnPrefix)
                        {
                            path = ResolvePath(path);
                        }
                        if (PathBuilder.o(RowPath, path))
                        {
                            this.RowScope.h(path);
                            // RowDepth is the name count minus one, and one less again for an
                            // object. For example, a CountNames() of 4 gives 3 for "[" and 2 for
                            // "{".
                            RowDepth = TokenReader.CountNames() - 1;
                            if (IsObjectOpen)
                            {
                                RowDepth--;
                            }
                            // A nested array inside the row scope starts a new column, so the
                            // tracker records the path and ColumnIndex advances.
                            if (this.indexTracker.h() && JsonStreamBase.IsNestedArrayAt(TokenReader, TokenReader.CountNames() - 1))
                            {
                                this.indexTracker.J(path);
                                ColumnIndex++;
                            }
                            // Finding a row container before RowMatched switches FlushRowScope to
                            // building the column map from ColumnNames.
                            if (!RowMatched)
                            {
                                mode = ModeColumns;
                            }
                        }
                    }
                    if (IsArrayStarting)
                    {
                        HasPendingArray = true;
                    }
                    if (!this.indexTracker.h())
                    {
                        if (IsArrayStarting)
                        {
                            // The tracker gets the path segment of the parser entry one below the
                            // last, through L() for arrays or q() for objects.
                            this.indexTracker.L(JsonStreamBase.GetPathSegment(TokenReader, TokenReader.CountNames() - 2, null));
                        }
                        else if (IsObjectOpen)
                        {
                            this.indexTracker.q(JsonStreamBase.GetPathSegment(TokenReader, TokenReader.CountNames() - 2, null));
                        }
                    }
                }
                CurrentValue = null;
            }
            catch (Exception ex)
            {
                base.Error = ex;
            }
        }
        /// <summary>
        /// First lets the index tracker react to "]" and "}". When its b() is true, the tracker's
        /// value is emitted and the method returns early, skipping all path and scope handling.
        /// Then container closes and the document end flush or switch scopes, value ends advance or
        /// reopen scopes, and named ends check ElementName and RootPath. Last comes emission of the
        /// current value and popping the path.
        /// </summary>
        public virtual void CloseToken(string token)
        {
            if (base.Error != null)
            {
                return;
            }
            bool isValueEnd = false;
            int depth = TokenReader.CountNames() - 1;
            string path;
            try
            {
                if (!this.indexTracker.h())
                {
                    if (token.Equals("]"))
                    {
                        this.indexTracker.e();
                        if (this.indexTracker.b())
                        {
                            TryEmitValue(this.indexTracker.p(), this.indexTracker.L());
                            this.indexTracker.m();
                            return;
                        }
                    }
                    else if (token.Equals("}"))
                    {
                        this.indexTracker.C();
                        if (this.indexTracker.b())
                        {
                            TryEmitValue(this.indexTracker.p(), this.indexTracker.L());
                            this.indexTracker.m();
                            return;
                        }
                    }
                    else if (AttributeMatcher.IsNullOrEmpty(token) || TokenReader.y() != 0 && TokenReader.y() != 1)
                    {
                        if (!this.indexTracker.b())
                        {
                            this.indexTracker.p(token, pendingValue);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                base.Error = ex;
            }
            finally
            {
                // The finally block clears pendingValue even on the early returns above, so a raw
                // value reaches the tracker only with the end that follows it.
                pendingValue = null;
            }
            // The path is read before any PathBuilder.i() below, so scope matching sees the path
            // of the element being closed.
            path = this.PathBuilder.ToString();
            if (token.Equals("}") || token.Equals("]") || depth == 0)
            {
                try
                {
                    // Closing the ObjectScope container ends that scope. If an array closes right
                    // after opening and the scope reports o() while not K(), rows are taken as
                    // found. With repeatObjects, a nested array reopens the scope at the same
                    // path, and anything else marks RowMatched.
                    if (ObjectScope.K() && PathBuilder.o(path, ObjectScope.D()))
                    {
                        ObjectScope.h();
                        if (HasPendingArray && !ObjectScope.K() && ObjectScope.o() && !JsonStreamBase.IsArrayAt(TokenReader, depth))
                        {
                            RowMatched = true;
                            ObjectScope.T();
                        }
                        FlushObjectScope();
                        if (repeatObjects)
                        {
                            if (JsonStreamBase.IsNestedArrayAt(TokenReader, depth))
                            {
                                ObjectScope.h(path);
                            }
                            else
                            {
                                RowMatched = true;
                            }
                        }
                    }
                    else if (this.RowScope.K() && (UseColumnPrefix && AttributeMatcher.Jq(this.RowScope.D(), path + "/" + JsonStreamBase.WildcardChar, true) || PathBuilder.o(this.RowScope.D(), path)))
                    {
                        // Without ElementName, or on "]", the row scope is closed and ColumnIndex
                        // is reset to -1. A "}" with ElementName set instead counts as one more
                        // column value, emitted under ElementName, while ColumnIndex stays below
                        // TokenReader.o(RowDepth).
                        if (AttributeMatcher.IsNullOrEmpty(ElementName) || !token.Equals("}"))
                        {
                            this.RowScope.h();
                            ColumnIndex = - 1;
                            if (HasPendingArray && !this.RowScope.K() && this.RowScope.o() && !JsonStreamBase.IsArrayAt(TokenReader, depth))
                            {
                                this.RowScope.T();
                            }
                        }
                        else if (ColumnIndex < TokenReader.o(RowDepth))
                        {
                            ColumnIndex++;
                            TryEmitValue(ElementName, null);
                        }
                    }
                    else if (ObjectScope.o())
                    {
                        FlushObjectScope();
                    }
                    HasPendingArray = false;
                    // Depth 0 is the end of the whole document, so the remaining rows are flushed
                    // and the path is popped.
                    if (depth == 0)
                    {
                        FlushRowScope();
                        this.PathBuilder.i();
                    }
                }
                catch (Exception ex)
                {
                    base.Error = ex;
                }
                return;
            }
            // An empty token marks the end of a value. Inside the object scope, the scope is
            // closed, flushed and opened again at the same path. Inside a tracked row scope,
            // ColumnIndex moves to the next column.
            if (AttributeMatcher.IsNullOrEmpty(token))
            {
                isValueEnd = true;
                if (ObjectScope.K() && PathBuilder.o(path, ObjectScope.D()))
                {
                    try
                    {
                        ObjectScope.h();
                        FlushObjectScope();
                        ObjectScope.h(path);
                    }
                    catch (Exception ex)
                    {
                        base.Error = ex;
                    }
                }
                else if (this.RowScope.K() && (this.indexTracker.h() || this.indexTracker.b()))
                {
                    ColumnIndex++;
                }
            }
            else if (this.RowScope.K() && !AttributeMatcher.IsNullOrEmpty(ElementName))
            {
                if (UseColumnPrefix && AttributeMatcher.Jq(ElementName, path, true))
                {
                    ColumnIndex++;
                }
                else if (PathBuilder.o(ElementName, path))
                {
                    ColumnIndex++;
                }
                else
                {
                    this.PathBuilder.i();
                    return;
                }
            }
            // Before rows are found, a named end at RootPath with an empty object scope and no
            // column names yet moves RootPath up one level and reopens the scope there. For
            // example, "/json/data/cols" becomes "/json/data". In any other case this end marks
            // RowMatched.
            if (!RowMatched && !isValueEnd && PathBuilder.o(path, RootPath))
            {
                if (!ObjectScope.K() && ColumnNames.D() == 0)
                {
                    RootPath = StringHelper.Substring(RootPath, 0, RootPath.LastIndexOf('/'));
                    ObjectScope.h(RootPath);
                }
                else
                {
                    RowMatched = true;
                }
            }
            if (!isValueEnd)
            {
                // Named ends where TokenReader.y() is 1 or 0 only pop the path and emit nothing.
                if (TokenReader.y() == 1 || TokenReader.y() == 0)
                {
                    this.PathBuilder.i();
                    return;
                }
            }
            try
            {
                // The current path is emitted with CurrentValue, and the tracker's m() runs only
                // when that succeeded and the tracker's h() is false.
                if (ShouldEmitRow() && !this.indexTracker.h())
                {
                    this.indexTracker.m();
                }
            }
            catch (Exception ex)
            {
                base.Error = ex;
            }
            CurrentValue = null;
            // The path is left unpopped only when a value ends and the parser entry at this depth
            // is "[".
            if (!isValueEnd || !TokenReader.f(depth).Equals("["))
            {
                this.PathBuilder.i();
            }
        }
        /// <summary>
        /// These listener callbacks are accepted and ignored.
        /// </summary>
        public void OnErrorCode(int code, string message)
        {}
        public void OnComment(string text)
        {}
        public void OnDirective(string text)
        {}
        public void OnDocumentStart()
        {}
        public void OnDocumentEnd()
        {}
        protected internal virtual bool ShouldEmitRow()
        {
            // Emits the value last set by ApplyStringValue under the current path text.
            return TryEmitValue(this.PathBuilder.ToString(), CurrentValue);
        }
        /// <summary>
        /// Stores one value in the first scope that accepts it and returns whether any did. Inside
        /// the object scope, values at ItemPath become column names and other values are stored by
        /// path. Otherwise a ColumnMap hit stores the value under its mapped column. A tracked row
        /// scope stores it by ColumnIndex, and false means nothing was stored.
        /// </summary>
        protected internal virtual bool TryEmitValue(string path, string value)
        {
            if (ObjectScope.K())
            {
                if (PathBuilder.o(ItemPath, path))
                {
                    // The column name comes from CurrentValue, not from the value argument. An
                    // alias from ColumnAliasMap takes precedence, and namespacePrefix is only
                    // added when no alias applies. For example, prefix "ns" and value "Title" give
                    // "ns:Title".
                    string name = CurrentValue;
                    if (UseColumnAliases && ColumnAliasMap.ContainsKey(name))
                    {
                        name = (string) ColumnAliasMap.Get(name);
                    }
                    else if (!AttributeMatcher.IsNullOrEmpty(this.namespacePrefix))
                    {
                        name = this.namespacePrefix + ":" + name;
                    }
                    ColumnNames.Add(name);
                    ObjectScope.D(path, this.columnKey, name);
                    return true;
                }
                ObjectScope.y(path, value);
                return true;
            }
            if (HasRowData && ColumnMap.ContainsKey(path))
            {
                this.RowScope.D(path, (string) ColumnMap.Get(path), value);
                return true;
            }
            if (this.RowScope.K())
            {
                if (this.indexTracker.h() || this.indexTracker.b())
                {
                    // Before rows are found, values are stored under the path with the column
                    // index appended, such as "/json/rows[2]". Afterwards ColumnIndex must lie
                    // between 0 and ColumnNames.D() - 1, and the value is stored under the column
                    // name at that position.
                    if (!RowMatched)
                    {
                        this.RowScope.y(path + "[" + ColumnIndex + "]", value);
                    }
                    else
                    {
                        if (ColumnIndex < 0 || ColumnIndex >= ColumnNames.D())
                        {
                            throw new ParseException("JsonStreamRow", "Invalid column index (" + ColumnIndex + ") for the identified columns (size = " + ColumnNames.D() + ").");
                        }
                        // With UseColumnPrefix and an ElementName, the indexed key is built from
                        // ElementName, because the path was replaced by ResolvePath when the row
                        // opened.
                        if (UseColumnPrefix && !AttributeMatcher.IsNullOrEmpty(ElementName))
                        {
                            this.RowScope.D(ElementName + "[" + ColumnIndex + "]", ColumnNames.T(ColumnIndex), value);
                        }
                        else
                        {
                            this.RowScope.D(path + "[" + ColumnIndex + "]", ColumnNames.T(ColumnIndex), value);
                        }
                    }
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Drains ObjectScope while its o() is true. Each row is set up as tabular, with its row
        /// and columns, and handed to RowHandler.L when a handler is set, or pushed to OutputSink
        /// otherwise.
        /// </summary>
        private void FlushObjectScope()
        {
            while (ObjectScope.o())
            {
                JsonNodeBuilder row = OutputSink.GetOutput();
                row.SetTabular(true);
                row.SetRow(ObjectScope.T());
                row.SetColumns(ObjectScope.y());
                if (RowHandler == null)
                {
                    OutputSink.PushRecord();
                }
                else
                {
                    RowHandler.L(OutputSink);
                }
            }
        }
        /// <summary>
        /// Does nothing until RowMatched. In ModeColumns, a fresh column map gives each ColumnNames
        /// entry its position. When HasRowData and RowScope.y() reports more columns than
        /// ColumnNames, the ColumnMap columns already present in RowScope are added at their
        /// indexes, lowercased when lowerCase is set. The map is also passed to RowScope.K.
        /// </summary>
        private void FlushRowScope()
        {
            if (RowMatched)
            {
                while (this.RowScope.o())
                {
                    JsonNodeBuilder row = OutputSink.GetOutput();
                    row.SetTabular(true);
                    row.SetRow(this.RowScope.T());
                    if (mode == ModeColumns)
                    {
                        PropertyDictionary columns = new PropertyDictionary();
                        for (int index = 0; index < ColumnNames.D(); index++)
                        {
                            columns.J(ColumnNames.T(index), index);
                        }
                        if (HasRowData && this.RowScope.y().D() > ColumnNames.D())
                        {
                            IDataValueProvider keys = ColumnMap.GetKeys();
                            while (keys.HasValue())
                            {
                                string key = (string) keys.GetValue();
                                string column = lowerCase ? ((string) ColumnMap.Get(key)).ToLower() : (string) ColumnMap.Get(key);
                                if (this.RowScope.y().ContainsKey(column))
                                {
                                    columns.J(column, (int) this.RowScope.y().Get(column));
                                }
                            }
                        }
                        row.SetColumns(columns);
                        this.RowScope.K(columns);
                    }
                    // SetColumns is called again with RowScope.y() for every row, including right
                    // after the ModeColumns call above.
                    row.SetColumns(this.RowScope.y());
                    if (RowHandler == null)
                    {
                        OutputSink.PushRecord();
                    }
                    else
                    {
                        RowHandler.E(OutputSink);
                    }
                }
            }
        }
        /// <summary>
        /// Results are cached in ResolvedNames. A path matching the RowPath pattern resolves to
        /// RowPath itself when RowPath has no trailing wildcard, or when the two are equal under
        /// IgnoreCase. A miss returns an empty string and is not cached, so the same path is
        /// matched again next time.
        /// </summary>
        private string ResolvePath(string path)
        {
            if (ResolvedNames.ContainsKey(path))
            {
                return (string) ResolvedNames.Get(path);
            }
            if (AttributeMatcher.Jq(RowPath, path, true))
            {
                if (!RowPath.EndsWith(JsonStreamBase.WildcardChar) || PathBuilder.o(path, RowPath, IgnoreCase))
                {
                    ResolvedNames.J(path, RowPath);
                    return RowPath;
                }
            }
            return "";
        }
        public void ParseCharArray(char[] buffer)
        {
            ParseChars(buffer, 0, buffer.Length);
        }
        public void Write(char[] buffer, int offset, int count)
        {
            ParseChars(buffer, offset, count);
        }
        public void OnFlushed()
        {}
        public void End()
        {
            Finish();
        }
        /// <summary>
        /// The explicit interface members forward to the public handlers. OnNamespace goes to
        /// OnErrorCode, which ignores it.
        /// </summary>
        void IJsonParserHandler.OnValue(string text) { ApplyStringValue(text); }
        void IJsonParserHandler.OnEnd(string name) { CloseToken(name); }
        void IJsonParserHandler.OnNamespace(int index, string qname) { OnErrorCode(index, qname); }
        void IJsonParserHandler.OnComment(string text) { OnComment(text); }
        void IJsonParserHandler.OnDeclaration(string text) { OnDirective(text); }
        void IJsonParserHandler.OnDocumentStart() { OnDocumentStart(); }
        void IJsonParserHandler.OnDocumentEnd() { OnDocumentEnd(); }
        void IJsonParserHandler.OnStart(string name) { OpenToken(name); }
        public static string ColumnNameKey = "columnname";
        /// <summary>
        /// Values for the mode field. A new parser's mode is 0 until OpenToken finds a row
        /// container before RowMatched.
        /// </summary>
        public static int ModeNone = 0;
        public static int ModeColumns = 1;
        /// <summary>
        /// Filled by TryEmitValue from values at ItemPath. Later values are matched to these names
        /// by ColumnIndex.
        /// </summary>
        protected internal ItemList<string> ColumnNames;
        /// <summary>
        /// Shortened one level at a time by CloseToken while no column names have been found.
        /// </summary>
        protected internal string RootPath;
        protected internal string ItemPath;
        protected internal string RowPath;
        protected internal string ElementName;
        protected internal PropertyDictionary ColumnMap;
        protected internal PropertyDictionary ColumnAliasMap;
        private string columnKey;
        private string namespacePrefix;
        protected internal bool IgnoreCase;
        protected internal ElementState ObjectScope;
        protected internal ElementState RowScope;
        protected internal string CurrentValue;
        private IndexTracker indexTracker;
        private string pendingValue;
        protected internal PathBuilder PathBuilder;
        protected internal bool HasRowData;
        protected internal bool UseColumnAliases;
        private bool repeatObjects;
        private int mode;
        /// <summary>
        /// Set once column names are complete. From then on, new containers start row scopes
        /// instead of the object scope, and FlushRowScope emits.
        /// </summary>
        internal bool RowMatched;
        /// <summary>
        /// Position of the current value among ColumnNames. It is reset to -1 when a row scope
        /// closes and checked against ColumnNames before storing.
        /// </summary>
        internal int ColumnIndex;
        /// <summary>
        /// Parser depth of the current row container, which caps how many ElementName objects are
        /// counted as columns.
        /// </summary>
        internal int RowDepth;
        internal bool UseColumnPrefix;
        protected internal PropertyDictionary ResolvedNames;
        /// <summary>
        /// True from a "[" until a value or another token arrives, so CloseToken can recognize an
        /// array that closed right after opening.
        /// </summary>
        protected internal bool HasPendingArray;
        protected internal ConnectionContext OutputSink;
        protected internal JsonParser TokenReader;
        protected internal JsonRowHandler RowHandler;
        protected internal bool IsObjectOpen;
        protected internal bool IsArrayStarting;
    }
    /// <summary>
    /// Builds a JSON tree from path and value pairs. Each path is walked from the top-level node
    /// list, reusing a child with the same name or creating one. A "[n]" suffix selects the n-th
    /// repeated sibling, and a repeat one past the last existing one is appended. With ExpandRows,
    /// repeats are grouped under nodes named "Row". current is reset after each path, so every path
    /// starts again at the top.
    /// </summary>
    internal class JsonXPathBuilder
    {
        public JsonXPathBuilder()
        {
            nodes = new MessageList();
        }
        public void AddPath(string path, string value, int kind)
        {
            AddPathValue(path, value, kind, true);
        }
        /// <summary>
        /// Errors from the walk surface as ProviderException with the message "Error adding XPath:
        /// " in front. wrapValue only matters when a new Array leaf is created outside ExpandRows,
        /// where false lets a non-empty value sit on the node itself.
        /// </summary>
        public void AddPathValue(string path, string value, int kind, bool wrapValue)
        {
            try
            {
                string[] segments = AttributeMatcher.Split(path, false, '/');
                string text = value;
                // Null or empty values skip preprocessing. DecodedString values go through
                // DecodeValue, and values of kind JsonTreeNode.y are trimmed.
                if (!AttributeMatcher.IsNullOrEmpty(text))
                {
                    if (kind == JsonTreeNode.DecodedString)
                    {
                        text = DecodeValue(value);
                    }
                    else if (kind == JsonTreeNode.y)
                    {
                        text = text.Trim();
                    }
                }
                for (int index = 0; index < segments.Length; index++)
                {
                    string segment = segments[index];
                    // Empty segments are skipped, so they add no level to the tree.
                    if (!segment.Equals(""))
                    {
                        bool isLast = index == segments.Length - 1;
                        string name = StripIndex(segment);
                        int position = 0;
                        // An index is parsed only when '[' follows at least one character. For
                        // example, "items[2]" gives the name "items" and position 2, while a plain
                        // name gives position 0.
                        if (segment.IndexOf('[') > 0)
                        {
                            position = this.ParseIndex(segment);
                        }
                        // At the top level, the first node with the same name is reused. A new
                        // node stores the value only when this is the last segment, either as an
                        // unnamed child for a non-null Array value or through p().
                        if (this.current == null)
                        {
                            foreach (object node in nodes)
                            {
                                if (((JsonTreeNode) node).h().Equals(name))
                                {
                                    this.current = (JsonTreeNode) node;
                                    break;
                                }
                            }
                            if (this.current == null)
                            {
                                this.current = new JsonTreeNode(name, "");
                                if (isLast)
                                {
                                    if (kind == JsonTreeNode.Array && text != null)
                                    {
                                        JsonTreeNode leaf = new JsonTreeNode("", text);
                                        this.current.i(leaf);
                                    }
                                    else
                                    {
                                        this.current.p(text);
                                    }
                                    this.current.a(kind);
                                }
                                else if (this.ExpandRows && kind <= JsonTreeNode.DecodedString)
                                {
                                    if (StripIndex(segments[index + 1]).Equals("Row"))
                                    {
                                        this.current.a(JsonTreeNode.Array);
                                    }
                                    else
                                    {
                                        this.current.a(JsonTreeNode.y);
                                    }
                                }
                                nodes.Add(this.current);
                            }
                            else if (kind == JsonTreeNode.Array && position > 0)
                            {
                                JsonTreeNode item = new JsonTreeNode("", text);
                                if (this.current.GetChildren().o() > 0 && this.current.D(0).h().Equals("Row"))
                                {
                                    JsonTreeNode rowNode = new JsonTreeNode("Row", "", JsonTreeNode.Array);
                                    rowNode.i(item);
                                    this.current.i(rowNode);
                                }
                                else
                                {
                                    this.current.i(item);
                                }
                            }
                            else if (isLast && kind > JsonTreeNode.DecodedString)
                            {
                                this.current.a(kind);
                            }
                        }
                        else
                        {
                            // Counts children with the same name until the count reaches the
                            // wanted position. matchIndex holds the last match seen. For example,
                            // position 1 with children a, b, a stops at the second a, with
                            // matchCount 1 and matchIndex 2. For an Array target, matchCount jumps
                            // to that child's own child count minus one instead of counting up by
                            // one.
                            bool found = false;
                            int matchCount = - 1;
                            int matchIndex = - 1;
                            for (int child = 0; matchCount < position && child < this.current.GetChildren().o(); child++)
                            {
                                if (this.current.D(child).h().Equals(name))
                                {
                                    found = true;
                                    matchIndex = child;
                                    if (isLast)
                                    {
                                        if (kind == JsonTreeNode.Array && !name.Equals("Row") || this.ExpandRows && this.current.D(child).b() == JsonTreeNode.Array)
                                        {
                                            matchCount = this.current.D(child).GetChildren().o() - 1;
                                            continue;
                                        }
                                    }
                                    matchCount++;
                                }
                            }
                            // With ExpandRows, a missing child is added and entered, and a Row
                            // parent is retyped to JsonTreeNode.y. An exact match is entered, and
                            // gets the text when it is the last segment. A later index turns the
                            // match into an array or Row grouping. An index that matches no
                            // existing child throws.
                            if (this.ExpandRows)
                            {
                                if (!found)
                                {
                                    JsonTreeNode added = new JsonTreeNode(name, !isLast ? "" : text, kind);
                                    if (this.current.h().Equals("Row"))
                                    {
                                        this.current.a(JsonTreeNode.y);
                                    }
                                    this.current.i(added);
                                    this.current = added;
                                }
                                else if (matchCount == position)
                                {
                                    if (isLast)
                                    {
                                        this.current = this.current.D(matchIndex);
                                        this.current.p(text);
                                    }
                                    else
                                    {
                                        this.current = this.current.D(matchIndex);
                                    }
                                }
                                else if (matchIndex >= 0 && matchIndex < this.current.GetChildren().o())
                                {
                                    JsonTreeNode existing = this.current.D(matchIndex);
                                    if (isLast)
                                    {
                                        // A value added to a plain scalar turns it into an Array.
                                        // The old value moves into an unnamed child, and the new
                                        // value is added after it unless the first child is a Row.
                                        if (existing.GetChildren().o() == 0 && existing.b() != JsonTreeNode.Array)
                                        {
                                            JsonTreeNode moved = new JsonTreeNode("", existing.L(), existing.b());
                                            existing.p("");
                                            existing.a(JsonTreeNode.Array);
                                            existing.i(moved);
                                        }
                                        if (!existing.D(0).h().Equals("Row"))
                                        {
                                            JsonTreeNode leaf = new JsonTreeNode("", text, kind);
                                            existing.i(leaf);
                                        }
                                    }
                                    else if (name.Equals("Row"))
                                    {
                                        JsonTreeNode row = new JsonTreeNode("Row", "", kind < JsonTreeNode.y ? JsonTreeNode.y : kind);
                                        if (isLast)
                                        {
                                            row.i(new JsonTreeNode("", text, kind));
                                        }
                                        this.current.i(row);
                                        this.current = row;
                                    }
                                    else if (!existing.D(0).h().Equals("Row"))
                                    {
                                        JsonTreeNode wrapped = new JsonTreeNode("Row", JsonTreeNode.y, new MessageList(existing.GetChildren()));
                                        existing.e();
                                        existing.a(JsonTreeNode.Array);
                                        existing.i(wrapped);
                                        wrapped = new JsonTreeNode("Row", "", JsonTreeNode.y);
                                        existing.i(wrapped);
                                        this.current = wrapped;
                                    }
                                    else if (position == existing.GetChildren().o())
                                    {
                                        JsonTreeNode nextRow = new JsonTreeNode("Row", "", JsonTreeNode.Array);
                                        existing.i(nextRow);
                                        this.current = nextRow;
                                    }
                                    else
                                    {
                                        this.current = existing.D(existing.GetChildren().o() - 1);
                                    }
                                }
                                else
                                {
                                    // Reached when matchIndex is out of range, so the path refers
                                    // to a repeat beyond those already added.
                                    throw new ParseException("Invalid Xpath", "XPath index is invalid.  You have skipped a repeated element.");
                                }
                            }
                            else if (!found)
                            {
                                JsonTreeNode created;
                                if (isLast && kind == JsonTreeNode.Array && text != null)
                                {
                                    this.current.a(JsonTreeNode.y);
                                    if (wrapValue || AttributeMatcher.IsNullOrEmpty(text))
                                    {
                                        created = new JsonTreeNode(name, "", kind);
                                        JsonTreeNode leaf = new JsonTreeNode("", text);
                                        created.i(leaf);
                                    }
                                    else
                                    {
                                        created = new JsonTreeNode(name, text, kind);
                                    }
                                }
                                else if (name.Equals("Row"))
                                {
                                    for (int sibling = 0; sibling < this.current.GetChildren().o(); sibling++)
                                    {
                                        if (!this.current.D(sibling).h().Equals("Row"))
                                        {
                                            created = this.current.D(sibling);
                                            JsonTreeNode copy = new JsonTreeNode(created.h(), created.L(), created.b());
                                            created.T("Row");
                                            created.p("");
                                            created.a(JsonTreeNode.Array);
                                            created.i(copy);
                                        }
                                    }
                                    // A parent of kind JsonTreeNode.y becomes an Array once it
                                    // holds Rows.
                                    if (this.current.b() == JsonTreeNode.y)
                                    {
                                        this.current.a(JsonTreeNode.Array);
                                    }
                                    created = new JsonTreeNode(name, !isLast ? "" : text, kind < JsonTreeNode.y ? JsonTreeNode.y : kind);
                                }
                                else if (!isLast)
                                {
                                    if (this.current.h().Equals("Row"))
                                    {
                                        this.current.a(JsonTreeNode.y);
                                    }
                                    created = new JsonTreeNode(name, "", JsonTreeNode.y);
                                }
                                else
                                {
                                    if (kind == JsonTreeNode.Array)
                                    {
                                        this.current.a(JsonTreeNode.y);
                                    }
                                    created = new JsonTreeNode(name, text, kind);
                                }
                                this.current.i(created);
                                this.current = created;
                            }
                            else if (matchCount == position)
                            {
                                if (isLast)
                                {
                                    this.current = this.current.D(matchIndex);
                                    this.current.p(text);
                                }
                                else
                                {
                                    this.current = this.current.D(matchIndex);
                                }
                            }
                            else if (matchCount == position - 1)
                            {
                                JsonTreeNode existing = this.current.D(matchIndex);
                                JsonTreeNode created;
                                if (name.Equals("Row"))
                                {
                                    created = new JsonTreeNode("Row", "", kind < JsonTreeNode.y ? JsonTreeNode.y : kind);
                                    if (isLast)
                                    {
                                        created.i(new JsonTreeNode("", text, kind));
                                    }
                                    this.current.i(created);
                                    this.current = created;
                                }
                                else if (isLast && kind == JsonTreeNode.Array)
                                {
                                    created = this.current.D(matchIndex);
                                    if (created.GetChildren().o() > 0 && created.D(0).h().Equals("Row"))
                                    {
                                        created = new JsonTreeNode("Row", "", JsonTreeNode.Array);
                                        created.i(new JsonTreeNode("", text));
                                    }
                                    else
                                    {
                                        created = new JsonTreeNode("", text);
                                    }
                                    this.current.D(matchIndex).i(created);
                                }
                                else if (isLast && existing.GetChildren().o() == 0 && existing.b() != JsonTreeNode.Array)
                                {
                                    JsonTreeNode moved = new JsonTreeNode("", existing.L(), existing.b());
                                    existing.p("");
                                    existing.a(JsonTreeNode.Array);
                                    existing.i(moved);
                                    created = new JsonTreeNode("", text, kind);
                                    existing.i(created);
                                }
                                else
                                {
                                    created = new JsonTreeNode(name, text, kind);
                                    this.current.i(created);
                                    this.current = created;
                                }
                            }
                            else if (isLast)
                            {
                                this.current = this.current.D(matchIndex);
                                this.current.a(kind);
                            }
                            else
                            {
                                throw new ParseException("Invalid Xpath", "XPath index is invalid.  You have skipped a repeated element.");
                            }
                        }
                    }
                }
                // Clearing current makes the next path start from the top-level list.
                this.current = null;
            }
            catch (ParseException ex)
            {
                throw new ProviderException("Error adding XPath: " + ex.D());
            }
        }
        /// <summary>
        /// When both brackets are present, the text after '[' is taken through
        /// StringHelper.Substring up to the index of ']'; otherwise "0" is used. The result of
        /// AttributeMatcher.NJ is returned, and any exception from it becomes a ParseException
        /// naming the segment.
        /// </summary>
        private int ParseIndex(string segment)
        {
            int open = segment.IndexOf('[');
            int close = segment.IndexOf(']');
            string number = "0";
            if (open >= 0 && close >= 0)
            {
                number = StringHelper.Substring(segment, open + 1, close);
            }
            try
            {
                return AttributeMatcher.NJ(number);
            }
            catch (Exception)
            {
                throw new ParseException("JsonWriter Error", "Illegal XPath, predicate only supports indicies. XPath=" + segment);
            }
        }
        /// <summary>
        /// Null passes through unchanged, and decoding through AttributeMatcher.DX happens only
        /// when DecodeValues is set.
        /// </summary>
        private string DecodeValue(string value)
        {
            if (value == null)
            {
                return value;
            }
            if (DecodeValues)
            {
                return AttributeMatcher.DX(value);
            }
            return value;
        }
        /// <summary>
        /// Drops everything from the first '[', so "items[2]" becomes "items". A name without a
        /// bracket is returned as is.
        /// </summary>
        private string StripIndex(string segment)
        {
            int open = segment.IndexOf('[');
            if (open >= 0)
            {
                return StringHelper.Substring(segment, 0, open);
            }
            return segment;
        }
        /// <summary>
        /// Writes each top-level node in order into one buffer with the Compact setting. A result
        /// that is exactly "[]" or "{}" is returned as an empty string instead.
        /// </summary>
        public override string ToString()
        {
            TextBuffer buffer = new TextBuffer();
            for (int index = 0; index < nodes.o(); index++)
            {
                ((JsonTreeNode) nodes.T(index)).L("", buffer, Compact);
            }
            if (buffer.ToString().Equals("[]") || buffer.ToString().Equals("{}"))
            {
                return "";
            }
            return buffer.ToString();
        }
        protected internal bool DecodeValues;
        /// <summary>
        /// Turns on the Row grouping rules in AddPathValue and the choice of node kinds by the
        /// following segment.
        /// </summary>
        protected internal bool ExpandRows;
        protected internal bool Compact = true;
        private MessageList nodes;
        private JsonTreeNode current;
    }
}
