namespace SharePointConnector
{
    /// <summary>
    /// Splits a text at a separator and hands out the pieces in order: a() tells whether one is
    /// left, v() gives it.
    /// </summary>
    internal class LineReader
    {
        private readonly string[] parts;
        private int next;

        public LineReader(string text, string separator)
        {
            parts = AttributeMatcher.IsNullOrEmpty(text) ? new string[0] : text.Split(new string[] { separator }, System.StringSplitOptions.None);
        }

        public bool a() { return next < parts.Length; }

        public string v() { return parts[next++]; }
    }
}
