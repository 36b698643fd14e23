using EvdeFen.Sql;

namespace SharePointConnector
{
    /// <summary>
    /// The parameters of a stored procedure, in catalog order.
    /// </summary>
    internal sealed class StoredProcedureInfo
    {
        private readonly ItemList<SpParameterInfo> parameters = new ItemList<SpParameterInfo>();

        public StoredProcedureInfo()
        {
        }

        public StoredProcedureInfo(SpParameterInfo[] values)
        {
            if (values != null)
            {
                foreach (SpParameterInfo value in values) parameters.Add(value);
            }
        }

        /// <summary>The parameter list itself.</summary>
        public ItemList<SpParameterInfo> a() { return parameters; }
        /// <summary>The number of parameters.</summary>
        public int r() { return parameters.GetCount(); }
        /// <summary>The parameter at a position.</summary>
        public SpParameterInfo x(int index) { return parameters.Get(index); }
        /// <summary>Adds a parameter at the end.</summary>
        public void h(SpParameterInfo value) { parameters.Add(value); }
        /// <summary>The name of the parameter at a position.</summary>
        public string i(int index) { return x(index).GetParameterName(); }
        /// <summary>The parameter at a position.</summary>
        public SpParameterInfo q(int index) { return x(index); }
        /// <summary>The parameters, in order.</summary>
        public ItemList<SpParameterInfo> D() { return parameters; }
    }
}
