namespace HubSpotConnector
{
	/// <summary>
	/// This class is the default implementation for processing 'INSERT' queries in HubSpot.
	/// </summary>
	/// <exclude />
	internal class HubSpotInsertCommand : InsertCommandBase
	{
		private bool isAssociationTable = false;
		/// <summary>
		/// Retrieve and update properties related to performing an INSERT.
		/// </summary>
		public override void PrepareInsert()
		{
			// EJ runs first, as the column set W used below depends on it.
			this.EJ();

			EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> columns = this.Query.GetInsert().GetColumns();
			// An INSERT with no column list skips value mapping and the required-column check.
			bool noColumns = columns.Size() <= 0;
			if (!noColumns)
			{
				this.QV(columns, ((CommandContext)this).W);
				this.CheckRequiredColumns(columns, ((CommandContext)this).W);
			}

			this.isAssociationTable = AssociationReader.IsAssociationTable(((CommandContext)this).H);
			if (this.isAssociationTable)
			{
				((RestStatement)((CommandContext)this).s).SetInsertMode(this.DataConnection.Vz("ExpandAssociations", false));
				((RestStatement)((CommandContext)this).s).SetAssociationNames(ConnectorBase.j(this.Parameters.GetValue("customAssociationNameMaps")));
			}

			((CommandContext)this).s.m();
			this.RequestUrl = ((CommandContext)this).s.k();

			this.RequestOptions.y(((RestStatement)((CommandContext)this).s).BuildRequestBody());
			((CommandContext)this).j = this.isAssociationTable ? "/json/results" : "/json/";
		}
		/// <summary>
		/// Executes the batch API calls.
		/// </summary>
		/// <exclude />
		public override void ExecuteBatch(IResultSet2 batch)
		{
			ResultSetReader reader;
			PayloadBuilder payload;

			// Association tables reject batches outright, before any request is built.
			bool supportsBatch = !AssociationReader.IsAssociationTable(((CommandContext)this).H);
			if (!supportsBatch)
			{
				throw ErrorMessageCatalog.CreateError("500", "Table [{0}] does not support batch operations.", new string[]
							{
								this.TableName
							});
			}

			reader = new ResultSetReader(batch, this.Query, (EvdeFen.Sql.IDataConnection)this.DataConnection);

			bool isEmpty = batch.Yd() <= 0;
			if (!isEmpty)
			{
				this.QV(reader.n, ((CommandContext)this).W);
			}

			payload = new PayloadBuilder();

			((RestStatement)((CommandContext)this).s).SetBatch(true);
			((CommandContext)this).s.m();

			this.RequestUrl = ((CommandContext)this).s.k();

			this.V = "POST";
			this.Parameters.SetValue("url", this.RequestUrl);
			this.Parameters.SetValue("requestType", this.V);

			this.RequestOptions.a("/json/results");

			// Runs the batch through t; Executor is cleared afterward.
			this.t(batch, reader, payload, this);

			this.Executor = null;
		}

		public override void CollectRow(IResponse row)
		{
			// For association tables only the first response row is kept.
			bool skip = this.isAssociationTable && this.dgc.RK() != 0;
			if (!skip)
			{
				this.dgc.Add(row);
			}
		}

		public override void SetRowResult(IResponse row)
		{
			row.SetValue("ErrorMessage", row.GetValue("message"));
			// A row is marked a success only when the response has no "message" field.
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

			for (int index = 0; index < columns.v(); index++)
			{
				EvdeFen.Sql.ColumnInfo column = columns.i(index);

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
						missing.wJ(column.GetColumnName()).wJ(", ");
					}
				}
			}

			bool hasMissing = missing.P() > 0;
			if (hasMissing)
			{
				// Removes the trailing ", " left after the last name.
				string names = TextHelper.v(missing.ToString(), 0, missing.ToString().Length - 2);
				throw ErrorFactory.j("500", "The following columns are required when inserting into {0} table, but were not found: {1}.", new string[]
				{
					this.TableName,
					names
				});
			}
		}
	}
}
