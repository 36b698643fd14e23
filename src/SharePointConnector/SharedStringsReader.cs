/*
 * Loads the shared strings part into a SharedStringTable by forwarding every element start and end
 * to it. Entries are then served by index, either as plain text or as the rich text built by
 * BuildRtf.
 */
namespace SharePointConnector{
    internal class SharedStringsReader : QueryBase
    {
        private SharedStringTable table;
        public SharedStringsReader(LineReaderBase reader, object options) : base(reader, options)
        {
            base.session.Open("xl/sharedStrings.xml");
            this.table = new SharedStringTable();
        }
        public string GetPlainString(int index)
        {
            return this.table.GetEntry(index).text;
        }
        public string GetFormattedString(int index)
        {
            return this.table.GetEntry(index).BuildRtf();
        }
        public void SetDefaultFontId(int fontId)
        {
            this.table.SetDefaultFontId(fontId);
        }
        public override void SetFlag(string name, bool selfClosing)
        {
            // The attribute source is set before each callback so the table reads the current
            // element's attributes. Capturing starts at every element start, and the end hands
            // over the buffered text and clears it so nothing carries into the next element.
            this.table.SetAttributeSource(this.settings);
            this.table.OnStartElement(name);
            this.capturing = true;
        }
        public override void ClearFlag(string name, bool selfClosing)
        {
            this.table.SetAttributeSource(this.settings);
            this.table.OnEndElement(name, this.buffer.ToString());
            this.capturing = false;
            this.buffer.SetLength(0);
        }
    }
}
