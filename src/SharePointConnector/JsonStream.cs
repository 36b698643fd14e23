/*
 * Turns parser events for a JSON document into tabular records. A caller registers repeating paths
 * through SetPaths, ReadInput, ProcessWithKey or ReadPathInput, then passes text to ParseMarkup or
 * ParseChars, then calls FinishInput. During parsing, OnStart and OnEnd keep pathStack in step
 * with the element being read. When the current path matches a registered path, TryStartRecord
 * opens a record in elementState, and EmitResults sends out any rows still pending. Values are
 * kept in currentValue until the element ends, then StoreValue files them under mapped column
 * names or raw paths. Exceptions in the handlers are saved in Error instead of thrown, so later
 * events are skipped and the next ThrowIfError rethrows them.
 */
using System;

namespace SharePointConnector {
  /// <summary>Receives JSON parser events, tracks element paths and emits repeating elements as records.</summary>
  /// <seealso cref="JsonStreamFlatten">
  /// </seealso>
  /// <seealso cref="JsonStreamIndexed">
  /// </seealso>
  internal class JsonStream : JsonStreamBase, IStreamListener, IJsonParserHandler {
    /// <summary>
    /// A null context is rejected at once. rootPath is read from the path builder a single time,
    /// and that same buffer is passed to the stream listener on every start and end event.
    /// </summary>
    public JsonStream(ConnectionContext c) {
      if (c == null) {
        throw new ParseException("JsonStream", "The context must be specified for JsonStream to create items.");
      }
      context = c;
      this.pathStack = new PathBuilder(this.pathOptions);
      rootPath = this.pathStack.w();
    }

    /// <summary>Parses the markup, using a single repeating element path.</summary>
    public void ProcessWithKey(string c, string k) {
      ItemList<string> t = new ItemList<string>();
      // An empty key leaves the list empty, and SetPaths then registers "/json", so the whole
      // document becomes the record.
      if (k.Length > 0) {
        t.Add(k);
      }
      ReadInput(c, t);
    }

    /// <summary>Sets the repeating element paths, parses the markup and finishes the input.</summary>
    public void ReadInput(string c, ItemList<string> k) {
      // The order matters because SetPaths is what creates the parser. Parsing first would use a
      // missing parser or one left over from earlier input.
      SetPaths(k);
      ParseMarkup(c);
      FinishInput();
    }

    /// <summary>Sets a single repeating element path.</summary>
    public void ReadPathInput(string c) {
      ItemList<string> k = new ItemList<string>();
      if (c.Length > 0) {
        k.Add(c);
      }
      SetPaths(k);
    }

    /// <summary>Creates the parser and registers the repeating element paths; paths with wildcards are kept apart.</summary>
    public virtual void SetPaths(ItemList<string> c) {
      // Each call builds a new parser wired to this object's handlers, so repeating paths must be
      // set before any text is parsed.
      parser = new JsonParser((IJsonParserHandler)this);
      ConfigureParser();
      // With no paths given, "/json" is registered so that the root itself is the repeating
      // element.
      if (c.GetCount() == 0) {
        knownNames.Add((Object)"/json");
      }
      else {
        using (ItemEnumerator<string> k = c.v()) {
          while (k.MoveNext()) {
            string t = JsonStreamBase.ToJsonPath(k.Current, escapePaths);
            if (t.IndexOf(JsonStreamBase.WildcardChar) > 0) {
              repeatPathList.Add((Object)t);
            }
            else {
              knownNames.Add((Object)t);
            }
          }
        }
      }
      elementState.e();
      // The two flags are read on every event rather than recounting the maps each time.
      hasElementMap = ElementMap != null && ElementMap.D() > 0;
      hasRepeatPaths = repeatPathList != null && repeatPathList.D() > 0;
    }

    /// <summary>
    /// Options are passed as name=value strings. Charset and InputFormat are read from fields here,
    /// so a change to them applies only at the next SetPaths or ResetStream.
    /// </summary>
    private void ConfigureParser() {
      parser.L(false);
      parser.x("CacheContent=False");
      parser.x("TrackNameStackIndexes=True");
      parser.x("FireEndElementBeforeStackUpdate=True");
      parser.x("Charset=" + base.charset);
      parser.x("InputFormat=" + InputFormat);
      parser.x("FireEventsOnBrackets=True");
    }

