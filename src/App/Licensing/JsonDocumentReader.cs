using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using EvdeFen.Sql;
using SharePointConnector;

namespace App.Licensing
{
	/// <summary>
	/// Reads the JSON documents at URI into tables of rows, as the settings say:
	/// JSONPath (';'-separated paths, each starting with '$') picks the elements that are rows;
	/// DataModel Document gives one table per path, FlattenedDocuments joins nested paths into one
	/// table, Relational gives one table per path linked by _id columns; nested objects become
	/// "a.b" columns (FlattenObjects), the first FlattenArrays array items "a.0".. columns, other
	/// arrays JSON text; the columns and their types come from the first RowScanDepth rows.
	/// JSONFormat LDJSON reads one document per line. The document is read through the streaming
	/// engine's JsonStream (DocumentStream), whose events build the Node tree the paths select from.
	/// </summary>
	internal sealed class JsonDocumentReader
	{
		/// <summary>
		/// Columns and Paths run in parallel by index. RawRows are keyed by column name until
		/// Finish builds Rows and Infos in Columns order.
		/// </summary>
		internal sealed class Table
		{
			public string Name;
			public string JsonPath;
			public string ParentName;
			public string ParentPath;
			public readonly List<string> Columns = new List<string>();
			public readonly List<string> Paths = new List<string>();
			public readonly List<Dictionary<string, object>> RawRows = new List<Dictionary<string, object>>();
			public List<object[]> Rows;
			public ColumnInfo[] Infos;
		}

		/// <summary>
		/// A value of the document: Type is object, array, string, number, boolean or null; Name
		/// the member name (null for array items), Value the text of a scalar.
		/// </summary>
		internal sealed class Node
		{
			public readonly string Type;
			public readonly string Name;
			public readonly string Value;
			private readonly List<Node> children = new List<Node>();

			public Node(string type, string name, string value) {
				Type = type;
				Name = name;
				Value = value;
			}

			public List<Node> Elements() {
				return children;
			}

			public Node Element(string name) {
				return children.Find(c => c.Name == name);
			}
		}

		/// <summary>
		/// The engine's JsonStream reading a whole document (the root is its one record, whose
		/// values it does not keep): its start, value and end events build the Node tree.
		/// </summary>
		private sealed class DocumentStream : JsonStream
		{
			/// <summary>
			/// Indexed by the kind that parser.y() reports, so the order must match it.
			/// </summary>
			private static readonly string[] Kinds = { "object", "array", "string", "number", "boolean", "null" };
			private readonly Stack<Node> containers = new Stack<Node>();
			private string memberName;
			private string value;
			/// <summary>
			/// -1 means no scalar value has been seen since the last end.
			/// </summary>
			private int valueKind = -1;
			internal Node Root;

			public DocumentStream() : base(new ConnectionContext(new JsonNodeBuilder())) {
				captureValues = false;
			}

			public override void OnStart(string c) {
				base.OnStart(c);
				if (this.Error != null)
					return;
				// A container is opened under the pending member name. Any other start only
				// records the member name for the next value or container.
				if (isObject || isArray)
					Add(new Node(isObject ? "object" : "array", memberName, null), true);
				else
					memberName = c;
			}

			public override void OnValue(string c) {
				base.OnValue(c);
				value = currentValue;
				valueKind = parser.y();
			}

			public override void OnEnd(string c) {
				if (this.Error == null) {
					// The innermost name on the parser's stack is "[" inside an array, where items
					// have no name.
					string top = parser.f(parser.CountNames() - 1);
					// A scalar that just ended becomes a leaf. Otherwise the end closes the
					// innermost container.
					if (valueKind >= 0)
						Add(new Node(Kinds[valueKind], top == "[" ? null : c, value), false);
					else if (top == "{" || top == "[")
						containers.Pop();
					valueKind = -1;
				}
				base.OnEnd(c);
			}

