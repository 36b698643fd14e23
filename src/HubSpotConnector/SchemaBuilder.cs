/*
 * Builds the table catalog for a HubSpot connection and implements the requests that read, write
 * and upload data through the HubSpot API. SchemaBuilder starts from a fixed map of standard
 * objects. When custom tables are enabled it adds custom objects from the schemas endpoint, whose
 * rows arrive through HandleResponse, and links their associations by object type id. It then
 * writes one settings row per table and per association table. PagedObjectQuery prepares GET or
 * POST select requests, URL filters and paging, and spaces requests about a second apart.
 * BatchWriteRequest posts batch writes and marks each result, and FileUploadHandler sends a
 * multipart upload and records the returned file id.
 */
using System;
namespace HubSpotConnector
{
	/// <summary>
	/// A class that describes the way a HubspotConnection retrieves a meta data about a HubSpot account.
	/// The methods in this class connect to a HubSpot account, and query it about the to retrieve the schemas.
	/// </summary>
	internal class SchemaBuilder : ConnectorBase, ConnectorBase2, IPageConsumer
	{
		/// <summary>
		/// Filled by BuildObjectMap and passed to ApplyNameFormatting as the reserved names that
		/// custom plural labels are made unique against.
		/// </summary>
		private SchemaList<string> standardNames = new SchemaList<string>();
		/// <summary>
		/// Holds only the first direction of each expanded association pair, such as
		/// "contact_to_company"; both directions are checked before adding, so each pair yields one
		/// table.
		/// </summary>
		private SchemaList<string> registeredAssociations = new SchemaList<string>();
		/// <summary>
		/// Maps an association name read from a custom schema row to its from and to object type
		/// ids; the first definition seen for a name is kept.
		/// </summary>
		private FormParameters associationDefinitions = new FormParameters();
		/// <summary>
		/// Maps a lowercase "singular_to_singular" key to the association name from the API;
		/// LinkAssociations fills it, expanded tables use it as their internal name, and it is
		/// serialized into every association row.
		/// </summary>
		private FormParameters associationNameMap = new FormParameters();
		/// <summary>
		/// Pairs of api name and singular name for every table, serialized by
		/// WriteAssociationSettings.
		/// </summary>
		private SchemaList<string[]> singularNames = new SchemaList<string[]>();
		private string schemaName;
		private string catalogName;
		private bool useDisplayNames;
		private bool useSimpleNames;
		/// <summary>
		/// Table key to ObjectTableInfo. Standard objects are keyed by api name and custom objects
		/// by fully qualified name. Execute must set it before custom rows are handled, because
		/// HandleResponse adds to it.
		/// </summary>
		private FormParameters tables;
		private bool expandAssociations;
		/// <summary>
		/// Creates a new list of all schemas which are supported by this driver.
		/// </summary>
		public FormParameters BuildObjectMap()
		{
			// Each key equals the api name (second argument). Every name in an association list is
			// itself a key here, because RegisterTables looks associated tables up in this map.
			// Entries with a null list, such as products, get an empty list and no association
			// table.
			FormParameters v = new FormParameters();
			v.Set("contacts", new ObjectTableInfo("contacts", "contacts", "Contact", "0-1", new string[] { "companies", "tickets", "deals", "quotes", "tasks", "notes", "meetings", "emails", "calls" }, "static"));
			v.Set("companies", new ObjectTableInfo("companies", "companies", "Company", "0-2", new string[] { "contacts", "tickets", "deals", "quotes", "tasks", "notes", "meetings", "emails", "calls" }, "static"));
			v.Set("tickets", new ObjectTableInfo("tickets", "tickets", "Ticket", "0-5", new string[] { "contacts", "companies", "deals" }, "static"));
			v.Set("deals", new ObjectTableInfo("deals", "deals", "Deal", "0-3", new string[] { "contacts", "companies", "tickets", "quotes", "line_items", "tasks", "notes", "meetings", "emails", "calls" }, "static"));
			v.Set("quotes", new ObjectTableInfo("quotes", "quotes", "Quote", "0-14", new string[] { "contacts", "companies", "deals", "line_items" }, "static"));
			v.Set("products", new ObjectTableInfo("products", "products", "Product", "0-7", null, "static"));
			v.Set("line_items", new ObjectTableInfo("lineitems", "line_items", "Line_item", "0-8", new string[] { "deals", "quotes" }, "static"));
			v.Set("feedback_submissions", new ObjectTableInfo("feedbacksubmissions", "feedback_submissions", "FeedbackSubmission", "0-19", new string[] { "contacts", "tickets" }, "static"));
			// The extra seventh argument is the module name; RegisterTables and
			// GetAssociationLabel prefer it over the plural label.
			v.Set("tasks", new ObjectTableInfo("tasks", "tasks", "Tasks", "0-27", null, "static", "EngagementsTasks"));
			v.Set("emails", new ObjectTableInfo("emails", "emails", "Email", "0-49", null, "static", "EngagementsEmails"));
			v.Set("meetings", new ObjectTableInfo("meetings", "meetings", "Meeting", "0-47", null, "static", "EngagementsMeetings"));
			v.Set("calls", new ObjectTableInfo("calls", "calls", "Call", "0-48", null, "static", "EngagementsCalls"));
			v.Set("notes", new ObjectTableInfo("notes", "notes", "Note", "0-46", null, "static", "EngagementsNotes"));
			// A side effect of building the map: standard names are appended to standardNames on
			// each call.
			standardNames.AddAll(StringUtil.ToSchemaList(HubSpotApiHelpers.StandardObjectNames));
			return v;
		}
		/// <summary>
		/// This function creates the schemas which are specific to the connected HubSpot instance.
		/// This ensures that the users will be able to access all of the custom tables they've created in the Hubspot site through HubSpot.
		/// </summary>
		public void Execute(IConnectionSettings d)
		{
			bool includeCustomTables;
			// Nothing is read or written unless the settings ask for a connection schema.
			if (ColumnMapper.IsConnectionSchema(d) == false)
				return;
			LoadSettings(d);
			schemaName = base.DataConnection.GetSchemaName();
			catalogName = base.DataConnection.GetCatalogName();
			// UseDisplayNames, UseSimpleNames and ExpandAssociations default to false, and
			// IncludeCustomTables defaults to true.
			useDisplayNames = base.DataConnection.GetBoolProperty("UseDisplayNames", false);
			useSimpleNames = base.DataConnection.GetBoolProperty("UseSimpleNames", false);
			includeCustomTables = base.DataConnection.GetBoolProperty("IncludeCustomTables", true);
			expandAssociations = base.DataConnection.GetBoolProperty("ExpandAssociations", false);
			tables = BuildObjectMap();
			if (includeCustomTables)
			{
				// LinkAssociations needs both the custom tables and the association definitions
				// that this request collects, so it must run after it.
				RequestCustomObjects(d);
				LinkAssociations();
			}

			// Runs after custom tables are added so that their singular names are included, and
			// before RegisterTables because the association rows serialize these pairs.
			BuildSingularNames();
			//Init the tables
			RegisterTables(tables, d);
		}
		private void BuildSingularNames()
		{
			string key;
			ObjectTableInfo table;
			string[] keys = StringUtil.GetKeys(this.tables, true);
			for (int n = 0; n < keys.Length; n++)
			{
				key = keys[n];
				table = (ObjectTableInfo)this.tables.Get(key);
				// For example, line_items gives ["line items", "Line_item"] and contacts gives
				// ["contacts", "Contact"].
				singularNames.Add(new string[] { (StringUtil.EqualsIgnoreCase("line_items", table.ApiName) ? "line items" : table.ApiName), table.SingularName });
			}
		}
		/// <summary>
		/// Reads the given table definitions and registers a table for each of them, along with its association tables.
		/// </summary>
		private void RegisterTables(FormParameters definitions, IConnectionSettings d)
		{
			string[] keys = StringUtil.GetKeys(definitions, true);
			string key, associatedKey, tableName, internalName;
			string[] pairNames;
			ObjectTableInfo table;
			ObjectTableInfo associated;
			int i = 0;
			while (i < keys.Length)
			{
				key = keys[i];
				table = (ObjectTableInfo)definitions.Get(key);
				// Formatting runs once per table, guarded by the formatted flag; associated tables
				// are formatted again below because they may come later in the key order.
				table.ApplyNameFormatting(standardNames, useSimpleNames);

				// The table is named by its module name when set, otherwise by its formatted
				// plural label. Endpoints come from the api name, so deals gets "/objects/deals",
				// "/objects/deals/{Id}" and "/objects/deals/batch/".
				RegisterTable(d, StringUtil.Coalesce(table.ModuleName, table.PluralLabel), schemaName, catalogName, "/objects/" + table.ApiName, "/json/properties/", "/objects/" + table.ApiName + "/{Id}", "/objects/" + table.ApiName + "/{Id}", "/objects/" + table.ApiName + "/batch/", "/json/results, /json/results/properties", true, true, "=, !=, >, <, >=, <=", "Retrieve the available " + table.PluralLabel + " in HubSpot.", true, table.ObjectKind, "", table.SingularName, table.ApiName, "", true);
				//Associations
				if ((table.AssociatedNames.Size() > 0))
				{
					// Expanded mode registers one table per object pair; otherwise each object
					// gets a single association table that covers all its associated objects.
					if (expandAssociations)
					{
						ColumnEnumerator<string> generator = table.AssociatedNames.Elements();
						try
						{
							while (generator.MoveNext())
							{
								associatedKey = generator.Current;
								// Association names are api names, which are also the keys of
								// tables, for standard keys and for custom tables (keyed by fully
								// qualified name).
								associated = (ObjectTableInfo)tables.Get(associatedKey);
								associated.ApplyNameFormatting(standardNames, useSimpleNames);
								// For a Contact table associated to Company this gives
								// "contact_to_company" and "company_to_contact".
								pairNames = new string[] { table.SingularName.ToLower() + "_to_" + associated.SingularName.ToLower(), associated.SingularName.ToLower() + "_to_" + table.SingularName.ToLower()};
								if (registeredAssociations.Contains(pairNames[0]) == false && registeredAssociations.Contains(pairNames[1]) == false)
								{
									registeredAssociations.Add(pairNames[0]);
									// Both plural labels lose "__c" and are joined as
									// <from>To<to>Associations.
									tableName = StringUtil.Replace(table.PluralLabel, "__c", "") + "To" + StringUtil.Replace(associated.PluralLabel, "__c", "") + "Associations";
									// Uses the API association name when LinkAssociations recorded
									// one for this pair, otherwise the pair name itself.
									internalName = associationNameMap.ContainsKey(pairNames[0]) ? (string)associationNameMap.Get(pairNames[0]) : pairNames[0];
									// The association columns are set on the same settings before
									// RegisterTable writes the row, so that row carries them.
									WriteAssociationSettings(d, associatedKey);
									// The associated table value is "fromLabel|toLabel";
									// AddSelectPaths splits it on "|" and takes the second part as
									// the association type.
									RegisterTable(d, tableName, schemaName, catalogName, "/associations/" + table.ApiName + "/" + associated.ApiName + "/batch/create", "/json/", "", "/associations/" + table.ApiName + "/" + associated.ApiName + "/batch/archive", "", "/json, /json/results, /json/results/associations", false, false, "", "Retrieve the IDs of all the " + associated.PluralLabel + " objects associated to specific " + table.PluralLabel + " objects in HubSpot.", false, "associations", table.ApiName, table.SingularName, internalName, table.GetAssociationLabel() + "|" + associated.GetAssociationLabel(), false);
								}
							}
						}
						finally
						{
							if (!((generator == null)))
							{
								((IDisposable)generator).Dispose();
							}
						}
					}
					else
					{
						// Custom tables use the plural label without "__c", and standard ones use
						// the singular name without underscores, so Line_item becomes
						// "LineitemAssociations".
						tableName = (table.IsCustom ? StringUtil.Replace(table.PluralLabel, "__c", "") : StringUtil.Replace(table.SingularName, "_", "")) + "Associations";
						// The associated objects are passed as one comma-joined list, such as
						// "companies,tickets,deals" for tickets.
						WriteAssociationSettings(d, table.JoinAssociationNames());
						// The endpoints keep the {fromObjectType} and {toObjectType} placeholders.
						// The associated table value is a single label with no "|", so
						// AddSelectPaths falls back to the type filter value.
						RegisterTable(d, tableName, schemaName, catalogName, "/associations/{fromObjectType}/{toObjectType}/batch/create", "/json/", "", "/associations/{fromObjectType}/{toObjectType}/batch/archive", "", "/json, /json/results, /json/results/associations", false, false, "", "Retrieve the IDs of all the objects associated to specific " + table.PluralLabel + " objects in HubSpot.", false, "associations", table.ApiName, table.SingularName, tableName, table.PluralLabel, false);
					}
				}
				i++;
			}
		}
		private void WriteAssociationSettings(IConnectionSettings d, string associations)
		{
			// All three values are overwritten on each call, so each association row gets the
			// current maps and its own association list.
			d.SetColumnValue("other:customAssociationNameMaps", ConnectorBase.JoinPairs(associationNameMap));
			d.SetColumnValue("other:objectTypeSingularMap", ConnectorBase.JoinNamePairs(singularNames));
			d.SetColumnValue("other:associations", associations);
		}
		/// <summary>
		/// Sets every column of one table definition and emits it as a row. Booleans are stored as
		/// strings through string.Concat, giving "True" or "False".
		/// </summary>
		private void RegisterTable(IConnectionSettings tblDef, string TableName, string BaseSchemaName, string BaseCatalogName, string InsertEndpoint, string InsertXPath, string UpdateEndpoint, string DeleteEndpoint, string BatchEndpoint, string SelectXPaths, bool SupportsFilters, bool SupportsSorting, string SupportedOperators, string Description, bool IsObjectsApiTable, string HubSpotTableType, string ObjectType, string ObjectTypeSingular, string InternalTableName, string AssociatedTable, bool SupportsProjection)
		{
			tblDef.SetColumnValue("TableName", TableName);
			tblDef.SetColumnValue("BaseSchemaName", BaseSchemaName);
			tblDef.SetColumnValue("BaseCatalogName", BaseCatalogName);
			tblDef.SetColumnValue("other:insertEndpoint", InsertEndpoint);
			tblDef.SetColumnValue("other:insertXPath", InsertXPath);
			tblDef.SetColumnValue("other:updateEndpoint", UpdateEndpoint);
			tblDef.SetColumnValue("other:deleteEndpoint", DeleteEndpoint);
			tblDef.SetColumnValue("other:commonBatchEndpoint", BatchEndpoint);
			tblDef.SetColumnValue("other:selectXPaths", SelectXPaths);
			tblDef.SetColumnValue("other:supportsFilters", string.Concat(SupportsFilters));
			tblDef.SetColumnValue("other:supportsSorting", string.Concat(SupportsSorting));
			tblDef.SetColumnValue("other:isObjectsApiTable", string.Concat(IsObjectsApiTable));
			tblDef.SetColumnValue("Description", Description);
			tblDef.SetColumnValue("other:objectTypeSingular", ObjectTypeSingular);
			tblDef.SetColumnValue("other:objectType", ObjectType);
			tblDef.SetColumnValue("other:hubspottabletype", HubSpotTableType);
			tblDef.SetColumnValue("InternalTableName", InternalTableName);
			tblDef.SetColumnValue("TableType", "TABLE");
			tblDef.SetColumnValue("other:associatedTable", AssociatedTable);
			tblDef.SetColumnValue("other:supportedoperators", SupportedOperators);
			tblDef.SetColumnValue("other:supportsProjection", string.Concat(SupportsProjection));

			// Emits the row built from all columns set so far, including any set by
			// WriteAssociationSettings.
			tblDef.WriteRow();
		}
		private void RequestCustomObjects(IConnectionSettings d)
		{
			// Get list of schemas
			this.Parameters.SetValue("repeatElementXpath", "/json/results");
			this.Parameters.SetValue("url", "https://api.hubapi.com/crm-object-schemas/v3/schemas");
			this.Parameters.SetValue("requesttype", "GET");

			// This builder is passed as the page consumer, so each schema row from the
			// "/json/results" elements is handed to HandleResponse.
			d.ExecuteRequest(new RequestExecutor(), this.Parameters, this);
		}
		public void HandleResponse(IResponse row)
		{
			// The table label comes from the plural display label when UseDisplayNames is on,
			// otherwise from the schema name, and is lowercased either way.
			string tableName = (useDisplayNames == true ? row.GetValue("labels.plural") : row.GetValue("name")).ToLower();
			string fqn = row.GetValue("fullyQualifiedName");
			// The fully qualified name serves as key, api name and singular name. Kind "custom"
			// sets IsCustom, and the associations are added later by LinkAssociations.
			tables.Set(fqn, new ObjectTableInfo(tableName, fqn, fqn, row.GetValue("objectTypeId"), null, "custom"));
			//Gather association information
			ReadAssociations(row);
		}
		private void ReadAssociations(IResponse row)
		{
			int i = 0;
			// Walks indexed entries "associations.0.name", "associations.1.name" and so on until a
			// name is missing or empty.
			while (!StringUtil.IsNullOrEmpty(row.GetValue("associations." + i + ".name")))
			{
				string name = row.GetValue("associations." + i + ".name");
				// A name already recorded is skipped, so the first from and to ids stay in place.
				if (!associationDefinitions.ContainsKey(name))
				{
					associationDefinitions.Set(name, new string[] { row.GetValue("associations." + i + ".fromobjecttypeid"), row.GetValue("associations." + i + ".toobjecttypeid")});
				}

				i = i + 1;
			}
		}
		/// <summary>
		/// Links the associations read from the API to the tables they connect, matching the tables by their object type id.
		/// </summary>
		private void LinkAssociations()
		{
			string[] keys = StringUtil.GetKeys(associationDefinitions, true);
			for (int v = 0, loopTo = keys.Length; v < loopTo; v++)
			{
				var key = keys[v];
				string[] typeIds = (string[])associationDefinitions.Get(key);
				// Associations whose from or to type id matches no known table are skipped.
				ObjectTableInfo[] pair = FindTables(typeIds[0], typeIds[1]);
				if (pair == null)
				{
					continue;
				}
				ObjectTableInfo from = pair[0], to = pair[1];
				// A self-association, where both ends have the same label, adds the table's own
				// api name once and maps only "x_to_x".
				if (StringUtil.EqualsIgnoreCase(from.PluralLabel, to.PluralLabel))
				{
					from.AddAssociationName(from.ApiName);
					associationNameMap.Set((from.SingularName.ToLower() + "_to_" + from.SingularName.ToLower()), key);
				}
				else
				{
					// Otherwise each end records the other's api name, and both direction keys map
					// to the same association name.
					to.AddAssociationName(from.ApiName);
					from.AddAssociationName(to.ApiName);
					associationNameMap.Set((from.SingularName.ToLower() + "_to_" + to.SingularName.ToLower()), key);
					associationNameMap.Set((to.SingularName.ToLower() + "_to_" + from.SingularName.ToLower()), key);
				}
			}
		}

