/*
 * Reads HubSpot list-style tables in two phases and writes each record into the current result
 * row. RunListQuery derives column positions and request parameters from the parsed SELECT. It
 * then either collects record ids page by page in "getids" mode or resumes from a saved
 * "rows@next" token, and finally fetches records by id in "getbyid" mode. FetchPage builds each
 * request from the shared mode, id list and parameter slots. HandleResponse maps each response
 * onto the row, writes it and, when work remains, stores a token such as
 * NextPage=offset;IdList=a,b;TimestampList=x,y. RunWithSink or RunListQuery must run first, since
 * they set the context and request that the other members use.
 */
using System;
using System.Collections;

using EvdeFen.Sql;

using System.Data.CData.HubSpot;

namespace HubSpotConnector
{
	//
	// --------------------- HubSpot Reader Logic --------------------------------
	//
	
	/// <summary>
	/// Provides logic for processing HubSpot tables SELECTs streams, and populating resultsets with the data downloaded.
	/// </summary>

	internal class ContactListReader : IPageConsumer, IRequestStarter
	{
		/// <summary>
		/// Keeps the caller's mapping for MergeListMembership, which passes it to
		/// ListRequestBuilder.MergePropertyValue on every ListMemberships response, then runs the
		/// normal query.
		/// </summary>
		public void RunWithSink(EndpointCatalog.EndpointKind kind, IConnectionSettings settings, IResponse requestRow, string tableName, long since, LookupTable < string , string > mapping)
		{
			this.outputMap = mapping;
			RunListQuery(kind, settings, requestRow, tableName, since);
		}
		
