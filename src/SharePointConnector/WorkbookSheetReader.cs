/*
 * Reads parts of an xlsx package as streamed XML: the workbook's sheet list and defined names,
 * shared strings, relationship targets, cell styles and the cells of one worksheet. Each reader
 * derives from XmlHandlerBase. That base registers itself as sink on an EntryExtractorBase, and
 * each reader opens its own package entry in its constructor. Characters arrive through ReadChars
 * and go to an IncrementalXmlParser or, in the shared-strings and sheet readers, to a
 * MarkupTokenizer. Parser callbacks arrive on the explicit interface methods and end in
 * OnStartElement/OnEndElement or their Ns variants, where each reader fills its own fields and
 * lists. Lookup methods only read what those callbacks collected, so they give complete answers
 * only after the entry has been fed through.
 */
namespace SharePointConnector {
    internal class DefaultValues {
        public static DefaultValues DefaultInstance;
        public string FirstValue;
        public string SecondValue;
        public string ThirdValue;
        /// <summary>
        /// The static constructor fills the single shared DefaultInstance before the type is first
        /// used, so readers of DefaultInstance never see null fields.
        /// </summary>
        static DefaultValues()
        {
            DefaultValues.DefaultInstance = new DefaultValues();
            DefaultValues.DefaultInstance.FirstValue = "a";
            DefaultValues.DefaultInstance.SecondValue = "b";
            DefaultValues.DefaultInstance.ThirdValue = "c";
        }
    }

    /// <summary>
    /// Common plumbing for every package-part reader: it owns the parser, a shared text buffer and
    /// the x: prefix handling, and subclasses only override the element and text hooks they need.
    /// </summary>
    internal abstract class XmlHandlerBase : IXmlEventSink, IXmlContentHandler, ICharSource {
        protected EntryExtractorBase source;
        protected IncrementalXmlParser reader;
        /// <summary>
        /// Shared accumulator for element text; it is filled only while captureText is true, and
        /// subclasses that use it must clear it themselves between elements.
        /// </summary>
        protected TextBuffer textBuffer;
        protected object state;
        /// <summary>
        /// Gate for AppendText/AppendRawText in this base class; it starts false so text outside
        /// elements a subclass cares about is dropped.
        /// </summary>
        protected bool captureText;
        /// <summary>
        /// Records the "x:" prefix once an element carrying it has been seen; stays null for
        /// documents whose elements have no prefix.
        /// </summary>
        private string elementPrefix;
        protected XmlHandlerBase(EntryExtractorBase extractor, object state)
        {
            this.source = extractor;
            // The sink is registered before the parser exists, so the source can deliver data to
            // this handler as soon as construction finishes.
            this.source.SetSink(this);
            this.state = state;
            // The parser reports its events back to this object through IXmlEventSink, which maps
            // them onto the virtual hooks below.
            this.reader = new IncrementalXmlParser((IXmlEventSink) this);
            this.reader.Config("CacheContent=false");
            this.reader.Config("CheckPendingException=false");
            this.reader.y(false);
            this.reader.T(false);
            this.textBuffer = new TextBuffer();
            this.captureText = false;
        }

        public virtual void Complete()
        {
            // Asks the source for the next chunk, which in turn comes back through ReadChars.
            this.source.TryReadChunk();
        }

        public virtual void ReadChars(char[] buffer, int offset, int count)
        {
            // Default route for incoming characters; SharedStringsReader2 and SheetReader override
            // ReadChars to feed their MarkupTokenizer instead.
            this.reader.D(buffer, offset, count);
        }
        /// <summary>
        /// The explicit IXmlEventSink members only forward each parser event to the matching named
        /// hook; element events end in OnStartElementNs/OnEndElementNs.
        /// </summary>
        void IXmlEventSink.E(string text) { AppendText(text); }
        void IXmlEventSink.F(string text) { AppendRawText(text); }
        void IXmlEventSink.S(string text) { OnProcessingInstruction(text); }
        void IXmlEventSink.I(string prefix) { OnDocumentType(prefix); }
        void IXmlEventSink.k(string text) { OnEvdefen(text); }
        void IXmlEventSink.u(string text) { OnWhitespace(text); }
        void IXmlEventSink.W(int code, string description) { OnEntityReference(code, description); }
        void IXmlEventSink.S(string name, string[] values) { OnPathSegments(name, values); }
        void IXmlEventSink.I(string id, string text) { OnNamespaceDeclared(id, text); }
        void IXmlEventSink.u(string prefix, string uri) { OnAttributeValue(prefix, uri); }
        void IXmlEventSink.j(string uri, string qName, string localName, bool isEmpty) { OnEndElementNs(uri, qName, localName, isEmpty); }
        void IXmlEventSink.ReadStartElement(string uri, string qName, string localName, bool isEmpty) { OnStartElementNs(uri, qName, localName, isEmpty); }
        /// <summary>
        /// IXmlContentHandler is mapped onto the same hooks, so a handler behaves the same
        /// whichever of the two interfaces delivers its events.
        /// </summary>
        void IXmlContentHandler.E(string text) { AppendText(text); }
        void IXmlContentHandler.F(string text) { AppendRawText(text); }
        void IXmlContentHandler.S(string text) { OnProcessingInstruction(text); }
        void IXmlContentHandler.I(string text) { OnDocumentType(text); }
        void IXmlContentHandler.k(string text) { OnEvdefen(text); }
        void IXmlContentHandler.u(string text) { OnWhitespace(text); }
        void IXmlContentHandler.jjj(string name) { OnDocumentType(name); }
        void IXmlContentHandler.S(string name, string[] values) { OnPathSegments(name, values); }
        void IXmlContentHandler.I(string name, string content) { OnNamespaceDeclared(name, content); }
        void IXmlContentHandler.u(string name, string value) { OnAttributeValue(name, value); }
        void IXmlContentHandler.l(string namespaceUri, string localName, string qualifiedName, bool isEmpty) { OnStartElementNs(namespaceUri, localName, qualifiedName, isEmpty); }
        void IXmlContentHandler.j(string namespaceUri, string localName, string qualifiedName, bool isEmpty) { OnEndElementNs(namespaceUri, localName, qualifiedName, isEmpty); }

