/*
 * Runs JsonStream but gives nested objects and arrays inside a record their own columns instead of
 * plain raw paths. A second path builder, flattenStack, follows the nested structure next to
 * pathStack, and flattenTracker decides which nested paths to collect. Raw value text is gathered
 * in valueBuffer, which OnEnd clears after every element. When a collected structure closes,
 * StoreFlatValue writes it out as a single column. flattenDepth sets how many index levels get
 * their own path segments, flattenObjects chooses whether objects are expanded, and recordTypes
 * fills typeMap.
 */
using System;

namespace SharePointConnector {
  internal class JsonStreamFlatten : JsonStream {
    public JsonStreamFlatten(ConnectionContext c) : base(c) {
      flattenStack = new PathBuilder(base.pathOptions);
      flattenRootPath = flattenStack.w();
      // Sets an option on elementState, so flattening applies from the very first event.
      elementState.T(true);
    }
    public override ValueMap<string, string> GetFlattenedMap() {
      // Returns the map held in elementState, which StoreFlatValue fills.
      return elementState.f();
    }

    public override void SetElementMap(PropertyDictionary c) {
      // Flattened output is named by paths, so column maps are rejected here.
      throw new ParseException("JsonStreamFlatten", "ElementMap is not available here.  Please use JsonStream, JsonStreamIndexed or JsonStreamAggregates");
    }
    public override void SetEscapePaths(bool c) {
      // Both path builders are kept on the same escaping.
      base.SetEscapePaths(c);
      flattenStack.s(c);
    }
    public override void OnValue(string c) {
      base.OnValue(c);
      try {
        // Text is gathered only while flattenTracker.h() is false. The buffer is cleared in OnEnd
        // after each element.
        if (!flattenTracker.h()) {
          valueBuffer.Append(c);
        }
      }
      catch (System.Exception ex) {
        this.Error = ex;
      }
    }

    /// <summary>
    /// Runs after the base has updated pathStack and only acts inside a record. The array that is
    /// itself the record's repeating element is skipped.
    /// </summary>
    public override void OnStart(string c) {
      if (this.Error != null) {
        return;
      }
      base.OnStart(c);
      c = SetContentType(c);
      if (!elementState.K()) {
        return;
      }
      if (hasRepeatPaths && isArray && this.pathStack.y() == elementState.D().Length) {
        return;
      }
      try {
        if (flattenTracker.h()) {
          // A nested object, when flattenObjects is off, or a nested array deeper than the record
          // path begins collection at its path, and its type is noted in typeMap when recordTypes
          // is set.
          if (isObject && !this.flattenObjects) {
            if (this.pathStack.y() > elementState.D().Length) {
              string a = this.pathStack.ToString();
              flattenTracker.J(a);
              if (this.recordTypes) {
                this.typeMap.MI(a, "object");
              }
            }
          }
          else if (isArray && this.pathStack.y() > elementState.D().Length) {
            string a = this.pathStack.ToString();
            flattenTracker.J(a);
            if (this.recordTypes) {
              this.typeMap.MI(a, "array");
            }
            if (IsDepthLimited()) {
              if (flattenStack.y() > 0) {
                flattenStack.f((GetPathAt(parser.CountNames() - 2, null)));
              }
              else {
                flattenStack.o(a);
              }
            }
          }
        }
        else if (flattenStack.y() > 0) {
          if (isArray || isObject) {
            // Steps back past array entries to the nearest entry that is not an array and checks
            // its position against flattenDepth. Outside the depth, flattenStack.f() is called
            // instead.
            int j = parser.CountNames() - 2;
            while (JsonStreamBase.IsArrayAt(parser, j)) {
              j--;
            }
            if (WithinDepth(parser.o(j))) {
              if (parser.f(j).Equals("[")) {
                flattenStack.p(parser.o(j));
              }
              else {
                flattenStack.C();
              }
              if (this.flattenTracker.n() < 2) {
                if (isObject && !this.flattenObjects) {
                  string aa = flattenStack.ToString();
                  flattenTracker.J(aa);
                  if (this.recordTypes) {
                    this.typeMap.MI(aa, "array");
                  }
                }
                else if (isArray && IsDepthLimited()) {
                  string a = flattenStack.ToString();
                  flattenTracker.J(a);
                  if (this.recordTypes) {
                    this.typeMap.MI(a, "array");
                  }
                }
              }
            }
            else {
              flattenStack.f();
            }
          }
          else {
            flattenStack.f(c);
          }
        }
        // The parent name is recorded for each bracket type so that OnEnd can match the closing
        // bracket.
        if (!flattenTracker.h()) {
          if (isArray) {
            flattenTracker.L(GetPathAt(parser.CountNames() - 2, null));
          }
          else if (isObject) {
            flattenTracker.q(GetPathAt(parser.CountNames() - 2, null));
          }
        }
      }
      catch (System.Exception ex) {
        this.Error = ex;
      }
    }

