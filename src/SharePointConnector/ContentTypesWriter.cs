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

        public string BuildContentTypes(MessageList sheets, MessageList pivotCaches)
        {
            TextBuffer builder = new TextBuffer(2048);
            builder.jFF("<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">").jFF("\r\n");
            builder.jFF("  <Default Extension=\"bin\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.printerSettings\" />").jFF("\r\n");
            builder.jFF("  <Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\" />").jFF("\r\n");
            builder.jFF("  <Default Extension=\"xml\" ContentType=\"application/xml\" />").jFF("\r\n");
            builder.jFF("  <Override PartName=\"/xl/theme/theme1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.theme+xml\" />").jFF("\r\n");
            builder.jFF("  <Override PartName=\"/xl/styles.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.styles+xml\" />").jFF("\r\n");
            builder.jFF("  <Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\" />").jFF("\r\n");
            builder.jFF("  <Override PartName=\"/docProps/app.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.extended-properties+xml\" />").jFF("\r\n");
            this.AppendSheetParts(sheets, builder);
            this.AppendPivotCacheParts(pivotCaches, builder);
            builder.jFF("  <Override PartName=\"/xl/sharedStrings.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sharedStrings+xml\" />").jFF("\r\n");
            builder.jFF("  <Override PartName=\"/docProps/core.xml\" ContentType=\"application/vnd.openxmlformats-package.core-properties+xml\" />").jFF("\r\n");
            this.AppendDefaults(builder);
            builder.jFF("  <Default Extension=\"vml\" ContentType=\"application/vnd.openxmlformats-officedocument.vmlDrawing\" />").jFF("\r\n");
            builder.jFF("</Types>");
            return builder.ToString();
        }

        private void AppendSheetParts(MessageList sheets, TextBuffer builder)
        {
            for (int i = 0; i < sheets.o(); i++)
            {
                builder.jFF(SpreadsheetHelpers.FormatWith("<Override PartName=\"/xl/worksheets/sheet{0}.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/>", new string[]
                {
                    SpreadsheetHelpers.IntToText(i + 1)
                }));
                builder.jFF("\r\n");
                Worksheet worksheet = (Worksheet)sheets.T(i);
                if (worksheet.GetCommentCount() > 0)
                {
                    builder.jFF(SpreadsheetHelpers.FormatWith("<Override PartName=\"/xl/comments{0}.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.comments+xml\"/>", new string[]
                    {
                        SpreadsheetHelpers.IntToText(i + 1)
                    }));
                    builder.jFF("\r\n");
                }
                if (worksheet.HasDrawing())
                {
                    builder.jFF(SpreadsheetHelpers.FormatWith("<Override PartName=\"/xl/drawings/drawing{0}.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.drawing+xml\"/>", new string[]
                    {
                        SpreadsheetHelpers.IntToText(i + 1)
                    }));
                    builder.jFF("\r\n");
                    int num = worksheet.GetDrawingCount();
                    for (int j = 0; j < num; j++)
                    {
                        ChartPart chart = worksheet.GetDrawing(j);
                        builder.jFF(SpreadsheetHelpers.FormatWith("<Override PartName=\"/xl/charts/{0}\" ContentType=\"application/vnd.openxmlformats-officedocument.drawingml.chart+xml\"/>", new string[]
                        {
                            chart.GetLabel()
                        }));
                        builder.jFF("\r\n");
                    }
                }
                int num2 = worksheet.GetTableCount();
                if (num2 > 0)
                {
                    for (int k = 0; k < num2; k++)
                    {
                        int num3 = worksheet.GetTableRow(k);
                        if (num3 > 0)
                        {
                            builder.jFF(SpreadsheetHelpers.FormatWith("<Override PartName=\"/xl/tables/table{0}.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.table+xml\"/>", new string[]
                            {
                                SpreadsheetHelpers.IntToText(num3)
                            }));
                            builder.jFF("\r\n");
                        }
                    }
                }
                MessageList pivotTables = worksheet.GetPivotTables();
                for (int l = 0; l < pivotTables.o(); l++)
                {
                    StyleSlotPair pivotTable = (StyleSlotPair)pivotTables.T(l);
                    builder.jFF(SpreadsheetHelpers.FormatWith("<Override PartName=\"/xl/pivotTables/{0}\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.pivotTable+xml\"/>", new string[]
                    {
                        pivotTable.GetPrimaryName()
                    }));
                    builder.jFF("\r\n");
                }
            }
        }

        private void AppendDefaults(TextBuffer builder)
        {
            for (int i = 0; i < this.extensions.o(); i++)
            {
                string str = (string)this.extensions.T(i);
                if (!str.Equals("bin") && !str.Equals("vml") && !str.Equals("rels") && !str.Equals("xml"))
                {
                    builder.jFF("  <Default Extension=\"").jFF(str).jFF("\" ContentType=\"");
                    builder.jFF((string)this.contentTypes.T(i)).jFF("\" />").jFF("\r\n");
                }
            }
        }

        private void AppendPivotCacheParts(MessageList pivotCaches, TextBuffer builder)
        {
            for (int i = 0; i < pivotCaches.o(); i++)
            {
                ReportState pivotCache = (ReportState)pivotCaches.T(i);
                builder.jFF(SpreadsheetHelpers.FormatWith("<Override PartName=\"/xl/pivotCache/{0}\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.pivotCacheDefinition+xml\"/>", new string[]
                {
                    pivotCache.GetPath()
                }));
                builder.jFF("\r\n");
                builder.jFF(SpreadsheetHelpers.FormatWith("<Override PartName=\"/xl/pivotCache/{0}\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.pivotCacheRecords+xml\"/>", new string[]
                {
                    pivotCache.GetNotes()
                }));
                builder.jFF("\r\n");
            }
        }

        protected internal override void OnStartElement(string text, string name, string qualifiedName, bool isEmpty)
        {
            if (name.Equals("Default"))
            {
                this.extensions.Add(this.GetOptionValue("Extension"));
                this.contentTypes.Add(this.GetOptionValue("ContentType"));
            }
        }

        protected internal override void OnEndElement(string text, string name, string qualifiedName, bool isEmpty)
        {
        }

        private ObjectList extensions;

        private ObjectList contentTypes;

        internal static byte[] ScratchBytes;
    }
}