		public void RunListQuery(EndpointCatalog.EndpointKind kind, IConnectionSettings settings, IResponse requestRow, string tableName, long since)
		{
			this.tableKind = kind;
			this.engineKind = EndpointCatalog.GetByIdKind(tableKind);
			this.context = settings;
			this.request = requestRow;
			this.modifiedSince = since;
			
        	string prefix = EndpointCatalog.GetRowElement(engineKind);

			IDataConnection iDataConnection = (IDataConnection) settings.GetObject("connection");
			
			PagingFetcher fetcher = new PagingFetcher(iDataConnection, this);
			SqlParser sqlParser = (SqlParser) settings.GetObject("query");
			SqlQueryStatement sqlQueryStatement = sqlParser.GetSelect();
			
			this.limit = sqlQueryStatement.GetLimit();
			
			// The SQL LIMIT is kept only for a plain query. Any WHERE, any ORDER BY, or a
			// ListMemberships table resets it to 0, which every later check treats as no limit.
			if (!(sqlQueryStatement.GetCriteria() == null && sqlQueryStatement.GetOrderBy().Size() <= 0 && this.tableKind != EndpointCatalog.EndpointKind.ListMemberships)) {
				this.limit = 0;
			}

			// The comparison operator is kept for FetchPage, which pairs it with modifiedSince to
			// decide which ids pass the time filter.
			if (sqlQueryStatement.GetCriteria() != null && (sqlQueryStatement.GetCriteria() is SqlCriteria)) {
				this.criteriaOperator = ((SqlCriteria)sqlQueryStatement.GetCriteria()).GetOperator();
			}
			
			bool isDeltaEngine = (this.engineKind == EndpointCatalog.EndpointKind.Delta);
			// The aggregate lists are emptied so that the AddValue calls in the column loop below
			// start from nothing.
			if (isDeltaEngine) {
				requestRow.ClearValue("aggregatexpaths");
				requestRow.ClearValue("aggregatenames");
			}

			ColumnInfo[] columns = ColumnMapper.GetTableColumnArray(iDataConnection, sqlQueryStatement.GetTableName());
			// columnIndexes maps each lowercase column name to its position, plus an alias built
			// from the column's relative xpath, so a response field named either way fills the
			// same slot in HandleResponse.
			for (int i = 0; i < columns.Length; i++) {
				 string columnLower = columns[i].GetColumnName().ToLower();
				 columnIndexes.Set(columnLower, (object)i);
				 bool isagg = StringUtil.ParseBool(columns[i].GetExtraInfo("other:isaggregate"), false);
				 if (isagg) {
				 	bool flag = (this.engineKind == EndpointCatalog.EndpointKind.Delta);
				 	if (flag) {
				 		requestRow.AddValue("aggregatexpaths", prefix + columns[i].GetExtraInfo("other:relativexpath"));
				 		requestRow.AddValue("aggregatenames", columns[i].GetColumnName());
				 	}
				 } else {
				 	bool relexistx =  StringUtil.IsNullOrEmpty(columns[i].GetExtraInfo("other:relativexpath"));
				 	if (!relexistx)  {
				 		// Alias example: the relative xpath "/Properties/FirstName" is lowercased,
				 		// loses its first character to give "properties/firstname", and becomes
				 		// "properties_firstname". An alias equal to the column name or already
				 		// present is skipped, so earlier entries are never overwritten.
				 		string alias = columns[i].GetExtraInfo("other:relativexpath").ToLower();
            			alias = TextHelper.Substring(alias, 1);
			 			alias = alias.Replace("/", "_");
						bool isKeyAlias = StringUtil.EqualsIgnoreCase(columnLower, alias) || columnIndexes.ContainsKey(alias);
                		if (!isKeyAlias) {
                  	 		columnIndexes.Set(alias, (object)i);
                		}
            		}
				 }
			}
			
			idColumn = GetIdColumn(kind);
			// A non-empty rows@next property selects the resume branch below, and an empty one
			// starts a fresh id collection.
			this.nextRows = context.GetProperty("rows@next");
        	string cont = "";
			EvaluationContext agoHelper = new EvaluationContext();
			SqlParser queryParser = (SqlParser)settings.GetObject("query");
			var tableMeta = ColumnMapper.GetColumnCollection(settings, queryParser.GetStatement().GetTableName());
			agoHelper.SetColumns(tableMeta);
			bool showlistmetasetting = ((ConnectionSettings)iDataConnection).GetBoolProperty("ShowListMemberships", true);
			agoHelper.SetShowListMemberships(showlistmetasetting);
			agoHelper.SetStatement(queryParser.GetSelect());
			string restUrl = agoHelper.GetUrl();//the URL this statement will call

			// ListMemberships turns the sink off during id collection, and FetchPage turns it back
			// on for by-id requests. This table also uses the smaller batch of 25 ids.
			if (this.tableKind == EndpointCatalog.EndpointKind.ListMemberships) {
				request.SetValue("setusesink", "false");
				batchSize = membershipBatchSize;
			}

			bool deltaTable = (this.tableKind == EndpointCatalog.EndpointKind.Delta);
			// For the Delta table the ids come from the statement's own URL. With
			// "...?vid=1&vid=2", the text after '?' becomes "vid=1vid=2" and is split on "vid=".
			// With no '?', IndexOf returns -1, so the whole URL is used.
			if (deltaTable) {
				tableName = queryParser.GetStatement().GetTableName();
				string limitstr = TextHelper.Substring(restUrl, restUrl.IndexOf('?') + 1).Replace("&", "");
				this.idList = StringUtil.ToSchemaList(StringUtil.SplitList(limitstr, true, "vid="));
			} else if (StringUtil.IsNullOrEmpty(this.nextRows)) {

	       		EndpointCatalog.EndpointKind engine = EndpointCatalog.GetIdListKind(tableKind);
				string engineType = EndpointCatalog.GetRowElement(engine);
				this.offsetParamName = EndpointCatalog.GetPagingParameter(engine);

				request.SetValue("url", restUrl);
				request.SetValue("repeatelement", engineType);
				// New parameters go after any already in the request. The page size takes slot
				// paramIndex and paramIndex then moves on, so FetchPage writes the paging offset
				// into the next slot and can rewrite the page size through limitParamIndex.
				this.paramIndex = request.GetValueCount("paramnames");
				this.limitParamName = EndpointCatalog.GetPageSizeParameter(engine);
				bool unavail = StringUtil.IsNullOrEmpty(this.limitParamName);
				if (!unavail) {
					this.pageSize = EndpointCatalog.GetPageSize(engine);
				 	// A smaller LIMIT shrinks the first page: a limit of 20 with an endpoint page
				 	// size of 100 requests 20.
				 	bool lgtflag = (this.limit > 0 && this.limit < this.pageSize);
		        	if (lgtflag) {
		            	this.pageSize = this.limit;
					}
					this.limitParamIndex = this.paramIndex;
				 	request.SetIndexedValue("paramnames", this.limitParamName, this.paramIndex);
				 	request.SetIndexedValue("paramvalues", "" + this.pageSize, this.paramIndex++);
				}

				this.mode = "getids";
				bool continueloop = hasMoreIds;
				// The loop repeats while hasMoreIds stays true, and only FetchPage in getids mode
				// clears it. API errors are rethrown with their extracted message, and other
				// errors are wrapped whole.
				while (continueloop) {
					try {
						fetcher.Xg();
					} catch (ApiException apiError) {
						throw new ConnectorException2(StringUtil.GetMessage((ApiException)apiError));
					} catch (Exception e) {
						throw new ConnectorException2(e);
					}
					continueloop = hasMoreIds;
				}
				
				// rowCount counted collected ids. It restarts at 0 because HandleResponse reuses
				// it to count by-id fetches against pageRowLimit and batchSize.
				rowCount = 0;
			} else {
				// Resume example: "NextPage=abc;IdList=8,9" gives cont "abc" (9 is the length of
				// "NextPage=") and leaves "IdList=8,9" to be parsed below.
				if (this.nextRows.StartsWith("NextPage=")) {
					cont = TextHelper.Substring(this.nextRows, 9, this.nextRows.IndexOf(';'));
					nextRows = TextHelper.Substring(this.nextRows, this.nextRows.IndexOf(';') + 1);
				}
				
				// This drops the 7-character "IdList=" prefix. An optional ";TimestampList=a,b"
				// tail is split off, and 15 skips ";TimestampList" plus the '='.
				string funcCont = TextHelper.Substring(this.nextRows, 7);
				if (funcCont.IndexOf(";TimestampList=")>0) {
					string[] ts = StringUtil.SplitList(TextHelper.Substring(funcCont, funcCont.IndexOf(";TimestampList")+15), true, ',');
					this.timestamps = StringUtil.ToSchemaList(ts);
					funcCont = TextHelper.Substring(funcCont, 0, funcCont.IndexOf(";TimestampList"));
				}
				string[] idlist = StringUtil.SplitList(funcCont, true, ',');
				idList = StringUtil.ToSchemaList(idlist);
			}
			
			// The paging and page-size parameters from id collection are dropped so they are not
			// sent with the by-id requests.
			request.ClearValue("paramnames");
			request.ClearValue("paramvalues");
			
			// An OAuth access token must be present among the connection properties, otherwise the
			// query fails here.
			bool isauthed = !StringUtil.IsNullOrEmpty(iDataConnection.GetConnectionProperty("oauthaccesstoken"));
			if (!isauthed) {
				throw ErrorMessageCatalog.CreateError("Delete", "All queries against HubSpot must be authenticated. Please consult the help for information on how to authenticate to HubSpot.", new object[0]);
			}
			
			ListRequestBuilder.AddFormSubmissionMode(tableName, (ConnectionSettings)iDataConnection, request, agoHelper.ReadsFormSubmissions());

			bool showlistmembership = agoHelper.ReadsListMemberships();
			if (showlistmembership) {
				request.SetValue("paramnames#", "showListMemberships");
				request.SetValue("paramvalues#", "true");
			}

			// Static xpaths use the row element of the by-id engine, the same prefix that is set
			// as the repeat element just below.
			this.AddStaticColumns(prefix, ColumnMapper.GetTableColumnArray(iDataConnection, tableName));

			this.offsetParamName = EndpointCatalog.GetPagingParameter(engineKind);
			request.SetValue("repeatelement", prefix);
			
			// cont comes from a NextPage token, which is written when a by-id response reported
			// more pages. A single request resumes at that offset, and HandleResponse then writes
			// the next token.
			bool isOff = StringUtil.IsNullOrEmpty(cont);
			if (!isOff) {
				isContinuation = true;
				request.SetValue("paramnames", this.offsetParamName);
				request.SetValue("paramvalues", cont);
				
				request.SetValue("url", EndpointCatalog.GetReadUrl(engineKind));
				context.ExecuteRequest((ConnectorBase2)new HubSpotPagedExecutor(), request, (IPageConsumer)this);
			} else {
				bool leftover = true;
				// While nextToken stays empty, each pass removes the processed ids and the first
				// timestamp. Once HandleResponse sets a token, it has already trimmed the list
				// itself, and the loop ends with the remaining ids left for the next call.
				while (leftover && this.idList.Size() != 0) {
					this.mode = "getbyid";
					try {
						fetcher.Xg();
						bool flag2 = nextToken.Equals("");
						if (flag2) {
							RemoveProcessedIds();
							bool flag3 = this.timestamps.Size() > 0;
							if (flag3) {
								this.timestamps.RemoveAt(0);
							}
						}
					} catch (ApiException apiError) {
						throw new ConnectorException2(StringUtil.GetMessage((ApiException)apiError));
					} catch (Exception e) {
						throw new ConnectorException2(e);
					}
					leftover = StringUtil.IsNullOrEmpty(nextToken);
				}
			}
		}
		
