using System;
using System.Text;
using System.Xml;

namespace SharePointConnector
{
    /// <summary>
    /// JSON document reader: the text is given (SetText) and parsed (U), then a path such as
    /// "/json/error/message" or "/json/items/[2]/name" (children counted from 1) selects a node
    /// (w); p() is the node's JSON text as written (strings keep their quotes), o() its name,
    /// T() its number of children; a() and y() tell whether a path exists.
    /// Made with a handler it is a streaming tokenizer instead: text fed through p (or SetText and U)
    /// raises OnStart/OnValue/OnEnd events as each part is complete; see the streaming members below.
    /// </summary>
    internal class JsonParser : IDisposable
    {
        private string input = "";
        private bool buildDom = true;
        private XmlDocument document;
        private XmlNode current;

        public void L(bool value)
        {
            buildDom = value;
        }

        public void SetText(string text)
        {
            // With a handler, the text is added to what is pending, to be read by U. Otherwise it
            // replaces the input, with null becoming "".
            if (handler != null)
            {
                pending.Append(text);
                return;
            }
            input = text ?? "";
        }

        public void U()
        {
            if (handler != null)
            {
                Tokenize(true);
                return;
            }
            // Each parse starts a new document. After a failed load the document stays empty, so
            // every later path lookup finds nothing.
            document = new XmlDocument();
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(input.Trim());
                // JsonReaderWriterFactory maps JSON onto XML: a root element, a "type" attribute
                // per value, and array elements named "item". Member names that cannot be element
                // names are carried in an "item" attribute, which Name reads. Default quotas bound
                // nesting depth and sizes, so a larger document fails to load.
                using (XmlReader reader = System.Runtime.Serialization.Json.JsonReaderWriterFactory.CreateJsonReader(bytes, new XmlDictionaryReaderQuotas()))
                {
                    document.Load(reader);
                }
            }
            catch (XmlException ex)
            {
                // Only XmlException becomes a ParseException; other exceptions pass through.
                throw new ParseException("", "The JSON text is not valid: " + ex.Message);
            }
            current = document.DocumentElement;
        }

        /// <summary>
        /// Selects the node at a path; an unknown path raises a ParseException.
        /// </summary>
        public void w(string path)
        {
            XmlNode node = Find(path);
            if (node == null)
            {
                throw new ParseException("", "The path was not found: " + path);
            }
            current = node;
        }

        public bool a(string path)
        {
            return Find(path) != null;
        }

        /// <summary>
        /// Selects the node at a path when it exists.
        /// </summary>
        public bool y(string path)
        {
            XmlNode node = Find(path);
            if (node != null)
            {
                current = node;
            }
            return node != null;
        }

        public string p()
        {
            // Returns "" while nothing is selected, as before the first successful U.
            return current == null ? "" : Text(current);
        }

        public string o()
        {
            return current == null ? "" : Name(current);
        }

