/*
 * Handles INSERT statements for HubSpot tables, either as one prepared request or as a batch sent
 * by POST. PrepareInsert validates the inserted columns, configures the RestStatement for
 * association tables, then processes it to get the URL and body. The isAssociationTable flag set
 * there later makes CollectRow keep only the first response row. ExecuteBatch rejects association
 * tables, and SetRowResult turns each response row into Success, ErrorMessage and AffectedRows
 * values.
 */
namespace HubSpotConnector
{
	/// <summary>
	/// This class is the default implementation for processing 'INSERT' queries in HubSpot.
	/// </summary>
	/// <exclude />
	internal class HubSpotInsertCommand : InsertCommandBase
	{
		/// <summary>
		/// Set only in PrepareInsert and read by CollectRow.
		/// </summary>
		private bool isAssociationTable = false;
		/// <summary>
		/// Retrieve and update properties related to performing an INSERT.
		/// </summary>
		public override void PrepareInsert()
		{
			// SetUpBuilder runs first, as the column set Columns used below depends on it.
			this.SetUpBuilder();

			EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> columns = this.Query.GetInsert().GetColumns();
			// Column checks run only when the INSERT names columns. With an empty list, neither
			// CheckColumns nor CheckRequiredColumns runs.
			bool noColumns = columns.Size() <= 0;
			if (!noColumns)
			{
				this.CheckColumns(columns, ((CommandContext)this).Columns);
				this.CheckRequiredColumns(columns, ((CommandContext)this).Columns);
			}

			this.isAssociationTable = AssociationReader.IsAssociationTable(((CommandContext)this).Table);
			// Insert mode and the customAssociationNameMaps pairs are set before ProcessStatement,
			// so they are in place when the URL and body are built.
			if (this.isAssociationTable)
			{
				((RestStatement)((CommandContext)this).Builder).SetInsertMode(this.DataConnection.GetBoolProperty("ExpandAssociations", false));
				((RestStatement)((CommandContext)this).Builder).SetAssociationNames(ConnectorBase.ParsePairs(this.Parameters.GetValue("customAssociationNameMaps")));
			}

			((CommandContext)this).Builder.ProcessStatement();
			// URL and body are read only after ProcessStatement has run.
			this.RequestUrl = ((CommandContext)this).Builder.GetRequestUrl();

			this.RequestOptions.SetBody(((RestStatement)((CommandContext)this).Builder).BuildRequestBody());
			((CommandContext)this).RowsPath = this.isAssociationTable ? "/json/results" : "/json/";
		}
		/// <summary>
		/// Executes the batch API calls.
		/// </summary>
		/// <exclude />
		public override void ExecuteBatch(IResultSet2 batch)
		{
			ResultSetReader reader;
			PayloadBuilder payload;

			// Association tables are refused before any reader or request is built.
			bool supportsBatch = !AssociationReader.IsAssociationTable(((CommandContext)this).Table);
			if (!supportsBatch)
			{
				throw ErrorMessageCatalog.CreateError("500", "Table [{0}] does not support batch operations.", new string[]
							{
								this.TableName
							});
			}

			reader = new ResultSetReader(batch, this.Query, (EvdeFen.Sql.IDataConnection)this.DataConnection);

			// The column check runs only when batch.Yd() is positive.
			bool isEmpty = batch.Yd() <= 0;
			if (!isEmpty)
			{
				this.CheckColumns(reader.n, ((CommandContext)this).Columns);
			}

			payload = new PayloadBuilder();

			((RestStatement)((CommandContext)this).Builder).SetBatch(true);
			((CommandContext)this).Builder.ProcessStatement();

			this.RequestUrl = ((CommandContext)this).Builder.GetRequestUrl();

			// The method is fixed to POST, and the url and requestType parameters are set before
			// the rows are sent.
			this.HttpMethod = "POST";
			this.Parameters.SetValue("url", this.RequestUrl);
			this.Parameters.SetValue("requestType", this.HttpMethod);

			this.RequestOptions.AddRowPath("/json/results");

			// Runs the batch through t; Executor is cleared afterward.
			this.t(batch, reader, payload, this);

			this.Executor = null;
		}

		public override void CollectRow(IResponse row)
		{
			// For association tables only the first response row is kept; later ones are dropped.
			bool skip = this.isAssociationTable && this.Rows.Size() != 0;
			if (!skip)
			{
				this.Rows.Add(row);
			}
		}

		public override void SetRowResult(IResponse row)
		{
			row.SetValue("ErrorMessage", row.GetValue("message"));
			// A row counts as successful only when it has no message value, and each row reports
			// one affected row.
			row.SetValue("Success", row.GetValueCount("message") == 0 ? "true" : "false");
			row.SetValue("AffectedRows", "1");

			this.b.Add((object)row);
		}

		/// <summary>
		/// Throws one error listing every column marked other:insertRequired that the INSERT leaves
		/// out; names are compared by EqualsIgnoreCase.
		/// </summary>
		private void CheckRequiredColumns(EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> insertColumns, ColumnCollection columns)
		{
			UrlBuilder missing = new UrlBuilder();

			for (int index = 0; index < columns.GetCount(); index++)
			{
				EvdeFen.Sql.ColumnInfo column = columns.Get(index);

				bool required = StringUtil.ParseBool(column.GetExtraInfo("other:insertRequired"), false);
				if (required)
				{
					bool found = false;
					for (int insertIndex = 0; insertIndex < insertColumns.Size(); insertIndex++)
					{
						EvdeFen.Sql.SqlColumn insertColumn = insertColumns.Get(insertIndex);
						bool matches = StringUtil.EqualsIgnoreCase(insertColumn.GetColumnName(), column.GetColumnName());
						if (matches)
						{
							found = true;
							break;
						}
					}

					if (!found)
					{
						missing.Append(column.GetColumnName()).Append(", ");
					}
				}
			}

			bool hasMissing = missing.GetLength() > 0;
			if (hasMissing)
			{
				// The trailing ", " is cut off, so missing Email and Name are reported as "Email,
				// Name".
				string names = TextHelper.Substring(missing.ToString(), 0, missing.ToString().Length - 2);
				throw ErrorFactory.CreateFormatted("500", "The following columns are required when inserting into {0} table, but were not found: {1}.", new string[]
				{
					this.TableName,
					names
				});
			}
		}
	}
}
