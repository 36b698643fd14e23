/*
 * Runs one HTTP call against a HubSpot endpoint and turns the JSON reply into rows, along with the
 * value needed to fetch the next page. Execute builds the URL from paired parameter names and
 * values and asks for an OAuth 2.0 authorization header. It then maps JSON paths onto names in a
 * fresh PropertyRowBuilder and sends through HttpRequestSender, reading the status afterwards.
 * OnBlockReceived feeds arriving blocks to the row builder and parks any exception in pendingError
 * for SendRequest to throw. Execute has to run before the callbacks, because they use rowBuilder,
 * which Execute creates.
 */
namespace HubSpotConnector
{
    using System;
    using System.Data.Common;
    using System.Security.Cryptography;
    internal class HubSpotPagedExecutor : ConnectorBase2, IHttpHandler, IResponseHandler
    {
        /// <summary>
        /// Execute grows the URL in place, so the query string is complete only after the parameter
        /// loop.
        /// </summary>
        private string url;
        /// <summary>
        /// Taken from the sender after each successful SendRequest; stays 0 until Execute has got
        /// that far.
        /// </summary>
        private int statusCode;
        /// <summary>
        /// Executes the request.
        /// </summary>
        /// <param name="res">The <see cref="IConnectionSettings" /> to see information for the request being executed.</param>
        public void Execute(IConnectionSettings res)
        {
            HttpRequest @oauth = new HttpRequest(res.GetRequestOptions());
            this.url = res.GetProperty("url");
            // Names and values are paired by index, so unequal counts stop the call before any URL
            // is built; the error is created with "ExecuteRequest" as its provider name.
            if ((res.GetPropertyCount("paramnames") != res.GetPropertyCount("paramvalues")))
            {
                throw ErrorMessageCatalog.CreateError("ExecuteRequest", "The number of input parameter names must match the number of parameter values.");
            }
            // Example: url "/contacts" with a=1 and b=2 has no "?", so the first pass adds "?" and
            // the second adds "&", giving "/contacts?a=1&b=2". A url that already holds "?" gets
            // "&" before each pair, unless it already ends in "?" or "&". Names and values are
            // URL-encoded.
            bool @addquestionmark = (this.url.IndexOf("?") == -1);
            for (int @i = 0; (@i < res.GetPropertyCount("paramnames")); @i++)
            {
                if (@addquestionmark)
                {
                    this.url = (this.url + "?");
                    @addquestionmark = false;
                }
                else
                {
                    if ((!(this.url.EndsWith("?") || this.url.EndsWith("&"))))
                    {
                        this.url = (this.url + "&");
                    }
                }
                this.url = (this.url + (StringUtil.UrlEncode(res.GetProperty("paramnames", @i)) + ("=" + StringUtil.UrlEncode(res.GetProperty("paramvalues", @i)))));
            }
            // Drops a single trailing separator, which remains only when the given url ended with
            // "?" or "&" and no pairs were added; for example, "/contacts?" with no parameters
            // becomes "/contacts".
            if ((this.url.EndsWith("?") || this.url.EndsWith("&")))
            {
                this.url = TextHelper.Substring(this.url, 0, (this.url.Length - 1));
            }
            HttpClientRequest @info = HttpClientRequest.FromOptions(res.GetRequestOptions());
            @info.SetOAuthVersion("2.0");
            // requireaccesstoken defaults to true, so the header is added unless the property
            // parses false. The header is requested for "GET" and the finished URL, so this step
            // has to follow the query-string loop.
            if (StringUtil.ParseBool(res.GetProperty("requireaccesstoken"), true))
            {
                @oauth.G(RequestSigner.GetAuthorizationHeader(@info, "GET", this.url));
            }
            // A missing requesttype means GET. The value is compared case-sensitively below, so
            // "post" does not count as POST.
            String @requesttype = StringUtil.Coalesce(res.GetProperty("requesttype"), "GET");
            // Several response shapes name their paging fields differently, and these paths fold
            // them into three names: "offset", "total" and "has-more". PushNextPageOffset looks up
            // "offset" and "has-more" by those exact names, so renaming either side stops paging.
            FormParameters @paths = new FormParameters();
            @paths.Set("/json/paging/next/after", "offset");
            @paths.Set("/json/offset", "offset");
            @paths.Set("/json/vid-offset", "offset");
            @paths.Set("/json/vidOffset", "offset");
            @paths.Set("/json/time-offset", "offset");
            @paths.Set("/json/total_count", "total");
            @paths.Set("/json/total", "total");
            @paths.Set("/json/has-more", "has-more");
            @paths.Set("/json/hasMore", "has-more");
            // staticxpaths and staticnames are paired by index, as are elementmap:path and
            // elementmap:name below; both sets are added after the paging paths.
            for (int @i = 0; (@i < res.GetPropertyCount("staticxpaths")); @i++)
            {
                @paths.Set(res.GetProperty("staticxpaths", @i), res.GetProperty("staticnames", @i));
            }
            for (int @i = 0; (@i < res.GetPropertyCount("elementmap:path")); @i++)
            {
                @paths.Set(res.GetProperty("elementmap:path", @i), res.GetProperty("elementmap:name", @i));
            }
            // Aggregate paths go into their own map, which is handed to rowBuilder.x apart from
            // the main path map.
            FormParameters @metaPaths = new FormParameters();
            for (int @i = 0; (@i < res.GetPropertyCount("aggregatexpaths")); @i++)
            {
                @metaPaths.Set(res.GetProperty("aggregatexpaths", @i), res.GetProperty("aggregatenames", @i));
            }
            // A new PropertyRowBuilder is made on every Execute, so nothing it collected on the
            // previous call carries over.
            this.rowBuilder = new HubSpotPagedExecutor.PropertyRowBuilder(res);
            // pushsingleattrvalue defaults to true here, but when setusesink is on the next block
            // passes false instead.
            this.rowBuilder.Vl(StringUtil.ParseBool(res.GetProperty("pushsingleattrvalue"), true));
            this.rowBuilder.VW(false);
            this.rowBuilder.P(false);
            this.rowBuilder.n(true);
            // setusesink defaults to false. When it is on, path-based handling starts in
            // PropertyRowBuilder.HandleProperty, GetRepeatElements may read propertyrepeatelement,
            // and matchProperties (default false) selects the name/value pairing mode.
            if (StringUtil.ParseBool(res.GetProperty("setusesink"), false))
            {
                this.rowBuilder.SetSinkEnabled(true);
                this.rowBuilder.SetMatchProperties(StringUtil.ParseBool(res.GetProperty("matchProperties"), false));
                this.rowBuilder.Vl(false);
            }
            this.rowBuilder.x(@metaPaths);
            this.rowBuilder.VV(StringUtil.Coalesce(res.GetProperty("aggregateformat"), "json"));
            this.rowBuilder.b(RowWriter.apf);
            // Sub-repeat paths are set only when at least one is given; otherwise neither
            // rowBuilder.t nor rowBuilder.Vd is called.
            if ((res.GetPropertyCount("subrepeatpath") > 0))
            {
                SchemaList<String> @subrepeatpath = new SchemaList<string>();
                for (int @i = 0; (@i < res.GetPropertyCount("subrepeatpath")); @i++)
                {
                    @subrepeatpath.Add(res.GetProperty("subrepeatpath", @i));
                }
                this.rowBuilder.t(@subrepeatpath);
                this.rowBuilder.Vd(false);
            }
            string @name = res.GetProperty("pushrepeatelementname");
            if ((!StringUtil.IsNullOrEmpty(@name)))
            {
                this.rowBuilder.S(true, @name);
            }
            // Has to come after SetSinkEnabled above, because GetRepeatElements checks
            // IsSinkEnabled to choose its source list.
            SchemaList<String> @pars = this.GetRepeatElements(res);
            this.rowBuilder.L(@paths, @pars, true);
            // Only the exact strings POST, PUT and PATCH get a content type, which defaults to
            // application/json.
            bool @jsonpost = (@requesttype.Equals("POST") || (@requesttype.Equals("PUT") || @requesttype.Equals("PATCH")));
            if (@jsonpost)
            {
                @oauth.my(StringUtil.Coalesce(res.GetProperty("contenttype"), "application/json"));
            }
            @oauth.yW(this.url);
            // When RetryStatusCodes is empty, an array holding only 500 is passed to ip; a
            // non-empty property skips that call.
            if (StringUtil.IsNullOrEmpty(res.GetProperty("RetryStatusCodes")))
            {
                HttpRequest @retryRequest = @oauth;
                int[] @retryCodes = new int[1];
                @retryCodes[0] = 500;
                @retryRequest.ip(@retryCodes);
            }
            HttpRequestSender @command = new HttpRequestSender(@oauth);
            @command.i(this);
            @command.v(res.GetProperty("postdata"));
            // If SendRequest throws, the status read and the paging step below never run; they
            // follow only a normal return, which includes a swallowed GET 404.
            this.SendRequest(@command, @requesttype, res);
            this.statusCode = @command.G();
            /* Pass on the next page offset when more results are available. */
            PushNextPageOffset(this.rowBuilder, res, "offset");
        }
        /// <summary>
        /// Gets the parameter name(s) to push to the data set.
        /// </summary>
        /// <param name="res">The <see cref="IConnectionSettings" /> to see information for the request being executed.</param>
        /// <returns>Returns the parameter name(s) to push to the data set.</returns>
        private SchemaList<string> GetRepeatElements(IConnectionSettings res)
        {
            // Reads from one of two sources. With path-based mode on and at least one
            // propertyrepeatelement, each such element is used, crossed with idlist when idlist
            // has entries. Otherwise every repeatelement is copied as is. Example with idlist 101
            // and 102: "/json/contacts/properties" gives "/json/101/properties" and
            // "/json/102/properties", and "/json/items" gives "/json/101/items" and
            // "/json/102/items".
            SchemaList<string> @pars = new SchemaList<string>();
            if (((res.GetPropertyCount("propertyrepeatelement") > 0) && this.rowBuilder.IsSinkEnabled()))
            {
                for (int @i = 0; (@i < res.GetPropertyCount("propertyrepeatelement")); @i++)
                {
                    String @propRepeatElement = res.GetProperty("propertyrepeatelement", @i);
                    /* Build combined repeat elements/ID combinations */
                    if (res.GetPropertyCount("idlist") > 0) {
                        for (int @j = 0; (@j < res.GetPropertyCount("idlist")); @j++) {
                            String @id = res.GetProperty("idlist", @j);
                            if (@propRepeatElement.StartsWith("/json/contacts")) {
                                @pars.Add(StringUtil.Replace(@propRepeatElement, "/json/contacts", "/json/" + @id));
                            } else if (@propRepeatElement.StartsWith("/json/deals")) {
                                @pars.Add(StringUtil.Replace(@propRepeatElement, "/json/deals", "/json/" + @id));
                            } else {
                                @pars.Add(StringUtil.Replace(@propRepeatElement, "/json", "/json/" + @id));
                            }
                        }
                    } else {
                        @pars.Add(@propRepeatElement);
                    }
                }
            }
            else
            {
                for (int @i = 0; (@i < res.GetPropertyCount("repeatelement")); @i++)
                {
                    @pars.Add(res.GetProperty("repeatelement", @i));
                }
            }
            return @pars;
        }