		/// <summary>
		/// Picks the column read from id-list rows in FetchPage. It is "vid" for the contact, list,
		/// email, segment, subscription and membership kinds; "dealid", "companyid" or "objectid"
		/// for deals, companies and tickets; and "id" for any other kind.
		/// </summary>
		private string GetIdColumn(EndpointCatalog.EndpointKind kind) {
		    string cf = "id";
	 		
	 		bool flag6 = kind == EndpointCatalog.EndpointKind.ContactLists
        		|| kind == EndpointCatalog.EndpointKind.Contacts
        		|| kind == EndpointCatalog.EndpointKind.Delta
        		|| kind == EndpointCatalog.EndpointKind.Email
        		|| kind == EndpointCatalog.EndpointKind.Segments
        		|| kind == EndpointCatalog.EndpointKind.Subscriptions
        		|| kind == EndpointCatalog.EndpointKind.SubscriptionTimelines
				|| kind == EndpointCatalog.EndpointKind.ListMemberships;
			if (flag6) {
            	cf = "vid";
        	} else if (kind == EndpointCatalog.EndpointKind.Deals) {
            	cf = "dealid";
        	} else if (kind == EndpointCatalog.EndpointKind.Companies) {
            	cf = "companyid";
			} else if (kind == EndpointCatalog.EndpointKind.Tickets) {
            	cf = "objectid";
       		}
       		return cf;
		}

