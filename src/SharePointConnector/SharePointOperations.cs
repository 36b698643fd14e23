/*
 * Implements SharePoint connector commands, each started through Execute with a ConnectionContext
 * that supplies inputs and collects output records. Execute checks the required inputs, builds a
 * client and issues a request. The client is either a REST pair (ODataResponseParser with
 * SharePointClientBase) or a SOAP-style client. Rows come back to the same object through
 * ParseResponse or jjP, which map them to output columns and call PushRecord. Operations whose
 * callbacks read a stored context field assign it before the request is sent. In most SOAP-style
 * operations, a SoapException goes to ActionHelper.T after ActionHelper.D, while a
 * ConnectorException is rethrown after ActionHelper.D.
 */
using System;

namespace SharePointConnector
{
    /// <summary>
    /// Lists the columns of one list through the REST Fields path and emits one record per field.
    /// Each record carries the field's type, size, display and internal names, and its flags.
    /// </summary>
    internal class GetListFieldsOperation : ICommand, IRequestOperation
    {
        /// <summary>
        /// Kept because ParseResponse receives only a ResultEntry and still has to write outputs
        /// and push records.
        /// </summary>
        private ConnectionContext context;
        public void Execute(ConnectionContext result)
        {
            context = result;
            // The parser is bound to this operation. Any error it holds after the request is
            // thrown below, so the command fails rather than returning partial output.
            ODataResponseParser http = new ODataResponseParser(this, false);
            SharePointClientBase cache = new SharePointClientBase(result, http);
            cache.Initialize();
            string listStr = result.GetInput("list");
            // An empty list name fails before any request is built.
            if (AttributeMatcher.IsNullOrEmpty(listStr))
            {
                throw SharePointErrorMessages.CreateException("SharePointException", "A list name must be specified.");
            }
            // The list title goes through EncodeUrlParts before it fills the quoted
            // getbytitle('{0}') slot of the Fields path.
            string relativeUrl = AttributeMatcher.DX(cache.GetWebApiUrl() + "/lists/getbytitle('{0}')/Fields", cache.EncodeUrlParts(new string[] { listStr }));
            cache.ExecuteRequest(result, relativeUrl, "GET", null);
            // GetError is read once to test and again to throw, so both reads must see the same
            // held error.
            if (http.GetError() != null)
            {
                throw http.GetError();
            }
        }
        public string GetPrefix()
        {
            return "";
        }
        /// <summary>
        /// Handles one field entry by matching names case-insensitively. Most values go straight to
        /// outputs. Taxonomy ids and OutputType are held back until the loop ends, because
        /// TypeAsString may appear at any position among the names.
        /// </summary>
        public void ParseResponse(ResultEntry element)
        {
            // Only written out after the loop, and only for the field type that uses them.
            string col_sspid = null;
            string col_termsetid = null;
            string col_anchorid = null;
            string type1 = null;
            string outputtype = null;
            for (int i = 0; i < element.Names.o(); i++)
            {
                if (AttributeMatcher.EqualsIgnoreCase("TypeAsString", (string)element.Names.T(i)))
                {
                    type1 = (string)(element.Values.T(i));
                    context.SetOutput("type", (string)element.Values.T(i));
                }
                else if (AttributeMatcher.EqualsIgnoreCase("MaxLength", (string)element.Names.T(i)))
                {
                    context.SetOutput("columnsize", (string)element.Values.T(i));
                }
                else if (AttributeMatcher.EqualsIgnoreCase("Title", (string)element.Names.T(i)))
                {
                    context.SetOutput("displayname", (string)element.Values.T(i));
                }
                else if (AttributeMatcher.EqualsIgnoreCase("InternalName", (string)element.Names.T(i)))
                {
                    string _internalname = (string)element.Values.T(i);
                    context.SetOutput("name", _internalname);
                    // Only an internal name equal to id, in any case, marks the key. For example,
                    // ID gives iskey true and Title gives false.
                    if (AttributeMatcher.EqualsIgnoreCase("id", _internalname) == true)
                    {
                        context.SetOutput("iskey", "true");
                    }
                    else
                    {
                        context.SetOutput("iskey", "false");
                    }
                }
                else if (AttributeMatcher.EqualsIgnoreCase("Required", (string)element.Names.T(i)))
                {
                    context.SetOutput("isrequired", (string)element.Values.T(i));
                }
                else if (AttributeMatcher.EqualsIgnoreCase("Hidden", (string)element.Names.T(i)))
                {
                    context.SetOutput("hidden", (string)element.Values.T(i));
                }
                else if (AttributeMatcher.EqualsIgnoreCase("ReadOnlyField", (string)element.Names.T(i)))
                {
                    context.SetOutput("readonly", (string)element.Values.T(i));
                }
                else if (AttributeMatcher.EqualsIgnoreCase("FromBaseType", (string)element.Names.T(i)))
                {
                    context.SetOutput("frombasetype", (string)element.Values.T(i));
                }
                else if (AttributeMatcher.EqualsIgnoreCase("SspId", (string)element.Names.T(i)))
                {
                    col_sspid = (string)element.Values.T(i);
                }
                else if (AttributeMatcher.EqualsIgnoreCase("TermSetId", (string)element.Names.T(i)))
                {
                    col_termsetid = (string)element.Values.T(i);
                }
                else if (AttributeMatcher.EqualsIgnoreCase("AnchorId", (string)element.Names.T(i)))
                {
                    col_anchorid = (string)element.Values.T(i);
                }
                else if (AttributeMatcher.EqualsIgnoreCase("OutputType", (string)element.Names.T(i)))
                {
                    outputtype = (string)element.Values.T(i);
                }
            }
            // Term store, term set and anchor ids are written only for TaxonomyFieldType. For
            // other types, these three outputs are left untouched by this method.
            if (AttributeMatcher.EqualsIgnoreCase(type1, "TaxonomyFieldType"))
            {
                context.SetOutput("termstoreid", col_sspid);
                context.SetOutput("termsetid", col_termsetid);
                context.SetOutput("anchorid", col_anchorid);
            }
            else if (AttributeMatcher.EqualsIgnoreCase(type1, "Calculated"))
            {
                // Overwrites the plain type set in the loop. OutputType is parsed with 2 as the
                // ParseInt fallback and named by FieldTypeHelper, giving a form such as
                // Calculated(name); a missing OutputType uses that fallback.
                context.SetOutput("type", type1 + "(" + FieldTypeHelper.GetFieldTypeName(AttributeMatcher.ParseInt(outputtype, 2)) + ")");
            }
            // Exactly one record is pushed per field entry, after all its names are handled.
            context.PushRecord();
        }
    }

