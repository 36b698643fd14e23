/*
 * Models a parsed krb5 configuration as a tree. Krb5ConfigHandler receives parser callbacks,
 * builds Krb5Section objects that each hold Krb5Entry key/value pairs and child sections, and
 * keeps finished top-level sections by name. KerberosSettings looks up the "realms" section and
 * calls FindValues to collect kdc entries. IntermediateRealm is a plain realm, host and port
 * triple used for cross-realm options.
 */
using dgp220t;

namespace MongoDBDataProvider.Kerberos
{
    /// <summary>
    /// Fields are stored exactly as given. KerberosSettings supplies 88 for Port when no port entry
    /// exists.
    /// </summary>
    internal class IntermediateRealm
    {
        public string Realm;
        public string Host;
        public int Port;

        public IntermediateRealm(string realm, string host, int port)
        {
            Realm = realm;
            Host = host;
            Port = port;
        }
    }

    /// <summary>
    /// Builds the section tree from parser callbacks: BeginSection opens a section, EndSection closes one, SetKey
    /// supplies a key and SetValue its value.
    /// </summary>
    internal sealed class Krb5ConfigHandler : IConfigParserEvents
    {
        /// <summary>
        /// keys receives each SetKey value. BeginSection(null) and SetValue each take one back with
        /// keys.d(), so every unnamed section and every value uses up one key.
        /// </summary>
        private epk<string> keys;
        private epk<Krb5Section> sections;
        private ItemMap<string, Krb5Section> rootSections;

        public Krb5ConfigHandler()
        {
            keys = new epk<string>();
            sections = new epk<Krb5Section>();
            rootSections = new ItemMap<string, Krb5Section>();
        }

        /// <summary>
        /// A null name means the section is named after a key taken from keys, so a SetKey call
        /// must come before it.
        /// </summary>
        public void BeginSection(string name)
        {
            if (name == null)
            {
                string key = keys.d();
                Krb5Section section = new Krb5Section(key);
                sections.p(section);
            }
            else
            {
                Krb5Section section = new Krb5Section(name);
                sections.p(section);
            }
        }

        /// <summary>
        /// When sections.O() is 1, the section taken by sections.d() goes into rootSections under
        /// its name. Otherwise it is added as a child of the section that sections.Y() returns
        /// after that removal.
        /// </summary>
        public void EndSection()
        {
            int depth = sections.O();
            if (depth == 1)
            {
                Krb5Section section = sections.d();
                rootSections.O(section.GetName(), section);
            }
            else
            {
                Krb5Section child = sections.d();
                Krb5Section parent = sections.Y();
                parent.AddChild(child);
            }
        }

        public void SetKey(string key)
        {
            keys.p(key);
        }

        /// <summary>
        /// A value is stored under the most recent key in the innermost open section, so SetKey must
        /// come before each SetValue.
        /// </summary>
        public void SetValue(string value)
        {
            string key = keys.d();
            Krb5Section section = sections.Y();
            section.AddEntry(key, value);
        }

        /// <summary>
        /// Only top-level sections are found here. Nested ones are reached through GetChildren or
        /// FindValues. A null name gives null.
        /// </summary>
        public Krb5Section GetSection(string name)
        {
            if (name == null)
            {
                return null;
            }
            return rootSections.T(name);
        }
    }

    /// <summary>
    /// Entries may repeat a key, so one realm can hold several kdc values.
    /// </summary>
    internal sealed class Krb5Section
    {
        private string name;
        private ItemList<Krb5Entry> entries;
        private ItemList<Krb5Section> children;

        public Krb5Section(string name)
        {
            this.name = name;
            entries = new ItemList<Krb5Entry>();
            children = new ItemList<Krb5Section>();
        }

        public string GetName()
        {
            return name;
        }

        public ItemList<Krb5Section> GetChildren()
        {
            return children;
        }

        public ItemList<Krb5Entry> GetEntries()
        {
            return entries;
        }

        public bool HasChildren()
        {
            return children.Mx() > 0;
        }

        public void AddEntry(string key, string value)
        {
            entries.Add(new Krb5Entry(key, value));
        }

        public void AddChild(Krb5Section child)
        {
            children.Add(child);
        }

        /// <summary>
        /// A null key finds nothing. A null sectionName collects this section's own entries.
        /// Otherwise only child sections are searched, never this section's own entries. Matches
        /// are appended to the caller's list, so duplicates stay.
        /// </summary>
        public void FindValues(string sectionName, string key, ItemList<string> results)
        {
            if (key == null)
            {
                return;
            }
            if (sectionName == null)
            {
                CollectValues(entries, key, results);
            }
            else if (HasChildren())
            {
                SearchSections(children, sectionName, key, results);
            }
        }

        /// <summary>
        /// Depth-first and case-sensitive. A section whose name equals sectionName gives its
        /// matching entries, and its children are not searched further; a section that does not
        /// match is searched recursively. Example: realms containing EXAMPLE.COM with kdc=a and
        /// kdc=b gives a, then b, for FindValues("EXAMPLE.COM", "kdc", results).
        /// </summary>
        private static void SearchSections(ItemList<Krb5Section> sections, string sectionName, string key, ItemList<string> results)
        {
            for (int i = 0; i < sections.Mx(); i++)
            {
                Krb5Section section = sections.lb(i);
                if (section.GetName().Equals(sectionName))
                {
                    CollectValues(section.GetEntries(), key, results);
                }
                else if (section.HasChildren())
                {
                    SearchSections(section.GetChildren(), sectionName, key, results);
                }
            }
        }

        /// <summary>
        /// Keys are compared with string.Equals, which is exact and case-sensitive.
        /// </summary>
        private static void CollectValues(ItemList<Krb5Entry> entries, string key, ItemList<string> results)
        {
            for (int i = 0; i < entries.Mx(); i++)
            {
                Krb5Entry entry = entries.lb(i);
                if (entry.GetKey().Equals(key))
                {
                    results.Add(entry.GetValue());
                }
            }
        }
    }

    internal sealed class Krb5Entry
    {
        private string key;
        private string value;

        public Krb5Entry(string key, string value)
        {
            this.key = key;
            this.value = value;
        }

        public string GetKey()
        {
            return key;
        }

        public string GetValue()
        {
            return value;
        }
    }
}
