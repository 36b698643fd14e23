using System.Text;
using System.Xml;

namespace SharePointActions
{
    /// <summary>
    /// Views.asmx client: adds a view to a list and keeps the id SharePoint gave it.
    /// </summary>
    internal class SPViewsClient : SPClient
    {
        private string list = "";
        private string viewId = "";
        private string viewName = "";
        private string viewFields = "";
        private string query = "";
        /// <summary>
        /// Without SetViewType the view is sent as "HTML".
        /// </summary>
        private string viewType = "HTML";
        private bool defaultView;

        public SPViewsClient(object callback) : base(callback)
        {
        }

        public void SetList(string list)
        {
            this.list = list ?? "";
        }

        public string GetList()
        {
            return list;
        }

        public void SetViewName(string name)
        {
            viewName = name ?? "";
        }

        public string GetViewName()
        {
            return viewName;
        }

        /// <summary>
        /// The field names, separated by commas.
        /// </summary>
        public void SetViewFields(string fields)
        {
            viewFields = fields ?? "";
        }

        public string GetViewFields()
        {
            return viewFields;
        }

        public void SetDefaultView(bool isDefault)
        {
            defaultView = isDefault;
        }

        public bool GetDefaultView()
        {
            return defaultView;
        }

        /// <summary>
        /// The view's CAML query (the inside of a Query element).
        /// </summary>
        public void SetQuery(string query)
        {
            this.query = query ?? "";
        }

        public string GetQuery()
        {
            return query;
        }

        public void SetViewType(string type)
        {
            viewType = type ?? "";
        }

        public string GetViewType()
        {
            return viewType;
        }

        public string GetViewId()
        {
            return viewId;
        }

        public void AddView()
        {
            StringBuilder fields = new StringBuilder("<viewFields><ViewFields>");
            // Blank entries are skipped and names trimmed: "Title, ,Created" gives two FieldRef
            // elements.
            foreach (string field in viewFields.Split(','))
            {
                if (field.Trim().Length > 0)
                {
                    fields.Append("<FieldRef Name=\"").Append(Escape(field.Trim())).Append("\" />");
                }
            }
            fields.Append("</ViewFields></viewFields>");
            // The query is inserted as XML as given, so it must be well-formed CAML. The row limit
            // is always 100.
            XmlDocument doc = CallSoap("Views.asmx", ListsNamespace, "AddView", Element("listName", list) + Element("viewName", viewName) + fields
                + "<query><Query>" + query + "</Query></query><rowLimit><RowLimit>100</RowLimit></rowLimit>" + Element("type", viewType)
                + Element("makeViewDefault", defaultView ? "true" : "false"));
            ReadRows(doc, "soap:Envelope/soap:Body/AddViewResponse/AddViewResult/View/");
            // With no View in the answer, viewId keeps its previous value.
            if (Results.GetRowCount() > 0)
            {
                IDataTable view = Results.GetRow(0);
                viewId = view.GetValue("Name") ?? "";
                if (callback is IViewEvents)
                {
                    ((IViewEvents)callback).OnView(viewId, view.GetValue("DisplayName"), view.GetValue("Url"), view.GetValue("Type"), Utils.ParseBool(view.GetValue("DefaultView"), false));
                }
            }
        }
    }
}
