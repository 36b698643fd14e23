namespace SharePointConnector
{
    /// <summary>
    /// Reads a JSON reply as elements, the way ODataResponseParser's states expect it: the root is
    /// the element "json", an object member is an element of its name, an element of an array is
    /// an element named "" and objects and arrays themselves raise no element. Text is given in
    /// pieces (SetText) and read as far as it is complete (U); the events go to the handler.
    /// </summary>
    internal class JsonElementReader : IJsonParserHandler
    {
        private readonly IJsonParserHandler handler;

        private readonly JsonParser tokenizer;

        private string text = "";

        public JsonElementReader(IJsonParserHandler handler)
        {
            this.handler = handler;
            this.tokenizer = new JsonParser(this);
        }

        public void SetText(string text)
        {
            this.text = text ?? "";
        }

        public void U()
        {
            char[] chars = text.ToCharArray();
            text = "";
            tokenizer.p(chars, 0, chars.Length);
        }

        // The entry below the newest one on the tokenizer's name stack.
        private string Parent()
        {
            return tokenizer.CountNames() > 1 ? tokenizer.f(tokenizer.CountNames() - 2) : "";
        }

        void IJsonParserHandler.OnStart(string name)
        {
            if (name == "{")
            {
                if (Parent() == "[") handler.OnStart("");
            }
            else if (name != "[")
            {
                handler.OnStart(name);
            }
        }

        void IJsonParserHandler.OnValue(string value)
        {
            if (tokenizer.CountNames() > 0 && tokenizer.f(tokenizer.CountNames() - 1) == "[") handler.OnStart("");
            handler.OnValue(value);
        }

        void IJsonParserHandler.OnEnd(string name)
        {
            if (name == "}")
            {
                if (Parent() == "[") handler.OnEnd("");
            }
            else if (name != "]")
            {
                handler.OnEnd(name);
            }
        }

        void IJsonParserHandler.OnNamespace(int index, string qname) { handler.OnNamespace(index, qname); }

        void IJsonParserHandler.OnComment(string text) { handler.OnComment(text); }

        void IJsonParserHandler.OnDeclaration(string text) { handler.OnDeclaration(text); }

        void IJsonParserHandler.OnDocumentStart() { handler.OnDocumentStart(); }

        void IJsonParserHandler.OnDocumentEnd() { handler.OnDocumentEnd(); }
    }
}
