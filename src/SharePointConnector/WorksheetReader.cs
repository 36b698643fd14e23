/*
 * Feeds XML parse events into a shared string table and exposes that table's operations. Through
 * it a caller can add text to get an index, read an entry back as an RtfDocument, serialise the
 * table as XML, clear it and set a default font id.
 */
namespace SharePointConnector
{
    internal class WorksheetReader : XmlTreeHandler
    {
        private SharedStringTable sharedStrings;

        public WorksheetReader()
        {
            this.sharedStrings = new SharedStringTable();
        }

        public RtfDocument GetCell(int a)
        {
            return this.sharedStrings.GetEntry(a);
        }

        public int GetIndex(string a)
        {
            return this.sharedStrings.AddEntry(a);
        }

        public string GetText()
        {
            return this.sharedStrings.ToXml();
        }

        public void Reset()
        {
            this.sharedStrings.Clear();
        }

        public void Select(int a)
        {
            this.sharedStrings.SetDefaultFontId(a);
        }

        protected internal override void OnStartElement(string a, string b, string c, bool d)
        {
            // The attribute source is refreshed from GetWriter on every event, before forwarding,
            // so the table reads the attributes of the element being processed.
            this.sharedStrings.SetAttributeSource(this.GetWriter());
            this.sharedStrings.OnStartElement(b);
        }

        protected internal override void OnEndElement(string a, string b, string c, bool d)
        {
            this.sharedStrings.SetAttributeSource(this.GetWriter());
            // End events also pass along the text gathered by GetCurrentRawText.
            this.sharedStrings.OnEndElement(b, this.GetCurrentRawText());
        }
    }
}
