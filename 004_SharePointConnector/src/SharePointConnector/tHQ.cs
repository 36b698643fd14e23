namespace SharePointConnector {
    internal class ViewOperationRequest : SharePointOnlineConnection {
        private bool isDefaultView;
        private int operation;
        private int rowLimit;
        private bool storeViews;
        private IValueSink valueSink;
        public ViewOperationRequest()
        : this((object) null, (object) null)
        {
        }

        public ViewOperationRequest(object sink)
        : this(sink, (object) null)
        {
        }

        private TextBuilder listName = new TextBuilder();
        private TextBuilder viewName = new TextBuilder();
        private TextBuilder viewId = new TextBuilder();
        private TextBuilder viewUrl = new TextBuilder();
        private TextBuilder viewType = new TextBuilder();
        private TextBuilder viewFields = new TextBuilder();
        private TextBuilder query = new TextBuilder();
        private TextBuilder resultPath = new TextBuilder();
        private TextBuilder calendarViewData = new TextBuilder();
        private TextBuilder calendarViewStyles = new TextBuilder();
        private TextBuilder rawEntry = new TextBuilder();
        private StringList viewIds = new StringList();
        private StringList viewNames = new StringList();
        private StringList viewTypes = new StringList();
        private StringList viewUrls = new StringList();
        private StringList viewDefaults = new StringList();
        public ViewOperationRequest(object sink, object owner)
        : base(owner)
        {
            if (sink is IValueSink)
            {
                this.valueSink = (IValueSink) sink;
            }

            this.InitializeEndpoints();
        }

        public string ApplyCredentials()
        {
            return this.listName.GetText();
        }

        public string GetHandler()
        {
            return this.query.GetText();
        }

        public string GetAuthSchemeIndex()
        {
            return this.viewName.GetText();
        }

        public string GetUsername()
        {
            return this.viewId.GetText();
        }

        public string GetEndpoint()
        {
            return this.viewType.GetText();
        }

        public string GetResponseBody()
        {
            return this.viewFields.GetText();
        }

        public void SetListName(string value)
        {
            this.listName.Set(value);
        }

        public void SetUsername(string value)
        {
            this.query.Set(value);
        }

        public void SetPassword2(string value)
        {
            this.viewName.Set(value);
        }

        public void SetMethodName(string value)
        {
            this.viewId.Set(value);
        }

        public void SetSoapAction(string value)
        {
            this.viewType.Set(value);
        }

        public void SetViewFields(string value)
        {
            this.viewFields.Set(value);
        }

        public bool GetSiteUrl()
        {
            return this.isDefaultView;
        }

        public void SetIsDefaultView(bool value)
        {
            this.isDefaultView = value;
        }

        private void RequireListName()
        {
            if (this.listName.GetLength() == 0)
            {
                throw new SoapException(903, "List not specified.");
            }
        }

        private void RequireViewName()
        {
            if (this.viewName.GetLength() == 0)
            {
                throw new SoapException(901, "ViewName not specified.");
            }
        }

        private void RequireViewId()
        {
            if (this.viewId.GetLength() == 0)
            {
                throw new SoapException(902, "ViewId not specified.");
            }
        }

        private void RequireViewFields()
        {
            if (this.viewFields.GetLength() == 0)
            {
                throw new SoapException(904, "ViewFields not specified.");
            }
        }

        private void ValidateViewType()
        {
            if (!this.viewType.EqualsIgnoreCase("Calendar") && !this.viewType.EqualsIgnoreCase("Grid") && !this.viewType.EqualsIgnoreCase("Html"))
            {
                throw new SoapException(906, "Invalid ViewType. ViewType must be one of the values \"Calendar\", \"Grid\" or \"Html\".");
            }
        }

        private void BuildViewFieldsXml(TextBuilder target)
        {
            LineReader fields = new LineReader(this.viewFields.GetText(), ",");
            target.Set("<ViewFields>");
            while (fields.a())
            {
                target.AppendText("<FieldRef Name=\"");
                target.AppendText(fields.v());
                target.AppendText("\" />");
            }

            target.AppendText("</ViewFields>");
        }

        private void BuildRowLimitXml(TextBuilder target)
        {
            target.Set("<RowLimit Paged='TRUE'>");
            target.AppendInt(this.rowLimit);
            target.AppendText("</RowLimit>");
        }

        private void AppendAttribute(string name, string value, TextBuilder target)
        {
            if (this.GetStringLength(value) > 0)
            {
                target.AppendText(" ");
                target.AppendText(name);
                target.AppendText("='");
                target.AppendText(value);
                target.AppendText("'");
            }
        }

        private void AddViewProperties()
        {
            TextBuilder attributes = new TextBuilder();
            this.AppendAttribute("Name", this.viewId.GetText(), attributes);
            this.AppendAttribute("DefaultView", this.isDefaultView ? "TRUE" : "FALSE", attributes);
            this.AppendAttribute("Type", this.viewType.GetText(), attributes);
            this.AppendAttribute("DisplayName", this.viewName.GetText(), attributes);
            this.AppendAttribute("Url", this.viewUrl.GetText(), attributes);
            this.AddTypedParameter("View", attributes.GetText(), "");
        }

        private void ExecuteOperation()
        {
            TextBuilder xml = new TextBuilder();
            base.ApplyCredentials();
            this.RequireListName();
            switch (this.operation)
            {
                default:
                    return;
                case 1:
                    this.BuildSoapRequest("AddView", this.resultPath);
                    this.AddHttpHeader("listName", this.listName.GetText());
                    this.AddHttpHeader("viewName", this.viewName.GetText());
                    this.BuildViewFieldsXml(xml);
                    this.SetProperty("viewFields", xml.GetText());
                    this.SetProperty("query", this.query.GetText());
                    this.BuildRowLimitXml(xml);
                    this.SetProperty("rowLimit", xml.GetText());
                    this.AddHttpHeader("type", this.viewType.GetText());
                    this.AddHttpHeader("makeViewDefault", this.isDefaultView ? "true" : "false");
                    this.SetDomain(this.ViewsEndpoint.GetText());
                    return;
                case 2:
                    this.BuildSoapRequest("DeleteView", this.resultPath);
                    this.AddHttpHeader("listName", this.listName.GetText());
                    this.AddHttpHeader("viewName", this.viewId.GetText());
                    this.SetDomain(this.ViewsEndpoint.GetText());
                    return;
                case 3:
                    this.BuildSoapRequest("GetView", this.resultPath);
                    this.AddHttpHeader("listName", this.listName.GetText());
                    this.AddHttpHeader("viewName", this.viewId.GetText());
                    ((SoapRequest)this).AddHttpHeader(this.resultPath.GetText() + "/View/Query/", "query");
                    ((SoapRequest)this).AddHttpHeader(this.resultPath.GetText() + "/View/ViewFields/", "viewfields");
                    this.SendRequestWithPaths(this.ViewsEndpoint.GetText(), this.resultPath.GetText() + "/View/");
                    return;
                case 4:
                    if (this.storeViews)
                    {
                        this.viewIds.Clear();
                        this.viewNames.Clear();
                        this.viewTypes.Clear();
                        this.viewUrls.Clear();
                        this.viewDefaults.Clear();
                    }

                    this.BuildSoapRequest("GetViewCollection", this.resultPath);
                    this.AddHttpHeader("listName", this.listName.GetText());
                    this.SendRequestWithPaths(this.ViewsEndpoint.GetText(), this.resultPath.GetText() + "/Views/*/");
                    return;
                case 5:
                    this.BuildSoapRequest("UpdateView", this.resultPath);
                    this.AddHttpHeader("listName", this.listName.GetText());
                    this.AddHttpHeader("viewName", this.viewId.GetText());
                    this.AddViewProperties();
                    this.SetProperty("query", this.query.GetText());
                    this.BuildViewFieldsXml(xml);
                    this.SetProperty("viewFields", xml.GetText());
                    this.BuildRowLimitXml(xml);
                    this.SetProperty("rowLimit", xml.GetText());
                    this.SetDomain(this.ViewsEndpoint.GetText());
                    return;
            }
        }

        public override void InitializeEndpoints()
        {
            base.InitializeEndpoints();
            if (this.listName == null)
            {
                this.listName = new TextBuilder();
            }

            if (this.viewName == null)
            {
                this.viewName = new TextBuilder();
            }

            if (this.viewId == null)
            {
                this.viewId = new TextBuilder();
            }

            if (this.viewUrl == null)
            {
                this.viewUrl = new TextBuilder();
            }

            if (this.viewType == null)
            {
                this.viewType = new TextBuilder();
            }

            if (this.rawEntry == null)
            {
                this.rawEntry = new TextBuilder();
            }

            if (this.viewFields == null)
            {
                this.viewFields = new TextBuilder();
            }

            if (this.query == null)
            {
                this.query = new TextBuilder();
            }

            if (this.resultPath == null)
            {
                this.resultPath = new TextBuilder();
            }

            if (this.calendarViewData == null)
            {
                this.calendarViewData = new TextBuilder();
            }

            if (this.calendarViewStyles == null)
            {
                this.calendarViewStyles = new TextBuilder();
            }

            this.listName.Clear();
            this.viewName.Clear();
            this.viewId.Clear();
            this.viewUrl.Clear();
            this.viewType.Clear();
            this.viewFields.Clear();
            this.query.Clear();
            this.rawEntry.Clear();
            this.resultPath.Clear();
            this.calendarViewData.Clear();
            this.calendarViewStyles.Clear();
            this.isDefaultView = false;
            this.operation = 0;
            this.rowLimit = 100;
        }

        public void AddView()
        {
            this.operation = 1;
            this.RequireViewName();
            this.RequireViewFields();
            this.ValidateViewType();
            this.ExecuteOperation();
        }

        public void DeleteView()
        {
            this.operation = 2;
            this.RequireViewId();
            this.ExecuteOperation();
        }

        public void GetView()
        {
            this.operation = 3;
            this.RequireViewId();
            this.ExecuteOperation();
        }

        public void GetViewCollection()
        {
            this.operation = 4;
            this.ExecuteOperation();
        }

        public void UpdateView()
        {
            this.operation = 5;
            this.RequireViewId();
            this.ValidateViewType();
            this.ExecuteOperation();
        }

        protected internal override string ProcessSetting(SettingPair setting)
        {
            if (setting.NameIs("RowLimit"))
            {
                if (setting.HasNoValue())
                {
                    return string.Concat((object) this.rowLimit);
                }

                this.rowLimit = setting.GetValueAsInt();
            }
            else
            {
                if (setting.NameIs("CalendarViewData") && setting.HasNoValue())
                {
                    return this.calendarViewData.GetText();
                }

                if (setting.NameIs("CalendarViewStyles") && setting.HasNoValue())
                {
                    return this.calendarViewStyles.GetText();
                }

                if (setting.NameIs("StoreViews"))
                {
                    if (setting.HasNoValue())
                    {
                        return this.storeViews.ToString() ?? "";
                    }

                    this.storeViews = setting.GetValueAsBool();
                    return "";
                }

                if (setting.NameIs("ViewCount") && setting.HasNoValue())
                {
                    return string.Concat((object) this.viewIds.Count());
                }

                if (setting.NameIs("ViewId") && setting.HasNoValue())
                {
                    int index = setting.ParseIndex();
                    if (index > this.viewIds.Count())
                    {
                        return "";
                    }

                    return this.viewIds.GetItemText(index);
                }

                if (setting.NameIs("ViewName") && setting.HasNoValue())
                {
                    int index = setting.ParseIndex();
                    if (index > this.viewNames.Count())
                    {
                        return "";
                    }

                    return this.viewNames.GetItemText(index);
                }

                if (setting.NameIs("ViewType") && setting.HasNoValue())
                {
                    int index = setting.ParseIndex();
                    if (index > this.viewTypes.Count())
                    {
                        return "";
                    }

                    return this.viewTypes.GetItemText(index);
                }

                if (setting.NameIs("ViewURL") && setting.HasNoValue())
                {
                    int index = setting.ParseIndex();
                    if (index > this.viewUrls.Count())
                    {
                        return "";
                    }

                    return this.viewUrls.GetItemText(index);
                }

                if (setting.NameIs("ViewIsDefault") && setting.HasNoValue())
                {
                    int index = setting.ParseIndex();
                    if (index > this.viewDefaults.Count())
                    {
                        return "";
                    }

                    return this.viewDefaults.GetItemText(index);
                }

                if (setting.NameIs("RawEntry") && setting.HasNoValue())
                {
                    return this.rawEntry.GetText();
                }

                return base.ProcessSetting(setting);
            }

            return "";
        }
    }

    internal class FederatedAuthenticator {
        public static string[] FetchSecurityTokens(string userName, string password, string siteUrl, JsonNodeBuilder settings, string stsUrl, string realm, EvdeFen.Sql.ILogger logger)
        {
            HttpRequest request = new HttpRequest(settings, logger);
            string host = AttributeMatcher.gh(siteUrl);
            siteUrl = "https://" + host;
            request.mi(siteUrl);
            string tokenResponse = FederatedAuthenticator.RequestToken(request, stsUrl, realm, userName, password);
            string[] result = FederatedAuthenticator.SignIn(request, siteUrl, tokenResponse);
            return new string[]{result[0], result[1]};
        }

        private static string RequestToken(HttpRequest request, string stsUrl, string realm, string userName, string password)
        {
            request.Kp("application/soap+xml");
            DateTimeValue2 now = new DateTimeValue2();
            string format = "yyyy-MM-dd\'T\'HH:mm:sszzz";
            string created = now.jSI(format);
            now.D(5);
            string expires = now.jSI(format);
            TextBuffer envelope = new TextBuffer();
            envelope.jFF("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            envelope.jFF("\r\n<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:a=\"http://www.w3.org/2005/08/addressing\" xmlns:u=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd\">");
            envelope.jFF("\r\n  <s:Header>");
            envelope.jFF("\r\n    <a:Action s:mustUnderstand=\"1\">http://schemas.xmlsoap.org/ws/2005/02/trust/RST/Issue</a:Action>");
            envelope.jFF("\r\n    <a:ReplyTo>");
            envelope.jFF("\r\n      <a:Address>http://www.w3.org/2005/08/addressing/anonymous</a:Address>");
            envelope.jFF("\r\n    </a:ReplyTo>");
            envelope.jFF("\r\n    <a:To s:mustUnderstand=\"1\">").jFF(stsUrl).jFF("</a:To>");
            envelope.jFF("\r\n    <o:Security s:mustUnderstand=\"1\" xmlns:o=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd\">");
            envelope.jFF("\r\n      <u:Timestamp Id=\"Timestamp\">");
            envelope.jFF("\r\n        <u:Created>").jFF(created).jFF("</u:Created>");
            envelope.jFF("\r\n        <u:Expires>").jFF(expires).jFF("</u:Expires>");
            envelope.jFF("\r\n      </u:Timestamp>");
            envelope.jFF("\r\n      <o:UsernameToken>");
            envelope.jFF("\r\n        <o:Username>").jFF(userName).jFF("</o:Username>");
            envelope.jFF("\r\n        <o:Password>").jFF(password).jFF("</o:Password>");
            envelope.jFF("\r\n      </o:UsernameToken>");
            envelope.jFF("\r\n    </o:Security>");
            envelope.jFF("\r\n  </s:Header>");
            envelope.jFF("\r\n  <s:Body>");
            envelope.jFF("\r\n    <t:RequestSecurityToken xmlns:t=\"http://schemas.xmlsoap.org/ws/2005/02/trust\">");
            envelope.jFF("\r\n      <wsp:AppliesTo xmlns:wsp=\"http://schemas.xmlsoap.org/ws/2004/09/policy\">");
            envelope.jFF("\r\n        <a:EndpointReference>");
            envelope.jFF("\r\n          <a:Address>").jFF(realm).jFF("</a:Address>");
            envelope.jFF("\r\n        </a:EndpointReference>");
            envelope.jFF("\r\n      </wsp:AppliesTo>");
            envelope.jFF("\r\n      <t:KeyType>http://schemas.xmlsoap.org/ws/2005/05/identity/NoProofKey</t:KeyType>");
            envelope.jFF("\r\n      <t:RequestType>http://schemas.xmlsoap.org/ws/2005/02/trust/Issue</t:RequestType>");
            envelope.jFF("\r\n    </t:RequestSecurityToken>");
            envelope.jFF("\r\n  </s:Body>");
            envelope.jFF("\r\n</s:Envelope>");
            HttpCall call = new HttpCall(request);
            call.n(envelope.ToString());
            request.mi(stsUrl);
            request.Ki(true);
            HttpClient client = new HttpClient();
            return client.D(call, "POST");
        }

        private static string[] SignIn(HttpRequest request, string siteUrl, string response)
        {
            SslComponentQuebecFour reader = new SslComponentQuebecFour();
            reader.gK(response);
            if (!reader.gT("/Envelope/Body/RequestSecurityTokenResponse/RequestedSecurityToken/Assertion"))
            {
                if (reader.gT("/Envelope/Body/Fault/Detail/Text"))
                {
                    reader.gy("/Envelope/Body/Fault/Detail/Text");
                    throw new ParseException("500", reader.h());
                }

                throw new ParseException("500", "0 Unrecognized response when getting Federated Active Directory authentication, please check your credentials.");
            }

            if (!reader.gT("/Envelope/Body/RequestSecurityTokenResponse/Lifetime/Expires"))
            {
                if (reader.gT("/Envelope/Body/Fault/Detail/Text"))
                {
                    reader.gy("/Envelope/Body/Fault/Detail/Text");
                    throw new ParseException("500", reader.h());
                }

                throw new ParseException("500", "0 Unrecognized response when getting Federated Active Directory authentication, please check your credentials.");
            }

            reader.gy("/Envelope/Body/RequestSecurityTokenResponse/Lifetime/Expires");
            string expires = reader.h();
            reader.gy("/Envelope/Body/RequestSecurityTokenResponse");
            request.Kp("application/x-www-form-urlencoded");
            request.mi(siteUrl + "/_trust/");
            HttpCall call = new HttpCall(request);
            call.D("wresult", reader.w());
            call.D("wctx", siteUrl);
            call.D("wa", "wsignin1.0");
            try
            {
                call.K();
            }
            catch (System.Exception)
            {
            }
            finally
            {
                call.o();
            }

            TextBuffer cookies = new TextBuffer();
            PropertyDictionary headers = call.i();
            IDataValueProvider names = headers.K();
            int count = 0;
            while (names.HasValue())
            {
                if (count > 0)
                {
                    cookies.jFF(";");
                }

                string name = AttributeMatcher.Np((string) names.GetValue());
                string value = AttributeMatcher.Np((string) headers.G(name));
                cookies = cookies.jFF(name).jFF("=").jFF(value);
                count++;
            }

            return new string[]{cookies.ToString(), expires};
        }
    }

    internal class DefaultValues {
        public static DefaultValues DefaultInstance;
        public string FirstValue;
        public string SecondValue;
        public string ThirdValue;
        static DefaultValues()
        {
            DefaultValues.DefaultInstance = new DefaultValues();
            DefaultValues.DefaultInstance.FirstValue = "a";
            DefaultValues.DefaultInstance.SecondValue = "b";
            DefaultValues.DefaultInstance.ThirdValue = "c";
        }
    }

    internal abstract class XmlHandlerBase : IXmlEventSink, ICharSource {
        protected EntryExtractorBase source;
        protected SslComponentQuebecFour reader;
        protected TextBuffer textBuffer;
        protected object state;
        protected bool captureText;
        private string elementPrefix;
        protected XmlHandlerBase(EntryExtractorBase extractor, object state)
        {
            this.source = extractor;
            this.source.SetSink(this);
            this.state = state;
            this.reader = new SslComponentQuebecFour((IXmlEventSink) this);
            this.reader.go("CacheContent=false");
            this.reader.go("CheckPendingException=false");
            this.reader.y(false);
            this.reader.T(false);
            this.textBuffer = new TextBuffer();
            this.captureText = false;
        }

        public virtual void Complete()
        {
            this.source.TryReadChunk();
        }

        public virtual void ReadChars(char[] buffer, int offset, int count)
        {
            this.reader.D(buffer, offset, count);
        }

        public virtual void OnStartElement(string name, bool isEmpty)
        {
        }

        public virtual void OnEndElement(string name, bool isEmpty)
        {
        }

        public void OnProcessingInstruction(string data)
        {
        }

        public void OnDocumentType(string text)
        {
        }

        public void OnEntityReference(int kind, string name)
        {
        }

        public void OnPathSegments(string path, string[] segments)
        {
        }

        public void OnEvdefen(string text)
        {
        }

        public void OnWhitespace(string text)
        {
        }

        public void OnNamespaceDeclared(string prefix, string uri)
        {
        }

        public void OnAttributeValue(string name, string value)
        {
        }

        public virtual void OnStartElementNs(string uri, string name, string localName, bool isEmpty)
        {
            if (name.StartsWith("x:"))
            {
                name = StringHelper.f(name, "x:".Length);
                if (this.elementPrefix == null)
                {
                    this.elementPrefix = "x:";
                }
            }

            this.OnStartElement(name, isEmpty);
        }

        public virtual void OnEndElementNs(string uri, string name, string localName, bool isEmpty)
        {
            if (name.StartsWith("x:"))
            {
                name = StringHelper.f(name, "x:".Length);
                this.elementPrefix = "x:";
            }

            this.OnEndElement(name, isEmpty);
        }

        public string GetPrefix()
        {
            return this.elementPrefix;
        }

        public virtual void AppendText(string text)
        {
            if (this.captureText)
            {
                this.textBuffer.jFF(text);
            }
        }

        public virtual void AppendRawText(string text)
        {
            if (this.captureText)
            {
                this.textBuffer.jFF(text);
            }
        }

        public virtual void Close()
        {
            this.reader.Dispose();
            this.source.Finish();
        }
    }

    internal sealed class WorkbookSheetReader : XmlHandlerBase {
        private bool date1904;
        private string definedName;
        private string localSheetId;
        private string hiddenFlag;
        private ItemList<WorkbookSheetReader.SheetInfo> sheets = new ItemList<WorkbookSheetReader.SheetInfo>();
        private ItemList<WorkbookSheetReader.DefinedNameInfo> definedNames = new ItemList<WorkbookSheetReader.DefinedNameInfo>();
        public WorkbookSheetReader(EntryExtractorBase extractor, object state)
        : base(extractor, state)
        {
            this.source.Open("xl/workbook.xml");
        }

        public string FindSheetTarget(string name)
        {
            for (int i = 0; i < this.sheets.uI(); i++)
            {
                WorkbookSheetReader.SheetInfo sheet = this.sheets.Ic(i);
                if (AttributeMatcher.gh(sheet.name, name))
                {
                    return sheet.relationId;
                }
            }

            return null;
        }

        public string ResolveSheetTarget(string name, bool includeDefinedNames)
        {
            if (includeDefinedNames)
            {
                string target = this.FindSheetTarget(name);
                if (!AttributeMatcher.DT(target))
                {
                    return target;
                }

                for (int i = 0; i < this.definedNames.uI(); i++)
                {
                    WorkbookSheetReader.DefinedNameInfo info = this.definedNames.Ic(i);
                    if (AttributeMatcher.gh(info.name, name))
                    {
                        int separator = info.reference.IndexOf("!");
                        if (separator != -1)
                        {
                            return this.FindSheetTarget(info.reference.Substring(0, separator));
                        }
                    }
                }
            }
            else
            {
                return this.FindSheetTarget(name);
            }

            return null;
        }

        public ItemList<WorkbookSheetReader.SheetInfo> GetSheets()
        {
            return this.sheets;
        }

        public override void OnStartElement(string name, bool isEmpty)
        {
            if (name.Equals("sheet"))
            {
                string sheetName = AttributeMatcher.DJ(this.reader.gf("name"));
                string sheetId = this.reader.gf("sheetId");
                string relationId = this.reader.gf("id");
                string visibility = this.reader.gf("state");
                WorkbookSheetReader.SheetInfo sheet = new WorkbookSheetReader.SheetInfo();
                sheet.name = sheetName;
                sheet.sheetId = sheetId;
                sheet.relationId = relationId;
                if (!AttributeMatcher.DT(visibility) && AttributeMatcher.gh(visibility, "hidden"))
                {
                    sheet.isHidden = true;
                }
                else
                {
                    sheet.isHidden = false;
                }

                this.sheets.Add(sheet);
            }
            else if (name.Equals("workbookPr"))
            {
                if ("1".Equals(this.reader.gf("date1904")))
                {
                    this.date1904 = true;
                }
            }
            else if (name.Equals("definedName"))
            {
                this.definedName = this.reader.gf("name");
                this.localSheetId = this.reader.gf("localSheetId");
                this.hiddenFlag = this.reader.gf("hidden");
                this.captureText = true;
            }
        }

        public override void OnEndElement(string name, bool isEmpty)
        {
            if (name.Equals("definedName"))
            {
                this.captureText = false;
                WorkbookSheetReader.DefinedNameInfo info = new WorkbookSheetReader.DefinedNameInfo();
                info.name = this.definedName;
                info.localSheetId = this.localSheetId;
                info.reference = this.textBuffer.ToString();
                info.isHiddenFlag = AttributeMatcher.gh(this.hiddenFlag, "1");
                if (!AttributeMatcher.IC(this.definedName, "", true))
                {
                    this.definedNames.Add(info);
                }

                this.textBuffer.K(0);
            }
        }

        public string ResolveDefinedName(string name)
        {
            string sheetName = null;
            string localName = name;
            if (name.Contains("!"))
            {
                string[] parts = StringHelper.D(name, "!");
                if (parts != null && parts.Length == 2)
                {
                    sheetName = parts[0];
                    localName = parts[1];
                }
            }

            for (int i = 0; i < this.definedNames.uI(); i++)
            {
                WorkbookSheetReader.DefinedNameInfo info = this.definedNames.Ic(i);
                if (AttributeMatcher.gh(info.name, localName))
                {
                    if (sheetName != null)
                    {
                        int sheetIndex = AttributeMatcher.go(info.localSheetId, -1);
                        if (sheetIndex != -1 && sheetIndex < this.sheets.uI() && AttributeMatcher.gh(sheetName, this.sheets.Ic(sheetIndex).name))
                        {
                            return info.reference;
                        }
                    }
                    else if (AttributeMatcher.DT(info.localSheetId))
                    {
                        return info.reference;
                    }
                }
            }

            return null;
        }

        public ValueMap<string, string> GetDefinedNames()
        {
            ValueMap<string, string> names = new ValueMap<string, string>();
            if (this.definedNames != null)
            {
                for (int i = 0; i < this.definedNames.uI(); i++)
                {
                    WorkbookSheetReader.DefinedNameInfo info = this.definedNames.Ic(i);
                    TextBuffer key = new TextBuffer();
                    if (!info.isHiddenFlag && this.IsValidReference(info.reference, info.localSheetId))
                    {
                        if (AttributeMatcher.DT(info.localSheetId))
                        {
                            key.jFF(info.name);
                        }
                        else
                        {
                            int sheetId = AttributeMatcher.NJ(info.localSheetId) + 1;
                            key.jFF(this.FindSheetNameById(AttributeMatcher.Df(sheetId))).jFF("!").jFF(info.name);
                        }

                        names.MI(AttributeMatcher.DA(key.ToString()), info.reference);
                    }
                }
            }

            return names;
        }

        private string FindSheetNameById(string sheetId)
        {
            for (int i = 0; i < this.sheets.uI(); i++)
            {
                WorkbookSheetReader.SheetInfo sheet = this.sheets.Ic(i);
                if (AttributeMatcher.gh(sheet.sheetId, sheetId))
                {
                    return sheet.name;
                }
            }

            return null;
        }

        private bool IsValidReference(string reference, string localSheetId)
        {
            int separator = reference.IndexOf("!");
            try
            {
                if (separator != -1 && !reference.Contains("#REF!"))
                {
                    string sheetName = SheetUtils.UnquoteSheetName(StringHelper.f(reference, 0, separator));
                    if (!AttributeMatcher.DT(localSheetId) && !AttributeMatcher.gh(sheetName, this.sheets.Ic(AttributeMatcher.NJ(localSheetId)).name))
                    {
                        return false;
                    }

                    string[] cells = AttributeMatcher.NZ(StringHelper.f(reference, separator + 1), ":");
                    if (cells.Length == 2)
                    {
                        SheetUtils.ParseCellRef(cells[0]);
                        SheetUtils.ParseCellRef(cells[1]);
                        return true;
                    }
                    else if (cells.Length == 1)
                    {
                        SheetUtils.ParseCellRef(cells[0]);
                        return true;
                    }
                }

                return false;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public bool GetDate1904()
        {
            return this.date1904;
        }

        public sealed class SheetInfo {
            public string name;
            public string sheetId;
            public string relationId;
            public bool isHidden;
            public SheetInfo()
            {
            }
        }

        private sealed class DefinedNameInfo {
            public string name;
            public string localSheetId;
            public string reference;
            public bool isHiddenFlag;
            public DefinedNameInfo()
            {
            }
        }
    }

    internal sealed class SharedStringsReader2 : XmlHandlerBase, IXmlContentHandler {
        private int runState;
        private MessageList strings;
        private MarkupTokenizer tokenizer;
        private string currentElement;
        private TextBuffer currentString;
        private TextBuffer currentText;
        public SharedStringsReader2(EntryExtractorBase extractor, object state)
        : base(extractor, state)
        {
            this.source.Open("xl/sharedStrings.xml");
            this.tokenizer = new MarkupTokenizer(this, state);
            this.tokenizer.SetEntityMode(2);
            this.strings = new MessageList();
            this.currentString = new TextBuffer();
            this.currentText = new TextBuffer();
        }

        public override void ReadChars(char[] buffer, int offset, int count)
        {
            this.tokenizer.FeedChars(buffer, offset, count);
        }

        public void AppendText(string text)
        {
            if (this.currentElement != null && this.currentElement.Equals("t"))
            {
                this.currentText.jFF(text);
            }
        }

        public override void OnStartElement(string name, bool isEmpty)
        {
            this.currentElement = name;
            if (name.Equals("si"))
            {
                this.currentString.K(0);
                this.runState = 0;
            }
            else if (name.Equals("rPh"))
            {
                this.runState = 1;
            }
            else if (name.Equals("r"))
            {
                this.runState = 2;
            }
            else if (name.Equals("t"))
            {
                this.currentText.K(0);
            }

            this.captureText = true;
        }

        public override void OnEndElement(string name, bool isEmpty)
        {
            if (name.Equals("si"))
            {
                this.strings.Add((object) this.currentString.ToString());
                this.runState = 0;
            }
            else if (name.Equals("r") || name.Equals("rPh"))
            {
                this.runState = 0;
            }
            else if (name.Equals("t"))
            {
                if (this.runState == 0 || this.runState == 2)
                {
                    this.currentString.jFF(AttributeMatcher.DJ(this.currentText.ToString()));
                }
            }
        }

        public override void Close()
        {
            base.Close();
            this.tokenizer.Release();
        }

        public void OnCharacterData(string name)
        {
        }

        public string GetString(int index)
        {
            return (string) this.strings.T(index);
        }

        public void AppendRawText(string text)
        {
            if (this.currentElement != null && this.currentElement.Equals("t"))
            {
                if (this.tokenizer.IsNewlineNormalized())
                {
                    text = AttributeMatcher.JL(text, "\r\n", "\n");
                }

                this.currentText.jFF(text);
            }
        }

        public void SetPreserveWhitespace(bool value)
        {
            this.tokenizer.SetNormalizeNewlines(value);
        }
    }

    internal sealed class RelationshipsReader2 : XmlHandlerBase {
        private PropertyDictionary relationships;
        public RelationshipsReader2(EntryExtractorBase extractor, object state)
        : base(extractor, state)
        {
            this.source.Open("xl/_rels/workbook.xml.rels");
            this.relationships = new PropertyDictionary();
        }

        public RelationshipsReader2(EntryExtractorBase extractor, object state, string path)
        : base(extractor, state)
        {
            this.source.Open(path);
            this.relationships = new PropertyDictionary();
        }

        public override void OnStartElement(string name, bool isEmpty)
        {
            if (name.Equals("Relationship"))
            {
                this.relationships.J(this.reader.gf("Id").ToUpper(), this.reader.gf("Target"));
            }
        }

        public string ResolveTarget(string id)
        {
            if (this.relationships.ContainsKey((object) id.ToUpper()))
            {
                string target = (string) this.relationships.G(id.ToUpper());
                if (target.StartsWith("/"))
                {
                    return StringHelper.f(target, 1);
                }

                return "xl/" + target;
            }

            return null;
        }

        public ItemList<string> GetAllTargets()
        {
            ItemList<string> targets = new ItemList<string>();
            foreach (object key in this.relationships.L())
            {
                targets.Add(string.Concat(key));
            }

            return targets;
        }
    }

    internal sealed class StylesReader2 : XmlHandlerBase {
        private PropertyDictionary numberFormats;
        private MessageList cellFormats;
        private int section;
        public StylesReader2(EntryExtractorBase extractor, object state)
        : base(extractor, state)
        {
            this.source.Open("xl/styles.xml");
            this.numberFormats = new PropertyDictionary();
            this.cellFormats = new MessageList();
        }

        public override void OnStartElement(string name, bool isEmpty)
        {
            if (name.Equals("cellXfs"))
            {
                this.section = 2;
            }
            else if (name.Equals("numFmts"))
            {
                this.section = 1;
            }
            else if (this.section == 1 && name.Equals("numFmt"))
            {
                this.numberFormats.J(this.reader.gf("numFmtId"), AttributeMatcher.yN(this.reader.gf("formatCode")));
            }
            else if (this.section == 2 && name.Equals("xf"))
            {
                this.cellFormats.y((object) this.reader.gf("numFmtId"));
            }
        }

        public override void OnEndElement(string name, bool isEmpty)
        {
            if (name.Equals("cellXfs"))
            {
                this.section = 0;
            }
            else if (name.Equals("numFmts"))
            {
                this.section = 0;
            }
        }

        public string GetNumberFormat(int styleIndex)
        {
            string formatId = (string) this.cellFormats.T(styleIndex);
            if (AttributeMatcher.DT(formatId))
            {
                return null;
            }

            if (this.numberFormats.ContainsKey((object) formatId))
            {
                return (string) this.numberFormats.G(formatId);
            }

            return NumberFormatTables.GetFormatCode(formatId);
        }

        public int GetFormatType(int styleIndex)
        {
            string formatId = (string) this.cellFormats.T(styleIndex);
            if (AttributeMatcher.DT(formatId))
            {
                return 16;
            }

            return NumberFormatTables.GetCategoryId(formatId);
        }
    }

    internal sealed class SheetReader : XmlHandlerBase, IXmlContentHandler, ICharSource {
        private IPageLayout layout;
        private int lastColumn;
        private int lastRow;
        private MarkupTokenizer tokenizer;
        private StringPool2 stringPool;
        private string prefix;
        private SheetReader.CellBuilder cell = new SheetReader.CellBuilder();
        private SheetReader.ColumnRange columnRange = new SheetReader.ColumnRange();
        private bool rowStart = true;
        private int parseState = -1;
        private char[] charBuffer = new char[256];
        public SheetReader(EntryExtractorBase extractor, object state, IPageLayout layout)
        : base(extractor, state)
        {
            this.layout = layout;
            this.tokenizer = new MarkupTokenizer(this, state);
            this.tokenizer.SetEntityMode(1);
            this.stringPool = new StringPool2();
        }

        public void SetPrefix(string value)
        {
            this.prefix = value;
        }

        public bool HasPendingText()
        {
            return this.source.TryReadChunk();
        }

        public override void ReadChars(char[] buffer, int offset, int count)
        {
            this.tokenizer.FeedChars(buffer, offset, count);
        }

        public override void AppendText(string text)
        {
            if (this.parseState == 4)
            {
                this.cell.Append(text);
            }
        }

        public override void OnStartElementNs(string uri, string name, string localName, bool isEmpty)
        {
            if (this.prefix != null)
            {
                name = StringHelper.f(name, this.prefix.Length);
            }

            switch (name.Length)
            {
                case 1:
                    switch (name[0])
                    {
                        case 'c':
                            this.parseState = 3;
                            break;
                        case 't':
                        case 'v':
                            this.parseState = 4;
                            break;
                        case 'f':
                            this.parseState = 5;
                            break;
                    }

                    break;
                case 3:
                    if (name.Equals("row"))
                    {
                        this.parseState = 2;
                    }
                    else if (this.parseState == 1 && name.Equals("col"))
                    {
                        this.columnRange.minColumn = -1;
                        this.columnRange.maxColumn = -1;
                        this.columnRange.columnStyle = null;
                    }

                    break;
                case 4:
                    if (name.Equals("cols"))
                    {
                        this.parseState = 1;
                    }
                    break;
                default:
                    if (name.Equals("dimension"))
                    {
                        this.parseState = 0;
                    }

                    break;
            }
        }

        public override void OnEndElementNs(string uri, string name, string localName, bool isEmpty)
        {
            if (this.prefix != null)
            {
                name = StringHelper.f(name, this.prefix.Length);
            }

            if (this.parseState == 3 && name.Equals("c"))
            {
                if (this.cell.columnIndex == -1 || this.cell.columnIndex == 0)
                {
                    if (this.rowStart)
                    {
                        if (this.cell.rowIndex == 0 || this.cell.rowIndex == this.lastRow)
                        {
                            this.cell.rowIndex = this.lastRow + 1;
                        }

                        this.layout.SetTop(this.cell.rowIndex);
                        this.cell.columnIndex = 1;
                        this.rowStart = false;
                    }
                    else
                    {
                        this.cell.columnIndex = this.lastColumn + 1;
                    }
                }

                this.layout.SetCell(this.cell.rowIndex, this.cell.columnIndex, this.cell.Build(), this.cell.styleIndex, this.cell.cellType);
                this.lastColumn = this.cell.columnIndex;
                this.cell.Reset();
                this.cell.columnIndex = -1;
                this.cell.styleIndex = null;
                this.cell.cellType = null;
                this.parseState = 2;
            }
            else if (this.parseState == 4)
            {
                if (name.Equals("v") || name.Equals("t"))
                {
                    this.parseState = 3;
                }
            }
            else if (this.parseState == 2 && name.Equals("row"))
            {
                this.layout.SetLeft(this.cell.rowIndex);
                this.lastRow = this.cell.rowIndex;
                this.rowStart = true;
            }
            else if (this.parseState == 1 && name.Equals("col"))
            {
                for (int column = this.columnRange.minColumn; column <= this.columnRange.maxColumn; column++)
                {
                    this.layout.SetCellText(column, this.columnRange.columnStyle);
                }
            }
            else if (this.parseState == 5 && name.Equals("f"))
            {
                this.parseState = 3;
            }
        }

        public override void Close()
        {
            base.Close();
            this.tokenizer.Release();
        }

        public void OnCharacters(string name)
        {
            switch (this.parseState)
            {
                default:
                    return;
                case 3:
                    if (name.Length == 1)
                    {
                        char attribute = name[0];
                        switch (attribute)
                        {
                            default:
                                return;
                            case 'r':
                                int length = this.tokenizer.CopyValueTo(this.charBuffer, 0, this.charBuffer.Length);
                                int column = SheetUtils.ParseColumnLetters(this.charBuffer, 0, length);
                                this.cell.columnIndex = column;
                                return;
                            case 's':
                                this.cell.styleIndex = this.tokenizer.ExtractValue(this.stringPool);
                                return;
                            case 't':
                                this.cell.cellType = this.tokenizer.ExtractValue(this.stringPool);
                                return;
                        }
                    }

                    break;
                case 1:
                    if (AttributeMatcher.gX("min", name))
                    {
                        this.columnRange.minColumn = int.Parse(this.tokenizer.ReadValue());
                        return;
                    }
                    else if (AttributeMatcher.gX("max", name))
                    {
                        this.columnRange.maxColumn = int.Parse(this.tokenizer.ReadValue());
                        return;
                    }
                    else if (AttributeMatcher.gX("style", name))
                    {
                        this.columnRange.columnStyle = this.tokenizer.ReadValue();
                        return;
                    }

                    break;
                case 2:
                    if (this.IsSingleChar(name, 'r'))
                    {
                        int row = this.ReadInt();
                        this.cell.rowIndex = row;
                        this.layout.SetTop(row);
                        return;
                    }

                    break;
                case 0:
                    if (AttributeMatcher.gX("ref", name))
                    {
                        int[] bounds = SheetUtils.ParseDimension(this.tokenizer.ReadValue());
                        this.layout.SetBounds(bounds[0], bounds[1], bounds[2], bounds[3]);
                    }

                    break;
            }
        }

        public void AppendRawText(string text)
        {
            if (this.parseState == 4)
            {
                if (this.tokenizer.IsNewlineNormalized())
                {
                    text = AttributeMatcher.JL(text, "\r\n", "\n");
                }

                this.cell.Append(text);
            }
        }

        public void SetTrimWhitespace(bool value)
        {
            this.tokenizer.SetNormalizeNewlines(value);
        }

        private bool IsSingleChar(string text, char expected)
        {
            return text.Length == 1 && text[0] == expected;
        }

        private int ReadInt()
        {
            int length = this.tokenizer.CopyValueTo(this.charBuffer, 0, this.charBuffer.Length);
            int value = 0;
            for (int i = 0; i < length; i++)
            {
                int digit = this.charBuffer[i] - 48;
                value = value * 10 + digit;
            }

            return value;
        }

        private sealed class CellBuilder {
            public int rowIndex;
            public int columnIndex;
            public string cellType;
            public string styleIndex;
            public TextBuffer builder;
            public string pendingText;
            public CellBuilder()
            {
            }

            public string Build()
            {
                if (this.builder != null)
                {
                    if (this.pendingText != null)
                    {
                        this.builder.jFF(this.pendingText);
                        this.pendingText = null;
                    }

                    if (this.builder.m() != 0)
                    {
                        return this.builder.ToString();
                    }
                }
                else if (this.pendingText != null && this.pendingText.Length != 0)
                {
                    return this.pendingText;
                }

                return null;
            }

            public void Append(string text)
            {
                if (this.builder != null)
                {
                    this.builder.jFF(text);
                }
                else if (this.pendingText == null)
                {
                    this.pendingText = text;
                }
                else
                {
                    this.builder = new TextBuffer(this.pendingText.Length + text.Length);
                    this.builder.jFF(this.pendingText).jFF(text);
                    this.pendingText = null;
                }
            }

            public void Reset()
            {
                this.builder = null;
                this.pendingText = null;
            }
        }

        private sealed class ColumnRange {
            public int minColumn;
            public int maxColumn;
            public string columnStyle;
            public ColumnRange()
            {
            }
        }
    }
}
