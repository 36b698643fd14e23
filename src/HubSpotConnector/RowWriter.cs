using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace HubSpotConnector
{
    /// <summary>
    /// Turns a JSON answer into rows of the command (cmd.SetColumnValue, cmd.WriteRow). W takes the answer's text,
    /// i reads it: each item at a repeat element (L; "/*" at the end takes each member of an
    /// object) gives a row, each value in it a column named by its path below the item ("a/b"
    /// becomes "a_b") or by the name L maps its full path to; S also writes a member's name, x
    /// writes whole nodes as JSON under a name, t makes a row per item of a nested array. Paths
    /// L maps outside the items (paging values) are kept in l and written in each row too. A value met twice in an item
    /// becomes a list (the row's values of that name). For each value aqt holds its path,
    /// aqq the value and are whether it is in an item; an IRowHandler subclass sees each value
    /// (HandleProperty) before T stores it in the row H (aqm: column name to position).
    /// </summary>
    internal class RowWriter
    {
        /// <summary>The format of plain values: their text.</summary>
        public static readonly int apf = 1;

        protected IConnectionSettings cmd;
        protected StringBuilder aqt = new StringBuilder();
        protected StringBuilder aqq = new StringBuilder();
        protected bool are;
        protected ValueList H = new ValueList();
        protected FormParameters aqm = new FormParameters();
        private readonly StringBuilder text = new StringBuilder();
        private readonly LookupTable<string, ValueList> values = new LookupTable<string, ValueList>();
        private FormParameters paths = new FormParameters();
        private FormParameters aggregates = new FormParameters();
        private SchemaList<string> repeats = new SchemaList<string>();
        private SchemaList<string> subRepeats = new SchemaList<string>();
        private bool pushSingleValue = true, fullPathNames, pushEmptyRows, keepNulls = true, keepParentRows = true, pushName;
        private string nameColumn, aggregateFormat = "json", contentType;
        private int errors;
        private string rowPath = "";
        private FormParameters answerValues = new FormParameters();

        public RowWriter(IConnectionSettings cmd)
        {
            this.cmd = cmd;
        }

        /// <summary>With set, an item that is a single value gives a row with it as "value".</summary>
        public void Vl(bool set) => pushSingleValue = set;

        /// <summary>With set, columns are named by the full path of their value.</summary>
        public void VW(bool set) => fullPathNames = set;

        /// <summary>With set, items without values still give a row.</summary>
        public void P(bool set) => pushEmptyRows = set;

        /// <summary>With set, a JSON null is kept as an empty value, else left out.</summary>
        public void n(bool set) => keepNulls = set;

        public void x(FormParameters aggregatePaths) => aggregates = aggregatePaths;

        public void VV(string aggregateFormat) => this.aggregateFormat = aggregateFormat;

        /// <summary>The format of plain values; apf (their text) is the one there is.</summary>
        public void b(int format)
        {
            if (format != apf) throw new ConnectorException("500", "Unknown value format " + format + ".");
        }

        public void t(SchemaList<string> subRepeatPaths) => subRepeats = subRepeatPaths;

        /// <summary>With set, an item whose nested arrays are empty still gives its own row.</summary>
        public void Vd(bool set) => keepParentRows = set;

        public void S(bool set, string column)
        {
            pushName = set;
            nameColumn = column;
        }

        public void L(FormParameters namedPaths, SchemaList<string> repeatElements, bool replace)
        {
            if (replace) paths = new FormParameters();
            foreach (DictionaryEntry entry in namedPaths) paths[entry.Key] = entry.Value;
            repeats = repeatElements;
        }

        public void j(string contentType) => this.contentType = contentType;

        public void W(string chunk) => text.Append(chunk);

        /// <summary>How many answers could not be read (no JSON, by their content type or text).</summary>
        public int J() => errors;

        public LookupTable<string, ValueList> l() => values;

        /// <summary>Reads the text taken so far and writes its rows.</summary>
        public void i()
        {
            string body = text.ToString();
            text.Clear();
            if (!StringUtil.IsNullOrEmpty(contentType) && contentType.IndexOf("json", System.StringComparison.OrdinalIgnoreCase) < 0 && !StringUtil.IsNullOrEmpty(body))
            {
                errors++;
                return;
            }
            object root;
            try
            {
                root = k.Parse(body);
            }
            catch (System.FormatException)
            {
                errors++;
                return;
            }
            if (root == null) return;
            answerValues = new FormParameters();
            foreach (DictionaryEntry entry in paths)
            {
                object node = k.Select(root, (string)entry.Key);
                if (node == null || node is IList || node is k.JsonObject) continue;
                if (!values.ContainsKey((string)entry.Value)) values.Put((string)entry.Value, new ValueList());
                values.Get((string)entry.Value).Add(Text(node));
                answerValues[entry.Key] = node;
            }
            foreach (string repeat in repeats)
            {
                bool members = repeat.EndsWith("/*");
                string path = members ? repeat.Substring(0, repeat.Length - 2) : repeat;
                object node = k.Select(root, path);
                if (members && node is k.JsonObject)
                {
                    foreach (KeyValuePair<string, object> member in (k.JsonObject)node) WriteItem(path + "/" + member.Key, member.Value, member.Key);
                }
                else if (node is IList)
                {
                    foreach (object item in (IList)node) WriteItem(path, item, null);
                }
                else if (node != null)
                {
                    WriteItem(path, node, null);
                }
            }
        }

        private void WriteItem(string path, object item, string name)
        {
            IList nested = null;
            string nestedPath = null;
            foreach (string sub in subRepeats)
            {
                if (sub.StartsWith(path + "/") && k.Select(item, sub.Substring(path.Length)) is IList)
                {
                    nestedPath = sub;
                    nested = (IList)k.Select(item, sub.Substring(path.Length));
                }
            }
            if (nested == null || nested.Count == 0)
            {
                if (nested == null || keepParentRows) WriteRow(path, item, name, null, null);
                return;
            }
            foreach (object subItem in nested) WriteRow(path, item, name, nestedPath, subItem);
        }

        private void WriteRow(string path, object item, string name, string nestedPath, object subItem)
        {
            H = new ValueList();
            are = true;
            rowPath = path;
            if (!(item is k.JsonObject) && !(item is IList))
            {
                if (pushSingleValue) Value(path, "value", item);
            }
            else
            {
                Walk(path, item, nestedPath);
                if (nestedPath != null) Walk(nestedPath, subItem, null);
            }
            if (pushName && name != null) Value(path, nameColumn, name);
            foreach (DictionaryEntry entry in answerValues) Value((string)entry.Key, (string)paths[entry.Key], entry.Value);
            are = false;
            bool any = false;
            foreach (object value in H) any |= value != null;
            if (!any && !pushEmptyRows) return;
            // The rows share the column table, so names a consumer adds to it hold for every row.
            cmd.GetRow().SetNames(aqm);
            cmd.GetRow().SetValues(H);
            cmd.WriteRow();
        }

        private void Walk(string path, object node, string skip)
        {
            if (path == skip) return;
            if (aggregates.ContainsKey(path))
            {
                Value(path, (string)aggregates[path], StringUtil.EqualsIgnoreCase(aggregateFormat, "json") ? PayloadBuilder.Write(node) : Text(node));
                return;
            }
            if (node is k.JsonObject)
            {
                foreach (KeyValuePair<string, object> member in (k.JsonObject)node) Walk(path + "/" + member.Key, member.Value, skip);
            }
            else if (node is IList)
            {
                foreach (object element in (IList)node) Walk(path, element, skip);
            }
            else if (node != null || keepNulls)
            {
                Value(path, null, node);
            }
        }

        private void Value(string path, string column, object value)
        {
            aqt.Clear().Append(path);
            aqq.Clear().Append(Text(value));
            string name = column ?? (string)paths[path];
            if (name == null)
            {
                string relative = fullPathNames || path.Length <= rowPath.Length ? path : path.Substring(rowPath.Length);
                name = relative.Trim('/').Replace('/', '_');
            }
            current = name;
            IRowHandler handler = this as IRowHandler;
            if (handler != null) handler.HandleProperty(aqq.ToString());
            else T(aqq.ToString());
        }

        private string current;

        /// <summary>Stores the value in the row under the column of the value being read; a second value makes a list.</summary>
        protected void T(string value)
        {
            if (StringUtil.IsNullOrEmpty(current)) return;
            object position = aqm.Get(current);
            if (position == null)
            {
                position = aqm.GetCount();
                aqm.Set(current, position);
            }
            int index = (int)position;
            if (index >= H.U()) H.H(index + 1);
            object old = H.a(index);
            if (old == null) H.e(value, index);
            else if (old is ValueList) ((ValueList)old).Add(value);
            else H.e(new ValueList { old, value }, index);
        }

        private static string Text(object node) => node == null ? "" : node is string ? (string)node : node.ToString();

        public void WriteLine(string line) => W(line + "\n");

        public void WriteBlock(string block) => W(block);

        public void WriteCode(string code) => W(code);

        public void WriteLabel(string label) => W(label);

        public void WriteTitle(string title) => W(title);

        public void WriteNumbered(int number, string line) => W(line);

        public void Flush() => i();

        public void ResetWriter()
        {
            text.Clear();
            H = new ValueList();
        }
    }
}
