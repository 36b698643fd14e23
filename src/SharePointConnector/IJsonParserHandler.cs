namespace SharePointConnector
{
    /// <summary>
    /// The events of the streaming JSON tokenizer (JsonParser made with a handler).
    /// </summary>
    internal interface IJsonParserHandler
    {
        /// <summary>A value's text.</summary>
        void kg(string text);
        /// <summary>The end of an entry (a member name, "}", "]", or "" after a value in an array).</summary>
        void kR(string name);
        /// <summary>A namespace or attribute by position (not raised for JSON).</summary>
        void WA(int index, string qname);
        /// <summary>A comment.</summary>
        void El(string text);
        /// <summary>A declaration.</summary>
        void Ej(string text);
        /// <summary>The start of the document.</summary>
        void FI();
        /// <summary>The end of the document.</summary>
        void Fu();
        /// <summary>The start of an entry (a member name, "{", "[").</summary>
        void kz(string name);
    }
}
