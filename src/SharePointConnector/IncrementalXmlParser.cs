using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace SharePointConnector {
  /// <summary>
  /// An incremental XML parser: text is fed in pieces (FeedText, D) and each complete construct raises
  /// an event on the sink. Text and attribute values are passed as written (entities are not
  /// expanded). The attributes of the element last started are readable through GetAttribute, v, GetAttributeName and e;
  /// Config("RawText") gives the text of the construct last reported. Text fed through FeedText is also
  /// kept, so HasElement/Select/h/w can query it by path once it is complete (also called AttributeReader by
  /// some callers). While events are raised, h and C give the text of the element being ended
  /// and the name of its parent.
  /// </summary>
  internal class IncrementalXmlParser : IDisposable {
    private readonly IXmlEventSink sink;
    private readonly StringBuilder pending = new StringBuilder();
    private readonly StringBuilder document = new StringBuilder();
    private readonly List<KeyValuePair<string, string>> attributes = new List<KeyValuePair<string, string>>();
    private readonly Dictionary<string, string> options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    private string rawText = "";
    private bool validate;
    private bool buildDom;
    private XmlDocument dom;
    private System.Xml.XmlElement current;
    private readonly List<KeyValuePair<string, StringBuilder>> open = new List<KeyValuePair<string, StringBuilder>>();
    private string endedText = "";

    public IncrementalXmlParser() : this(null) { }
    public IncrementalXmlParser(IXmlEventSink sink) { this.sink = sink; }
    public IncrementalXmlParser(IXmlEventSink sink, object syncRoot) : this(sink) { }

    /// <summary>Sets an option ("Name=Value") and returns "", or returns the value of one ("RawText").</summary>
    public string Config(string config) {
      int eq = config.IndexOf('=');
      if (eq > 0) {
        options[config.Substring(0, eq).Trim()] = config.Substring(eq + 1).Trim();
        return "";
      }
      if (AttributeMatcher.EqualsIgnoreCase(config, "RawText")) return rawText;
      string value;
      return options.TryGetValue(config, out value) ? value : "";
    }
    /// <summary>Turns validation on or off.</summary>
    public void y(bool on) { validate = on; }
    /// <summary>Turns keeping a document for path queries on or off.</summary>
    public void T(bool on) { buildDom = on; }

    /// <summary>Feeds text.</summary>
    public void FeedText(string text) {
      if (text == null) return;
      document.Append(text);
      dom = null;
      pending.Append(text);
      Parse(false);
    }
    /// <summary>Feeds count characters of buffer from offset.</summary>
    public void D(char[] buffer, int offset, int count) {
      pending.Append(buffer, offset, count);
      Parse(false);
    }

    // ---- attributes of the element last started
    public string GetAttribute(string name) {
      foreach (KeyValuePair<string, string> a in attributes) {
        if (a.Key == name || LocalName(a.Key) == name) return a.Value;
      }
      return "";
    }
    public int v() { return current != null ? DomAttributes().Count : attributes.Count; }
    /// <summary>The local name of attribute index.</summary>
    public string GetAttributeName(int index) { return LocalName(AttributeName(index)); }
    /// <summary>The prefix of attribute index ("" when it has none).</summary>
    public string J(int index) {
      string name = AttributeName(index);
      int colon = name.IndexOf(':');
      return colon < 0 ? "" : name.Substring(0, colon);
    }
    /// <summary>The namespace URI of attribute index.</summary>
    public string h(int index) { return current != null ? DomAttributes()[index].NamespaceURI : ""; }
    public string e(int index) { return current != null ? DomAttributes()[index].Value : attributes[index].Value; }
    private string AttributeName(int index) { return current != null ? DomAttributes()[index].Name : attributes[index].Key; }
    private List<System.Xml.XmlAttribute> DomAttributes() {
      List<System.Xml.XmlAttribute> list = new List<System.Xml.XmlAttribute>();
      foreach (System.Xml.XmlAttribute a in current.Attributes) if (a.Name != "xmlns" && a.Prefix != "xmlns") list.Add(a);
      return list;
    }
    private List<System.Xml.XmlAttribute> DomNamespaces() {
      List<System.Xml.XmlAttribute> list = new List<System.Xml.XmlAttribute>();
      foreach (System.Xml.XmlAttribute a in current.Attributes) if (a.Name == "xmlns" || a.Prefix == "xmlns") list.Add(a);
      return list;
    }
    /// <summary>The namespaces declared on the current element: count, prefix and URI.</summary>
    public int x() { return current == null ? 0 : DomNamespaces().Count; }
    public string f(int index) { System.Xml.XmlAttribute a = DomNamespaces()[index]; return a.Prefix == "xmlns" ? a.LocalName : ""; }
    public string o(int index) { return DomNamespaces()[index].Value; }
    /// <summary>The qualified name of the current element.</summary>
    public string r() { return current == null ? "" : current.Name; }
    /// <summary>The path of the current element, each step with its position among its namesakes.</summary>
    public string q() {
      string path = "";
      for (XmlNode node = current; node is System.Xml.XmlElement; node = node.ParentNode) {
        int position = 1;
        for (XmlNode sibling = node.PreviousSibling; sibling != null; sibling = sibling.PreviousSibling) {
          if (sibling.NodeType == XmlNodeType.Element && sibling.Name == node.Name) position++;
        }
        path = "/" + node.Name + "[" + position + "]" + path;
      }
      return path;
    }
    /// <summary>The name of the parent of the element being ended.</summary>
    public string C() { return open.Count > 1 ? open[open.Count - 2].Key : ""; }

    // ---- path queries over the text fed through FeedText (local names, "/a/b/c")
    /// <summary>True when an element exists at the path.</summary>
    public bool HasElement(string path) { return Find(path) != null; }
    /// <summary>The number of child elements of the current element (after Select).</summary>
    public int CountChildren() {
      int count = 0;
      if (current != null) foreach (XmlNode child in current.ChildNodes) if (child is System.Xml.XmlElement) count++;
      return count;
    }
    /// <summary>Makes the element at the path the current one ("" is the document).</summary>
    public void Select(string path) {
      if (path.Length == 0) { Find(path); current = null; return; }
      current = Find(path);
      if (current == null) throw new ParseException("500", "The XPath '" + path + "' does not exist.");
    }
    /// <summary>The text of the current element (while events run: of the element being ended).</summary>
    public string h() { return current == null ? endedText : current.InnerText; }
    /// <summary>The XML of the current element.</summary>
    public string w() { return current == null ? "" : current.OuterXml; }

    private System.Xml.XmlElement Find(string path) {
      if (dom == null) {
        dom = new XmlDocument();
        dom.PreserveWhitespace = true;
        dom.LoadXml(document.ToString());
      }
      XmlNode node = path.StartsWith("/") || current == null ? (XmlNode)dom : current;
      foreach (string part in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)) {
        string name = part;
        int position = 1;
        int bracket = part.IndexOf('[');
        if (bracket >= 0) {
          name = part.Substring(0, bracket);
          position = int.Parse(part.Substring(bracket + 1, part.IndexOf(']') - bracket - 1));
        }
        XmlNode next = null;
        foreach (XmlNode child in node.ChildNodes) {
          if (child.NodeType != XmlNodeType.Element) continue;
          if (name.Length > 0 && child.Name != name && child.LocalName != name) continue;
          if (--position == 0) { next = child; break; }
        }
        if (next == null) return null;
        node = next;
      }
      return node as System.Xml.XmlElement;
    }

    /// <summary>Reports what is left as text and clears the input.</summary>
    public void Dispose() {
      Parse(true);
      pending.Length = 0;
    }

    private void Parse(bool final) {
      string text = pending.ToString();
      int pos = 0;
      while (pos < text.Length) {
        int lt = text.IndexOf('<', pos);
        if (lt < 0) {
          if (!final) break;
          Text(text.Substring(pos));
          pos = text.Length;
          break;
        }
        if (lt > pos) {
          Text(text.Substring(pos, lt - pos));
          pos = lt;
        }
        int end = FindEnd(text, lt);
        if (end < 0) break;
        Markup(text.Substring(lt, end - lt));
        pos = end;
      }
      pending.Remove(0, pos);
    }

    /// <summary>The index just after the construct starting at lt, or -1 when it is not complete yet.</summary>
    private static int FindEnd(string text, int lt) {
      if (string.CompareOrdinal(text, lt, "<!--", 0, 4) == 0) return After(text, lt + 4, "-->");
      if (string.CompareOrdinal(text, lt, "<![CDATA[", 0, 9) == 0) return After(text, lt + 9, "]]>");
      if (string.CompareOrdinal(text, lt, "<?", 0, 2) == 0) return After(text, lt + 2, "?>");
      if (lt + 9 <= text.Length && string.CompareOrdinal(text, lt, "<!", 0, 2) == 0 && text.IndexOf('[', lt) >= 0 && text.IndexOf('[', lt) < text.IndexOf('>', lt)) {
        return After(text, lt, "]>");
      }
      char quote = '\0';
      for (int i = lt + 1; i < text.Length; i++) {
        char c = text[i];
        if (quote != '\0') { if (c == quote) quote = '\0'; }
        else if (c == '"' || c == '\'') quote = c;
        else if (c == '>') return i + 1;
      }
      return -1;
    }
    private static int After(string text, int from, string terminator) {
      int i = text.IndexOf(terminator, from, StringComparison.Ordinal);
      return i < 0 ? -1 : i + terminator.Length;
    }

    private void Text(string text) {
      if (open.Count > 0) open[open.Count - 1].Value.Append(text);
      if (text.Length == 0 || sink == null) return;
      rawText = text;
      if (text.Trim().Length == 0) sink.F(text);
      else sink.E(text);
    }

    private void Markup(string m) {
      rawText = m;
      if (m.StartsWith("<!--")) { sink?.S(m.Substring(4, m.Length - 7)); return; }
      if (m.StartsWith("<![CDATA[")) { sink?.I("CDATA", m.Substring(9, m.Length - 12)); return; }
      if (m.StartsWith("<?")) { sink?.k(m.Substring(2, m.Length - 4)); return; }
      if (m.StartsWith("<!")) { sink?.u(m.Substring(2, m.Length - 3)); return; }
      if (m.StartsWith("</")) {
        string qn = m.Substring(2, m.Length - 3).Trim();
        Ended();
        sink?.j("", qn, LocalName(qn), false);
        if (open.Count > 0) open.RemoveAt(open.Count - 1);
        return;
      }
      bool empty = m.EndsWith("/>");
      string body = m.Substring(1, m.Length - (empty ? 3 : 2));
      int i = 0;
      while (i < body.Length && !char.IsWhiteSpace(body[i])) i++;
      string qName = body.Substring(0, i);
      ReadAttributes(body, i);
      open.Add(new KeyValuePair<string, StringBuilder>(qName, new StringBuilder()));
      sink?.ReadStartElement(UriOf(qName), qName, LocalName(qName), empty);
      if (empty) {
        Ended();
        sink?.j(UriOf(qName), qName, LocalName(qName), true);
        open.RemoveAt(open.Count - 1);
      }
    }

    private void Ended() { endedText = open.Count > 0 ? SpreadsheetHelpers.UnescapeXml(open[open.Count - 1].Value.ToString()) : ""; }

    private void ReadAttributes(string body, int i) {
      attributes.Clear();
      while (i < body.Length) {
        while (i < body.Length && char.IsWhiteSpace(body[i])) i++;
        int nameStart = i;
        while (i < body.Length && body[i] != '=' && !char.IsWhiteSpace(body[i])) i++;
        if (i <= nameStart) break;
        string name = body.Substring(nameStart, i - nameStart);
        while (i < body.Length && (char.IsWhiteSpace(body[i]) || body[i] == '=')) i++;
        if (i >= body.Length) { attributes.Add(new KeyValuePair<string, string>(name, "")); break; }
        char quote = body[i];
        int valueStart = i + 1;
        int close = body.IndexOf(quote, valueStart);
        if (close < 0) close = body.Length;
        attributes.Add(new KeyValuePair<string, string>(name, body.Substring(valueStart, close - valueStart)));
        i = close + 1;
      }
    }

    private string UriOf(string qName) {
      int colon = qName.IndexOf(':');
      string key = colon < 0 ? "xmlns" : "xmlns:" + qName.Substring(0, colon);
      foreach (KeyValuePair<string, string> a in attributes) if (a.Key == key) return a.Value;
      return "";
    }
    private static string LocalName(string qName) {
      int colon = qName.IndexOf(':');
      return colon < 0 ? qName : qName.Substring(colon + 1);
    }
  }
}