    /// <summary>
    /// Reads items of a list or library through BatchServiceClient. Inputs are turned into text
    /// settings of the form Key=Value passed to ApplySiteRoot. Each returned row is handled by jjP
    /// and MapItemFields, which subclasses override to add columns.
    /// </summary>
    internal class GetListItemsOperation : ICommand, ResultReceiver
    {
        private ConnectionContext context;
        /// <summary>
        /// A value of -1 means no row limit. It is reset at the start of each Execute, so a limit
        /// from an earlier run does not carry over.
        /// </summary>
        private int maxResults = -1;
        /// <summary>
        /// When true, MapItemFields pushes the record itself. GetLibraryFilesOperation sets it to
        /// false so it can add file columns first and push afterwards.
        /// </summary>
        public bool AutoFlush = true;
        /// <summary>
        /// Taken from the output columns the first time jjP runs. After the request it is updated
        /// using the internalname outputs.
        /// </summary>
        private PropertyDictionary fieldMap;
        public void Execute(ConnectionContext result)
        {
            context = result;
            BatchServiceClient webSearch = new BatchServiceClient(this);
            ActionHelper.D(result, webSearch);
            if (AttributeMatcher.f())
            {
                AttributeMatcher.yD(result, null);
                webSearch.ApplySiteRoot("UsePlatformHTTPClient=true");
            }
            // The list input takes precedence. The library input is used only when list is empty.
            if (AttributeMatcher.IsNullOrEmpty(result.GetInput("list")))
            {
                webSearch.ApplyUsername(result.GetInput("library"));
            }
            else
            {
                webSearch.ApplyUsername(result.GetInput("list"));
            }
            string fields = result.GetInput("fields");
            if (!AttributeMatcher.IsNullOrEmpty(fields))
            {
                // An asterisk means all fields and becomes an empty IncludedFields value.
                // Otherwise spaces become underscores, so "Due Date" becomes Due_Date. An empty
                // input is left as it is.
                fields = fields.Equals("*") ? "" : result.GetInput("fields").Replace(" ", "_");
            }
            if (!AttributeMatcher.IsNullOrEmpty(result.GetInput("viewid")))
            {
                webSearch.ApplySiteRoot("ViewId=" + result.GetInput("viewid"));
            }
            if (!AttributeMatcher.IsNullOrEmpty(result.GetInput("queryoptions")))
            {
                webSearch.ApplySiteRoot("QueryOptions=" + result.GetInput("queryoptions"));
            }
            if (!AttributeMatcher.IsNullOrEmpty(result.GetInput("subfolder")))
            {
                webSearch.ApplySiteRoot("Subfolder=" + result.GetInput("subfolder"));
            }
            if (!AttributeMatcher.IsNullOrEmpty(result.GetInput("expandrecurrence")))
            {
                // The text is normalised through ToBoolean with false as fallback, and
                // bool.ToString writes True or False. Unrecognised text therefore sends
                // ExpandRecurrence=False.
                webSearch.ApplySiteRoot("ExpandRecurrence=" + (AttributeMatcher.ToBoolean(result.GetInput("expandrecurrence"), false)).ToString());
            }
            if (!AttributeMatcher.IsNullOrEmpty(result.GetInput("itemmarker")))
            {
                webSearch.SetMethodName(AttributeMatcher.DJ(result.GetInput("itemmarker")));
            }
            if (!AttributeMatcher.IsNullOrEmpty(result.GetInput("filter")))
            {
                webSearch.q(result.GetInput("filter"));
            }
            maxResults = -1;
            // A row limit is applied only when no viewid is given. With a view, maxresults is
            // ignored entirely and no RowLimit setting is sent.
            if (!AttributeMatcher.IsNullOrEmpty(result.GetInput("maxresults")) && AttributeMatcher.IsNullOrEmpty(result.GetInput("viewid")))
            {
                maxResults = AttributeMatcher.NJ(result.GetInput("maxresults"));
            }
            if (maxResults != -1)
            {
                webSearch.ApplySiteRoot("RowLimit=" + maxResults);
            }

            string httpCookie = webSearch.ApplySiteRoot("HttpCookies");

            webSearch.ApplySiteRoot("IncludedFields=" + fields);

            // The option is lowercased, so its case does not matter. filesonly, recursive and
            // recursiveall each add a matching Scope setting. filesandfolders, and any value not
            // listed, add no Scope setting.
            if (!AttributeMatcher.IsNullOrEmpty(result.GetInput("folderoption")))
            {
                string tmpStr;
                tmpStr = ActionHelper.f("folderoption", result, "RecursiveAll").ToLower();
                if (tmpStr.Equals("filesonly"))
                {
                    webSearch.ApplySiteRoot("Scope=FilesOnly");
                }
                else if (tmpStr.Equals("filesandfolders"))
                {
                }
                else if (tmpStr.Equals("recursive"))
                {
                    webSearch.ApplySiteRoot("Scope=Recursive");
                }
                else if (tmpStr.Equals("recursiveall"))
                {
                    webSearch.ApplySiteRoot("Scope=RecursiveAll");
                }
            }
            try
            {
                if (!AttributeMatcher.IsNullOrEmpty(httpCookie))
                {
                    webSearch.ApplySiteRoot("HttpCookies=" + httpCookie);
                }
                webSearch.SetFallbackSink(this);
                ((SoapRequest)webSearch).AddHttpHeader("/Envelope/Body/GetListItemsResponse/GetListItemsResult/listitems/data@ListItemCollectionPositionNext", "itemmarker");
                webSearch.GetSiteUrl();
                ActionHelper.y(result, webSearch);
            }
            catch (SoapException cm)
            {
                // SOAP faults are passed on to ActionHelper.T, and execution continues to the
                // fieldMap step. A ConnectorException leaves Execute through the rethrow below.
                ActionHelper.D(result, webSearch, cm);
                ActionHelper.T(result, cm);
            }
            catch (ConnectorException al)
            {
                ActionHelper.D(result, webSearch, al);
                throw;
            }
            // For each internalname output j, the key ows_ plus that name, lowercased, is looked
            // up in fieldMap. When found, fieldMap.J receives the plain name lowercased and the
            // value stored under the ows_ key. For example, internalname Title pairs title with
            // the ows_title value.
            int i1 = context.GetCount("internalname");
            // fieldMap is still null when jjP never ran, for example when no rows came back, and
            // then this step is skipped.
            if (fieldMap != null)
            {
                for (int j = 0; j < i1; j++)
                {
                    string column = "ows_" + context.cd("internalname", j);
                    if (!AttributeMatcher.IsNullOrEmpty(context.cd("internalname", j)) && fieldMap.ContainsKey(column.ToLower()))
                    {
                        fieldMap.J(context.cd("internalname", j).ToLower(), fieldMap.Get(column.ToLower()));
                    }
                }
            }
        }

