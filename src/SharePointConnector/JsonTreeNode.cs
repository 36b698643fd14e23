namespace SharePointConnector
{
    /// <summary>
    /// A node of the JSON document JsonXPathBuilder builds: a name (h), a value text (L) and a kind
    /// (b): a string (A), a raw number or boolean (N), a string that was decoded (DecodedString), an object (y)
    /// or an array (Array), with child nodes (GetChildren). L(indent, buffer, compact) writes the node's value as
    /// JSON: an array its children, a node with children (or of kind y) an object of them, a leaf its
    /// text. An object whose own text names no child of it also gets that name as an empty object.
    /// </summary>
    internal class JsonTreeNode
    {
        public static int A { get { return 0; } }
        public static int N { get { return 1; } }
        public static int DecodedString { get { return 2; } }
        public static int y { get { return 3; } }
        public static int Array { get { return 4; } }

        private string name;
        private string value;
        private int kind;
        private MessageList children;

        public JsonTreeNode(string name, string value) : this(name, value, JsonTreeNode.A)
        {
        }

        public JsonTreeNode(string name, string value, int kind)
        {
            this.name = name;
            this.value = value;
            this.kind = kind;
            this.children = new MessageList();
        }

        public JsonTreeNode(string name, int kind, MessageList children)
        {
            this.name = name;
            this.value = "";
            this.kind = kind;
            this.children = children;
        }

        public string h() { return name; }
        public void T(string name) { this.name = name; }
        public string L() { return value; }
        public void p(string value) { this.value = value; }
        public int b() { return kind; }
        public void a(int kind) { this.kind = kind; }
        public MessageList GetChildren() { return children; }
        public JsonTreeNode D(int index) { return (JsonTreeNode)children.o(index); }
        public void i(JsonTreeNode child) { children.Add(child); }
        public void e() { children = new MessageList(); }

        public void L(string indent, TextBuffer buffer, bool compact)
        {
            string inner = compact ? "" : indent + "  ";
            if (kind == JsonTreeNode.Array)
            {
                buffer.Append('[');
                for (int index = 0; index < children.o(); index++)
                {
                    Separate(buffer, index, inner, compact);
                    D(index).L(inner, buffer, compact);
                }
                Close(buffer, ']', indent, compact, children.o() > 0);
                return;
            }
            if (children.o() > 0 || kind == JsonTreeNode.y)
            {
                buffer.Append('{');
                int written = 0;
                bool named = AttributeMatcher.IsNullOrEmpty(value);
                for (int index = 0; index < children.o(); index++)
                {
                    JsonTreeNode child = D(index);
                    named = named || child.h() == value;
                    Separate(buffer, written++, inner, compact);
                    buffer.Append(Quote(child.h())).Append(compact ? ":" : ": ");
                    child.L(inner, buffer, compact);
                }
                if (!named)
                {
                    Separate(buffer, written++, inner, compact);
                    buffer.Append(Quote(value)).Append(compact ? ":{}" : ": {}");
                }
                Close(buffer, '}', indent, compact, written > 0);
                return;
            }
            if (kind == JsonTreeNode.N)
            {
                buffer.Append(AttributeMatcher.IsNullOrEmpty(value) ? "null" : value);
                return;
            }
            buffer.Append(value == null ? "null" : Quote(value));
        }

        private static void Separate(TextBuffer buffer, int index, string inner, bool compact)
        {
            if (index > 0) buffer.Append(',');
            if (!compact) buffer.Append('\n').Append(inner);
        }

        private static void Close(TextBuffer buffer, char bracket, string indent, bool compact, bool any)
        {
            if (!compact && any) buffer.Append('\n').Append(indent);
            buffer.Append(bracket);
        }

        private static string Quote(string text)
        {
            System.Text.StringBuilder quoted = new System.Text.StringBuilder("\"");
            foreach (char c in text ?? "")
            {
                if (c == '"' || c == '\\') quoted.Append('\\').Append(c);
                else if (c == '\n') quoted.Append("\\n");
                else if (c == '\r') quoted.Append("\\r");
                else if (c == '\t') quoted.Append("\\t");
                else if (c < ' ') quoted.Append("\\u").Append(((int)c).ToString("x4"));
                else quoted.Append(c);
            }
            return quoted.Append('"').ToString();
        }
    }
}
