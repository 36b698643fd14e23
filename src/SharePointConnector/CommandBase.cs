/*
 * Shared groundwork for the list insert, update and delete commands. Initialize must run first: it
 * pulls the connection, parser and parameters from the context, builds Request from input and
 * connection settings, copies simple WHERE equalities into it and sets BatchSize. ExecuteBulk then
 * handles statements whose select reads a temporary table. Its rows are translated through
 * LoadColumnMap into batches of per-row attributes and passed to SubmitBatch, which picks the list
 * command for the operation. When ExecuteBulk returns false, the caller takes its own single-item
 * path.
 */
using System;
using System.Collections.Generic;
using EvdeFen.Sql;


namespace SharePointConnector
{
	internal class CommandBase
	{

		protected internal ConnectionContext Context;

		protected internal JsonNodeBuilder Request;

		protected internal ConnectionContext2 Connection;

		protected internal QueryParameterCollection Parameters;

		protected internal SqlParser Parser;

		protected internal ColumnNameFormatter ColumnBuilder;

		/// <summary>
		/// Rows per submitted batch, read from the "batchsize" connection property with 4000 as the
		/// fallback.
		/// </summary>
		protected internal int BatchSize;

		/// <summary>
		/// Initializes a new instance. </summary>
		public CommandBase()
		{
		}

		/// <summary>
		/// Prapare for execution </summary>
		protected internal virtual void Initialize(ConnectionContext cInt)
		{
			// store 
			Context = cInt;

			// Get request param
			Request = cInt.CreateInput();

			// analyze query parameter
			AttributeMatcher.CopyAttributes(cInt.GetInput(), Request, false);

			// get connection from context
			Connection = (ConnectionContext2)cInt.GetObject("connection");

			// Get parser
			Parser = (SqlParser)cInt.GetObject("query");

			// Get parameter
			Parameters = (QueryParameterCollection)cInt.GetObject("parameters");

			// analyze parameter
			ColumnBuilder = new ColumnNameFormatter();

			// set from connection
			SharePointConnectionSettings.ApplySharePointSettings(cInt, Request, Connection);

			// from where clause
			ApplyCriteria(Parser, Request);

			// set preauthenticate to true
			Request.cB("preauthenticate", "true");

			// batch size set
			BatchSize = AttributeMatcher.ParseInt(Connection.GetConnectionProperty("batchsize"), 4000);
			// Out-of-range sizes revert to 4000, so the value always lies between 1 and 4999; e.g.
			// batchsize=6000 becomes 4000 and batchsize=2500 stays.
			if (BatchSize <= 0 || BatchSize > 4999)
			{
				BatchSize = 4000;
			}
		}

