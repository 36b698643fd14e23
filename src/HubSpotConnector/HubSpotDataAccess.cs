/*
 * Extends the base SQL data access with HubSpot table relationships, and holds back errors found
 * while resolving them until the query has run. GetRelatedColumns and HasEmailProperty store such
 * an error in pendingError, and ExecuteQuery throws it after the base query returns.
 */
using System;

using EvdeFen.Sql;

using System.Data.CData.HubSpot;

namespace HubSpotConnector
{
	internal class HubSpotDataAccess : SqlDataAccess {
		public HubSpotDataAccess(IDataConnection iDataConnection, IDataAccess iDataAccess) : base((IDataConnection)iDataConnection, (IDataAccess)iDataAccess) {
			this.connection = iDataConnection;
		}

		/// <summary>
		/// The pending error is cleared before it is thrown, so it is raised once and not carried
		/// into the next query. When an error is pending, the result set is discarded.
		/// </summary>
		public override IResultSet ExecuteQuery(IDataStatement iDataStatement, QueryParameterCollection queryParameterCollection, int i) {
			SQLQuery query = iDataStatement.GetQuery();
			this.j(query);
			IResultSet resultSet = base.ExecuteQuery(iDataStatement, queryParameterCollection, i);
			if (pendingError != null) {
				Exception error = pendingError;
				pendingError = null;
				throw error;
			}
			return resultSet;
		}

		/// <summary>
		/// Table names match case-insensitively. EmailSubscriptions links to Contacts by Email only
		/// when the contact properties include Email; otherwise no link is added and an error waits
		/// for ExecuteQuery. ContactsInList links to ContactLists by ListId, and FormFields and
		/// FormSubmissions link to Forms by FormGuid to GUID.
		/// </summary>
		public override SchemaList<SqlDataAccess.ColumnLink> GetRelatedColumns(String tableName) {
			SchemaList<SqlDataAccess.ColumnLink> result = new SchemaList<SqlDataAccess.ColumnLink>();
			if (TextHelper.EqualsIgnoreCase(tableName, "EmailSubscriptions")) {
				if (HasEmailProperty()) {
					result.Add(new SqlDataAccess.ColumnLink("Email", "Contacts", "Email"));
				} else {
					pendingError = new ConnectorException("Error", "Email property in Contacts table is required to get EmailSubscriptions! Make sure it is listed in Contacts properties file.");
				}
			}
			if (TextHelper.EqualsIgnoreCase(tableName, "ContactsInList")) {
				result.Add(new SqlDataAccess.ColumnLink("ListId", "ContactLists", "ListId"));
			}
			if (TextHelper.EqualsIgnoreCase(tableName, "FormFields")) {
				result.Add(new SqlDataAccess.ColumnLink("FormGuid", "Forms", "GUID"));
			}
			if (TextHelper.EqualsIgnoreCase(tableName, "FormSubmissions")) {
				result.Add(new SqlDataAccess.ColumnLink("FormGuid", "Forms", "GUID"));
			}
			return result;
		}
			
		public bool HasEmailProperty() {
			bool ret = true;
			// With no properties file configured, Email is assumed present. Otherwise the file's
			// comma-separated list must contain "email", compared through TextHelper.EqualsIgnoreCase, and a load
			// error is kept for ExecuteQuery to raise.
			String properties = this.connection.GetConnectionProperty("ContactPropertiesFile");
			if (!StringUtil.IsNullOrEmpty(properties)) {
				ret = false;
				string csv = null;
				try {
					csv = ResourceLoader.o(ColumnMapper.CreateContext((ConnectionSettings)this.connection), properties, 2);
				} catch (ConnectorException error) {
					pendingError = error;
				}
				string[] array = StringUtil.Split(csv, ',');
				string[] array2 = array;
				for (int i = 0; i < array2.Length; i++) {
					string text2 = array2[i];
					if (TextHelper.EqualsIgnoreCase(text2, "email")) {
						ret = true;
						break;
					}
				}
			}
			return (bool) ret;
		}

		private IDataConnection connection = null;

	    /// <summary>
	    /// Set by GetRelatedColumns or HasEmailProperty, then thrown and cleared by ExecuteQuery.
	    /// </summary>
	    private Exception pendingError;
	}
}
