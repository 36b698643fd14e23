using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SharePointConnector
{
    /// <summary>
    /// Builds a JSON document from values set at paths such as "/json/a/b" or "json/parents[0]"
    /// ("json" is the root object); each value is written as its JsonValueWriters kind says.
    /// </summary>
    internal class JsonBodyBuilder
    {
        private readonly Node root = new Node();
        private bool pretty;

        /// <summary>
        /// Each segment names an object member, and "name[n]" makes "name" an array with a child
        /// named n. Array children are kept in the order they were first set, not by number, and
        /// gaps are not filled: setting only "a[2]" writes "a":[value]. A leading "json" segment is
        /// skipped, so the path "/json" sets the root itself to a bare value.
        /// </summary>
        public void h(string path, string value, int kind)
        {
            Node node = root;
            string[] segments = path.Trim('/').Split('/');
            for (int index = segments[0] == "json" ? 1 : 0; index < segments.Length; index++)
            {
                string segment = segments[index];
                int bracket = segment.IndexOf('[');
                if (bracket < 0)
                {
                    node = node.Child(segment);
                    continue;
                }
                node = node.Child(segment.Substring(0, bracket));
                node.IsArray = true;
                // The brackets must hold an integer. Other text throws FormatException, and a
                // missing "]" makes Substring throw.
                int position = int.Parse(segment.Substring(bracket + 1, segment.IndexOf(']') - bracket - 1), CultureInfo.InvariantCulture);
                node = node.Child(position.ToString(CultureInfo.InvariantCulture));
            }
            // Setting the same path again overwrites the value. A value on a node that later gains
            // children is no longer written, since Write checks Children first.
            node.Value = value;
            node.Kind = kind;
        }

        public void SetValue(string path, string value, int kind)
        {
            h(path, value, kind);
        }

        /// <summary>
        /// Sets JSON text as it is.
        /// </summary>
        public void Set(string path, string json)
        {
            h(path, json, JsonValueWriters<JsonConstants>.Raw);
        }

        /// <summary>
        /// Sets a string value.
        /// </summary>
        public void y(string path, string value)
        {
            h(path, value, JsonValueWriters<JsonConstants>.String);
        }

        public void p(bool value)
        {
            pretty = value;
        }

        public void SetPretty(bool value)
        {
            p(value);
        }

        public override string ToString()
        {
            StringBuilder json = new StringBuilder();
            Write(json, root, 0);
            return json.ToString();
        }

        private void Write(StringBuilder json, Node node, int depth)
        {
            // A node with no children is a leaf, so a builder with nothing set writes "null".
            if (node.Children == null)
            {
                WriteValue(json, node);
                return;
            }
            json.Append(node.IsArray ? '[' : '{');
            for (int index = 0; index < node.Children.Count; index++)
            {
                json.Append(index > 0 ? "," : "");
                if (pretty)
                {
                    json.Append('\n').Append(' ', (depth + 1) * 2);
                }
                if (!node.IsArray)
                {
                    json.Append(Quote(node.Names[index])).Append(pretty ? ": " : ":");
                }
                Write(json, node.Children[index], depth + 1);
            }
            if (pretty && node.Children.Count > 0)
            {
                json.Append('\n').Append(' ', depth * 2);
            }
            json.Append(node.IsArray ? ']' : '}');
        }

        private static void WriteValue(StringBuilder json, Node node)
        {
            // Other kinds are appended verbatim, so Raw and number text must already be valid
            // JSON.
            if (node.Kind == JsonValueWriters<JsonConstants>.Null || node.Value == null)
            {
                json.Append("null");
            }
            else if (node.Kind == JsonValueWriters<JsonConstants>.String)
            {
                json.Append(Quote(node.Value));
            }
            else
            {
                json.Append(node.Value);
            }
        }

        private static string Quote(string value)
        {
            StringBuilder text = new StringBuilder("\"");
            foreach (char c in value)
            {
                switch (c)
                {
                    case '"': text.Append("\\\""); break;
                    case '\\': text.Append("\\\\"); break;
                    case '\n': text.Append("\\n"); break;
                    case '\r': text.Append("\\r"); break;
                    case '\t': text.Append("\\t"); break;
                    default:
                        if (c < ' ')
                        {
                            text.Append("\\u").Append(((int) c).ToString("x4"));
                        }
                        else
                        {
                            text.Append(c);
                        }
                        break;
                }
            }
            return text.Append('"').ToString();
        }

        private sealed class Node
        {
            /// <summary>
            /// Names and Children are parallel lists: Names[i] is the member name of Children[i],
            /// and array children are named by their position text.
            /// </summary>
            public List<string> Names;
            public List<Node> Children;
            public bool IsArray;
            public string Value;
            public int Kind;

            public Node Child(string name)
            {
                if (Children == null)
                {
                    Names = new List<string>();
                    Children = new List<Node>();
                }
                int index = Names.IndexOf(name);
                if (index >= 0)
                {
                    return Children[index];
                }
                Node child = new Node();
                Names.Add(name);
                Children.Add(child);
                return child;
            }
        }
    }
}
