/*
 * Reads and rebuilds parts of a spreadsheet package. TableRegistry numbers table parts from their
 * paths and keeps, at matching indexes, each one's id, a TableReader that picks displayName and
 * ref out of the part's XML as its text is fed, and a tag. RichTextValueReader turns rich-text
 * cell values into plain text on the grid's read paths. VmlDrawingReader walks a drawing's XML
 * events through a small state machine, builds a NoteShape per shape, hands Note shapes to the
 * Worksheet, and later writes the drawing back around the sheet's comments XML. The font, fill,
 * border, cell-format and number-format tables each keep an ordered list, return positions or ids
 * for deduplicated entries, and serialise the list in order.
 */
using System;
namespace SharePointConnector {
/// <summary>
/// The three lists are parallel: index i in tableIds, tables and tags describes the same table, so
/// every add and clear touches all three together.
/// </summary>
internal class TableRegistry
{
public void AddTable(string a,LineReaderBase b)
{
// ParseTableNumber gives -1 for paths it cannot read, and the c > 0 test also drops a parsed 0, so
// such parts are never registered.
int c = this.ParseTableNumber(a);
if (c > 0)
{
TableReader d = new TableReader();
// TableReader.Accept creates its parser here; displayName and ref are only known once text has
// been added to the reader.
d.Accept(b);
this.tableIds.Add(c);
this.tables.Add(d);
// Each new table starts with an empty tag, which SetTag may later replace by index.
this.tags.Add("");
}
}
public void Clear()
{
this.tableIds.Clear();
this.tables.Clear();
this.tags.Clear();
}
/// <summary>
/// Out-of-range indexes give -1 rather than throwing; GetTag and GetTableName likewise give null.
/// </summary>
public int GetTableId(int a)
{
if (a >= 0 && a < this.tableIds.o())
{
return(int)this.tableIds.T(a);
}
return -1;
}
public void SetTag(int a,string b)
{
if (a >= 0 && a < this.tags.o())
{
this.tags.y(a,b);
}
}
public string GetTag(int a)
{
if (a >= 0 && a < this.tags.o())
{
return(string)this.tags.T(a);
}
return null;
}
public string GetTableName(int a)
{
if (a >= 0 && a < this.tableIds.o())
{
// Returns the table's collected text through TextNode.Concatenate, not a value parsed from it.
return ((TextNode)this.tables.T(a)).Concatenate();
}
return null;
}
public int Count()
{
return this.tableIds.o();
}
/// <summary>
/// No range check here or in GetRefRange, so callers must pass an index below Count().
/// </summary>
public string GetDisplayName(int a)
{
return((TableReader)this.tables.T(a)).GetDisplayName();
}
public string GetRefRange(int a)
{
return((TableReader)this.tables.T(a)).GetRefRange();
}
/// <summary>
/// Takes the characters from six past the last '/' up to the last '.' and parses them as an int;
/// with the last '/' at index 9 and the last '.' at 16, reading starts at index 15. No '/', a '/'
/// at index 0, a '.' before the '/', or fewer than seven characters from the '/' onward give -1;
/// non-digit text there makes int.Parse throw.
/// </summary>
private int ParseTableNumber(string a)
{
int b = a.LastIndexOf('/');
int c = a.LastIndexOf('.');
if (b < c && b > 0 && b + 6 < a.Length)
{
return int.Parse(StringHelper.Substring(a,b + 6,c));
}
return -1;
}
private MessageList tableIds = new MessageList();
private MessageList tables = new MessageList();
private MessageList tags = new MessageList();
}
/// <summary>
/// Exposes rich-text cells as plain text through the grid's read paths, while GetText still returns
/// their RTF markup.
/// </summary>
internal class RichTextValueReader : SparseGrid
{
public override object GetValueAt(int e,int f)
{
object h = base.GetValueAt(e,f);
if (h is RtfDocument)
{
return((RtfDocument)h).text;
}
return h;
}
public override bool NextCell(int[] e,int[] f,object[] h)
{
// The base call fills h; each RtfDocument in it is replaced in place by its text, so callers
// walking cells see plain strings instead.
bool i = base.NextCell(e,f,h);
if (h != null)
{
for (int j = 0; j < h.Length; ++j)
{
if (h[j] is RtfDocument)
{
h[j] = ((RtfDocument)h[j]).text;
}
}
}
return i;
}
public string GetText(int e,int f)
{
object h = base.GetValueAt(e,f);
if (h is RtfDocument)
{
return((RtfDocument)h).BuildRtf();
}
// Other values go through a string cast, so a cell holding anything other than a string or null
// makes this throw InvalidCastException.
return(string)h;
}
}
/// <summary>
/// state tracks the walk: 0 outside, 1 inside shapelayout, 2 inside shapetype, 3 inside a shape, 4
/// inside that shape's ClientData. Children are applied to currentShape only when the state
/// matches, so an Anchor or Row outside ClientData is ignored.
/// </summary>
internal class VmlDrawingReader : XmlTreeHandler
{
private int state;
private VmlDrawingReader.NoteShape currentShape;
private string shapeLayoutXml;
private string shapeTypeXml;
private Worksheet sheet;
public VmlDrawingReader(Worksheet a)
{
this.sheet = a;
}
/// <summary>
/// Only resets the walk to the outside state; captured layout and type markup are kept.
/// </summary>
public void GetWriter()
{
this.state = 0;
}
protected internal override void OnStartElement(string a,string b,string c,bool d)
{
if (b.Equals("shapelayout"))
{
this.state = 1;
// Each element marked here is one whose markup is read with GetCurrentText when it closes.
this.MarkPreserved();
return;
}else if (b.Equals("shapetype"))
{
this.state = 2;
this.MarkPreserved();
return;
}else if (b.Equals("shape"))
{
this.state = 3;
// A fresh shape per shape element; its attributes are read now, while ClientData children fill in
// object type, anchors, row and column as they close.
this.currentShape = new VmlDrawingReader.NoteShape();
this.currentShape.SetId(this.GetCurrentElementValue("id"));
this.currentShape.SetFillColor(this.GetCurrentElementValue("fillcolor"));
this.currentShape.SetType(this.GetCurrentElementValue("type"));
this.currentShape.SetStyle(this.GetCurrentElementValue("style"));
this.currentShape.SetInsetMode(this.GetCurrentElementValue("insetmode"));
return;
}else if (b.Equals("ClientData") && this.state == 3)
{
this.state = 4;
return;
}else if (b.Equals("textbox") || b.Equals("fill") || b.Equals("shadow") || b.Equals("path") || b.Equals("AutoFill"))
{
this.MarkPreserved();
}
}
protected internal override void OnEndElement(string a,string b,string c,bool d)
{
// Any exception while handling a close is rethrown wrapped in EngineException, except anchor
// parsing failures, which the inner catch drops.
try
{
if (b.Equals("shapelayout"))
{
this.state = 0;
this.shapeLayoutXml = this.GetCurrentText();
}else if (b.Equals("shapetype"))
{
this.state = 0;
this.shapeTypeXml = this.GetCurrentText();
}else if (b.Equals("shape"))
{
this.state = 0;
// Only shapes whose ClientData gave ObjectType Note reach the sheet, keyed by their Row and Column
// values, which stay -1 if those elements were absent.
if ("Note".Equals(this.currentShape.GetObjectType()))
{
this.sheet.SetCommentAnchor(this.currentShape.GetRow(),this.currentShape.GetColumn(),this.currentShape);
}
}else if (b.Equals("ClientData") && this.state == 4)
{
// Read as ClientData closes and the state returns to 3, so the type is set before the enclosing
// shape closes.
this.currentShape.SetObjectType(this.GetCurrentElementValue("ObjectType"));
this.state = 3;
}else if (b.Equals("Anchor") && this.state == 4)
{
// The anchor text is split on commas into eight numbers: positions 0, 2, 4 and 6 build anchor and
// positions 1, 3, 5 and 7 build anchorEnd, matching the interleaved order ToXml writes back. Fewer
// than eight fields throw, and the empty catch leaves the previous anchors in place.
string[] e = StringHelper.Split(this.GetCurrentRawText(),",");
try
{
CellRange2 f = new CellRange2(AttributeMatcher.ParseInt(e[2],0),AttributeMatcher.ParseInt(e[0],0),AttributeMatcher.ParseInt(e[6],0),AttributeMatcher.ParseInt(e[4],0));
CellRange2 h = new CellRange2(AttributeMatcher.ParseInt(e[3],0),AttributeMatcher.ParseInt(e[1],0),AttributeMatcher.ParseInt(e[7],0),AttributeMatcher.ParseInt(e[5],0));
this.currentShape.SetAnchor(f);
this.currentShape.SetAnchorEnd(h);
}
catch (System.Exception)
{
}
}else if (b.Equals("Row") && this.state == 4)
{
this.currentShape.SetRow(AttributeMatcher.ParseInt(this.GetCurrentRawText(),0));
}else if (b.Equals("Column") && this.state == 4)
{
this.currentShape.SetColumn(AttributeMatcher.ParseInt(this.GetCurrentRawText(),0));
}else if (b.Equals("textbox") && this.state == 3)
{
this.currentShape.SetTextboxXml(this.GetCurrentText());
}else if (b.Equals("fill") && this.state == 3)
{
this.currentShape.SetFillXml(this.GetCurrentText());
}else if (b.Equals("shadow") && this.state == 3)
{
this.currentShape.SetShadowXml(this.GetCurrentText());
}else if (b.Equals("path") && this.state == 3)
{
this.currentShape.SetPathXml(this.GetCurrentText());
}else if (b.Equals("AutoFill") && this.state == 4)
{
this.currentShape.SetAutoFillXml(this.GetCurrentText());
}
}
catch (System.Exception m)
{
throw new EngineException(m);
}
}
/// <summary>
/// Wraps the captured shapelayout and shapetype markup, then the sheet's comments XML, in a root
/// declaring the office, vml and excel namespaces; missing layout or type markup is skipped.
/// </summary>
public string BuildXml()
{
TextBuffer a = new TextBuffer();
a.Append("<xml xmlns:o=\"urn:schemas-microsoft-com:office:office\" xmlns:v=\"urn:schemas-microsoft-com:vml\" xmlns:x=\"urn:schemas-microsoft-com:office:excel\">");
if (!AttributeMatcher.IsNullOrEmpty(this.shapeLayoutXml))
{
a.Append(this.shapeLayoutXml);
}
if (!AttributeMatcher.IsNullOrEmpty(this.shapeTypeXml))
{
a.Append(this.shapeTypeXml);
}
a.Append(this.sheet.GetCommentsXml());
a.Append("</xml>");
return a.ToString();
}
/// <summary>
/// One drawing shape: attributes and raw child markup kept as text, plus row, column and two anchor
/// ranges, which start as -1 and CellRange2.Empty.
/// </summary>
public sealed class NoteShape
{
private string objectType;
private string id;
private string type;
private string style;
private string fillColor;
private string insetMode;
private string fillXml;
private string shadowXml;
private string pathXml;
private string textboxXml;
private string autoFillXml;
public string GetObjectType()
{
return this.objectType;
}
public int GetRow()
{
return this.row;
}
public int GetColumn()
{
return this.column;
}
public void SetObjectType(string c)
{
this.objectType = c;
}
public void SetRow(int c)
{
this.row = c;
}
public void SetColumn(int c)
{
this.column = c;
}
public void SetAnchor(CellRange2 c)
{
this.anchor = c;
}
public void SetAnchorEnd(CellRange2 c)
{
this.anchorEnd = c;
}
public void SetId(string c)
{
this.id = c;
}
public void SetType(string c)
{
this.type = c;
}
public void SetFillColor(string c)
{
this.fillColor = c;
}
public void SetInsetMode(string c)
{
this.insetMode = c;
}
public void SetFillXml(string c)
{
this.fillXml = c;
}
public void SetShadowXml(string c)
{
this.shadowXml = c;
}
public void SetPathXml(string c)
{
this.pathXml = c;
}
public void SetTextboxXml(string c)
{
this.textboxXml = c;
}
public void SetAutoFillXml(string c)
{
this.autoFillXml = c;
}
public void SetStyle(string c)
{
this.style = c;
}
/// <summary>
/// Moves the column by d when it is at or past c, and moves anchor's first and last columns
/// together when its first column is at or past c; column 5 with ShiftColumns(3, -2) becomes 3. If
/// anchor's first column drops below 0 the anchor is reset to Empty, so ToXml leaves out the Anchor
/// element. anchorEnd is not moved.
/// </summary>
public void ShiftColumns(int c,int d)
{
if (this.column >= c)
{
this.column += d;
}
if (!this.anchor.IsUnset() && this.anchor.firstColumn >= c)
{
this.anchor.firstColumn += d;
this.anchor.lastColumn += d;
if (this.anchor.firstColumn < 0)
{
this.anchor = CellRange2.Empty;
}
}
}
/// <summary>
/// Same rule applied to rows: row 2 with ShiftRows(0, -3) becomes -1, and an anchor whose first row
/// would fall below 0 is cleared.
/// </summary>
public void ShiftRows(int c,int d)
{
if (this.row >= c)
{
this.row += d;
}
if (!this.anchor.IsUnset() && this.anchor.firstRow >= c)
{
this.anchor.firstRow += d;
this.anchor.lastRow += d;
if (this.anchor.firstRow < 0)
{
this.anchor = CellRange2.Empty;
}
}
}
/// <summary>
/// Attributes and child markup are written only when non-empty, in a fixed order. ClientData always
/// carries ObjectType Note whatever was read, and Row and Column are always written, even when
/// still -1.
/// </summary>
public string ToXml()
{
TextBuffer c = new TextBuffer();
c.Append("<v:shape");
if (!AttributeMatcher.IsNullOrEmpty(this.fillColor))
{
c.Append(SpreadsheetHelpers.FormatWith(" fillcolor=\"{0}\"",new string[]{this.fillColor}));
}
if (!AttributeMatcher.IsNullOrEmpty(this.id))
{
c.Append(SpreadsheetHelpers.FormatWith(" id=\"{0}\"",new string[]{this.id}));
}
if (!AttributeMatcher.IsNullOrEmpty(this.insetMode))
{
c.Append(SpreadsheetHelpers.FormatWith(" o:insetmode=\"{0}\"",new string[]{this.insetMode}));
}
if (!AttributeMatcher.IsNullOrEmpty(this.style))
{
c.Append(SpreadsheetHelpers.FormatWith(" style=\"{0}\"",new string[]{this.style}));
}
if (!AttributeMatcher.IsNullOrEmpty(this.type))
{
c.Append(SpreadsheetHelpers.FormatWith(" type=\"{0}\"",new string[]{this.type}));
}
c.Append(">");
if (!AttributeMatcher.IsNullOrEmpty(this.fillXml))
{
c.Append(this.fillXml);
}
if (!AttributeMatcher.IsNullOrEmpty(this.shadowXml))
{
c.Append(this.shadowXml);
}
if (!AttributeMatcher.IsNullOrEmpty(this.pathXml))
{
c.Append(this.pathXml);
}
if (!AttributeMatcher.IsNullOrEmpty(this.textboxXml))
{
c.Append(this.textboxXml);
}
c.Append("<x:ClientData ObjectType=\"Note\">");
// Written only when both ranges are set, interleaving the two ranges' fields as column, column,
// row, row for the first values and then for the last values.
if (!this.anchor.IsUnset() && !this.anchorEnd.IsUnset())
{
c.Append("<x:Anchor>");
c.Append((object)this.anchor.firstColumn).Append(", ").Append((object)this.anchorEnd.firstColumn).Append(", ").Append((object)this.anchor.firstRow).Append(", ").Append((object)this.anchorEnd.firstRow).Append(", ");
c.Append((object)this.anchor.lastColumn).Append(", ").Append((object)this.anchorEnd.lastColumn).Append(", ").Append((object)this.anchor.lastRow).Append(", ").Append((object)this.anchorEnd.lastRow);
c.Append("</x:Anchor>");
}
if (!AttributeMatcher.IsNullOrEmpty(this.autoFillXml))
{
c.Append(this.autoFillXml);
}
c.Append("<x:Row>").Append((object)this.row).Append("</x:Row>");
c.Append("<x:Column>").Append((object)this.column).Append("</x:Column>");
c.Append("</x:ClientData>");
c.Append("</v:shape>");
return c.ToString();
}
private int row = -1;
private int column = -1;
private CellRange2 anchor = CellRange2.Empty;
private CellRange2 anchorEnd = CellRange2.Empty;
}
}
/// <summary>
/// Stores a table part's text as TextNode does while feeding the same text to an incremental XML
/// parser, keeping only the table element's displayName and ref attributes.
/// </summary>
internal sealed class TableReader : TextNode,IXmlEventSink
{
/// <summary>
/// Accept must run first, since it creates the parser fed here; each chunk reaches the parser
/// before the base node stores it.
/// </summary>
public override void Add(string a)
{
this.parser.FeedText(a);
base.Add(a);
}
public override void Accept(LineReaderBase a)
{
// The parser reports events back to this object; content caching is off, entities are treated as
// text and whitespace is preserved.
this.parser = new IncrementalXmlParser(this,new object());
this.parser.Config("CacheContent=false");
this.parser.y(false);
this.parser.Config("TreatEntityAsText=true");
this.parser.T(false);
this.parser.Config("PreserveWhitespace=true");
a.SetSink(this);
base.Accept(a);
}
public string GetDisplayName()
{
return this.displayName;
}
public string GetRefRange()
{
return this.refRange;
}
/// <summary>
/// These event callbacks, and the others below, do nothing; only ReadStartElement acts.
/// </summary>
public void E(string a)
{
}
public void S(string a)
{
}
public void j(string a,string b,string c,bool d)
{
}
public void I(string a)
{
}
public void W(int a,string b)
{
}
public void S(string a,string[] b)
{
}
public void F(string a)
{
}
public void u(string a)
{
}
public void k(string a)
{
}
public void I(string a,string b)
{
}
public void ReadStartElement(string a,string b,string c,bool d)
{
// Strips any namespace prefix so a prefixed table element also matches.
int e = b.IndexOf(":");
if (e >= 0)
{
b = StringHelper.Substring(b,e + 1);
}
if (b.Equals("table"))
{
// Read from the parser's current element; a later table element would overwrite both values.
this.displayName = this.parser.GetAttribute("displayName");
this.refRange = this.parser.GetAttribute("ref");
}
}
public void u(string a,string b)
{
}
private IncrementalXmlParser parser;
private string displayName;
private string refRange;
}
/// <summary>
/// An ordered list of fonts whose positions serve as font ids.
/// </summary>
internal sealed class FontTable
{
private MessageList fonts;
public FontTable()
{
this.fonts = new MessageList();
}
public void AddFont(FontInfo a)
{
// An empty underline is stored as none, so ToXml leaves out the u element for it.
if (a.Underline.Length == 0)
{
a.Underline = "none";
}
this.fonts.Add(a);
}
/// <summary>
/// Linear search by IsSameAs returns the first equal font's index; otherwise the font is appended
/// and its new index returned.
/// </summary>
public int GetOrAddFont(FontInfo a)
{
for (int b = 0; b < this.fonts.o(); ++b)
{
if (((FontInfo)this.fonts.T(b)).IsSameAs(a))
{
return b;
}
}
this.fonts.Add(a);
return this.fonts.o() - 1;
}
public object GetFont(int a)
{
return this.fonts.T(a);
}
public void Clear()
{
this.fonts.Clear();
}
public int Count()
{
return this.fonts.o();
}
/// <summary>
/// Each font is written as u, vertAlign, strike, the two flag elements, sz and name, then color
/// unless it equals the all-empty default, then the raw Scheme markup.
/// </summary>
public string ToXml()
{
TextBuffer a = new TextBuffer();
for (int b = 0; b < this.fonts.o(); ++b)
{
FontInfo c = (FontInfo)this.fonts.T(b);
a.Append("<font>");
string d = "";
if (!c.VerticalAlign.Equals(""))
{
d = SpreadsheetHelpers.FormatWith("<vertAlign val=\"{0}\" />",new string[]{c.VerticalAlign});
}
string e = "";
if (c.Strike.Equals("1"))
{
e = "<strike />";
}
string f = "";
if (c.Italic.Equals("1"))
{
f = "<b />";
}
string g = "";
if (c.Bold.Equals("1"))
{
g = "<i />";
}
if (!c.Underline.Equals("none"))
{
a.Append("<u val=\"" + c.Underline + "\" />");
}
a.Append(d + e + f + g);
a.Append(SpreadsheetHelpers.FormatWith("<sz val=\"{0}\" /> <name val=\"{1}\" />",new string[]{c.Size,c.Name}));
if (!c.Color.Equals("auto=;indexed=;rgb=;tint=;theme="))
{
a.Append(SpreadsheetHelpers.BuildStyleXml("color",c.Color));
}
a.Append(c.Scheme);
a.Append("</font>");
}
return a.ToString();
}
}
internal sealed class FontInfo
{
public bool IsSameAs(FontInfo a)
{
if (a == null)
{
return false;
}
// Compares all nine string fields; a null field on this side throws NullReferenceException.
return this.Size.Equals(a.Size) && this.Name.Equals(a.Name) && this.Bold.Equals(a.Bold) && this.Italic.Equals(a.Italic) && this.Strike.Equals(a.Strike) && this.VerticalAlign.Equals(a.VerticalAlign) && this.Color.Equals(a.Color) && this.Underline.Equals(a.Underline) && this.Scheme.Equals(a.Scheme);
}
/// <summary>
/// Defaults describe an 11-point Calibri font with no flags set and an all-empty colour
/// description.
/// </summary>
public string Size = "11";
public string Name = "Calibri";
public string Bold = "0";
public string Italic = "0";
public string Strike = "0";
public string VerticalAlign = "";
public string Color = "auto=;indexed=;rgb=;tint=;theme=";
public string Underline = "";
public string Scheme = "";
}
/// <summary>
/// Same append and first-match lookup as FontTable, applied to fills.
/// </summary>
internal sealed class FillTable
{
private MessageList fills;
public FillTable()
{
this.fills = new MessageList();
}
public void AddFill(FillInfo a)
{
this.fills.Add(a);
}
public int GetOrAddFill(FillInfo a)
{
for (int b = 0; b < this.fills.o(); ++b)
{
if (((FillInfo)this.fills.T(b)).IsSameAs(a))
{
return b;
}
}
this.fills.Add(a);
return this.fills.o() - 1;
}
public object GetFill(int a)
{
return this.fills.T(a);
}
public void Clear()
{
this.fills.Clear();
}
public int Count()
{
return this.fills.o();
}
public string ToXml()
{
TextBuffer a = new TextBuffer();
for (int b = 0; b < this.fills.o(); ++b)
{
FillInfo c = (FillInfo)this.fills.T(b);
a.Append("<fill>");
// Each fill wraps a patternFill holding fgColor and bgColor, followed by the raw ExtraXml inside
// the fill element.
a.Append(SpreadsheetHelpers.FormatWith(" <patternFill patternType=\"{0}\">",new string[]{c.PatternType}));
a.Append(SpreadsheetHelpers.BuildStyleXml("fgColor",c.ForegroundColor));
a.Append(SpreadsheetHelpers.BuildStyleXml("bgColor",c.BackgroundColor));
a.Append("</patternFill>");
a.Append(c.ExtraXml);
a.Append("</fill>");
}
return a.ToString();
}
}
internal sealed class FillInfo
{
public bool IsSameAs(FillInfo a)
{
if (a == null)
{
return false;
}
return this.ForegroundColor.Equals(a.ForegroundColor) && this.BackgroundColor.Equals(a.BackgroundColor) && this.PatternType.Equals(a.PatternType) && this.ExtraXml.Equals(a.ExtraXml);
}
public string PatternType = "none";
public string ForegroundColor = "auto=;indexed=;rgb=;tint=;theme=";
public string BackgroundColor = "auto=;indexed=;rgb=;tint=;theme=";
public string ExtraXml = "";
}
internal sealed class BorderTable
{
private MessageList borders;
public BorderTable()
{
this.borders = new MessageList();
}
/// <summary>
/// Writes one side element named by a with style b, holding the colour markup BuildStyleXml builds
/// from c.
/// </summary>
private string BuildSideXml(string a,string b,string c)
{
TextBuffer d = new TextBuffer();
d.Append(SpreadsheetHelpers.FormatWith("<{0} style=\"{1}\">",new string[]{a,b}));
d.Append(SpreadsheetHelpers.BuildStyleXml("color",c));
d.Append("</" + a + ">");
return d.ToString();
}
public void AddBorder(BorderInfo a)
{
this.borders.Add(a);
}
public int GetOrAddBorder(BorderInfo a)
{
for (int b = 0; b < this.borders.o(); ++b)
{
if (((BorderInfo)this.borders.T(b)).IsSameAs(a))
{
return b;
}
}
this.borders.Add(a);
return this.borders.o() - 1;
}
public object GetBorder(int a)
{
return this.borders.T(a);
}
public void Clear()
{
this.borders.Clear();
}
public int Count()
{
return this.borders.o();
}
public string ToXml()
{
TextBuffer a = new TextBuffer();
for (int b = 0; b < this.borders.o(); ++b)
{
BorderInfo c = (BorderInfo)this.borders.T(b);
// Diagonal and outline attributes appear only when true; sides always follow in the order left,
// right, top, bottom, then the raw ExtraXml.
a.Append("<border");
if (c.DiagonalDown)
{
a.Append(" diagonalDown=\"1\"");
}
if (c.DiagonalUp)
{
a.Append(" diagonalUp=\"1\"");
}
if (c.Outline)
{
a.Append(" outline=\"1\"");
}
a.Append(">");
a.Append(this.BuildSideXml("left",c.Left.Style,c.Left.Color));
a.Append(this.BuildSideXml("right",c.Right.Style,c.Right.Color));
a.Append(this.BuildSideXml("top",c.Top.Style,c.Top.Color));
a.Append(this.BuildSideXml("bottom",c.Bottom.Style,c.Bottom.Color));
a.Append(c.ExtraXml);
a.Append("</border>");
}
return a.ToString();
}
}
internal sealed class BorderInfo
{
public BorderSide Left;
public BorderSide Right;
public BorderSide Top;
public BorderSide Bottom;
public bool DiagonalUp;
public bool Outline;
public bool DiagonalDown;
public string ExtraXml = "";
/// <summary>
/// Each side starts as style none with the all-empty colour, so two new BorderInfo objects compare
/// equal.
/// </summary>
public BorderInfo()
{
this.Left = new BorderSide();
this.Right = new BorderSide();
this.Top = new BorderSide();
this.Bottom = new BorderSide();
}
public bool IsSameAs(BorderInfo a)
{
if (a == null)
{
return false;
}
return this.Left.IsSameAs(a.Left) && this.Right.IsSameAs(a.Right) && this.Top.IsSameAs(a.Top) && this.Bottom.IsSameAs(a.Bottom) && this.ExtraXml.Equals(a.ExtraXml) && this.DiagonalUp == a.DiagonalUp && this.DiagonalDown == a.DiagonalDown && this.Outline == a.Outline;
}
}
internal sealed class BorderSide
{
public string Style = "none";
public string Color = "auto=;indexed=;rgb=;tint=;theme=";
public bool IsSameAs(BorderSide a)
{
if (a == null)
{
return false;
}
return this.Style.Equals(a.Style) && this.Color.Equals(a.Color);
}
}
internal sealed class CellFormatTable
{
public MessageList CellFormats;
public CellFormatTable()
{
this.CellFormats = new MessageList();
}
public void AddCellFormat(CellFormatInfo a)
{
this.CellFormats.Add(a);
}
/// <summary>
/// Deduplicates by CellFormatInfo.IsSameAs, which ignores the Apply flags, XfId, QuotePrefix,
/// ApplyProtection and ApplyStyleFlag, so a match may return an entry whose flags differ from a.
/// </summary>
public int GetOrAddCellFormat(CellFormatInfo a)
{
for (int b = 0; b < this.CellFormats.o(); ++b)
{
if (((CellFormatInfo)this.CellFormats.T(b)).IsSameAs(a))
{
return b;
}
}
this.CellFormats.Add(a);
return this.CellFormats.o() - 1;
}
public object GetCellFormat(int a)
{
return this.CellFormats.T(a);
}
public void Clear()
{
this.CellFormats.Clear();
}
public int Count()
{
return this.CellFormats.o();
}
public string ToXml()
{
TextBuffer a = new TextBuffer();
for (int b = 0; b < this.CellFormats.o(); ++b)
{
((CellFormatInfo)this.CellFormats.T(b)).WriteXml(a);
}
return a.ToString();
}
}
internal sealed class CellFormatInfo
{
public bool ApplyProtection;
public bool QuotePrefix;
public bool ApplyNumberFormat;
public bool ApplyFont;
public bool ApplyFill;
public bool ApplyBorder;
public bool ApplyAlignment;
public bool ApplyStyleFlag;
public bool WrapText;
public bool JustifyLastLine;
public bool ShrinkToFit;
public string NumFmtId = "";
public string FontId = "";
public string FillId = "";
public string BorderId = "";
public string XfId = "";
public string TextRotation = "";
public string HorizontalAlign = "";
public string VerticalAlign = "";
public string Indent = "";
public string RelativeIndent = "";
public string ReadingOrder = "";
public string ProtectionXml = "";
public string ExtraXml = "";
/// <summary>
/// The four ids start at 0, pointing at the first font, fill and border entries and at number
/// format id 0.
/// </summary>
public CellFormatInfo()
{
this.NumFmtId = "0";
this.FillId = "0";
this.FontId = "0";
this.BorderId = "0";
}
public bool IsSameAs(CellFormatInfo a)
{
if (a == null)
{
return false;
}
return this.NumFmtId.Equals(a.NumFmtId) && this.FontId.Equals(a.FontId) && this.FillId.Equals(a.FillId) && this.BorderId.Equals(a.BorderId) && this.TextRotation.Equals(a.TextRotation) && this.WrapText == a.WrapText && this.JustifyLastLine == a.JustifyLastLine && this.ShrinkToFit == a.ShrinkToFit && this.Indent.Equals(a.Indent) && this.RelativeIndent.Equals(a.RelativeIndent) && this.ReadingOrder.Equals(a.ReadingOrder) && this.ProtectionXml.Equals(a.ProtectionXml) && this.ExtraXml.Equals(a.ExtraXml) && this.HorizontalAlign.Equals(a.HorizontalAlign) && this.VerticalAlign.Equals(a.VerticalAlign);
}
/// <summary>
/// Apply flags become attributes only when true; the four ids are always written, and xfId only
/// when set.
/// </summary>
public void WriteXml(TextBuffer a)
{
a.Append("<xf");
if (this.ApplyNumberFormat)
{
a.Append(" applyNumberFormat=\"1\"");
}
if (this.ApplyFont)
{
a.Append(" applyFont=\"1\"");
}
if (this.ApplyFill)
{
a.Append(" applyFill=\"1\"");
}
if (this.ApplyBorder)
{
a.Append(" applyBorder=\"1\"");
}
if (this.ApplyAlignment)
{
a.Append(" applyAlignment=\"1\"");
}
a.Append(SpreadsheetHelpers.FormatWith(" fontId=\"{0}\" fillId=\"{1}\" borderId=\"{2}\" numFmtId=\"{3}\"",new string[]{this.FontId,this.FillId,this.BorderId,this.NumFmtId}));
if (!this.XfId.Equals(""))
{
a.Append(" xfId=\"" + this.XfId + "\"");
}
a.Append(">");
// The alignment element and every alignment field are written only when ApplyAlignment is true.
if (this.ApplyAlignment)
{
a.Append("<alignment ");
if (!this.HorizontalAlign.Equals(""))
{
a.Append(" horizontal=\"" + this.HorizontalAlign + "\"");
}
if (!this.VerticalAlign.Equals(""))
{
a.Append(" vertical=\"" + this.VerticalAlign + "\"");
}
if (!this.TextRotation.Equals(""))
{
a.Append(" textRotation=\"" + this.TextRotation + "\"");
}
if (this.WrapText)
{
a.Append(" wrapText=\"1\"");
}
if (!this.Indent.Equals(""))
{
a.Append(" indent=\"" + this.Indent + "\"");
}
if (!this.RelativeIndent.Equals(""))
{
a.Append(" relativeIndent=\"" + this.RelativeIndent + "\"");
}
if (this.JustifyLastLine)
{
a.Append(" justifyLastLine=\"1\"");
}
if (this.ShrinkToFit)
{
a.Append(" shrinkToFit=\"1\"");
}
if (!this.ReadingOrder.Equals(""))
{
a.Append(" readingOrder=\"" + this.ReadingOrder + "\"");
}
a.Append("/>");
}
// Protection and extra markup are appended raw after any alignment element.
a.Append(this.ProtectionXml);
a.Append(this.ExtraXml);
a.Append(" </xf>");
}
}
internal sealed class NumberFormatTable
{
private MessageList formats;
public NumberFormatTable()
{
this.formats = new MessageList();
}
/// <summary>
/// A format with no code takes the built-in code for its id when one exists. Every numeric id
/// raises the shared MaxFormatCount past it, which is static and so spans all tables. A non-numeric
/// id makes int.Parse throw.
/// </summary>
public void AddFormat(NumberFormatInfo2 a)
{
if (a.Code.Length == 0)
{
string b = StyleSheetManager.FindBuiltInFormat(a.Id);
if (b != null)
{
a.Code = b;
}
}
if (!a.Id.Equals(""))
{
int c = int.Parse(a.Id);
if (c >= StyleSheetManager.MaxFormatCount)
{
StyleSheetManager.MaxFormatCount = c + 1;
}
}
this.formats.Add(a);
}
/// <summary>
/// Empty or 0 codes map to 0, built-in codes to their built-in id, then codes already stored to
/// their stored id. Otherwise an empty id takes the shared MaxFormatCount, which then rises by one:
/// with the count at 170 the format gets 170 and the count becomes 171. A format with its own id
/// keeps it without raising the count, and is appended either way.
/// </summary>
public string GetOrAddFormatId(NumberFormatInfo2 a)
{
if (a.Code.Equals("") || a.Code.Equals("0"))
{
return "0";
}
string b = StyleSheetManager.FindBuiltInFormatId(a.Code);
if (b != null)
{
return b;
}
for (int c = 0; c < this.formats.o(); ++c)
{
NumberFormatInfo2 d = (NumberFormatInfo2)this.formats.T(c);
if (d.Code.Equals(a.Code))
{
return d.Id;
}
}
if (a.Id.Equals(""))
{
a.Id = StyleSheetManager.MaxFormatCount.ToString();
StyleSheetManager.MaxFormatCount++;
}
this.formats.Add(a);
return a.Id;
}
/// <summary>
/// Reverse lookup: an empty id gives 0, built-in ids give their code, then the first stored format
/// with that id; unknown ids also fall back to 0.
/// </summary>
public string GetFormatCodeById(string a)
{
if (a.Equals(""))
{
return "0";
}
string b = StyleSheetManager.FindBuiltInFormat(a);
if (b != null)
{
return b;
}
for (int c = 0; c < this.formats.o(); ++c)
{
NumberFormatInfo2 d = (NumberFormatInfo2)this.formats.T(c);
if (d.Id.Equals(a))
{
return d.Code;
}
}
return "0";
}
public void Clear()
{
this.formats.Clear();
}
public int Count()
{
return this.formats.o();
}
/// <summary>
/// Writes every stored entry in insertion order, including ones added through AddFormat with a
/// built-in id.
/// </summary>
public string ToXml()
{
TextBuffer a = new TextBuffer();
for (int b = 0; b < this.formats.o(); ++b)
{
NumberFormatInfo2 c = (NumberFormatInfo2)this.formats.T(b);
a.Append(SpreadsheetHelpers.FormatWith("<numFmt numFmtId=\"{0}\" formatCode=\"{1}\" />",new string[]{c.Id,c.Code}));
}
return a.ToString();
}
}
internal sealed class NumberFormatInfo2
{
public string Id = "";
public string Code = "";
/// <summary>
/// Takes the id first and the code second.
/// </summary>
public NumberFormatInfo2(string a,string b)
{
this.Id = a;
this.Code = b;
}
}
}
