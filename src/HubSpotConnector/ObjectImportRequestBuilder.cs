/*
 * Turns an SQL INSERT against one of the supported tables into a single HubSpot API request and
 * maps the returned records back to result rows. Execute parses the statement and picks the
 * endpoint, HTTP method, URL and body by table name. It then records which columns to read from
 * the response, keyed by their flattened relative path or, for aggregate columns, by column name.
 * HandleResponse only collects records into Results; after the request returns, Execute writes one
 * row per collected record. When nothing came back and the status is 204, it writes one row that
 * echoes the request parameters instead.
 */
using System;

namespace HubSpotConnector
{
	internal class ObjectImportRequestBuilder: ConnectorBase, ConnectorBase2, IPageConsumer
	{
		
		/// <summary>
		/// Maps a response lookup key to the column it fills. It is filled while the table's
		/// columns are scanned and read again when each result row is written.
		/// </summary>
		private LookupTable<string, EvdeFen.Sql.ColumnInfo> columnsByPath = new LookupTable<string, EvdeFen.Sql.ColumnInfo>();
		
		/// <summary>
		/// Set only when an EcommerceSettings insert reads its rows from a SELECT. When it is
		/// non-null, HandleResponse marks each record successful and Execute maps the results
		/// through it.
		/// </summary>
		private HubSpotConnection sourceConnection;
		public void Execute(IConnectionSettings settings)
		{
			// Prepare, Initialize and ParseStatement must run first, because the branches below
			// rely on TableName and the insert values they make available.
			Prepare(settings);
			this.Initialize();
			this.ParseStatement();
			EndpointCatalog.EndpointKind kind;
			string body = "";
			// POST is the default; only the branches that assign PUT change it.
			RequestMethod = "POST";
			string name;
			if (TextHelper.EqualsIgnoreCase(TableName, "Contacts")) {
				kind = EndpointCatalog.EndpointKind.Contacts;
				// Contacts use property/value pairs, whereas Companies, Deals and Tickets use
				// name/value pairs.
				body = this.BuildPropertyBody(TableName, "property", "value");
				Url = EndpointCatalog.GetUrl(kind);
			} else if (TextHelper.EqualsIgnoreCase(TableName, "Companies") || TextHelper.EqualsIgnoreCase(TableName, "Deals")) {
				// Companies and Deals share one branch and differ only in the endpoint kind.
				if (TextHelper.EqualsIgnoreCase(TableName, "Companies")) {
					kind = EndpointCatalog.EndpointKind.Companies;
				} else {
					kind = EndpointCatalog.EndpointKind.Deals;
				}
				body = this.BuildPropertyBody(TableName, "name", "value");
				Url = EndpointCatalog.GetUrl(kind);
			} else if (TextHelper.EqualsIgnoreCase(TableName, "ContactsInList")) {
				kind = EndpointCatalog.EndpointKind.ContactsInList;
				// The contact ids form the body and the list id is formatted into the URL.
				// RequireValue stops the operation with the given message when either value is
				// missing.
				body = BuildContactIdsBody(StringUtil.RequireValue(this.GetInsertValue("VID"), "VID is required for this operation!"));
				Url = string.Format(EndpointCatalog.GetUrl(kind), StringUtil.RequireValue(this.GetInsertValue("ListId"), "ListId is required for this operation!"));
			} else if (TextHelper.EqualsIgnoreCase(TableName, "ContactLists")) {
				kind = EndpointCatalog.EndpointKind.ContactLists;
				body = this.BuildJsonBody();
				Url = EndpointCatalog.GetUrl(kind);
			} else if (TextHelper.EqualsIgnoreCase(TableName, "CompanyProperties")) {
				// Property and property-group inserts need a Name, and a missing one stops the
				// insert with code 500 before any request. Most of these branches also check the
				// name with ValidatePropertyName.
				name = this.GetInsertValue("Name");
				if (StringUtil.IsNullOrEmpty(name)) {
					throw ErrorMessageCatalog.CreateError("500", "Please specify a value for {0}.", new object[] { "Name" });
				}
				this.ValidatePropertyName(name);
				kind = EndpointCatalog.EndpointKind.CompanyProperties;
				body = this.BuildJsonBody();
				Url = EndpointCatalog.GetUrl(kind);
			} else if (TextHelper.EqualsIgnoreCase(TableName, "CompanyPropertyGroups")) {
				name = this.GetInsertValue("Name");
				if (StringUtil.IsNullOrEmpty(name)) {
					throw ErrorMessageCatalog.CreateError("500", "Please specify a value for {0}.", new object[] { "Name" });
				}
				kind = EndpointCatalog.EndpointKind.CompanyPropertyGroups;
				body = this.BuildJsonBody();
				Url = EndpointCatalog.GetUrl(kind);
			} else if (TextHelper.EqualsIgnoreCase(TableName, "ContactProperties")) {
				name = this.GetInsertValue("Name");
				if (StringUtil.IsNullOrEmpty(name)) {
					throw ErrorMessageCatalog.CreateError("500", "Please specify a value for {0}.", new object[] { "Name" });
				}
				this.ValidatePropertyName(name);
				kind = EndpointCatalog.EndpointKind.ContactProperties;
				body = this.BuildJsonBody();
				RequestMethod = "POST";
				Url = EndpointCatalog.GetUrl(kind);
			} else if (TextHelper.EqualsIgnoreCase(TableName, "ContactPropertyGroups")) {
				name = this.GetInsertValue("Name");
				if (StringUtil.IsNullOrEmpty(name)) {
					throw ErrorMessageCatalog.CreateError("500", "Please specify a value for {0}.", new object[] { "Name" });
				}
				this.ValidatePropertyName(name);
				kind = EndpointCatalog.EndpointKind.ContactPropertyGroups;
				body = this.BuildJsonBody();
				// Contact property groups are sent with PUT to a URL that ends with the
				// URL-encoded group name.
				RequestMethod = "PUT";
				Url = EndpointCatalog.GetUrl(kind) + "/" + StringUtil.UrlEncode(name);
			} else if (TextHelper.EqualsIgnoreCase(TableName, "DealAssociations")) {
				// All three values are required and the body stays empty. The deal id and the
				// upper-cased association type are formatted into the URL, so deal 12 with type
				// contact passes 12 and CONTACT. The associated id is passed as an indexed request
				// parameter named id.
				string dealId = StringUtil.RequireValue(this.GetInsertValue("DealId"), "DealId should be specified for this operation!");
				string associatedId = StringUtil.RequireValue(this.GetInsertValue("AssociatedId"), "AssociatedId should be specified for this operation!");
				string associationType = StringUtil.RequireValue(this.GetInsertValue("AssociationType"), "AssociationType should be specified for this operation!");
				kind = EndpointCatalog.EndpointKind.DealAssociations;
				RequestMethod = "PUT";
				Url = string.Format(EndpointCatalog.GetUrl(kind), dealId, associationType.ToUpper());
				Parameters.SetValue("paramnames#", "id");
				Parameters.SetValue("paramvalues#", associatedId);
			} else if (TextHelper.EqualsIgnoreCase(TableName, "DealProperties")) {
				name = this.GetInsertValue("Name");
				if (StringUtil.IsNullOrEmpty(name)) {
					throw ErrorMessageCatalog.CreateError("500", "Please specify a value for {0}.", new object[] { "Name" });
				}
				this.ValidatePropertyName(name);
				kind = EndpointCatalog.EndpointKind.DealProperties;
				body = this.BuildJsonBody();
				Url = EndpointCatalog.GetUrl(kind);
			} else if (TextHelper.EqualsIgnoreCase(TableName, "DealPropertyGroups")) {
				name = this.GetInsertValue("Name");
				if (StringUtil.IsNullOrEmpty(name)) {
					throw ErrorMessageCatalog.CreateError("500", "Please specify a value for {0}.", new object[] { "Name" });
				}
				this.ValidatePropertyName(name);
				kind = EndpointCatalog.EndpointKind.DealPropertyGroups;
				body = this.BuildJsonBody();
				Url = EndpointCatalog.GetUrl(kind);
			} else if (TextHelper.EqualsIgnoreCase(TableName, "Engagements")) {
				StringUtil.RequireValue(this.GetInsertValue("Type"), "Type should be specified for this operation!");
				kind = EndpointCatalog.EndpointKind.Engagements;
				Url = EndpointCatalog.GetUrl(kind);
				// The seed makes a metadata object exist in the body even when no inserted column
				// writes under it.
				PayloadBuilder seed = new PayloadBuilder();
				seed.Set("/json/metadata/", null, NodeKinds.Object);
				body = this.BuildJsonBody(seed);
			} else if (TextHelper.EqualsIgnoreCase(TableName, "Forms")) {
				kind = EndpointCatalog.EndpointKind.Forms;
				body = this.BuildJsonBody();
				Url = EndpointCatalog.GetUrl(kind);
			} else if (TextHelper.EqualsIgnoreCase(TableName, "Settings")) {
				kind = EndpointCatalog.EndpointKind.Settings;
				name = this.GetInsertValue("Name");
				if (StringUtil.IsNullOrEmpty(name)) {
					throw ErrorMessageCatalog.CreateError("500", "A Name must be specified in order to insert a new setting.", new object[0]);
				}
				// Settings send no body. The name and, when given, the value are URL-encoded into
				// the query string, each followed by an ampersand, so name a and value b end the
				// URL with ?name=a&value=b&.
				Url = EndpointCatalog.GetUrl(kind) + "?name=" + StringUtil.UrlEncode(name) + "&";
				string settingValue = this.GetInsertValue("value");
				if (!StringUtil.IsNullOrEmpty(settingValue)) {
					Url = Url + "value=" + StringUtil.UrlEncode(settingValue) + "&";
				}
			} else if (TextHelper.EqualsIgnoreCase(TableName, "SocialMediaMessages")) {
				StringUtil.RequireValue(this.GetInsertValue("ContentBody"), "ContentBody should be specified for this operation!");
				StringUtil.RequireValue(this.GetInsertValue("ChannelGuid"), "ChannelGuid should be specified for this operation!");
				kind = EndpointCatalog.EndpointKind.SocialMediaMessages;
				body = this.BuildJsonBody();
				Url = EndpointCatalog.GetUrl(kind);
			} else if (TextHelper.EqualsIgnoreCase(TableName, "Workflows")) {
				kind = EndpointCatalog.EndpointKind.Workflows;
				body = this.BuildJsonBody();
				Url = EndpointCatalog.GetUrl(kind);
			} else if (TextHelper.EqualsIgnoreCase(TableName, "Products")) {
				kind = EndpointCatalog.EndpointKind.Products;
				body = this.BuildPropertyArrayBody(TableName, "name", "value", false);
				Url = EndpointCatalog.GetUrl(kind);
			} else if (TextHelper.EqualsIgnoreCase(TableName, "LineItems")) {
				kind = EndpointCatalog.EndpointKind.LineItems;
				body = this.BuildPropertyArrayBody(TableName, "name", "value", false);
				Url = EndpointCatalog.GetUrl(kind);
			} else if (TextHelper.EqualsIgnoreCase(TableName, "CRMAssociations")) {
				// The returned values are discarded, so these checks only stop the insert when a
				// value is missing.
				StringUtil.RequireValue(this.GetInsertValue("FromObjectId"), "FromObjectId is required for this operation!");
				StringUtil.RequireValue(this.GetInsertValue("ToObjectId"), "ToObjectId is required for this operation!");
				StringUtil.RequireValue(this.GetInsertValue("Category"), "Category is required for this operation!");
				StringUtil.RequireValue(this.GetInsertValue("DefinitionId"), "DefinitionId is required for this operation!");
				kind = EndpointCatalog.EndpointKind.CrmAssociations;
				RequestMethod = "PUT";
				body = this.BuildJsonBody();
				Url = EndpointCatalog.GetUrl(kind);
			} else if (TextHelper.EqualsIgnoreCase(TableName, "EcommerceSettings")) {
				kind = EndpointCatalog.EndpointKind.EcommerceSettings;
				RequestMethod = "PUT";
				// Registers the product, line item, deal and contact property arrays as indexed
				// sub-repeat paths 0 to 3 under the endpoint's repeat element.
				string settingsPath = EndpointCatalog.GetRepeatElement(kind);
				Url = EndpointCatalog.GetUrl(kind);
				Parameters.SetIndexedValue("subrepeatpath", settingsPath + "/productSyncSettings/properties", 0);
				Parameters.SetIndexedValue("subrepeatpath", settingsPath + "/lineItemSyncSettings/properties", 1);
				Parameters.SetIndexedValue("subrepeatpath", settingsPath + "/dealSyncSettings/properties", 2);
				Parameters.SetIndexedValue("subrepeatpath", settingsPath + "/contactSyncSettings/properties", 3);
				body = this.BuildEcommerceSettingsBody();
			} else if (TextHelper.EqualsIgnoreCase(TableName, "MarketingEmails")) {
				kind = EndpointCatalog.EndpointKind.MarketingEmails;
				Url = EndpointCatalog.GetUrl(kind);
				body = this.BuildJsonBody();
			} else if (TextHelper.EqualsIgnoreCase(TableName, "Tickets")) {
				kind = EndpointCatalog.EndpointKind.Tickets;
				body = this.BuildPropertyBody(TableName, "name", "value");
				Url = EndpointCatalog.GetUrl(kind);
			} else if (TextHelper.EqualsIgnoreCase(TableName, "TicketProperties")) {
				name = this.GetInsertValue("Name");
				if (StringUtil.IsNullOrEmpty(name)) {
					throw ErrorMessageCatalog.CreateError("500", "Please specify a value for {0}.", new object[] { "Name" });
				}
				this.ValidatePropertyName(name);
				kind = EndpointCatalog.EndpointKind.TicketProperties;
				body = this.BuildJsonBody();
				RequestMethod = "POST";
				Url = EndpointCatalog.GetUrl(kind);
			} else if (TextHelper.EqualsIgnoreCase(TableName, "TicketPropertyGroups")) {
				name = this.GetInsertValue("Name");
				if (StringUtil.IsNullOrEmpty(name)) {
					throw ErrorMessageCatalog.CreateError("500", "Please specify a value for {0}.", new object[] { "Name" });
				}
				this.ValidatePropertyName(name);
				kind = EndpointCatalog.EndpointKind.TicketPropertyGroups;
				body = this.BuildJsonBody();
				RequestMethod = "POST";
				Url = EndpointCatalog.GetUrl(kind);
			} else {
				// Any other table name fails here, before a request is made.
				throw ErrorMessageCatalog.CreateError("Error", "{0} operation is not supported for table {1}", new object[] { "Insert", TableName });
			}
			string repeatElement = EndpointCatalog.GetRepeatElement(kind);
			EvdeFen.Sql.ColumnInfo[] columns = ColumnMapper.GetColumns(settings, TableName);
			foreach (EvdeFen.Sql.ColumnInfo column in columns) {
				// Columns without a relative xpath are never read from the response.
				string relativePath = column.GetExtraInfo("other:relativexpath");
				if (StringUtil.IsNullOrEmpty(relativePath)) {
					continue;
				}
				if (StringUtil.ParseBool(column.GetExtraInfo("other:isaggregate"), false)) {
					// Aggregate columns are registered with the executor as aggregate xpaths at
					// the repeat element plus the relative path, and are looked up by column name.
					Parameters.SetValue("aggregatexpaths#", repeatElement + relativePath);
					Parameters.SetValue("aggregatenames#", column.GetColumnName());
					this.columnsByPath.Put(column.GetColumnName(), column);
				} else {
					// Other columns are looked up by their relative path with slashes turned into
					// underscores and the leading one dropped, so /properties/email/value becomes
					// properties_email_value.
					this.columnsByPath.Put(relativePath.Replace('/', '_').Substring(1), column);
				}
			}
			Parameters.SetValue("postdata", body);
			Parameters.SetValue("url", Url);
			Parameters.SetValue("requesttype", RequestMethod);
			Parameters.SetValue("repeatelement", repeatElement);
			HubSpotPagedExecutor executor = new HubSpotPagedExecutor();
			settings.ExecuteRequest(executor, Parameters, this);
			// HandleResponse filled Results during ExecuteRequest, so this check sees every record
			// of the request.
			if (Results.Size() > 0) {
				if (sourceConnection != null) {
					ColumnMapper.MapResults(null, sourceConnection, Results);
				}
				// The affected row count equals the number of collected records.
				ResponseHelper.SetAffectedRows(Context, Results.Size());
				foreach (IResponse row in Results) {
					// Clears the previous record's values so that columns missing from this record
					// are not carried over.
					Context.GetRow().Clear("*");
					IKeyEnumerator paths = this.columnsByPath.Keys();
					while (paths.HasMoreElements()) {
						string path = (string) paths.NextElement();
						EvdeFen.Sql.ColumnInfo column = this.columnsByPath.Get(path);
						string columnName = column.GetColumnName().ToLower();
						string value = row.GetValue(path);
						if (!StringUtil.IsNullOrEmpty(row.GetValue(path))) {
							int dataType = column.GetDataType();
							// Column types 5 and 6 pass through FormatDate. Other values are
							// copied as returned, and an empty value is still set on the row.
							if (dataType == 5 || dataType == 6) {
								value = this.FormatDate(row.GetValue(path));
							}
						}
						Context.SetColumnValue(StringUtil.NormalizeName(columnName), value);
					}
					// EcommerceSettings records are written through WriteNestedRows instead of as
					// a single row.
					if (TextHelper.EqualsIgnoreCase(TableName, "EcommerceSettings")) {
						WriteNestedRows(row, Context);
					} else {
						Context.WriteRow();
					}
				}
			} else if (executor.GetStatusCode() == 204) {
				Context.GetRow().SetValue("@affectedrows", "1");
				IKeyEnumerator keys = this.columnsByPath.Keys();
				while (keys.HasMoreElements()) {
					string key = (string) keys.NextElement();
					string value = Parameters.GetValue(key);
					if (!StringUtil.IsNullOrEmpty(value)) {
						Context.SetColumnValue(key, value);
					}
				}
				Context.WriteRow();
			}
		}
		