		/// <summary>
		/// Appends one staticnames/staticxpaths pair per column that has a relative xpath, starting
		/// after the pairs already present. Both values go at the same index, so
		/// MergeListMembership can read them back side by side. Columns without an xpath are
		/// skipped.
		/// </summary>
		private void AddStaticColumns(string prefix, ColumnInfo[] columns) {
			
			int num = request.GetValueCount("staticnames");
			ColumnInfo ci;
			ColumnInfo[] array = columns;
			for (int i = 0; i < array.Length; i++) {
		    	ci = array[i];
		    	string rel = ci.GetExtraInfo("other:relativexpath");
        		bool relexist = StringUtil.IsNullOrEmpty(rel);
        		if (!relexist) {
        	    	request.SetIndexedValue("staticnames", ci.GetColumnName(), num);
		    		request.SetIndexedValue("staticxpaths", prefix + rel, num++);
        		}
   	 		}
		}

		/// <summary>
		/// Single-record kinds get readUrl/&lt;first id&gt;? and use only ids.Get(0). Delta puts up
		/// to batchSize ids in one query string, so ids [1,2,3] give
		/// readUrl?vid=1&amp;vid=2&amp;vid=3. Any other kind yields an empty string.
		/// </summary>
		private string BuildByIdUrl(EndpointCatalog.EndpointKind kind, SchemaList<string> ids) {
		    string result = "";
		    bool flag7 = kind == EndpointCatalog.EndpointKind.ContactListById
		        || kind == EndpointCatalog.EndpointKind.ContactById
		        || kind == EndpointCatalog.EndpointKind.SubscriptionById
		        || kind == EndpointCatalog.EndpointKind.SubscriptionTimelineById;
		    if (flag7) {
		        result = EndpointCatalog.GetReadUrl(kind) + "/" + ids.Get(0) + "?";
		    } else if (kind == EndpointCatalog.EndpointKind.Delta) {
				// The shared builder is emptied first, so the first id gets the '?' and every
				// later id gets '&'.
				this.urlBuilder.SetLength(0);
				for (int i = 0; i < ids.Size() && i<batchSize; i++) {
					bool num = this.urlBuilder.GetLength() == 0;
					if (num) {
					    this.urlBuilder.Append(EndpointCatalog.GetReadUrl(kind)).Append("?");
					} else {
					    this.urlBuilder.Append("&");
					}
					this.urlBuilder.Append("vid=" + ids.Get(i));
					// For ListMemberships, each id placed in the URL is also recorded under
					// idlist#.
					bool bln = this.tableKind == EndpointCatalog.EndpointKind.ListMemberships;
					if (bln) {
						request.SetValue("idlist#", ids.Get(i));
					}
				}
				result = this.urlBuilder.ToString();
		    }
		    return result;
		}

