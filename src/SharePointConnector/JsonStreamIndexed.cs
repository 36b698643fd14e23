/*
 * Adds support for ElementMap entries that name whole objects or arrays. When such a path opens,
 * indexTracker collects its content until the matching bracket closes, and the text is then stored
 * in the mapped column. A target path that is an object or array is collected the same way into
 * result. remainingElements lists the mapped paths not yet stored, and once it is empty element
 * tracking stops. The OnValue, OnStart and OnEnd overrides wrap the base handlers, and OnEnd
 * passes pending keys to StoreElement through isKeyPending.
 */
using System;

namespace SharePointConnector {
  internal class JsonStreamIndexed : JsonFieldNamer
  {
    public JsonStreamIndexed(ConnectionContext k) : base(k)
    {
    }

    public override void SetPaths(ItemList<string> k)
    {
      base.SetPaths(k);
      // keepPendingOnReset is true by default, so tracking state survives a new SetPaths. It is
      // cleared only when that flag is off.
      if (!keepPendingOnReset)
      {
        trackElements = false;
        if (remainingElements != null)
        {
          remainingElements.Clear();
          remainingElements = null;
        }
      }
    }

    public override void SetElementMap(PropertyDictionary k)
    {
      // Every mapped path is copied into remainingElements with an empty value. Tracking is on
      // only when the map is not empty.
      base.SetElementMap(k);
      if (hasElementMap)
      {
        remainingElements = new PropertyDictionary(ElementMap.D());
        IDataValueProvider t = ElementMap.GetKeys();
        while (t.HasValue())
        {
          remainingElements.J((String)t.GetValue(), "");
        }
        trackElements = true;
        return;
      }
      trackElements = false;
    }

    public override void OnValue(string k)
    {
      if (this.Error != null)
      {
        return;
      }
      base.OnValue(k);
      try
      {
        if (!indexTracker.h())
        {
          // The raw text is kept until OnEnd hands it to indexTracker, and the finally block in
          // OnEnd clears it.
          pendingValue = k;
        }
      }
      catch (System.Exception t)
      {
        this.Error = t;
      }
    }

    public override void OnStart(string k)
    {
      if (this.Error != null)
      {
        return;
      }
      base.OnStart(k);
      k = SetContentType(k);
      string t = this.pathStack.ToString();
      bool found = false;
      // The target path is checked before the record checks, so an object or array at the target
      // is collected even outside a record.
      if (!this.pageRequested && targetPaths.D() > 0)
      {
        if (isArray || isObject)
        {
          if (PathBuilder.T(targetPaths, t))
          {
            indexTracker.J(t);
            trackElements = true;
            capturingResult = true;
            found = true;
          }
        }
      }
      if (!found)
      {
        if (!elementState.K() && !forceTracking)
        {
          return;
        }
        // The record's own repeating array is skipped unless it sits directly inside another
        // array.
        if (isArray && this.pathStack.y() == elementState.D().Length && !JsonStreamBase.IsArrayAt(parser, parser.CountNames() - 1))
        {
          return;
        }
      }
      // With resetOnRepeat, a new repeating element may restart the current collection.
      bool v = resetOnRepeat && this.pathStack.b(elementState.D());
      try
      {
        if (isArray || isObject)
        {
          string z = this.pathStack.ToString();
          if (useAltElementMap)
          {
            // The alternate map is tried against the current path, then against PrimaryPath, and
            // with checkIndexedPath also against PrimaryPath plus the current index, which is
            // pushed and popped around the lookup.
            this.SelectAltElement(z, v);
            if (checkPrimaryPath)
            {
              this.SelectAltElement(this.PrimaryPath.ToString(), false);
              if (this.checkIndexedPath)
              {
                this.PrimaryPath.p(parser.o(parser.CountNames() - 1));
                this.SelectAltElement(this.PrimaryPath.ToString(), false);
                this.PrimaryPath.i();
              }
            }
            PushParent();
          }
          if (trackElements)
          {
            SelectElement(z, v);
            PushParent();
          }
        }
      }
      catch (System.Exception ex)
      {
        this.Error = ex;
      }
    }

