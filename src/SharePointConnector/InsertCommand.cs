using System.Collections.Generic;
using System.Globalization;
using EvdeFen.Sql;

namespace SharePointConnector
{
	internal class InsertCommand : CommandBase, ICommand, IConnectionCommand
	{
		/// <summary>
		/// Execute
		/// @param cStatement
		/// </summary>
		public virtual void Execute(ConnectionContext cStatement)
		{

			// Get statement
			Initialize(cStatement);

			// 1. Adapter info
			string canonicalPart = "spsInsert";

			// 2. ID
			string cId = cStatement.GetInput("id");

			// 3. Get List
			string cList = Parser.GetStatement().GetTable().GetName();

			if (cList == null)
			{
			throw SharePointErrorMessages.CreateException("Insert", "The list in which the item is to be inserted must be specified.");
			}

			if (!ExecuteBulk(canonicalPart, this))
			{

				// Get list
				string cInternalList = null;
				try
				{
					TableInfoList iAByte = new TableInfoList(Connection.GetTables(null, null, null));
					// If the list is not found in the catalog, list is sent as null.
					if (iAByte.n(cList))
					{
						cInternalList = iAByte.Qk(cList, "internaltablename");
					}
				}
				catch (System.Exception ex)
				{
					throw SharePointErrorMessages.CreateException("SharePoint Exception", ExceptionHelper.L(ex));
				}

				// Internal Name
				Request.cB("id", cId);

				// List Name
				Request.cB("list", cInternalList);

				try
				{
					// Default attribute
					Request.Remove("name");
					Request.Remove("value");
					Request.Remove("format");
					// Table metadata
					ColumnInfo[] list = DataTypeConverter.GetColumnInfos(Connection, cList);
					// columns of the insert statement
					SqlCollection<SqlColumn> columns = Parser.GetStatement().GetColumns();
					// column loop
					foreach (ColumnInfo columnInfo in list)
					{
					string s = columnInfo.GetColumnName();
					string value = null; // value
						//  column of insert statement loop
					foreach (SqlColumn column in columns)
					{
							// only General column
						if (column is SqlGeneralColumn && AttributeMatcher.EqualsIgnoreCase(s, column.GetColumnName()) && column.GetValueExpr() != null)
						{
								// value expression is full value and NULL
								if (column.IsValueNull())
								{
									value = "";
									break;
								}
							// The invariant culture keeps numbers and dates independent of the
							// machine locale.
							value = column.GetValueExpr().Evaluate().GetValueAsString("", CultureInfo.InvariantCulture);
							break;
						}
					}
						// There is a match, and it is entered in the document
					if (!columnInfo.GetIsReadonly() && value != null)
					{
							// Internal Name
						Request.cB("name#", columnInfo.GetExtraInfo("internalcolumnname"));
							// Value
						Request.cB("value#", value);
							// Data type
						Request.cB("format#", string.Concat(columnInfo.GetDataType()));
					}
					}
				}
				catch (System.Exception ex2)
				{
				throw SharePointErrorMessages.CreateException("SharePoint Exception", ExceptionHelper.L(ex2));
				}

				// Exec
				((ContextWrapper)cStatement).Invoke(new UpdateListItemsCommand(), Request);
			}
			else
			{
			// select
			DataTypeConverter.T(null, Connection.dX(), this.rows);
			}
		}

		/// <summary>
		/// Not support </summary>
		/// <returns> select statement </returns>
		public virtual string GetResponseText()
		{
			return "";
		}
		/// <summary>
		/// Add a row </summary>
		/// <param name="cParam">  The Row </param>
		public virtual void ReceiveRow(JsonNodeBuilder cParam)
		{
			rows.Add(cParam);
		}
		/// <summary>
		/// get ROW(Parameter) </summary>
		private ItemList<JsonNodeBuilder> rows = new ItemList<JsonNodeBuilder>();
	}
}