			private void Add(Node node, bool container) {
				// The first node becomes the Root; later nodes go into the innermost open
				// container.
				if (containers.Count == 0)
					Root = node;
				else
					containers.Peek().Elements().Add(node);
				if (container)
					containers.Push(node);
				memberName = null;
			}
		}

		private readonly ConnectionParameters settings;
		private readonly int flattenArrays;
		private readonly bool flattenObjects;
		private readonly int rowScanDepth;

		public JsonDocumentReader(ConnectionParameters settings) {
			this.settings = settings;
			// A missing or invalid FlattenArrays leaves 0, so arrays stay as JSON text.
			Int32.TryParse(settings.Get("FlattenArrays"), out flattenArrays);
			flattenObjects = PlatformFilter.ToBoolean(settings.Get("FlattenObjects"), true);
			// A missing, invalid, zero or negative RowScanDepth becomes 100.
			if (!Int32.TryParse(settings.Get("RowScanDepth"), out rowScanDepth) || rowScanDepth <= 0)
				rowScanDepth = 100;
		}

		public List<Table> Read() {
			string uris = settings.Get("URI");
			if (PlatformFilter.IsNullOrEmpty(uris))
				throw new DataException("JSONConnection", "The URI property must be set to the JSON document to read.");
			List<Node> docs = new List<Node>();
			// The documents of all URIs go into one list, so their rows combine in the same
			// tables.
			foreach (string uri in PlatformFilter.Split(uris, PlatformFilter.ValueOrDefault(settings.Get("URISeparator"), ",")))
				docs.AddRange(Load(uri));
			// Tables whose path has no name segment, such as "$", are named after the first URI's
			// base file name.
			string fileName = PlatformFilter.GetFileBaseName(PlatformFilter.Split(uris, ",")[0]);
			if (PlatformFilter.EqualsIgnoreCase(settings.Get("JSONFormat"), "JSONRows"))
				return new List<Table> { ReadRows(docs, fileName) };
			List<string> paths = new List<string>();
			foreach (string p in PlatformFilter.Split(settings.Get("JSONPath"), ";"))
				if (p.Length > 0)
					paths.Add(p);
			if (paths.Count == 0)
				paths.AddRange(DefaultPaths(docs[0]));
			List<string[]> segments = new List<string[]>();
			foreach (string p in paths)
				segments.Add(ParsePath(p));

			string model = PlatformFilter.ValueOrDefault(settings.Get("DataModel"), "Document");
			List<Table> tables = new List<Table>();
			if (PlatformFilter.EqualsIgnoreCase(model, "FlattenedDocuments")) {
				// Paths must run from outer to inner, each extending the one before; Relative
				// drops the leading segments without checking them. The single table is named
				// after the deepest path.
				Table t = NewTable(paths[paths.Count - 1], segments[paths.Count - 1], fileName);
				foreach (Node doc in docs)
					foreach (Node e in Select(doc, segments[0]))
						JoinRows(t, paths, segments, 0, e, new Dictionary<string, object>());
				tables.Add(t);
			} else if (PlatformFilter.EqualsIgnoreCase(model, "Relational")) {
				// A table's parent is the last earlier path that prefixes it followed by '.' or
				// '['. For example, "$.orders" and "$.orders.items" give parents {-1, 0}. A parent
				// must be listed before its children.
				int[] parents = new int[paths.Count];
				for (int i = 0; i < paths.Count; i++) {
					parents[i] = -1;
					for (int j = 0; j < i; j++)
						if (paths[i].StartsWith(paths[j] + ".") || paths[i].StartsWith(paths[j] + "["))
							parents[i] = j;
					Table t = NewTable(paths[i], segments[i], fileName);
					if (parents[i] >= 0) {
						t.ParentName = tables[parents[i]].Name;
						t.ParentPath = paths[parents[i]];
					}
					tables.Add(t);
				}
				// Only root tables are walked here; child rows are emitted recursively from their
				// parent's elements.
				for (int i = 0; i < paths.Count; i++)
					if (parents[i] < 0)
						foreach (Node doc in docs)
							foreach (Node e in Select(doc, segments[i]))
								EmitRelational(tables, paths, segments, parents, i, e, 0);
			} else {
				for (int i = 0; i < paths.Count; i++) {
					Table t = NewTable(paths[i], segments[i], fileName);
					foreach (Node doc in docs)
						foreach (Node e in Select(doc, segments[i]))
							AddRow(t, e, null, new Dictionary<string, object>());
					tables.Add(t);
				}
			}
			// Runs after all rows are in, since the types come from the first rowScanDepth rows.
			foreach (Table t in tables)
				Finish(t);
			return tables;
		}

