/*
 * Builds the request URLs and OAuth scope form values that the HubSpot connector sends. GetBaseUrl
 * picks one of two roots. GetUpdateUrl, GetEndpointUrl and BuildSelectUrl each add an endpoint
 * read from the table's extra info, filled through RequestBuilder.FillEndpoints or, for
 * association tables, by direct placeholder replacement. BuildSelectUrl either reuses a complete
 * next-page URL, fills a search endpoint for POST, or builds a GET URL through
 * BuildAssociationEndpoint and BuildQueryString, which add the limit, after, archived and
 * properties query parameters. FindColumn resolves a column by table and name, and
 * ApplyOAuthScopes fills the scope and optional_scope form fields from settings, connection
 * properties or built-in defaults.
 */
using System;
using System.Linq;

namespace HubSpotConnector
{
	/// <exclude />
	internal class HubSpotApiHelpers
	{
		public static string[] SupportedPropertyTypes =
			{
				"string",
				"number",
				"date",
				"enumeration",
				"datetime"
			};
		public static string[] InputFieldTypes =
			{
				"textarea",
				"text",
				"date",
				"file",
				"number",
				"select",
				"radio",
				"checkbox",
				"booleancheckbox"
			};
		public static string[] StandardObjectNames =
			{
				"contacts",
				"companies",
				"tickets",
				"deals",
				"quotes",
				"products",
				"lineitems"
			};

		/// <summary>
		/// With useCustomBaseUrl true the root stops at the host, so the endpoint must carry its
		/// own path. Otherwise /crm/v3 is included: false plus "/objects/contacts" gives the host
		/// followed by /crm/v3/objects/contacts.
		/// </summary>
		public static string GetBaseUrl(bool useCustomBaseUrl)
		{
			string baseUrl = useCustomBaseUrl ? "https://api.hubapi.com" : "https://api.hubapi.com/crm/v3";

			return baseUrl;
		}

		/// <summary>
		/// Reads the table's other:updateEndpoint extra info, fills its placeholders from
		/// parameters through FillEndpoints, and prefixes the chosen base URL. The boolean flags
		/// are passed unchanged.
		/// </summary>
		public static string GetUpdateUrl(EvdeFen.Sql.TableInfo table, LookupTable<string, PropertyValue> parameters, bool useCustomBaseUrl)
		{
			string endpoint = table.GetExtraInfo("other:updateEndpoint");

			string url = HubSpotApiHelpers.GetBaseUrl(useCustomBaseUrl) + RequestBuilder.FillEndpoints(parameters, new string[]
				{
					endpoint
				}, true, false, false, true);
			return url;
		}

		public static string GetEndpointUrl(EvdeFen.Sql.TableInfo table, LookupTable<string, PropertyValue> parameters, string operation, bool useCustomBaseUrl, bool keepPlaceholders)
		{
			// The extra info key is built from the lower-cased operation name, so operation
			// "Delete" reads other:deleteEndpoint.
			string endpoint = table.GetExtraInfo("other:" + operation.ToLower() + "Endpoint");
			string url;

			bool isAssociation = AssociationReader.IsAssociationTable(table);
			if (isAssociation)
			{
				// Association endpoints skip FillEndpoints. {fromObjectType} comes from the
				// table's other:objectType and {toObjectType} from the lower-cased type parameter.
				// With keepPlaceholders true both tokens stay literally in the URL.
				if (!keepPlaceholders)
				{
					endpoint = StringUtil.Replace(endpoint, "{fromObjectType}", table.GetExtraInfo("other:objectType"));
					endpoint = StringUtil.Replace(endpoint, "{toObjectType}", parameters.Get("type").S().ToLower());
				}

				url = HubSpotApiHelpers.GetBaseUrl(useCustomBaseUrl) + endpoint;
			}
			else
			{
				url = HubSpotApiHelpers.GetBaseUrl(useCustomBaseUrl) + RequestBuilder.FillEndpoints(parameters, new string[]
							{
								endpoint
							}, true, false);
			}

			return url;
		}