		/// <summary>
		/// Finds the tables with the given object type ids.
		/// </summary>
		private ObjectTableInfo[] FindTables(string fromTypeId, string toTypeId)
		{
			// A linear scan over all tables that returns as soon as both ends are found. When both
			// ids are equal, one table fills both slots and [t, t] is returned. The result is null
			// when either id has no table.
			IKeyEnumerator e = tables.GetKeyEnumerator();
			ObjectTableInfo from = null, to = null;
			while (e.HasMoreElements())
			{
				var table = (ObjectTableInfo)tables.Get(e.NextElement());
				if (StringUtil.EqualsIgnoreCase(table.ObjectTypeId, fromTypeId) == true)
				{
					from = table;
				}

				if (StringUtil.EqualsIgnoreCase(table.ObjectTypeId, toTypeId) == true)
				{
					to = table;
				}

				if (from != null && to != null)
				{
					return new ObjectTableInfo[] { from, to};
				}

			}

			return null;
		}
		public string GetDefaultName()
		{
			// Always returns null.
			string functionReturnValue = null;
			return functionReturnValue;
		}
	}
	//Describes a HubSpot object: (label, api name, singular name, object type id, associations, kind)
	internal sealed class ObjectTableInfo
	{
		/// <summary>
		/// ModuleName is set only by the seven-argument constructor and is null otherwise.
		/// </summary>
		public string PluralLabel, ApiName, SingularName, ObjectKind, ObjectTypeId, ModuleName;
		/// <summary>
		/// Starts empty and is replaced when the constructor gets a non-null association array.
		/// </summary>
		public SchemaList<string> AssociatedNames = new SchemaList<string>();
		/// <summary>
		/// Makes ApplyNameFormatting run only once per instance, since it rewrites PluralLabel in
		/// place.
		/// </summary>
		private bool formatted = false;
		public bool IsCustom;
		internal ObjectTableInfo(string pluralLabel, string apiName, string singularName, string objectTypeId, string[] associations, string kind, string moduleName) : this(pluralLabel, apiName, singularName, objectTypeId, associations, kind)
		{
			ModuleName = moduleName;
		}