        /// <summary>
        /// Passes the next page offset on to the request when more results are available.
        /// </summary>
        /// <param name="ph">The row builder that collected the paging values.</param>
        /// <param name="command">The request settings that receive the offset.</param>
        /// <param name="inputVariable">The name of the offset value.</param>
        private static void PushNextPageOffset(HubSpotPagedExecutor.PropertyRowBuilder @ph, IConnectionSettings @command, String inputVariable)
        {
            // A paging row is written only when all of these hold: ph.J() is 0, the offset key is
            // present with a value that is neither empty nor "0", and "has-more" is present and
            // parses true. Example: offset "250" with has-more "true" writes 250. The same offset
            // with has-more "false", a missing has-more, or offset "0" writes nothing, so no
            // further page is requested.
            if ((!((ph.J() != 0) || ((!ph.l().ContainsKey(inputVariable)) || (StringUtil.IsNullOrEmpty(ph.l().Get(inputVariable).e(0)) || (StringUtil.EqualsIgnoreCase(ph.l().Get(inputVariable).e(0), "0") || ((!ph.l().Contains("has-more")) || (!StringUtil.ParseBool(ph.l().Get("has-more").e(0), false)))))))))
            {
                // Storing the offset as childpagingrow and calling WriteRow makes the next page be
                // requested with this value.
                @command.SetColumnValue("childpagingrow", ph.l().Get(inputVariable).e(0));
                @command.WriteRow();
            }
        }
        /// <summary>
        /// Gets the HTTP status code of the last request.
        /// </summary>
        /// <returns>Returns the HTTP status code of the last request.</returns>
        public int GetStatusCode()
        {
            // Returns the value stored after the last completed send; 0 if none has completed on
            // this instance.
            return this.statusCode;
        }
        /// <summary>
        /// Returns an empty string.
        /// </summary>
        /// <returns>Returns an empty string.</returns>
        public String GetBlankValue()
        {
            return "";
        }