		/// <summary>
		/// Builds the ecommerce settings JSON by hand. Each settings row is rendered by the shared
		/// PayloadBuilder and appended, with a trailing comma, to the bucket named by its
		/// SettingType. Rows with any other SettingType are dropped. Enabled and ImportOnInstall go
		/// to the top level, and the last row read decides their values.
		/// </summary>
		private string BuildEcommerceSettingsBody()
		{
			UrlBuilder body = new UrlBuilder();
			PayloadBuilder property = new PayloadBuilder();
			bool enabled = false;
			bool importOnInstall = false;
			UrlBuilder productSettings = new UrlBuilder("\"productSyncSettings\": {\"properties\": [");
			UrlBuilder dealSettings = new UrlBuilder("\"dealSyncSettings\": {\"properties\": [");
			UrlBuilder lineItemSettings = new UrlBuilder("\"lineItemSyncSettings\": {\"properties\": [");
			UrlBuilder contactSettings = new UrlBuilder("\"contactSyncSettings\": {\"properties\": [");
			string settingType;
			// For INSERT ... SELECT the rows come from a source query on a new connection. Setting
			// sourceConnection here also switches on the result handling tied to it in
			// HandleResponse and Execute.
			if (this.Query.GetInsert().GetSelect() != null) {
				this.sourceConnection = Connection.CreateConnection();
				IResultSet2 source;
				try {
					source = this.sourceConnection.ExecuteQuery(new EvdeFen.Sql.SqlTable(TableName));
				} catch (Exception ex) {
					// Query failures are rethrown as ConnectorException carrying the original
					// message.
					throw new ConnectorException("", StringUtil.GetMessage(ex));
				}
				ResultSetReader reader = new ResultSetReader(source, this.Query.GetInsert().GetSelect().GetColumns(), this.Query.GetInsert().GetColumns(), this.Query.GetInsert().GetTable(), Connection);
				while (source.Next()) {
					settingType = null;
					foreach (string sourceColumn in StringUtil.ToArray(source.GetColumnNames())) {
						string value = source.GetString(source.GetColumnIndex(sourceColumn));
						// The target column name is taken from the reader's column list at the
						// source index, so source columns are matched to insert columns by
						// position.
						string columnName = reader.Columns[source.GetColumnIndex(sourceColumn)].GetColumnName();
						if (StringUtil.EqualsIgnoreCase(columnName, "SettingType")) {
							settingType = value;
						} else if (StringUtil.EqualsIgnoreCase(columnName, "Enabled")) {
							enabled = StringUtil.ParseBool(value, false);
						} else if (StringUtil.EqualsIgnoreCase(columnName, "ImportOnInstall")) {
							importOnInstall = StringUtil.ParseBool(value, false);
						} else {
							property.Set("json/" + this.GetColumnXPath(columnName), value, ParamSource<ValueKind>.StringValue);
						}
					}
					if (StringUtil.EqualsIgnoreCase(settingType, "PRODUCT")) {
						productSettings.Append(property.ToString()).Append(",");
					} else if (StringUtil.EqualsIgnoreCase(settingType, "DEAL")) {
						dealSettings.Append(property.ToString()).Append(",");
					} else if (StringUtil.EqualsIgnoreCase(settingType, "LINE_ITEM")) {
						lineItemSettings.Append(property.ToString()).Append(",");
					} else if (StringUtil.EqualsIgnoreCase(settingType, "CONTACT")) {
						contactSettings.Append(property.ToString()).Append(",");
					}
				}
			} else {
				settingType = "";
				// A plain INSERT supplies one settings row from the evaluated column values.
				foreach (EvdeFen.Sql.SqlColumn column in this.InsertStatement.GetColumns()) {
					string value = (string) column.GetValueExpr().Evaluate().GetOriginalValue();
					string columnName = column.GetColumnName();
					if (StringUtil.EqualsIgnoreCase(columnName, "SettingType")) {
						settingType = value;
					} else if (StringUtil.EqualsIgnoreCase(columnName, "Enabled")) {
						enabled = StringUtil.ParseBool(value, false);
					} else if (StringUtil.EqualsIgnoreCase(columnName, "ImportOnInstall")) {
						importOnInstall = StringUtil.ParseBool(value, false);
					} else {
						property.Set("json/" + this.GetColumnXPath(columnName), value, ParamSource<ValueKind>.StringValue);
					}
				}
				if (StringUtil.EqualsIgnoreCase(settingType, "PRODUCT")) {
					productSettings.Append(property.ToString()).Append(",");
				} else if (StringUtil.EqualsIgnoreCase(settingType, "DEAL")) {
					dealSettings.Append(property.ToString()).Append(",");
				} else if (StringUtil.EqualsIgnoreCase(settingType, "LINE_ITEM")) {
					lineItemSettings.Append(property.ToString()).Append(",");
				} else if (StringUtil.EqualsIgnoreCase(settingType, "CONTACT")) {
					contactSettings.Append(property.ToString()).Append(",");
				}
			}
			// Each bucket's trailing comma is replaced by the closing "]}". The bucket prefixes
			// contain no comma, so a bucket with no rows gets "]}" appended and becomes an empty
			// array.
			int lastComma = productSettings.LastIndexOf(",");
			if (lastComma != -1) {
				productSettings.Replace(lastComma, lastComma + 1, "]}");
			} else {
				productSettings.Append("]}");
			}
			lastComma = dealSettings.LastIndexOf(",");
			if (lastComma != -1) {
				dealSettings.Replace(lastComma, lastComma + 1, "]}");
			} else {
				dealSettings.Append("]}");
			}
			lastComma = lineItemSettings.LastIndexOf(",");
			if (lastComma != -1) {
				lineItemSettings.Replace(lastComma, lastComma + 1, "]}");
			} else {
				lineItemSettings.Append("]}");
			}
			lastComma = contactSettings.LastIndexOf(",");
			if (lastComma != -1) {
				contactSettings.Replace(lastComma, lastComma + 1, "]}");
			} else {
				contactSettings.Append("]}");
			}
			// The four buckets are joined after the two lower-cased flags, giving
			// {"enabled":true,"importOnInstall":false,"productSyncSettings": {"properties":
			// [...]},...}.
			body.Append("{").Append("\"enabled\":").Append(StringUtil.ToLower(StringUtil.BoolToString(enabled))).Append(",\"importOnInstall\":").Append(StringUtil.ToLower(StringUtil.BoolToString(importOnInstall))).Append(",").Append(productSettings).Append(",").Append(dealSettings).Append(",").Append(lineItemSettings).Append(",").Append(contactSettings).Append("}");
			string result = body.ToString();
			return result;
		}
		