		/// <summary>
		/// JSONFormat JSONRows: JSONPath "column:path;row:path" names the array of column names and
		/// the array of rows, each row an array of values in column order.
		/// </summary>
		private Table ReadRows(List<Node> docs, string fileName) {
			string columnPath = null, rowPath = null;
			foreach (string part in PlatformFilter.Split(settings.Get("JSONPath"), ";")) {
				// 7 and 4 are the lengths of "column:" and "row:".
				if (part.StartsWith("column:", StringComparison.OrdinalIgnoreCase))
					columnPath = part.Substring(7).Trim();
				else if (part.StartsWith("row:", StringComparison.OrdinalIgnoreCase))
					rowPath = part.Substring(4).Trim();
			}
			if (columnPath == null || rowPath == null)
				throw new DataException("JSONConnection", "JSONFormat JSONRows needs a JSONPath of the form 'column:$.path;row:$.path'.");
			string[] rowSegments = ParsePath(rowPath);
			Table t = NewTable(rowPath, rowSegments, fileName);
			foreach (Node doc in docs) {
				List<string> names = new List<string>();
				foreach (Node column in Select(doc, ParsePath(columnPath)))
					names.Add(TypeOf(column) == "object" && column.Element("name") != null ? column.Element("name").Value : column.Value);
				foreach (Node row in Select(doc, rowSegments)) {
					Dictionary<string, object> values = new Dictionary<string, object>();
					int i = 0;
					foreach (Node item in row.Elements()) {
						// Row items past the last column name are dropped, and missing items leave
						// their column null.
						if (i < names.Count)
							Flatten(t, item, names[i], rowPath + "[" + i + "]", values, null, false, t.RawRows.Count < rowScanDepth);
						i++;
					}
					t.RawRows.Add(values);
				}
			}
			Finish(t);
			return t;
		}

		private IEnumerable<Node> Load(string uri) {
			string text;
			if (uri.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || uri.StartsWith("https://", StringComparison.OrdinalIgnoreCase)) {
				using (WebClient client = new WebClient()) {
					client.Encoding = Encoding.UTF8;
					text = client.DownloadString(uri);
				}
			} else {
				string path = Environment.ExpandEnvironmentVariables(uri.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? uri.Substring(7) : uri);
				if (!File.Exists(path))
					throw new DataException("JSONConnection", MessageFormatter.Format("The file '{0}' could not be found.", new object[] { path }));
				// Charset applies to files only and defaults to UTF-8; HTTP responses are always
				// read as UTF-8.
				text = File.ReadAllText(path, Encoding.GetEncoding(PlatformFilter.ValueOrDefault(settings.Get("Charset"), "UTF-8")));
			}
			List<Node> docs = new List<Node>();
			// Each non-blank line is one document. All lines become items of one root array, so
			// "$" makes every line a row.
			if (PlatformFilter.EqualsIgnoreCase(settings.Get("JSONFormat"), "LDJSON")) {
				Node root = new Node("array", null, null);
				foreach (string line in text.Split('\n'))
					if (line.Trim().Length > 0)
						root.Elements().Add(Parse(line, uri));
				docs.Add(root);
			} else {
				docs.Add(Parse(text, uri));
			}
			return docs;
		}