    /// <summary>Resets the parser so that the stream can be reused.</summary>
    public void ResetStream() {
      // Options are applied again after the reset so the reused parser behaves the same as a new
      // one.
      parser.q();
      ConfigureParser();
    }

    /// <summary>Parses markup given as a string.</summary>
    public void ParseMarkup(string markup) {
      // An error saved by an earlier event is raised before any new text is read.
      this.ThrowIfError();
      ValidateMarkup();
      parser.SetText(markup);
      if (base.contentType != null && !base.contentType.Contains(AttributeMatcher.Coalesce(contentPrefix, "json"))) {
        throw XmlErrors.J("500", "Invalid JSON markup. Expected json, but instead found [{0}].", new Object[]{base.contentType});
      }
      // Parser exceptions whose message contains "Invalid JSON" are rethrown with an "Expected
      // json" prefix. Every other exception becomes a ParseException with code "500".
      try {
        parser.U();
      }
      catch (System.Exception ex) {
        if (AttributeMatcher.GetMessage(ex).Contains("Invalid JSON")) {
          throw XmlErrors.J("500", "{0} Expected json, but could not parse the response.", new Object[]{AttributeMatcher.GetMessage(ex)});
        }
        throw new ParseException("500", AttributeMatcher.GetMessage(ex));
      }
    }

    /// <summary>Parses markup given as a character buffer.</summary>
    public void ParseChars(char[] markup, int offSet, int count) {
      // Unlike ParseMarkup, this passes the buffer slice straight to the parser with no SetText
      // call. Write and ParseAllChars both route here.
      this.ThrowIfError();
      ValidateMarkup();
      try {
        parser.p(markup, offSet, count);
      }
      catch (System.Exception ex) {
        if (AttributeMatcher.GetMessage(ex).Contains("Invalid JSON")) {
          throw XmlErrors.J("500", "{0} Expected json, but could not parse the response.", new Object[]{AttributeMatcher.GetMessage(ex)});
        }
        throw new ParseException("500", AttributeMatcher.GetMessage(ex));
      }
    }

    /// <summary>
    /// Rethrows any error that the last events saved, so a failure in a handler surfaces when input
    /// ends.
    /// </summary>
    public virtual void FinishInput() {
      elementState.e();
      this.ThrowIfError();
    }

    public virtual ValueMap<string, string> GetFlattenedMap() {
      // Flattening is only provided by the JsonStreamFlatten override.
      throw new ParseException("JsonStream", "Use JsonStreamFlatten for flattening functionality.");
    }

    public void SetResultHandler(ResultReceiver c) {
      resultHandler = c;
    }

    /// <summary>Sets the mapping from element paths to column names.</summary>
    public virtual void SetElementMap(PropertyDictionary c) {
      // Keys become internal "/json/..." paths, and values are lowercased when lowerCase is set.
      // Paths are converted with the escapePaths value in force at the time of this call.
      ElementMap = base.NormalizeMap(c, base.lowerCase, escapePaths);
      hasElementMap = c != null && c.D() > 0;
    }

    public virtual void SetElementName(string c) {
      elementState.o(c);
    }