        public string GetPrefix()
        {
            return "";
        }
        protected internal virtual string GetRequiredFields()
        {
            return "";
        }
        protected internal virtual string GetOptionalFields()
        {
            return "";
        }
        /// <summary>
        /// Drops everything up to and including the first ";#". For example, "3;#2048" has ";#" at
        /// index 1, so the text from index 3 gives "2048". Null, empty text and text without ";#"
        /// are returned unchanged.
        /// </summary>
        internal static string StripVersionSuffix(string value)
        {
            if (AttributeMatcher.IsNullOrEmpty(value))
            {
                return value;
            }
            int i2 = value.IndexOf(";#");
            if (i2 >= 0)
            {
                value = StringHelper.Substring(value, i2 + 2);
            }
            return value;
        }
        /// <summary>
        /// Maps the current row first, which may already push it when AutoFlush is true. Then it
        /// captures the output columns into fieldMap, but only if none were captured before.
        /// </summary>
        public void jjP(ConnectionContext result)
        {
            MapItemFields(result);
            if (fieldMap == null)
            {
                // The cast goes through object to reach PropertyDictionary. After the first call,
                // fieldMap is never replaced.
                fieldMap = (PropertyDictionary)(object)result.GetOutput().GetColumns();
            }
        }
        /// <summary>
        /// Pairs output names such as modifiedby, createdby, version, absurl and id with the ows_
        /// columns they come from. It also turns the numeric moderation status into text.
        /// </summary>
        public virtual void MapItemFields(ConnectionContext result)
        {
            JsonNodeBuilder r2 = result.GetOutput();
            r2.cB("modifiedby", r2.jlu("ows_editor"));
            r2.cB("createdby", r2.jlu("ows_author"));
            r2.cB("version", r2.jlu("ows__uiversionstring"));
            r2.cB("absurl", r2.jlu("ows_encodedabsurl"));
            r2.cB("id", r2.jlu("ows_id"));

            if (!AttributeMatcher.IsNullOrEmpty(r2.jlu("ows__moderationstatus")))
            {
                // Codes map 0 to Approved, 1 to Rejected and 2 to Pending. Unparsable text yields
                // the fallback -1, which, like any other number, leaves moderationstatus unset.
                int moderationType = AttributeMatcher.ParseInt(r2.jlu("ows__moderationstatus"), -1);

                if (moderationType == 0)
                {
                    r2.cB("moderationstatus", "Approved");
                }
                else if (moderationType == 1)
                {
                    r2.cB("moderationstatus", "Rejected");
                }
                else if (moderationType == 2)
                {
                    r2.cB("moderationstatus", "Pending");
                }
            }

            // Skipped when a subclass has cleared AutoFlush. That subclass then owns the
            // PushRecord call for this row.
            if (AutoFlush == true)
            {
                result.PushRecord();
            }
        }
    }

