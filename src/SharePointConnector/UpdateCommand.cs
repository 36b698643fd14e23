/*
 * Runs an UPDATE against a list. The statement must first pass ValidateStatement, and only if
 * ExecuteBulk declines is a single item updated. That path finds the internal list name and adds
 * numbered name/value/format entries for writable columns. It takes the item id from a read-only
 * key column in Request, then invokes BatchItemOperation. Bulk results arrive through ReceiveRow.
 */
using System.Collections.Generic;
using EvdeFen.Sql;

namespace SharePointConnector
{
	internal class UpdateCommand : CommandBase, ICommand, IConnectionCommand
	{
		/// <summary>
		/// Execute
		/// @param cStatement
		/// </summary>
		public virtual void Execute(ConnectionContext cStatement)
		{

			// Get statement
			Initialize(cStatement);

			// Get Table
			SqlTable iTable = Parser.GetStatement().GetTable();

			// 1. Adapter info
			string canonicalPart = "spsUpdate";

			// 2. ID
			string cId = "";

			// 3. Get List
			string cList = iTable.GetName();

			if (cList == null)
			{
				throw SharePointErrorMessages.CreateException("Update", "The list must be specified.");
			}

			// Validation runs before any lookup, so a non-UPDATE statement or an unevaluable SET
			// value fails early, and errorMessage becomes part of the thrown message.
			if (!ValidateStatement(Parser.GetStatement()))
			{
				string format = "The {0} query is invalid. Error: {1}";
				throw SharePointErrorMessages.CreateException("SharePointException", format, Parser.GetOriginal(), errorMessage);
			}

			if (!ExecuteBulk(canonicalPart, this))
			{
				cStatement.CreateInput();

				// Get internal table name
				string cInternalList = null;
				try
				{
				foreach (TableInfo var in Connection.GetTables(iTable.GetCatalog(), iTable.GetSchema(), null))
					{
						// List names match ignoring case. If no table matches, cInternalList stays
						// null.
						if (var.GetTableName().ToLower().Equals(cList.ToLower()))
						{
							cInternalList = var.GetExtraInfo("internaltablename");
							break;
						}
					}
				}
				catch (System.Exception ex2)
				{
					throw SharePointErrorMessages.CreateException("SharePoint Exception", ExceptionHelper.L(ex2));
				}

				// Internal Name
				Request.cB("list", cInternalList);

				// Lowercased column names taken from comma-separated text built for this
				// statement. Writable columns named here are sent with an empty value instead of
				// their SET value.
				ItemList<string> cValueLists = AttributeMatcher.yJ(StringHelper.Split(this.ColumnBuilder.m(Parser.GetStatement()).ToLower(), ","));

				try
				{
					// Get table metadata
					ColumnInfo[] list = DataTypeConverter.kt(Connection, iTable.GetCatalog(), iTable.GetSchema(), iTable.GetName());

					// Default attribute values
					Request.Remove("name");
					Request.Remove("value");
					Request.Remove("format");

					// Update statement column collection
					SqlCollection<SqlColumn> columns = Parser.GetStatement().GetColumns();

					// column loop
					foreach (ColumnInfo columnInfo in list)
					{
						// Field Name
						string s = columnInfo.GetColumnName();
						// Only writable columns are sent; read-only ones are considered below only
						// as item keys.
						if (!columnInfo.GetIsReadonly())
						{
							// Get new value
							string columnValue = DataTypeConverter.dp(columns, s);

							// Column 
								if (cValueLists.IndexOf(s.ToLower()) != -1)
								{
								Request.cB("name#", columnInfo.GetExtraInfo("internalcolumnname"));
								Request.cB("value#", "");
								Request.cB("format#", string.Concat(columnInfo.GetDataType()));
								}
							else if (columnValue != null)
							{
								// A column whose columnValue is null is left out of the request.
								Request.cB("name#", columnInfo.GetExtraInfo("internalcolumnname"));
								Request.cB("value#", columnValue);
								Request.cB("format#", string.Concat(columnInfo.GetDataType()));
							}
						}
						else if (columnInfo.GetIsKey() && !s.Equals("FileRef"))
						{
							// update key
							if (Request.jlu(s) != null)
							{
								// A read-only key other than FileRef supplies the item id. E.g.
								// UPDATE Tasks SET Title = 'x' WHERE ID = 3 gives itemid 3.
								cId = Request.jlu(s);
							}
							else
							{
						// The surrounding catch wraps this error again.
						throw SharePointErrorMessages.CreateException("Update", "Specify the {0} column  to update data in the {1} table.", s, cList);
							}
						}
					}
				}
				catch (System.Exception ex3)
				{
					throw SharePointErrorMessages.CreateException("SharePoint Exception", ExceptionHelper.L(ex3));
				}

				// Internal Name
				Request.cB("itemid", cId);

				// Exec
				((ContextWrapper)cStatement).Invoke(new BatchItemOperation(), Request);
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
			this.rows.Add(cParam);
		}

		/// <summary>
		/// check  update statement limits </summary>
		/// <param name="a"> the statement </param>
		/// <returns> True if everything's okay, False if it perform update by limits </returns>
		private bool ValidateStatement(SqlStatement a)
		{
			// Reset on every call and set only when validation fails.
			errorMessage = null;

			if (a is SqlUpdateStatement)
			{
				// Each SET column must be a general column whose value expression, if present, is
				// evaluatable. The first violation returns false.
				foreach (SqlColumn column in a.GetColumns())
				{
					if (column is SqlGeneralColumn)
					{
						if (column.GetValueExpr() != null && !column.GetValueExpr().IsEvaluatable())
						{
							errorMessage = ResourceHelper.D(SharePointErrorMessages.Instance, "The value in set clause could not be evaluated.");
							return false;
						}
						continue;
					}
					errorMessage = ResourceHelper.D(SharePointErrorMessages.Instance, "The column in set clause MUST be the general column.");
					return false;
				}
			}
			else
			{
				errorMessage = ResourceHelper.D(SharePointErrorMessages.Instance, "The statement is not an UPDATE statement.");
				return false;
			}

			return true;
		}

		/// <summary>
		/// get ROW(Parameter) </summary>
		private ItemList<JsonNodeBuilder> rows = new ItemList<JsonNodeBuilder>();
		private string errorMessage;
	}
}