    /// <summary>Sets the mapping from element paths to the columns that receive the element names.</summary>
    public virtual void SetNameElementMap(PropertyDictionary c) {
      NameElementMap = base.NormalizeMap(c, base.lowerCase, escapePaths);
      hasNameElementMap = c != null && c.D() > 0;
    }
    public virtual void SetEscapePaths(bool c) {
      // Paths already converted by SetPaths or SetElementMap keep the escaping they had, so this
      // should be called before them.
      escapePaths = c;
      this.pathStack.s(c);
    }
    public void SetTargetPath(string c) {
      // Any earlier target path is replaced, so only a single target is kept. StoreValue copies
      // the value found there into result.
      targetPaths = new ObjectList2();
      targetPaths.Add((Object)JsonStreamBase.ToJsonPath(c, escapePaths));
    }
    public virtual void SetAutoPaging(bool c) {
      autoPaging = c;
    }
    /// <summary>Returns the value found at the target path.</summary>
    public string GetResult() {
      return result;
    }
    public void SetListener(global::IStreamListener c) {
      streamListener = c;
    }
    /// <summary>
    /// The value is only held in currentValue here. OnEnd stores it when the element closes, which
    /// is why OnStart and OnEnd clear it.
    /// </summary>
    public virtual void OnValue(string c) {
      if (this.Error != null) {
        return;
      }
      try {
        // The parser's value type picks the form. Type 5 gives null, and type 2 has its escapes
        // decoded unless isRawText is set. Any other type is kept exactly as received.
        if (parser.y() == 5) {
          currentValue = null;
        }
        else if (parser.y() == 2) {
          if (isRawText) {
            currentValue = c;
          }
          else {
            currentValue = AttributeMatcher.DecodeEscapes(c, true);
          }
        }
        else {
          currentValue = c;
        }
        // A value inside a newly opened array shows the array is not empty, so OnEnd will not
        // store an empty element for it.
        arrayOpened = false;
      }
      catch (System.Exception ex) {
        this.Error = ex;
      }
    }
    /// <summary>
    /// c is either a member name or, because of FireEventsOnBrackets, a bracket. Names are pushed
    /// onto pathStack. Brackets push nothing, so TryStartRecord sees the path of the member that
    /// owns the bracket.
    /// </summary>
    public virtual void OnStart(string c) {
      if (this.Error != null) {
        return;
      }
      arrayOpened = false;
      // SetContentType returns a non-empty name unchanged and resolves an empty one through
      // GetPathSegment.
      c = SetContentType(c);
      try {
        if (hasWildcard) {
          // The wildcard path is taken before this element is pushed, so it sits under the parent
          // path.
          wildcardPath = this.pathStack.ToString() + "/*";
        }
        isObject = false;
        isArray = false;
        if (c.Equals("{")) {
          isObject = true;
        }
        else if (c.Equals("[")) {
          isArray = true;
          arrayOpened = true;
        }
        else {
          this.pathStack.f(c);
        }
        if (isObject || isArray) {
          this.TryStartRecord(c);
        }
        if (streamListener != null) {
          streamListener.jWH(rootPath);
        }
        // Cleared so that a value from an earlier sibling is not stored against this element.
        currentValue = null;
      }
      catch (System.Exception ex) {
        this.Error = ex;
      }
    }
    public virtual void OnEnd(string c) {
      if (this.Error != null) {
        return;
      }
      if (streamListener != null) {
        // The listener is told about the end before the path is popped.
        streamListener.tB(rootPath, currentValue);
      }
      c = SetContentType(c);
      bool k = false;
      // t is the index of the innermost entry on the parser's name stack, and t == 0 means the
      // outermost element is ending.
      int t = parser.CountNames() - 1;
      if (c.Equals("}") || c.Equals("]") || t == 0) {
        // An array that closes while arrayOpened is still true received no value or child, so an
        // empty element is stored for it.
        if (arrayOpened) {
          if (!this.pathStack.b(elementState.D()) || JsonStreamBase.IsArrayAt(parser, t)) {
            try {
              StoreElement("");
            }
            catch (System.Exception ex) {
              this.Error = ex;
            }
          }
        }
        if (elementState.K() && this.pathStack.b(elementState.D())) {
          if (c.Equals("}") || !JsonStreamBase.IsNestedArrayAt(parser, t)) {
            try {
              elementState.h();
              if (arrayOpened && !elementState.K() && elementState.o() && !JsonStreamBase.IsArrayAt(parser, t)) {
                elementState.T();
              }
            }
            catch (System.Exception ex) {
              this.Error = ex;
            }
          }
        }
        arrayOpened = false;
        // At the root, isRootClosed is set before EmitResults, so an input that produced no rows
        // can still emit the outer-value row.
        if (t == 0) {
          try {
            isRootClosed = true;
            if (elementState.K()) {
              elementState.h();
            }
            EmitResults();
            this.pathStack.i();
          }
          catch (System.Exception ex) {
            this.Error = ex;
          }
        }
        return;
      }
      // k marks an element that still has no name after SetContentType.
      if (AttributeMatcher.IsNullOrEmpty(c)) {
        k = true;
      }
      try {
        if (!k) {
          // A named element with parser.y() of 0 or 1 ends with only a path pop and stores
          // nothing.
          if (parser.y() == 1 || parser.y() == 0) {
            this.pathStack.i();
            return;
          }
        }
        // A named element with no value whose path is a repeat path closes its record. The path is
        // popped here because the method returns early.
        if (currentValue == null && !k && this.TryStartRecord(GetPathAt(parser.CountNames() - 1, null))) {
          if (this.emitRepeats) {
            OnRepeatBoundary();
          }
          elementState.h();
          if (!this.emitRepeats && !elementState.K()) {
            elementState.T();
          }
          this.pathStack.i();
          return;
        }
        if (k) {
          if (!JsonStreamBase.IsArrayAt(parser, t) || parser.o(t) == 0) {
            if (this.TryStartRecord(c)) {
              OnRepeatBoundary();
            }
          }
        }
        StoreElement(c);
      }
      catch (System.Exception ex) {
        this.Error = ex;
      }
      // An unnamed element whose path length matches the record path, and which is not directly
      // inside an array, has its record closed straight after storing.
      if (k && this.pathStack.y() == elementState.D().Length && !JsonStreamBase.IsArrayAt(parser, t)) {
        try {
          elementState.h();
        }
        catch (System.Exception ex) {
          this.Error = ex;
        }
      }
      currentValue = null;
      // This pop matches the push in OnStart. It is skipped for an unnamed element directly under
      // "[".
      if (!k || !parser.f(t).Equals("[")) {
        this.pathStack.i();
      }
    }
    public virtual void OnDocumentStart() {
    }
    public void OnNamespace(int c, string k) {
    }
    public void OnComment(string c) {
    }
    public void OnEvdeFen(string c) {
    }
    public void OnDocumentEnd() {
    }
    /// <summary>
    /// Returns true when the current path begins a new record. Wildcard paths are tried first
    /// through MatchRepeatPath, then exact matches in knownNames. If elementState.K() is false,
    /// pending rows are emitted before the new record opens. For example, with "/json/items"
    /// registered, the "[" event under items returns true.
    /// </summary>
    private bool TryStartRecord(string c) {
      string k = this.pathStack.ToString();
      string t = hasRepeatPaths ? MatchRepeatPath(k) : null;
      if (hasRepeatPaths && !AttributeMatcher.IsNullOrEmpty(t)) {
        if (!PathBuilder.o(elementState.D(), t)) {
          if (!elementState.K()) {
            EmitResults();
          }
          if (includeRepeatPath && !PathBuilder.o(elementState.D(), t)) {
            elementState.h(t);
            TextBuffer to = new TextBuffer();
            // Rebuilds the concrete path from the parser's names and skips bracket entries. The
            // names a, [, b give "/a/b".
            for (int i = 0; i < parser.CountNames(); i++) {
              string f = GetPathAt(i, parser.f(i));
              if (!f.Equals("[") && !f.Equals("{")) {
                to.Append("/").Append(f);
              }
            }
            // The record gets two extra columns: the concrete path it was found at and the
            // wildcard pattern it matched.
            elementState.D(t + "[_repeatpath]", "_repeatpath", to.ToString());
            elementState.D(t + "[_wildcardrepeatpath]", "_wildcardrepeatpath", t);
          }
          else {
            elementState.h(t);
          }
          this.pathStack.m(t);
          if (hasNameElementMap && NameElementMap.ContainsKey((Object)t)) {
            // Starts at the parent entry and walks back past bracket entries to the nearest real
            // name, which fills the nameElement column.
            int j = parser.CountNames() - 2;
            string n = parser.f(j);
            while (n.Equals("[") || n.Equals("{")) {
              j--;
              n = GetPathAt(j, null);
            }
            elementState.D(t + "[nameElement]", (String)NameElementMap.Get(t), n);
          }
          return true;
        }
      }
      else if (knownNames.Contains((Object)k)) {
        if (!elementState.K()) {
          EmitResults();
        }
        if (includeRepeatPath && !PathBuilder.o(elementState.D(), k)) {
          elementState.h(k);
          elementState.D(k + "[_repeatpath]", "_repeatpath", k);
        }
        else {
          elementState.h(k);
        }
        if (hasNameElementMap && NameElementMap.ContainsKey((Object)k)) {
          // For an exact repeat path, the name passed in (often the bracket itself) goes to the
          // mapped name column.
          elementState.D(k, (String)NameElementMap.Get(k), c);
        }
        return true;
      }
      return false;
    }
    /// <summary>Stores the current element value in the pending record.</summary>
    protected internal virtual void StoreElement(string c) {
      StoreValue(c, false);
    }
    /// <summary>
    /// The target value is captured only until a page has been requested. An exact ElementMap match
    /// is stored under its column and returns. If not, a "parent/%" entry in NameElementMap is
    /// tried. Otherwise, when captureValues is set and k is false, the value is kept under its raw
    /// path.
    /// </summary>
    protected internal virtual void StoreValue(string c, bool k) {
      string t = this.pathStack.ToString();
      if (!this.pageRequested && targetPaths.D() > 0 && PathBuilder.T(targetPaths, t)) {
        result = currentValue;
      }
      if (hasElementMap && ElementMap.ContainsKey((Object)t)) {
        elementState.D(t, (String)ElementMap.Get(t), currentValue);
        return;
      }
      // With a "parent/%" entry, the element's own name c goes to the mapped name column and its
      // value goes to any ElementMap column for the same wildcard path.
      if (hasNameElementMap && PathBuilder.f(elementState.D(), escapePaths) && NameElementMap.ContainsKey((Object)(elementState.D() + "/" + JsonStreamBase.WildcardChar))) {
        t = elementState.D() + "/" + JsonStreamBase.WildcardChar;
        bool v = false;
        // If the wildcard path is also a repeat path, the element forms a record of its own, which
        // is closed right after its columns are set.
        if (hasRepeatPaths && repeatPathList.Contains((Object)t)) {
          elementState.h(t);
          v = true;
        }
        elementState.D(t + "[nameElement]", (String)NameElementMap.Get(t), c);
        if (ElementMap != null && ElementMap.ContainsKey((Object)t)) {
          elementState.D(t, (String)ElementMap.Get(t), currentValue);
        }
        if (v) {
          elementState.h();
          return;
        }
      }
      else if (captureValues && !k && elementState.K()) {
        elementState.y(t, currentValue);
      }
    }
    protected internal virtual void EmitResults() {
      bool c = false;
      while (elementState.o()) {
        RequestPage();
        JsonNodeBuilder k = context.GetOutput();
        k.SetTabular(true);
        k.SetRow(elementState.T());
        k.SetColumns(elementState.y());
        c = true;
        if (resultHandler == null) {
          context.PushRecord();
        }
        else {
          resultHandler.jjP(context);
        }
      }
      if (!c && isRootClosed && emitOuterValue) {
        JsonNodeBuilder t = context.GetOutput();
        elementState.D("/json/@isoutervalue", "@isoutervalue", "true");
        elementState.J();
        t.SetTabular(true);
        t.SetColumns(elementState.y());
        t.SetRow(elementState.T());
        if (resultHandler == null) {
          context.PushRecord();
        }
        else {
          resultHandler.jjP(context);
        }
      }
    }
    /// <summary>
    /// This only resolves element names and does not change the contentType field; empty names are
    /// looked up from the parser stack.
    /// </summary>
    protected internal string SetContentType(string c) {
      if (!AttributeMatcher.IsNullOrEmpty(c)) {
        return c;
      }
      return JsonStreamBase.GetPathSegment(parser, parser.CountNames() - 1, c);
    }
    protected internal string GetPathAt(int c, string k) {
      return JsonStreamBase.GetPathSegment(parser, c, k);
    }
    protected internal virtual void RequestPage() {
      // Runs at most once per stream because pageRequested stays true afterward, and that also
      // stops StoreValue from changing result. The provider is looked up under "PAGEPROVIDER" and
      // is used only when autoPaging is on.
      if (!this.pageRequested && !AttributeMatcher.IsNullOrEmpty(result)) {
        this.pageRequested = true;
        if (autoPaging) {
          ((IPageProvider)context.GetObject("PAGEPROVIDER")).jSk(AttributeMatcher.DM(pageUrlFormat, result));
        }
      }
    }
    private string MatchRepeatPath(string c) {
      // Only successful matches are cached, so a path with no match is checked against the list
      // again each time. The first pattern in list order wins.
      if (nameCache.ContainsKey((Object)c)) {
        return (String)nameCache.Get(c);
      }
      for (int k = 0; k < repeatPathList.D(); k++) {
        if (AttributeMatcher.Jq((String)repeatPathList.D(k), c, true)) {
          if (!((String)repeatPathList.D(k)).EndsWith(JsonStreamBase.WildcardChar) || PathBuilder.o(c, (String)repeatPathList.D(k), escapePaths)) {
            nameCache.J(c, repeatPathList.D(k));
            return (String)repeatPathList.D(k);
          }
        }
      }
      return null;
    }
    /// <summary>
    /// Called when a repeating element ends or starts inside OnEnd; it does nothing here so
    /// subclasses can override it.
    /// </summary>
    protected internal virtual void OnRepeatBoundary() {
    }
    public void ParseAllChars(char[] c) {
      ParseChars(c, 0, c.Length);
    }

