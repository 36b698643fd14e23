/*
 * Appends rows to an existing worksheet inside a package archive by streaming the sheet's XML into
 * a temp file. BeginSheet records the sheet name, the column mapping and the row count to add, and
 * creates the workbook and relationship readers and the entry extractor the first time.
 * BeginWriting copies the sheet XML up to the end of its sheetData element and rewrites the
 * dimension ref on the way. Each WriteRow appends one row element, and Finish writes the closing
 * part and the rest of the entry and registers the temp file as the sheet part. The calls must
 * come in that order, because each one uses state the previous one set; Dispose closes whatever
 * was opened.
 */
using System;
using System.Security;

namespace SharePointConnector
{
    internal class FastSheetWriter
    {

        private PackageSession package;
        private WorkbookSheetReader workbookReader;
        private RelationshipsReader2 relationships;
        private BufferedEntryExtractor extractor;
        private object syncRoot = new object();

        private string sheetName = "";
        private int maxColumn;
        /// <summary>
        /// Result of scanning one chunk. IsComplete means the end of sheetData, or a self-closing
        /// sheetData, was found. Name is a dimension ref value, if one was found. Offset is the
        /// byte position up to which the chunk can be copied unchanged. NeedsSheetData starts true
        /// and is cleared once an opening tag has been written for a self-closing sheetData.
        /// </summary>
        public sealed class ScanResult
        {
            public bool IsComplete;
            public bool IsSheetDataEmpty;
            public bool NeedsSheetData;
            public int Offset;
            public string Name = "";
            public ScanResult()
            {
                this.IsComplete = false;
                this.IsSheetDataEmpty = false;
                this.NeedsSheetData = true;
                this.Offset = 0;
            }
        }
        /// <summary>
        /// Bytes of the last header chunk from the end of sheetData onward. They are kept between
        /// BeginWriting and Finish so they can be written after the new rows.
        /// </summary>
        private sealed class SheetDataSpan
        {
            public byte[] Data;
            public int Offset;
            public int Length;
        }

