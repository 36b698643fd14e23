/*
 * Turns a parsed SQL statement into one or more paged REST requests and writes the returned rows
 * into the query context. Execute finds the plan's endpoint and builds a parameter set from paired
 * paramnames/paramvalues entries, repeat elements and a URL. It then calls settings.ExecuteRequest
 * with this object as the page consumer, so every returned row passes through HandleResponse.
 * HandleResponse and WriteDealAssociations share rowCount, pageRowCount, rowLimit and
 * nextPageToken with Execute, which sends follow-up requests while a token is set and nothing has
 * been written yet. Resume tokens shaped count|offset, or url|offset for the deal and company
 * property-history tables, travel through the rows@next column or the page provider. Stored
 * procedures take a separate branch that supports only the ContactStatistics table.
 */
using EvdeFen.Sql;
using System;

namespace HubSpotConnector
{
    /// <summary>
    /// Holds the state of a single query. Nothing in this class resets the counters, isFirstRow or
    /// nextPageToken, so each Execute call expects a fresh instance.
    /// </summary>
    internal class ListRequestBuilder : ConnectorBase, ConnectorBase2, IPageConsumer
    {
        /// <summary>
        /// Starts as the plan's selected columns. For the property-history tables,
        /// AddPropertyHistoryElements appends the parent table's property columns to this same
        /// list, so the list has to be assigned before that call.
        /// </summary>
        private SchemaList<ColumnInfo> selectedColumns;
        /// <summary>
        /// Name map of the current response row, cast to FormParameters. The alias loop in
        /// HandleResponse adds column-name keys to it.
        /// </summary>
        private FormParameters rowColumns;
        /// <summary>
        /// Output column that receives each row's breakdown value for the analytics tables. It
        /// stays null for every other table, and that keeps the analytics block in HandleResponse
        /// from running.
        /// </summary>
        private string dimensionColumn;
        /// <summary>
        /// True when the analytics granularity starts with summarize/. In that case the breakdown
        /// value is also copied into breakdowndate.
        /// </summary>
        private bool isSummary;
        /// <summary>
        /// Read from the settings under the key pageprovider. It receives follow-up tokens for
        /// split history requests, CrmAssociations paging and paging driven by a known total.
        /// </summary>
        private PageProvider pageProvider;
        /// <summary>
        /// Last non-empty dealId seen. History rows that arrive without one are given this value,
        /// so every version row keeps its deal.
        /// </summary>
        private string lastDealId;
        /// <summary>
        /// Same carry-forward as lastDealId, used for CompanyPropertiesHistory rows that lack a
        /// companyId.
        /// </summary>
        private string lastCompanyId;
        public void Execute(IConnectionSettings settings)
        {
            // Both loads run before anything below reads Query, Plan, TableName or DataConnection.
            LoadSettings(settings);
            this.LoadTable();
            pageProvider = (PageProvider)settings.GetObject("pageprovider");
            if (Query.GetStatementType() == StatementType.SELECT)
            {
                StartPlan();
                // A rows@next value means this call resumes an earlier read. The plan gets the raw
                // token here, and the token is split again further down into a row count and a
                // page value.
                if (!StringUtil.IsNullOrEmpty(settings.GetProperty("rows@next")))
                {
                    Plan.SetResumeToken(settings.GetProperty("rows@next"));
                }
                Plan.SetColumns(TableColumns);
                // When the connection does not set ShowListMemberships, it defaults to true.
                bool showListMemberships = DataConnection.GetBoolProperty("ShowListMemberships", true);
                Plan.SetShowListMemberships(showListMemberships);
                // Evaluate runs only after the resume token, columns and membership flag are in
                // place. The URL, endpoint kind, criteria and selected columns read below all come
                // from the plan after this call.
                Plan.Evaluate();
                PlanUrl = Plan.GetUrl();
                endpoint = Plan.GetEndpointKind();
                // All four property-file paths are read up front. An empty value means that object
                // type falls back to the select names of the chosen columns.
                string contactPropertiesFile = DataConnection.GetConnectionProperty("ContactPropertiesFile");
                string dealPropertiesFile = DataConnection.GetConnectionProperty("DealPropertiesFile");
                string companyPropertiesFile = DataConnection.GetConnectionProperty("CompanyPropertiesFile");
                string ticketPropertiesFile = DataConnection.GetConnectionProperty("TicketPropertiesFile");
                // When the plan resolves to no endpoint, no request is sent and Execute ends
                // without writing rows.
                if (!endpoint.Equals(EndpointCatalog.EndpointKind.None))
                {
                    // For the all-contacts and all-companies endpoints with no query string,
                    // reading goes to ContactListReader and none of the parameter building below
                    // runs.
                    if (IsIdOnlyQuery(endpoint, PlanUrl, Query.GetStatement()))
                    {
                        new ContactListReader().RunListQuery(endpoint, base.Context, base.Parameters, TableName, Plan.GetModifiedSince());
                    }
                    else
                    {
                        string pagingParam = EndpointCatalog.GetPagingParameter(endpoint);
                        // Adds a formSubmissionMode pair only for Contacts, ContactsInList and
                        // ContactFormSubmissions. The rules are in AddFormSubmissionMode.
                        AddFormSubmissionMode(TableName, DataConnection, base.Parameters, Plan.ReadsFormSubmissions());
                        string repeatElement = EndpointCatalog.GetRowElement(endpoint);
                        // Read before AddPropertyHistoryElements, which appends to this list.
                        selectedColumns = Plan.GetSelectedColumns();
                        // The three history tables read one repeat element per property instead of
                        // a single row element. If no property column survives the select and
                        // exclude filtering, no request is made and the query returns no rows.
                        if (TextHelper.EqualsIgnoreCase(TableName, "ContactPropertiesHistory") || TextHelper.EqualsIgnoreCase(TableName, "dealpropertieshistory") || TextHelper.EqualsIgnoreCase(TableName, "companypropertieshistory"))
                        {
                            AddPropertyHistoryElements(repeatElement);
                            if (base.Parameters.GetValueCount("propertyrepeatelement") == 0)
                                return;
                        }
                        else
                        {
                            base.Parameters.SetValue("repeatelement", repeatElement);
                        }
                        // The full column list for the table. HandleResponse uses it later for
                        // path aliases and option labels.
                        columns = ColumnMapper.GetColumns(settings, TableName);
                        using (ColumnEnumerator<ColumnInfo> enumerator = selectedColumns.Elements())
                        {
                            while (enumerator.MoveNext())
                            {
                                ColumnInfo column = enumerator.Current;
                                // CompanyContacts responses are read through the alternative path.
                                // Every other endpoint uses the normal relative path.
                                string xpath = endpoint == EndpointCatalog.EndpointKind.CompanyContacts ? column.GetExtraInfo("other:alternativerelativexpath") : column.GetExtraInfo("other:relativexpath");
                                // Each aggregate column is registered as a pair: the row element
                                // joined with the column path, and the column name. For example,
                                // row element /json/deals and path /num give /json/deals/num.
                                // HandleResponse skips these columns when it builds aliases.
                                if (StringUtil.ParseBool(column.GetExtraInfo("other:isaggregate"), false))
                                {
                                    base.Parameters.SetValue("aggregatexpaths#", repeatElement + xpath);
                                    base.Parameters.SetValue("aggregatenames#", column.GetColumnName());
                                }
                            }
                        }
                        // DealStages asks only for the dealstage property with its history and
                        // turns associations off.
                        if (StringUtil.EqualsIgnoreCase(TableName, "DealStages"))
                        {
                            base.Parameters.SetValue("paramnames#", "includeAssociations");
                            base.Parameters.SetValue("paramvalues#", "false");
                            base.Parameters.SetValue("paramnames#", "propertiesWithHistory");
                            base.Parameters.SetValue("paramvalues#", "dealstage");
                            base.Parameters.SetValue("paramnames#", "property");
                            base.Parameters.SetValue("paramvalues#", "dealstage");
                        }
                        else if (endpoint == EndpointCatalog.EndpointKind.Contacts || endpoint == EndpointCatalog.EndpointKind.RecentlyCreatedContacts || endpoint == EndpointCatalog.EndpointKind.ContactsById || endpoint == EndpointCatalog.EndpointKind.RecentlyUpdatedContacts || endpoint == EndpointCatalog.EndpointKind.ContactsByToken || endpoint == EndpointCatalog.EndpointKind.ContactsInList || endpoint == EndpointCatalog.EndpointKind.Deals || endpoint == EndpointCatalog.EndpointKind.Companies || endpoint == EndpointCatalog.EndpointKind.Products || endpoint == EndpointCatalog.EndpointKind.LineItems || endpoint == EndpointCatalog.EndpointKind.CompanyContacts || endpoint == EndpointCatalog.EndpointKind.RecentCompanies || endpoint == EndpointCatalog.EndpointKind.Quotes || endpoint == EndpointCatalog.EndpointKind.Calls || endpoint == EndpointCatalog.EndpointKind.DealsWithHistory || endpoint == EndpointCatalog.EndpointKind.Tickets || endpoint == EndpointCatalog.EndpointKind.RecentDeals || endpoint == EndpointCatalog.EndpointKind.DealSearch || endpoint == EndpointCatalog.EndpointKind.CompaniesWithHistory)
                        {
                            // Among the record endpoints, only deals, tickets, recent deals and
                            // deal search also ask for associations.
                            if (endpoint == EndpointCatalog.EndpointKind.Deals || endpoint == EndpointCatalog.EndpointKind.Tickets || endpoint == EndpointCatalog.EndpointKind.RecentDeals || endpoint == EndpointCatalog.EndpointKind.DealSearch)
                            {
                                base.Parameters.SetValue("paramnames#", "includeAssociations");
                                base.Parameters.SetValue("paramvalues#", "true");
                            }
                            // The property parameter's name depends on the endpoint. It is
                            // properties for deals, companies, tickets, recent deals and deal
                            // search, propertiesWithHistory for the two history endpoints, and
                            // property otherwise. Products, line items, quotes and calls switch to
                            // properties only when no property file applies.
                            string propertyParam = "property";
                            if (endpoint == EndpointCatalog.EndpointKind.Deals || endpoint == EndpointCatalog.EndpointKind.Companies || endpoint == EndpointCatalog.EndpointKind.Tickets || endpoint == EndpointCatalog.EndpointKind.RecentDeals || endpoint == EndpointCatalog.EndpointKind.DealSearch)
                            {
                                propertyParam = "properties";
                            }
                            else if (endpoint == EndpointCatalog.EndpointKind.DealsWithHistory || endpoint == EndpointCatalog.EndpointKind.CompaniesWithHistory)
                            {
                                propertyParam = "propertiesWithHistory";
                            }
                            if (Plan.ReadsListMemberships())
                            {
                                base.Parameters.SetValue("paramnames#", "showListMemberships");
                                base.Parameters.SetValue("paramvalues#", "true");
                            }
                            // The first matching non-empty property file wins and replaces
                            // per-column selection entirely. Deals, companies and tickets each
                            // read only their own file, and only for the plain Deals, Companies
                            // and Tickets kinds.
                            if (!StringUtil.IsNullOrEmpty(contactPropertiesFile) && (endpoint == EndpointCatalog.EndpointKind.Contacts || endpoint == EndpointCatalog.EndpointKind.RecentlyCreatedContacts || endpoint == EndpointCatalog.EndpointKind.ContactsById || endpoint == EndpointCatalog.EndpointKind.RecentlyUpdatedContacts || endpoint == EndpointCatalog.EndpointKind.ContactsByToken || endpoint == EndpointCatalog.EndpointKind.ContactsInList))
                            {
                                AddPropertiesFromFile(contactPropertiesFile, propertyParam);
                            }
                            else if (!StringUtil.IsNullOrEmpty(dealPropertiesFile) && endpoint == EndpointCatalog.EndpointKind.Deals)
                            {
                                AddPropertiesFromFile(dealPropertiesFile, propertyParam);
                            }
                            else if (!StringUtil.IsNullOrEmpty(companyPropertiesFile) && endpoint == EndpointCatalog.EndpointKind.Companies)
                            {
                                AddPropertiesFromFile(companyPropertiesFile, propertyParam);
                            }
                            else if (!StringUtil.IsNullOrEmpty(ticketPropertiesFile) && endpoint == EndpointCatalog.EndpointKind.Tickets)
                            {
                                AddPropertiesFromFile(ticketPropertiesFile, propertyParam);
                            }
                            else
                            {
                                if (endpoint == EndpointCatalog.EndpointKind.Products || endpoint == EndpointCatalog.EndpointKind.LineItems || endpoint == EndpointCatalog.EndpointKind.Quotes || endpoint == EndpointCatalog.EndpointKind.Calls)
                                {
                                    propertyParam = "properties";
                                }
                                // This first pass only measures. selectParams is built to compare
                                // its length with maxUrlLength, and namedColumns collects the
                                // columns that have a select name, which a split request needs.
                                UrlBuilder selectParams = new UrlBuilder();
                                SchemaList<ColumnInfo> namedColumns = new SchemaList<ColumnInfo>();
                                using (ColumnEnumerator<ColumnInfo> enumerator = selectedColumns.Elements())
                                {
                                    while (enumerator.MoveNext())
                                    {
                                        ColumnInfo column = enumerator.Current;
                                        if (!StringUtil.IsNullOrEmpty(column.GetExtraInfo("other:selectname")))
                                        {
                                            selectParams.Append("&" + propertyParam + "=" + column.GetExtraInfo("other:selectname"));
                                            namedColumns.Add(column);
                                        }
                                    }
                                }
                                // Both limits must hold. selectedColumns.Size counts every
                                // selected column, not only those with a select name. For example,
                                // 300 selected columns fail the check even when the joined string
                                // is short.
                                if (selectParams.GetLength() < maxUrlLength && selectedColumns.Size() <= maxSelectColumns)
                                {
                                    using (ColumnEnumerator<ColumnInfo> enumerator = selectedColumns.Elements())
                                    {
                                        while (enumerator.MoveNext())
                                        {
                                            ColumnInfo column = enumerator.Current;
                                            if (!StringUtil.IsNullOrEmpty(column.GetExtraInfo("other:selectname")))
                                            {
                                                // Each name is set just before its value, so
                                                // paramnames and paramvalues stay aligned by index.
                                                // The paging loop at the end of Execute relies on
                                                // this when it looks up the paging value by the
                                                // position of its name.
                                                base.Parameters.SetValue("paramnames#", propertyParam);
                                                base.Parameters.SetValue("paramvalues#", column.GetExtraInfo("other:selectname"));
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Past either limit, the history tables split the property
                                    // list across several URLs. Other tables hand reading to
                                    // ContactListReader together with sharedParams. Either way
                                    // Execute returns here, and the paging code below is skipped.
                                    if (StringUtil.EqualsIgnoreCase(TableName, "DealPropertiesHistory") || StringUtil.EqualsIgnoreCase(TableName, "CompanyPropertiesHistory"))
                                    {
                                        QueueSplitRequests(settings, PlanUrl, namedColumns, propertyParam);
                                    }
                                    else
                                    {
                                        new ContactListReader().RunWithSink(endpoint, base.Context, base.Parameters, TableName, Plan.GetModifiedSince(), sharedParams);
                                    }
                                    return;
                                }
                            }
                        }
                        else if (endpoint == EndpointCatalog.EndpointKind.RecentContacts || endpoint == EndpointCatalog.EndpointKind.ListContacts || endpoint == EndpointCatalog.EndpointKind.ContactProfiles)
                        {
                            // These endpoints always ask for list memberships. They request each
                            // property whose static path contains /properties.
                            base.Parameters.SetValue("paramnames#", "showListMemberships");
                            base.Parameters.SetValue("paramvalues#", "true");
                            foreach (ColumnInfo column in columns)
                            {
                                if (!StringUtil.IsNullOrEmpty(column.GetExtraInfo("other:staticxpath")))
                                {
                                    string staticXpath = column.GetExtraInfo("other:staticxpath");
                                    // "/json/contacts" is 14 characters long, so
                                    // /json/contacts/identity becomes /json/identity for profile
                                    // responses.
                                    if (endpoint == EndpointCatalog.EndpointKind.ContactProfiles && staticXpath.StartsWith("/json/contacts"))
                                    {
                                        staticXpath = "/json" + TextHelper.Substring(staticXpath, 14);
                                    }
                                    // The offset of 12 skips "/properties/". For example,
                                    // /json/contacts/properties/firstname/value yields firstname,
                                    // the text up to the last slash.
                                    if (staticXpath.Contains("/properties"))
                                    {
                                        base.Parameters.SetValue("paramnames#", "property");
                                        base.Parameters.SetValue("paramvalues#", TextHelper.Substring(staticXpath, staticXpath.IndexOf("/properties") + 12, staticXpath.LastIndexOf('/')));
                                    }
                                }
                            }
                            // HandleResponse compares each row's listid with this value and drops
                            // rows that belong to other lists.
                            if (endpoint == EndpointCatalog.EndpointKind.ListContacts)
                            {
                                listId = base.Context.GetProperty("listid");
                            }
                        }
                        else if (endpoint == EndpointCatalog.EndpointKind.ContactLists)
                        {
                            base.Parameters.SetValue("paramnames#", "includeProperties");
                            base.Parameters.SetValue("paramvalues#", "true");
                        }
                        else if (endpoint == EndpointCatalog.EndpointKind.Analytics)
                        {
                            // For Analytics, PlanUrl is replaced by a formatted URL, and sort and
                            // date pairs may be added.
                            PlanUrl = BuildAnalyticsUrl(Query, PlanUrl);
                        }
                        // ExtraUrlParameters is a comma-separated list such as a=1,b=2. It is also
                        // stored in extraValues, so every output row echoes it.
                        string extraUrlParameters = (string)Plan.GetCriteriaMap().Get("ExtraUrlParameters");
                        if (!StringUtil.IsNullOrEmpty(extraUrlParameters))
                        {
                            extraValues.Put("ExtraUrlParameters", extraUrlParameters);
                            string[] pairs = StringUtil.Split(extraUrlParameters, ',');
                            foreach (string pair in pairs)
                            {
                                int separator = pair.IndexOf('=');
                                // A pair is rejected when it has no '=', starts with '=' or ends
                                // with '='. Only the first '=' splits the pair, so a=b=c gives the
                                // name a and the value b=c.
                                if (separator == -1 || separator == pair.Length - 1 || separator == 0)
                                {
                                    throw ErrorMessageCatalog.CreateError("HubSpotSelect", "The input for ExtraUrlParameters is incorrect. The input '{0}' is not a valid name=value pair.", new object[] { pair });
                                }
                                string name = TextHelper.Substring(pair, 0, separator);
                                string value = TextHelper.Substring(pair, separator + 1, pair.Length);
                                // Both halves are URL-encoded before they join the request.
                                base.Parameters.SetValue("paramnames#", StringUtil.UrlEncode(name));
                                base.Parameters.SetValue("paramvalues#", StringUtil.UrlEncode(value));
                            }
                        }
                        // Three sources set the page value, and each later one replaces the
                        // earlier: first the plan's offset, then the SQL OFFSET when the endpoint
                        // pages by offset, then a rows@next token.
                        string pageValue = Plan.GetOffset();
                        // A LIMIT becomes rowLimit only when the URL applies every filter and the
                        // table is not a child table. Otherwise rowLimit stays 0, which all
                        // counting code treats as unlimited.
                        if (Plan.UrlFiltersAll() && Query.GetSelect().GetLimit() > 0 && !StringUtil.ParseBool(base.TableDefinition.GetExtraInfo("other:childtable"), false))
                        {
                            rowLimit = Query.GetSelect().GetLimit();
                        }
                        if (Query.GetSelect().GetOffset() > 0 && pagingParam.Equals("offset"))
                        {
                            pageValue = "" + Query.GetSelect().GetOffset();
                        }
                        if (!StringUtil.IsNullOrEmpty(settings.GetProperty("rows@next")))
                        {
                            // Token format is count|page. For example, 200|abc restores rowCount
                            // to 200 and sends abc as the page value. The deal and company history
                            // tables leave rowCount at 0, because the first part of their token is
                            // a URL.
                            string[] nextParts = StringUtil.Split(settings.GetProperty("rows@next"), "|");
                            if (!StringUtil.EqualsIgnoreCase(TableName, "dealpropertieshistory") && !StringUtil.EqualsIgnoreCase(TableName, "companypropertieshistory"))
                            {
                                rowCount = StringUtil.ParseInt(nextParts[0]);
                            }
                            pageValue = nextParts[1];
                        }
                        // No paging pair is sent when either the value or the parameter name is
                        // empty.
                        if (!StringUtil.IsNullOrEmpty(pageValue) && !StringUtil.IsNullOrEmpty(pagingParam))
                        {
                            base.Parameters.SetValue("paramnames#", pagingParam);
                            base.Parameters.SetValue("paramvalues#", pageValue ?? "");
                        }
                        // Examples: a page size of 250 with LIMIT 20 requests 20 rows, and a page
                        // size of 0 with no limit requests 100. DealAssociations always sends the
                        // endpoint's own size. A negative page size sends no size pair.
                        pageSize = EndpointCatalog.GetPageSize(endpoint);
                        if (pageSize >= 0)
                        {
                            base.Parameters.SetValue("paramnames#", EndpointCatalog.GetPageSizeParameter(endpoint));
                            int requestSize = pageSize;
                            if (!TextHelper.EqualsIgnoreCase(TableName, "DealAssociations"))
                            {
                                if (rowLimit > 0 && rowLimit < pageSize)
                                {
                                    requestSize = rowLimit;
                                }
                                else if (pageSize == 0)
                                {
                                    requestSize = 100;
                                }
                            }
                            base.Parameters.SetValue("paramvalues#", "" + requestSize);
                        }
                        // These criteria values go into extraValues, and WriteExtraValues writes
                        // them into every output row. That lets a filter column show up in results
                        // even when the response row does not carry it.
                        if (endpoint == EndpointCatalog.EndpointKind.ContactsInList)
                        {
                            extraValues.Put("listid", (string)Plan.GetCriteriaMap().Get("listid"));
                        }
                        else if (endpoint == EndpointCatalog.EndpointKind.FormSubmissions)
                        {
                            extraValues.Put("formguid", (string)Plan.GetCriteriaMap().Get("formguid"));
                        }
                        else if (endpoint == EndpointCatalog.EndpointKind.FormFields)
                        {
                            extraValues.Put("formguid", (string)Plan.GetCriteriaMap().Get("formguid"));
                        }
                        else if (endpoint == EndpointCatalog.EndpointKind.CompanyContacts)
                        {
                            // The company id may be stored under either spelling. The spaced key
                            // is used when it has a value.
                            string companyIdKey = !StringUtil.IsNullOrEmpty((string)Plan.GetCriteriaMap().Get("associated company id")) ? "associated company id" : "associatedcompanyid";
                            extraValues.Put(companyIdKey, (string)Plan.GetCriteriaMap().Get(companyIdKey));
                            base.Parameters.SetValue("setUseSink", "true");
                            base.Parameters.SetValue("matchProperties", "true");
                        }
                        else if (endpoint == EndpointCatalog.EndpointKind.EmailSubscriptions)
                        {
                            extraValues.Put("email", (string)Plan.GetCriteriaMap().Get("email"));
                        }
                        else if (endpoint == EndpointCatalog.EndpointKind.ContactSearch)
                        {
                            extraValues.Put("searchterms", (string)Plan.GetCriteriaMap().Get("searchterms"));
                        }
                        else if (endpoint == EndpointCatalog.EndpointKind.Owners)
                        {
                            extraValues.Put("includeinactive", StringUtil.Coalesce((string)Plan.GetCriteriaMap().Get("includeinactive"), "false"));
                        }
                        else if (endpoint == EndpointCatalog.EndpointKind.CrmAssociations)
                        {
                            extraValues.Put("DefinitionId", Plan.GetCriteria().Get("definitionid"));
                            extraValues.Put("FromObjectId", Plan.GetCriteria().Get("fromobjectid"));
                        }
                        // The subrepeatpath assignments run in order: first the settings value,
                        // then the endpoint's own path, then the FormSubmissions path. When
                        // several apply, the one set last is what this block leaves.
                        base.Parameters.SetValue("url", PlanUrl);
                        if (!StringUtil.IsNullOrEmpty(settings.GetProperty("subrepeatpath")))
                        {
                            base.Parameters.SetValue("subrepeatpath", repeatElement + settings.GetProperty("subrepeatpath"));
                        }
                        string subRepeatPath = EndpointCatalog.GetSubRepeatPath(endpoint);
                        if (!StringUtil.IsNullOrEmpty(subRepeatPath))
                        {
                            base.Parameters.SetValue("subrepeatpath", repeatElement + subRepeatPath);
                        }
                        if (StringUtil.EqualsIgnoreCase(TableName, "FormSubmissions"))
                        {
                            base.Parameters.SetValue("subrepeatpath", "/json/results");
                        }
                        if (TextHelper.EqualsIgnoreCase(TableName, "EcommerceSettings"))
                        {
                            // EcommerceSettings reads four sub-repeat paths at indexes 0 to 3, one
                            // per sync-settings block. HandleResponse writes these rows through
                            // WriteOutputRow.
                            base.Parameters.SetIndexedValue("subrepeatpath", repeatElement + "/productSyncSettings/properties", 0);
                            base.Parameters.SetIndexedValue("subrepeatpath", repeatElement + "/lineItemSyncSettings/properties", 1);
                            base.Parameters.SetIndexedValue("subrepeatpath", repeatElement + "/dealSyncSettings/properties", 2);
                            base.Parameters.SetIndexedValue("subrepeatpath", repeatElement + "/contactSyncSettings/properties", 3);
                        }
                        // Deal search is sent as a POST that carries the plan's search body.
                        if (endpoint == EndpointCatalog.EndpointKind.DealSearch)
                        {
                            base.Parameters.SetValue("requesttype", "POST");
                            base.Parameters.SetValue("postdata", Plan.GetSearchBody());
                        }
                        // The first request. Each row it returns goes to HandleResponse on this
                        // object.
                        settings.ExecuteRequest(new HubSpotPagedExecutor(), base.Parameters, this, settings.NewRow());
                        string previousToken = null;
                        // Follow-up pages are fetched only while HandleResponse or
                        // WriteDealAssociations has left a token and pageRowCount is still 0,
                        // meaning nothing has been written. A token equal to the previous one ends
                        // the loop, so a response that repeats its token cannot cycle.
                        while (!StringUtil.IsNullOrEmpty(nextPageToken) && pageRowCount == 0)
                        {
                            if (nextPageToken.Equals(previousToken))
                                break;
                            previousToken = nextPageToken;
                            bool replaced = false;
                            // The paging value is replaced at the index of its name. It is
                            // appended as a new pair when the earlier request carried none.
                            for (int index = 0; index < base.Parameters.GetValueCount("paramnames"); index++)
                            {
                                if (base.Parameters.GetIndexedValue("paramnames", index).Equals(pagingParam))
                                {
                                    base.Parameters.SetIndexedValue("paramvalues", nextPageToken, index);
                                    replaced = true;
                                    break;
                                }
                            }
                            if (!replaced)
                            {
                                base.Parameters.AddValue("paramnames", pagingParam);
                                base.Parameters.AddValue("paramvalues", nextPageToken);
                            }
                            // The token is cleared before the request, so the loop continues only
                            // if this response sets a new one.
                            nextPageToken = null;
                            settings.ExecuteRequest(new HubSpotPagedExecutor(), base.Parameters, this, settings.NewRow());
                        }
                    }
                }
            }
            else if (Query.IsStoredProcedure())
            {
                // Stored procedures take their table from the tablename setting. Only
                // ContactStatistics maps to an endpoint, and any other name throws.
                base.Parameters.SetValue("subrepeatpath", settings.GetProperty("subrepeatpath"));
                string tableName = settings.GetProperty("tablename");
                if (StringUtil.IsNullOrEmpty(tableName))
                {
                    throw ErrorMessageCatalog.CreateError("Select", "There is a problem with the stored procedure. Expected a table name to be specified but instead found none for stored procedure [{0}].", new object[] { Query.GetOriginal() });
                }
                string repeatElement = "";
                string url = "";
                EndpointCatalog.EndpointKind kind = EndpointCatalog.EndpointKind.None;
                if (TextHelper.EqualsIgnoreCase(tableName, "ContactStatistics"))
                {
                    kind = EndpointCatalog.EndpointKind.ContactStatistics;
                    url = EndpointCatalog.GetReadUrl(kind);
                }
                if (kind == EndpointCatalog.EndpointKind.None)
                {
                    throw ErrorMessageCatalog.CreateError("Select", "Unable to execute the stored procedure {0}. There is a problem with the defined table name.", new object[] { Query.GetOriginal() });
                }
                repeatElement = EndpointCatalog.GetRowElement(kind);
                base.Parameters.SetValue("url", url);
                base.Parameters.SetValue("repeatelement", repeatElement);
                // ExecuteForRows returns the rows instead of streaming them. Only the first row is
                // used, and it becomes one output row with lastnewcontactat passed through
                // FormatDate.
                IResponse[] results = settings.ExecuteForRows(new HubSpotPagedExecutor(), base.Parameters, settings.NewRow());
                if (kind == EndpointCatalog.EndpointKind.ContactStatistics && results.Length > 0)
                {
                    IResponse statistics = results[0];
                    base.Context.SetColumnValue("lastnewcontactat", this.FormatDate(statistics.GetValue("lastnewcontactat")));
                    base.Context.SetColumnValue("contacts", statistics.GetValue("contacts"));
                    base.Context.WriteRow();
                }
            }
        }
        /// <summary>
        /// Sends the first chunk of property parameters now and queues every other chunk on the
        /// page provider as a url| 0 token. On resume, the first part of the token is the URL to
        /// call and the second part becomes the offset pair, so the column list is not split again.
        /// </summary>
        private void QueueSplitRequests(IConnectionSettings settings, string baseUrl, SchemaList<ColumnInfo> namedColumns, string propertyParam)
        {
            string url = baseUrl;
            if (!StringUtil.IsNullOrEmpty(Plan.GetResumeToken()))
            {
                string[] nextParts = StringUtil.Split(settings.GetProperty("rows@next"), "|");
                url = nextParts[0];
                base.Parameters.SetValue("paramnames#", "offset");
                base.Parameters.SetValue("paramvalues#", nextParts[1] ?? "");
            }
            else
            {
                // Example: chunks c0, c1 and c2 send baseUrl+c0 now and queue baseUrl+c1 and
                // baseUrl+c2, each with a zero offset.
                string[] chunks = StringUtil.ToArray(SplitSelectParameters(namedColumns, maxUrlLength, maxSelectColumns, propertyParam));
                url += chunks[0];
                for (int index = 1; index < chunks.Length; index++)
                {
                    pageProvider.SetNext(baseUrl + chunks[index] + "| 0");
                }
            }
            base.Parameters.SetValue("url", url);
            settings.ExecuteRequest(new HubSpotPagedExecutor(), base.Parameters, this, settings.NewRow());
        }
        private void AddPropertyHistoryElements(string repeatElement)
        {
            ColumnCollection parentColumns;
            // The history table names its source table in the other:parent attribute. The property
            // columns are taken from that parent.
            TableInfo table = ColumnMapper.FindTable(base.Context, TableName, true);
            parentColumns = ColumnMapper.GetColumnCollection(base.Context, table.GetExtraInfo("other:parent"));
            // Turns on sink mode and asks the API for each property's value together with its
            // history.
            base.Parameters.SetValue("setUseSink", "true");
            base.Parameters.SetValue("paramnames#", "propertyMode");
            base.Parameters.SetValue("paramvalues#", "value_and_history");
            SchemaList<string> excludedColumns = Plan.GetExcludedNames();
            SchemaList<string> includedColumns = Plan.GetSelectedNames();
            foreach (ColumnInfo column in parentColumns.ToArray())
            {
                string xpath = column.GetExtraInfo("other:relativexpath");
                string selectName = column.GetExtraInfo("other:selectname");
                string columnName = column.GetColumnName();
                if (!StringUtil.IsNullOrEmpty(xpath) && xpath.StartsWith("/properties/"))
                {
                    // A column is dropped when it is excluded, or when any columns were selected
                    // and it is not among them. With no selection, every property column is kept.
                    if (excludedColumns.Contains(columnName) || (includedColumns.Size() > 0 && !includedColumns.Contains(columnName)))
                        continue;
                    if (!StringUtil.IsNullOrEmpty(selectName))
                    {
                        // sharedParams maps an API select name to its column name.
                        // MergePropertyValue uses this map to rename the propertyname values of
                        // history rows.
                        sharedParams.Put(selectName, columnName);
                    }
                    // Example: /properties/amount/value under row element /json/deals becomes
                    // /json/deals/properties/amount/versions.
                    xpath = repeatElement + StringUtil.Replace(xpath, "/value", "/versions");
                    selectedColumns.Add(column);
                    base.Parameters.SetValue("propertyrepeatelement#", xpath);
                }
            }
            // Each id from the plan is added as an idlist entry.
            SchemaList<string> ids = Plan.GetIds();
            using (ColumnEnumerator<string> enumerator = ids.Elements())
            {
                while (enumerator.MoveNext())
                {
                    string id = enumerator.Current;
                    base.Parameters.SetValue("idlist#", id);
                }
            }
        }
        public string GetDefaultString()
        {
            string value = "";
            return value;
        }
        /// <summary>
        /// Returns true only for AllContacts or AllCompanies when the URL has no query string, that
        /// is, no '?' or a '?' as its last character. An AllContacts query that selects one plain
        /// column named id returns false. Every other kind returns false.
        /// </summary>
        public static bool IsIdOnlyQuery(EndpointCatalog.EndpointKind kind, string url, SqlStatement statement)
        {
            bool result = false;
            if (url.IndexOf('?') == -1 || url.IndexOf('?') == url.Length - 1)
            {
                if (kind == EndpointCatalog.EndpointKind.AllContacts && statement.GetColumns().Size() == 1 && (statement.GetColumns().Get(0) is SqlGeneralColumn) && StringUtil.EqualsIgnoreCase(statement.GetColumns().Get(0).GetColumnName(), "id"))
                {
                    result = false;
                }
                else if (kind == EndpointCatalog.EndpointKind.AllContacts || kind == EndpointCatalog.EndpointKind.AllCompanies)
                {
                    result = true;
                }
            }
            return result;
        }
        /// <summary>
        /// Runs the query through ApiRequester.D and compares the first result's totalcount with
        /// 10000. A missing or unparsable count reads as 0, so the check passes. A
        /// ConnectorException gives false, while other exceptions propagate.
        /// </summary>
        public static bool TryGetTotalWithinLimit(string query, ConnectionSettings connection)
        {
            try
            {
                IResponse[] results = ApiRequester.D(query, connection);
                return StringUtil.ParseInt(results[0].GetValue("totalcount"), 0) <= 10000;
            }
            catch (ConnectorException)
            {
            }
            return false;
        }
        /// <summary>
        /// Expands one deal row into one output row per associated company id, followed by one per
        /// contact id, with AssociationType set to COMPANY or CONTACT. Once rowLimit is reached,
        /// the remaining ids are skipped and nextPageToken is emptied, which stops the paging loop
        /// in Execute. Example: with a limit of 3, a deal with two companies and two contacts
        /// writes both companies and the first contact.
        /// </summary>
        private void WriteDealAssociations(IResponse row)
        {
            string companyIds = row.GetValue("associations_AssociatedCompanyIds");
            string contactIds = row.GetValue("associations_AssociatedVids");
            string dealId = row.GetValue("dealid");
            // Accepts either the has-more or the hasMore flag. hasMore is checked only when
            // has-more is absent or false.
            bool hasMore = !StringUtil.IsNullOrEmpty(row.GetValue("has-more")) && StringUtil.ParseBool(row.GetValue("has-more"), false);
            if (!hasMore)
            {
                hasMore = !StringUtil.IsNullOrEmpty(row.GetValue("hasMore")) && StringUtil.ParseBool(row.GetValue("hasMore"), false);
            }
            // The offset becomes the next token only when more pages exist and the limit has not
            // been reached.
            if (hasMore && (rowCount < rowLimit || rowLimit <= 0))
            {
                if (!StringUtil.IsNullOrEmpty(row.GetValue("offset")))
                {
                    nextPageToken = row.GetValue("offset");
                }
            }
            if (!StringUtil.IsNullOrEmpty(companyIds))
            {
                foreach (string companyId in StringUtil.SplitList(companyIds, true))
                {
                    base.Context.SetColumnValue("dealid", dealId);
                    base.Context.SetColumnValue("AssociatedId", companyId);
                    base.Context.SetColumnValue("AssociationType", "COMPANY");
                    if (rowCount < rowLimit || rowLimit <= 0)
                    {
                        rowCount++;
                        pageRowCount++;
                        if (hasMore && (rowCount < rowLimit || rowLimit <= 0))
                        {
                            // rows@next is set only while more pages exist and the limit is not
                            // reached. It holds count|offset, so a later call can resume after
                            // this row.
                            base.Context.SetColumnValue("rows@next", string.Concat(rowCount, "|", row.GetValue("offset")));
                        }
                        base.Context.WriteRow();
                    }
                    else
                    {
                        nextPageToken = "";
                    }
                }
            }
            if (!StringUtil.IsNullOrEmpty(contactIds))
            {
                foreach (string contactId in StringUtil.SplitList(contactIds, true))
                {
                    base.Context.SetColumnValue("dealid", dealId);
                    base.Context.SetColumnValue("AssociatedId", contactId);
                    base.Context.SetColumnValue("AssociationType", "CONTACT");
                    if (rowCount < rowLimit || rowLimit <= 0)
                    {
                        rowCount++;
                        pageRowCount++;
                        if (hasMore && (rowCount < rowLimit || rowLimit <= 0))
                        {
                            base.Context.SetColumnValue("rows@next", string.Concat(rowCount, "|", row.GetValue("offset")));
                        }
                        base.Context.WriteRow();
                    }
                    else
                    {
                        nextPageToken = "";
                    }
                }
            }
        }
        public void HandleResponse(IResponse row)
        {
            // A row carrying childpagingrow only records the next page token. It is never written
            // or counted.
            string childPagingRow = row.GetValue("childpagingrow");
            if (!StringUtil.IsNullOrEmpty(childPagingRow))
            {
                nextPageToken = childPagingRow;
                return;
            }
            // The alias map is built from the first row, and from every row for CompanyContacts,
            // where non-property columns use the alternative path.
            if (isFirstRow || endpoint == EndpointCatalog.EndpointKind.CompanyContacts)
            {
                rowColumns = (FormParameters)row.GetNames();
                if (columns != null)
                {
                    foreach (ColumnInfo column in columns)
                    {
                        string xpath = column.GetExtraInfo("other:relativexpath");
                        if (endpoint == EndpointCatalog.EndpointKind.CompanyContacts && !StringUtil.IsNullOrEmpty(xpath) && !xpath.StartsWith("/properties/"))
                        {
                            xpath = column.GetExtraInfo("other:alternativerelativexpath");
                        }
                        if (StringUtil.ParseBool(column.GetExtraInfo("other:isaggregate"), false))
                        {
                            continue;
                        }
                        if (!StringUtil.IsNullOrEmpty(xpath))
                        {
                            // Example: the path /properties/email/value gives the key
                            // properties_email_value. If the row has that key and the column is
                            // named email, the name map gains an email entry that points to the
                            // same position.
                            string columnName = column.GetColumnName().ToLower();
                            string pathKey = xpath.ToLower();
                            pathKey = TextHelper.Substring(pathKey, 1);
                            pathKey = pathKey.Replace("/", "_");
                            if (!StringUtil.EqualsIgnoreCase(columnName, pathKey) && rowColumns.ContainsKey(pathKey))
                            {
                                rowColumns.Set(columnName, rowColumns.Get(pathKey));
                            }
                        }
                    }
                }
                isFirstRow = false;
            }
            // DealAssociations and EcommerceSettings write their own rows and skip the counting
            // and paging below.
            if (TextHelper.EqualsIgnoreCase(TableName, "DealAssociations"))
            {
                WriteDealAssociations(row);
                return;
            }
            if (TextHelper.EqualsIgnoreCase(TableName, "EcommerceSettings"))
            {
                WriteOutputRow(row, base.Context);
                return;
            }
            // History rows without an id inherit the last id seen, and their property name is
            // renamed through sharedParams.
            if (TextHelper.EqualsIgnoreCase(TableName, "ContactPropertiesHistory") || TextHelper.EqualsIgnoreCase(TableName, "dealpropertieshistory"))
            {
                if (!StringUtil.IsNullOrEmpty(row.GetValue("dealId")))
                {
                    lastDealId = row.GetValue("dealId");
                }
                row.SetValue("dealId", lastDealId);
                MergePropertyValue(row, sharedParams);
            }
            else if (TextHelper.EqualsIgnoreCase(TableName, "CompanyPropertiesHistory"))
            {
                if (!StringUtil.IsNullOrEmpty(row.GetValue("companyId")))
                {
                    lastCompanyId = row.GetValue("companyId");
                }
                row.SetValue("companyId", lastCompanyId);
                MergePropertyValue(row, sharedParams);
            }
            // The context row takes the response's values and names. The SetColumnValue calls that
            // follow adjust it before WriteRow.
            base.Context.GetRow().SetMarked(true);
            base.Context.GetRow().SetValues(row.GetValues());
            base.Context.GetRow().SetNames(row.GetNames());
            if (StringUtil.EqualsIgnoreCase(TableName, "Pages") && "0".Equals(row.GetValue("DeletedAt")))
            {
                base.Context.SetColumnValue("DeletedAt", null);
            }
            else if (StringUtil.EqualsIgnoreCase(TableName, "EcommerceSyncErrors"))
            {
                string appId = (string)Plan.GetCriteriaMap().Get("appid");
                if (!StringUtil.IsNullOrEmpty(appId))
                {
                    base.Context.SetColumnValue("AppId", appId);
                }
            }
            else if (TextHelper.EqualsIgnoreCase(TableName, "CrmAssociations"))
            {
                // CrmAssociations writes one row per result id and queues count|offset on the page
                // provider when more exist. It returns before the shared counters change.
                WriteAssociationResults(row);
                bool associationsHaveMore = StringUtil.ParseBool(row.GetValue("has-more"), false);
                if (associationsHaveMore && (rowCount < rowLimit || rowLimit <= 0) && !StringUtil.IsNullOrEmpty(row.GetValue("offset")))
                {
                    pageProvider.SetNext(rowCount + "|" + row.GetValue("offset"));
                }
                return;
            }
            // ListContacts rows whose listid differs from the requested list are dropped before
            // they are counted.
            if (endpoint == EndpointCatalog.EndpointKind.ListContacts)
            {
                string rowListId = base.Context.GetRow().GetValue("listid");
                if (!listId.Equals(rowListId))
                    return;
            }
            // For the contact tables, a column with option values has its raw value replaced by
            // the labels that OptionLabels returns.
            if (StringUtil.EqualsIgnoreCase(TableName, "Contacts") || StringUtil.EqualsIgnoreCase(TableName, "ContactsInList"))
            {
                if (columns != null)
                {
                    foreach (ColumnInfo column in columns)
                    {
                        string columnKey = StringUtil.ToLower(column.GetColumnName());
                        if (!StringUtil.IsNullOrEmpty(row.GetValue(columnKey)) && !StringUtil.IsNullOrEmpty(column.GetExtraInfo("other:optionvalues")))
                        {
                            base.Context.SetColumnValue(columnKey, this.OptionLabels(row.GetValue(columnKey), column, true));
                        }
                    }
                }
            }
            // Analytics rows put the breakdown into the dimension column and copy the drilldown
            // criteria into their own columns.
            if (dimensionColumn != null)
            {
                LookupTable<string, string> criteria = Plan.GetCriteria();
                string breakdown = row.GetValue("breakdown");
                base.Context.SetColumnValue(dimensionColumn, breakdown);
                if (isSummary)
                {
                    base.Context.SetColumnValue("breakdowndate", breakdown);
                }
                base.Context.SetColumnValue("FirstDrilldown", criteria.Get(""));
                base.Context.SetColumnValue("SecondDrilldown", criteria.Get("seconddrilldown"));
            }
            WriteExtraValues();
            // Counters rise before the limit check, so a row past the limit is counted but not
            // written.
            pageRowCount++;
            rowCount++;
            bool hasMore = StringUtil.ParseBool(row.GetValue("has-more"), false);
            // totalCount is taken from the first row that carries a total. A positive value
            // switches paging below to the full-page rule.
            if (totalCount == 0 && !StringUtil.IsNullOrEmpty(row.GetValue("total")))
            {
                totalCount = StringUtil.ParseInt(row.GetValue("total"), 0);
            }
            // With has-more and an offset, the history tables queue url|offset on the page
            // provider, while other tables put count|offset into rows@next. Without has-more but
            // with a known total, the row where pageRowCount equals the page size queues
            // count|(offset+pageSize). Example: offset 0, page size 100 and 100 rows give 100|100.
            if (hasMore && (rowCount < rowLimit || rowLimit <= 0))
            {
                if (!StringUtil.IsNullOrEmpty(row.GetValue("offset")))
                {
                    if (StringUtil.EqualsIgnoreCase(TableName, "DealPropertiesHistory") || StringUtil.EqualsIgnoreCase(TableName, "CompanyPropertiesHistory"))
                    {
                        pageProvider.SetNext(base.Parameters.GetValue("url") + "|" + row.GetValue("offset"));
                    }
                    else
                    {
                        base.Context.SetColumnValue("rows@next", rowCount + "|" + row.GetValue("offset"));
                    }
                }
            }
            else if (totalCount > 0)
            {
                if (pageSize == pageRowCount && (rowLimit <= 0 || rowLimit > rowCount))
                {
                    pageProvider.SetNext(rowCount + "|" + (StringUtil.ParseInt(row.GetValue("offset"), 0) + pageSize));
                }
            }
            else
            {
                // When rowCount is a multiple of the page size, the token becomes
                // pageSize|nextOffset. nextOffset is 100 with no earlier token; otherwise it is
                // the earlier offset plus the page size. Example: an earlier token x|300 with a
                // page size of 100 gives 100|400.
                if (StringUtil.EqualsIgnoreCase(TableName, "SocialMediaMessages") && endpoint == EndpointCatalog.EndpointKind.SocialMediaMessages && rowCount % EndpointCatalog.GetPageSize(endpoint) == 0)
                {
                    int messagePageSize = EndpointCatalog.GetPageSize(endpoint);
                    int nextOffset = 100;
                    if (!StringUtil.IsNullOrEmpty(base.Context.GetProperty("rows@next")))
                    {
                        nextOffset = StringUtil.ParseInt(StringUtil.Split(base.Context.GetProperty("rows@next"), "|")[1]) + messagePageSize;
                    }
                    base.Context.SetColumnValue("rows@next", messagePageSize + "|" + nextOffset);
                }
            }
            // A FormSubmissions row that carries an offset always refreshes rows@next, even
            // without has-more.
            if (StringUtil.EqualsIgnoreCase(TableName, "FormSubmissions") && !StringUtil.IsNullOrEmpty(row.GetValue("offset")))
            {
                base.Context.SetColumnValue("rows@next", rowCount + "|" + row.GetValue("offset"));
            }
            // When the count reaches the limit or the page size, Tasks tokens become
            // count|(eventDate+1)|false. Example: eventDate 5000 at count 100 gives
            // 100|5001|false. A missing eventDate reads as 0.
            if (StringUtil.EqualsIgnoreCase(TableName, "Tasks") && (rowCount == rowLimit || rowCount == EndpointCatalog.GetPageSize(endpoint)))
            {
                base.Context.SetColumnValue("rows@next", string.Concat(rowCount, "|", StringUtil.ParseLong(row.GetValue("eventDate"), 0L) + 1, "|false"));
            }
            // A DealPropertiesHistory row for DealID with no timestamp is counted but not written.
            if (StringUtil.EqualsIgnoreCase(TableName, "DealPropertiesHistory") && StringUtil.EqualsIgnoreCase(row.GetValue("propertyname"), "DealID") && StringUtil.IsNullOrEmpty(row.GetValue("timestamp")))
                return;
            if (rowCount > rowLimit && rowLimit > 0)
                return;
            base.Context.WriteRow();
        }
        /// <summary>
        /// Leaves the row unchanged unless it has a propertyname column whose current value is a
        /// key of propertyNames. The value put back is propertyNames.Get of that key, so an API
        /// select name is shown as the mapped column name.
        /// </summary>
        public static void MergePropertyValue(IResponse row, LookupTable<string, string> propertyNames)
        {
            FormParameters rowColumns = (FormParameters)row.GetNames();
            ValueList values = (ValueList)row.GetValues();
            if (rowColumns.ContainsKey("propertyname"))
            {
                int index = (int)rowColumns.Get("propertyname");
                if (values.U() > index)
                {
                    string propertyName = (string)values.a(index);
                    if (!StringUtil.IsNullOrEmpty(propertyName) && propertyNames.ContainsKey(propertyName))
                    {
                        values.D(index, propertyNames.Get(propertyName));
                    }
                }
            }
        }
        private void AddPropertiesFromFile(string file, string propertyParam)
        {
            // The loaded text is split on commas, and each entry is URL-encoded and added under
            // propertyParam. For example, email,phone adds two property pairs.
            string content = ResourceLoader.W(base.Context, file, 2);
            string[] properties = StringUtil.Split(content, ',');
            foreach (string property in properties)
            {
                base.Parameters.SetValue("paramnames#", propertyParam);
                base.Parameters.SetValue("paramvalues#", StringUtil.UrlEncode(property));
            }
        }
        /// <summary>
        /// Contacts and ContactsInList send none when form submissions are not read. Otherwise they
        /// send the connection's FormSubmissionMode, which defaults to newest.
        /// ContactFormSubmissions sends that property, defaulting to all. Every other table gets no
        /// pair.
        /// </summary>
        public static void AddFormSubmissionMode(string table, ConnectionSettings connection, IResponse request, bool includeSubmissions)
        {
            if (!TextHelper.EqualsIgnoreCase(table, "Contacts") && !TextHelper.EqualsIgnoreCase(table, "ContactsInList"))
            {
                if (!TextHelper.EqualsIgnoreCase(table, "ContactFormSubmissions"))
                    return;
                string mode = connection.GetConnectionProperty("FormSubmissionMode");
                if (StringUtil.IsNullOrEmpty(mode))
                {
                    mode = "all";
                }
                request.SetValue("paramnames#", "formSubmissionMode");
                request.SetValue("paramvalues#", mode);
            }
            else
            {
                if (!includeSubmissions)
                {
                    request.SetValue("paramnames#", "formSubmissionMode");
                    request.SetValue("paramvalues#", "none");
                }
                else
                {
                    string mode = connection.GetConnectionProperty("FormSubmissionMode");
                    if (StringUtil.IsNullOrEmpty(mode))
                    {
                        mode = "newest";
                    }
                    request.SetValue("paramnames#", "formSubmissionMode");
                    request.SetValue("paramvalues#", mode);
                }
            }
        }
        /// <summary>
        /// Packs the property parameters greedily into URL fragments that each start with
        /// urlPrefix. Example: with a 6-character prefix, a maxLength of 30 and 12-character
        /// parameters, the first two fill a chunk to exactly 30. The third would make 42, so the
        /// chunk is closed and a new one starts with the third parameter.
        /// </summary>
        private SchemaList<string> SplitSelectParameters(SchemaList<ColumnInfo> namedColumns, int maxLength, int maxColumns, string propertyParam)
        {
            SchemaList<string> chunks = new SchemaList<string>();
            string parameter = "";
            UrlBuilder chunk = new UrlBuilder(urlPrefix);
            int chunkColumns = 0;
            for (int index = 0; index < namedColumns.Size(); index++)
            {
                ColumnInfo column = namedColumns.Get(index);
                parameter = "&" + propertyParam + "=" + column.GetExtraInfo("other:selectname");
                // The length check measures the chunk together with the next parameter, so a
                // parameter that would push the chunk past maxLength starts a new chunk instead.
                if (chunkColumns > maxColumns || (chunk + parameter).Length > maxLength)
                {
                    chunks.Add(chunk.ToString());
                    chunk = new UrlBuilder(urlPrefix);
                    chunkColumns = 1;
                }
                chunk.Append(parameter);
                chunkColumns++;
            }
            // The last chunk is added whenever it is not empty.
            if (chunk.GetLength() > 0)
            {
                chunks.Add(chunk.ToString());
            }
            return chunks;
        }
        private string BuildAnalyticsUrl(SqlParser parser, string url)
        {
            // Derives the analytics dimension from the selected columns or the table, and derives
            // the granularity from the criteria. It validates the combination, fills the URL
            // template, and adds sort and start/end pairs as needed.
            string dimension = "";
            int dimensionIndex = -1;
            ColumnCollection tableColumns = ColumnMapper.GetColumnCollection(base.Context, TableName);
            bool hasWildcard = false;
            int dimensionCount = 0;
            // A wildcard column stops the scan. A second column marked other:isdimension throws.
            foreach (SqlColumn column in parser.GetSelect().GetColumns())
            {
                if (column is SqlWildcardColumn)
                {
                    hasWildcard = true;
                    break;
                }
                else if (StringUtil.ParseBool(tableColumns.GetAttribute(column.GetColumnName(), "other:isdimension"), false))
                {
                    if (dimensionCount++ > 0)
                    {
                        throw new ConnectorException("500", "You have to specify only one dimension.");
                    }
                    else
                    {
                        dimensionColumn = column.GetColumnName();
                        dimension = tableColumns.GetAttribute(column.GetColumnName(), "other:dimensionname");
                    }
                }
            }
            string granularity = ColumnMapper.FindCriteriaValue(parser.GetStatement().GetCriteria(), "granularity");
            // Without a granularity criterion, total is used.
            if (StringUtil.IsNullOrEmpty(granularity))
            {
                granularity = "total";
            }
            LookupTable<string, string> criteria = Plan.GetCriteria();
            SchemaList<string> criteriaNames = new SchemaList<string>();
            IKeyEnumerator keys = criteria.GetKeyEnumerator();
            while (keys.HasMoreElements())
            {
                criteriaNames.Add(keys.NextElement().ToString());
            }
            // Any granularity other than total reads every child of /json, and the child's name is
            // pushed into breakdown or breakdowndate.
            if (!StringUtil.EqualsIgnoreCase(granularity, "total"))
            {
                isSummary = granularity.ToLower().StartsWith("summarize/");
                base.Parameters.SetValue("repeatelement", "/json/*");
                base.Parameters.SetValue("pushrepeatelementname", isSummary ? "breakdown" : "breakdowndate");
            }
            // Each analytics table has a fixed dimension index. The two content tables use their
            // fixed dimension name only when a dimension column was selected without a wildcard;
            // otherwise the name found in the scan stays.
            if (TextHelper.EqualsIgnoreCase(TableName, "AnalyticsContents") || TextHelper.EqualsIgnoreCase(TableName, "AnalyticsBreakdowns"))
            {
                if (TextHelper.EqualsIgnoreCase(TableName, "AnalyticsBreakdowns"))
                {
                    dimensionIndex = 1;
                    if (dimensionCount != 0 && !hasWildcard)
                    {
                        dimension = "totals";
                        dimensionColumn = "Totals";
                    }
                }
                else
                {
                    dimensionIndex = 0;
                    if (dimensionCount != 0 && !hasWildcard)
                    {
                        dimension = "standard-pages";
                        dimensionColumn = "StandardPages";
                    }
                }
            }
            else if (TextHelper.EqualsIgnoreCase(TableName, "AnalyticsSessions"))
            {
                dimensionIndex = 2;
                dimension = "sessions";
                dimensionColumn = "Sessions";
            }
            else if (TextHelper.EqualsIgnoreCase(TableName, "AnalyticsEventCompletions"))
            {
                dimensionIndex = 3;
                dimension = "event-completions";
                dimensionColumn = "EventCompletions";
            }
            else if (TextHelper.EqualsIgnoreCase(TableName, "AnalyticsForms"))
            {
                dimensionIndex = 4;
                dimension = "forms";
                dimensionColumn = "Forms";
            }
            else if (TextHelper.EqualsIgnoreCase(TableName, "AnalyticsSocialAssists"))
            {
                dimensionIndex = 5;
                dimension = "social-assists";
                dimensionColumn = "SocialAssists";
            }
            if (StringUtil.IsNullOrEmpty(dimension))
            {
                throw new ConnectorException("500", "You have to specify the dimension.");
            }
            // The checker is reset first, then given the dimension, and then checks the criteria
            // names against the dimension and granularity indexes.
            AnalyticsQueryCheck.Reset();
            int granularityIndex = AnalyticsQueryCheck.GetGranularityIndex(granularity);
            AnalyticsQueryCheck.SetDimension(dimensionIndex, dimension);
            AnalyticsQueryCheck.CheckDrilldowns(dimensionIndex, granularityIndex, criteriaNames);
            // The dimension and the granularity fill the URL template in that order.
            string analyticsUrl = StringUtil.Format(url, new string[] { dimension, granularity });
            SqlCollection<SqlOrderSpec> orderBy = parser.GetSelect().GetOrderBy();
            // Only a single ORDER BY term becomes sort and sortDir pairs. The sort value is the
            // column's relative path without slashes, for example /visits becomes visits. Order 0
            // maps to ASC and any other order to DESC. With two or more terms, no sort is sent.
            if (orderBy.Size() == 1)
            {
                base.Parameters.SetValue("paramnames#", "sort");
                SqlOrderSpec sortSpec = orderBy.Get(0);
                base.Parameters.SetValue("paramvalues#", tableColumns.GetAttribute(sortSpec.GetResolvedColumnName(), "other:relativexpath").Replace("/", ""));
                base.Parameters.SetValue("paramnames#", "sortDir");
                base.Parameters.SetValue("paramvalues#", sortSpec.GetOrder() == 0 ? "ASC" : "DESC");
            }
            // A missing start date becomes one day before the end date, or one day before a new
            // parser's value when both are missing. A missing end date becomes the start plus one
            // day. Both are sent as yyyyMMdd, and given dates add no pair.
            string startDate = criteria.Get("startdate");
            string endDate = criteria.Get("enddate");
            bool noStartDate = StringUtil.IsNullOrEmpty(startDate);
            bool noEndDate = StringUtil.IsNullOrEmpty(endDate);
            DateTimeParser start = null;
            if (noStartDate)
            {
                if (noEndDate)
                {
                    start = new DateTimeParser();
                }
                else
                {
                    start = DateTimeParser.Parse(endDate, false, true);
                }
                start.AddDays(-1);
                startDate = DateTimeParser.Parse(start.ToString(), false, true).ToString("yyyyMMdd");
                base.Parameters.SetValue("paramnames#", "start");
                base.Parameters.SetValue("paramvalues#", startDate);
            }
            else
            {
                start = DateTimeParser.Parse(startDate, false, true);
            }
            if (noEndDate)
            {
                DateTimeParser end = DateTimeParser.Parse(start.ToString(), false, true);
                end.AddDays(1);
                endDate = DateTimeParser.Parse(end.ToString(), true, true).ToString("yyyyMMdd");
                base.Parameters.SetValue("paramnames#", "end");
                base.Parameters.SetValue("paramvalues#", endDate);
            }
            return analyticsUrl;
        }
        /// <summary>
        /// Writes one row per comma-separated id in results, setting both results and ToObjectId
        /// along with the extra values. A null results value writes nothing.
        /// </summary>
        private void WriteAssociationResults(IResponse row)
        {
            if (row.GetValue("results") != null)
            {
                string[] results = StringUtil.Split(row.GetValue("results"), ",");
                foreach (string result in results)
                {
                    base.Context.SetColumnValue("results", result);
                    base.Context.SetColumnValue("ToObjectId", result);
                    WriteExtraValues();
                    base.Context.WriteRow();
                }
            }
        }
        /// <summary>
        /// Copies each extraValues entry into the column of the same name on the current row.
        /// </summary>
        private void WriteExtraValues()
        {
            IKeyEnumerator keys = extraValues.GetKeyEnumerator();
            while (keys.HasMoreElements())
            {
                string key = (string)keys.NextElement();
                base.Context.SetColumnValue(key, extraValues.Get(key));
            }
        }
        /// <summary>
        /// Criteria values and ExtraUrlParameters are echoed into every output row. The keys are
        /// column names.
        /// </summary>
        private LookupTable<string, string> extraValues = new LookupTable<string, string>();
        /// <summary>
        /// Set to false once the first row has built the aliases, and nothing sets it back.
        /// </summary>
        private bool isFirstRow = true;
        /// <summary>
        /// A value of 0 or less means no limit. It is set only from a LIMIT that the URL fully
        /// serves.
        /// </summary>
        private int rowLimit = 0;
        /// <summary>
        /// Counts rows from the start of the query, not per request. Once any row counts, the
        /// paging loop in Execute stops.
        /// </summary>
        private int pageRowCount = 0;
        /// <summary>
        /// Rows counted so far. It is restored from rows@next on resume and compared with rowLimit
        /// everywhere.
        /// </summary>
        private int rowCount = 0;
        private int totalCount = 0;
        /// <summary>
        /// The endpoint's page size from EndpointCatalog. A negative value sends no size parameter.
        /// </summary>
        private int pageSize = 0;
        private string listId = "";
        /// <summary>
        /// Starts empty, so the paging loop in Execute runs only if a row sets it.
        /// </summary>
        private string nextPageToken = "";
        private EndpointCatalog.EndpointKind endpoint = EndpointCatalog.EndpointKind.None;
        private ColumnInfo[] columns = null;
        /// <summary>
        /// Maps select names to column names for the history tables. It is also handed to
        /// ContactListReader.RunWithSink.
        /// </summary>
        protected internal LookupTable<string, string> sharedParams = new LookupTable<string, string>();
        /// <summary>
        /// When either limit is exceeded, the property list is split or reading is handed off.
        /// </summary>
        private int maxUrlLength = 7500;
        private int maxSelectColumns = 250;
        /// <summary>
        /// Text placed at the start of every chunk that SplitSelectParameters builds.
        /// </summary>
        private string urlPrefix = "";
    }
}