		private static Node Parse(string text, string uri) {
			DocumentStream stream = new DocumentStream();
			try {
				stream.ReadInput(text, new ItemList<string>());
			} catch (SharePointConnector.ParseException ex) {
				throw new DataException("JSONConnection", MessageFormatter.Format("The document at '{0}' is not valid JSON: {1}", new object[] { uri, ex.Message }), ex);
			}
			return stream.Root;
		}

		/// <summary>
		/// Without a JSONPath: a root array is the one table; otherwise each top-level array is a
		/// table, and with none the root object is a table of one row.
		/// </summary>
		private static List<string> DefaultPaths(Node root) {
			List<string> paths = new List<string>();
			// Names use the bracket form so that a name with dots stays one segment: {"a.b":[...]}
			// gives "$['a.b']".
			if (TypeOf(root) == "object")
				foreach (Node child in root.Elements())
					if (TypeOf(child) == "array")
						paths.Add("$['" + NameOf(child) + "']");
			if (paths.Count == 0)
				paths.Add("$");
			return paths;
		}

		/// <summary>
		/// Splits a JSONPath into names: ".name", "['name']" and "[n]" (as "#n"); "[*]" adds nothing,
		/// since arrays on the way are always entered.
		/// </summary>
		internal static string[] ParsePath(string path) {
			if (!path.StartsWith("$"))
				throw new DataException("JSONConnection", MessageFormatter.Format("Invalid JSONPath '{0}': a JSONPath starts with '$'.", new object[] { path }));
			List<string> segs = new List<string>();
			int i = 1;
			while (i < path.Length) {
				if (path[i] == '.') {
					int end = i + 1;
					while (end < path.Length && path[end] != '.' && path[end] != '[')
						end++;
					// Rejects "..", a trailing '.' and a '.' directly before '['.
					if (end == i + 1)
						throw new DataException("JSONConnection", MessageFormatter.Format("Invalid JSONPath '{0}': empty name at position {1}.", new object[] { path, i }));
					segs.Add(path.Substring(i + 1, end - i - 1));
					i = end;
				} else if (path[i] == '[') {
					int end = path.IndexOf(']', i);
					if (end < 0)
						throw new DataException("JSONConnection", MessageFormatter.Format("Invalid JSONPath '{0}': '[' without ']'.", new object[] { path }));
					string inner = path.Substring(i + 1, end - i - 1).Trim();
					int index;
					// The quotes are removed with no unescaping. The first ']' ends the selector,
					// so a quoted name cannot contain ']'.
					if (inner.Length > 1 && (inner[0] == '\'' || inner[0] == '"'))
						segs.Add(inner.Substring(1, inner.Length - 2));
					else if (Int32.TryParse(inner, out index))
						segs.Add("#" + index);
					else if (inner != "*")
						throw new DataException("JSONConnection", MessageFormatter.Format("Invalid JSONPath '{0}': unknown selector '{1}'.", new object[] { path, inner }));
					i = end + 1;
				} else {
					throw new DataException("JSONConnection", MessageFormatter.Format("Invalid JSONPath '{0}' at position {1}.", new object[] { path, i }));
				}
			}
			return segs.ToArray();
		}

		private static IEnumerable<Node> Expand(Node node) {
			if (TypeOf(node) == "array")
				return node.Elements();
			return new Node[] { node };
		}

		private static List<Node> Select(Node start, string[] segs) {
			List<Node> current = new List<Node>();
			current.Add(start);
			foreach (string seg in segs) {
				List<Node> next = new List<Node>();
				foreach (Node node in current) {
					// An index applies only to arrays; an index out of range selects nothing.
					if (seg.StartsWith("#") && TypeOf(node) == "array") {
						int index = Int32.Parse(seg.Substring(1));
						int i = 0;
						foreach (Node item in node.Elements())
							if (i++ == index)
								next.Add(item);
						continue;
					}
					// Arrays on the way are entered, so "$.orders.items" collects the items of
					// every order.
					foreach (Node n in Expand(node))
						foreach (Node child in n.Elements())
							if (NameOf(child) == seg)
								next.Add(child);
				}
				current = next;
			}
			List<Node> rows = new List<Node>();
			// A selected array gives its items as rows: "$.orders" on {"orders":[{},{}]} gives two
			// rows.
			foreach (Node node in current)
				rows.AddRange(Expand(node));
			return rows;
		}