    public void Write(char[] c, int k, int t) {
      ParseChars(c, k, t);
    }

    public void Restart() {
      ResetStream();
    }

    public void End() {
      FinishInput();
    }

    /// <summary>
    /// The explicit interface methods forward to the virtual members so that subclass overrides
    /// receive parser events. Declarations are routed to OnEvdeFen.
    /// </summary>
    void IJsonParserHandler.OnValue(string text) { OnValue(text); }
    void IJsonParserHandler.OnEnd(string name) { OnEnd(name); }
    void IJsonParserHandler.OnNamespace(int index, string qname) { OnNamespace(index, qname); }
    void IJsonParserHandler.OnComment(string text) { OnComment(text); }
    void IJsonParserHandler.OnDeclaration(string text) { OnEvdeFen(text); }
    void IJsonParserHandler.OnDocumentStart() { OnDocumentStart(); }
    void IJsonParserHandler.OnDocumentEnd() { OnDocumentEnd(); }
    void IJsonParserHandler.OnStart(string name) { OnStart(name); }

    public static int InitialDepth = ElementState.ipj;

    public static int MaximumDepth = ElementState.ipk;

    /// <summary>
    /// When set, new records also get the _repeatpath columns.
    /// </summary>
    private bool includeRepeatPath;

    protected internal int InputFormat;

