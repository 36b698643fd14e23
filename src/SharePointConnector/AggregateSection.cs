namespace SharePointConnector
{
    /// <summary>
    /// The XML text of one repeated section being gathered, written back as elements: v(name)
    /// starts one, w(name, value) adds an attribute to the element just started, f(text) adds text
    /// and r() ends the innermost open element. p() ends all that are still open; T() forgets the text.
    /// With compact set, an element with nothing in it is written as "&lt;name/&gt;".
    /// </summary>
    internal class AggregateSection
    {
        private readonly string path;
        private readonly bool compact;
        private readonly TextBuffer text = new TextBuffer();
        private readonly System.Collections.Generic.List<string> open = new System.Collections.Generic.List<string>();
        private bool tagOpen;

        public AggregateSection(string path, bool compact)
        {
            this.path = path;
            this.compact = compact;
        }

        /// <summary>The path of the section.</summary>
        public string D() { return path; }

        public override string ToString() { return text.ToString(); }

        public void v(string name)
        {
            CloseTag();
            text.Append("<").Append(name);
            open.Add(name);
            tagOpen = true;
        }

        public void w(string name, string value)
        {
            if (tagOpen) text.Append(" ").Append(name).Append("=\"").Append(value).Append("\"");
        }

        public void f(string value)
        {
            if (AttributeMatcher.IsNullOrEmpty(value)) return;
            CloseTag();
            text.Append(value);
        }

        public void r()
        {
            if (open.Count == 0) return;
            string name = open[open.Count - 1];
            open.RemoveAt(open.Count - 1);
            if (tagOpen && compact)
            {
                text.Append("/>");
                tagOpen = false;
                return;
            }
            CloseTag();
            text.Append("</").Append(name).Append(">");
        }

        public void p()
        {
            while (open.Count > 0) r();
        }

        public void T()
        {
            text.SetLength(0);
            open.Clear();
            tagOpen = false;
        }

        private void CloseTag()
        {
            if (!tagOpen) return;
            text.Append(">");
            tagOpen = false;
        }
    }
}