		/// <summary>
		/// Returns the named column's xpath extra info, or an empty string when it has none, in
		/// which case the value is written directly at json/.
		/// </summary>
		private string GetColumnXPath(string columnName)
		{
			ColumnCollection columns = ColumnMapper.GetColumnCollection(this.Context, TableName);
			EvdeFen.Sql.ColumnInfo column = columns.Find(columnName);
			string xpath = StringUtil.Coalesce(column.GetExtraInfo("other:xpath"), "");
			return xpath;
		}
		
		public string GetDescription()
		{
			string description = "";
			return description;
		}
		
		/// <summary>
		/// The first character must be a lowercase letter; later characters may be lowercase
		/// letters, digits or underscores. For example, deal_2 passes, 2deal and _deal fail on the
		/// first character, and dEal fails on the E. Callers check that Name is non-empty first,
		/// since name[0] is read.
		/// </summary>
		private void ValidatePropertyName(string name)
		{
			bool startsWithUnderscore = name[0] == '_';
			for (int i = 0; i < name.Length; i++) {
				char ch = name[i];
				bool isLower = ch >= 'a' && ch <= 'z';
				bool isDigit = ch >= '0' && ch <= '9';
				bool valid = ((i != 0 || isLower) && (isLower || isDigit) || ch == '_') && !startsWithUnderscore;
				if (!valid) {
					throw new ConnectorException2("The property Name must begin with a lowercase character and can only contain lowercase characters and digits in the name.");
				}
			}
		}
		
		/// <summary>
		/// Records are only collected here, and Execute writes the rows after the request returns.
		/// With a source connection, each record is also marked successful with one affected row.
		/// </summary>
		public void HandleResponse(IResponse record)
		{
			if (this.sourceConnection != null) {
				record.SetValue("Success", "true");
				record.SetValue("AffectedRows", "1");
			}
			Results.Add(record);
		}
	}

}