    protected internal bool isRawText;

    private global::IStreamListener streamListener;

    protected internal bool escapePaths;

    protected internal bool emitOuterValue;

    /// <summary>
    /// The last scalar seen, held from OnValue until OnEnd of the same element.
    /// </summary>
    protected internal string currentValue;

    protected internal PathBuilder pathStack;

    protected internal TextBuffer rootPath;

    protected internal bool hasElementMap;

    protected internal bool hasRepeatPaths;

    protected internal bool hasWildcard;

    private bool hasNameElementMap;

    /// <summary>
    /// True from an opening "[" until the first value or child, so an empty array can be recognised
    /// when it closes.
    /// </summary>
    protected internal bool arrayOpened;

    /// <summary>
    /// The value found at the target path, read by GetResult and RequestPage.
    /// </summary>
    protected internal string result;

    protected internal bool pageRequested;

    protected internal bool isRootClosed;

    protected internal ConnectionContext context;

    protected internal JsonParser parser;

    protected internal ResultReceiver resultHandler;

    protected internal bool isObject;

    protected internal bool isArray;
    protected internal bool captureValues = true;

    /// <summary>
    /// Exact repeating paths, in converted "/json/..." form.
    /// </summary>
    protected internal ObjectList2 knownNames = new ObjectList2();

    /// <summary>
    /// Repeating paths containing the wildcard character, matched through MatchRepeatPath.
    /// </summary>
    protected internal ObjectList2 repeatPathList = new ObjectList2();

    protected internal ObjectList2 extraNames = new ObjectList2();

    protected internal ObjectList2 targetPaths = new ObjectList2();

    protected internal string pageUrlFormat = "{0}";

    protected internal bool autoPaging = true;

    /// <summary>
    /// When true, OnRepeatBoundary is called as each repeating element ends.
    /// </summary>
    protected internal bool emitRepeats = true;

    protected internal ElementState elementState = new ElementState();

    /// <summary>
    /// Shared with the second path builder in JsonStreamFlatten so that both are built with the
    /// same options.
    /// </summary>
    protected internal StringPool pathOptions = new StringPool(2, 1);

    protected internal PropertyDictionary ElementMap;

    protected internal PropertyDictionary NameElementMap;

    /// <summary>
    /// Caches path to matching wildcard pattern for MatchRepeatPath.
    /// </summary>
    protected internal PropertyDictionary nameCache = new PropertyDictionary();

    protected internal string wildcardPath = "";
  }
}