		/// <summary>
		/// Comma-joins the ids from index start to the end: start 1 over [7,8,9] gives "8,9", and a
		/// start at or past the end gives an empty string.
		/// </summary>
		private string JoinFrom(int start, SchemaList<string> ids) {
			UrlBuilder builder = new UrlBuilder();
			while (start < ids.Size()) {
				builder.Append((builder.GetLength() > 0 ? "," : "") + ids.Get(start));
			    start++;
			}
			return builder.ToString();
		}
		
		/// <summary>
		/// Maps one response record onto the current row, counts it, decides whether a continuation
		/// token is needed, and writes the row. Only the first timestamp is attached because idList
		/// and timestamps are consumed from the front.
		/// </summary>
		public void HandleResponse(IResponse response) {
			context.GetRow().SetMarked(true);
			bool hasTimestamp = this.timestamps.Size() > 0;
			if (hasTimestamp) {
				response.SetValue("LastUpdatedTime", this.timestamps.Get(0));
			}
			FormParameters envHashTable = (FormParameters)response.GetNames();
			IKeyEnumerator keys = envHashTable.GetKeyEnumerator();
			ValueList alEnv = (ValueList)response.GetValues();
			ValueList alData = null;
			// For non-Delta engines the values are rebuilt in column order, with one null slot per
			// columnIndexes entry. Each response field whose name is a known column or alias fills
			// its slot, and columns with no matching field stay null. Delta values pass through as
			// they are, and the response's own name map replaces columnIndexes.
			if (engineKind != EndpointCatalog.EndpointKind.Delta) {
				alData = new ValueList(columnIndexes.GetCount());
				for (int i = 0; i < columnIndexes.GetCount(); ++i) {
					alData.Add(null);
				}
				while (keys.HasMoreElements()) {
					Object key = keys.NextElement();
					if (columnIndexes.ContainsKey(key)) {
						int temp = (int)envHashTable.Get(key);
						int index = (int)columnIndexes.Get(key);
						alData.D(index, alEnv.a(temp));
					}
				}
			} else {
				this.columnIndexes = envHashTable;
				alData = alEnv;
			}
			context.GetRow().SetValues((System.Collections.ArrayList)alData);
			context.GetRow().SetNames((System.Collections.Hashtable)columnIndexes);
			// FetchPage resets rowCounted, so for non-Delta engines rowCount grows once per by-id
			// fetch however many pages it returns. For Delta, every response counts.
			bool flag = this.rowCounted && this.engineKind != EndpointCatalog.EndpointKind.Delta;
			if (!flag) {
				rowCount++;
				this.rowCounted = true;
			}
			
			// The more-pages flag may arrive as "has-more" or "hasmore", and a missing flag reads
			// as false.
			bool hasMore = StringUtil.ParseBool(response.GetValue("has-more"), false);
			bool flag2 = hasMore;
			if (!flag2) {
			    hasMore = StringUtil.ParseBool(response.GetValue("hasmore"), false);
			}
			// A token is built only while nextToken is empty, and once set it is kept for later
			// responses.
			bool flag3 = this.nextToken.Equals("");
			if (flag3) {
				// With more pages, or when resuming a paged id, the token keeps the ids after the
				// current one, and an existing nextRows is reused as it is. For example, ids
				// [7,8,9] with offset "abc" give "NextPage=abc;IdList=8,9", or just "IdList=8,9"
				// when no offset comes back.
				bool flag4 = !hasMore && !this.isContinuation; 
				if (!flag4) {
					bool flag5 = StringUtil.IsNullOrEmpty(this.nextRows);
					if (flag5) {
						this.nextRows = "IdList=" + JoinFrom(1, idList);
					}
					if (hasMore && !StringUtil.IsNullOrEmpty(response.GetValue(offsetParamName))) {
						this.nextToken = "NextPage=" + response.GetValue(offsetParamName) + ";" + this.nextRows;
					} else {
						this.nextToken = this.nextRows;
					}
				} else {
					// Otherwise the call is split after pageRowLimit (50) by-id fetches for
					// non-Delta engines, or after batchSize rows for Delta while ids remain. The
					// processed ids and their timestamp are removed and the rest saved, as in
					// "IdList=8,9;TimestampList=t8,t9".
					bool flag6 = (this.rowCount != pageRowLimit || this.engineKind == EndpointCatalog.EndpointKind.Delta) 
					&& (this.rowCount != this.batchSize || this.engineKind != EndpointCatalog.EndpointKind.Delta || this.idList.Size()<=0);
					if (!flag6) {
						RemoveProcessedIds();
						bool max = (this.timestamps.Size() > 0);
						if (max) {
							this.timestamps.RemoveAt(0);
						}
						this.nextToken = "IdList=" + JoinFrom(0, idList) + (this.timestamps.Size()>0 ? ";TimestampList=" + JoinFrom(0, this.timestamps) : "");
					}
				}
			}

			// The token is stored as the rows@next column value, and RunListQuery checks a
			// rows@next property to decide whether to resume.
			bool flag7 = !StringUtil.IsNullOrEmpty(this.nextToken);
			if (flag7) {
				context.SetColumnValue("rows@next", this.nextToken);
			}

			if (this.tableKind == EndpointCatalog.EndpointKind.ListMemberships) {
				MergeListMembership(response);
			}
			
			context.WriteRow();
		}
		
