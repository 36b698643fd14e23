using System.Collections.Generic;
using EvdeFen.Sql;

namespace HubSpotConnector
{
    /// <summary>
    /// The columns of one or more tables: f finds one by name (without regard to case), i gives
    /// one by position or all of them, v is the count and i(columns) adds more.
    /// </summary>
    internal class ColumnCollection : IndexedColumns<ColumnInfo>
    {
        private readonly List<ColumnInfo> columns = new List<ColumnInfo>();

        public ColumnCollection()
        {
        }

        public ColumnCollection(ColumnInfo[] columns)
        {
            i(columns);
        }

        public ColumnInfo f(string name)
        {
            foreach (ColumnInfo column in columns)
                if (StringUtil.EqualsIgnoreCase(column.GetColumnName(), name)) return column;
            return null;
        }

        public ColumnInfo Find(string name) => f(name);

        public ColumnInfo i(int index) => columns[index];

        public ColumnInfo P(int index) => i(index);

        public ColumnInfo[] i() => columns.ToArray();

        public void i(ColumnInfo[] more)
        {
            if (more != null) columns.AddRange(more);
        }

        public void i(ColumnCollection more) => i(more.i());

        /// <summary>An attribute of the named column (null when there is no such column).</summary>
        public string MB(string name, string attribute) => f(name)?.GetExtraInfo(attribute);

        public int v() => columns.Count;
    }
}