		/// <summary> 행 갯수만큼 반복 처리
		/// 
		/// PROCEDURE spsInsert
		/// PROCEDURE spsDelete
		/// PROCEDURE spsUpdate 
		/// </summary>
		protected internal virtual bool ExecuteBulk(string cString, IConnectionCommand cRow)
		{
			// flag turns true only when a select statement was obtained below, even if the
			// temporary table turns out empty.
			bool flag = false;
			SqlQueryStatement statement = null;
			string s = "";
			// cString picks the operation word for SubmitBatch and the parser statement whose
			// select is used. An unrecognized name leaves statement null, so the method returns
			// false. Any "continueonerror" value on the command is carried into Request.
			if (cString.Equals("spsUpdate"))
			{
				s = "update";
				if (!AttributeMatcher.IsNullOrEmpty(((UpdateCommand)cRow).Request.jlu("continueonerror")))
				{
					Request.cB("continueonerror", ((UpdateCommand)cRow).Request.jlu("continueonerror"));
				}
				statement = Parser.GetUpdate().GetSelect();
			}
			else if (cString.Equals("spsDelete"))
			{
				s = "delete";
				if (!AttributeMatcher.IsNullOrEmpty(((DeleteCommand)cRow).Request.jlu("continueonerror")))
				{
					Request.cB("continueonerror", ((DeleteCommand)cRow).Request.jlu("continueonerror"));
				}
				statement = Parser.GetDelete().GetSelect();
			}
			else if (cString.Equals("spsInsert"))
			{
				s = "insert";
				if (!AttributeMatcher.IsNullOrEmpty(((InsertCommand)cRow).Request.jlu("continueonerror")))
				{
					Request.cB("continueonerror", ((InsertCommand)cRow).Request.jlu("continueonerror"));
				}
				statement = Parser.GetInsert().GetSelect();
			}
			if (statement != null)
			{
				flag = true;
				// With UseDisplayNames on, row values are read by the row's lowercased column
				// name; otherwise they are read by the internal column name from the column map.
				bool flag2 = AttributeMatcher.ToBoolean(Connection.GetConnectionProperty("UseDisplayNames"), false);
					string text = "";
					text = statement.GetTableName();
					if (text.Equals(""))
					{
						throw new ProviderException("Unable to determine the name of the temporary table used to perform the bulk operation!");
				}
					string text2 = Parser.GetStatement().GetTableName();
					SqlTable table = Parser.GetStatement().GetTable();
					PropertyDictionary iHByte = LoadColumnMap(table);
					TableStorage iSByte = Connection.dX();
					JsonNodeBuilder[] array2;
					ItemList<string> iSShort;
					JsonNodeBuilder aZq2;
					int iCInt;
					try
					{
						array2 = iSByte.ReadRows(text);
					}
					catch (Exception ex2)
					{
						throw new ConnectorException("", ExceptionHelper.L(ex2));
					}
					try
					{
						// text2 may be replaced by the "internaltablename" lookup on the table
						// list. Any failure during this lookup surfaces as a SharePoint exception.
						TableInfoList iTByte = new TableInfoList(Connection.GetTables(null, null, null));
					if (iTByte.n(text2))
					{
						text2 = iTByte.Qk(text2, "internaltablename");
					}
					}
					catch (Exception ex5)
					{
						throw SharePointErrorMessages.CreateException("SharePoint Exception", ExceptionHelper.L(ex5));
					}

					// set list
					Request.cB("List", text2);

					// Fields and Attributes
					iSShort = new ItemList<string>();
					// aZq2 is the batch being built. It starts as a copy of Request's attributes,
					// so every batch carries the list name and connection settings.
					aZq2 = Context.CreateInput();
					AttributeMatcher.CopyAttributes(Request, aZq2, false);
					iCInt = 0;

					// row loop
					for (int j = 0; j < array2.Length; j++)
					{
						JsonNodeBuilder aZq3 = array2[j];
						// Each row column name is lowercased and looked up in the column map. An
						// unknown name throws, so every temporary-table column must exist in the
						// target list.
						for (int num = 0; num < aZq3.GetNames("*").Length; num++)
						{
							string text3 = aZq3.GetNames("*")[num].ToString().ToLower();
							ColumnDescriptor val = (ColumnDescriptor)iHByte.Get(text3);
							if (val == null)
							{
							throw new ProviderException("The '" + text3 + "' column is not found in table.");
							}
							// iSShort records the columns already described in this batch, so
							// fieldname and format are written once per batch rather than once per
							// row.
							if (!iSShort.Contains(val.ColumnName.ToLower()))
							{
								aZq2.dS("fieldname", val.ColumnName, iSShort.D());
								aZq2.dS("format", string.Concat(val.DataType), iSShort.D());
								iSShort.Add(val.ColumnName.ToLower());
							}
							// Values go under "attr_" plus the lowercased internal column name,
							// paired with iCInt, the row's position in the current batch.
							string name = "attr_" + val.ColumnName.ToLower();
							string jlu = aZq3.jlu(flag2 ? text3 : val.ColumnName);
							// A value equal to NoValueMarker.Value is sent as an empty string.
							if (NoValueMarker.Value == jlu)
							{
								aZq2.dS(name, "", iCInt);
							}
							else
							{
								aZq2.dS(name, jlu, iCInt);
							}
						}
						iCInt++;
						// A full batch gets its itemcount and is sent. E.g. 9000 rows with
						// BatchSize 4000 go out as 4000, 4000 and then a final 1000 after the
						// loop.
						if (iCInt == BatchSize)
						{
							aZq2.cB("itemcount", string.Concat(iCInt));
							SubmitBatch(s, aZq2, cRow);
							iCInt = 0;
							// Reset for the next batch: the column list is emptied, aZq2 is
							// cleared with Remove("*") and refilled from Request. Without this,
							// the previous batch's columns and values would be sent again.
							iSShort = new ItemList<string>();
							aZq2.Remove("*");
							AttributeMatcher.CopyAttributes(Request, aZq2, false);
						}
					}
					// The last partial batch is sent only if it holds at least one row, so an
					// empty temporary table sends nothing.
					if (iCInt > 0)
					{
						aZq2.cB("itemcount", string.Concat(iCInt));
						SubmitBatch(s, aZq2, cRow);
					}
					ResultList.Clear();
				}
				return flag;
		}
		/// <summary>
		/// Execute statement </summary>
		private void SubmitBatch(string operation, JsonNodeBuilder batch, IConnectionCommand receiver)
		{
			// Insert batches are sent unchanged. Update and delete batches first set "itemid" to
			// "placeholder". Any other operation sends nothing.
			if (operation.Equals("insert")) // Insert
			{
				((ContextWrapper)Context).ExecuteCommand(new UpdateListItemsCommand(), batch, receiver);
			}
			else if (operation.Equals("update")) // Update
			{
				batch.cB("itemid", "placeholder");
				((ContextWrapper)Context).ExecuteCommand(new BatchItemOperation(), batch, receiver);
			}
			else if (operation.Equals("delete")) // Delete
			{
				batch.cB("itemid", "placeholder");
				((ContextWrapper)Context).ExecuteCommand(new UpdateListItemAction(), batch, receiver);
			}
		}
		/// <summary>
		/// Get table column infos and return
		/// @param cTableInfo </summary>
		/// <returns> table column info </returns>
		protected internal PropertyDictionary LoadColumnMap(SqlTable a)
		{
			// Maps each lowercased column name to its "internalcolumnname" and data type. Failures
			// are rethrown as SharePoint exceptions.
			PropertyDictionary hashtable = new PropertyDictionary();
			string name = a.GetName();
			string catalog = a.GetCatalog();
			string schema = a.GetSchema();
			try
			{
				foreach (ColumnInfo columnInfo in DataTypeConverter.kt(Connection, catalog, schema, name))
				{
					string columnName = columnInfo.GetColumnName();
					ColumnDescriptor hashtable2 = new ColumnDescriptor(columnInfo.GetExtraInfo("internalcolumnname"), columnInfo.GetDataType());
					hashtable.J(columnName.ToLower(), hashtable2);
				}
				return hashtable;
			}
			catch (Exception ex)
			{
				throw SharePointErrorMessages.CreateException("SharePoint Exception", ExceptionHelper.L(ex));
			}
		}