		/// <summary>
		/// When tableName is non-empty, a column qualifies only if its alias is empty or equals
		/// tableName, and its table name also equals tableName, all ignoring case. The first
		/// qualifying column whose name matches is returned. A null columnName never matches in the
		/// loop. If nothing matches, the lookup falls back to columns.Find(columnName), which
		/// ignores the table.
		/// </summary>
		public static EvdeFen.Sql.ColumnInfo FindColumn(ColumnCollection columns, string tableName, string columnName)
		{
			for (int index = 0; index < columns.GetCount(); index++)
			{
				EvdeFen.Sql.ColumnInfo column = columns.Get(index);

				if (!StringUtil.IsNullOrEmpty(tableName))
				{
					bool aliasMatches = StringUtil.IsNullOrEmpty(column.GetTableAlias()) || TextHelper.EqualsIgnoreCase(tableName, column.GetTableAlias());
					if (!aliasMatches)
					{
						continue;
					}
					bool tableMatches = TextHelper.EqualsIgnoreCase(tableName, column.GetTableName());
					if (!tableMatches)
					{
						continue;
					}
				}

				bool columnMatches = columnName != null && TextHelper.EqualsIgnoreCase(columnName, column.GetColumnName());
				if (columnMatches)
				{
					return column;
				}
			}

			return columns.Find(columnName);
		}

		/// <summary>
		/// Each scope list comes from the first non-empty source: the settings property, then the
		/// connection's OAuth property with commas turned into spaces, then a built-in default
		/// list. For example, an OAuthRequiredScopes value of "a,b" becomes "a b".
		/// </summary>
		public static void ApplyOAuthScopes(IConnectionSettings settings, HttpClientRequest request)
		{
			ConnectionSettings connection = (ConnectionSettings)settings.GetObject("connection");

			string requiredScopes = settings.GetProperty("RequiredScopes");
			bool hasValue = !StringUtil.IsNullOrEmpty(requiredScopes);
			if (!hasValue)
			{
				requiredScopes = StringUtil.Replace(connection.GetConnectionProperty("OAuthRequiredScopes"), ",", " ");
			}
			hasValue = !StringUtil.IsNullOrEmpty(requiredScopes);
			if (!hasValue)
			{
				requiredScopes = "crm.lists.read crm.lists.write crm.objects.companies.read crm.objects.companies.write crm.objects.contacts.read crm.objects.contacts.write crm.objects.deals.read crm.objects.deals.write crm.objects.owners.read crm.schemas.deals.read crm.schemas.deals.write crm.schemas.companies.read crm.schemas.companies.write crm.schemas.contacts.read crm.schemas.contacts.write";
			}

			string optionalScopes = settings.GetProperty("OptionalScopes");
			hasValue = !StringUtil.IsNullOrEmpty(optionalScopes);
			if (!hasValue)
			{
				optionalScopes = StringUtil.Replace(connection.GetConnectionProperty("OAuthOptionalScopes"), ",", " ");
			}
			hasValue = !StringUtil.IsNullOrEmpty(optionalScopes);
			if (!hasValue)
			{
				optionalScopes = "content social automation files forms timeline e-commerce business-intelligence integration-sync tickets sales-email-read crm.objects.custom.read crm.schemas.custom.read crm.objects.feedback_submissions.read";
			}

			// Both lists go into the request form as space-separated values.
			request.GetForm().Set("scope", requiredScopes);
			request.GetForm().Set("optional_scope", optionalScopes);
		}

