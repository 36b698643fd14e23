/*
 * Produces the text of the package's content-types part, the Types document of the Open Packaging
 * Conventions, for a workbook being written. As an XML handler it collects the Extension and
 * ContentType of each Default element it is fed. BuildContentTypes then writes the fixed defaults,
 * overrides for the workbook-level parts, one Override for each worksheet-related part and pivot
 * cache part, and last the collected defaults. Extra defaults reach the output only if the handler
 * was fed before BuildContentTypes runs.
 */
using System;

namespace SharePointConnector
{
    internal class ContentTypesWriter : XmlTreeHandler
    {
        public ContentTypesWriter()
        {
            this.extensions = new ObjectList();
            this.contentTypes = new ObjectList();
        }

        /// <summary>
        /// The output order is the fixed parts, then the per-sheet parts, then the pivot caches,
        /// then shared strings and core properties, and last the collected defaults and the vml
        /// default. Every entry ends with CRLF.
        /// </summary>
        public string BuildContentTypes(MessageList sheets, MessageList pivotCaches)
        {
            TextBuffer builder = new TextBuffer(2048);
            builder.Append("<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">").Append("\r\n");
            builder.Append("  <Default Extension=\"bin\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.printerSettings\" />").Append("\r\n");
            builder.Append("  <Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\" />").Append("\r\n");
            builder.Append("  <Default Extension=\"xml\" ContentType=\"application/xml\" />").Append("\r\n");
            builder.Append("  <Override PartName=\"/xl/theme/theme1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.theme+xml\" />").Append("\r\n");
            builder.Append("  <Override PartName=\"/xl/styles.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.styles+xml\" />").Append("\r\n");
            builder.Append("  <Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\" />").Append("\r\n");
            builder.Append("  <Override PartName=\"/docProps/app.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.extended-properties+xml\" />").Append("\r\n");
            this.AppendSheetParts(sheets, builder);
            this.AppendPivotCacheParts(pivotCaches, builder);
            builder.Append("  <Override PartName=\"/xl/sharedStrings.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sharedStrings+xml\" />").Append("\r\n");
            builder.Append("  <Override PartName=\"/docProps/core.xml\" ContentType=\"application/vnd.openxmlformats-package.core-properties+xml\" />").Append("\r\n");
            this.AppendDefaults(builder);
            builder.Append("  <Default Extension=\"vml\" ContentType=\"application/vnd.openxmlformats-officedocument.vmlDrawing\" />").Append("\r\n");
            builder.Append("</Types>");
            return builder.ToString();
        }

        /// <summary>
        /// Numbers each worksheet by its list position plus one, so the second sheet yields
        /// sheet2.xml, comments2.xml and drawing2.xml. The parts that are written must use the same
        /// numbering, or these overrides will not name them.
        /// </summary>
        private void AppendSheetParts(MessageList sheets, TextBuffer builder)
        {
            for (int i = 0; i < sheets.o(); i++)
            {
                builder.Append(SpreadsheetHelpers.FormatWith("<Override PartName=\"/xl/worksheets/sheet{0}.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/>", new string[]
                {
                    SpreadsheetHelpers.IntToText(i + 1)
                }));
                builder.Append("\r\n");
                Worksheet worksheet = (Worksheet)sheets.T(i);
                // A comments part is declared only for sheets that have at least one comment.
                if (worksheet.GetCommentCount() > 0)
                {
                    builder.Append(SpreadsheetHelpers.FormatWith("<Override PartName=\"/xl/comments{0}.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.comments+xml\"/>", new string[]
                    {
                        SpreadsheetHelpers.IntToText(i + 1)
                    }));
                    builder.Append("\r\n");
                }
                if (worksheet.HasDrawing())
                {
                    builder.Append(SpreadsheetHelpers.FormatWith("<Override PartName=\"/xl/drawings/drawing{0}.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.drawing+xml\"/>", new string[]
                    {
                        SpreadsheetHelpers.IntToText(i + 1)
                    }));
                    builder.Append("\r\n");
                    // Chart parts are named by each chart's own label rather than by the sheet
                    // number, so a sheet with two charts adds two chart overrides after its
                    // drawing override.
                    int num = worksheet.GetDrawingCount();
                    for (int j = 0; j < num; j++)
                    {
                        ChartPart chart = worksheet.GetDrawing(j);
                        builder.Append(SpreadsheetHelpers.FormatWith("<Override PartName=\"/xl/charts/{0}\" ContentType=\"application/vnd.openxmlformats-officedocument.drawingml.chart+xml\"/>", new string[]
                        {
                            chart.GetLabel()
                        }));
                        builder.Append("\r\n");
                    }
                }
                // Each table's part number comes from GetTableRow for that table's index; a result
                // of zero or less writes nothing for that table.
                int num2 = worksheet.GetTableCount();
                if (num2 > 0)
                {
                    for (int k = 0; k < num2; k++)
                    {
                        int num3 = worksheet.GetTableRow(k);
                        if (num3 > 0)
                        {
                            builder.Append(SpreadsheetHelpers.FormatWith("<Override PartName=\"/xl/tables/table{0}.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.table+xml\"/>", new string[]
                            {
                                SpreadsheetHelpers.IntToText(num3)
                            }));
                            builder.Append("\r\n");
                        }
                    }
                }
                // Each pivot table adds one override under /xl/pivotTables/, named by its primary
                // name.
                MessageList pivotTables = worksheet.GetPivotTables();
                for (int l = 0; l < pivotTables.o(); l++)
                {
                    StyleSlotPair pivotTable = (StyleSlotPair)pivotTables.T(l);
                    builder.Append(SpreadsheetHelpers.FormatWith("<Override PartName=\"/xl/pivotTables/{0}\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.pivotTable+xml\"/>", new string[]
                    {
                        pivotTable.GetPrimaryName()
                    }));
                    builder.Append("\r\n");
                }
            }
        }

        /// <summary>
        /// Replays the Default pairs collected by OnStartElement. It skips bin, vml, rels and xml
        /// because BuildContentTypes already writes those, and they would otherwise appear twice.
        /// extensions and contentTypes are parallel lists, so index i in one matches index i in the
        /// other.
        /// </summary>
        private void AppendDefaults(TextBuffer builder)
        {
            for (int i = 0; i < this.extensions.o(); i++)
            {
                string str = (string)this.extensions.T(i);
                if (!str.Equals("bin") && !str.Equals("vml") && !str.Equals("rels") && !str.Equals("xml"))
                {
                    builder.Append("  <Default Extension=\"").Append(str).Append("\" ContentType=\"");
                    builder.Append((string)this.contentTypes.T(i)).Append("\" />").Append("\r\n");
                }
            }
        }

        /// <summary>
        /// Each pivot cache adds two overrides under /xl/pivotCache/: the definition part named by
        /// GetPath and the records part named by GetNotes.
        /// </summary>
        private void AppendPivotCacheParts(MessageList pivotCaches, TextBuffer builder)
        {
            for (int i = 0; i < pivotCaches.o(); i++)
            {
                ReportState pivotCache = (ReportState)pivotCaches.T(i);
                builder.Append(SpreadsheetHelpers.FormatWith("<Override PartName=\"/xl/pivotCache/{0}\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.pivotCacheDefinition+xml\"/>", new string[]
                {
                    pivotCache.GetPath()
                }));
                builder.Append("\r\n");
                builder.Append(SpreadsheetHelpers.FormatWith("<Override PartName=\"/xl/pivotCache/{0}\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.pivotCacheRecords+xml\"/>", new string[]
                {
                    pivotCache.GetNotes()
                }));
                builder.Append("\r\n");
            }
        }

        /// <summary>
        /// Adds one entry to both lists for every Default element, which keeps the two lists the
        /// same length. Duplicate extensions are kept and are repeated later in the output.
        /// </summary>
        protected internal override void OnStartElement(string text, string name, string qualifiedName, bool isEmpty)
        {
            if (name.Equals("Default"))
            {
                this.extensions.Add(this.GetOptionValue("Extension"));
                this.contentTypes.Add(this.GetOptionValue("ContentType"));
            }
        }

        /// <summary>
        /// End tags need no handling, because all the collected data comes from start elements.
        /// </summary>
        protected internal override void OnEndElement(string text, string name, string qualifiedName, bool isEmpty)
        {
        }

        /// <summary>
        /// Extensions of the collected Default elements, parallel to contentTypes.
        /// </summary>
        private ObjectList extensions;

        private ObjectList contentTypes;

        internal static byte[] ScratchBytes;
    }
}
