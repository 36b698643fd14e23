using System.Collections.Generic;

namespace SharePointConnector
{
    /// <summary>
    /// A container of a JSON record kept whole: J(path) starts it, q(name)/L(name) open an object
    /// or an array in it (the name is used as the key inside an object), p(name, value) adds a
    /// value, C()/e() close an object/array. b() tells when it is complete, p() and L() give its
    /// path and its JSON text, m() forgets it; h() is true while nothing is kept and n() is the depth.
    /// </summary>
    internal class IndexTracker
    {
        private bool active;
        private string path = "";
        private readonly TextBuffer json = new TextBuffer();
        private readonly List<bool> objects = new List<bool>();
        private readonly List<bool> empty = new List<bool>();

        public bool h() { return !active; }

        public void J(string path)
        {
            m();
            this.path = path;
            active = true;
        }

        public void q(string name) { Open(name, true); }

        public void L(string name) { Open(name, false); }

        public void C() { Close('}'); }

        public void e() { Close(']'); }

        public void p(string name, string value)
        {
            Key(name);
            json.Append(value == null ? "null" : IsLiteral(value) ? value : Quote(value));
        }

        public bool b() { return active && objects.Count == 0 && json.Length() > 0; }

        public string p() { return path; }

        public string L() { return json.ToString(); }

        public int n() { return objects.Count; }

        public void m()
        {
            active = false;
            path = "";
            json.SetLength(0);
            objects.Clear();
            empty.Clear();
        }

        private void Open(string name, bool isObject)
        {
            Key(name);
            json.Append(isObject ? '{' : '[');
            objects.Add(isObject);
            empty.Add(true);
        }

        private void Close(char bracket)
        {
            if (objects.Count == 0) return;
            json.Append(bracket);
            objects.RemoveAt(objects.Count - 1);
            empty.RemoveAt(empty.Count - 1);
        }

        private void Key(string name)
        {
            int top = objects.Count - 1;
            if (top < 0) return;
            if (!empty[top]) json.Append(',');
            empty[top] = false;
            if (objects[top]) json.Append(Quote(name ?? ""));
            if (objects[top]) json.Append(':');
        }

        private static bool IsLiteral(string value)
        {
            if (value == null || value == "true" || value == "false" || value == "null") return true;
            double number;
            return value.Length > 0 && (char.IsDigit(value[0]) || value[0] == '-') && double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out number);
        }

        private static string Quote(string value)
        {
            return "\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }
    }
}