    /// <summary>
    /// Closing brackets that end a collection store the collected text, in result when it was for
    /// the target path and otherwise under the ElementMap column. base.OnEnd runs afterward, and
    /// the finally block clears pendingValue and isKeyPending after every element.
    /// </summary>
    public override void OnEnd(string k)
    {
      if (this.Error != null)
      {
        return;
      }
      string t = SetContentType(k);
      try
      {
        if (!indexTracker.h())
        {
          if (t.Equals("]"))
          {
            indexTracker.e();
            if (indexTracker.b())
            {
              if (capturingResult && PathBuilder.T(targetPaths, indexTracker.p()))
              {
                result = indexTracker.L();
                capturingResult = false;
              }
              else
              {
                elementState.D(indexTracker.p(), (String)ElementMap.Get(indexTracker.p()), indexTracker.L());
              }
              indexTracker.m();
              arrayOpened = false;
            }
          }
          else if (t.Equals("}"))
          {
            indexTracker.C();
            if (indexTracker.b())
            {
              if (capturingResult && PathBuilder.T(targetPaths, indexTracker.p()))
              {
                result = indexTracker.L();
                capturingResult = false;
              }
              else
              {
                elementState.D(indexTracker.p(), (String)ElementMap.Get(indexTracker.p()), indexTracker.L());
              }
              indexTracker.m();
            }
          }
          else if (AttributeMatcher.IsNullOrEmpty(t) || (parser.y() != 0 && parser.y() != 1))
          {
            // A scalar inside a collection is handed to indexTracker, and isKeyPending tells the
            // StoreElement call made from base.OnEnd that this value was already taken.
            if (!indexTracker.b())
            {
              indexTracker.p(t, pendingValue);
              isKeyPending = true;
            }
          }
        }
        base.OnEnd(k);
        return;
      }
      catch (System.Exception v)
      {
        this.Error = v;
        return;
      }
      finally
      {
        pendingValue = null;
        isKeyPending = false;
      }
    }

    protected internal override void StoreElement(string k)
    {
      // A pending unnamed value is looked up under PrimaryPath and SecondaryPath plus its index.
      // When neither matches, the base store runs only when altElementMap is set and does not hold
      // PrimaryPath.
      if (isKeyPending && AttributeMatcher.IsNullOrEmpty(k))
      {
        if (trackElements && this.HasTrailingIndex)
        {
          int t = parser.CountNames() - 1;
          this.PrimaryPath.p(parser.o(t));
          string v = this.PrimaryPath.ToString();
          this.PrimaryPath.i();
          if (ElementMap.ContainsKey((Object)v))
          {
            elementState.D(v, (String)ElementMap.Get(v), currentValue);
          }
          t = parser.CountNames() - 1;
          this.SecondaryPath.p(parser.o(t));
          string z = this.SecondaryPath.ToString();
          this.SecondaryPath.i();
          if (ElementMap.ContainsKey((Object)z))
          {
            elementState.D(z, (String)ElementMap.Get(z), currentValue);
            return;
          }
        }
        else if (this.altElementMap != null && !this.altElementMap.ContainsKey((Object)this.PrimaryPath.ToString()))
        {
          base.StoreElement(k);
        }
        return;
      }
      // Each path that gets stored is removed from remainingElements. When none remain, tracking
      // stops and later objects skip SelectElement.
      if (trackElements && !retainRemaining && trackElements && remainingElements != null && remainingElements.D() > 0)
      {
        string aa = this.pathStack.ToString();
        if (remainingElements.ContainsKey((Object)aa))
        {
          remainingElements.Remove(aa);
        }
        if (this.HasInnerIndex)
        {
          string ab = this.PrimaryPath.ToString();
          if (remainingElements.ContainsKey((Object)ab))
          {
            remainingElements.Remove(ab);
          }
          string ac = this.SecondaryPath.ToString();
          if (remainingElements.ContainsKey((Object)ac))
          {
            remainingElements.Remove(ac);
          }
        }
        if (remainingElements.D() == 0)
        {
          remainingElements = null;
          trackElements = false;
        }
      }
      base.StoreElement(k);
    }