		internal ObjectTableInfo(string pluralLabel, string apiName, string singularName, string objectTypeId, string[] associations, string kind)
		{
			PluralLabel = pluralLabel;
			ApiName = apiName;
			this.SingularName = singularName;
			ObjectTypeId = objectTypeId;
			ObjectKind = kind;
			// Any kind equal to "custom", in any case, marks the table as custom.
			IsCustom = StringUtil.EqualsIgnoreCase(ObjectKind, "custom");
			if (associations != null)
			{
				AssociatedNames = StringUtil.ToSchemaList(associations);
			}
		}
		public void AddAssociationName(string name)
		{
			AssociatedNames.Add(name);
		}
		public string JoinAssociationNames()
		{
			string joined = StringUtil.Join(",", StringUtil.ToArray(AssociatedNames));
			return joined;
		}
		/// <summary>
		/// Custom labels, normalized first when simplify is set, go through UniqueName against the
		/// reserved standard names. Then every label goes through DisplayLabel. Repeated calls
		/// leave the label unchanged.
		/// </summary>
		public void ApplyNameFormatting(SchemaList<string> reservedNames, bool simplify)
		{
			if (!formatted)
			{
				if (IsCustom)
				{
					PluralLabel = StringUtil.UniqueName(reservedNames, simplify ? StringUtil.NormalizeName(PluralLabel) : PluralLabel, true);
				}

				PluralLabel = ConnectorBase.DisplayLabel(PluralLabel, true, IsCustom);
				formatted = true;
			}
		}
		public string GetAssociationLabel()
		{
			// Module name when set, otherwise the plural label; used on both sides of the "|" in
			// expanded association rows.
			string label = StringUtil.Coalesce(this.ModuleName, this.PluralLabel);
			return label;
		}
	}
	internal class StateCleanupFilter : OAuthRefreshTokenRequest
	{
		public override void ClearStateProperty(IConnectionSettings settings, HttpClientRequest request)
		{
			// Drops the "state" field from the refresh request's form before it is sent.
			request.GetForm().Remove("state");
		}
	}
	/// <summary>
	/// Reads the pages of a HubSpot object query.
	/// </summary>
	internal class PagedObjectQuery : PagedTableReader
	{