		/// <summary>
		/// Chooses among three paths. A next value that already contains the /crm/v3 root is
		/// treated as a complete URL and only receives paging parameters. With usePost, the search
		/// endpoint is filled from parameters. Otherwise a GET URL is built for the
		/// AssociationsTypes table, an association table or a plain object table.
		/// </summary>
		public static string BuildSelectUrl(RestStatement statement, EvdeFen.Sql.TableInfo table, LookupTable<string, PropertyValue> parameters, bool usePost, bool useCustomBaseUrl, int pageSize, string next, bool archived, EvdeFen.Sql.SqlStatement query, ColumnCollection columns, string id, bool expandAssociations, string objectId, string associations)
		{
			string baseUrl = HubSpotApiHelpers.GetBaseUrl(useCustomBaseUrl);
			string url;

			// The check always uses the /crm/v3 root, whatever useCustomBaseUrl says, and ignores
			// case.
			bool isFullUrl = StringUtil.Contains(next, HubSpotApiHelpers.GetBaseUrl(false), true);
			if (isFullUrl)
			{
				url = HubSpotApiHelpers.AppendPagingParameters(next, pageSize, archived);
			}
			else
			{
				if (!usePost)
				{
					bool isAssociationTypes = StringUtil.EqualsIgnoreCase(table.GetTableName(), "AssociationsTypes");
					if (isAssociationTypes)
					{
						// Both parameters must exist and be non-empty. For example, fromobjecttype
						// contacts and toobjecttype deals yields
						// /associations/contacts/deals/types.
						bool hasObjectTypes = parameters.Get("fromobjecttype") != null && parameters.Get("toobjecttype") != null && !StringUtil.IsNullOrEmpty(parameters.Get("fromobjecttype").S()) && !StringUtil.IsNullOrEmpty(parameters.Get("toobjecttype").S());
						if (!hasObjectTypes)
						{
							throw ErrorFactory.Create("", "FromObjectType and ToObjectType must be specified to retrieve association types.");
						}

						url = baseUrl + "/associations/" + parameters.Get("fromobjecttype").S() + "/" + parameters.Get("toobjecttype").S() + "/types";
					}
					else
					{
						// The object type falls back from other:objectType to InternalTableName.
						// If both are empty, other:selectEndpointGet replaces /objects/{type}.
						string objectType = StringUtil.Coalesce(table.GetExtraInfo("other:objectType"), table.GetExtraInfo("InternalTableName"));
						string endpoint = "/objects/" + objectType;

						if (StringUtil.IsNullOrEmpty(objectType))
						{
							endpoint = table.GetExtraInfo("other:selectEndpointGet");
						}
						else
						{
							if (AssociationReader.IsAssociationTable(table))
							{
								endpoint = HubSpotApiHelpers.BuildAssociationEndpoint(statement, endpoint, table, expandAssociations, objectId, associations);
							}
						}

						// An endpoint that is still empty here, from a missing selectEndpointGet
						// or an empty association result, stops the query with a message naming
						// the table.
						if (StringUtil.IsNullOrEmpty(endpoint))
						{
							throw ErrorFactory.CreateFormatted("", "The endpoint for the '{0}' table could not be determined. Please check the selected schema, and use the fully qualified name (including the schema) when specifying tables/views or if writing a query.", new string[]
							{
								table.GetTableName()
							});
						}

						// A non-empty id addresses one record, as in /objects/contacts/123, before
						// the query string is added.
						if (!StringUtil.IsNullOrEmpty(id))
						{
							endpoint = endpoint + "/" + id;
						}

						url = baseUrl + HubSpotApiHelpers.BuildQueryString(endpoint, table, pageSize, next, archived, query, columns);
					}
				}
				else
				{
					// POST searches default to /objects/{InternalTableName}/search when
					// other:selectEndpointPost is not set.
					string searchEndpoint = StringUtil.Coalesce(table.GetExtraInfo("other:selectEndpointPost"), "/objects/" + table.GetExtraInfo("InternalTableName") + "/search");
					url = baseUrl + RequestBuilder.FillEndpoints(parameters, new string[]
					{
						searchEndpoint
					}, true, false);
				}
			}

			return url;
		}