        /// <summary>
        /// Sends the request.
        /// </summary>
        /// <param name="wrq">The <see cref="HttpRequestSender" /> created for the query.</param>
        /// <param name="method">The method of the query.</param>
        /// <param name="cmd">The settings of the request being executed.</param>
        public void SendRequest(HttpRequestSender @wrq, String @method, IConnectionSettings @cmd)
        {
            // reporterr stays true only if the send and the pendingError check both succeed. Every
            // catch path clears it, so the rowBuilder.i() call in finally runs only after a clean
            // send.
            bool @reporterr = true;
            try
            {
                wrq.j(method);
                // An error parked by OnBlockReceived is thrown inside the try, so it goes through
                // the same catch below as a send failure.
                if ((this.pendingError != null))
                {
                    throw this.pendingError;
                }
            }
            catch (System.Exception e)
            {
                @reporterr = false;
                // ApiException passes through unchanged, before any of the message checks.
                if ((e is ApiException))
                {
                    throw ((ApiException)e);
                }
                String @response = StringUtil.GetMessage(e);
                if ((!StringUtil.IsNullOrEmpty(@response)))
                {
                    // When wrq.G() is 403 and the message mentions "This oauth-token", the message
                    // is cut with TextHelper.Substring at "does not have proper permissions!" and
                    // prefixed with "The authorized token ". Without that phrase, the message is
                    // thrown unchanged.
                    if (((wrq.G() == 403) && @response.Contains("This oauth-token")))
                    {
                        if ((@response.IndexOf("does not have proper permissions!") > -1))
                        {
                            @response = TextHelper.Substring(@response, @response.IndexOf("does not have proper permissions!"));
                            @response = ("The authorized token " + @response);
                        }
                        throw new ConnectorException2(@response);
                    }
                    // A GET whose wrq.G() is 404 is swallowed. No exception is thrown, and because
                    // reporterr is false, rowBuilder.i() is skipped; Execute then goes on to read
                    // the status and try the paging step.
                    if ((method.Equals("GET") && (wrq.G() == 404)))
                    {
                        @reporterr = false;
                    }
                    else
                    {
                        @reporterr = false;
                        throw new ConnectorException2(@response);
                    }
                }
                else
                {
                    // With an empty message there is nothing to inspect, so the exception is
                    // wrapped as is, even for a GET 404.
                    throw new ConnectorException2(StringUtil.GetMessage(e));
                }
            }
            finally
            {
                if (@reporterr)
                {
                    this.rowBuilder.i();
                }
                // wrq.H() runs on every path: after a clean send, a swallowed 404, or a thrown
                // error.
                wrq.H();
            }
        }
        public void OnNodeText(int i, string xpath)
        {
            /* ** NOT IN USE ** */
        }
    