		private void MergeListMembership(IResponse response) {
			bool emp = staticPaths == null;
			if (emp)
			{
				string key; string val;
				staticPaths = new LookupTable<string,string>();
				for (int i = 0; i < request.GetValueCount("staticxpaths"); ++i)
				{
					key = request.GetIndexedValue("staticnames", i);
					val = request.GetIndexedValue("staticxpaths", i);
					val = StringUtil.Replace(val, "/json/*/", "");
					staticPaths.Put(key.ToLower(), val.ToLower());
				}
				ColumnMapper.AddStaticPositions(columnIndexes, staticPaths);
			}
			ListRequestBuilder.MergePropertyValue(response, outputMap);	
		}
		
      /// <summary>
      /// Mirrors what BuildByIdUrl sent. Delta drops up to batchSize ids from the front, so 130 ids
      /// with a batch of 100 leave 30, and other engines drop the single front id.
      /// </summary>
      private void RemoveProcessedIds()
      {	
         bool flag = this.engineKind != EndpointCatalog.EndpointKind.Delta;
         if (!flag)
         {
            int num = 0;
            while (this.idList.Size() > 0 && num < this.batchSize)
            {
               this.idList.RemoveAt(0);
               num++;
            }
         }
         else
         {
            this.idList.RemoveAt(0);
         }
      }
		/// <summary>
		/// In getids mode it reads one page of id rows and prepares the next page's parameters. In
		/// getbyid mode it sends one request for the front of idList with this object as the
		/// consumer, so HandleResponse receives each record.
		/// </summary>
		public void FetchPage() {
			this.rowCounted = false;
		    bool flag9 = this.mode.Equals("getids");
	        if (flag9) {
		        IResponse[] rows = context.ExecuteForRows((ConnectorBase2)new HubSpotPagedExecutor(), request, context.NewRow());
		        foreach (IResponse row in rows) {
		        	long longval = StringUtil.ParseLong(row.GetValue("lastUpdatedTime"), -1L);
		        	// With a positive modifiedSince, an id is kept only if its lastUpdatedTime
		        	// passes the > or >= comparison from the WHERE clause, and the first row that
		        	// fails ends the whole collection. A missing time parses to -1. Without the
		        	// filter every id is kept, and a timestamp only when it is known.
		        	bool flag = this.modifiedSince > 0;
		            if (flag) {
		                bool flag2 = (criteriaOperator == EvdeFen.Sql.ComparisonType.BIGGER && longval > this.modifiedSince) 
		                || (criteriaOperator == EvdeFen.Sql.ComparisonType.BIGGER_EQUAL && longval >= this.modifiedSince); 
		                if (flag2) {
		                    this.idList.Add(row.GetValue(idColumn));
		                    timestamps.Add(""+longval);
		                    ++this.rowCount;
		                } else {
		                    this.hasMoreIds = false;
		                    break;
		                }
		            } else {
		                this.idList.Add(row.GetValue(idColumn));
		                bool add = (longval != -1);
		                if (add) {
		                	timestamps.Add(""+longval);
		                }
		                ++this.rowCount;
		            }
		        }
		        
		        string hasm = "";
		        if (rows.Length > 0) {
			        hasm = rows[rows.Length-1].GetValue("has-more");
			        bool isnull = StringUtil.IsNullOrEmpty(hasm);
			        if (isnull) {
			        	hasm = rows[rows.Length-1].GetValue("hasmore");
			        }
		        }
		        
		        // Collection ends on an empty page, on a missing or "false" has-more flag, or when
		        // a positive limit is reached.
		        bool flag3 = rows.Length == 0 || StringUtil.IsNullOrEmpty(hasm) || TextHelper.EqualsIgnoreCase(hasm, "false") || (this.limit > 0 && this.rowCount >= this.limit);
		        if (flag3) {
		            this.hasMoreIds = false;
		        } else {
		            // For the next page, the last row's offset goes into slot paramIndex, and the
		            // page size shrinks to what the limit still needs: a limit of 120 after 100
		            // rows gives 20. With limit 0 the difference is not positive and the size is
		            // unchanged. A page without an offset ends collection.
		            string off = rows[rows.Length-1].GetValue("offset");
		            bool flag4 = StringUtil.IsNullOrEmpty(off);
		            if (!flag4) {
		            	request.SetIndexedValue("paramnames", this.offsetParamName, this.paramIndex);
		            	request.SetIndexedValue("paramvalues", off, this.paramIndex);
		                bool flag5 = this.pageSize != -1 && limitParamIndex != -1;
		                if (flag5) {
		                    int diff = this.limit - this.rowCount;
		                    bool small = (diff > 0 && diff < this.pageSize);
		                    if (small) {
		                    	this.pageSize = diff;
		                    }
		                    request.SetIndexedValue("paramnames", this.limitParamName, limitParamIndex);
		                    request.SetIndexedValue("paramvalues", "" + this.pageSize, limitParamIndex);
		                }
		            } else {
		                this.hasMoreIds = false;
		            }
		        }
		    } else {
		        bool flag6 = this.mode.Equals("getbyid");
		        if (flag6) {
		            request.SetValue("url", BuildByIdUrl(engineKind, idList));
		            string property = EndpointCatalog.GetPageSizeParameter(engineKind);
		            bool flag7 = StringUtil.IsNullOrEmpty(property);
		            if (!flag7) {
		                int num = EndpointCatalog.GetPageSize(engineKind);
		                // Slot 0 holds the page size for by-id requests, since RunListQuery
		                // cleared the id-phase parameters before this mode starts.
		                request.SetIndexedValue("paramnames", property, 0);
		                request.SetIndexedValue("paramvalues", "" + num, 0);
		            }
		            bool flag8 = this.tableKind == EndpointCatalog.EndpointKind.ListMemberships;
		            // ListMemberships requests go through the sink and ask for property values
		            // together with their history.
		            if (flag8) {
		                request.SetValue("setusesink", "true");
		                request.SetValue("paramnames#", "propertyMode");
		                request.SetValue("paramvalues#", "value_and_history");
		            }
		            context.ExecuteRequest((ConnectorBase2)new HubSpotPagedExecutor(), request, (IPageConsumer)this);
		        }
		    }
	    }
	    