    /// <summary>
    /// Item listing variant whose optional field text is ",URL". Its MapItemFields passes straight
    /// to the base, so row mapping and pushing are unchanged.
    /// </summary>
    internal class GetListItemsWithUrlsOperation : GetListItemsOperation, ICommand
    {
        protected internal override string GetRequiredFields()
        {
            return "";
        }
        protected internal override string GetOptionalFields()
        {
            return ",URL";
        }
        public override void MapItemFields(ConnectionContext result)
        {
            base.MapItemFields(result);
        }
    }
    /// <summary>
    /// Lists the site's lists, hidden ones included. It emits only rows whose title matches the
    /// mask and whose server template matches listtype.
    /// </summary>
    internal class GetListsOperation : ICommand, ResultReceiver
    {
        private ListWebClient client;
        private string mask;
        private string listType;
        private string serverTemplate;
        public string GetPrefix()
        {
            return "";
        }
        public void Execute(ConnectionContext result)
        {
            // Defaults are a mask of * and a listtype of ALL, so with no inputs every list is
            // kept.
            mask = ActionHelper.f("mask", result, "*");
            listType = ActionHelper.f("listtype", result, "ALL");
            client = new ListWebClient(this);
            ActionHelper.D(result, client);
            if (AttributeMatcher.f())
            {
                AttributeMatcher.yD(result, null);
                client.GetOptionValue("UsePlatformHTTPClient=true");
            }
            // Hidden lists are always requested; filtering by title and template happens per row
            // in jjP.
            client.GetOptionValue("IncludeHidden=true");
            try
            {
                client.SetFallbackSink(this);
                client.ApplyCredentials();
            }
            catch (SoapException cm)
            {
                ActionHelper.D(result, client, cm);
                ActionHelper.T(result, cm);
            }
            catch (ConnectorException al)
            {
                ActionHelper.D(result, client, al);
                throw;
            }
            ActionHelper.y(result, client);
        }
        public void jjP(ConnectionContext result)
        {
            JsonNodeBuilder r2 = result.GetOutput();
            // Recomputed for every row before the checks, so a value from the previous row never
            // reaches the comparison.
            serverTemplate = ActionHelper.T(r2.jlu("ServerTemplate"));
            // Rows whose title fails the GlobMatcher test produce no record.
            if (GlobMatcher.IsMatch(r2.jlu("title"), mask) == true)
            {
                // ALL keeps every template. Otherwise the template text must equal listtype
                // exactly, with case included, because String.Equals is used.
                if ("ALL".Equals(listType) || (serverTemplate != null && serverTemplate.Equals(listType)))
                {
                    r2.cB("BaseTemplate", ActionHelper.T(r2.jlu("ServerTemplate")));
                    r2.cB("url", r2.jlu("DefaultViewUrl"));
                    r2.cB("item_deleted", r2.jlu("LastDeleted"));
                    r2.cB("item_modified", r2.jlu("Modified"));
                    r2.cB("SendToUrl", r2.jlu("SendToLocation"));
                    r2.cB("rows@next", r2.jlu("nextpage"));
                    result.PushRecord();
                }
            }
        }
    }

    /// <summary>
    /// Reads role assignments through the REST API, either of a whole list or of one item when
    /// itemid is given. Each assignment becomes a record with its principal id and the metadata
    /// URIs of its member and role bindings.
    /// </summary>
    internal class GetRoleAssignmentsOperation : ICommand, IRequestOperation
    {
        private ConnectionContext context;
        public void Execute(ConnectionContext result)
        {
            context = result;
            ODataResponseParser http = new ODataResponseParser(this, false);
            SharePointClientBase cache = new SharePointClientBase(result, http);
            cache.Initialize();
            string listname = result.GetInput("listname");
            string itemid = result.GetInput("itemid");

            if (AttributeMatcher.IsNullOrEmpty(listname))
            {
                throw SharePointErrorMessages.CreateException("SharePointException", "An list name must be specified.");
            }
            string relativeUrl;

            // Without itemid the path addresses the list's own assignments. With itemid, an
            // items('{1}') segment targets that item, and both values are encoded.
            if (AttributeMatcher.IsNullOrEmpty(itemid))
            {
                relativeUrl = AttributeMatcher.DX(cache.GetWebApiUrl() + "/lists/getbytitle('{0}')/roleassignments", cache.EncodeUrlParts(new string[] { listname }));
            }
            else
            {
                relativeUrl = AttributeMatcher.DX(cache.GetWebApiUrl() + "/lists/getbytitle('{0}')/items('{1}')/roleassignments", cache.EncodeUrlParts(new string[] { listname, itemid }));
            }

            cache.ExecuteRequest(result, relativeUrl, "GET", null);
            if (http.GetError() != null)
            {
                throw http.GetError();
            }
        }
        public string GetPrefix()
        {
            return "";
        }
        /// <summary>
        /// Each entry yields one record. member and roledefinitionbindings are nested entries, and
        /// only their MetadataUri is kept. The output name roledefinitionbindingsdeferred matches
        /// the RoleDefinitionBindingsDeferred input read by GetRoleDefinitionBindingsOperation.
        /// </summary>
        public void ParseResponse(ResultEntry element)
        {
            for (int i = 0; i < element.Names.o(); i++)
            {
                string s = (string)element.Names.T(i);
                object v = element.Values.T(i);
                if (AttributeMatcher.EqualsIgnoreCase("principalid", s))
                {
                    context.SetOutput("principalid", (string)v);
                }
                else if (AttributeMatcher.EqualsIgnoreCase("member", s))
                {
                    context.SetOutput("memberdeferred", ((ResultEntry)v).MetadataUri);
                }
                else if (AttributeMatcher.EqualsIgnoreCase("roledefinitionbindings", s))
                {
                    context.SetOutput("roledefinitionbindingsdeferred", ((ResultEntry)v).MetadataUri);
                }
            }
            context.PushRecord();
        }
    }

    /// <summary>
    /// Reads the permissions of the web or of a named list, adding a rolename column to each
    /// returned row before pushing it.
    /// </summary>
    internal class GetPermissionsOperation : ICommand, ResultReceiver
    {
        private PermissionClient permissionClient;
        public string GetPrefix()
        {
            return "";
        }
        public void Execute(ConnectionContext result)
        {
            string objectName = result.GetInput("objectName");
            string objectType = result.GetInput("objectType");

            // objectType must be web or list, in any case. A list also needs objectName, while web
            // accepts an empty name.
            if (!AttributeMatcher.EqualsIgnoreCase("web", objectType) && !AttributeMatcher.EqualsIgnoreCase("list", objectType))
            {
                throw new SharePointException("07007", "SharePointException", "An ObjectType value must be one of web/list.");
            }
            if (AttributeMatcher.IsNullOrEmpty(objectName) && AttributeMatcher.EqualsIgnoreCase("list", objectType))
            {
                throw SharePointErrorMessages.CreateException("SharePointException", "An ObjectName must be specified when the ObjectType is list.");
            }

            permissionClient = new PermissionClient(this);
            ActionHelper.D(result, permissionClient);
            try
            {
                permissionClient.SetFallbackSink(this);
                permissionClient.T(objectName, objectType);
            }
            catch (SoapException cm)
            {
                ActionHelper.D(result, permissionClient, cm);
                ActionHelper.T(result, cm);
            }
            catch (ConnectorException al)
            {
                ActionHelper.D(result, permissionClient, al);
                throw;
            }
            ActionHelper.y(result, permissionClient);
        }
        public void jjP(ConnectionContext result)
        {
            JsonNodeBuilder r2 = result.GetOutput();
            // rolename is built from userlogin, with groupname as the alternative passed to
            // AttributeMatcher.Coalesce.
            r2.cB("rolename", AttributeMatcher.Coalesce(r2.jlu("userlogin"), r2.jlu("groupname")));
            result.PushRecord();
        }
    }

