/*
 * Runs a DELETE against a list. ExecuteBulk is tried first. When it declines, the internal list
 * name is looked up, the key column's value in Request becomes the item id, and
 * UpdateListItemAction is invoked. Rows that the bulk run returns through ReceiveRow are collected
 * in rows and handed on afterwards.
 */
using System.Collections.Generic;
using EvdeFen.Sql;

namespace SharePointConnector
{
	internal class DeleteCommand : CommandBase, ICommand, IConnectionCommand
	{
		/// <summary>
		/// Execute
		/// @param cStatement </summary>
		public virtual void Execute(ConnectionContext cStatement)
		{
			// prepare
			Initialize(cStatement);

			// 1. Get Adapter
			string canonicalPart = "spsDelete";

			// 2. ID
			string cValue = "";

			// 3. Get List
			string cList = Parser.GetStatement().GetTable().GetName();

			// A statement with no table name stops before any lookup.
			if (cList == null)
			{
				throw SharePointErrorMessages.CreateException("Delete", "The list must be specified.");
			}

			if (!ExecuteBulk(canonicalPart, this))
			{
				// Get table
				string cInternalList = null;
				try
				{
					TableInfoList iEByte = new TableInfoList(Connection.GetTables(null, null, null));
					// Get table
					if (iEByte.n(cList))
					{
					cInternalList = iEByte.Qk(cList, "internaltablename");
						AttributeMatcher.Coalesce(iEByte.Qk(cList, "basetemplate"), "");
					}
				}
				catch (System.Exception ex3)
				{
					throw SharePointErrorMessages.CreateException("SharePoint Exception", ExceptionHelper.L(ex3));
				}

				try
				{
				foreach (ColumnInfo var in DataTypeConverter.GetColumnInfos(Connection, cList))
					{
						// Field Name
						string columnName = var.GetColumnName();
						// The first key column decides the item id. E.g. DELETE FROM Tasks WHERE
						// ID = 7 reaches Request through Initialize and gives itemid 7. If that
						// column has no value, it throws, and the catch below wraps that error
						// again.
						if (var.GetIsKey())
						{
							if (Request.jlu(columnName) != null)
							{
								cValue = Request.jlu(columnName);
								break;
							}
						throw SharePointErrorMessages.CreateException("SharePoint Exception", "Specify the {0} to delete data from {1}.", columnName, cList);
						}
					}
				}
				catch (System.Exception ex4)
				{
					throw SharePointErrorMessages.CreateException("SharePoint Exception", ExceptionHelper.L(ex4));
				}

				// Internal Name
				Request.cB("itemid", cValue);

				// Login info
				if (!AttributeMatcher.IsNullOrEmpty(cStatement.GetInput("fileref")))
				{
					Request.cB("fileref", cStatement.GetInput("fileref"));
				}

				// cInternalList stays null unless the table lookup above set it.
				Request.cB("list", cInternalList);
				((ContextWrapper)cStatement).Invoke(new UpdateListItemAction(), Request);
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