	    /// <summary>
	    /// Returns null; records reach the row through HandleResponse instead.
	    /// </summary>
	    public SchemaList < IResponse > GetPendingResults() {
	        SchemaList < IResponse > result = null;
	        return result;
	    }

	    private EndpointCatalog.EndpointKind tableKind = EndpointCatalog.EndpointKind.None;

	    private EndpointCatalog.EndpointKind engineKind = EndpointCatalog.EndpointKind.None;

		/// <summary>
		/// Ids still to fetch, consumed from the front. timestamps holds their lastUpdatedTime
		/// values when known, so it can be shorter.
		/// </summary>
		private SchemaList<string> idList = new SchemaList<string>();
		private SchemaList<string> timestamps = new SchemaList<string>();

		private UrlBuilder urlBuilder = new UrlBuilder();

	    /// <summary>
	    /// The incoming rows@next token, and later the remaining-id part of a new token.
	    /// </summary>
	    private string nextRows = "";

		/// <summary>
		/// The outgoing token, empty until HandleResponse decides that work remains.
		/// </summary>
		private string nextToken = "";

		private string offsetParamName = "";

		private string idColumn = "id";

		/// <summary>
		/// Non-Delta by-id fetches per call before HandleResponse saves the remaining ids in a
		/// token.
		/// </summary>
		private static int pageRowLimit = 50;