        /// <summary>
        /// Hook for element starts after any "x:" prefix has been removed; subclasses override it
        /// to pick out the elements they read.
        /// </summary>
        public virtual void OnStartElement(string name, bool isEmpty)
        {
        }

        public virtual void OnEndElement(string name, bool isEmpty)
        {
        }

        public void OnProcessingInstruction(string data)
        {
        }

        public void OnDocumentType(string text)
        {
        }

        public void OnEntityReference(int kind, string name)
        {
        }

        public void OnPathSegments(string path, string[] segments)
        {
        }

        public void OnEvdefen(string text)
        {
        }

        public void OnWhitespace(string text)
        {
        }

        public void OnNamespaceDeclared(string prefix, string uri)
        {
        }

        public void OnAttributeValue(string name, string value)
        {
        }

        /// <summary>
        /// Strips a leading "x:" so subclasses compare against bare local names: "x:sheet" reaches
        /// OnStartElement as "sheet", and the prefix is remembered for GetPrefix.
        /// </summary>
        public virtual void OnStartElementNs(string uri, string name, string localName, bool isEmpty)
        {
            if (name.StartsWith("x:"))
            {
                name = StringHelper.Substring(name, "x:".Length);
                if (this.elementPrefix == null)
                {
                    this.elementPrefix = "x:";
                }
            }

            this.OnStartElement(name, isEmpty);
        }

        /// <summary>
        /// Same stripping for end tags, so start and end hooks always see matching bare names such
        /// as "definedName".
        /// </summary>
        public virtual void OnEndElementNs(string uri, string name, string localName, bool isEmpty)
        {
            if (name.StartsWith("x:"))
            {
                name = StringHelper.Substring(name, "x:".Length);
                this.elementPrefix = "x:";
            }

            this.OnEndElement(name, isEmpty);
        }

        /// <summary>
        /// Null until an "x:"-prefixed element has been parsed.
        /// </summary>
        public string GetPrefix()
        {
            return this.elementPrefix;
        }

        /// <summary>
        /// Plain text is kept only while captureText is set; a subclass turns it on in its
        /// start-element hook and off at the end tag.
        /// </summary>
        public virtual void AppendText(string text)
        {
            if (this.captureText)
            {
                this.textBuffer.Append(text);
            }
        }

        public virtual void AppendRawText(string text)
        {
            if (this.captureText)
            {
                this.textBuffer.Append(text);
            }
        }

        /// <summary>
        /// The parser is disposed before the source is finished, so no further events reach the
        /// handlers once Close returns.
        /// </summary>
        public virtual void Close()
        {
            this.reader.Dispose();
            this.source.Finish();
        }
    }

    /// <summary>
    /// Reads xl/workbook.xml into a list of sheets, the 1904 date flag and a list of defined names,
    /// and resolves sheet names or defined names to relationship ids and cell references.
    /// </summary>
    internal sealed class WorkbookSheetReader : XmlHandlerBase {
        /// <summary>
        /// Set only by a workbookPr element whose date1904 attribute is exactly "1"; otherwise
        /// stays false.
        /// </summary>
        private bool date1904;
        /// <summary>
        /// definedName, localSheetId and hiddenFlag hold the attributes of the definedName element
        /// currently open, because its reference text only becomes complete at the end tag.
        /// </summary>
        private string definedName;
        private string localSheetId;
        private string hiddenFlag;
        /// <summary>
        /// Sheets are kept in document order; a definedName's localSheetId is used as a position in
        /// this list, not compared with sheetId.
        /// </summary>
        private ItemList<WorkbookSheetReader.SheetInfo> sheets = new ItemList<WorkbookSheetReader.SheetInfo>();
        private ItemList<WorkbookSheetReader.DefinedNameInfo> definedNames = new ItemList<WorkbookSheetReader.DefinedNameInfo>();
        public WorkbookSheetReader(EntryExtractorBase extractor, object state)
        : base(extractor, state)
        {
            // The workbook entry is opened as soon as the reader is created; the sheet and name
            // lists fill up as its data is fed through ReadChars.
            this.source.Open("xl/workbook.xml");
        }

        /// <summary>
        /// Linear, case-insensitive search by sheet name; returns the sheet's relationship id, the
        /// kind of key RelationshipsReader2 stores, or null when no sheet matches.
        /// </summary>
        public string FindSheetTarget(string name)
        {
            for (int i = 0; i < this.sheets.GetCount(); i++)
            {
                WorkbookSheetReader.SheetInfo sheet = this.sheets.Get(i);
                if (AttributeMatcher.EqualsIgnoreCase(sheet.name, name))
                {
                    return sheet.relationId;
                }
            }

            return null;
        }

