namespace SharePointConnector
{
    /// <summary>
    /// The site's lists and templates over SOAP: ApplyCredentials reads the list collection
    /// (Lists.asmx GetListCollection, one record per list to the fallback sink), GetHandler checks
    /// that the site answers, GetAuthSchemeIndex reads the site templates (Sites.asmx) and hands
    /// each to the owner's WriteField when the owner is an ICsvRowWriter; D deletes a list and y sets one of its
    /// properties (Lists.asmx DeleteList, UpdateList).
    /// </summary>
    internal class ListWebClient : SharePointOnlineConnection
    {
        private readonly ICsvRowWriter templateWriter;

        private readonly TextBuilder resultPath = new TextBuilder();

        public ListWebClient(object owner)
        : base(owner)
        {
            this.templateWriter = owner as ICsvRowWriter;
            this.InitializeEndpoints();
        }

        public new void ApplyCredentials()
        {
            base.ApplyCredentials();
            this.BuildSoapRequest("GetListCollection", this.resultPath);
            this.SendRequestWithPaths(this.ListsEndpoint.GetText(), this.resultPath.GetText() + "/Lists/*/");
        }

        /// <summary>Deletes a list (Lists.asmx DeleteList), as SPListsClient.DeleteList does.</summary>
        public void D(string list)
        {
            base.ApplyCredentials();
            this.BuildSoapRequest("DeleteList", this.resultPath);
            this.AddHttpHeader("listName", list);
            this.SetDomain(this.ListsEndpoint.GetText());
        }

        /// <summary>Sets one property of a list (Lists.asmx UpdateList), as SPListsClient.UpdateList does.</summary>
        public void y(string list, string property, string value)
        {
            base.ApplyCredentials();
            this.BuildSoapRequest("UpdateList", this.resultPath);
            this.AddHttpHeader("listName", list);
            this.SetProperty("listProperties", "<List " + property + "=\"" + AttributeMatcher.Dh(value) + "\" />");
            this.SetDomain(this.ListsEndpoint.GetText());
        }

        public new void GetHandler()
        {
            base.ApplyCredentials();
            this.BuildSoapRequest("GetListCollection", this.resultPath);
            this.SetDomain(this.ListsEndpoint.GetText());
        }

        public new void GetAuthSchemeIndex()
        {
            base.ApplyCredentials();
            this.BuildSoapRequest("GetSiteTemplates", this.resultPath);
            this.AddHttpHeader("LCID", "1033");
            this.SetFallbackSink(new TemplateReceiver(this));
            this.SendRequestWithPaths("_vti_bin/Sites.asmx", "/soap:Envelope/soap:Body/GetSiteTemplatesResponse/TemplateList/*/");
        }

        private sealed class TemplateReceiver : ResultReceiver
        {
            private readonly ListWebClient client;

            public TemplateReceiver(ListWebClient client)
            {
                this.client = client;
            }

            public void jjP(ConnectionContext record)
            {
                JsonNodeBuilder row = record.GetOutput();
                if (client.templateWriter != null)
                {
                    client.templateWriter.WriteField(client.SiteRoot.GetText(), row.jlu("Name"), row.jlu("Title"), row.jlu("Description"));
                }
            }
        }
    }
}
