using System.Collections.Generic;
using System.Linq;
using EvdeFen.Sql;

namespace HubSpotConnector
{
    /// <summary>
    /// The parameter sets of a batch as an IResultSet2: one set per record, values by parameter name.
    /// </summary>
    internal class ParameterSets : IResultSet2
    {
        private readonly List<QueryParameterCollection> sets;
        private int current = -1;

        public ParameterSets(IEnumerable<QueryParameterCollection> sets)
        {
            this.sets = sets.ToList();
        }

        /// <summary>
        /// The position starts at -1, so the first call moves to the first set; GetString before
        /// that call fails.
        /// </summary>
        public bool YR() => ++current < sets.Count;

        public bool Next() => YR();

        public int Yd() => sets.Count;

        /// <summary>
        /// Names come from the first set only, and every set is read by the same index, so all sets
        /// must list their parameters in the same order.
        /// </summary>
        public string[] GetColumnNames() => sets.Count == 0 ? new string[0] : sets[0].Select(p => p.GetName()).ToArray();

        public int GetColumnIndex(string name)
        {
            string[] names = GetColumnNames();
            for (int i = 0; i < names.Length; i++)
                if (StringUtil.EqualsIgnoreCase(names[i].TrimStart('@'), (name ?? "").TrimStart('@'))) return i;
            return -1;
        }

        public string GetString(int index)
        {
            object value = sets[current].Get(index).GetOriginalValue();
            return value == null ? null : System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
