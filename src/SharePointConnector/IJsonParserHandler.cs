namespace SharePointConnector
{
    /// <summary>
    /// The events of the streaming JSON tokenizer (JsonParser made with a handler).
    /// </summary>
    internal interface IJsonParserHandler
    {
        /// <summary>A value's text.</summary>
        void OnValue(string text);
        /// <summary>The end of an entry (a member name, "}", "]", or "" after a value in an array).</summary>
        void OnEnd(string name);
        /// <summary>A namespace or attribute by position (not raised for JSON).</summary>
        void OnNamespace(int index, string qname);
        /// <summary>A comment.</summary>
        void OnComment(string text);
        /// <summary>A declaration.</summary>
        void OnDeclaration(string text);
        /// <summary>The start of the document.</summary>
        void OnDocumentStart();
        /// <summary>The end of the document.</summary>
        void OnDocumentEnd();
        /// <summary>The start of an entry (a member name, "{", "[").</summary>
        void OnStart(string name);
    }
}