    /// <summary>
    /// Item listing for document libraries that adds file columns to each record: web image URL,
    /// source URL, size, type and check-in comment.
    /// </summary>
    internal class GetLibraryFilesOperation : GetListItemsOperation, ICommand
    {
        protected internal override string GetRequiredFields()
        {
            return "";
        }
        protected internal override string GetOptionalFields()
        {
            return "_SourceUrl,File_x0020_Size,File_x0020_Type,_CheckinComment";
        }
        public override void MapItemFields(ConnectionContext result)
        {
            // The record is pushed below, once the columns of a file are added.
            AutoFlush = false;
            base.MapItemFields(result);
            JsonNodeBuilder r2 = result.GetOutput();
            r2.cB("webimageurl", r2.jlu("ows_encodedabsurl"));
            r2.cB("sourceurl", r2.jlu("ows_sourceurl"));
            // The size and check-in comment can carry a leading part ending in ";#", which
            // StripVersionSuffix removes. For example, "5;#1024" becomes "1024".
            r2.cB("filesize", GetListItemsOperation.StripVersionSuffix(r2.jlu("ows_file_x0020_size")));
            r2.cB("filetype", r2.jlu("ows_file_x0020_type"));
            r2.cB("checkincomment", GetListItemsOperation.StripVersionSuffix(r2.jlu("ows_checkincomment")));

            result.PushRecord();
        }
    }

    /// <summary>
    /// Reads the role definitions bound to one principal's role assignment. It emits id, name,
    /// description, the high and low permission parts and the entry type per definition.
    /// </summary>
    internal class GetRoleDefinitionBindingsOperation : ICommand, IRequestOperation
    {
        private ConnectionContext context;
        public void Execute(ConnectionContext result)
        {
            context = result;

            ODataResponseParser http = new ODataResponseParser(this, false);
            SharePointClientBase cache = new SharePointClientBase(result, http);
            cache.Initialize();
            string deferred = result.GetInput("RoleDefinitionBindingsDeferred");

            // A supplied RoleDefinitionBindingsDeferred URI is requested as it is. The list name,
            // item id and principal id are then neither read nor checked.
            if (AttributeMatcher.IsNullOrEmpty(deferred))
            {
                string listname = result.GetInput("listname");
                string itemid = result.GetInput("itemid");
                string principalId = result.GetInput("principalId");

                if (AttributeMatcher.IsNullOrEmpty(listname))
                {
                    throw SharePointErrorMessages.CreateException("SharePointException", "An list name must be specified.");
                }
                if (AttributeMatcher.IsNullOrEmpty(principalId))
                {
                    throw SharePointErrorMessages.CreateException("SharePointException", "An RoleAssignment principal id must be specified.");
                }

                if (AttributeMatcher.IsNullOrEmpty(itemid))
                {
                    // principalId fills the unquoted getbyprincipalid({1}) slot, unlike the list
                    // title, which sits inside quotes.
                    deferred = AttributeMatcher.DX(cache.GetWebApiUrl() + "/lists/getbytitle('{0}')/roleassignments/getbyprincipalid({1})/RoleDefinitionBindings", cache.EncodeUrlParts(new string[] { listname, principalId }));
                }
                else
                {
                    // Same as above with an items('{1}') segment, so the principal id moves to
                    // slot {2}.
                    deferred = AttributeMatcher.DX(cache.GetWebApiUrl() + "/lists/getbytitle('{0}')/items('{1}')/roleassignments/getbyprincipalid({2})/RoleDefinitionBindings", cache.EncodeUrlParts(new string[] { listname, itemid, principalId }));
                }
            }

            cache.ExecuteRequest(result, deferred, "GET", null);
            if (http.GetError() != null)
            {
                throw http.GetError();
            }
        }
        public string GetPrefix()
        {
            return "";
        }
        /// <summary>
        /// BasePermissions is a nested entry whose High and Low parts become PermissionHigh and
        /// PermissionLow. The id, name and description keys are copied, and other keys are ignored.
        /// </summary>
        public void ParseResponse(ResultEntry element)
        {
            for (int i = 0; i < element.Names.o(); i++)
            {
                string s = (string)element.Names.T(i);
                object v = element.Values.T(i);
                if (AttributeMatcher.EqualsIgnoreCase("BasePermissions", s))
                {
                    ResultEntry element2 = (ResultEntry)v;
                    for (int j = 0; j < element2.Names.o(); j++)
                    {
                        String key2 = (String)element2.Names.T(j);
                        String value2 = (String)element2.Values.T(j);
                        if (AttributeMatcher.EqualsIgnoreCase("High", key2)) { context.SetOutput("PermissionHigh", value2); }
                        else if (AttributeMatcher.EqualsIgnoreCase("Low", key2)) { context.SetOutput("PermissionLow", value2); }
                    }
                }
                else if (AttributeMatcher.EqualsIgnoreCase("id", s))
                {
                    context.SetOutput("id", (string)v);
                }
                else if (AttributeMatcher.EqualsIgnoreCase("name", s))
                {
                    context.SetOutput("name", (string)v);
                }
                else if (AttributeMatcher.EqualsIgnoreCase("description", s))
                {
                    context.SetOutput("description", (string)v);
                }
            }
            // type is taken from the entry itself rather than its names, so it is set even when no
            // key matched.
            context.SetOutput("type", element.EntryType);
            context.PushRecord();
        }
    }