    /// <summary>
    /// Collection starts when the path is an ElementMap key, or when it is the parent of a "path/%"
    /// key and belongs to an object or array item. Index-qualified paths are also tried through
    /// PrimaryPath and SecondaryPath when HasInnerIndex holds. Starting a collection drops
    /// remainingElements.
    /// </summary>
    private void SelectElement(string k, bool t)
    {
      if (ElementMap.ContainsKey((Object)k))
      {
        // With t set, a repeating element restarts collection even when the current collected path
        // already begins with k.
        if ((indexTracker.h() || !indexTracker.p().StartsWith(k)) | t)
        {
          if (t && !indexTracker.h() && this.pathStack.b(indexTracker.p()))
          {
            indexTracker.m();
          }
          indexTracker.J(k);
          remainingElements = null;
        }
      }
      else if (t || indexTracker.h())
      {
        if (isObject || JsonStreamBase.IsArrayAt(parser, parser.CountNames() - 1))
        {
          if (ElementMap.ContainsKey((Object)(k + "/" + JsonStreamBase.WildcardChar)))
          {
            k = k + "/" + JsonStreamBase.WildcardChar;
            if (t && !indexTracker.h() && PathBuilder.o(k, indexTracker.p()))
            {
              indexTracker.m();
            }
            indexTracker.J(k);
            remainingElements = null;
          }
        }
      }
      if (this.HasInnerIndex)
      {
        string v = this.PrimaryPath.ToString();
        if (ElementMap.ContainsKey((Object)v))
        {
          if (indexTracker.h() || !PathBuilder.o(indexTracker.p(), v))
          {
            indexTracker.J(v);
            remainingElements = null;
          }
        }
        string z = this.SecondaryPath.ToString();
        if (ElementMap.ContainsKey((Object)z))
        {
          if (indexTracker.h() || !PathBuilder.o(indexTracker.p(), z))
          {
            indexTracker.J(z);
            remainingElements = null;
          }
        }
      }
    }

    /// <summary>
    /// Mirrors the flattening stream, recording the parent name by bracket type for the closing
    /// match in OnEnd.
    /// </summary>
    private void PushParent()
    {
      if (!indexTracker.h())
      {
        if (isArray)
        {
          indexTracker.L(GetPathAt(parser.CountNames() - 2, null));
          return;
        }
        if (isObject)
        {
          indexTracker.q(GetPathAt(parser.CountNames() - 2, null));
        }
      }
    }

    /// <summary>
    /// Same as the ElementMap case in SelectElement but keyed by altElementMap, and it leaves
    /// remainingElements unchanged.
    /// </summary>
    private void SelectAltElement(string k, bool t)
    {
      if (this.altElementMap.ContainsKey((Object)k))
      {
        if (indexTracker.h() || !PathBuilder.o(indexTracker.p(), k))
        {
          if (t && !indexTracker.h() && this.pathStack.b(indexTracker.p()))
          {
            indexTracker.m();
          }
          indexTracker.J(k);
        }
      }
    }

    private IndexTracker indexTracker = new IndexTracker();

    private bool forceTracking;

    private bool retainRemaining;

    private bool resetOnRepeat;

    private bool useAltElementMap;

    /// <summary>
    /// True by default, so SetPaths keeps element tracking as it is.
    /// </summary>
    private bool keepPendingOnReset = true;

    /// <summary>
    /// Set when the target path opens, so the next completed collection goes to result.
    /// </summary>
    private bool capturingResult;

    /// <summary>
    /// Mapped paths not yet stored. It is null when tracking is off or a collection has started.
    /// </summary>
    private PropertyDictionary remainingElements;

    private string pendingValue;

    private bool trackElements;

    private bool checkPrimaryPath;

    private bool checkIndexedPath;

    private PropertyDictionary altElementMap;

    /// <summary>
    /// True only within a single OnEnd call, between handing a value to indexTracker and the
    /// finally block.
    /// </summary>
    internal bool isKeyPending;
  }
}