		/// <summary>
		/// Set by PrepareRequest and read by ReadPage to choose between cursor paging and offset
		/// paging.
		/// </summary>
		private bool usesPost = false;
		protected internal override void ApplyQueryOptions()
		{
			// Page sizes above 100 are capped at 100 for both the requested and the actual page
			// size.
			if ((this.RequestedPageSize > 100))
				this.RequestedPageSize = this.PageSize = 100;

			if ((((CommandContext)this).Builder != null))
			{
				// Archived defaults to false. The objects-API flag comes from the "True"/"False"
				// string that RegisterTable wrote for this table.
				bool archived = DataConnection.GetBoolProperty("Archived", false), objectsApiTable = StringUtil.ParseBool(base.Table.GetExtraInfo("other:isObjectsApiTable"), false);
				// For association tables the statement is put in multi-table mode.
				isAssociationTable = AssociationReader.IsAssociationTable(base.Table);
				if (isAssociationTable == true)
				{
					((RestStatement)(object)((CommandContext)this).Builder).SetMultiTable(true);
				}

				((RestStatement)(object)((CommandContext)this).Builder).SetSkipFilters(archived);
				((RestStatement)(object)((CommandContext)this).Builder).SetCanPushdown(objectsApiTable == true && archived == false && Query.GetStatement().GetCriteria() != null);
				((RestStatement)(object)((CommandContext)this).Builder).SetInsertMode(DataConnection.GetBoolProperty("ExpandAssociations", false));
				// The flag makes FinishRecord shorten the type value of each row.
				if (StringUtil.EqualsIgnoreCase(TableName, "AssociationsTypes"))
				{
					isAssociationTypes = true;
				}

			}

			// The base options are applied only after the builder has been configured above.
			base.ApplyQueryOptions();
		}
		private bool isAssociationTable, isAssociationTypes;
		public override void PrepareRequest()
		{
			RestStatement statement = (RestStatement)(object)((CommandContext)this).Builder;
			// The URL comes from the statement, so the builder must have been set up by
			// ApplyQueryOptions.
			RequestUrl = statement.GetRequestUrl();
			((CommandContext)this).RowsPath = null;
			//Restriction definition
			AddSelectPaths(statement);
			//Check if the definition requires POST
			usesPost = statement.GetCanPushdown();
			// Pushdown, which needs an objects-API table, no Archived and some criteria, switches
			// to POST with a body built by the statement. Otherwise filters go into the URL when
			// the table allows it.
			if (usesPost == true)
			{
				((CommandContext)this).HttpMethod = "post";
				string body = statement.BuildSelectBody(Query, false);
				RequestOptions.SetBody(body);
			}
			else
			{
				if (StringUtil.ParseBool(base.Table.GetExtraInfo("other:supportsUrlParameters"), false))
				{
					AddUrlFilters();
				}
				else
				{ //Define it as truely a GET request
					((CommandContext)this).HttpMethod = "get";
				}
			}

			//Request for next page if there's more data
			RequestOptions.AddSource("NextOffset", "/json/paging/next/after");
			// Waits before sending; the time recorded next is what ReadPage's POST pacing measures
			// from.
			WaitForRequestSlot();
			lastRequestTime = ClockSource.NowMilliseconds();
		}
		private long lastRequestTime = 0L;
		/// <summary>
		/// Chooses the row paths for the response and, for aggregate statements, the association
		/// select parameters.
		/// </summary>
		private void AddSelectPaths(RestStatement statement)
		{
			string[] parts;
			if ((statement.GetIsAggregate() == true))
			{
				Parameters.SetValue("generalAssociationsSelect", "true");
				Parameters.SetValue("generalAssociationsSelectID", statement.GetIdFilterValue());
				parts = StringUtil.Split(base.Table.GetExtraInfo("other:associatedTable"), "|");
				// With an associated table of "Contacts|Companies" the type is "Companies"; a
				// value without exactly one "|" uses the statement's type filter.
				Parameters.SetValue("generalAssociationsSelectType", (parts.Length == 2 ? parts[1] : statement.GetTypeFilterValue()));
				RequestOptions.AddRowPath("/json");
			}
			else
			{
				string[] paths = statement.GetSelectPaths();
				for (int b = 0, loopTo = paths.Length; b < loopTo; b++)
				{
					RequestOptions.AddRowPath(paths[b]);
				}

				// When results must be filtered after retrieval, the top-level object and its
				// properties are read as well.
				if (statement.GetRequiresPostFilter() == true)
				{
					RequestOptions.AddRowPath("/json");
					RequestOptions.AddRowPath("/json/properties");
				}

			}

		}
		public static string ConvertPropertyValue(string value, int dataType)
		{
			// Values of data type 6 are parsed and reformatted as dates; every other value is
			// returned unchanged.
			if (dataType == 6)
			{
				return DateTimeParser.Parse(value).ToString("", true);
			}

			return value;
		}
		public override void AddColumnParameter(EvdeFen.Sql.ColumnInfo column)
		{
			// The source name is the column's internal name, else its insert XPath with slashes
			// trimmed and the inner ones turned into dots, so "/properties/email/" becomes
			// "properties.email", else empty.
			RequestOptions.AddSource(column.GetColumnName(), StringUtil.Coalesce(column.GetExtraInfo("other:internalname"), StringUtil.Coalesce(column.GetExtraInfo("other:insertXPath"), "").Trim('/').Replace('/', '.')));
		}
		/// <summary>
		/// Appends each builder parameter to RequestUrl as a URL-encoded query pair, starting with
		/// "?" and then using "&amp;".
		/// </summary>
		private void AddUrlFilters()
		{
			//Filtering (usually specific properties) 

			LookupTable<string, PropertyValue> filters = ((CommandContext)this).Builder.GetParameters();
			IKeyEnumerator keys = filters.GetKeyEnumerator();
			while (keys.HasMoreElements())
			{
				var filter = filters.Get((string)(keys.NextElement()));
				string internalPropName = filter.j().GetExtraInfo("other:internalname");
				// The value is first converted by the data type of the column that matches the
				// filter.
				string filterVal = PagedObjectQuery.ConvertPropertyValue(filter.S(), ((CommandContext)this).Columns.Find(filter.v()).GetDataType());
				// ObjectProperty values must be "name=value" with exactly one "=". For example,
				// "city=Boston" adds "ObjectProperty.city=Boston" (encoded); any other split count
				// throws.
				if (StringUtil.EqualsIgnoreCase(internalPropName, "ObjectProperty"))
				{
					string[] vals = StringUtil.Split(filterVal, "=");
					if (vals.Length != 2)
					{
						throw ErrorFactory.Create("500", "Please specify the value of ObjectProperty column in the correct format : 'propertyName=propertyValue'");
					}

					RequestUrl += (RequestUrl.Contains("?") ? "&" : "?") + StringUtil.UrlEncode((internalPropName + "." + vals[0])) + "=" + StringUtil.UrlEncode(vals[1]);
				}
				else
				{
					RequestUrl += (RequestUrl.Contains("?") ? "&" : "?") + StringUtil.UrlEncode(internalPropName) + "=" + StringUtil.UrlEncode(filterVal);
				}

			}

		}
		public override void ProcessRecord(IResponse row)
		{
			// The field map is built only while BuiltFieldMap is null, and aliases are then
			// applied to every row.
			if (BuiltFieldMap == null)
				ColumnMapper.MapFields((FormParameters)(object)row.GetNames(), ((CommandContext)this).Columns, Query.GetStatement(), FieldMap, "other:mirrortooutput");
			ColumnMapper.AliasMappedFields((FormParameters)(object)row.GetNames(), (ValueList)(object)row.GetValues(), FieldMap);
			base.ProcessRecord(row);
		}

