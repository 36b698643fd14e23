using System.Collections.Generic;

namespace SharePointConnector
{
    /// <summary>
    /// A list's items over SOAP (Lists.asmx). GetSiteUrl reads the items of the list (GetListItems,
    /// shaped by the settings ViewId, QueryOptions, Subfolder, ExpandRecurrence, RowLimit, Scope,
    /// IncludedFields, the query q and the paging position SetMethodName); each row goes to the
    /// fallback sink. A batch of methods (y adds one, f(i, n) sizes its fields, o selects a field,
    /// T names it, SetFieldValue gives its value) is sent by UpdateListItems: J() updates the items, o()
    /// adds them, DeleteItems() deletes them, e() moves or renames them (Moved); the Result of each method goes to the
    /// fallback sink. e and ApplySiteRoot
    /// get or set a setting ("Name=Value" sets, "Name" gets); y, f and T(url) give the user,
    /// password and site.
    /// </summary>
    internal class BatchServiceClient : SharePointOnlineConnection
    {
        private readonly TextBuilder resultPath = new TextBuilder();

        /// <summary>
        /// Parallel to methodValues: index i in both lists is method i of the batch.
        /// </summary>
        private readonly List<string[]> methodFields = new List<string[]>();

        private readonly List<string[]> methodValues = new List<string[]>();

        private readonly Dictionary<string, string> settings = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);

        private string listName = "";

        private string query = "";

        private string position = "";

        private int selectedField;

        public BatchServiceClient(object owner)
        : base(owner)
        {
            this.InitializeEndpoints();
        }

        public void y(string user)
        {
            this.SetUsername(user);
        }

        public void f(string password)
        {
            this.SetPassword2(password);
        }

        public void T(string siteUrl)
        {
            this.SetSoapAction(siteUrl);
        }

        public string e(string setting)
        {
            return this.GetOptionValue(setting);
        }

        /// <summary>
        /// This hides the base member. Calls through a base-typed reference reach the base method
        /// instead.
        /// </summary>
        public new string ApplySiteRoot(string setting)
        {
            return this.GetOptionValue(setting);
        }

        public new void ApplyUsername(string list)
        {
            this.listName = list ?? "";
        }

        public void h(string list)
        {
            this.listName = list ?? "";
        }

        public new void SetMethodName(string listItemCollectionPosition)
        {
            this.position = listItemCollectionPosition ?? "";
        }

        public void q(string camlQuery)
        {
            this.query = camlQuery ?? "";
        }

        public new void GetSiteUrl()
        {
            base.ApplyCredentials();
            this.RequireList();
            this.BuildSoapRequest("GetListItems", this.resultPath);
            this.AddHttpHeader("listName", this.listName);
            this.AddHttpHeader("viewName", this.Setting("ViewId"));
            // The CAML query is inserted as given, only wrapped in Query.
            this.SetProperty("query", AttributeMatcher.IsNullOrEmpty(this.query) ? "" : "<Query>" + this.query + "</Query>");
            TextBuilder viewFields = new TextBuilder();
            this.BuildViewFields(viewFields, false);
            this.SetProperty("viewFields", viewFields.GetText());
            this.AddHttpHeader("rowLimit", this.Setting("RowLimit"));
            TextBuilder options = new TextBuilder();
            options.Set("<QueryOptions>");
            if (!AttributeMatcher.IsNullOrEmpty(this.Setting("Subfolder")))
            {
                options.AppendText("<Folder>" + AttributeMatcher.Dh(this.Setting("Subfolder")) + "</Folder>");
            }
            if (!AttributeMatcher.IsNullOrEmpty(this.Setting("ExpandRecurrence")))
            {
                // The value is upper-cased after Dh, so "true" goes in as "TRUE".
                options.AppendText("<ExpandRecurrence>" + AttributeMatcher.Dh(this.Setting("ExpandRecurrence")).ToUpper() + "</ExpandRecurrence>");
            }
            if (!AttributeMatcher.IsNullOrEmpty(this.Setting("Scope")))
            {
                options.AppendText("<ViewAttributes Scope=\"" + AttributeMatcher.Dh(this.Setting("Scope")) + "\" />");
            }
            // An empty position reads the first page.
            if (!AttributeMatcher.IsNullOrEmpty(this.position))
            {
                options.AppendText("<Paging ListItemCollectionPositionNext=\"" + AttributeMatcher.Dh(this.position) + "\" />");
            }
            // The QueryOptions setting is appended as given, after the generated elements and
            // inside the same QueryOptions element.
            options.AppendText(this.Setting("QueryOptions"));
            options.AppendText("</QueryOptions>");
            this.SetProperty("queryOptions", options.GetText());
            this.SendRequestWithPaths(this.ListsEndpoint.GetText(), this.resultPath.GetText() + "/listitems/data/*/");
        }

        public void y()
        {
            this.methodFields.Add(new string[0]);
            this.methodValues.Add(new string[0]);
        }

        public int f()
        {
            return this.methodFields.Count;
        }

        public void f(int method, int fieldCount)
        {
            string[] names = this.methodFields[method];
            string[] values = this.methodValues[method];
            // Array.Resize replaces the array, so the new arrays are stored back. Existing fields
            // are kept, new ones are null, and shrinking drops the last ones.
            System.Array.Resize(ref names, fieldCount);
            System.Array.Resize(ref values, fieldCount);
            this.methodFields[method] = names;
            this.methodValues[method] = values;
        }

        public int C(int method)
        {
            return this.methodFields[method].Length;
        }