        /// <summary>
        /// Ids per Delta request and per removal step; ListMemberships uses 25 instead.
        /// </summary>
        private static int defaultBatchSize = 100;
        private static int membershipBatchSize = 25;

        private int rowCount = 0;

		private int paramIndex = 0;

		/// <summary>
		/// 0 means no limit; only plain queries keep the SQL LIMIT.
		/// </summary>
		private int limit = 0;

        private int batchSize = defaultBatchSize;

		/// <summary>
		/// The time filter applies only when this is positive.
		/// </summary>
		private long modifiedSince = -1;

		private bool isContinuation = false;

		private bool hasMoreIds = true;

        private bool rowCounted = false;

	    /// <summary>
	    /// Lowercase column name or xpath alias mapped to a value position; replaced by the
	    /// response's map for Delta.
	    /// </summary>
	    private FormParameters columnIndexes = new FormParameters();

		private IConnectionSettings context = null;

		private IResponse request = null;

        protected internal LookupTable<string, string> outputMap = new LookupTable<string, string>();

		/// <summary>
		/// Stays -1 unless the id endpoint has a page-size parameter; limitParamIndex records that
		/// parameter's slot.
		/// </summary>
		private int pageSize = -1;

		private int limitParamIndex = -1;

		/// <summary>
		/// Either "getids" or "getbyid", set by RunListQuery before each fetch loop.
		/// </summary>
		private string mode = "";

		private LookupTable<string, string> staticPaths;

		private string limitParamName;

		private EvdeFen.Sql.ComparisonType criteriaOperator;
	}
}
