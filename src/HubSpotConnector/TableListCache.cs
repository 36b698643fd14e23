using System.Collections.Generic;
using EvdeFen.Sql;

namespace HubSpotConnector
{
    /// <summary>
    /// Keeps the tables its next layer lists (a new LegacyApiRequester when it has none), read once per
    /// connection; Reset forgets them.
    /// </summary>
    internal class TableListCache : ProxyIDataAccess
    {
        private TableInfo[] tables;

        public TableListCache(IDataConnection conn, IDataAccess next) : base(conn, next ?? new LegacyApiRequester(conn, null))
        {
        }

        public override TableInfo[] GetTables(string catalog, string schema, string table, string[] types)
        {
            if (tables == null) tables = _next.GetTables(catalog, schema, null, null);
            List<TableInfo> found = new List<TableInfo>();
            foreach (TableInfo info in tables)
            {
                if (!StringUtil.IsNullOrEmpty(table) && !StringUtil.EqualsIgnoreCase(info.GetTableName(), table)) continue;
                if (types != null && types.Length > 0 && !StringUtil.ContainsItem(types, info.GetTableType(), true)) continue;
                found.Add(info);
            }
            return found.ToArray();
        }

        public override void Reset()
        {
            tables = null;
            base.Reset();
        }
    }
}
