using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SharePointConnector {
  /// <summary>
  /// The comments of a sheet, keyed by the packed cell position (row in the high, column in the
  /// low 32 bits): read from the comments part, kept in step with inserted and deleted rows and
  /// columns, and written back.
  /// </summary>
  internal class CommentsPart : IXmlEventSink, IQuery {
    private sealed class Comment {
      public string Author = "";
      public string Text = "";
      public VmlDrawingReader.NoteShape Shape;
    }

    private readonly Worksheet sheet;
    private SortedDictionary<long, Comment> comments = new SortedDictionary<long, Comment>();
    private readonly List<string> authors = new List<string>();
    private IncrementalXmlParser parser;
    private StringBuilder text;
    private StringBuilder author;
    private long currentKey;
    private string currentAuthorId;
    private bool inText;

    public CommentsPart(Worksheet sheet) { this.sheet = sheet; }

    /// <summary>Reads the comments part.</summary>
    public void Initialize(LineReaderBase reader) {
      this.parser = new IncrementalXmlParser(this, new object());
      reader.SetSink(this);
      reader.ReadNext();
      this.parser.Dispose();
    }

    /// <summary>Forgets every comment.</summary>
    public void GetCurrentRawText() {
      comments.Clear();
      authors.Clear();
    }
    /// <summary>The number of comments.</summary>
    public int GetCurrentText() { return comments.Count; }

    public bool HasComment(long key) { return comments.ContainsKey(key); }
    public string GetCommentText(long key) { Comment c; return comments.TryGetValue(key, out c) ? c.Text : null; }
    public void RemoveComment(long key) { comments.Remove(key); }
    public void SetCommentAnchor(long key, VmlDrawingReader.NoteShape shape) {
      Comment c;
      if (!comments.TryGetValue(key, out c)) { c = new Comment(); comments[key] = c; }
      c.Shape = shape;
    }

    public void InsertRows(int row, int count) { Shift(true, row, count); }
    public void InsertColumns(int column, int count) { Shift(false, column, count); }
    public void DeleteRows(int row, int count) { Shift(true, row, -count); }
    public void DeleteColumns(int column, int count) { Shift(false, column, -count); }

    /// <summary>Moves the comments at or after start by count rows (or columns); a negative count
    /// drops the comments in the deleted span.</summary>
    private void Shift(bool rows, int start, int count) {
      SortedDictionary<long, Comment> moved = new SortedDictionary<long, Comment>();
      foreach (KeyValuePair<long, Comment> e in comments) {
        int row = (int)(e.Key >> 32);
        int column = (int)(e.Key & 0xFFFFFFFFL);
        int value = rows ? row : column;
        if (value >= start) {
          if (count < 0 && value < start - count) continue;
          value += count;
        }
        moved[rows ? SpreadsheetHelpers.PackIntPair(value, column) : SpreadsheetHelpers.PackIntPair(row, value)] = e.Value;
      }
      comments = moved;
    }

    /// <summary>The comments part XML.</summary>
    public string GetWriter() {
      StringBuilder sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
      sb.Append("<comments xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><authors>");
      List<string> names = new List<string>();
      foreach (Comment c in comments.Values) if (!names.Contains(c.Author)) names.Add(c.Author);
      foreach (string a in names) sb.Append("<author>").Append(SpreadsheetHelpers.EscapeXml(a)).Append("</author>");
      sb.Append("</authors><commentList>");
      foreach (KeyValuePair<long, Comment> e in comments) {
        string cell = SpreadsheetHelpers.ToCellReference((int)(e.Key >> 32), (int)(e.Key & 0xFFFFFFFFL));
        sb.Append("<comment ref=\"").Append(cell).Append("\" authorId=\"").Append(names.IndexOf(e.Value.Author).ToString(CultureInfo.InvariantCulture))
          .Append("\"><text><r><t xml:space=\"preserve\">").Append(SpreadsheetHelpers.EscapeXml(e.Value.Text)).Append("</t></r></text></comment>");
      }
      return sb.Append("</commentList></comments>").ToString();
    }
    public string MarkPreserved() { return GetWriter(); }

    // ---- reading the part
    void IQuery.W(string xml) { parser.FeedText(xml); }
    void IXmlEventSink.ReadStartElement(string uri, string qName, string localName, bool isEmpty) {
      if (localName == "t") inText = !isEmpty;
      else if (localName == "author") author = new StringBuilder();
      else if (localName == "comment") {
        currentKey = SpreadsheetHelpers.ParseCellAddress(parser.GetAttribute("ref"));
        currentAuthorId = parser.GetAttribute("authorId");
        text = new StringBuilder();
      }
    }
    void IXmlEventSink.j(string uri, string qName, string localName, bool isEmpty) {
      if (localName == "t") inText = false;
      else if (localName == "author" && author != null) { authors.Add(SpreadsheetHelpers.UnescapeXml(author.ToString())); author = null; }
      else if (localName == "comment" && text != null) {
        int id = AttributeMatcher.ParseInt(currentAuthorId, -1);
        Comment c = new Comment { Author = id >= 0 && id < authors.Count ? authors[id] : "", Text = SpreadsheetHelpers.UnescapeXml(text.ToString()) };
        comments[currentKey] = c;
        text = null;
      }
    }
    void IXmlEventSink.E(string value) { Append(value); }
    void IXmlEventSink.F(string value) { Append(value); }
    private void Append(string value) {
      if (author != null) author.Append(value);
      else if (text != null && inText) text.Append(value);
    }
    void IXmlEventSink.S(string value) { }
    void IXmlEventSink.I(string prefix) { }
    void IXmlEventSink.k(string value) { }
    void IXmlEventSink.u(string value) { }
    void IXmlEventSink.W(int code, string description) { }
    void IXmlEventSink.S(string name, string[] values) { }
    void IXmlEventSink.I(string id, string value) { }
    void IXmlEventSink.u(string prefix, string uri) { }
  }
}