		/// <summary>
		/// Analyze the criteria in the select statement of query.
		/// </summary>
		/// <param name="parser"> the SqlParser object </param>
		/// <param name="query"> the query </param>
		public static void ApplyCriteria(SqlParser parser, JsonNodeBuilder query)
		{
			if (parser == null)
			{
				return;
			}
			SqlStatement statement = parser.GetStatement();
			if (statement != null)
			{
				AnalyzeCondition(statement.GetCriteria(), query);
			}
		}

		/// <summary>
		/// Analyze the confition node.
		/// </summary>
		/// <param name="node"> the confition node </param>
		/// <param name="query"> the query </param>
		private static void AnalyzeCondition(SqlConditionNode node, JsonNodeBuilder query)
		{
			// Only column = literal comparisons are copied, as name and value string; e.g. WHERE
			// ID = 5 AND Title = 'x' yields ID "5" and Title "x".
			if (node is SqlCriteria)
			{
				SqlCriteria criteria = (SqlCriteria)node;

				//  演算子が＝の場合
				if (criteria.GetOperator() == ComparisonType.EQUAL)
				{
					//  左辺が列名の場合
					if (criteria.GetLeft() is SqlGeneralColumn && criteria.GetRight() is SqlValueExpression)
					{
						//  列名、値を取得
						SqlGeneralColumn column = ((SqlGeneralColumn)criteria.GetLeft());
						string value = ((SqlValueExpression)criteria.GetRight()).Evaluate().GetValueAsString("");

						//  クエリに条件を格納
						//  単純にStringとして格納する
						query.cB(column.GetColumnName(), value);
					}
				}
			}
			else if (node is SqlCondition)
			{
				SqlCondition condition = (SqlCondition)node;
				// Recursion follows AND only, so WHERE ID = 5 OR ID = 6 adds nothing.
				if (condition.GetLogicOp() == SqlLogicalOperator.And)
				{
					if (condition.GetLeft() is SqlConditionNode)
					{
						AnalyzeCondition((SqlConditionNode)condition.GetLeft(), query);
					}
					if (condition.GetRight() is SqlConditionNode)
					{
						AnalyzeCondition((SqlConditionNode)condition.GetRight(), query);
					}
				}
				//  演算子がORの場合は無視する
			}
		}
		/// <summary>
		/// Result list. </summary>
		protected internal ObjectList ResultList = new ObjectList();
		/// <summary>
		/// Internal column name and numeric data type, written as fieldname and format in bulk
		/// batches.
		/// </summary>
		internal sealed class ColumnDescriptor
		{
			public string ColumnName;
			public int DataType;
			public ColumnDescriptor(string ciString, int ciInt)
			{
				ColumnName = ciString;
				DataType = ciInt;
			}
		}
	}
}