        public void OnNamedValue(string @xpath, int @i, string val)
        {
        }
    
        public void OnIndexedText(int @i, string s) { /* NOT IN USE */ }
    
        public void OnIndexEnd(int s)
        {
            /* NOT IN USE */
        }
    
        public void OnIndexedValue(int @i, string s) { /* NOT IN USE */ }
    
        /// <summary>
        /// Header names match regardless of case. The content-type value goes to rowBuilder.j, so
        /// this relies on Execute having created rowBuilder.
        /// </summary>
        public void OnHeader(string net, string value)
        {
            if (StringUtil.EqualsIgnoreCase(net, "content-type")) {
                this.rowBuilder.j(value);
            }
        }
    
        public void OnIndexedEntry(int @i, string s, string v)
        { /* NOT IN USE */
        }
    
        public void OnFlagArray (string s, bool[] b)
        { /* NOT IN USE */
        }
        public void OnBinaryData (Byte[] contentDisp, string mediaType, string name, string value, bool[] binary)
        { /* NOT IN USE */
        }
        public void OnTextEntry(string s)
        {
            /* NOT IN USE */
        }
        public void OnRecordEntry (string schema, string table, string name, string columnName, String contentDisp, bool b)
        {
            /* NOT IN USE */
        }
    
        public void OnIndexStart(int i)
        {
            /* NOT IN USE */
        }
    