		private static string TypeOf(Node e) {
			return e.Type;
		}

		private static string NameOf(Node e) {
			return e.Name;
		}

		private Table NewTable(string path, string[] segs, string fileName) {
			Table t = new Table();
			t.JsonPath = path;
			t.Name = fileName;
			// The table name is the last non-index segment ("$.store.book[0]" gives "book"), or
			// the file name when there is none.
			for (int i = segs.Length - 1; i >= 0; i--) {
				if (!segs[i].StartsWith("#")) {
					t.Name = segs[i];
					break;
				}
			}
			return t;
		}

		private void AddRow(Table t, Node e, string prefix, Dictionary<string, object> row) {
			// rowRoot makes the row's own object flatten even with FlattenObjects false. A column
			// first seen after rowScanDepth rows is never registered, so Finish drops its values.
			Flatten(t, e, prefix, t.JsonPath, row, null, true, t.RawRows.Count < rowScanDepth);
			t.RawRows.Add(row);
		}

		/// <summary>
		/// FlattenedDocuments: each element of path level joined with the elements of the next path
		/// found under it; an element with none still gives its row.
		/// </summary>
		private void JoinRows(Table t, List<string> paths, List<string[]> segments, int level, Node e, Dictionary<string, object> parentRow) {
			// The row is a copy, so sibling children do not share values. A child's column
			// overwrites a parent column of the same name.
			Dictionary<string, object> row = new Dictionary<string, object>(parentRow);
			string next = level + 1 < paths.Count ? paths[level + 1] : null;
			// Nested levels are prefixed by the last segment of their path, such as "items.price".
			string prefix = level == 0 ? null : segments[level][segments[level].Length - 1];
			// The next path is left out here because its elements are joined as rows below, not
			// stored as JSON text.
			Flatten(t, e, prefix, paths[level], row, next, true, t.RawRows.Count < rowScanDepth);
			List<Node> children = next == null ? new List<Node>() : Select(e, Relative(segments[level], segments[level + 1]));
			// An element without children still gives its row.
			if (children.Count == 0) {
				t.RawRows.Add(row);
				return;
			}
			foreach (Node child in children)
				JoinRows(t, paths, segments, level + 1, child, row);
		}

		private void EmitRelational(List<Table> tables, List<string> paths, List<string[]> segments, int[] parents, int i, Node e, int parentId) {
			Table t = tables[i];
			// _id is the 1-based position of the row in this table, across all documents and
			// parents.
			int id = t.RawRows.Count + 1;
			Dictionary<string, object> row = new Dictionary<string, object>();
			Register(t, "_id", t.JsonPath, true);
			row["_id"] = (decimal)id;
			if (parents[i] >= 0) {
				Register(t, t.ParentName + "_id", t.ParentPath, true);
				row[t.ParentName + "_id"] = (decimal)parentId;
			}
			string skip = null;
			for (int c = 0; c < paths.Count; c++)
				if (parents[c] == i)
					skip = paths[c];
			Flatten(t, e, null, t.JsonPath, row, skip, true, t.RawRows.Count < rowScanDepth);
			t.RawRows.Add(row);
			// Children are emitted after this row is added, under the id it was given.
			for (int c = 0; c < paths.Count; c++)
				if (parents[c] == i)
					foreach (Node child in Select(e, Relative(segments[i], segments[c])))
						EmitRelational(tables, paths, segments, parents, c, child, id);
		}

