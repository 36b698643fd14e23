/*
 * Manages one worksheet's drawing part. It keeps each anchor element as raw XML, tracks the
 * cell-anchored anchors that hold a picture, loads the charts and images that the drawing's
 * relationships point to, and copies a picture anchor to another cell range or another drawing.
 * Parsing events arrive through OnStartElement and OnEndElement, which fill the parallel
 * anchorNames and anchorXml lists and the anchors list; GetCurrentRawText and
 * BuildRelationshipsXml then write the drawing and its relationships back out. The nested
 * AnchorReader reparses a single anchor to learn its cells and blip element, and rebuilds that
 * anchor's XML with shifted cells and a replacement embed id.
 */
using System;

namespace SharePointConnector
{
    internal class DrawingWriter : XmlTreeHandler
    {
        public DrawingWriter(Worksheet worksheet)
        {
            this.worksheet = worksheet;
            this.charts = new ObjectList();
            this.relationships = new RelationshipTable();
            this.anchorNames = new ObjectList();
            this.anchorXml = new ObjectList();
            this.anchors = new ObjectList();
            this.pendingNames = new ItemList<string>();
        }

        public void Reset()
        {
            this.charts.Clear();
            this.relationships.GetCurrentRawText();
            this.anchorNames.Clear();
            this.anchorXml.Clear();
            this.anchors.Clear();
            this.pendingNames.Clear();
        }

        /// <summary>
        /// True when the drawing has at least one chart or one picture anchor. Anchors without a
        /// picture, and absolute anchors, do not count.
        /// </summary>
        public bool HasContent()
        {
            return this.ChartCount() > 0 || this.anchors.o() > 0;
        }

        public int ChartCount()
        {
            return this.charts.o();
        }

        public ChartPart GetChart(int index)
        {
            return (ChartPart)this.charts.T(index);
        }

        /// <summary>
        /// Rebuilds the drawing document from the stored anchor XML, in arrival order, between the
        /// wsDr header and footer. Anchors added by CopyAnchor appear after the parsed ones.
        /// </summary>
        public string GetCurrentRawText()
        {
            TextBuffer builder = new TextBuffer();
            builder.Append(DrawingWriter.DrawingHeader());
            for (int i = 0; i < this.anchorNames.o(); i++)
            {
                builder.Append((string)this.anchorXml.T(i));
            }
            builder.Append(DrawingWriter.DrawingFooter());
            return builder.ToString();
        }

