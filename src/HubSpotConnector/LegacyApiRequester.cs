using System.Collections;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace HubSpotConnector
{
    /// <summary>
    /// The data access of the legacy API: each statement runs through the handler the
    /// connection's known operations name under MELMETRO.HUBSPOTADOOPS. A SELECT is read page by
    /// page: while the handler leaves a token for the next page (in the page provider
    /// "pageprovider", else as rows@next in its last row), it runs again with that token.
    /// </summary>
    internal class LegacyApiRequester : ApiRequester
    {
        public LegacyApiRequester(IDataConnection conn, IDataAccess next) : base(conn, "MELMETRO.HUBSPOTADOOPS.")
        {
        }

        internal override List<IResponse> Run(string operation, SqlParser query, IResponse input, Hashtable objects)
        {
            if (operation != "SELECT") return base.Run(operation, query, input, objects);
            PageProvider pages = new PageProvider();
            objects = objects ?? new Hashtable();
            objects["pageprovider"] = pages;
            List<IResponse> all = new List<IResponse>();
            string last = null;
            while (true)
            {
                List<IResponse> rows = base.Run(operation, query, input, objects);
                all.AddRange(rows);
                string token = pages.Take() ?? (rows.Count > 0 ? rows[rows.Count - 1].GetValue("rows@next") : null);
                if (StringUtil.IsNullOrEmpty(token) || token == last) return all;
                last = token;
                input.SetValue("rows@next", token);
            }
        }
    }
}