        /// <summary>
        /// Resolves a name to a sheet's relationship id. With includeDefinedNames a real sheet name
        /// wins first; otherwise the first defined name that matches and whose reference contains
        /// "!" decides the result. For example "Totals" defined as "Data!A1:B2" resolves to
        /// FindSheetTarget("Data").
        /// </summary>
        public string ResolveSheetTarget(string name, bool includeDefinedNames)
        {
            if (includeDefinedNames)
            {
                string target = this.FindSheetTarget(name);
                if (!AttributeMatcher.IsNullOrEmpty(target))
                {
                    return target;
                }

                for (int i = 0; i < this.definedNames.GetCount(); i++)
                {
                    WorkbookSheetReader.DefinedNameInfo info = this.definedNames.Get(i);
                    if (AttributeMatcher.EqualsIgnoreCase(info.name, name))
                    {
                        // Everything before the first "!" is taken as the sheet name; a matching
                        // name whose reference has no "!" is skipped and the search goes on.
                        int separator = info.reference.IndexOf("!");
                        if (separator != -1)
                        {
                            return this.FindSheetTarget(info.reference.Substring(0, separator));
                        }
                    }
                }
            }
            else
            {
                // Without includeDefinedNames only real sheet names are searched.
                return this.FindSheetTarget(name);
            }

            return null;
        }

        public ItemList<WorkbookSheetReader.SheetInfo> GetSheets()
        {
            return this.sheets;
        }

        public override void OnStartElement(string name, bool isEmpty)
        {
            // Each sheet element becomes one SheetInfo; a state of "hidden" in any letter case
            // marks it hidden, while an absent state or any other value leaves it visible.
            if (name.Equals("sheet"))
            {
                string sheetName = AttributeMatcher.DJ(this.reader.GetAttribute("name"));
                string sheetId = this.reader.GetAttribute("sheetId");
                string relationId = this.reader.GetAttribute("id");
                string visibility = this.reader.GetAttribute("state");
                WorkbookSheetReader.SheetInfo sheet = new WorkbookSheetReader.SheetInfo();
                sheet.name = sheetName;
                sheet.sheetId = sheetId;
                sheet.relationId = relationId;
                if (!AttributeMatcher.IsNullOrEmpty(visibility) && AttributeMatcher.EqualsIgnoreCase(visibility, "hidden"))
                {
                    sheet.isHidden = true;
                }
                else
                {
                    sheet.isHidden = false;
                }

                this.sheets.Add(sheet);
            }
            else if (name.Equals("workbookPr"))
            {
                if ("1".Equals(this.reader.GetAttribute("date1904")))
                {
                    this.date1904 = true;
                }
            }
            else if (name.Equals("definedName"))
            {
                // The attributes are kept now, but the record is only built at the end tag, once
                // the element's text (the reference) has been captured into textBuffer.
                this.definedName = this.reader.GetAttribute("name");
                this.localSheetId = this.reader.GetAttribute("localSheetId");
                this.hiddenFlag = this.reader.GetAttribute("hidden");
                // Turns on the base text capture so the reference text between the definedName
                // tags collects in textBuffer.
                this.captureText = true;
            }
        }

        public override void OnEndElement(string name, bool isEmpty)
        {
            // Closes the open definedName: capture stops first so no later text leaks into the
            // buffer, then the record is built from the saved attributes and the captured text.
            if (name.Equals("definedName"))
            {
                this.captureText = false;
                WorkbookSheetReader.DefinedNameInfo info = new WorkbookSheetReader.DefinedNameInfo();
                info.name = this.definedName;
                info.localSheetId = this.localSheetId;
                info.reference = this.textBuffer.ToString();
                // Only "1", compared without regard to case, marks the name as hidden; an absent
                // attribute gives false.
                info.isHiddenFlag = AttributeMatcher.EqualsIgnoreCase(this.hiddenFlag, "1");
                // The record is added only when the IC check on the name is false.
                if (!AttributeMatcher.IC(this.definedName, "", true))
                {
                    this.definedNames.Add(info);
                }

                // The shared buffer is emptied so the next definedName starts with no leftover
                // text.
                this.textBuffer.SetLength(0);
            }
        }

