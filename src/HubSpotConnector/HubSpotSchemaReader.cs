/*
 * Produces column metadata for HubSpot tables. ResolveTable reads the table's extra info and picks
 * a source: custom and static tables read property definitions from the CRM v3 properties
 * endpoint, while associations tables get fixed columns from AddAssociationColumns. AddColumn
 * turns one property row into a column with a mapped type and name, and WriteColumnMetadata writes
 * every collected column as one metadata row. OpenSafely logs and absorbs two scope-related error
 * messages instead of failing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace HubSpotConnector
{
	/// <summary>
	/// This class loads the columns available for a HubSpot table.
	/// </summary>
	/// <exclude />
	internal class HubSpotSchemaReader : SchemaReaderBase
	{
		private readonly SchemaList<string> reservedColumns = new SchemaList<string>();
		/// <summary>
		/// Set in ResolveTable from NumberColumnMode, defaulting to "decimal", and used as the type
		/// for number properties.
		/// </summary>
		private string numberColumnType = "";
		/// <summary>
		/// This flag and useSimpleNames are read only for custom and static tables; otherwise they
		/// keep their defaults.
		/// </summary>
		private bool useDisplayNames;
		private bool useSimpleNames;
		private SchemaInfoProvider schemaInfo;
		private string tableType;

		public override void Initialize(IConnectionSettings settings)
		{
			base.Initialize(settings);
			// Schema tables for the connection's catalog and schema are loaded once here and used
			// by every later lookup.
			this.schemaInfo = this.DataConnection.GetSchemaTables(this.DataConnection.GetCatalogName(), this.DataConnection.GetSchemaName(), (string)null, false);
		}

		public override void OpenSafely()
		{
			try
			{
				base.OpenSafely();
			}
			catch (ConnectorException exception)
			{
				// The match ignores case. When exception.v() contains either message, it is logged
				// under META at ERROR level if a logger exists, and the method returns normally.
				// Any other ConnectorException is rethrown unchanged.
				bool isScopeError = StringUtil.Contains(exception.v(), "This app hasn't been granted all required scopes to make this call. Read more about required scopes here: https://developers.hubspot.com/scopes. One or more of the following scopes are required.", true) || StringUtil.Contains(exception.v(), "The scope needed for this API call isn't available for public use. If you have questions, contact support or post in our developer forum.", true);
				if (isScopeError)
				{
					if (this.DataConnection.GetLogger() != null)
					{
						this.DataConnection.GetLogger().Log(EvdeFen.Sql.LogLevel.ERROR, "META", exception.v());
					}
				}
				else
				{
					throw;
				}
			}
		}

		public override void ResolveTable()
		{
			this.H = this.schemaInfo.v(this.TableName);
			this.tableType = this.H.GetExtraInfo("other:hubspottabletype");

			this.numberColumnType = StringUtil.Coalesce(this.Parameters.GetValue("NumberColumnMode"), "decimal");

			bool isPropertiesTable = StringUtil.ContainsItem(new string[]
			{
				"custom",
				"static"
			}, this.tableType, true);
			if (isPropertiesTable)
			{
				string internalName = this.H.GetExtraInfo("InternalTableName");
				// The properties URL uses InternalTableName, or else the lower-cased table name; a
				// Contacts table without an internal name reads /crm/v3/properties/contacts.
				this.RequestUrl = "https://api.hubapi.com/crm/v3/properties/" + (StringUtil.IsNullOrEmpty(internalName) ? this.H.GetTableName().ToLower() : internalName);
				this.RequestOptions.AddRowPath("/json/results");

				this.useDisplayNames = this.DataConnection.GetBoolProperty("UseDisplayNames", false);
				this.useSimpleNames = this.DataConnection.GetBoolProperty("UseSimpleNames", false);
			}
			else
			{
				bool isAssociations = StringUtil.EqualsIgnoreCase(this.tableType, "associations");
				if (isAssociations)
				{
					this.s = false;
					this.AddAssociationColumns(this.DataConnection.GetBoolProperty("ExpandAssociations", false));
				}
				else
				{
					// For any other table type, an empty RequestUrl while s is true stops with the
					// endpoint error.
					bool missingEndpoint = this.s && StringUtil.IsNullOrEmpty(this.RequestUrl);
					if (missingEndpoint)
					{
						throw ErrorFactory.CreateFormatted("", "The endpoint for the '{0}' table could not be determined. Please check the selected schema, and use the fully qualified name (including the schema) when specifying tables/views or if writing a query.", new string[]
						{
							this.TableName
						});
					}
				}
			}
		}

		public override FormParameters GetSharedColumns()
		{
			FormParameters sharedColumns = new FormParameters();

			// Only custom and static tables map every schema table's lower-cased name to
			// SharedColumnsInternal.rsd; other types return an empty set.
			bool isPropertiesTable = StringUtil.ContainsItem(new string[]
			{
				"custom",
				"static"
			}, this.tableType, true);
			if (isPropertiesTable)
			{
				EvdeFen.Sql.TableInfo[] tables = this.schemaInfo.x();
				for (int index = 0; index < tables.Length; index++)
				{
					EvdeFen.Sql.TableInfo table = tables[index];

					sharedColumns.Set(table.GetTableName().ToLower(), "SharedColumnsInternal.rsd");
				}
			}

			return sharedColumns;
		}

		public override void WriteColumnMetadata()
		{
			ColumnEnumerator<ColumnDefinition> columns = this.l.Elements();
			try
			{
				while (columns.MoveNext())
				{
					ColumnDefinition column = columns.Current;

					if (base.Context.GetRow().HasNames())
					{
						base.Context.GetRow().GetNames().Clear();
					}

					// Empty values from L, i and x are replaced by the table name, schema name and
					// catalog name, so the TableName, BaseSchemaName and BaseCatalogName values
					// written below are never left empty by this code.
					if (StringUtil.IsNullOrEmpty(column.L()))
					{
						column.W(this.TableName);
					}
					if (StringUtil.IsNullOrEmpty(column.i()))
					{
						column.S(this.DataConnection.GetSchemaName());
					}
					if (StringUtil.IsNullOrEmpty(column.x()))
					{
						column.v(this.DataConnection.GetCatalogName());
					}

					base.Context.SetColumnValue("TableName", column.L());
					base.Context.SetColumnValue("BaseSchemaName", column.i());
					base.Context.SetColumnValue("BaseCatalogName", column.x());

					base.Context.SetColumnValue("IsKey", "" + column.r());
					base.Context.SetColumnValue("IsReadOnly", "" + column.P());
					base.Context.SetColumnValue("IsRequired", "" + column.o());
					base.Context.SetColumnValue("IsHidden", "" + column.rP());

					base.Context.SetColumnValue("ColumnName", column.D());
					base.Context.SetColumnValue("DataTypeName", column.v());
					base.Context.SetColumnValue("IsPseudoColumn", "" + column.j());
					base.Context.SetColumnValue("other:internalname", column.U());
					base.Context.SetColumnValue("other:filterable", "" + column.W());
					base.Context.SetColumnValue("other:filtername", column.n());
					base.Context.SetColumnValue("other:aggregate", column.t());
					base.Context.SetColumnValue("Description", column.rq());
					base.Context.SetColumnValue("Values", column.q());
					base.Context.SetColumnValue("References", column.e());
					// ColumnSize is written only when rr() is above -1.
					if (column.rr() > -1)
					{
						base.Context.SetColumnValue("ColumnSize", "" + column.rr());
					}

					// Every key and value held in rB() is written as an extra column value after
					// the fixed ones.
					IKeyEnumerator keys = column.rB().GetKeyEnumerator();
					while (keys.HasMoreElements())
					{
						string key = (string)keys.NextElement();
						base.Context.SetColumnValue(key, (string)column.rB().Get(key));
					}

					base.Context.WriteRow();
				}
			}
			finally
			{
				if (columns != null)
				{
					((IDisposable)columns).Dispose();
				}
			}
		}

		public override void AddColumn(IResponse property)
		{
			string columnName = "";
			string internalName = property.GetValue("name");
			string label;
			string description;
			// The column name is the internal name or, with UseDisplayNames, the label passed
			// through DisplayLabel, falling back to the internal name when the label is empty.
			// UseSimpleNames then normalizes whichever name was chosen.
			if (!this.useDisplayNames)
			{
				columnName = internalName;
			}
			else
			{
				label = property.GetValue("label");
				if (StringUtil.IsNullOrEmpty(label))
				{
					label = internalName;
				}

				columnName = ConnectorBase.DisplayLabel(label, false, false);
			}
			if (this.useSimpleNames)
			{
				columnName = StringUtil.NormalizeName(columnName);
			}

			var column = new ColumnDefinition(columnName);
			var dataType = property.GetValue("type");
			// number becomes the NumberColumnMode type, bool becomes boolean, and string, datetime
			// and date stay. Anything else, such as enumeration, becomes string.
			if (TextHelper.EqualsIgnoreCase(dataType, "number"))
			{
				dataType = numberColumnType;
			}
			else if (TextHelper.EqualsIgnoreCase(dataType, "bool"))
			{
				dataType = "boolean";
			}
			else if (!TextHelper.EqualsIgnoreCase(dataType, "string") && !TextHelper.EqualsIgnoreCase(dataType, "datetime") && !TextHelper.EqualsIgnoreCase(dataType, "date"))
			{
				dataType = "string";
			}
			column.m(dataType);
			column.i(internalName);

			description = property.GetValue("description");
			// A property with neither createdUserId nor updatedUserId counts as built-in. Any
			// other property gets the custom-field prefix on its description.
			bool isBuiltIn = StringUtil.IsNullOrEmpty(property.GetValue("createdUserId")) && StringUtil.IsNullOrEmpty(property.GetValue("updatedUserId"));
			if (!isBuiltIn)
			{
				description = "This column is a custom field. " + description;
			}
			column.H(description);
			column.G(true);
			// Read-only comes from modificationmetadata.readonlyvalue and is false when that value
			// is missing or unparseable.
			column.V = StringUtil.ParseBool(property.GetValue("modificationmetadata.readonlyvalue"), false);
			column.e(StringUtil.UniqueName((IList<string>)this.reservedColumns, column.D(), true));
			this.l.Add(column);
		}

		private void AddAssociationColumns(bool expandAssociations)
		{
			string associatedTable = this.H.GetExtraInfo("other:associatedTable");
			string targetName;
			// Without expansion, three fixed columns are added: Id, AssociationId and Type, each a
			// key that is insert-required and a path parameter.
			if (!expandAssociations)
			{
				AddColumnDefinition("Id", "long", true, false, false, true, true, "id", associatedTable + ".Id", associatedTable + " ID", "", "");
				AddColumnDefinition("AssociationId", "long", true, false, false, true, true, "", "", "ID of the object that this " + associatedTable + " object is associated with.", "", "");
				AddColumnDefinition("Type", "string", true, false, false, true, true, "", "", "Type of the associated object, which can be a contact, deal etc.", "", "");
			}
			else
			{
				// With expansion, other:associatedTable names two tables separated by "|". For
				// example, Contacts|Deals gives ContactsId and DealsId, with insert paths /from/id
				// and /to/id; only the second side records the target's internal name.
				string[] tableNames = StringUtil.Split(associatedTable, "|");
				targetName = this.schemaInfo.MB(tableNames[1], "InternalTableName");
				if (StringUtil.EqualsIgnoreCase(targetName, "line_items"))
				{
					targetName = "line items";
				}
				// Same-table pairs get suffixes so the two column names differ: Contacts|Contacts
				// yields Contacts1Id and Contacts2Id.
				if (StringUtil.EqualsIgnoreCase(tableNames[0], tableNames[1]))
				{
					tableNames[0] = tableNames[0] + "1";
					tableNames[1] = tableNames[1] + "2";
				}
				// "__c" is removed from the column name, but the references value keeps the full
				// table name.
				this.AddColumnDefinition(StringUtil.Replace(tableNames[0], "__c", "") + "Id", "long", true, false, false, true, true, "", tableNames[0] + ".Id", tableNames[0] + " ID", "/from/id", "");
				this.AddColumnDefinition(StringUtil.Replace(tableNames[1], "__c", "") + "Id", "long", true, false, false, true, true, "", tableNames[1] + ".Id", tableNames[1] + " ID", "/to/id", targetName);
			}
		}

		private void AddColumnDefinition(string name, string dataType, bool isKey, bool isReadOnly, bool isRequired, bool insertRequired, bool isPathParameter, string internalName, string references, string description, string insertXPath, string toAssociatedTable)
		{
			ColumnDefinition column = new ColumnDefinition(name, this.TableName, this.DataConnection.GetSchemaName(), this.DataConnection.GetCatalogName());

			column.K = isKey;
			column.dgo = dataType;
			column.V = isReadOnly;
			column.dgq = isRequired;
			column.dgt = description;
			column.dgp = internalName;
			column.h = references;

			// Boolean flags are stored as their string form, such as "True", under
			// other:insertRequired and other:isPathParameter.
			column.D("other:insertRequired", "" + insertRequired);
			column.D("other:isPathParameter", "" + isPathParameter);
			column.D("other:insertXPath", insertXPath);
			column.D("other:toAssociatedTable", toAssociatedTable);

			this.l.Add(column);
		}
	}
}
