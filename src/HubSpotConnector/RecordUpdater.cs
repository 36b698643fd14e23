using EvdeFen.Sql;

namespace HubSpotConnector
{
    /// <summary>
    /// Updates a record of a legacy table: the SET values as {"properties": [{name, value}]} (for
    /// Contacts "property" and POST to .../vid/{id}/profile, else "name" and PUT to .../{id}) at
    /// the key the WHERE gives; one row with the key and Success true.
    /// </summary>
    internal class RecordUpdater : ConnectorBase, ConnectorBase2
    {
        public void Execute(IConnectionSettings d)
        {
            LoadSettings(d);
            ColumnCollection columns = ColumnMapper.GetTableColumns(DataConnection, TableName);
            ColumnInfo key = System.Array.Find(columns.ToArray(), c => c.GetIsKey());
            string id = key == null ? null : ColumnMapper.FindCriteriaValue(Query.GetStatement().GetCriteria(), key.GetColumnName());
            StringUtil.RequireValue(id, "The key of the record to update must be given as " + (key == null ? "its key" : key.GetColumnName()) + " = value.");
            bool contacts = StringUtil.EqualsIgnoreCase(TableName, "Contacts");
            PayloadBuilder body = new PayloadBuilder();
            int index = 0;
            foreach (SqlColumn column in Query.GetStatement().GetColumns())
            {
                ColumnInfo info = columns.Find(column.GetColumnName());
                SqlValue value = column.GetValueExpr() == null ? null : column.GetValueExpr().Evaluate();
                body.t("/json/properties[" + index + "]/" + (contacts ? "property" : "name"), StringUtil.Coalesce(info?.GetExtraInfo("other:selectname"), column.GetColumnName()));
                body.t("/json/properties[" + index + "]/value", value == null || value.IsNull() ? null : value.GetValueAsString(null));
                index++;
            }
            Parameters.SetValue("url", LegacyDeleteOperation.Url(DataConnection, TableName) + (contacts ? "/vid/" + StringUtil.UrlEncode(id) + "/profile" : "/" + StringUtil.UrlEncode(id)));
            Parameters.SetValue("requesttype", contacts ? "POST" : "PUT");
            Parameters.SetValue("postdata", body.ToString());
            Context.ExecuteForRows(new HubSpotPagedExecutor(), Parameters, Context.NewRow());
            Context.SetColumnValue(key.GetColumnName(), id);
            Context.SetColumnValue("Success", "true");
            Context.WriteRow();
        }
    }
}
