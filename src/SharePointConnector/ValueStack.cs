using System.Collections.Generic;

namespace SharePointConnector
{
    /// <summary>
    /// The aggregates open while an XML stream is read: each one gathers, as XML text, the elements
    /// below the element it was opened at (p(path)). v(name), K(name, value), f(text) and T() start
    /// an element, add an attribute, add text and end an element in every open aggregate; s and o
    /// do the first two in one aggregate only. An aggregate whose elements are all ended is complete:
    /// K() tells whether one is, i() and G() give its path and text, o() removes it.
    /// </summary>
    internal class ValueStack
    {
        private readonly List<AggregateSection> entries = new List<AggregateSection>();
        private readonly List<int> depths = new List<int>();

        /// <summary>True when no aggregate is open.</summary>
        public bool q() { return entries.Count == 0; }

        /// <summary>True when an aggregate is open for the path.</summary>
        public bool J(string path)
        {
            foreach (AggregateSection entry in entries) if (entry.D() == path) return true;
            return false;
        }

        /// <summary>Opens an aggregate for the path.</summary>
        public void p(string path)
        {
            entries.Add(new AggregateSection(path, true));
            depths.Add(0);
        }

        /// <summary>The number of open aggregates.</summary>
        public int f() { return entries.Count; }

        public void v(string name)
        {
            for (int i = 0; i < entries.Count; i++) s(name, i);
        }

        public void s(string name, int index)
        {
            entries[index].v(name);
            depths[index]++;
        }

        public void K(string name, string value)
        {
            for (int i = 0; i < entries.Count; i++) o(name, value, i);
        }

        public void o(string name, string value, int index)
        {
            entries[index].w(name, value);
        }

        public void f(string text)
        {
            foreach (AggregateSection entry in entries) entry.f(text);
        }

        public void T()
        {
            for (int i = 0; i < entries.Count; i++)
            {
                if (depths[i] == 0) continue;
                entries[i].r();
                depths[i]--;
            }
        }

        /// <summary>True when an aggregate is complete.</summary>
        public bool K() { return Complete() >= 0; }

        public string i() { return entries[Complete()].D(); }

        public string G() { return entries[Complete()].ToString(); }

        public void o()
        {
            int index = Complete();
            entries.RemoveAt(index);
            depths.RemoveAt(index);
        }

        private int Complete()
        {
            for (int i = entries.Count - 1; i >= 0; i--) if (depths[i] == 0) return i;
            return -1;
        }
    }
}