        /// <summary>
        /// Writes the chart relationships first, each with its own reference id and a target under
        /// ../charts/ named by its label. Then it writes one image relationship for each table
        /// entry whose GetTargetAt with 10 is non-empty, reusing that entry's id and target.
        /// </summary>
        public string BuildRelationshipsXml()
        {
            TextBuffer builder = new TextBuffer();
            builder.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
            builder.Append("<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">");
            int num = this.charts.o();
            for (int i = 0; i < num; i++)
            {
                ChartPart chart = (ChartPart)this.charts.T(i);
                builder.Append(SpreadsheetHelpers.FormatWith("<Relationship Id=\"{0}\" Target=\"../charts/{1}\" Type=\"{2}\"/>", new string[]
                {
                    chart.GetReference(),
                    chart.GetLabel(),
                    "http://schemas.openxmlformats.org/officeDocument/2006/relationships/chart"
                }));
            }
            // GetCurrentText gives the relationship table's entry count here, the same bound that
            // LoadPackageParts and NextRelationshipId use.
            num = this.relationships.GetCurrentText();
            for (int j = 0; j < num; j++)
            {
                if (!AttributeMatcher.IsNullOrEmpty(this.relationships.GetTargetAt(j, 10)))
                {
                    string text = this.relationships.GetIdAt(j);
                    builder.Append(SpreadsheetHelpers.FormatWith("<Relationship Id=\"{0}\" Target=\"{2}\" Type=\"{1}\"/>", new string[]
                    {
                        text,
                        "http://schemas.openxmlformats.org/officeDocument/2006/relationships/image",
                        this.relationships.GetTargetById(text)
                    }));
                }
            }
            builder.Append("</Relationships>");
            return builder.ToString();
        }

        /// <summary>
        /// Reads the relationships at path and, for each entry, either loads a chart or registers
        /// an image with the workbook. An entry with a GetTargetAt 9 target such as
        /// ../charts/chart3.xml is loaded only if the zip holds xl/charts/chart3.xml, with
        /// chart3.xml as its label and the entry id as its reference; if that zip entry is missing,
        /// the relationship is skipped. Otherwise a GetTargetAt 10 target such as
        /// ../media/image1.png becomes xl/media/image1.png and is passed to AddImage.
        /// </summary>
        public void LoadPackageParts(ZipArchiveWriter zip, string path)
        {
            this.relationships.Initialize(zip.CreateEntryWriter(path));
            int num = this.relationships.GetCurrentText();
            SheetEngine engine = this.worksheet.GetWorkbook().GetDefinedNames();
            for (int i = 0; i < num; i++)
            {
                string text = this.relationships.GetTargetAt(i, 9);
                if (!AttributeMatcher.IsNullOrEmpty(text))
                {
                    // The substring keeps the last slash, so xl/charts plus /chart3.xml yields
                    // xl/charts/chart3.xml.
                    text = "xl/charts" + StringHelper.Substring(text, text.LastIndexOf("/"));
                    if (zip.ContainsEntry(text))
                    {
                        ChartPart chart = new ChartPart(engine);
                        chart.Initialize(zip.CreateEntryWriter(text));
                        chart.SetLabel(StringHelper.Substring(text, text.LastIndexOf("/") + 1));
                        chart.SetReference(this.relationships.GetIdAt(i));
                        this.charts.Add(chart);
                    }
                }
                else
                {
                    string text2 = this.relationships.GetTargetAt(i, 10);
                    if (!AttributeMatcher.IsNullOrEmpty(text2))
                    {
                        text2 = "xl/media/" + StringHelper.Substring(text2, text2.LastIndexOf("/") + 1);
                        this.worksheet.GetWorkbook().GetExternalLinks().AddImage(zip, text2);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the picture anchor whose from cell lies in sourceRange into target, moving it so
        /// that its from cell sits at targetRange's first cell. Nothing happens when no picture
        /// anchor covers sourceRange. target may be this drawing itself, in which case no
        /// relationship is touched.
        /// </summary>
        public void CopyAnchor(DrawingWriter target, CellRange2 targetRange, CellRange2 sourceRange)
        {
            DrawingWriter.AnchorReader source = this.FindAnchor(sourceRange);
            if (source == null)
            {
                return;
            }
            // The source reader was closed after parsing, so its BuildAnchorXml would return an
            // empty string. A fresh reader is therefore loaded from the stored XML.
            DrawingWriter.AnchorReader copy = new DrawingWriter.AnchorReader();
            copy.Load((string)this.anchorXml.T(source.AnchorIndex));
            // Across drawings, the embed id must name a relationship in the target's table. An
            // image relationship with the same target is reused; otherwise a new id is added, and
            // other relationship types keep their id. GetEmbedId also fills the attribute snapshot
            // that SetEmbedId edits, so it has to run first.
            if (this != target)
            {
                string text = copy.GetEmbedId();
                string text2 = this.relationships.GetTypeById(text);
                string text3 = this.relationships.GetTargetById(text);
                if (text2.Equals("http://schemas.openxmlformats.org/officeDocument/2006/relationships/image"))
                {
                    string text4 = null;
                    for (int i = 0; i < target.relationships.GetCurrentText(); i++)
                    {
                        string text5 = target.relationships.GetIdAt(i);
                        string text6 = target.relationships.GetTargetById(text5);
                        if (text3.Equals(text6))
                        {
                            text4 = text5;
                            break;
                        }
                    }
                    if (text4 == null)
                    {
                        // NextRelationshipId picks one above the highest numeric id in target.
                        text4 = DrawingWriter.NextRelationshipId(target);
                        target.relationships.Add(text4, text2, text3);
                    }
                    copy.SetEmbedId(text4);
                }
            }
            // The copy is reloaded from its own output so that its from and to fields and element
            // paths describe the moved anchor, which Covers relies on in later lookups.
            string text7 = copy.BuildAnchorXml(source, targetRange);
            copy.Load(text7);
            string text8 = (string)this.anchorNames.T(source.AnchorIndex);
            target.anchorNames.Add(text8);
            target.anchorXml.Add(text7);
            // AnchorIndex points into the target's parallel lists, where the new XML was just
            // appended as the last item. The parser is then closed, and Covers keeps working from
            // the parsed positions.
            copy.AnchorIndex = target.anchorNames.o() - 1;
            copy.Close();
            target.anchors.Add(copy);
        }

        public bool HasAnchorAt(CellRange2 range)
        {
            return this.FindAnchor(range) != null;
        }

        /// <summary>
        /// MarkPreserved is called at the start of each kind of anchor; the matching end in
        /// OnEndElement stores GetCurrentText as that anchor's XML.
        /// </summary>
        protected internal override void OnStartElement(string text, string name, string qualifiedName, bool isEmpty)
        {
            if (name.Equals("twoCellAnchor") || name.Equals("oneCellAnchor") || name.Equals("absoluteAnchor"))
            {
                this.MarkPreserved();
            }
        }

        protected internal override void OnEndElement(string text, string name, string qualifiedName, bool isEmpty)
        {
            // Every anchor is kept as XML so it is written back, but only two-cell and one-cell
            // anchors that contain a pic element get a reader in anchors. Absolute anchors and
            // anchors without a picture can therefore never be found or copied.
            if (name.Equals("twoCellAnchor") || name.Equals("oneCellAnchor") || name.Equals("absoluteAnchor"))
            {
                this.anchorNames.Add(name);
                this.anchorXml.Add(this.GetCurrentText());
                if (name.Equals("twoCellAnchor") || name.Equals("oneCellAnchor"))
                {
                    int num = this.anchorNames.o() - 1;
                    DrawingWriter.AnchorReader anchor = new DrawingWriter.AnchorReader();
                    anchor.Load((string)this.anchorXml.T(num));
                    if (anchor.HasPicture())
                    {
                        anchor.AnchorIndex = num;
                        anchor.Close();
                        this.anchors.Add(anchor);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first picture anchor, in arrival order, whose from cell satisfies Covers, or
        /// null if there is none.
        /// </summary>
        private DrawingWriter.AnchorReader FindAnchor(CellRange2 range)
        {
            for (int i = 0; i < this.anchors.o(); i++)
            {
                DrawingWriter.AnchorReader anchor = (DrawingWriter.AnchorReader)this.anchors.T(i);
                if (anchor.Covers(range))
                {
                    return anchor;
                }
            }
            return null;
        }

        private static string DrawingHeader()
        {
            return "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>\n<xdr:wsDr xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" xmlns:xdr=\"http://schemas.openxmlformats.org/drawingml/2006/spreadsheetDrawing\">";
        }

        private static string DrawingFooter()
        {
            return "</xdr:wsDr>";
        }

        /// <summary>
        /// Strips rId from each id, parses the rest and returns one above the maximum, so rId1 and
        /// rId4 give rId5 and an empty table gives rId0. An id whose remainder is not an integer
        /// makes int.Parse throw.
        /// </summary>
        private static string NextRelationshipId(DrawingWriter drawing)
        {
            int num = -1;
            for (int i = 0; i < drawing.relationships.GetCurrentText(); i++)
            {
                int value = int.Parse(drawing.relationships.GetIdAt(i).Replace("rId", ""));
                if (value > num)
                {
                    num = value;
                }
            }
            return "rId" + ++num;
        }

        private Worksheet worksheet;

        /// <summary>
        /// Charts loaded from the relationships, in relationship order; BuildRelationshipsXml
        /// writes them before the images.
        /// </summary>
        private ObjectList charts;

        private RelationshipTable relationships;

        /// <summary>
        /// Local names of the stored anchors, index-parallel with anchorXml.
        /// </summary>
        private ObjectList anchorNames;

        private ObjectList anchorXml;

        /// <summary>
        /// Readers for picture anchors only, each pointing back into the parallel lists through
        /// AnchorIndex.
        /// </summary>
        private ObjectList anchors;

        private ItemList<string> pendingNames;

        /// <summary>
        /// Parses one anchor, wrapped in the drawing header and footer, to record its from and to
        /// cells, the element paths where they were found, the path of its blip element and whether
        /// it holds a picture. While its parser is open it can also rebuild the anchor's XML.
        /// </summary>
        private sealed class AnchorReader : IXmlEventSink
        {
            public AnchorReader()
            {
            }

            /// <summary>
            /// Wrapping the XML in DrawingHeader and DrawingFooter declares the a and xdr prefixes
            /// and gives the fragment a single root. Only elementPath and the parser are replaced,
            /// so blipPath, hasPicture and attributes carry over when an instance is reloaded.
            /// </summary>
            public void Load(string xml)
            {
                this.elementPath = new ItemList<string>();
                this.reader = new IncrementalXmlParser(this, new object());
                this.reader.Config("CacheContent=false");
                this.reader.y(true);
                this.reader.Config("CheckPendingException=false");
                this.reader.FeedText(DrawingWriter.DrawingHeader() + xml + DrawingWriter.DrawingFooter());
            }

            /// <summary>
            /// After Close, GetEmbedId returns null, SetEmbedId does nothing and BuildAnchorXml
            /// returns an empty string, while Covers still works from the stored position fields.
            /// </summary>
            public void Close()
            {
                if (this.reader != null)
                {
                    this.reader.Dispose();
                    this.reader = null;
                }
            }

            /// <summary>
            /// Matches on the anchor's from cell only. A single-cell range needs an exact match;
            /// any other range needs kind 0 and the from cell inside its inclusive bounds. For
            /// example, an anchor starting at column 2, row 3 is covered by columns 0 to 4 with
            /// rows 0 to 9.
            /// </summary>
            public bool Covers(CellRange2 range)
            {
                if (range.IsSingleCell())
                {
                    return this.fromColumn == range.firstColumn && this.fromRow == range.firstRow;
                }
                return range.kind == 0 && this.fromColumn >= range.firstColumn && this.fromColumn <= range.lastColumn && this.fromRow >= range.firstRow && this.fromRow <= range.lastRow;
            }

            /// <summary>
            /// Copies every attribute of the blip element into attributes and returns the value of
            /// the one named embed. It returns null when there is no blip element or no such
            /// attribute.
            /// </summary>
            public string GetEmbedId()
            {
                if (this.reader == null || this.blipPath == null || !this.reader.HasElement(this.blipPath))
                {
                    return null;
                }
                this.reader.Select(this.blipPath);
                this.attributes = new ItemList<DrawingWriter.AttributeEntry>();
                for (int i = 0; i < this.reader.v(); i++)
                {
                    string text = this.reader.J(i);
                    string text2 = this.reader.GetAttributeName(i);
                    string text3 = this.reader.h(i);
                    string value = this.reader.e(i);
                    this.attributes.Add(new DrawingWriter.AttributeEntry(text, text2, text3, value));
                }
                for (int j = 0; j < this.attributes.GetCount(); j++)
                {
                    DrawingWriter.AttributeEntry entry = this.attributes.Get(j);
                    if (entry.LocalName.Equals("embed"))
                    {
                        return entry.Value;
                    }
                }
                return null;
            }

            /// <summary>
            /// Edits only the snapshot taken by GetEmbedId: the embed entry gets prefix r, the
            /// relationships namespace and the new id, or such an entry is appended when none
            /// exists. The change reaches the output when WriteChildren writes the blip element.
            /// </summary>
            public void SetEmbedId(string id)
            {
                if (this.reader == null || this.blipPath == null || !this.reader.HasElement(this.blipPath))
                {
                    return;
                }
                bool flag = false;
                for (int i = 0; i < this.attributes.GetCount(); i++)
                {
                    DrawingWriter.AttributeEntry entry = this.attributes.Get(i);
                    if (entry.LocalName.Equals("embed"))
                    {
                        flag = true;
                        entry.Prefix = "r";
                        entry.LocalName = "embed";
                        entry.NamespaceUri = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
                        entry.Value = id;
                        break;
                    }
                }
                if (!flag)
                {
                    this.attributes.Add(new DrawingWriter.AttributeEntry("r", "embed", "http://schemas.openxmlformats.org/officeDocument/2006/relationships", id));
                }
            }

            /// <summary>
            /// Writes the anchor element with its attributes and namespace declarations, then all
            /// its descendants through WriteChildren. The first child of the root is the anchor
            /// because Load wrapped it in wsDr. The a and xdr prefixes are not redeclared because
            /// DrawingHeader, which surrounds every anchor in GetCurrentRawText, already declares
            /// them.
            /// </summary>
            public string BuildAnchorXml(DrawingWriter.AnchorReader source, CellRange2 target)
            {
                if (this.reader == null)
                {
                    return "";
                }
                TextBuffer builder = new TextBuffer();
                this.reader.Select("");
                this.reader.Select(this.reader.q() + "/[1]");
                string p = this.reader.r();
                builder.Append("<").Append(p);
                for (int i = 0; i < this.reader.x(); i++)
                {
                    string text = this.reader.f(i);
                    if (!text.Equals("a") && !text.Equals("xdr"))
                    {
                        builder.Append(" xmlns:").Append(text).Append("=\"").Append(this.reader.o(i)).Append("\"");
                    }
                }
                for (int j = 0; j < this.reader.v(); j++)
                {
                    builder.Append(" ");
                    if (!AttributeMatcher.IsNullOrEmpty(this.reader.J(j)))
                    {
                        builder.Append(this.reader.J(j)).Append(":");
                    }
                    builder.Append(this.reader.GetAttributeName(j)).Append("=\"").Append(this.reader.e(j)).Append("\"");
                }
                builder.Append(">");
                this.WriteChildren(builder, 1, source, target);
                builder.Append("</").Append(p).Append(">");
                return builder.ToString();
            }

            public bool HasPicture()
            {
                return this.hasPicture;
            }

            public void OnText(string text)
            {
            }

            public void OnEvdeFen(string text)
            {
            }

            /// <summary>
            /// Pushes the qualified name so that BuildPath can produce the element's full path. A
            /// pic element at any depth marks the anchor as a picture.
            /// </summary>
            public void OnStartElement(string text, string name, string qualifiedName, bool isEmpty)
            {
                this.elementPath.Add(qualifiedName);
                if (name.Equals("pic"))
                {
                    this.hasPicture = true;
                }
            }

            /// <summary>
            /// Paths are built before the pop in finally, so they end with the element itself, for
            /// example /xdr:wsDr/xdr:twoCellAnchor/xdr:from/xdr:col. A col or row value is stored
            /// as a from or to coordinate according to whether the reader reports xdr:from or
            /// xdr:to for it. A non-numeric value makes int.Parse throw, and the finally still pops
            /// the path so it stays in step with the element depth.
            /// </summary>
            public void OnEndElement(string text, string name, string qualifiedName, bool isEmpty)
            {
                try
                {
                    if (name.Equals("blip"))
                    {
                        this.blipPath = this.BuildPath();
                    }
                    if (name.Equals("col"))
                    {
                        string text2 = this.reader.C();
                        if (text2.Equals("xdr:from"))
                        {
                            this.fromColumn = int.Parse(this.reader.h());
                            this.fromColumnPath = this.BuildPath();
                        }
                        else if (text2.Equals("xdr:to"))
                        {
                            this.toColumn = int.Parse(this.reader.h());
                            this.toColumnPath = this.BuildPath();
                        }
                    }
                    else if (name.Equals("row"))
                    {
                        string text3 = this.reader.C();
                        if (text3.Equals("xdr:from"))
                        {
                            this.fromRow = int.Parse(this.reader.h());
                            this.fromRowPath = this.BuildPath();
                        }
                        else if (text3.Equals("xdr:to"))
                        {
                            this.toRow = int.Parse(this.reader.h());
                            this.toRowPath = this.BuildPath();
                        }
                    }
                }
                finally
                {
                    this.elementPath.h(this.elementPath.D() - 1);
                }
            }

            public void OnProcessingInstruction(string text)
            {
            }

            /// <summary>
            /// These members forward to the named handlers. The two element members pass the
            /// interface's qName and localName in swapped order, so each handler receives the local
            /// name before the qualified name.
            /// </summary>
            void IXmlEventSink.E(string text) { OnText(text); }
            void IXmlEventSink.F(string text) { OnEvdeFen(text); }
            void IXmlEventSink.S(string text) { OnProcessingInstruction(text); }
            void IXmlEventSink.I(string prefix) { OnEndDocument(prefix); }
            void IXmlEventSink.k(string text) { OnSpecialText(text); }
            void IXmlEventSink.u(string text) { OnEntityDeclaration(text); }
            void IXmlEventSink.W(int code, string description) { OnEntityReference(code, description); }
            void IXmlEventSink.S(string name, string[] values) { OnAttributeList(name, values); }
            void IXmlEventSink.I(string id, string text) { OnDocumentType(id, text); }
            void IXmlEventSink.u(string prefix, string uri) { OnComment(prefix, uri); }
            void IXmlEventSink.j(string uri, string qName, string localName, bool isEmpty) { OnEndElement(uri, localName, qName, isEmpty); }
            void IXmlEventSink.ReadStartElement(string uri, string qName, string localName, bool isEmpty) { OnStartElement(uri, localName, qName, isEmpty); }

            public void OnEntityReference(int position, string text)
            {
            }

            public void OnAttributeList(string text, string[] values)
            {
            }

            public void OnEndDocument(string text)
            {
            }

            public void OnSpecialText(string text)
            {
            }

            public void OnEntityDeclaration(string text)
            {
            }

            public void OnDocumentType(string text, string name)
            {
            }

            public void OnComment(string text, string name)
            {
            }

            /// <summary>
            /// Writes the child at position under the current element, then that child's own
            /// children starting at 1, then reselects the parent and recurses with position + 1.
            /// One call with position 1 therefore emits every child in order, and the recursion
            /// deepens with both nesting and sibling count. Every element gets explicit start and
            /// end tags. The blip element takes its attributes from the edited snapshot when one
            /// exists, which is how a new embed id is written.
            /// </summary>
            private void WriteChildren(TextBuffer builder, int position, DrawingWriter.AnchorReader source, CellRange2 target)
            {
                string text = this.reader.q();
                string text2 = text + "/[" + position + "]";
                if (!this.reader.HasElement(text2))
                {
                    return;
                }
                this.reader.Select(text2);
                string p = this.reader.r();
                builder.Append("<").Append(p);
                text2 = this.reader.q();
                if (text2.Equals(this.blipPath) && this.attributes != null)
                {
                    for (int i = 0; i < this.attributes.GetCount(); i++)
                    {
                        builder.Append(" ");
                        DrawingWriter.AttributeEntry entry = this.attributes.Get(i);
                        if (!AttributeMatcher.IsNullOrEmpty(entry.Prefix))
                        {
                            builder.Append(entry.Prefix).Append(":");
                        }
                        builder.Append(entry.LocalName).Append("=\"").Append(entry.Value).Append("\"");
                    }
                }
                else
                {
                    for (int j = 0; j < this.reader.v(); j++)
                    {
                        builder.Append(" ");
                        if (!AttributeMatcher.IsNullOrEmpty(this.reader.J(j)))
                        {
                            builder.Append(this.reader.J(j)).Append(":");
                        }
                        builder.Append(this.reader.GetAttributeName(j)).Append("=\"").Append(this.reader.e(j)).Append("\"");
                    }
                }
                builder.Append(">");
                this.WriteNodeValue(builder, text2, source, target);
                this.WriteChildren(builder, 1, source, target);
                builder.Append("</").Append(p).Append(">");
                this.reader.Select(text);
                this.WriteChildren(builder, position + 1, source, target);
            }

            /// <summary>
            /// Path matching uses source's recorded paths, which match this reader's because the
            /// copy was loaded from the same XML. The offset is target's first cell minus source's
            /// from cell: from values become target's first cell and to values shift by the offset,
            /// which keeps the anchor's size. From column 2 and to column 5, copied to a range
            /// starting at column 7, give offset 5, from 7 and to 10. Other elements keep their
            /// parsed value.
            /// </summary>
            private void WriteNodeValue(TextBuffer builder, string path, DrawingWriter.AnchorReader source, CellRange2 target)
            {
                if (path.Equals(source.fromColumnPath))
                {
                    int num = target.firstColumn - source.fromColumn;
                    if (num != 0)
                    {
                        this.fromColumn = target.firstColumn;
                        builder.Append(target.firstColumn);
                        return;
                    }
                    builder.Append(this.fromColumn);
                    return;
                }
                else if (path.Equals(source.fromRowPath))
                {
                    int num2 = target.firstRow - source.fromRow;
                    if (num2 != 0)
                    {
                        this.fromRow = target.firstRow;
                        builder.Append(target.firstRow);
                        return;
                    }
                    builder.Append(this.fromRow);
                    return;
                }
                else if (path.Equals(source.toColumnPath))
                {
                    int num = target.firstColumn - source.fromColumn;
                    if (num != 0)
                    {
                        builder.Append(this.toColumn + num);
                        return;
                    }
                    builder.Append(this.toColumn);
                    return;
                }
                else if (path.Equals(source.toRowPath))
                {
                    int num2 = target.firstRow - source.fromRow;
                    if (num2 != 0)
                    {
                        builder.Append(this.toRow + num2);
                        return;
                    }
                    builder.Append(this.toRow);
                    return;
                }
                else
                {
                    builder.Append(this.reader.h());
                    return;
                }
            }

            /// <summary>
            /// Joins the open element names with slashes, in the form stored in the path fields.
            /// </summary>
            private string BuildPath()
            {
                TextBuffer builder = new TextBuffer();
                for (int i = 0; i < this.elementPath.D(); i++)
                {
                    builder.Append("/").Append(this.elementPath.T(i));
                }
                return builder.ToString();
            }

            /// <summary>
            /// Index into the owning drawing's anchorNames and anchorXml lists.
            /// </summary>
            public int AnchorIndex;

            private int fromColumn;

            private int fromRow;

            private int toColumn;

            private int toRow;

            private string fromColumnPath;

            private string fromRowPath;

            private string toColumnPath;

            private string toRowPath;

            private string blipPath;

            private IncrementalXmlParser reader;

            private bool hasPicture;

            private ItemList<DrawingWriter.AttributeEntry> attributes;

            private ItemList<string> elementPath;
        }

        /// <summary>
        /// A mutable copy of one blip attribute, edited in place by SetEmbedId.
        /// </summary>
        private sealed class AttributeEntry
        {
            public AttributeEntry(string prefix, string localName, string namespaceUri, string value)
            {
                this.Prefix = prefix;
                this.LocalName = localName;
                this.NamespaceUri = namespaceUri;
                this.Value = value;
            }

            public string Prefix;

            public string LocalName;

            public string NamespaceUri;

            public string Value;
        }
    }
}
