using System.Collections;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace HubSpotConnector
{
    /// <summary>
    /// Reads an aggregate into rows: JSON (the array at the path, or the whole text; an object is
    /// one row) or, for any other text, the name of a table read through the connection. Each
    /// member of an item is a value named prefix + member (an item that is no object: prefix + "value") (nested ones as JSON text, or with
    /// nested set as "member/inner"); with skipEmpty set empty values are left out.
    /// </summary>
    internal static class PropertyReader
    {
        public static IResponse[] ReadRows(HubSpotConnection connection, string aggregate, string path, string prefix, bool nested, bool skipEmpty)
        {
            List<IResponse> rows = new List<IResponse>();
            string text = (aggregate ?? "").Trim();
            if (text.Length == 0) return rows.ToArray();
            if (text[0] != '[' && text[0] != '{')
            {
                IResultSet2 table = connection.ExecuteQuery(new SqlTable(text));
                string[] names = table.GetColumnNames();
                while (table.Next())
                {
                    Response row = new Response();
                    for (int i = 0; i < names.Length; i++) Add(row, prefix + names[i], table.GetString(i), skipEmpty);
                    rows.Add(row);
                }
                return rows.ToArray();
            }
            object node = k.Parse(text);
            if (!StringUtil.IsNullOrEmpty(path)) node = k.Select(node, path);
            foreach (object item in node as IList ?? new object[] { node })
            {
                Response row = new Response();
                k.JsonObject members = item as k.JsonObject;
                if (members == null) Fill(row, prefix + "value", item, nested, skipEmpty);
                else foreach (KeyValuePair<string, object> member in members) Fill(row, prefix + member.Key, member.Value, nested, skipEmpty);
                rows.Add(row);
            }
            return rows.ToArray();
        }

        private static void Fill(Response row, string name, object node, bool nested, bool skipEmpty)
        {
            k.JsonObject members = node as k.JsonObject;
            if (members != null && nested)
            {
                foreach (KeyValuePair<string, object> member in members) Fill(row, name + "/" + member.Key, member.Value, nested, skipEmpty);
                return;
            }
            Add(row, name, node == null ? null : node is string ? (string)node : node is k.JsonLiteral ? node.ToString() : PayloadBuilder.Write(node), skipEmpty);
        }

        private static void Add(Response row, string name, string value, bool skipEmpty)
        {
            if (!skipEmpty || !StringUtil.IsNullOrEmpty(value)) row.SetValue(name, value);
        }
    }
}
