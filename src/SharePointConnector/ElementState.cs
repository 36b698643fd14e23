using System.Collections.Generic;

namespace SharePointConnector
{
    /// <summary>
    /// The rows a streaming parser builds. h(path) opens a row at a path and h() closes it; values
    /// go into the open row (D with a column name, y with the name taken from the path), or, with no
    /// row open, into the outer values that J() turns into a row of their own. Closed rows wait until
    /// T() takes them (o() tells whether one waits); y() is the column map (name to position) that
    /// all rows share. Column names follow the mode (D(int)): the full path (ipj), or the path below
    /// the row with its steps joined by "." (ipk, the default; f(char) sets another joint); ipl is
    /// ipk with the attributes of the row's own element named without their "@".
    /// </summary>
    internal class ElementState
    {
        public static int ipj { get { return 0; } }
        public static int ipk { get { return 1; } }
        public static int ipl { get { return 2; } }

        private int mode = ElementState.ipk;
        private int depth;
        private char separator = '.';
        private bool flatten;
        private string elementName;
        private string rowPath = "";
        private bool open;
        private ObjectList row;
        private ObjectList outer = new ObjectList();
        private readonly Queue<ObjectList> done = new Queue<ObjectList>();
        private PropertyDictionary columns = new PropertyDictionary();
        private readonly ValueMap<string, string> flattened = new ValueMap<string, string>();

        /// <summary>Sets how column names are made from paths.</summary>
        public void D(int mode) { this.mode = mode; }

        /// <summary>Keeps only values this many levels below the row (0 keeps all).</summary>
        public void y(int depth) { this.depth = depth; }

        /// <summary>The character that joins the steps of a column name made from a path.</summary>
        public void f(char separator) { this.separator = separator; }

        /// <summary>Flattening: names of nested values join their steps with "." and are listed in f().</summary>
        public void T(bool on) { flatten = on; }

        /// <summary>The flattened columns with the paths they came from.</summary>
        public ValueMap<string, string> f() { return flattened; }

        /// <summary>A column that receives the name of each row's element.</summary>
        public void o(string name) { elementName = name; }

        /// <summary>The path of the open row ("" when none is open).</summary>
        public string D() { return open ? rowPath : ""; }

        public bool K() { return open; }

        /// <summary>True when a closed row waits to be taken.</summary>
        public bool o() { return done.Count > 0; }

        /// <summary>Opens a row at path, closing the one open (dropped when nothing was set in it).</summary>
        public void h(string path)
        {
            if (open && row.o() == 0) open = false;
            h();
            rowPath = path ?? "";
            row = new ObjectList();
            open = true;
            if (!AttributeMatcher.IsNullOrEmpty(elementName))
            {
                Set(row, elementName, LastStep(rowPath));
            }
        }

        /// <summary>Closes the open row; it waits until T() takes it.</summary>
        public void h()
        {
            if (!open) return;
            done.Enqueue(row);
            row = null;
            open = false;
        }

        /// <summary>Turns the outer values into a waiting row.</summary>
        public void J()
        {
            done.Enqueue(outer);
            outer = new ObjectList();
        }

        /// <summary>Drops the value kept for a path in the open row (it is gathered elsewhere now).</summary>
        public void J(string path)
        {
            string name = ColumnName(path);
            if (open && columns.ContainsKey(name) && (int)columns.Get(name) < row.o())
            {
                row.f((int)columns.Get(name), null);
            }
        }

        /// <summary>Takes the next waiting row.</summary>
        public ObjectList T() { return done.Count > 0 ? done.Dequeue() : null; }

        /// <summary>The column map of the rows: name to position.</summary>
        public PropertyDictionary y() { return columns; }

        /// <summary>Replaces the column map.</summary>
        public void K(PropertyDictionary columns) { this.columns = columns; }

        /// <summary>Sets a value under a column name (from the path when name is null).</summary>
        public void D(string path, string name, string value)
        {
            Set(open ? row : outer, name ?? ColumnName(path), value);
        }

        /// <summary>Sets a value of the open row under the name its path gives.</summary>
        public void y(string path, string value)
        {
            if (depth > 0 && Depth(path) - Depth(rowPath) > depth) return;
            string name = ColumnName(path);
            if (flatten && !name.Equals(LastStep(path)))
            {
                flattened.MI(name, path);
            }
            Set(open ? row : outer, name, value);
        }

        /// <summary>Forgets all rows, values and columns.</summary>
        public void e()
        {
            open = false;
            row = null;
            rowPath = "";
            outer = new ObjectList();
            done.Clear();
            columns = new PropertyDictionary();
            flattened.Clear();
        }

        private void Set(ObjectList target, string name, string value)
        {
            if (!columns.ContainsKey(name))
            {
                columns.J(name, columns.D());
            }
            target.f((int)columns.Get(name), value);
        }

        private string ColumnName(string path)
        {
            path = path ?? "";
            if (mode == ElementState.ipj) return path;
            string rest;
            if (rowPath.Length > 0 && path == rowPath) rest = LastStep(path);
            else if (rowPath.Length > 0 && path.StartsWith(rowPath)) rest = path.Substring(rowPath.Length).TrimStart('/');
            else rest = path.TrimStart('/');
            if (mode == ElementState.ipl && rest.StartsWith("@")) rest = rest.Substring(1);
            return rest.Replace('/', flatten ? '.' : separator);
        }

        private static string LastStep(string path)
        {
            int cut = System.Math.Max(path.LastIndexOf('/'), path.LastIndexOf('@'));
            return cut < 0 ? path : path.Substring(cut + 1);
        }

        private static int Depth(string path)
        {
            int n = 0;
            foreach (char c in path ?? "") if (c == '/' || c == '@') n++;
            return n;
        }
    }
}
