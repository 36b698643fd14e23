namespace HubSpotConnector
{
    /// <summary>
    /// A column as a schema reader finds it, before it becomes a row of column metadata.
    /// Getters: D name, L table, i schema, x catalog, v data type, r key, P read-only, o required,
    /// rP hidden, j pseudo column, U internal name, W filterable, n filter name, t aggregate,
    /// rq description, q values, e references, rr size, rB other attributes.
    /// Setters: e name, W table, S schema, v catalog, m data type, i internal name, H description,
    /// G filterable, D(name, value) an attribute.
    /// </summary>
    internal class ColumnDefinition
    {
        private string name, table, schema, catalog;
        private bool filterable;
        private readonly FormParameters attributes = new FormParameters();
        public bool K;
        public bool V;
        public bool dgq;
        public string dgo = "string";
        public string dgp;
        public string dgt;
        public string h;

        public ColumnDefinition(string name)
        {
            this.name = name;
        }

        public ColumnDefinition(string name, string table, string schema, string catalog) : this(name)
        {
            this.table = table;
            this.schema = schema;
            this.catalog = catalog;
        }

        public string D() => name;
        public void e(string value) => name = value;
        public void D(string attribute, string value) => attributes.Set(attribute, value);
        public string L() => table;
        public void W(string value) => table = value;
        public string i() => schema;
        public void S(string value) => schema = value;
        public string x() => catalog;
        public void v(string value) => catalog = value;
        public string v() => dgo;
        public void m(string value) => dgo = value;
        public bool r() => K;
        public bool P() => V;
        public bool o() => dgq;
        public bool rP() => false;
        public bool j() => false;
        public string U() => dgp;
        public void i(string value) => dgp = value;
        public bool W() => filterable;
        public void G(bool value) => filterable = value;
        public string n() => dgp;
        public string t() => (string)attributes.Get("other:aggregate");
        public string rq() => dgt;
        public void H(string value) => dgt = value;
        public string q() => (string)attributes.Get("Values");
        public string e() => h;
        public int rr() => StringUtil.ParseInt((string)attributes.Get("ColumnSize"), -1);
        public FormParameters rB() => attributes;
    }
}