		private static string[] Relative(string[] parent, string[] child) {
			// For example, ["orders"] and ["orders","items"] give ["items"].
			string[] rel = new string[child.Length - parent.Length];
			Array.Copy(child, parent.Length, rel, 0, rel.Length);
			return rel;
		}

		private static void Register(Table t, string column, string path, bool scan) {
			// With scan false a new column is not registered.
			if (scan && !t.Columns.Contains(column)) {
				t.Columns.Add(column);
				t.Paths.Add(path);
			}
		}

		/// <summary>
		/// Puts the values of node into row under column names built from prefix; the property at
		/// skipPath (a nested path read on its own) is left out.
		/// </summary>
		private void Flatten(Table t, Node node, string name, string path, Dictionary<string, object> row, string skipPath, bool rowRoot, bool scan) {
			string type = TypeOf(node);
			if (type == "object" && (rowRoot || flattenObjects)) {
				foreach (Node child in node.Elements()) {
					string childName = NameOf(child);
					string childPath = path + "." + childName;
					// The skip path may be written in either form, so both are compared.
					if (childPath == skipPath || path + "['" + childName + "']" == skipPath)
						continue;
					Flatten(t, child, name == null ? childName : name + "." + childName, childPath, row, skipPath, false, scan);
				}
				return;
			}
			// Only the first FlattenArrays items get columns. For example, FlattenArrays 2 on tags
			// [x,y,z] gives "tags.0" and "tags.1", and z is dropped.
			if (type == "array" && flattenArrays > 0 && !rowRoot) {
				int i = 0;
				foreach (Node item in node.Elements()) {
					if (i >= flattenArrays)
						break;
					Flatten(t, item, name + "." + i, path + "[" + i + "]", row, skipPath, false, scan);
					i++;
				}
				return;
			}
			// A scalar row gives a column "value", so "$.tags" on ["a","b"] gives two rows in one
			// column.
			string column = name ?? "value";
			Register(t, column, path, scan);
			object value;
			if (type == "object" || type == "array")
				value = ToJson(node);
			else if (type == "number")
				value = ParseNumber(node.Value);
			else if (type == "boolean")
				value = node.Value == "true";
			else if (type == "null")
				value = null;
			else
				value = node.Value;
			row[column] = value;
		}