		/// <summary>
		/// With an objectId plus either expandAssociations or explicit associations, it targets one
		/// object's associations and marks the statement as aggregate. For example,
		/// /objects/contacts with objectId 5 and associations deals gives
		/// /objects/contacts/5/associations/deals. Otherwise it asks the object list for
		/// associations, or uses other:selectEndpointGet when no association names are known.
		/// </summary>
		private static string BuildAssociationEndpoint(RestStatement statement, string endpoint, EvdeFen.Sql.TableInfo table, bool expandAssociations, string objectId, string associations)
		{
			string result;

			// && binds tighter than ||, so listing happens when objectId is empty, or when
			// expansion is off and no associations were given.
			bool listAll = StringUtil.IsNullOrEmpty(objectId) || !expandAssociations && StringUtil.IsNullOrEmpty(associations);
			if (!listAll)
			{
				statement.SetIsAggregate(true);
				result = endpoint + "/" + objectId + "/associations/" + StringUtil.Coalesce(associations, table.GetExtraInfo("other:associations"));
			}
			else
			{
				associations = StringUtil.Coalesce(associations, table.GetExtraInfo("other:associations"));

				bool noAssociations = StringUtil.IsNullOrEmpty(associations);
				result = (noAssociations ? table.GetExtraInfo("other:selectEndpointGet") : (endpoint + "?associations=" + associations));
			}

			return result;
		}

		/// <summary>
		/// limit and archived are added only when the URL, checked ignoring case, lacks them. The
		/// separator before limit depends on an existing "?", while archived is always joined with
		/// "&amp;". For example, "...?after=abc" with page size 100 and archived false gains
		/// "&amp;limit=100&amp;archived=false".
		/// </summary>
		private static string AppendPagingParameters(string url, int pageSize, bool archived)
		{
			UrlBuilder builder = new UrlBuilder(url);
			string separator = StringUtil.Contains(url, "?", false) ? "&" : "?";

			bool hasLimit = StringUtil.Contains(url, "limit=", true);
			if (!hasLimit)
			{
				builder.Append(separator).Append("limit=").Append((object)pageSize);
			}

			bool hasArchived = StringUtil.Contains(url, "archived=", true);
			if (!hasArchived)
			{
				builder.Append("&archived=").Append(archived ? "true" : "false");
			}

			string result = builder.ToString();
			return result;
		}

		private static string BuildQueryString(string endpoint, EvdeFen.Sql.TableInfo table, int pageSize, string next, bool archived, EvdeFen.Sql.SqlStatement query, ColumnCollection columns)
		{
			global::UrlBuilder builder = new global::UrlBuilder(endpoint);

			builder.AddQueryParameter("limit", "" + pageSize);

			// A next value of "0" marks the first page, so no after parameter is added.
			bool isFirstPage = StringUtil.EqualsIgnoreCase(next, "0");
			if (!isFirstPage)
			{
				builder.AddQueryParameter("after", next);
			}

			builder.AddQueryParameter("archived", archived ? "true" : "false");

			if (table != null)
			{
				// Projection is on unless other:supportsProjection parses false. No properties
				// parameter is sent for a null query, when projection is off, or when the query
				// selects *.
				bool supportsProjection = StringUtil.ParseBool(table.GetExtraInfo("other:supportsProjection"), true);

				bool skipProjection = query == null || !supportsProjection || query.GetColumnNames().Contains("*");
				if (!skipProjection)
				{
					SchemaList<string> properties = new SchemaList<string>();

					EvdeFen.Sql.SqlCollectionEnum<string> columnNames = query.GetColumnNames().GetEnumerator();
					try
					{
						while (columnNames.MoveNext())
						{
							string columnName = columnNames.Current;
							// The duplicate check compares the lower-cased column name with the
							// collected list, while the value added is the column's
							// other:internalname. The names are then joined with commas.
							if (!properties.Contains(columnName.ToLower()))
							{
								properties.Add(columns.Find(columnName).GetExtraInfo("other:internalname"));
							}
						}
					}
					finally
					{
						if (columnNames != null)
						{
							((System.IDisposable)columnNames).Dispose();
						}
					}

					builder.AddQueryParameter("properties", StringUtil.JoinItems(",", properties));
				}
			}


			string result = builder.ToString();
			return result;
		}
	}
}