        public int T()
        {
            // Only element children count, so a string, a number or an empty container gives 0.
            int count = 0;
            if (current != null)
            {
                foreach (XmlNode child in current.ChildNodes)
                {
                    if (child is System.Xml.XmlElement)
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        public void Dispose()
        {
            document = null;
            current = null;
        }

        /// <summary>
        /// For example, "/json/items/[2]/name" goes from the root to its first "items" child, then
        /// to that node's second element child whatever its name, then to that child's first "name"
        /// child. Empty segments are skipped, and "", "/" and "/json" all give the root. "[0]"
        /// finds nothing, and non-numeric brackets throw FormatException.
        /// </summary>
        private XmlNode Find(string path)
        {
            if (document == null)
            {
                return null;
            }
            XmlNode node = document.DocumentElement;
            string[] segments = (path ?? "").Trim('/').Split('/');
            for (int index = segments.Length > 0 && segments[0] == "json" ? 1 : 0; index < segments.Length && node != null; index++)
            {
                string segment = segments[index];
                if (segment.Length == 0)
                {
                    continue;
                }
                if (segment.StartsWith("[") && segment.EndsWith("]"))
                {
                    int position = int.Parse(segment.Substring(1, segment.Length - 2), System.Globalization.CultureInfo.InvariantCulture);
                    node = Child(node, null, position);
                }
                else
                {
                    node = Child(node, segment, 1);
                }
            }
            return node;
        }

        private static XmlNode Child(XmlNode parent, string name, int position)
        {
            int seen = 0;
            foreach (XmlNode child in parent.ChildNodes)
            {
                // The short-circuit means seen counts only matching elements. A name therefore
                // always takes its first match, and a later duplicate of that name cannot be
                // reached by name.
                if (child is System.Xml.XmlElement && (name == null || Name(child).Equals(name)) && ++seen == position)
                {
                    return child;
                }
            }
            return null;
        }

        private static string Name(XmlNode node)
        {
            System.Xml.XmlAttribute item = node.Attributes == null ? null : node.Attributes["item"];
            return item != null ? item.Value : node.LocalName;
        }

        private static string Type(XmlNode node)
        {
            System.Xml.XmlAttribute type = node.Attributes == null ? null : node.Attributes["type"];
            return type == null ? "string" : type.Value;
        }

        /// <summary>
        /// The node as JSON text.
        /// </summary>
        private static string Text(XmlNode node)
        {
            string type = Type(node);
            if (type == "string")
            {
                return Quote(node.InnerText);
            }
            if (type == "object" || type == "array")
            {
                StringBuilder json = new StringBuilder(type == "object" ? "{" : "[");
                bool first = true;
                foreach (XmlNode child in node.ChildNodes)
                {
                    if (!(child is System.Xml.XmlElement))
                    {
                        continue;
                    }
                    json.Append(first ? "" : ",");
                    if (type == "object")
                    {
                        json.Append(Quote(Name(child))).Append(':');
                    }
                    json.Append(Text(child));
                    first = false;
                }
                return json.Append(type == "object" ? '}' : ']').ToString();
            }
            return type == "null" ? "null" : node.InnerText;
        }

        private static string Quote(string value)
        {
            StringBuilder text = new StringBuilder("\"");
            foreach (char c in value)
            {
                if (c == '"' || c == '\\')
                {
                    text.Append('\\').Append(c);
                }
                else if (c < ' ')
                {
                    text.Append("\\u").Append(((int) c).ToString("x4"));
                }
                else
                {
                    text.Append(c);
                }
            }
            return text.Append('"').ToString();
        }

        // ---- streaming: the document is a root entry "json" holding the value; every named
        // member, every "{" and "[" is an entry of the name stack (CountNames entries, f(i) the name, o(i)
        // for a "[" the position of its current element, otherwise the entry's position in its
        // array). OnStart(name) fires after an entry is pushed, OnEnd(name) before it is popped; a value
        // is reported by OnValue(text) (strings without their quotes, escapes kept) and, in an array,
        // followed by OnEnd("") with the "[" on top. y() is the kind of the value an event is about:
        // 0 object, 1 array, 2 string, 3 number, 4 true/false, 5 null.

        private readonly IJsonParserHandler handler;
        private readonly System.Collections.Generic.Dictionary<string, string> options = new System.Collections.Generic.Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly StringBuilder pending = new StringBuilder();
        private readonly System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string>();
        private readonly System.Collections.Generic.List<int> positions = new System.Collections.Generic.List<int>();
        private readonly System.Collections.Generic.List<int> kinds = new System.Collections.Generic.List<int>();
        private int kind;
        private bool started;
        private bool afterKey;

        public JsonParser()
        {
        }

        public JsonParser(IJsonParserHandler handler)
        {
            this.handler = handler;
        }

        /// <summary>Sets an option ("Name=Value") and returns "", or returns an option's value.</summary>
        public string x(string config)
        {
            // Because eq must be above 0, a config starting with "=" is looked up, not set. An
            // unknown name gives "".
            int eq = config.IndexOf('=');
            if (eq > 0)
            {
                options[config.Substring(0, eq).Trim()] = config.Substring(eq + 1).Trim();
                return "";
            }
            string value;
            return options.TryGetValue(config.Trim(), out value) ? value : "";
        }

        /// <summary>Forgets the input and the name stack.</summary>
        public void q()
        {
            // Also forgets options set with x, but keeps the last kind and any DOM state.
            pending.Length = 0;
            names.Clear();
            positions.Clear();
            kinds.Clear();
            started = false;
            afterKey = false;
            options.Clear();
        }

        /// <summary>Feeds count characters of buffer from offset.</summary>
        public void p(char[] buffer, int offset, int count)
        {
            pending.Append(buffer, offset, count);
            // Only complete tokens are consumed; an incomplete tail waits in pending for the next
            // call.
            Tokenize(false);
        }

        public int CountNames() { return names.Count; }

        public string f(int index) { return names[index]; }

        public int o(int index) { return positions[index]; }

        public int y() { return kind; }

        private void Tokenize(bool final)
        {
            string text = pending.ToString();
            int pos = 0;
            while (true)
            {
                while (pos < text.Length && char.IsWhiteSpace(text[pos]) || pos < text.Length && text[pos] == '\uFEFF') pos++;
                if (pos >= text.Length) break;
                // The first non-space character starts the document. Whitespace-only input
                // therefore raises no event and even passes the final check.
                if (!started)
                {
                    started = true;
                    handler.OnDocumentStart();
                    Push("json");
                }
                char c = text[pos];
                int top = names.Count - 1;
                // The root entry is gone once its value has ended, so anything but whitespace
                // after that is an error.
                if (top < 0) throw Invalid("text after the end of the document", pos);
                string container = names[top];
                // Commas are only skipped, never required, so "[1 2]" reads as two elements.
                if (c == ',')
                {
                    pos++;
                    continue;
                }
                if (container == "{" && !afterKey)
                {
                    if (c == '}')
                    {
                        pos++;
                        EndContainer(0);
                        continue;
                    }
                    if (c != '"') throw Invalid("a name was expected", pos);
                    int end = StringEnd(text, pos);
                    int colon = end < 0 ? -1 : SkipSpace(text, end);
                    // If the name or its colon has not arrived yet, parsing stops with pos on the
                    // opening quote, so the name is read again once more text comes.
                    if (colon < 0 || colon >= text.Length) break;
                    if (text[colon] != ':') throw Invalid("':' was expected", colon);
                    // end is just past the closing quote: for "ab": at pos 0, end is 4 and the
                    // name is Substring(1, 2). Unlike values, names are unescaped.
                    string key = Unescape(text.Substring(pos + 1, end - pos - 2));
                    pos = colon + 1;
                    Push(key);
                    afterKey = true;
                    continue;
                }
                if (c == ']' && container == "[")
                {
                    pos++;
                    EndContainer(1);
                    continue;
                }
                // StartValue runs first, so an array element already has its position when Push
                // copies it. A member's kind is recorded here for EndContainer to restore.
                if (c == '{' || c == '[')
                {
                    pos++;
                    StartValue();
                    kind = c == '{' ? 0 : 1;
                    if (container != "[") kinds[top] = kind;
                    Push(c.ToString());
                    continue;
                }
                int valueEnd;
                int valueKind;
                string value;
                if (c == '"')
                {
                    valueEnd = StringEnd(text, pos);
                    if (valueEnd < 0) break;
                    value = text.Substring(pos + 1, valueEnd - pos - 2);
                    valueKind = 2;
                }
                else
                {
                    valueEnd = pos;
                    while (valueEnd < text.Length && (char.IsLetterOrDigit(text[valueEnd]) || "+-.".IndexOf(text[valueEnd]) >= 0)) valueEnd++;
                    // A token touching the end of the text may continue in the next chunk ("tr"
                    // then "ue"), so parsing waits unless this is the final call.
                    if (valueEnd == text.Length && !final) break;
                    value = text.Substring(pos, valueEnd - pos);
                    if (value == "true" || value == "false") valueKind = 4;
                    else if (value == "null") valueKind = 5;
                    else if (value.Length > 0 && (char.IsDigit(value[0]) || value[0] == '-')) valueKind = 3;
                    else throw Invalid("unexpected '" + (value.Length > 0 ? value : c.ToString()) + "'", pos);
                }
                pos = valueEnd;
                // Position and kind are updated before OnValue so the handler reads them for this
                // value.
                StartValue();
                kind = valueKind;
                handler.OnValue(value);
                // In an array no entry was pushed for the element, so only OnEnd("") marks its
                // end. Otherwise the member or root entry opened with the name is popped. The
                // document "42" raises OnDocumentStart, OnStart("json"), OnValue("42"),
                // OnEnd("json") and OnDocumentEnd.
                if (container == "[")
                {
                    handler.OnEnd("");
                }
                else
                {
                    kinds[top] = valueKind;
                    Pop();
                }
            }
            pending.Remove(0, pos);
            // On the final call, any open entry is an error, including one left open by a cut-off
            // token.
            if (final && names.Count > 0) throw Invalid("the document ends too early", pos);
        }

        private void StartValue()
        {
            int top = names.Count - 1;
            afterKey = false;
            // An array position starts at -1 (see Push) and rises before each element, so "[a,b]"
            // gives 0, then 1.
            if (names[top] == "[") positions[top]++;
        }

        /// <summary>A "{" or "]" ends: the bracket entry, then the member or root holding it.</summary>
        private void EndContainer(int containerKind)
        {
            // kind is the container's own while its bracket closes, then the member's recorded
            // kind while the member closes. Inside an array the "[" entry stays, so a container
            // element raises no OnEnd("").
            kind = containerKind;
            Pop();
            int top = names.Count - 1;
            if (top >= 0 && names[top] != "[")
            {
                kind = kinds[top];
                Pop();
            }
        }

        private void Push(string name)
        {
            int top = names.Count - 1;
            names.Add(name);
            kinds.Add(0);
            // In "[{},{}]" the second "{" gets position 1. Entries not directly inside an array
            // get 0.
            positions.Add(name == "[" ? -1 : top >= 0 && names[top] == "[" ? positions[top] : 0);
            // A member's kind is not known at OnStart, so handlers read 0 there. A bracket entry
            // keeps the kind set just before Push.
            if (name != "[" && name != "{") kind = 0;
            handler.OnStart(name);
        }

        private void Pop()
        {
            int top = names.Count - 1;
            string name = names[top];
            handler.OnEnd(name == "{" ? "}" : name == "[" ? "]" : name);
            names.RemoveAt(top);
            kinds.RemoveAt(top);
            positions.RemoveAt(top);
            if (names.Count == 0) handler.OnDocumentEnd();
        }

        /// <summary>The index after the closing quote of the string starting at start, or -1.</summary>
        private static int StringEnd(string text, int start)
        {
            for (int i = start + 1; i < text.Length; i++)
            {
                // A backslash skips the next character, so \" does not end the string. The result
                // is also -1 when the text ends on a backslash.
                if (text[i] == '\\') i++;
                else if (text[i] == '"') return i + 1;
            }
            return -1;
        }

        private static int SkipSpace(string text, int pos)
        {
            while (pos < text.Length && char.IsWhiteSpace(text[pos])) pos++;
            return pos;
        }

        private static string Unescape(string s)
        {
            if (s.IndexOf('\\') < 0) return s;
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c != '\\' || i + 1 >= s.Length)
                {
                    result.Append(c);
                    continue;
                }
                c = s[++i];
                // Needs all four hex digits after 'u'; otherwise the 'u' is kept as a plain
                // character. Non-hex digits throw FormatException. Other escaped characters, such
                // as \" or \/, stand for themselves.
                if (c == 'u' && i + 4 < s.Length)
                {
                    result.Append((char)Convert.ToInt32(s.Substring(i + 1, 4), 16));
                    i += 4;
                }
                else result.Append(c == 'n' ? '\n' : c == 't' ? '\t' : c == 'r' ? '\r' : c == 'b' ? '\b' : c == 'f' ? '\f' : c);
            }
            return result.ToString();
        }

        private static ParseException Invalid(string what, int pos)
        {
            return new ParseException("500", "Invalid JSON: " + what + " (at " + pos + ").");
        }
    }
}