		private static object ParseNumber(string text) {
			decimal d;
			if (Decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
				return d;
			return Double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		private static string ToJson(Node node) {
			StringBuilder json = new StringBuilder();
			WriteJson(json, node);
			return json.ToString();
		}

		private static void WriteJson(StringBuilder json, Node node) {
			if (node.Type == "object" || node.Type == "array") {
				json.Append(node.Type == "object" ? '{' : '[');
				for (int i = 0; i < node.Elements().Count; i++) {
					if (i > 0)
						json.Append(',');
					if (node.Type == "object")
						WriteString(json, node.Elements()[i].Name).Append(':');
					WriteJson(json, node.Elements()[i]);
				}
				json.Append(node.Type == "object" ? '}' : ']');
			} else if (node.Type == "string") {
				WriteString(json, node.Value);
			} else {
				json.Append(node.Type == "null" ? "null" : node.Value);
			}
		}

		private static StringBuilder WriteString(StringBuilder json, string text) {
			json.Append('"');
			foreach (char c in text) {
				if (c == '"' || c == '\\')
					json.Append('\\').Append(c);
				else if (c < ' ')
					json.Append("\\u").Append(((int)c).ToString("x4"));
				else
					json.Append(c);
			}
			return json.Append('"');
		}

		/// <summary>
		/// Gives each column the type its scanned values share (TypeDetectionScheme RowScan), or
		/// VARCHAR (None), and converts every row's values to it.
		/// </summary>
		private void Finish(Table t) {
			int n = t.Columns.Count;
			int[] types = new int[n];
			bool detect = !PlatformFilter.EqualsIgnoreCase(settings.Get("TypeDetectionScheme"), "None");
			for (int c = 0; c < n; c++) {
				List<object> scanned = new List<object>();
				// Only non-null values in the first rowScanDepth rows decide the type.
				for (int r = 0; r < t.RawRows.Count && r < rowScanDepth; r++) {
					object v;
					if (t.RawRows[r].TryGetValue(t.Columns[c], out v) && v != null)
						scanned.Add(v);
				}
				// TypeDetectionScheme None makes every column VARCHAR.
				types[c] = detect ? (int)Infer(scanned) : (int)DataType.VARCHAR;
			}
			t.Rows = new List<object[]>();
			foreach (Dictionary<string, object> raw in t.RawRows) {
				object[] row = new object[n];
				for (int c = 0; c < n; c++) {
					object v;
					row[c] = raw.TryGetValue(t.Columns[c], out v) ? Convert(v, types[c]) : null;
				}
				t.Rows.Add(row);
			}
			t.Infos = new ColumnInfo[n];
			for (int c = 0; c < n; c++) {
				Hashtable extra = new Hashtable(StringComparer.OrdinalIgnoreCase);
				extra["xPath"] = t.Paths[c];
				bool key = t.Columns[c] == "_id";
				t.Infos[c] = new ColumnInfo(c, "CData", "JSON", t.Name, t.Columns[c], types[c], 0, types[c] == (int)DataType.VARCHAR ? 2000 : 0, 0, 0, false, false, false, !key, true, key, false, null, null, extra);
			}
		}

		private static DataType Infer(List<object> values) {
			// A column with no scanned values is VARCHAR.
			if (values.Count == 0)
				return DataType.VARCHAR;
			bool allBool = true, allNumber = true, allInt = true, allLong = true, allDate = true;
			foreach (object v in values) {
				allBool &= v is bool;
				allNumber &= v is decimal || v is double;
				allInt &= v is decimal && (decimal)v == Decimal.Truncate((decimal)v) && (decimal)v >= Int32.MinValue && (decimal)v <= Int32.MaxValue;
				allLong &= v is decimal && (decimal)v == Decimal.Truncate((decimal)v) && (decimal)v >= Int64.MinValue && (decimal)v <= Int64.MaxValue;
				DateTime dt;
				// The value needs at least 10 characters and a leading digit, so short numeric
				// strings like "12" are not taken as dates.
				allDate &= v is string && ((string)v).Length >= 10 && Char.IsDigit(((string)v)[0]) && DateTime.TryParse((string)v, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out dt);
			}
			// The order matters. 3 and 4 give INT; 3 and 5000000000 give BIGINT; 3 and 2.5 give
			// DOUBLE; a number mixed with a string gives VARCHAR.
			if (allBool) return DataType.BIT;
			if (allInt) return DataType.INT;
			if (allLong) return DataType.BIGINT;
			if (allNumber) return DataType.DOUBLE;
			if (allDate) return DataType.TIMESTAMP;
			return DataType.VARCHAR;
		}

		/// <summary>
		/// A value in the column's type; a value that does not fit (in rows past the scan) stays text.
		/// </summary>
		private static object Convert(object v, int type) {
			if (v == null)
				return null;
			// A decimal with a fraction still converts to INT or BIGINT, because System.Convert
			// rounds it (2.5 becomes 2). Only values that throw, such as text or out-of-range
			// numbers, stay text.
			try {
				switch ((DataType)type) {
					case DataType.BIT: return System.Convert.ToBoolean(v);
					case DataType.INT: return System.Convert.ToInt32(v);
					case DataType.BIGINT: return System.Convert.ToInt64(v);
					case DataType.DOUBLE: return System.Convert.ToDouble(v);
					case DataType.TIMESTAMP: return DateTime.Parse((string)v, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
				}
			} catch (Exception) {
			}
			// Decimals become invariant text as written, so 1.50 stays "1.50".
			return v is decimal ? ((decimal)v).ToString(CultureInfo.InvariantCulture) : System.Convert.ToString(v, CultureInfo.InvariantCulture);
		}
	}
}
