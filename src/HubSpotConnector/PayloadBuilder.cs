using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using JsonLiteral = HubSpotConnector.k.JsonLiteral;
using JsonObject = HubSpotConnector.k.JsonObject;

namespace HubSpotConnector
{
    /// <summary>
    /// Builds a JSON body from values set at paths such as "/json/filterGroups[0]/filters[1]/value".
    /// A [n] step addresses item n of an array (from 0); arrays keep their items in index order, so
    /// unset indexes leave no gap. ToString gives "" while nothing is set.
    /// </summary>
    internal class PayloadBuilder
    {
        private JsonObject root;

        /// <summary>Sets the value at the path as the kind says (ParamSource: string, number, boolean or JSON text).</summary>
        public void k(string path, string value, int kind)
        {
            if (root == null) root = new JsonObject();
            object node = root;
            // A leading "json" step is dropped, so "/json/a" and "/a" address the same member. A
            // path with no other step sets nothing but leaves the empty root, so ToString gives
            // "{}".
            List<string> steps = new List<string>(path.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
            if (steps.Count > 0 && steps[0] == "json") steps.RemoveAt(0);
            if (steps.Count == 0) return;
            for (int i = 0; i < steps.Count; i++)
            {
                string name = steps[i];
                int index = -1;
                int bracket = name.IndexOf('[');
                if (bracket >= 0)
                {
                    // The index is everything after the first '[' with trailing ']' removed, so a
                    // step holds at most one index.
                    index = int.Parse(name.Substring(bracket + 1).TrimEnd(']'), CultureInfo.InvariantCulture);
                    name = name.Substring(0, bracket);
                }
                bool last = i == steps.Count - 1;
                // Only a plain last step takes the value here; an indexed last step stores it in
                // the array below.
                object next = last && index < 0 ? Value(value, kind) : null;
                JsonObject obj = (JsonObject)node;
                if (index < 0)
                {
                    if (!last)
                    {
                        // An existing object is reused so that sibling paths merge. Anything else
                        // at that name, such as a value or an array, is replaced by a new object.
                        next = obj.Get(name) as JsonObject ?? new JsonObject();
                    }
                    obj.Set(name, next);
                    node = next;
                    continue;
                }
                // In the same way, a member that is not an array is replaced by an empty one.
                JsonArray array = obj.Get(name) as JsonArray ?? new JsonArray();
                obj.Set(name, array);
                if (last)
                {
                    // Setting the same index again overwrites it. Setting "/json/ids[2]" to "x"
                    // and then "/json/ids[0]" to "y" writes {"ids":["y","x"]}.
                    array[index] = Value(value, kind);
                }
                else
                {
                    object item;
                    // A non-object item at the index is replaced by an object to descend into.
                    if (!array.TryGetValue(index, out item) || !(item is JsonObject)) array[index] = item = new JsonObject();
                    node = item;
                }
            }
        }

        public void Set(string path, string value, int kind) => k(path, value, kind);

        /// <summary>Starts the document anew when asked.</summary>
        public void t(bool reset)
        {
            // With reset false, later sets keep adding to the current document.
            if (reset) root = null;
        }

        /// <summary>Sets a string value at the path.</summary>
        public void t(string path, string value) => k(path, value, ParamSource<ValueKind>.W);

        public override string ToString() => root == null ? "" : Write(root);

        private static object Value(string value, int kind)
        {
            // NodeKinds.Object with a null value gives an empty object rather than null. For every
            // other kind, null is written as JSON null.
            if (kind == NodeKinds.Object) return value == null ? new JsonObject() : HubSpotConnector.k.Parse(value);
            if (value == null) return null;
            // Text of kinds J and u is written unquoted, exactly as given, and u's is lower-cased
            // first.
            if (kind == ParamSource<ValueKind>.J || kind == ParamSource<ValueKind>.u) return new JsonLiteral(kind == ParamSource<ValueKind>.u ? value.ToLowerInvariant() : value);
            if (kind == ParamSource<ValueKind>.H) return HubSpotConnector.k.Parse(value);
            // Any other kind is written as a quoted, escaped string.
            return value;
        }

        internal static string Write(object node)
        {
            StringBuilder sb = new StringBuilder();
            Write(node, sb);
            return sb.ToString();
        }

        private static void Write(object node, StringBuilder sb)
        {
            if (node == null) { sb.Append("null"); return; }
            if (node is JsonLiteral) { sb.Append(((JsonLiteral)node).Text); return; }
            if (node is string) { Quote((string)node, sb); return; }
            if (node is JsonObject)
            {
                sb.Append('{');
                bool first = true;
                foreach (KeyValuePair<string, object> member in (JsonObject)node)
                {
                    if (!first) sb.Append(',');
                    first = false;
                    Quote(member.Key, sb);
                    sb.Append(':');
                    Write(member.Value, sb);
                }
                sb.Append('}');
                return;
            }
            // Any enumerable node other than JsonArray is also written as an array.
            IEnumerable items = node is JsonArray ? (IEnumerable)((JsonArray)node).Values : (IEnumerable)node;
            sb.Append('[');
            bool firstItem = true;
            foreach (object item in items)
            {
                if (!firstItem) sb.Append(',');
                firstItem = false;
                Write(item, sb);
            }
            sb.Append(']');
        }

        private static void Quote(string s, StringBuilder sb)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4")); else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        /// <summary>Array items by index, written in index order.</summary>
        private sealed class JsonArray : SortedDictionary<int, object>
        {
        }
    }
}
