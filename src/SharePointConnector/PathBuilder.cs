using System.Collections.Generic;

namespace SharePointConnector
{
    /// <summary>
    /// The element path of a streaming parser ("/a/b[1]/c@x"), kept as a stack of pieces: a name
    /// ("/c"), an index ("[1]"), an attribute ("@x"), a raw piece or an empty one. i() drops the
    /// last piece. With escaping on (s(true)), "\", "/" and "[" inside names get a backslash, and
    /// an escaped "/" does not count as a separator. The static helpers compare and edit paths.
    /// </summary>
    internal class PathBuilder
    {
        private readonly TextBuffer text = new TextBuffer();
        private readonly List<int> starts = new List<int>();
        private readonly StringPool pool;
        private bool escape;

        public PathBuilder(StringPool pool)
        {
            this.pool = pool;
        }

        /// <summary>The buffer holding the path; it changes as the path does.</summary>
        public TextBuffer w() { return text; }

        public override string ToString() { return pool != null ? pool.Intern(text) : text.ToString(); }

        /// <summary>Pushes an element name.</summary>
        public void f(string name) { Push("/" + (escape ? PathBuilder.D(name, true) : name)); }

        /// <summary>Pushes text as it is (a whole path, or "[n]/name").</summary>
        public void o(string raw) { Push(raw); }

        /// <summary>Pushes a position.</summary>
        public void p(int index) { Push("[" + index + "]"); }

        /// <summary>Pushes an attribute name.</summary>
        public void a(string name) { Push("@" + name); }

        /// <summary>Pushes an empty piece, so a later i() has something to drop.</summary>
        public void C() { Push(""); }

        /// <summary>Drops the last piece.</summary>
        public void i()
        {
            if (starts.Count == 0) return;
            text.SetLength(starts[starts.Count - 1]);
            starts.RemoveAt(starts.Count - 1);
        }

        /// <summary>Clears the path.</summary>
        public void f()
        {
            text.SetLength(0);
            starts.Clear();
        }

        /// <summary>The length of the path.</summary>
        public int y() { return text.Length(); }

        /// <summary>The number of pieces.</summary>
        public int s() { return starts.Count; }

        public void s(bool escapeNames) { escape = escapeNames; }

        /// <summary>True when the path is the given one.</summary>
        public bool b(string path) { return PathBuilder.o(text.ToString(), path); }

        /// <summary>True when the path holds the wildcard (it was replaced by a pattern).</summary>
        public bool m() { return text.ToString().IndexOf(XmlStreamBase.WildcardToken) >= 0; }

        /// <summary>True when the path holds a position.</summary>
        public bool p() { return text.ToString().IndexOf('[') >= 0; }

        /// <summary>
        /// Replaces the path by a pattern of the same depth (a wildcard path); the last piece becomes
        /// the pattern's last step, so i() still returns to the parent.
        /// </summary>
        public void m(string pattern)
        {
            int last = LastSeparator(pattern, escape);
            if (last < 0) last = 0;
            while (starts.Count > 0 && starts[starts.Count - 1] >= last) starts.RemoveAt(starts.Count - 1);
            starts.Add(last);
            text.SetLength(0);
            text.Append(pattern);
        }

        private void Push(string piece)
        {
            starts.Add(text.Length());
            text.Append(piece);
        }

        /// <summary>True when both paths are the same (null counts as "").</summary>
        public static bool o(string a, string b) { return string.Equals(a ?? "", b ?? ""); }

        /// <summary>True when path and pattern have as many steps (a pattern ending in the wildcard stays one level deep).</summary>
        public static bool o(string path, string pattern, bool escaped) { return Depth(path, escaped) == Depth(pattern, escaped); }

        /// <summary>True when the last step of the path is the wildcard.</summary>
        public static bool f(string path, bool escaped)
        {
            if (path == null || !path.EndsWith(XmlStreamBase.WildcardToken)) return false;
            int last = LastSeparator(path, escaped);
            return last >= 0 && last == path.Length - 1 - XmlStreamBase.WildcardToken.Length;
        }

        /// <summary>The path with its wildcard last step replaced by name.</summary>
        public static string T(string path, string name, bool escaped)
        {
            if (!PathBuilder.f(path, escaped)) return path;
            return path.Substring(0, path.Length - XmlStreamBase.WildcardToken.Length) + (escaped ? PathBuilder.D(name, true) : name);
        }

        /// <summary>True when one of the paths (or patterns with the wildcard) of the list is the path.</summary>
        public static bool T(ObjectList2 paths, string path)
        {
            for (int i = 0; i < paths.D(); i++)
            {
                string candidate = (string)paths.D(i);
                if (PathBuilder.o(candidate, path)) return true;
                if (candidate.IndexOf(XmlStreamBase.WildcardToken) >= 0 && AttributeMatcher.Jq(candidate, path, false) && PathBuilder.o(path, candidate, false)) return true;
            }
            return false;
        }

        /// <summary>A name as one step: with escaping, "\", "/" and "[" get a backslash.</summary>
        public static string D(string name, bool escaped)
        {
            if (!escaped || name == null) return name;
            return name.Replace("\\", "\\\\").Replace("/", "\\/").Replace("[", "\\[");
        }

        /// <summary>The parent of a path ("" for a first-level path).</summary>
        public static string y(string path, bool escaped)
        {
            int last = LastSeparator(path, escaped);
            return last <= 0 ? "" : path.Substring(0, last);
        }

        private static int LastSeparator(string path, bool escaped)
        {
            for (int i = (path ?? "").Length - 1; i >= 0; i--)
            {
                if (path[i] == '/' && !(escaped && IsEscaped(path, i))) return i;
            }
            return -1;
        }

        private static int Depth(string path, bool escaped)
        {
            int n = 0;
            for (int i = 0; i < (path ?? "").Length; i++)
            {
                if (path[i] == '/' && !(escaped && IsEscaped(path, i))) n++;
            }
            return n;
        }

        private static bool IsEscaped(string path, int index)
        {
            int slashes = 0;
            for (int i = index - 1; i >= 0 && path[i] == '\\'; i--) slashes++;
            return slashes % 2 == 1;
        }
    }
}