        public FastSheetWriter()
        {
            this.package = new PackageSession(this.syncRoot);
        }
        public FastSheetWriter(string path)
        {
            this.package = new PackageSession(this.syncRoot);
            this.package.OpenArchive(path);
        }
        public void BeginSheet(string name, ItemList<string> columns, int startRow)
        {
            // A missing sheet name throws ParseException before any state changes.
            if (AttributeMatcher.IsNullOrEmpty(name))
            {
                throw new ParseException("ExcelFastWriter", "The sheetName must be specified when using the ExcelFastWriter");
            }
            this.SetSheetName(name);
            this.TrackColumns(columns);
            this.SetStartRow(startRow);
            // Each of these three parts is created only by the first BeginSheet, and later sheets
            // on the same instance reuse them.
            if (this.workbookReader == null)
            {
                this.workbookReader = this.package.CreateSharedStrings();
                this.workbookReader.Complete();
            }
            if (this.relationships == null)
            {
                this.relationships = this.package.CreateWorkbookRelations();
                this.relationships.Complete();
            }
            if (this.extractor == null)
            {
                this.extractor = new BufferedEntryExtractor(this.package.GetArchive());
            }
        }
        private string tempFilePath;
        private string encodingName = "utf-8";
        /// <summary>
        /// Needs BeginSheet first, because it uses extractor and sheetName. The temp file receives
        /// the whole rewritten sheet, and RegisterSheetPart later hands its path to the archive.
        /// </summary>
        public void BeginWriting()
        {
            LocalFile tempFile = LocalFile.CreateTempFile("evdefen", ".xml");
            this.tempFilePath = tempFile.GetFullPath();
            this.writer = new FileStreamWriter(tempFile);
            this.extractor.Open(this.GetSheetPartPath(this.sheetName));
            this.CopyHeader(this.writer);
        }
        public void WriteRow(ItemList<string> values, ItemList<string> formats)
        {
            this.WriteRowData(values, formats, this.writer);
        }
        public void Finish()
        {
            this.FlushRemainder(this.writer);
            this.RegisterSheetPart();
        }
        public void Dispose()
        {
            if (this.package != null)
            {
                this.package.CloseArchive();
            }
            if (this.workbookReader != null)
            {
                this.workbookReader.Close();
            }
            if (this.relationships != null)
            {
                this.relationships.Close();
            }
            if (this.writer != null)
            {
                this.writer.jkk();
            }
            if (AttributeMatcher.Z(this.tempFilePath))
            {
                AttributeMatcher.gp(this.tempFilePath);
            }
        }
        private FileStreamWriter writer;
        protected void WriteRowData(ItemList<string> values, ItemList<string> formats, ByteSource2 output)
        {
            if (output != null)
            {
                // A self-closing sheetData has no opening tag to append inside. The first row
                // written therefore opens one and clears NeedsSheetData, so the tag is written
                // only once.
                if (this.GetScanState().IsSheetDataEmpty && this.GetScanState().NeedsSheetData)
                {
                    output.jEI(AttributeMatcher.DW("<sheetData>", this.encodingName));
                    this.GetScanState().NeedsSheetData = false;
                }
                output.jEI(AttributeMatcher.DW(this.BuildRowXml(values, formats), this.encodingName));
            }
        }
        /// <summary>
        /// Handles one chunk of sheet bytes from CopyHeader. Bytes before any match are copied to
        /// output, a found dimension ref is replaced by the expanded one, and scanning continues
        /// after it in the same chunk. When the end of sheetData is reached, the rest of the chunk
        /// is kept as remainder. Otherwise the unconsumed tail is moved to the start of buffer for
        /// the next read.
        /// </summary>
        protected FastSheetWriter.ScanResult ProcessChunk(byte[] buffer, int start, int count, ByteSource2 output)
        {
            int length = count;
            int next = 0;
            // With a two-byte encoding, an odd byte count would split a character, so the last
            // byte is left out of decoding. Offset then stops before that byte, and CopyHeader
            // carries it into the next read.
            if (!AttributeMatcher.EqualsIgnoreCase(this.encodingName, "utf-8") && (count & 1) != 0)
            {
                length = count - 1;
            }
            char[] chars = AttributeMatcher.gN(buffer, start, length, this.encodingName).ToCharArray();
            FastSheetWriter.ScanResult result = this.ScanChars(chars, length);
            output.e(buffer, start, result.Offset);
            if (!AttributeMatcher.IsNullOrEmpty(result.Name))
            {
                // The old ref is measured in bytes so it can be skipped. For ref "A1:C10" in utf-8
                // that is 6 bytes, and the expanded ref is written in its place.
                int nameLength = AttributeMatcher.DW(result.Name, this.encodingName).Length;
                this.dimensionRef = result.Name;
                next = result.Offset + nameLength;
                string dimension = this.ExpandDimension(result.Name, this.minColumn, this.maxColumn, this.startRow);
                output.jEI(AttributeMatcher.DW(dimension, this.encodingName));
                // ScanContinuation shifts its Offset by next, so result.Offset stays relative to
                // the start of the chunk.
                result = this.ScanContinuation(buffer, result.Offset + nameLength, count - result.Offset - nameLength, next, output);
            }
            if (result.IsComplete)
            {
                this.remainder = new FastSheetWriter.SheetDataSpan();
                this.remainder.Data = buffer;
                int skip = 0;
                // For a self-closing sheetData, the tag itself, up to its first '>', is cut from
                // the remainder, because FlushRemainder writes an explicit opening and closing
                // pair instead. For a closing tag the remainder starts at that tag, so the new
                // rows land before it.
                if (result.IsSheetDataEmpty)
                {
                    string tail = AttributeMatcher.gN(buffer, result.Offset, count - result.Offset, this.encodingName);
                    skip = AttributeMatcher.DW(tail.Substring(0, tail.IndexOf('>') + 1), this.encodingName).Length;
                }
                this.remainder.Offset = result.Offset + skip;
                this.remainder.Length = count - result.Offset - skip;
                this.SetScanState(result);
            }
            else
            {
                // A partial tag at the end of the chunk is moved to the front of buffer, and
                // CopyHeader's pending count keeps those bytes.
                this.ShiftBuffer(buffer, result.Offset, count);
            }
            return result;
        }
        private void SetSheetName(string name)
        {
            this.sheetName = name;
        }
        /// <summary>
        /// Same decoding and scan as ProcessChunk, applied to the bytes after a replaced ref, with
        /// no further ref handling.
        /// </summary>
        private FastSheetWriter.ScanResult ScanContinuation(byte[] buffer, int start, int count, int offset, ByteSource2 output)
        {
            int length = count;
            if (!AttributeMatcher.EqualsIgnoreCase(this.encodingName, "utf-8") && (count & 1) != 0)
            {
                length = count - 1;
            }
            char[] chars = AttributeMatcher.gN(buffer, start, length, this.encodingName).ToCharArray();
            FastSheetWriter.ScanResult result = this.ScanChars(chars, length);
            output.e(buffer, start, result.Offset);
            result.Offset = result.Offset + offset;
            return result;
        }
        /// <summary>
        /// Writes what follows the new rows. For a self-closing sheetData this is an opening tag,
        /// if no row wrote one, and then the closing tag. After that come the saved remainder and
        /// every byte the extractor has left, read 4096 at a time. Finally jkk is called on the
        /// output.
        /// </summary>
        private void FlushRemainder(ByteSource2 output)
        {
            if (this.GetScanState().IsSheetDataEmpty)
            {
                if (this.GetScanState().NeedsSheetData)
                {
                    output.jEI(AttributeMatcher.DW("<sheetData>", this.encodingName));
                    this.GetScanState().NeedsSheetData = false;
                }
                output.jEI(AttributeMatcher.DW("</sheetData>", this.encodingName));
            }
            output.e(this.remainder.Data, this.remainder.Offset, this.remainder.Length);
            if (this.extractor != null)
            {
                byte[] buffer = new byte[4096];
                int read;
                while ((read = this.extractor.ReadBytes(buffer, 0, 4096)) > 0)
                {
                    output.e(buffer, 0, read);
                }
            }
            if (output != null)
            {
                output.jkk();
            }
        }
        /// <summary>
        /// Reads the sheet entry in 4096-byte chunks and passes each one to ProcessChunk until it
        /// reports the end of sheetData. pending is the number of unconsumed bytes that were moved
        /// to the front, so the next read fills in only after them. For example, 4096 bytes read
        /// with Offset 4090 leave 6 pending, and the next read asks for 4090 bytes at index 6.
        /// </summary>
        private void CopyHeader(ByteSource2 output)
        {
            byte[] buffer = new byte[4096];
            int read;
            int pending = 0;
            while ((read = this.extractor.ReadBytes(buffer, pending, 4096 - pending)) > 0)
            {
                read += pending;
                FastSheetWriter.ScanResult result = this.ProcessChunk(buffer, 0, read, output);
                pending = read - result.Offset;
                if (result.IsComplete)
                {
                    break;
                }
            }
        }
        /// <summary>
        /// After the archive calls above, CountEntries() - 1 is the index used with the sheet part
        /// path and the temp file path, and Append is called last.
        /// </summary>
        private void RegisterSheetPart()
        {
            string partPath = this.GetSheetPartPath(this.sheetName);
            this.extractor.Archive.J(partPath);
            this.extractor.Archive.f();
            int index = this.extractor.Archive.CountEntries() - 1;
            this.extractor.Archive.C(index, partPath);
            this.extractor.Archive.n(index, this.tempFilePath);
            this.extractor.Archive.Append();
        }
        private string GetSheetPartPath(string name)
        {
            // Returns "" when the name is empty or BeginSheet has not created the readers.
            // Otherwise the sheet name is resolved to its target, and that target is resolved
            // through the workbook relationships.
            string path = "";
            if (!AttributeMatcher.IsNullOrEmpty(name) && this.relationships != null && this.workbookReader != null)
            {
                path = this.relationships.ResolveTarget(this.workbookReader.ResolveSheetTarget(name, true));
            }
            return path;
        }
        /// <summary>
        /// Moves slice[start..end) to the front and fills the rest of the same array with zeros.
        /// For example, start 4090 and end 4096 put those 6 bytes at 0..5, with zeros after them.
        /// </summary>
        private byte[] ShiftBuffer(byte[] slice, int start, int end)
        {
            for (int i = 0; i < slice.Length; i++)
            {
                if (start < slice.Length && start < end)
                {
                    slice[i] = slice[start++];
                }
                else
                {
                    slice[i] = 0;
                }
            }
            return slice;
        }
        /// <summary>
        /// A small state machine over the decoded chars. State 1 follows "&lt;" toward
        /// "&lt;/sheetData&gt;", and state 2 follows "&lt;s" toward "&lt;sheetData/&gt;". State 3
        /// follows "&lt;d" through "&lt;dimension ref=" and its opening quote, then collects the
        /// value up to the next quote. Spaces are tolerated in states 1 and 2, and any other
        /// mismatch returns to state 0. The scan stops at the first completed end tag or ref value.
        /// </summary>
        private FastSheetWriter.ScanResult ScanChars(char[] chars, int byteCount)
        {
            FastSheetWriter.ScanResult result = new FastSheetWriter.ScanResult();
            int matched = 0;
            int pos = 0;
            int length = chars.Length;
            int state = 0;
            int tagStart = 0;
            while (pos < length && !result.IsComplete && AttributeMatcher.IsNullOrEmpty(result.Name))
            {
                switch (state)
                {
                    case 0:
                        if (chars[pos] == '<')
                        {
                            state = 1;
                            tagStart = pos;
                            matched++;
                        }
                        pos++;
                        break;
                    case 1:
                        if (matched == 1 && chars[pos] == 's')
                        {
                            state = 2;
                            matched++;
                        }
                        else if (matched == 1 && chars[pos] == 'd')
                        {
                            state = 3;
                            matched++;
                        }
                        else if (matched == 1 && chars[pos] == '/' || (matched == 2 && chars[pos] == 's') || (matched == 3 && chars[pos] == 'h') || (matched == 4 && chars[pos] == 'e') || (matched == 5 && chars[pos] == 'e') || (matched == 6 && chars[pos] == 't') || (matched == 7 && chars[pos] == 'D') || (matched == 8 && chars[pos] == 'a') || (matched == 9 && chars[pos] == 't') || (matched == 10 && chars[pos] == 'a'))
                        {
                            matched++;
                        }
                        else if (matched == 11 && chars[pos] == '>')
                        {
                            result.IsComplete = true;
                            matched = 0;
                        }
                        else
                        {
                            if (chars[pos] != ' ')
                            {
                                state = 0;
                                matched = 0;
                            }
                        }
                        pos++;
                        break;
                    case 2:
                        if (matched == 2 && chars[pos] == 'h' || (matched == 3 && chars[pos] == 'e') || (matched == 4 && chars[pos] == 'e') || (matched == 5 && chars[pos] == 't') || (matched == 6 && chars[pos] == 'D') || (matched == 7 && chars[pos] == 'a') || (matched == 8 && chars[pos] == 't') || (matched == 9 && chars[pos] == 'a') || (matched == 10 && chars[pos] == '/'))
                        {
                            matched++;
                        }
                        else if (matched == 11 && chars[pos] == '>')
                        {
                            result.IsComplete = true;
                            result.IsSheetDataEmpty = true;
                            matched = 0;
                        }
                        else
                        {
                            if (chars[pos] != ' ')
                            {
                                state = 0;
                                matched = 0;
                            }
                        }
                        pos++;
                        break;
                    case 3:
                        if (matched == 2 && chars[pos] == 'i' || (matched == 3 && chars[pos] == 'm') || (matched == 4 && chars[pos] == 'e') || (matched == 5 && chars[pos] == 'n') || (matched == 6 && chars[pos] == 's') || (matched == 7 && chars[pos] == 'i') || (matched == 8 && chars[pos] == 'o') || (matched == 9 && chars[pos] == 'n') || (matched == 10 && chars[pos] == ' ') || (matched == 11 && chars[pos] == 'r') || (matched == 12 && chars[pos] == 'e') || (matched == 13 && chars[pos] == 'f') || (matched == 14 && chars[pos] == '=') || (matched == 15 && chars[pos] == '"'))
                        {
                            matched++;
                        }
                        else if (matched >= 16)
                        {
                            if (chars[pos] == '"')
                            {
                                // The text from '<' through the opening quote is 16 characters, so
                                // the value starts 16 after tagStart and spans matched - 16
                                // characters. For ref="A1:C10", matched is 22 at the closing quote
                                // and Name becomes "A1:C10".
                                tagStart += 16;
                                result.Name = new string(chars, tagStart, matched - 16);
                                matched = 0;
                            }
                            else
                            {
                                matched++;
                            }
                        }
                        else
                        {
                            state = 0;
                            matched = 0;
                        }
                        pos++;
                        break;
                }
            }
            // In state 0 nothing is pending, so the whole chunk may be copied. Otherwise Offset is
            // the byte position of tagStart, which is the '<' of a found or partial tag or the
            // start of a ref value, and the bytes from there on are held back.
            if (state == 0)
            {
                result.Offset = byteCount;
            }
            else
            {
                result.Offset = byteCount - FastSheetWriter.GetByteLength(chars, tagStart, length, this.encodingName);
            }
            return result;
        }
        /// <summary>
        /// Emits one cell for every column index from 0 to maxColumn, so unmapped columns still
        /// give an empty inline-string cell and positions line up. The row element carries no r
        /// attribute. For a mapped column, the format and the value come from the same list
        /// position. A format that ParseInt can't read falls back to -99, which becomes inlineStr.
        /// </summary>
        protected string BuildRowXml(ItemList<string> values, ItemList<string> formats)
        {
            TextBuffer builder = new TextBuffer();
            builder.Append("<row>");
            for (int column = 0; column <= this.maxColumn; column++)
            {
                string cellType = "inlineStr";
                string value = "";
                if (column >= this.minColumn && this.columnMap.ContainsKey(column))
                {
                    cellType = FastSheetWriter.GetCellType(AttributeMatcher.ParseInt(formats.T(this.columnMap.D(column)), -99));
                    value = AttributeMatcher.Dh(values.T(this.columnMap.D(column)));
                }
                builder.Append("<c t = \"").Append(cellType).Append("\">");
                if (AttributeMatcher.EqualsIgnoreCase(cellType, "inlineStr"))
                {
                    // A value counts as empty when it is null, "" or a single '\0'; empty values
                    // get empty is or v elements. All other values pass through
                    // SecurityElement.Escape, so characters such as & and < stay legal XML.
                    if (FastSheetWriter.IsEmptyValue(value))
                    {
                        builder.Append("<is></is></c>");
                    }
                    else
                    {
                        builder.Append("<is><t>").Append(SecurityElement.Escape(value)).Append("</t></is></c>");
                    }
                }
                else if (FastSheetWriter.IsEmptyValue(value))
                {
                    builder.Append("<v></v></c>");
                }
                else
                {
                    builder.Append("<v>").Append(SecurityElement.Escape(value)).Append("</v></c>");
                }
            }
            builder.Append("</row>");
            return builder.ToString();
        }
        /// <summary>
        /// Of the codes SheetUtils.ClassifyFormatDetail returns, 8 maps to "n", 5, 6 and 17 map to
        /// "d", and 16 and -99 fall through to "inlineStr". Code 3 gives "b".
        /// </summary>
        private static string GetCellType(int format)
        {
            string result;
            switch (format)
            {
                case 2:
                case 7:
                case 8:
                case 10:
                case 11:
                case 12:
                case 15:
                case 21:
                    result = "n";
                    break;
                case 3:
                    result = "b";
                    break;
                case 5:
                case 6:
                case 17:
                    result = "d";
                    break;
                default:
                    result = "inlineStr";
                    break;
            }
            return result;
        }
        private static int GetByteLength(char[] chars, int start, int end, string encoding)
        {
            return AttributeMatcher.DW(new string(chars, start, end - start), encoding).Length;
        }
        private static bool IsEmptyValue(string value)
        {
            return value == null || value.Length == 0 || (value.Length == 1 && value[0] == '\0');
        }
        private FastSheetWriter.SheetDataSpan remainder;
        private void SetScanState(FastSheetWriter.ScanResult state)
        {
            this.scanState = state;
        }
        private FastSheetWriter.ScanResult GetScanState()
        {
            return this.scanState;
        }
        private int startRow;
        /// <summary>
        /// Maps each non-empty column name to its position in columns, so BuildRowXml can read the
        /// value and the format at that position. minColumn and maxColumn span every mapped column.
        /// maxColumn starts at 0, so BuildRowXml always begins at index 0.
        /// </summary>
        protected void TrackColumns(ItemList<string> columns)
        {
            for (int i = 0; i < columns.D(); i++)
            {
                if (!AttributeMatcher.IsNullOrEmpty(columns.T(i)))
                {
                    int column = ExcelHelper.ColumnNameToIndex(columns.T(i));
                    this.maxColumn = Math.Max(this.maxColumn, column);
                    this.minColumn = Math.Min(this.minColumn, column);
                    this.columnMap.MI(column, i);
                }
            }
        }
        /// <summary>
        /// ParseDimension gives [first column, last column, first row, last row], with letters
        /// counted from 1. The columns are lowered by one before they are compared with the indexes
        /// from ColumnNameToIndex, and addedRows is added to the last row. Example: "A1:C10" with 5
        /// added rows gives [min(0, firstColumn), max(2, lastColumn), 1, 15].
        /// </summary>
        private string ExpandDimension(string dimension, int firstColumn, int lastColumn, int addedRows)
        {
            int[] bounds = SheetUtils.ParseDimension(dimension);
            bounds[0] = Math.Min(bounds[0] - 1, firstColumn);
            bounds[1] = Math.Max(bounds[1] - 1, lastColumn);
            bounds[3] = bounds[3] + addedRows;
            return this.FormatDimension(bounds);
        }
        private string FormatDimension(int[] bounds)
        {
            TextBuffer builder = new TextBuffer();
            // Returns "" unless it gets exactly four bounds, in the order ExpandDimension produces
            // them.
            if (bounds != null && bounds.Length == 4)
            {
                builder.Append(ExcelHelper.IndexToColumnName(bounds[0])).Append(AttributeMatcher.Df(bounds[2])).Append(":").Append(ExcelHelper.IndexToColumnName(bounds[1])).Append(AttributeMatcher.Df(bounds[3]));
            }
            return builder.ToString();
        }
        protected void SetStartRow(int row)
        {
            this.startRow = row;
        }
        /// <summary>
        /// Last row of the dimension ref found while copying, taken before expansion. It is 0 until
        /// BeginWriting has found one.
        /// </summary>
        public int GetRowCount()
        {
            int result = 0;
            if (!AttributeMatcher.IsNullOrEmpty(this.dimensionRef))
            {
                int[] bounds = SheetUtils.ParseDimension(this.dimensionRef);
                result = bounds[3];
            }
            return result;
        }
        /// <summary>
        /// Starts at int.MaxValue so that the first mapped column sets it.
        /// </summary>
        private int minColumn = 2147483647;
        private ValueMap<int, int> columnMap = new ValueMap<int, int>();
        private string dimensionRef;
        private FastSheetWriter.ScanResult scanState;
    }
}