        public void o(int method, int field)
        {
            // The method argument is not used. One selected field serves every method, so o must
            // come before each T and SetFieldValue.
            this.selectedField = field;
        }

        public void T(int method, string name)
        {
            this.methodFields[method][this.selectedField] = name;
        }

        public void SetFieldValue(int method, string value)
        {
            this.methodValues[method][this.selectedField] = value;
        }

        public void J()
        {
            this.UpdateListItems("Update");
        }

        public void o()
        {
            this.UpdateListItems("New");
        }

        public void e()
        {
            this.UpdateListItems("Moved");
        }

        public void DeleteItems()
        {
            this.UpdateListItems("Delete");
        }

        private void UpdateListItems(string command)
        {
            base.ApplyCredentials();
            this.RequireList();
            this.BuildSoapRequest("UpdateListItems", this.resultPath);
            this.AddHttpHeader("listName", this.listName);
            TextBuilder batch = new TextBuilder();
            // ContinueOnError true lets the server go on past a failed method. Otherwise it stops
            // at the first failure.
            batch.Set("<Batch OnError=\"" + (AttributeMatcher.ToBoolean(this.Setting("ContinueOnError"), false) ? "Continue" : "Return") + "\"");
            if (!AttributeMatcher.IsNullOrEmpty(this.Setting("Subfolder")))
            {
                batch.AppendText(" RootFolder=\"" + AttributeMatcher.Dh(this.Setting("Subfolder")) + "\"");
            }
            batch.AppendText(">");
            for (int i = 0; i < this.methodFields.Count; i++)
            {
                // Method IDs are 1-based, in the order the methods were added.
                batch.AppendText("<Method ID=\"" + (i + 1) + "\" Cmd=\"" + command + "\">");
                for (int j = 0; j < this.methodFields[i].Length; j++)
                {
                    batch.AppendText("<Field Name=\"" + AttributeMatcher.Dh(this.methodFields[i][j]) + "\">" + AttributeMatcher.Dh(this.methodValues[i][j]) + "</Field>");
                }
                batch.AppendText("</Method>");
            }
            batch.AppendText("</Batch>");
            this.SetProperty("updates", batch.GetText());
            // Results are collected during the send. The caller's sink comes back in the finally
            // even when the send throws.
            ResultReceiver sink = this.fallbackSink;
            ResultCollector results = new ResultCollector();
            this.SetFallbackSink(results);
            try
            {
                this.SendRequestWithPaths(this.ListsEndpoint.GetText(), this.resultPath.GetText() + "/Results/Result");
            }
            finally
            {
                this.SetFallbackSink(sink);
                // Methods are cleared even after a failure, so a failed batch has to be built
                // again.
                this.methodFields.Clear();
                this.methodValues.Clear();
            }
            // Results are handed on only after a successful send, to the caller's sink.
            this.HandResults(results.Rows, sink);
        }

        // Each Result row (ErrorCode, ErrorText) gets the attributes of the item it returned
        // (its z:row, ows_ID and the other fields) and then goes to the sink.
        private void HandResults(List<JsonNodeBuilder> rows, ResultReceiver sink)
        {
            System.Xml.XmlDocument reply = new System.Xml.XmlDocument();
            reply.LoadXml(this.GetOptionValue("SoapResponse"));
            // Result elements are paired with collected rows by position.
            System.Xml.XmlNodeList results = reply.GetElementsByTagName("Result", "http://schemas.microsoft.com/sharepoint/soap/");
            ConnectionContext context = this.GetContext();
            for (int i = 0; i < rows.Count; i++)
            {
                JsonNodeBuilder output = context.GetOutput();
                foreach (string name in rows[i].GetNames())
                {
                    output.cB(name, rows[i].jlu(name));
                }
                // "errortext" is added in lower case alongside the copied names.
                output.cB("errortext", rows[i].jlu("ErrorText"));
                foreach (System.Xml.XmlNode item in results[i].ChildNodes)
                {
                    if (item.LocalName == "row")
                    {
                        foreach (System.Xml.XmlAttribute field in item.Attributes)
                        {
                            output.cB(field.LocalName, field.Value);
                        }
                    }
                }
                // Without a sink, each record is pushed on the context.
                if (sink != null)
                {
                    sink.jjP(context);
                }
                else
                {
                    context.PushRecord();
                }
            }
        }

        private sealed class ResultCollector : ResultReceiver
        {
            public readonly List<JsonNodeBuilder> Rows = new List<JsonNodeBuilder>();

            public void jjP(ConnectionContext record)
            {
                // A copy is kept per Result row.
                Rows.Add(record.GetOutput().Clone());
            }
        }

        private void RequireList()
        {
            if (AttributeMatcher.IsNullOrEmpty(this.listName))
            {
                // Both reading and updating need a list name. An empty one fails before any
                // request is built.
                throw new SoapException(903, "List not specified.");
            }
        }

        private string Setting(string name)
        {
            string value;
            return this.settings.TryGetValue(name, out value) ? value : "";
        }

        protected internal override string ProcessSetting(SettingPair setting)
        {
            // These settings are kept here and never reach the base class. A name alone reads the
            // value, "" when never set. Setting one returns "".
            string[] own = { "ViewId", "QueryOptions", "Subfolder", "ExpandRecurrence", "RowLimit", "Scope", "ContinueOnError", "ReturnItems" };
            foreach (string name in own)
            {
                if (setting.NameIs(name))
                {
                    if (setting.HasNoValue())
                    {
                        return this.Setting(name);
                    }
                    this.settings[name] = setting.GetValueString();
                    return "";
                }
            }
            return base.ProcessSetting(setting);
        }
    }
}