    /// <summary>
    /// Lists roles for a user, for a group or for the site, chosen by which input is present, and
    /// renames the role columns on each row.
    /// </summary>
    internal class GetRolesOperation : ICommand, ResultReceiver
    {
        private ListServiceClient client;
        public void Execute(ConnectionContext result)
        {
            client = new ListServiceClient(this);
            ActionHelper.D(result, client);
            if (AttributeMatcher.f())
            {
                AttributeMatcher.yD(result, null);
                client.GetOptionValue("UsePlatformHTTPClient=true");
            }
            try
            {
                client.SetFallbackSink(this);
                // username wins over groupname. With neither, ApplyCredentials is called instead
                // of a user or group lookup.
                if (!AttributeMatcher.IsNullOrEmpty(result.GetInput("username")))
                {
                    client.GetUserRoles(result.GetInput("username"));
                }
                else if (!AttributeMatcher.IsNullOrEmpty(result.GetInput("groupname")))
                {
                    client.GetGroupRoles(result.GetInput("groupname"));
                }
                else
                {
                    client.ApplyCredentials();
                }
            }
            catch (SoapException cm)
            {
                ActionHelper.D(result, client, cm);
                ActionHelper.T(result, cm);
            }
            catch (ConnectorException al)
            {
                ActionHelper.D(result, client, al);
                throw;
            }
            ActionHelper.y(result, client);
        }
        public string GetPrefix()
        {
            return "";
        }
        public void jjP(ConnectionContext result)
        {
            JsonNodeBuilder r2 = result.GetOutput();
            r2.cB("roletype", r2.jlu("type"));
            r2.cB("ishidden", r2.jlu("hidden"));
            // A basepermissions value of FullMask, in any case, becomes "-1". Other values pass
            // through unchanged.
            r2.cB("permissions", (AttributeMatcher.EqualsIgnoreCase(r2.jlu("basepermissions"), "FullMask") ? "-1" : r2.jlu("basepermissions")));
            result.PushRecord();
        }
    }

    /// <summary>
    /// Checks connectivity with a single GetHandler call on a ListWebClient. Any exception goes to
    /// ActionHelper.D and ActionHelper.T rather than leaving Execute directly.
    /// </summary>
    internal class PingOperation : ICommand
    {
        public void Execute(ConnectionContext result)
        {
            ListWebClient client = new ListWebClient(this);
            ActionHelper.D(result, client);
            if (AttributeMatcher.f())
            {
                AttributeMatcher.yD(result, null);
                client.GetOptionValue("UsePlatformHTTPClient=true");
            }
            try
            {
                client.GetHandler();
                // Inside the try, ActionHelper.y runs only when GetHandler returns without
                // throwing.
                ActionHelper.y(result, client);
            }
            catch (Exception e)
            {
                ActionHelper.D(result, client, e);
                ActionHelper.T(result, e);
            }
        }
        public string GetPrefix()
        {
            return "";
        }
    }

    /// <summary>
    /// Gathers the templates reported to WriteField into a list. After the request and
    /// ActionHelper.y, it writes each one as template and description outputs plus a message. The
    /// other ICsvRowWriter methods ignore their calls.
    /// </summary>
    internal class GetTemplatesOperation : ICommand, ICsvRowWriter
    {
        private ListWebClient webClient;
        /// <summary>
        /// The list lives as long as the object, so Execute clears it before the request to stop
        /// templates from an earlier run being emitted again.
        /// </summary>
        private ObjectList templates = new ObjectList();
        private ConnectionContext context;
        public void Execute(ConnectionContext result)
        {
            context = result;
            webClient = new ListWebClient(this);
            ActionHelper.D(result, webClient);
            if (AttributeMatcher.f())
            {
                AttributeMatcher.yD(result, null);
                webClient.GetOptionValue("UsePlatformHTTPClient=true");
            }
            templates.Clear();
            try
            {
                webClient.GetAuthSchemeIndex();
            }
            catch (SoapException cm)
            {
                ActionHelper.D(result, webClient, cm);
                ActionHelper.T(result, cm);
            }
            catch (ConnectorException al)
            {
                ActionHelper.D(result, webClient, al);
                throw;
            }
            ActionHelper.y(result, webClient);
            // Output is written only after the client has finished, never from inside WriteField.
            for (int i = 0; i < templates.o(); i++)
            {
                EmitTemplate((TemplateInfo)templates.T(i));
            }
        }
        public string GetPrefix()
        {
            return "";
        }
        public void WriteIndex(int index, string id)
        {
        }
        public void WriteHeader(string title, string name, string url, bool flag, string path)
        {
        }
        public void WriteRecord(string title, string name, string url, string type, string contentType)
        {
        }
        public void WriteNumericRecord(string title, string name, string url, string type, int count)
        {
        }
        public void WriteDetailRecord(string contentType, int priority, int count, string source, string path, string header, string extra, int total, string suffix)
        {
        }
        public void WriteComment(string prefix, string text)
        {
        }
        public void WriteField(string webUrl, string webTemplate, string title, string description)
        {
            // Only webTemplate and description are kept; webUrl and title are discarded.
            TemplateInfo tw = new TemplateInfo(webTemplate, description);
            templates.Add(tw);
        }
        private void EmitTemplate(TemplateInfo template)
        {
            // Null entries are skipped without output.
            if (template == null)
            {
                return;
            }
            context.SetOutput("template", template.Name);
            context.SetOutput("description", template.Description);
            context.AddMessage(template.Name, template.Description);
        }
    }

