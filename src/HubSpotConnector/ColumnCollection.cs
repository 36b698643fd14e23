using System.Collections.Generic;
using EvdeFen.Sql;

namespace HubSpotConnector
{
    /// <summary>
    /// The columns of one or more tables: Find finds one by name (without regard to case), Get gives
    /// one by position and ToArray all of them, GetCount is the count and AddRange adds more.
    /// </summary>
    internal class ColumnCollection : IndexedColumns<ColumnInfo>
    {
        private readonly List<ColumnInfo> columns = new List<ColumnInfo>();

        public ColumnCollection()
        {
        }

        public ColumnCollection(ColumnInfo[] columns)
        {
            AddRange(columns);
        }

        public ColumnInfo Find(string name)
        {
            foreach (ColumnInfo column in columns)
                if (StringUtil.EqualsIgnoreCase(column.GetColumnName(), name)) return column;
            return null;
        }

        public ColumnInfo Get(int index) => columns[index];

        public ColumnInfo[] ToArray() => columns.ToArray();

        public void AddRange(ColumnInfo[] more)
        {
            if (more != null) columns.AddRange(more);
        }

        public void AddRange(ColumnCollection more) => AddRange(more.ToArray());

        /// <summary>An attribute of the named column (null when there is no such column).</summary>
        public string GetAttribute(string name, string attribute) => Find(name)?.GetExtraInfo(attribute);

        public int GetCount() => columns.Count;
    }
}
