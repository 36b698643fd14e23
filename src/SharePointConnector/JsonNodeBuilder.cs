using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace SharePointConnector {
  /// <summary>
  /// One record of named attributes, each holding one or more string values (value #0 is the
  /// plain value). Names compare without case and keep their insertion order. A record can also
  /// be filled from a column map and a row of values (SetColumns/SetRow), as the fast readers do.
  /// </summary>
  internal class JsonNodeBuilder {
    private readonly List<string> names = new List<string>();
    private readonly Dictionary<string, List<string>> values = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
    private bool arrayMode;
    private bool complete;
    private object columnMap;
    private ObjectList rowValues;

    public JsonNodeBuilder() { }

    // ---- reading
    public string jlu(string name) { return GetValueAt(name, 0); }
    /// <summary>The value at a position of the row given with SetRow; null when out of range.</summary>
    public string jlu(int index) {
      if (rowValues == null || index < 0 || index >= rowValues.o()) return null;
      object v = rowValues.T(index);
      return v == null ? null : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture);
    }
    public string GetValue(string name) { return GetValueAt(name, 0); }
    public string GetAttribute(string name) { return GetValueAt(name, 0); }
    public string Get(string name) { return GetValueAt(name, 0); }
    public string zH(string name) { return GetValueAt(name, 0); }
    public string Get(string name, int index) { return GetValueAt(name, index); }
    public string GetValueAt(string name, int index) {
      List<string> list;
      if (name == null || !values.TryGetValue(name, out list) || index < 0 || index >= list.Count) return null;
      return list[index];
    }
    /// <summary>The number of values an attribute holds (0 when absent).</summary>
    public int jlk(string name) { List<string> list; return name != null && values.TryGetValue(name, out list) ? list.Count : 0; }
    public int GetCount(string name) { return jlk(name); }
    public int Count(string name) { return jlk(name); }
    public bool Has(string name) { return jlk(name) > 0; }

    public string[] GetNames() { return names.ToArray(); }
    public string[] GetAttributeNames() { return names.ToArray(); }
    public string[] jlE() { return names.ToArray(); }
    /// <summary>The names matching a pattern ("*" is any run of characters).</summary>
    public string[] GetNames(string pattern) {
      if (pattern == null || pattern == "*") return names.ToArray();
      Regex re = new Regex("^" + Regex.Escape(pattern).Replace("\\*", ".*") + "$", RegexOptions.IgnoreCase);
      return names.FindAll(n => re.IsMatch(n)).ToArray();
    }
    /// <summary>True when the record holds no attribute.</summary>
    public bool IsEmpty() { return names.Count == 0; }

    // ---- writing
    public void cB(string name, string value) { SetValueAt(name, value, 0); }
    public void SetAttribute(string name, string value) { SetValueAt(name, value, 0); }
    public void Put(string name, string value) { SetValueAt(name, value, 0); }
    public void Set(string name, string value) { SetValueAt(name, value, 0); }
    public void dS(string name, string value, int index) { SetValueAt(name, value, index); }
    public void SetIndexedAttribute(string name, string value, int index) { SetValueAt(name, value, index); }
    /// <summary>Sets value number index of an attribute; a name ending in "#" ("cell#") adds a value after the last one.</summary>
    public void SetValueAt(string name, string value, int index) {
      if (name != null && name.Length > 1 && name.EndsWith("#")) {
        name = name.Substring(0, name.Length - 1);
        index = jlk(name);
      }
      List<string> list;
      if (!values.TryGetValue(name, out list)) {
        list = new List<string>();
        values[name] = list;
        names.Add(name);
      }
      while (list.Count <= index) list.Add(null);
      list[index] = value;
    }
    /// <summary>Removes the attributes matching a pattern; "*" or null removes all.</summary>
    public void Remove(string pattern) {
      foreach (string n in GetNames(pattern)) {
        values.Remove(n);
        names.Remove(n);
      }
    }
    /// <summary>Copies every attribute of another record into this one.</summary>
    public void CopyFrom(JsonNodeBuilder other) {
      if (other == null) return;
      foreach (string n in other.names) {
        List<string> list = other.values[n];
        for (int i = 0; i < list.Count; i++) SetValueAt(n, list[i], i);
      }
    }
    public void Reset(JsonNodeBuilder source) {
      Remove("*");
      CopyFrom(source);
    }
    public JsonNodeBuilder Clone() {
      JsonNodeBuilder copy = new JsonNodeBuilder();
      copy.CopyFrom(this);
      copy.arrayMode = arrayMode;
      copy.columnMap = columnMap;
      copy.rowValues = rowValues;
      return copy;
    }

    // ---- row mode: a column map (name to position) and a row of values
    public void SetTabular(bool on) { arrayMode = on; }
    public bool IsArrayMode() { return arrayMode; }
    /// <summary>Takes a column map; a row already given is filled in through it.</summary>
    public void SetColumns(object map) {
      columnMap = map;
      if (rowValues != null) SetRow(rowValues);
    }
    public object GetColumns() { return columnMap; }
    /// <summary>Takes a row of values; with a column map each mapped position becomes an attribute.</summary>
    public void SetRow(ObjectList row) {
      rowValues = row;
      if (row == null) return;
      foreach (KeyValuePair<string, int> entry in MapEntries()) {
        if (entry.Value < row.o()) {
          object v = row.T(entry.Value);
          SetValueAt(entry.Key, v == null ? null : v.ToString(), 0);
        }
      }
    }
    public ObjectList GetRow() { return rowValues; }
    /// <summary>Takes a row given as a MessageList (as SetRow).</summary>
    public void AddRow(MessageList row) {
      ObjectList values = new ObjectList();
      foreach (object v in row) values.Add(v);
      SetRow(values);
    }
    private IEnumerable<KeyValuePair<string, int>> MapEntries() {
      ValueMap<string, int> vm = columnMap as ValueMap<string, int>;
      if (vm != null) {
        IDataValueProvider keys = vm.GetKeys();
        while (keys.HasValue()) {
          string k = (string)keys.GetValue();
          yield return new KeyValuePair<string, int>(k, vm.D(k));
        }
        yield break;
      }
      PropertyDictionary pd = columnMap as PropertyDictionary;
      if (pd != null) {
        IDataValueProvider keys = pd.GetKeys();
        while (keys.HasValue()) {
          object k = keys.GetValue();
          yield return new KeyValuePair<string, int>(k.ToString(), Convert.ToInt32(pd.Get(k)));
        }
      }
    }

    public void SetComplete(bool value) { complete = value; }
    public bool IsComplete() { return complete; }

    public override string ToString() {
      List<string> parts = new List<string>();
      foreach (string n in names) parts.Add(n + "=" + GetValueAt(n, 0));
      return string.Join(";", parts.ToArray());
    }
  }
}