    /// <summary>
    /// Runs before base.OnEnd so that flattening state is closed before the base pops pathStack and
    /// ends records. The finally block clears valueBuffer after every end event, including on
    /// error.
    /// </summary>
    public override void OnEnd(string c) {
      try {
        string k = SetContentType(c);
        bool t = AttributeMatcher.IsNullOrEmpty(k);
        if (!flattenTracker.h()) {
          if (k.Equals("]")) {
            flattenTracker.e();
            // When the closing bracket completes a collected structure, its text is stored as a
            // single column under the collected path.
            if (flattenTracker.b()) {
              StoreFlatValue(flattenTracker.p(), flattenTracker.L());
              flattenTracker.m();
              arrayOpened = false;
            }
          }
          else if (k.Equals("}")) {
            flattenTracker.C();
            if (flattenTracker.b()) {
              StoreFlatValue(flattenTracker.p(), flattenTracker.L());
              flattenTracker.m();
            }
          }
          else if (t || (parser.y() != 0 && parser.y() != 1)) {
            // A scalar ending inside a flattened path is stored under flattenStack's path. An
            // unnamed item gets an index segment that is pushed for the store and popped straight
            // after.
            if (this.flattenTracker.n() < 2 && flattenStack.y() > 0) {
              if (t) {
                int i = parser.o(parser.CountNames() - 1);
                if (WithinDepth(i)) {
                  this.flattenStack.p(i);
                  StoreFlatValue(this.flattenStack.ToString(), this.currentValue);
                  this.flattenStack.i();
                }
              }
              else {
                StoreFlatValue(flattenStack.ToString(), this.currentValue);
              }
            }
            if (!flattenTracker.b()) {
              flattenTracker.p(k, this.valueBuffer.ToString());
            }
          }
        }
        else if (t && this.pathStack.y() == elementState.D().Length) {
          int v = parser.o(parser.CountNames() - 1);
          if (WithinDepth(v)) {
            this.pathStack.p(v);
            StoreFlatValue(this.pathStack.ToString(), this.currentValue);
            this.pathStack.i();
          }
        }
        // Named elements pop flattenStack to match the push in OnStart, and unnamed ones leave it
        // alone.
        if (!t) {
          flattenStack.i();
        }
        base.OnEnd(c);
        return;
      }
      catch (System.Exception z) {
        this.Error = z;
        return;
      }
      finally {
        valueBuffer.SetLength(0);
      }
    }

    /// <summary>
    /// Replaces the base store. Apart from the target capture, values go only under their raw path
    /// and only when flattenTracker.h() is true, so the column maps are never consulted.
    /// </summary>
    protected internal override void StoreElement(string c) {
      string k = this.pathStack.ToString();
      if (!this.pageRequested && targetPaths.D() > 0 && PathBuilder.T(targetPaths, k)) {
        result = currentValue;
      }
      if (elementState.K() && flattenTracker.h()) {
        elementState.y(k, currentValue);
      }
    }

    protected internal virtual void StoreFlatValue(string c, string k) {
      elementState.y(c, k);
    }

    private bool IsDepthLimited() {
      return flattenDepth != 0;
    }

    private bool WithinDepth(int c) {
      // A negative depth accepts every index. A depth of 3 accepts indexes 0 to 2, and a depth of
      // 0 accepts none.
      return flattenDepth < 0 || c < flattenDepth;
    }

    protected internal IndexTracker flattenTracker = new IndexTracker();

    protected internal TextBuffer valueBuffer = new TextBuffer();

    protected internal ValueMap<string, string> typeMap = new ValueMap<string, string>();

    protected internal int flattenDepth;

    protected internal bool recordTypes;

    /// <summary>
    /// True by default, so objects are expanded into columns instead of collected as text.
    /// </summary>
    protected internal bool flattenObjects = true;

    protected internal PathBuilder flattenStack;

    protected internal TextBuffer flattenRootPath;
  }
}
