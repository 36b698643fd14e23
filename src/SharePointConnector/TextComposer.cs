/*
 * Assembles a text from a header, an appended body and a footer. It also keeps a table of
 * name-value pairs copied from a parser's attributes for later lookup, and stores an enabled flag
 * for callers to read.
 */
namespace SharePointConnector
{
    internal sealed class TextComposer
    {
        private bool enabled;
        private string name = "";
        private LookupTable<string, string> pairs = new LookupTable<string, string>();
        private TextBuffer body = new TextBuffer();
        private string header = "";
        private string footer = "";
        private string reserved = "";

        public TextComposer(string a)
        {
            this.name = a;
        }

        public bool GetEnabled()
        {
            return this.enabled;
        }

        public void SetEnabled(bool a)
        {
            this.enabled = a;
        }

        public void LoadPairs(IncrementalXmlParser a)
        {
            // Walks the parser's attribute indices and stores each name from GetAttributeName
            // against the result of e at the same index.
            for (int i = 0; i < a.v(); i++)
            {
                this.pairs.Set(a.GetAttributeName(i), a.e(i));
            }
        }

        public void Append(string a)
        {
            this.body.Append(a);
        }

        public void SetHeader(string a)
        {
            this.header = a;
        }

        public void SetFooter(string a)
        {
            this.footer = a;
        }

        public string GetBody()
        {
            return this.body.ToString();
        }

        public string Compose()
        {
            // Header and footer default to empty strings, so Compose returns the body alone until
            // they are set.
            return this.header + this.GetBody() + this.footer;
        }

        public string Lookup(string a)
        {
            // A missing key yields an empty string instead of an error.
            if (this.pairs.ContainsKey(a))
            {
                return this.pairs.Get(a);
            }
            return "";
        }
    }
}