    /// <summary>
    /// Carries one template's name and description from WriteField to EmitTemplate.
    /// </summary>
    internal sealed class TemplateInfo
    {
        public string Name;
        public string Description;
        internal TemplateInfo()
        {
        }
        internal TemplateInfo(string name, string description)
        {
            this.Name = name;
            this.Description = description;
        }
    }

    /// <summary>
    /// Lists user groups, optionally narrowed by group and role inputs. Each row gets
    /// isindomaingroup and, when a sid is present, securityid.
    /// </summary>
    internal class GetUserGroupsOperation : ICommand, ResultReceiver
    {
        private ListServiceClient client;
        public void Execute(ConnectionContext result)
        {
            client = new ListServiceClient(this);
            ActionHelper.D(result, client);
            if (AttributeMatcher.f())
            {
                AttributeMatcher.yD(result, null);
                client.GetOptionValue("UsePlatformHTTPClient=true");
            }
            try
            {
                // group and role are independent settings; either, both or neither may be given.
                if (!AttributeMatcher.IsNullOrEmpty(result.GetInput("group")))
                {
                    client.GetOptionValue("UserGroup=" + result.GetInput("group"));
                }
                if (!AttributeMatcher.IsNullOrEmpty(result.GetInput("role")))
                {
                    client.GetOptionValue("UserRole=" + result.GetInput("role"));
                }
                client.SetFallbackSink(this);
                client.w();
            }
            catch (SoapException cm)
            {
                ActionHelper.D(result, client, cm);
                ActionHelper.T(result, cm);
            }
            catch (ConnectorException al)
            {
                ActionHelper.D(result, client, al);
                throw;
            }
            ActionHelper.y(result, client);
        }
        public string GetPrefix()
        {
            return "";
        }
        public void jjP(ConnectionContext result)
        {
            JsonNodeBuilder r2 = result.GetOutput();
            r2.cB("isindomaingroup", r2.jlu("isdomaingroup"));
            // securityid is written only when sid has a value, so rows without one lack that
            // column.
            if (!AttributeMatcher.IsNullOrEmpty(r2.jlu("sid")))
            {
                r2.cB("securityid", r2.jlu("sid"));
            }
            result.PushRecord();
        }
    }