        /// <summary>
        /// Looks up a defined name's reference. "Sheet1!Total" searches for "Total" scoped to the
        /// sheet named Sheet1, while a bare "Total" matches only workbook-level names (no
        /// localSheetId). Returns the first match's reference, or null.
        /// </summary>
        public string ResolveDefinedName(string name)
        {
            string sheetName = null;
            string localName = name;
            if (name.Contains("!"))
            {
                // If the split does not give exactly two parts, as with "a!b!c", the whole input
                // stays the name and no sheet scope is applied.
                string[] parts = StringHelper.Split(name, "!");
                if (parts != null && parts.Length == 2)
                {
                    sheetName = parts[0];
                    localName = parts[1];
                }
            }

            for (int i = 0; i < this.definedNames.GetCount(); i++)
            {
                WorkbookSheetReader.DefinedNameInfo info = this.definedNames.Get(i);
                if (AttributeMatcher.EqualsIgnoreCase(info.name, localName))
                {
                    if (sheetName != null)
                    {
                        // localSheetId is a position in the sheets list; a missing or unparsable
                        // value becomes -1 and never matches a sheet-scoped lookup.
                        int sheetIndex = AttributeMatcher.ParseInt(info.localSheetId, -1);
                        // The index is bounds-checked before use, so a localSheetId beyond the
                        // number of sheets just fails to match.
                        if (sheetIndex != -1 && sheetIndex < this.sheets.GetCount() && AttributeMatcher.EqualsIgnoreCase(sheetName, this.sheets.Get(sheetIndex).name))
                        {
                            return info.reference;
                        }
                    }
                    else if (AttributeMatcher.IsNullOrEmpty(info.localSheetId))
                    {
                        // A name that carries a localSheetId is never returned for an unscoped
                        // lookup, even when its text matches.
                        return info.reference;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Builds a map from display key to reference for every defined name that is not hidden and
        /// passes IsValidReference. Workbook-level names are keyed by their name; sheet-scoped ones
        /// by "SheetName!name", for example "Data!Total".
        /// </summary>
        public ValueMap<string, string> GetDefinedNames()
        {
            ValueMap<string, string> names = new ValueMap<string, string>();
            if (this.definedNames != null)
            {
                for (int i = 0; i < this.definedNames.GetCount(); i++)
                {
                    WorkbookSheetReader.DefinedNameInfo info = this.definedNames.Get(i);
                    TextBuffer key = new TextBuffer();
                    if (!info.isHiddenFlag && this.IsValidReference(info.reference, info.localSheetId))
                    {
                        if (AttributeMatcher.IsNullOrEmpty(info.localSheetId))
                        {
                            key.Append(info.name);
                        }
                        else
                        {
                            // The sheet for the prefix is taken from the sheets list at position
                            // NJ(localSheetId); IsValidReference has already compared that same
                            // sheet's name with the reference.
                            int sheetIndex = AttributeMatcher.NJ(info.localSheetId);
                            key.Append(this.sheets.Get(sheetIndex).name).Append("!").Append(info.name);
                        }

                        // The key, passed through DA, and the reference are given to names through
                        // MI.
                        names.MI(AttributeMatcher.DA(key.ToString()), info.reference);
                    }
                }
            }

            return names;
        }

        private string FindSheetNameById(string sheetId)
        {
            for (int i = 0; i < this.sheets.GetCount(); i++)
            {
                WorkbookSheetReader.SheetInfo sheet = this.sheets.Get(i);
                if (AttributeMatcher.EqualsIgnoreCase(sheet.sheetId, sheetId))
                {
                    return sheet.name;
                }
            }

            return null;
        }

        /// <summary>
        /// Accepts a reference only if it has a "!", contains no "#REF!", names the sheet that
        /// localSheetId points at (when one is given) and has one or two cell parts after the "!".
        /// For example "Sheet1!A1:B2" checks cells A1 and B2.
        /// </summary>
        private bool IsValidReference(string reference, string localSheetId)
        {
            int separator = reference.IndexOf("!");
            try
            {
                // A reference without "!" or containing "#REF!" falls through to false.
                if (separator != -1 && !reference.Contains("#REF!"))
                {
                    // Quotes around the sheet part are removed before comparing, so a quoted sheet
                    // name compares equal to the plain name stored in the sheets list.
                    string sheetName = SheetUtils.UnquoteSheetName(StringHelper.Substring(reference, 0, separator));
                    // For a sheet-scoped name, the reference must point at that same sheet;
                    // otherwise it is rejected.
                    if (!AttributeMatcher.IsNullOrEmpty(localSheetId) && !AttributeMatcher.EqualsIgnoreCase(sheetName, this.sheets.Get(AttributeMatcher.NJ(localSheetId)).name))
                    {
                        return false;
                    }

                    // "A1:B2" splits into two parts and "A1" into one; three or more parts are
                    // rejected below.
                    string[] cells = AttributeMatcher.Split(StringHelper.Substring(reference, separator + 1), ":");
                    if (cells.Length == 2)
                    {
                        // ParseCellRef is called only to check the text; its result is ignored,
                        // and a failure is turned into false by the catch.
                        SheetUtils.ParseCellRef(cells[0]);
                        SheetUtils.ParseCellRef(cells[1]);
                        return true;
                    }
                    else if (cells.Length == 1)
                    {
                        SheetUtils.ParseCellRef(cells[0]);
                        return true;
                    }
                }

                return false;
            }
            catch (System.Exception)
            {
                // Any exception while checking, such as an out-of-range localSheetId or a bad cell
                // reference, counts as an invalid reference instead of reaching the caller.
                return false;
            }
        }

        public bool GetDate1904()
        {
            return this.date1904;
        }

        /// <summary>
        /// One sheet element of the workbook: its display name, sheetId, relationship id and
        /// whether its state was "hidden".
        /// </summary>
        public sealed class SheetInfo {
            public string name;
            public string sheetId;
            public string relationId;
            public bool isHidden;
            public SheetInfo()
            {
            }
        }

        /// <summary>
        /// One definedName element: name, optional sheet position, the reference text between its
        /// tags, and its hidden flag.
        /// </summary>
        private sealed class DefinedNameInfo {
            public string name;
            public string localSheetId;
            public string reference;
            public bool isHiddenFlag;
            public DefinedNameInfo()
            {
            }
        }
    }

    /// <summary>
    /// Reads xl/sharedStrings.xml into a list of strings in document order, one per si element, so
    /// a cell's shared-string index can be turned into text with GetString.
    /// </summary>
    internal sealed class SharedStringsReader2 : XmlHandlerBase, IXmlContentHandler {
        /// <summary>
        /// 0 = directly inside si, 1 = inside a phonetic rPh run, 2 = inside a rich-text r run;
        /// only text read in states 0 and 2 becomes part of the string.
        /// </summary>
        private int runState;
        private MessageList strings;
        private MarkupTokenizer tokenizer;
        /// <summary>
        /// Name of the last element started; text is collected only while this is "t".
        /// </summary>
        private string currentElement;
        /// <summary>
        /// currentString gathers the whole si entry, while currentText gathers just the t element
        /// now open.
        /// </summary>
        private TextBuffer currentString;
        private TextBuffer currentText;
        public SharedStringsReader2(EntryExtractorBase extractor, object state)
        : base(extractor, state)
        {
            this.source.Open("xl/sharedStrings.xml");
            // Character data goes through this tokenizer rather than the base parser; it calls
            // back into this object as IXmlContentHandler.
            this.tokenizer = new MarkupTokenizer(this, state);
            this.tokenizer.SetEntityMode(2);
            this.strings = new MessageList();
            this.currentString = new TextBuffer();
            this.currentText = new TextBuffer();
        }

        /// <summary>
        /// Overrides the base routing so every chunk goes to the tokenizer.
        /// </summary>
        public override void ReadChars(char[] buffer, int offset, int count)
        {
            this.tokenizer.FeedChars(buffer, offset, count);
        }

        /// <summary>
        /// Only text inside a t element is kept; captureText is not consulted here.
        /// </summary>
        public override void AppendText(string text)
        {
            if (this.currentElement != null && this.currentElement.Equals("t"))
            {
                this.currentText.Append(text);
            }
        }

        /// <summary>
        /// si starts a new entry and clears the accumulated string; rPh and r switch the run state,
        /// and t clears the per-element text buffer.
        /// </summary>
        public override void OnStartElement(string name, bool isEmpty)
        {
            this.currentElement = name;
            if (name.Equals("si"))
            {
                this.currentString.SetLength(0);
                this.runState = 0;
            }
            else if (name.Equals("rPh"))
            {
                this.runState = 1;
            }
            else if (name.Equals("r"))
            {
                this.runState = 2;
            }
            else if (name.Equals("t"))
            {
                this.currentText.SetLength(0);
            }

            this.captureText = true;
        }

        public override void OnEndElement(string name, bool isEmpty)
        {
            // The finished entry is added at the next position, so the list index is the
            // shared-string index cells refer to.
            if (name.Equals("si"))
            {
                this.strings.Add((object) this.currentString.ToString());
                this.runState = 0;
            }
            else if (name.Equals("r") || name.Equals("rPh"))
            {
                this.runState = 0;
            }
            else if (name.Equals("t"))
            {
                // Text of phonetic runs (state 1) is dropped. For example, si containing r/t "ab"
                // and rPh/t "x" yields "ab".
                if (this.runState == 0 || this.runState == 2)
                {
                    this.currentString.Append(AttributeMatcher.DJ(this.currentText.ToString()));
                }
            }
        }

        /// <summary>
        /// The base parser and source are closed first, then the tokenizer is released.
        /// </summary>
        public override void Close()
        {
            base.Close();
            this.tokenizer.Release();
        }

        public void OnCharacterData(string name)
        {
        }

        /// <summary>
        /// Returns the string for a zero-based shared-string index, as read in document order.
        /// </summary>
        public string GetString(int index)
        {
            return (string) this.strings.T(index);
        }

        /// <summary>
        /// Raw text is kept only inside t; when the tokenizer reports newline normalization, "\r\n"
        /// becomes "\n", so "a\r\nb" is stored as "a\nb".
        /// </summary>
        public override void AppendRawText(string text)
        {
            if (this.currentElement != null && this.currentElement.Equals("t"))
            {
                if (this.tokenizer.IsNewlineNormalized())
                {
                    text = AttributeMatcher.Replace(text, "\r\n", "\n");
                }

                this.currentText.Append(text);
            }
        }

        /// <summary>
        /// Passes the flag straight to the tokenizer's newline normalization, which then decides
        /// whether AppendRawText rewrites CRLF.
        /// </summary>
        public void SetPreserveWhitespace(bool value)
        {
            this.tokenizer.SetNormalizeNewlines(value);
        }
    }

    /// <summary>
    /// Reads a relationships part into a map from upper-cased relationship Id to Target, and turns
    /// an id into a package path.
    /// </summary>
    internal sealed class RelationshipsReader2 : XmlHandlerBase {
        private PropertyDictionary relationships;
        public RelationshipsReader2(EntryExtractorBase extractor, object state)
        : base(extractor, state)
        {
            // By default the workbook's relationships part is read; the other constructor reads
            // any given part path.
            this.source.Open("xl/_rels/workbook.xml.rels");
            this.relationships = new PropertyDictionary();
        }

        public RelationshipsReader2(EntryExtractorBase extractor, object state, string path)
        : base(extractor, state)
        {
            this.source.Open(path);
            this.relationships = new PropertyDictionary();
        }

        public override void OnStartElement(string name, bool isEmpty)
        {
            if (name.Equals("Relationship"))
            {
                // Ids are stored upper-cased, and lookups upper-case their argument too, so
                // matching ignores case.
                this.relationships.J(this.reader.GetAttribute("Id").ToUpper(), this.reader.GetAttribute("Target"));
            }
        }

        /// <summary>
        /// Returns the package path for an id, or null if unknown. A target starting with "/" is
        /// package-absolute and loses the slash ("/xl/worksheets/sheet1.xml" becomes
        /// "xl/worksheets/sheet1.xml"); any other target is taken as relative to "xl/"
        /// ("worksheets/sheet1.xml" becomes "xl/worksheets/sheet1.xml").
        /// </summary>
        public string ResolveTarget(string id)
        {
            if (this.relationships.ContainsKey((object) id.ToUpper()))
            {
                string target = (string) this.relationships.Get(id.ToUpper());
                if (target.StartsWith("/"))
                {
                    return StringHelper.Substring(target, 1);
                }

                return "xl/" + target;
            }

            return null;
        }

        public ItemList<string> GetAllTargets()
        {
            ItemList<string> targets = new ItemList<string>();
            foreach (object key in this.relationships)
            {
                // Each item the dictionary enumerates is turned into a string with string.Concat;
                // none of the path rewriting in ResolveTarget is applied.
                targets.Add(string.Concat(key));
            }

            return targets;
        }
    }

    /// <summary>
    /// Reads xl/styles.xml for two things: custom number formats keyed by numFmtId, and the
    /// numFmtId of each cellXfs xf entry in order, so a cell's style index can be turned into a
    /// format code or category.
    /// </summary>
    internal sealed class StylesReader2 : XmlHandlerBase {
        private PropertyDictionary numberFormats;
        private MessageList cellFormats;
        /// <summary>
        /// 0 = outside both sections, 1 = inside numFmts, 2 = inside cellXfs; it keeps xf and
        /// numFmt elements found elsewhere, such as under cellStyleXfs, from being read.
        /// </summary>
        private int section;
        public StylesReader2(EntryExtractorBase extractor, object state)
        : base(extractor, state)
        {
            this.source.Open("xl/styles.xml");
            this.numberFormats = new PropertyDictionary();
            this.cellFormats = new MessageList();
        }

        public override void OnStartElement(string name, bool isEmpty)
        {
            if (name.Equals("cellXfs"))
            {
                this.section = 2;
            }
            else if (name.Equals("numFmts"))
            {
                this.section = 1;
            }
            else if (this.section == 1 && name.Equals("numFmt"))
            {
                // A custom format code is stored under its numFmtId string, after passing through
                // yN.
                this.numberFormats.J(this.reader.GetAttribute("numFmtId"), AttributeMatcher.yN(this.reader.GetAttribute("formatCode")));
            }
            else if (this.section == 2 && name.Equals("xf"))
            {
                // Each xf's numFmtId is handed to cellFormats in document order, so its position
                // matches the style index cells use.
                this.cellFormats.y((object) this.reader.GetAttribute("numFmtId"));
            }
        }

        public override void OnEndElement(string name, bool isEmpty)
        {
            // Leaving either section resets the state, so later xf elements outside cellXfs are
            // ignored.
            if (name.Equals("cellXfs"))
            {
                this.section = 0;
            }
            else if (name.Equals("numFmts"))
            {
                this.section = 0;
            }
        }

        /// <summary>
        /// A custom numFmts entry takes precedence; otherwise the built-in table in
        /// NumberFormatTables supplies the code. An xf without a numFmtId gives null.
        /// </summary>
        public string GetNumberFormat(int styleIndex)
        {
            string formatId = (string) this.cellFormats.T(styleIndex);
            if (AttributeMatcher.IsNullOrEmpty(formatId))
            {
                return null;
            }

            if (this.numberFormats.ContainsKey((object) formatId))
            {
                return (string) this.numberFormats.Get(formatId);
            }

            return NumberFormatTables.GetFormatCode(formatId);
        }

        /// <summary>
        /// Like GetNumberFormat but returns a category id from NumberFormatTables; an xf without a
        /// numFmtId gives 16.
        /// </summary>
        public int GetFormatType(int styleIndex)
        {
            string formatId = (string) this.cellFormats.T(styleIndex);
            if (AttributeMatcher.IsNullOrEmpty(formatId))
            {
                return 16;
            }

            return NumberFormatTables.GetCategoryId(formatId);
        }
    }

    /// <summary>
    /// Streams one worksheet and passes its contents to an IPageLayout: the dimension bounds,
    /// per-column styles from cols, row starts and ends, and each cell's row, column, value, style
    /// and type. A small parseState machine tracks which element is open, attribute callbacks fill
    /// a reused CellBuilder, and each cell's end tag emits it to the layout.
    /// </summary>
    internal sealed class SheetReader : XmlHandlerBase, IXmlContentHandler, ICharSource {
        private IPageLayout layout;
        /// <summary>
        /// Column of the last emitted cell, used to place a following cell that has no usable r
        /// attribute.
        /// </summary>
        private int lastColumn;
        /// <summary>
        /// Row index of the last finished row, used to number a row whose cells give no row.
        /// </summary>
        private int lastRow;
        private MarkupTokenizer tokenizer;
        private StringPool2 stringPool;
        /// <summary>
        /// Prefix cut from every element name before matching; null means names are used as given.
        /// </summary>
        private string prefix;
        private SheetReader.CellBuilder cell = new SheetReader.CellBuilder();
        private SheetReader.ColumnRange columnRange = new SheetReader.ColumnRange();
        /// <summary>
        /// True until the first cell of the current row has been placed; reset at each row end.
        /// </summary>
        private bool rowStart = true;
        /// <summary>
        /// -1 before any known element, 0 dimension, 1 cols, 2 row, 3 cell, 4 inside v or t (value
        /// text is kept), 5 inside f (formula text is not kept).
        /// </summary>
        private int parseState = -1;
        /// <summary>
        /// Scratch space for short attribute values such as cell references and row numbers; values
        /// are copied in up to its 256-char length.
        /// </summary>
        private char[] charBuffer = new char[256];
        public SheetReader(EntryExtractorBase extractor, object state, IPageLayout layout)
        : base(extractor, state)
        {
            this.layout = layout;
            this.tokenizer = new MarkupTokenizer(this, state);
            // The worksheet tokenizer uses entity mode 1, unlike the shared-strings reader, which
            // uses mode 2.
            this.tokenizer.SetEntityMode(1);
            this.stringPool = new StringPool2();
        }

        /// <summary>
        /// Names are shortened by the prefix's length without checking their text, so the value
        /// must be the prefix actually on every element; with "x:", "x:row" becomes "row".
        /// </summary>
        public void SetPrefix(string value)
        {
            this.prefix = value;
        }

        /// <summary>The tokenizer reports each attribute of a cell, row or col element as it reads it.</summary>
        void IXmlContentHandler.jjj(string name) { OnCharacters(name); }

        public bool HasPendingText()
        {
            return this.source.TryReadChunk();
        }

        public override void ReadChars(char[] buffer, int offset, int count)
        {
            this.tokenizer.FeedChars(buffer, offset, count);
        }

        /// <summary>
        /// Text is added to the current cell only in state 4, so text inside f or other elements
        /// never becomes a value.
        /// </summary>
        public override void AppendText(string text)
        {
            if (this.parseState == 4)
            {
                this.cell.Append(text);
            }
        }

        public override void OnStartElementNs(string uri, string name, string localName, bool isEmpty)
        {
            if (this.prefix != null)
            {
                name = StringHelper.Substring(name, this.prefix.Length);
            }

            // Dispatch on name length first keeps the per-element cost low for the frequent
            // one-letter elements c, v, t and f.
            switch (name.Length)
            {
                case 1:
                    switch (name[0])
                    {
                        case 'c':
                            this.parseState = 3;
                            break;
                        // Both v (stored value) and t (inline-string text) collect their text into
                        // the cell.
                        case 't':
                        case 'v':
                            this.parseState = 4;
                            break;
                        case 'f':
                            this.parseState = 5;
                            break;
                    }

                    break;
                case 3:
                    // row always switches to state 2, while col is honoured only inside cols and
                    // only resets the range that the min, max and style attributes will fill.
                    if (name.Equals("row"))
                    {
                        this.parseState = 2;
                    }
                    else if (this.parseState == 1 && name.Equals("col"))
                    {
                        this.columnRange.minColumn = -1;
                        this.columnRange.maxColumn = -1;
                        this.columnRange.columnStyle = null;
                    }

                    break;
                case 4:
                    if (name.Equals("cols"))
                    {
                        this.parseState = 1;
                    }
                    break;
                default:
                    // Any other name of length 2 or 5 and more leaves the state as it is unless it
                    // is dimension.
                    if (name.Equals("dimension"))
                    {
                        this.parseState = 0;
                    }

                    break;
            }
        }

        public override void OnEndElementNs(string uri, string name, string localName, bool isEmpty)
        {
            if (this.prefix != null)
            {
                name = StringHelper.Substring(name, this.prefix.Length);
            }

            // A cell without a usable r attribute (column -1 or 0) is placed from context: as the
            // first cell of a row it goes to column 1, otherwise right after the previous cell.
            if (this.parseState == 3 && name.Equals("c"))
            {
                if (this.cell.columnIndex == -1 || this.cell.columnIndex == 0)
                {
                    if (this.rowStart)
                    {
                        // If the row number is missing (0) or repeats the last row, the next row
                        // is assumed: with lastRow 3, a row and cell without r land at row 4,
                        // column 1.
                        if (this.cell.rowIndex == 0 || this.cell.rowIndex == this.lastRow)
                        {
                            this.cell.rowIndex = this.lastRow + 1;
                        }

                        this.layout.SetTop(this.cell.rowIndex);
                        this.cell.columnIndex = 1;
                        this.rowStart = false;
                    }
                    else
                    {
                        // With lastColumn 2, a following cell without r lands in column 3.
                        this.cell.columnIndex = this.lastColumn + 1;
                    }
                }

                // Build returns null for a cell with no text, so empty cells reach the layout with
                // a null value.
                this.layout.SetCell(this.cell.rowIndex, this.cell.columnIndex, this.cell.Build(), this.cell.styleIndex, this.cell.cellType);
                this.lastColumn = this.cell.columnIndex;
                this.cell.Reset();
                // Column, style and type are cleared for the next cell, while rowIndex is kept so
                // following cells of the same row reuse it.
                this.cell.columnIndex = -1;
                this.cell.styleIndex = null;
                this.cell.cellType = null;
                // Back to row state, ready for the next c element.
                this.parseState = 2;
            }
            else if (this.parseState == 4)
            {
                // Leaving v or t returns to cell state so the cell's end tag is recognised.
                if (name.Equals("v") || name.Equals("t"))
                {
                    this.parseState = 3;
                }
            }
            else if (this.parseState == 2 && name.Equals("row"))
            {
                // The finished row is reported and remembered, and rowStart lets the next row's
                // first cell be numbered from it.
                this.layout.SetLeft(this.cell.rowIndex);
                this.lastRow = this.cell.rowIndex;
                this.rowStart = true;
            }
            else if (this.parseState == 1 && name.Equals("col"))
            {
                // Applies the column style to every column in the inclusive range: min 2 and max 4
                // call SetCellText for columns 2, 3 and 4.
                for (int column = this.columnRange.minColumn; column <= this.columnRange.maxColumn; column++)
                {
                    this.layout.SetCellText(column, this.columnRange.columnStyle);
                }
            }
            else if (this.parseState == 5 && name.Equals("f"))
            {
                // Leaving f returns to cell state; the formula text was never kept.
                this.parseState = 3;
            }
        }

        public override void Close()
        {
            base.Close();
            this.tokenizer.Release();
        }

        /// <summary>
        /// Receives attribute names from the tokenizer and reads the current value through it,
        /// interpreting the name by the element state. Unknown names and states are ignored.
        /// </summary>
        public void OnCharacters(string name)
        {
            switch (this.parseState)
            {
                default:
                    return;
                case 3:
                    if (name.Length == 1)
                    {
                        // On a c element: r gives the column, s the style index and t the cell
                        // type; s and t values are taken through the shared stringPool.
                        char attribute = name[0];
                        switch (attribute)
                        {
                            default:
                                return;
                            case 'r':
                                // The reference, for example "C5", is copied into charBuffer and
                                // ParseColumnLetters gives the column index from its characters.
                                int length = this.tokenizer.CopyValueTo(this.charBuffer, 0, this.charBuffer.Length);
                                int column = SheetUtils.ParseColumnLetters(this.charBuffer, 0, length);
                                this.cell.columnIndex = column;
                                return;
                            case 's':
                                this.cell.styleIndex = this.tokenizer.ExtractValue(this.stringPool);
                                return;
                            case 't':
                                this.cell.cellType = this.tokenizer.ExtractValue(this.stringPool);
                                return;
                        }
                    }

                    break;
                case 1:
                    if (AttributeMatcher.gX("min", name))
                    {
                        // int.Parse throws on a value that is not a plain integer.
                        this.columnRange.minColumn = int.Parse(this.tokenizer.ReadValue());
                        return;
                    }
                    else if (AttributeMatcher.gX("max", name))
                    {
                        this.columnRange.maxColumn = int.Parse(this.tokenizer.ReadValue());
                        return;
                    }
                    else if (AttributeMatcher.gX("style", name))
                    {
                        this.columnRange.columnStyle = this.tokenizer.ReadValue();
                        return;
                    }

                    break;
                case 2:
                    // A row's r attribute sets the row for its cells and reports the row start to
                    // the layout at once.
                    if (this.IsSingleChar(name, 'r'))
                    {
                        int row = this.ReadInt();
                        this.cell.rowIndex = row;
                        this.layout.SetTop(row);
                        return;
                    }

                    break;
                case 0:
                    if (AttributeMatcher.gX("ref", name))
                    {
                        // The ref value is parsed into four bounds that are passed in order to
                        // SetBounds.
                        int[] bounds = SheetUtils.ParseDimension(this.tokenizer.ReadValue());
                        this.layout.SetBounds(bounds[0], bounds[1], bounds[2], bounds[3]);
                    }

                    break;
            }
        }

        /// <summary>
        /// Raw text reaches the cell only inside v or t; with normalization on, "\r\n" is rewritten
        /// to "\n" first.
        /// </summary>
        public override void AppendRawText(string text)
        {
            if (this.parseState == 4)
            {
                if (this.tokenizer.IsNewlineNormalized())
                {
                    text = AttributeMatcher.Replace(text, "\r\n", "\n");
                }

                this.cell.Append(text);
            }
        }

        /// <summary>
        /// Passes the flag to the tokenizer's newline normalization, which AppendRawText checks.
        /// </summary>
        public void SetTrimWhitespace(bool value)
        {
            this.tokenizer.SetNormalizeNewlines(value);
        }

        private bool IsSingleChar(string text, char expected)
        {
            return text.Length == 1 && text[0] == expected;
        }

        /// <summary>
        /// Builds an int from ASCII digits in the copied value, each digit being its char code
        /// minus 48: "12" gives 1*10+2 = 12. Signs and non-digit characters are not handled.
        /// </summary>
        private int ReadInt()
        {
            int length = this.tokenizer.CopyValueTo(this.charBuffer, 0, this.charBuffer.Length);
            int value = 0;
            for (int i = 0; i < length; i++)
            {
                int digit = this.charBuffer[i] - 48;
                value = value * 10 + digit;
            }

            return value;
        }

        /// <summary>
        /// Collects one cell's attributes and text; value text is kept as a single string until a
        /// second fragment arrives, and only then is a TextBuffer created.
        /// </summary>
        private sealed class CellBuilder {
            public int rowIndex;
            public int columnIndex;
            public string cellType;
            public string styleIndex;
            public TextBuffer builder;
            public string pendingText;
            public CellBuilder()
            {
            }

            /// <summary>
            /// Joins any pending fragment into the buffer and returns the text, or null when
            /// nothing non-empty was collected.
            /// </summary>
            public string Build()
            {
                if (this.builder != null)
                {
                    if (this.pendingText != null)
                    {
                        this.builder.Append(this.pendingText);
                        this.pendingText = null;
                    }

                    if (this.builder.Length() != 0)
                    {
                        return this.builder.ToString();
                    }
                }
                else if (this.pendingText != null && this.pendingText.Length != 0)
                {
                    return this.pendingText;
                }

                return null;
            }

            /// <summary>
            /// First fragment is stored as is; the second creates a buffer sized for both and moves
            /// both into it; later fragments go straight into the buffer.
            /// </summary>
            public void Append(string text)
            {
                if (this.builder != null)
                {
                    this.builder.Append(text);
                }
                else if (this.pendingText == null)
                {
                    this.pendingText = text;
                }
                else
                {
                    this.builder = new TextBuffer(this.pendingText.Length + text.Length);
                    this.builder.Append(this.pendingText).Append(text);
                    this.pendingText = null;
                }
            }

            /// <summary>
            /// Drops collected text only; the caller clears column, style and type itself.
            /// </summary>
            public void Reset()
            {
                this.builder = null;
                this.pendingText = null;
            }
        }

        /// <summary>
        /// Holds the min, max and style attributes of the col element being read until its end tag
        /// applies them.
        /// </summary>
        private sealed class ColumnRange {
            public int minColumn;
            public int maxColumn;
            public string columnStyle;
            public ColumnRange()
            {
            }
        }
    }
}