		/// <summary>
		/// Continues paging only after a full page of a non-association table, since a short page
		/// means there is no more data.
		/// </summary>
		public override void ReadPage(IResponse row)
		{
			//If the last page was not full, finish here
			if (PageRowCount != RequestedPageSize || isAssociationTable == true)
				return;
			// GET paging takes the cursor from the "NextOffset" source that PrepareRequest
			// registered.
			if (!usesPost)
			{
				PageToken = row.GetValue("NextOffset");
				NextPage.SetNext(PageToken);
			}
			else
			{ //Delay in order not to exceed the allowed req/sec rate
				long now = ClockSource.NowMilliseconds();
				if (now - lastRequestTime > 1000)
				{
					// POST paging advances by page size, so token "100" with page size 100 gives
					// "200", but only when more than a second has passed since the last request.
					NextPage.SetNext(string.Concat(int.Parse(PageToken) + PageSize));
					lastRequestTime = ClockSource.NowMilliseconds();
				}
				else
				{
					// With 300 ms elapsed this waits 1000 - 300 + 50 = 750 ms, then calls ReadPage
					// again, which now passes the one-second check.
					var wait = 1000 - (now - lastRequestTime) + 50;
					//Wait and retry            
					try
					{
						System.Threading.Thread.Sleep((int)wait);
						ReadPage(row);
					}
					catch (Exception)
					{
					}
				}
			}

		}
		/// <summary>
		/// Waits so that requests are sent at least a second apart.
		/// </summary>
		private void WaitForRequestSlot()
		{
			// The last send time is read from a connection property. When it is empty, no wait
			// happens.
			string lastSent = DataConnection.GetConnectionProperty("_timeSentLastRequest");
			if (!StringUtil.IsNullOrEmpty(lastSent))
			{
				// An unparsable value defaults to now - 1000, which still meets the "<= 1000" test
				// and so causes a 50 ms sleep.
				long now = ClockSource.NowMilliseconds(), sent = StringUtil.ParseLong(lastSent, now - 1000L);
				if (now - sent <= 1000)
				{
					//Wait and retry            
					try
					{
						System.Threading.Thread.Sleep((int)(1000 - (now - sent) + 50));
					}
					catch (Exception)
					{
					}
				}
			}
		}
		public override void FinishRecord(IResponse row)
		{
			// For AssociationsTypes the type keeps only the part after "_to_", so
			// "contact_to_company" becomes "company".
			if (isAssociationTypes)
				((CommandContext)this).Context.SetColumnValue("type", StringUtil.Split(row.GetValue("type"), "_to_")[1]);
			((CommandContext)this).Context.WriteRow();
		}
	}
	internal class ConnectionTestRequest : ConnectionTestBase
	{
		public override void SetTestRequest()
		{
			HttpMethod = "GET";
			// A minimal authenticated call asking for one contact with only its id.
			RequestUrl = "https://api.hubapi.com/crm/v3/objects/contacts?limit=1&properties=id";
		}
	}
	internal class BatchWriteRequest : UpdateCommandBase
	{
		/// <summary>
		/// Builds a single request: the statement is processed first so the URL and body reflect
		/// it.
		/// </summary>
		public override void PrepareBatch()
		{
			SetUpBuilder();
			Builder.ProcessStatement();
			((CommandContext)this).RequestUrl = Builder.GetRequestUrl();
			RequestOptions.SetBody(((RestStatement)(object)Builder).BuildRequestBody());
		}
		public override void SendBatch(IResultSet2 batch)
		{
			PayloadBuilder payload = new PayloadBuilder();
			((RestStatement)(object)Builder).SetBatch(true);
			Builder.ProcessStatement();
			((CommandContext)this).RequestUrl = Builder.GetRequestUrl();
			HttpMethod = "POST";
			((CommandContext)this).RowsPath = "/json/results";
			RequestOptions.SetUrl(((CommandContext)this).RequestUrl);
			RequestOptions.SetMethod(HttpMethod);
			RequestOptions.AddRowPath("/json");
			RequestOptions.AddRowPath(((CommandContext)this).RowsPath);
			ResultSetReader reader = new ResultSetReader(batch, Query, (EvdeFen.Sql.IDataConnection)DataConnection);
			t(batch, reader, payload, this);
			Executor = null;
		}
		public override void CollectRecord(IResponse row)
		{
			// Every row collected here is marked successful.
			row.SetValue("Success", "true");
			Rows.Add(row);
		}
		public override void RecordResult(IResponse d)
		{
			d.SetValue("ErrorMessage", d.GetValue("message"));
			// Success is "true" only when the status equals "complete" in any case. The error text
			// comes from "message", and each result counts as one affected row.
			d.SetValue("Success", StringUtil.EqualsIgnoreCase(d.GetValue("status"), "complete") == true ? "true" : "false");
			d.SetValue("AffectedRows", "1");
			i.Add(d);
		}
	}
	internal class FileUploadHandler : ConnectorBase, ConnectorBase2
	{
		/// <summary>
		/// Uploads one file from a local location, base64 text or a stream, and writes one result
		/// row.
		/// </summary>
		public void Execute(IConnectionSettings UnitOptions)
		{
			LoadSettings(UnitOptions);
			string location = UnitOptions.GetProperty("fileLocation");
			string content = UnitOptions.GetProperty("encodedFileData");
			FileContentStream binaryStreamContent = (FileContentStream)UnitOptions.GetObject("stream:content");
			string name = UnitOptions.GetProperty("fileName");
			if (!StringUtil.IsNullOrEmpty(location))
			{
				// Reading from a local location requires the LocalFiles permission.
				DataConnection.CheckPermissions(PermissionNames.LocalFiles, "UploadFile");
			}
			// The access level is always required, and so is at least one content source.
			if (StringUtil.IsNullOrEmpty(UnitOptions.GetProperty("access")) || (StringUtil.IsNullOrEmpty(location) && StringUtil.IsNullOrEmpty(content) && binaryStreamContent == null))
			{
				throw new ConnectorException("500", "FileLocation or EncodedFileData/Content and FileName, along with the Access level attribute are required when uploading a file.");
			}

			byte[] realContent;

			// Without a location, the name must be given; base64 text is used before the stream.
			if (StringUtil.IsNullOrEmpty(location))
			{
				if (StringUtil.IsNullOrEmpty(name))
				{
					throw new ConnectorException("500", "FileName is required when setting EncodedFileData or Content.");
				}

				if (!StringUtil.IsNullOrEmpty(content))
				{
					realContent = StringUtil.FromBase64(content); //This was b64 encoded
				}
				else
				{
					realContent = StringUtil.ReadAllBytes(binaryStreamContent); //From a stream, no need to deceode
				}
			}
			else
			{
				// With a location, a missing name is taken from the path's file name.
				if (StringUtil.IsNullOrEmpty(name))
				{ //Set the name from the path if no name was set by the user
					name = new FilePath(location).GetFileName();
				}

				realContent = ResourceLoader.C(UnitOptions, location, 2);
			}

			//The file request is a multipart form upload
			RequestUrl = "https://api.hubapi.com" + (StringUtil.EqualsIgnoreCase(GetSchemaSetting(), "HubSpotv3") ? "/files/v3/files" : "/filemanager/api/v3/files/upload");

			UnitOptions.SetObject("opsettings", RequestOptions);
			Executor = new RequestExecutor(UnitOptions);
			Executor.b(null, RequestUrl);
			AddFormFields(Executor.dhi, realContent, name, UnitOptions);
			try
			{
				// A ConnectorException during upload becomes a row with Success false and the
				// reason; the row is written on success or failure.
				ReadUploadResult(Executor.Tl("upload"));
			}

			catch (ConnectorException e)
			{
				UnitOptions.SetColumnValue("Success", string.Concat(false));
				UnitOptions.SetColumnValue("Reason", StringUtil.GetMessage(e));
			}
			UnitOptions.WriteRow();
		}
		/// <summary>
		/// Set the fields of our form
		/// </summary>
		private void AddFormFields(HttpRequestSender A, byte[] fileContent, string fileName, IConnectionSettings settings)
		{
			// Folder id takes precedence over folder path, and no folder field is added when
			// neither is set; the charset hint is optional.
			string fid = settings.GetProperty("uploadfolderid"), fpath = settings.GetProperty("uploadfolderpath");
			string charsethunch = settings.GetProperty("charsethunch");
			//Either a folder ID or a folder path must be specified
			if (!StringUtil.IsNullOrEmpty(fid))
			{
				A.i("folderId", fid);
			}
			else if (!StringUtil.IsNullOrEmpty(fpath))
			{
				A.i("folderPath", fpath);
			}

			if (!StringUtil.IsNullOrEmpty(charsethunch))
			{
				A.i("charsetHunch", charsethunch);
			}

			//Options
			A.i("options", BuildOptionsJson(settings));
			// The options and folder fields come before the file part carrying the name and bytes.
			A.K("file", fileName, fileContent);
		}
		/// <summary>
		/// Create the JSON string representing the "options"
		/// </summary>
		private string BuildOptionsJson(IConnectionSettings settings)
		{
			// Access and overwrite are always written, with overwrite lowercased when present. TTL
			// and the duplicate validation strategy and scope are added only when set.
			var json = new PayloadBuilder();
			json.t(true);
			//Required access rights
			json.t("/json/access", settings.GetProperty("access"));
			//Overwrite flag
			json.t("/json/overwrite", settings.GetProperty("overwrite")?.ToLower());
			//Optional TTL
			if (!StringUtil.IsNullOrEmpty(settings.GetProperty("timetolive")))
			{
				json.t("/json/ttl", settings.GetProperty("timetolive"));
			}

			//Duplicate validation strategy is optional
			if (!StringUtil.IsNullOrEmpty(settings.GetProperty("duplicatevalidationstrategy")))
			{
				json.t("/json/duplicateValidationStrategy", settings.GetProperty("duplicatevalidationstrategy"));
			}

			//Duplicate validation scope is optional
			if (!StringUtil.IsNullOrEmpty(settings.GetProperty("duplicatevalidationscope")))
			{
				json.t("/json/duplicateValidationScope", settings.GetProperty("duplicatevalidationscope"));
			}

			string result = json.ToString();
			return result;
		}
		private void ReadUploadResult(string response)
		{
			//Setting the file's ID to be readable if successful
			string idPath = (StringUtil.EqualsIgnoreCase("HubSpotV3", GetSchemaSetting()) ? "/json/id" : "/json/objects/[1]/id");
			k reader = new k();
			reader.q(response);
			reader.m();
			reader.a(idPath);
			string fileid = StringUtil.TrimQuotes(reader.N(), true);
			Context.SetColumnValue("FileId", fileid);
			// Success is true only when a non-empty file id was found.
			Context.SetColumnValue("Success", string.Concat(!StringUtil.IsNullOrEmpty(fileid)));
		}
		/// <summary>
		/// Gets the configured schema (HubSpotV3 when none is set, as for the data access), used to choose the files API version.
		/// </summary>
		private string GetSchemaSetting()
		{
			// A missing Schema property counts as HubSpotV3, so uploads use the v3 endpoint by
			// default.
			var Schema = StringUtil.Coalesce(DataConnection.GetConnectionProperty("Schema"), "HubSpotV3");
			return Schema;
		}
		public string GetDefaultName()
		{
			// Always returns null.
			string functionReturnValue = null;
			return functionReturnValue;
		}
	}
}