    /// <summary>
    /// Reads the version history of one file in a library. For each version it writes outputs and
    /// adds one message naming the file and version.
    /// </summary>
    internal class GetFileHistoryOperation : ICommand, IBlobWriter
    {
        private ConnectionContext context;
        public void Execute(ConnectionContext result)
        {
            context = result;
            SharePointDocumentClient dch = new SharePointDocumentClient(this);
            ActionHelper.D(result, dch);
            // This operation throws before any request when AttributeMatcher.f() is true, unlike the
            // others, which switch on the platform HTTP client.
            if (AttributeMatcher.f())
            {
                throw SharePointErrorMessages.CreateException("SharePoint Exception", "This operation is not supported in the GAE platform.");
            }
            // The library falls back to Shared Documents through Coalesce when the input gives
            // none.
            string library = AttributeMatcher.Coalesce(result.GetInput("library"), "Shared Documents");
            ActionHelper.h("file", result);
            dch.GetOptionValue(library);
            string file = result.GetInput("file");
            try
            {
                dch.GetVersions(file);
                ActionHelper.y(result, dch);
                // The loop bound comes from ApplyCredentials, which is called again before each
                // pass.
                for (int i = 0; i < dch.ApplyCredentials(); i++)
                {
                    result.SetOutput("comments", dch.GetVersionNumber(i));
                    result.SetOutput("createby", dch.GetVersionUrl(i));
                    result.SetOutput("date", dch.GetVersionCreatedBy(i));
                    result.SetOutput("size", "" + dch.GetVersionSize(i));
                    result.SetOutput("url", dch.GetVersionComments(i));
                    result.SetOutput("version", dch.GetAuthSchemeName(i));
                    result.SetOutput("file", file);
                    result.SetOutput("library", library);
                    result.SetOutput("id", dch.GetAuthSchemeName(i));
                    result.AddMessage(file + " version: " + dch.GetAuthSchemeName(i), null);
                }
            }
            catch (Exception cm)
            {
                // Any exception from the version calls, including one raised while writing
                // outputs, is handled here instead of leaving Execute.
                ActionHelper.D(result, dch, cm);
                ActionHelper.T(result, cm);
            }
        }
        public string GetPrefix()
        {
            return "";
        }
        public void WriteBlobEntry(string fileName, string fileType, string url, string createby, string modifiedby,
            string editor, string date, bool isLatest)
        {
        }
        public void WriteBlob(string title, string path, string contentType, long size, string created, string author)
        {
        }
        public void WriteBlobIndex(int index, string id, string url)
        {
        }
        /// <summary>
        /// isCheckout is a one-element array used as an in-and-out value. Its first slot is passed
        /// to ValidateConnectionCertificate and replaced by the result.
        /// </summary>
        public void WriteBytes(byte[] data, string key, string fileName, string webUrl, bool[] isCheckout)
        {
            try
            {
                isCheckout[0] = CertificateValidator.ValidateConnectionCertificate(context, data, isCheckout[0]);
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Reads one view of a list when viewid is given, or the whole view collection otherwise. Per
    /// row it emits the view id, display name, default flag, fields and query.
    /// </summary>
    internal class GetViewsOperation : ICommand, IValueSink, ResultReceiver
    {
        private ConnectionContext context;
        private ObjectList views = new ObjectList();
        /// <summary>
        /// Set from the list input on each Execute. SinkValue and jjP reuse it to tag each view
        /// with its list.
        /// </summary>
        private string listName = "";
        public void Execute(ConnectionContext result)
        {
            context = result;
            listName = result.GetInput("list");
            string viewid = result.GetInput("viewid");
            // A list is required, and the error is raised before any client is created.
            if (AttributeMatcher.IsNullOrEmpty(listName))
            {
                throw new SharePointException("07007", "SharePointException", SharePointErrorMessages.Format("The List must be specified to return Views."));
            }
            ViewOperationRequest so = new ViewOperationRequest(this);
            ActionHelper.D(result, so);
            if (AttributeMatcher.f())
            {
                AttributeMatcher.yD(result, null);
                so.GetOptionValue("UsePlatformHTTPClient=true");
            }
            try
            {
                so.SetFallbackSink(this);
                so.SetListName(listName);
                // viewid selects a single view through GetView. Without it, the whole collection
                // is requested.
                if (!AttributeMatcher.IsNullOrEmpty(viewid))
                {
                    so.SetMethodName(viewid);
                    so.GetView();
                    views.Add(so);
                }
                else if (!AttributeMatcher.IsNullOrEmpty(listName))
                {
                    so.GetViewCollection();
                }
                ActionHelper.y(result, so);
            }
            catch (Exception e)
            {
                ActionHelper.D(result, so, e);
                ActionHelper.T(result, e);
            }
        }
        public string GetPrefix()
        {
            return "";
        }
        public void SinkIndex(int index, string id)
        {
        }
        /// <summary>
        /// Stores one reported view in views. A fresh ViewOperationRequest carries its name,
        /// display name, URL, default flag and list.
        /// </summary>
        public void SinkValue(string name, string displayName, string url, string type, bool isDefault)
        {
            ViewOperationRequest v = new ViewOperationRequest();
            v.SetMethodName(name);
            v.SetPassword2(displayName);
            v.SetSoapAction(url);
            v.SetIsDefaultView(isDefault);
            v.SetListName(listName);
            views.Add(v);
        }
        public void jjP(ConnectionContext result)
        {
            JsonNodeBuilder r2 = result.GetOutput();
            // defaultview is normalised with false as fallback, so the output is the text True or
            // False.
            result.SetOutput("IsDefault", (AttributeMatcher.ToBoolean(r2.jlu("defaultview"), false)).ToString());
            result.SetOutput("list", listName);
            // The view's internal name becomes viewid, and its displayname becomes name.
            result.SetOutput("viewid", r2.jlu("name"));
            result.SetOutput("name", r2.jlu("displayname"));
            if (!AttributeMatcher.IsNullOrEmpty(r2.jlu("viewfields")))
            {
                result.SetOutput("fields", r2.jlu("viewfields"));
            }
            if (!AttributeMatcher.IsNullOrEmpty(r2.jlu("query")))
            {
                result.SetOutput("query", r2.jlu("query"));
            }
            result.PushRecord();
        }
    }

    /// <summary>
    /// Exchanges the refreshtoken input for a new access token. The request is made against the
    /// realm found for siteURL, and the token is then stored. Error rows from the server reach
    /// ThrowServerError through the ResultReceiver callback.
    /// </summary>
    internal class RefreshTokenOperation : ICommand, IAuthOperation, ResultReceiver
    {
        public void Execute(ConnectionContext result)
        {
            CodeChallengeSource t2 = OAuthAuthorizer.CreateAuthorizationContext(result);
            try
            {
                t2.dL("refresh");
                // The host name and realm both come from siteURL. If either is empty, the flow
                // stops with a ConnectorException before any token request.
                string sharepointHostname = OAuthAuthorizer.ExtractHostName(result.GetInput("siteURL"));
                string realmcacheIdentifier = OAuthAuthorizer.RetrieveRealm(result, result.GetInput("siteURL"));

                if (AttributeMatcher.IsNullOrEmpty(sharepointHostname))
                {
                    throw new ConnectorException("SharePoint Exception", "Retrieving SharePoint host name failed.");
                }
                if (AttributeMatcher.IsNullOrEmpty(realmcacheIdentifier))
                {
                    throw new ConnectorException("SharePoint Exception", "Retrieving SharePoint realm failed.");
                }

                t2.p(AttributeMatcher.DX(OAuthAuthorizer.authorizeUrlFormat, realmcacheIdentifier));
                PropertyDictionary p4 = new PropertyDictionary();
                // client_id is the input id, then @, then the realm. For example, client id c with
                // realm r gives c@r.
                p4.J("client_id", result.GetInput("client_id") + "@" + realmcacheIdentifier);
                // resource is sharePointResourceId, then /, the host, @ and the realm. For
                // example, host h and realm r give the resource id followed by /h@r.
                p4.J("resource", OAuthAuthorizer.sharePointResourceId + "/" + sharepointHostname + "@" + realmcacheIdentifier);
                t2.dr(p4);
                t2.Jm(result.GetInput("oauthrefreshtoken"));
                OAuthFlowHelper.T(t2, result, true, 0);
                // Reached only when the exchange above did not throw, so a failed refresh stores
                // nothing.
                OAuthAuthorizer.StoreAccessToken(result, t2);
            }
            catch (ConnectorException e)
            {
                // On failure, the server's response body is handed to ErrorHandler, which may
                // raise a more specific error through ThrowServerError. If reading or handling it
                // fails, or it raises nothing, the original exception is thrown instead.
                try
                {
                    string xml = t2.uw();
                    ErrorHandler I0 = new ErrorHandler(result);
                    I0.ga(this);
                    I0.J(xml);
                }
                catch (System.Exception)
                {
                    throw e;
                }
                throw;
            }
        }

        /// <summary>
        /// Raised with code "500" and the server's "message" value as text.
        /// </summary>
        // ErrorHandler hands each row of the reply to its observer as a ResultReceiver.
        void ResultReceiver.jjP(ConnectionContext result)
        {
            ThrowServerError(result);
        }

        public void ThrowServerError(ConnectionContext result)
        {
            string errorMessage = result.GetOutput().jlu("message");
            throw SharePointErrorMessages.CreateException("500", errorMessage);
        }
        public void OnRecordsComplete(ItemList<JsonNodeBuilder> response)
        {
        }
        public string GetPrefix()
        {
            return "";
        }
    }
}
