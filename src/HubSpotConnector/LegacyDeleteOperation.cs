using EvdeFen.Sql;

namespace HubSpotConnector
{
    /// <summary>
    /// Deletes a record of a legacy table: DELETE at the write URL of the table's endpoint and
    /// the key the WHERE gives ("key = value"); one row with the key and Success true.
    /// </summary>
    internal class LegacyDeleteOperation : ConnectorBase, ConnectorBase2
    {
        public void Execute(IConnectionSettings d)
        {
            LoadSettings(d);
            ColumnInfo key = System.Array.Find(ColumnMapper.GetTableColumnArray(DataConnection, TableName), c => c.GetIsKey());
            string id = key == null ? null : ColumnMapper.FindCriteriaValue(Query.GetStatement().GetCriteria(), key.GetColumnName());
            StringUtil.RequireValue(id, "The key of the record to delete must be given as " + (key == null ? "its key" : key.GetColumnName()) + " = value.");
            Parameters.SetValue("url", LegacyDeleteOperation.Url(DataConnection, TableName) + "/" + StringUtil.UrlEncode(id));
            Parameters.SetValue("requesttype", "DELETE");
            Context.ExecuteForRows(new HubSpotPagedExecutor(), Parameters, Context.NewRow());
            Context.SetColumnValue(key.GetColumnName(), id);
            Context.SetColumnValue("Success", "true");
            Context.WriteRow();
        }

        /// <summary>The write URL of the table's endpoint (its columns' other:endpoint, else its name).</summary>
        internal static string Url(IDataConnection conn, string table)
        {
            ColumnInfo[] columns = ColumnMapper.GetTableColumnArray(conn, table);
            string endpoint = StringUtil.Coalesce(columns.Length > 0 ? columns[0].GetExtraInfo("other:endpoint") : null, table);
            EndpointCatalog.EndpointKind kind;
            string url = System.Enum.TryParse(endpoint, true, out kind) ? EndpointCatalog.GetUrl(kind) : null;
            if (StringUtil.IsNullOrEmpty(url)) throw new ConnectorException("500", "The table " + table + " cannot be changed.");
            return url;
        }
    }
}
