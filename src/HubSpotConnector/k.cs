using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace HubSpotConnector
{
    /// <summary>
    /// Reads a JSON document: q sets the text, m parses it, a selects a node by path
    /// ("/json/a/b", "/json/list/[1]/c" with 1-based indexes) and N gives the node's text.
    /// Objects parse to ordered tables, arrays to lists, numbers and booleans to their text.
    /// </summary>
    internal class k
    {
        private string text;
        private object root;
        private object current;

        public void q(string json) => text = json;

        public void m()
        {
            // Null or whitespace-only text leaves the root null, so every later selection fails.
            root = Parse(text);
            current = root;
        }

        /// <summary>Selects the node at the path; false when there is none.</summary>
        public bool a(string path)
        {
            // The path always starts from the root, not from the node selected before. A failed
            // selection leaves nothing selected, so N returns null.
            current = Select(root, path);
            return current != null;
        }

        /// <summary>The text of the selected node: a value as it stands, an object or array as JSON.</summary>
        public string N() => current == null ? null : current is string ? (string)current : PayloadBuilder.Write(current);

        internal static object Select(object node, string path)
        {
            // Empty segments are dropped: "/json//a" is read as "/json/a".
            string[] parts = (path ?? "").Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            for (int p = 0; p < parts.Length; p++)
            {
                string name = parts[p];
                string index = null;
                int bracket = name.IndexOf('[');
                if (bracket >= 0)
                {
                    index = name.Substring(bracket + 1).TrimEnd(']');
                    name = name.Substring(0, bracket);
                }
                // Only a leading "json" names the root. Later it is an ordinary member name. A
                // segment such as "[2]" indexes the current node itself.
                if (name.Length > 0 && !(p == 0 && name == "json"))
                    node = node is JsonObject ? ((JsonObject)node).Get(name) : null;
                if (index != null)
                {
                    IList list = node as IList;
                    // Indexes are 1-based: "[1]" is item 0. "[0]" finds nothing, and a non-numeric
                    // index throws FormatException.
                    int i = int.Parse(index, CultureInfo.InvariantCulture) - 1;
                    node = list != null && i >= 0 && i < list.Count ? list[i] : null;
                }
                // Any miss ends the walk, including a member whose value is JSON null.
                if (node == null) return null;
            }
            return node;
        }

        internal static object Parse(string json)
        {
            int pos = 0;
            if (string.IsNullOrWhiteSpace(json)) return null;
            object value = ReadValue(json, ref pos);
            SkipSpace(json, ref pos);
            // Text left after the value is an error, not ignored.
            if (pos < json.Length) throw new FormatException("Unexpected text after the JSON value at " + pos + ".");
            return value;
        }

        private static void SkipSpace(string s, ref int pos)
        {
            while (pos < s.Length && char.IsWhiteSpace(s[pos])) pos++;
        }

        private static object ReadValue(string s, ref int pos)
        {
            SkipSpace(s, ref pos);
            if (pos >= s.Length) throw new FormatException("Unexpected end of JSON.");
            char c = s[pos];
            if (c == '{')
            {
                JsonObject obj = new JsonObject();
                pos++;
                SkipSpace(s, ref pos);
                if (s[pos] == '}') { pos++; return obj; }
                while (true)
                {
                    SkipSpace(s, ref pos);
                    string key = ReadString(s, ref pos);
                    SkipSpace(s, ref pos);
                    Expect(s, ref pos, ':');
                    // A repeated key keeps its first position and takes the last value.
                    obj.Set(key, ReadValue(s, ref pos));
                    SkipSpace(s, ref pos);
                    if (s[pos] == ',') { pos++; continue; }
                    Expect(s, ref pos, '}');
                    return obj;
                }
            }
            if (c == '[')
            {
                List<object> list = new List<object>();
                pos++;
                SkipSpace(s, ref pos);
                if (s[pos] == ']') { pos++; return list; }
                while (true)
                {
                    list.Add(ReadValue(s, ref pos));
                    SkipSpace(s, ref pos);
                    if (s[pos] == ',') { pos++; continue; }
                    Expect(s, ref pos, ']');
                    return list;
                }
            }
            if (c == '"') return ReadString(s, ref pos);
            int start = pos;
            while (pos < s.Length && "{}[],: \t\r\n".IndexOf(s[pos]) < 0) pos++;
            string word = s.Substring(start, pos - start);
            if (word == "null") return null;
            if (word.Length == 0) throw new FormatException("Unexpected character '" + c + "' at " + start + ".");
            return new JsonLiteral(word);
        }

        private static void Expect(string s, ref int pos, char c)
        {
            if (pos >= s.Length || s[pos] != c) throw new FormatException("Expected '" + c + "' at " + pos + ".");
            pos++;
        }

        private static string ReadString(string s, ref int pos)
        {
            Expect(s, ref pos, '"');
            StringBuilder sb = new StringBuilder();
            while (s[pos] != '"')
            {
                char c = s[pos++];
                if (c != '\\') { sb.Append(c); continue; }
                char e = s[pos++];
                switch (e)
                {
                    case 'n': sb.Append('\n'); break;
                    case 't': sb.Append('\t'); break;
                    case 'r': sb.Append('\r'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    // Takes exactly four hex digits. A surrogate pair comes through as two
                    // separate chars.
                    case 'u': sb.Append((char)int.Parse(s.Substring(pos, 4), NumberStyles.HexNumber)); pos += 4; break;
                    // Any other escaped character stands for itself, as with \" and \\.
                    default: sb.Append(e); break;
                }
            }
            pos++;
            return sb.ToString();
        }

        /// <summary>An object's members in the order they came.</summary>
        internal sealed class JsonObject : IEnumerable<KeyValuePair<string, object>>
        {
            private readonly List<KeyValuePair<string, object>> members = new List<KeyValuePair<string, object>>();

            /// <summary>
            /// Names are compared with ordinal, case-sensitive equality by a linear search.
            /// </summary>
            public object Get(string name)
            {
                foreach (KeyValuePair<string, object> member in members)
                    if (member.Key == name) return member.Value;
                return null;
            }

            public void Set(string name, object value)
            {
                for (int i = 0; i < members.Count; i++)
                {
                    if (members[i].Key == name) { members[i] = new KeyValuePair<string, object>(name, value); return; }
                }
                members.Add(new KeyValuePair<string, object>(name, value));
            }

            public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => members.GetEnumerator();

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }

        /// <summary>A number or boolean, kept as its text and written without quotes.</summary>
        internal sealed class JsonLiteral
        {
            public JsonLiteral(string text)
            {
                Text = text;
            }

            public string Text { get; }

            public override string ToString() => Text;
        }
    }
}