        public void OnNamedEntry(string @net, int @i, string val)
        {
            /* NOT IN USE */
        }
        
        /// <summary>
        /// Set by OnBlockReceived and thrown by SendRequest. Nothing in this class clears it, so
        /// once it is set, later blocks on this instance are skipped and every later SendRequest
        /// throws it again.
        /// </summary>
        private Exception pendingError = null;
        #region IDataHandler
    
        private HubSpotPagedExecutor.PropertyRowBuilder rowBuilder = null;
        /// <summary>
        /// Created once per executor and kept across Execute calls, unlike rowBuilder, which is
        /// replaced each time.
        /// </summary>
        private ChunkBuffer chunkBuffer = new ChunkBuffer();
        /// <summary>
        /// Only blocks with axis 1 are used, and only while no error is parked. A failure while
        /// feeding the row builder is stored rather than thrown, so it surfaces from SendRequest
        /// after wrq.j returns.
        /// </summary>
        public void OnBlockReceived(int axis, long pos, int size, byte[] val)
        {
            if (((axis == 1) && (this.pendingError == null)))
            {
                try
                {
                    this.chunkBuffer.j(val);
                    rowBuilder.W(chunkBuffer.g());
                }
                catch (Exception e)
                {
                    this.pendingError = e;
                }
            }
        }
    
    
        #endregion
    
        /// <summary>
        /// A RowWriter that, in path-based mode, adds extra columns to row H before passing each
        /// string on to base.T. State carries across calls: dealId and companyId stay until a newer
        /// value arrives, the two Added flags stop each one being added twice, and id keeps the
        /// last accepted vid.
        /// </summary>
        public sealed class PropertyRowBuilder : RowWriter, IRowHandler, IDataCollector
        {
            public PropertyRowBuilder(IConnectionSettings @cmd) : 
                    base(@cmd)
            {
            }
            
            private string dealId;
            private string companyId;
            private bool pathBasedTable = false;
            private bool aggregateContactPropertyVariable = false;
            private string id = "";
            private string propertyValueField = "";
            private bool dealIdAdded = false;
            private bool companyIdAdded = false;
            /// <summary>
            /// Pushes a string of information.
            /// </summary>
            /// <param name="s">The string of information to push.</param>
            public void HandleProperty(string s)
            {
                // Everything in this branch runs only after SetSinkEnabled(true); otherwise the
                // string goes straight to base.T.
                if (this.pathBasedTable) {
                    string path = aqt.ToString();
                    // Name/value mode: a name path sets the column and a later value path fills
                    // it. Example: name "email" gives column "properties_email_value", and a
                    // following value "x" is added there. Empty values are skipped.
                    // propertyValueField is never cleared, so a later value without a new name
                    // goes to the same column.
                    if (this.aggregateContactPropertyVariable) {
                        if (path.Equals("/json/contacts/properties/name") || path.Equals("/json/deals/properties/name")) {
                            this.propertyValueField = ("properties_" + aqq.ToString() + "_value");
                        }
                        if ((path.Equals("/json/contacts/properties/value") || path.Equals("/json/deals/properties/value")) && (!StringUtil.IsNullOrEmpty(this.propertyValueField))) {
                            String val = aqq.ToString();
                            if (!StringUtil.IsNullOrEmpty(val)) {
                                AddColumnValue(H, propertyValueField, val);
                            }
                        }
                    } else {
                        // While are is true, the stored dealId and companyId are each added once.
                        // The flags reset only when a new id is read below, so the same id is not
                        // added to later rows either.
                        if (are) {
                            if (!this.dealIdAdded && !StringUtil.IsNullOrEmpty(dealId)) {
                                this.AddColumnValue(this.H, "dealId", dealId);
                                dealIdAdded = true;
                            }
                            if (!this.companyIdAdded && !StringUtil.IsNullOrEmpty(companyId)) {
                                this.AddColumnValue(this.H, "companyId", companyId);
                                companyIdAdded = true;
                            }
                        }
                        // How the vid path is trimmed: "/json/contacts/vid" becomes "contacts" and
                        // "/json/vid" becomes "", and both keep the vid as id. A deeper parent
                        // such as "/json/x/y/vid" depends on StringUtil.IsRootPath.
                        if (!are && path.EndsWith("/vid")) {
                            path = StringUtil.Replace(path, "/vid", "");
                            path = StringUtil.Replace(path, "/json/", "");
                            path = StringUtil.Replace(path, "/json", "");
                            // A vid is kept as the row id only when the parent path is empty,
                            // contains "contacts", or passes StringUtil.IsRootPath.
                            if (StringUtil.IsNullOrEmpty(path) || TextHelper.EqualsIgnoreCase(@path, "contacts") || StringUtil.IsRootPath(path)) {
                                id = aqq.ToString();
                            }
                        } else if (!are) {
                            // A new dealId or companyId clears its Added flag, so the next string
                            // with are true adds the new value.
                            if (path.EndsWith("/dealId")) {
                                dealIdAdded = false;
                                this.dealId = aqq.ToString();
                            } else if (path.EndsWith("/companyId")) {
                                companyIdAdded = false;
                                this.companyId = aqq.ToString();
                            }
                        } else {
                            // For a path ending in "/selected", two columns are added: the
                            // property name taken from the path and the last stored vid.
                            if (are && path.EndsWith("/selected")) {
                                this.AddColumnValue(this.H, "propertyname", GetPropertyName(path));
                                this.AddColumnValue(this.H, "vid", id);
                            }
                        }
                    }
                }
                // Reached on every path, so any extra columns are added before base.T sees s.
                base.T(s);
            }

