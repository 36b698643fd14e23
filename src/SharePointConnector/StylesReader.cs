/*
 * Reads the styles part to turn a cell style index into a number format code. Custom codes under
 * numFmts are keyed by numFmtId. Each xf under cellXfs records its numFmtId in document order,
 * lining up with the style index a cell's s attribute uses.
 */
using System;

namespace SharePointConnector
{
    internal class StylesReader : QueryBase
    {
        private PropertyDictionary numberFormats;
        private MessageList cellFormatIds;
        /// <summary>
        /// 0 outside both lists, 1 inside numFmts and 2 inside cellXfs. Closing either list returns
        /// to 0, so xf elements elsewhere, such as under cellStyleXfs, are ignored.
        /// </summary>
        private int section;
        public StylesReader(LineReaderBase reader, object options) : base(reader, options)
        {
            base.session.Open("xl/styles.xml");
            this.numberFormats = new PropertyDictionary();
            this.cellFormatIds = new MessageList();
        }
        public override void SetFlag(string name, bool selfClosing)
        {
            if (name.Equals("cellXfs"))
            {
                this.section = 2;
            }
            else if (name.Equals("numFmts"))
            {
                this.section = 1;
            }
            else if (this.section == 1 && name.Equals("numFmt"))
            {
                this.numberFormats.J(this.settings.GetAttribute("numFmtId"), this.settings.GetAttribute("formatCode"));
            }
            else if (this.section == 2 && name.Equals("xf"))
            {
                this.cellFormatIds.y(this.settings.GetAttribute("numFmtId"));
            }
        }
        public override void ClearFlag(string name, bool selfClosing)
        {
            if (name.Equals("cellXfs"))
            {
                this.section = 0;
            }
            else if (name.Equals("numFmts"))
            {
                this.section = 0;
            }
        }
        /// <summary>
        /// An xf without numFmtId gives null, and a custom code wins over a built-in one with the
        /// same id.
        /// </summary>
        public string GetFormatCodeAt(int index)
        {
            string formatId = (string)this.cellFormatIds.T(index);
            if (AttributeMatcher.IsNullOrEmpty(formatId))
            {
                return null;
            }
            if (this.numberFormats.ContainsKey(formatId))
            {
                return (string)this.numberFormats.Get(formatId);
            }
            return StyleSheetManager.FindBuiltInFormat(formatId);
        }
    }
}