            /// <summary>
            /// aqm maps a column name to its slot, and an unknown name gets the next slot, equal to
            /// the current count. Example: on an empty map, "dealId" takes slot 0 and "companyId"
            /// slot 1. When the slot is at or past ssqs.U(), ssqs.H is called with slot + 1. A slot
            /// already holding a ValueList gets val appended; otherwise val goes to ssqs.e at that
            /// slot.
            /// </summary>
            private void AddColumnValue(ValueList ssqs, string column, string val)
            {
                object col = aqm.Get(column);
                int index;
                if ((col == null))
                {
                    index = aqm.GetCount();
                    aqm.Set(column, index);
                }
                else
                {
                    index = ((int)(col));
                }
                if ((index >= ssqs.U()))
                {
                    ssqs.H((index + 1));
                }
                object cur = ssqs.a(index);
                if ((cur is ValueList))
                {
                    ((ValueList)(cur)).Add(val);
                }
                else
                {
                    ssqs.e(val, index);
                }
            }
            private string GetPropertyName(string path) {
                // start is the index just past "/properties/" (12 characters), or 0 when that text
                // is absent. end is the index of "/versions", or the last character's index when
                // it is absent. Both go to TextHelper.Substring as its start and end arguments.
                int start = path.IndexOf("/properties/") >= 0 ? path.IndexOf("/properties/") + 12 : 0;
                int end = path.IndexOf("/versions") >= 0 ? path.IndexOf("/versions") :  path.Length - 1;
                path = TextHelper.Substring(path, start, end);
                return path;
            }
            /// <summary>
            /// Sets whether this is a path-based table.
            /// </summary>
            /// <param name="pathBasedTable">True of the table is path-based, otherwise false.</param>
            public void SetSinkEnabled(bool pathBasedTable)
            {
                this.pathBasedTable = pathBasedTable;
            }
            /// <summary>
            /// Gets whether this is a path-based table.
            /// </summary>
            /// <returns>Returns true of the table is path-based, otherwise false.</returns>
            public bool IsSinkEnabled()
            {
                return this.pathBasedTable;
            }
            /// <summary>
            /// Sets whether the additional variables should be included in the data set.
            /// </summary>
            /// <param name="aggregateContactPropertyVariable">True to include the additional variables, otherwise false.</param>
            public void SetMatchProperties(bool aggregateContactPropertyVariable)
            {
                this.aggregateContactPropertyVariable = aggregateContactPropertyVariable;
            }
        }
    }
}
