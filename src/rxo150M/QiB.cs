/*
 * Runs a paged query over one worksheet and writes each row with a one-based row id ahead of the
 * column values, using a QiW reader obtained from O; when Qim.G(a) is false it throws instead.
 * Columns are mapped with rowid at slot 0 and each lowercased sheet column after it. When a page
 * fills, its last row also carries its reader position under rows@next. A later call passes that
 * value back, and vZ resumes reading after that row. C is called before the first page, and again
 * only once all rows have been read.
 */
using System;

namespace rxo150M
{
	internal class QiB : Qim, Ui
	{
		internal static byte[] WP;
		public string o()
		{
			string a = "<rsb:info desc='Queries the specified Excel worksheet.'><input name=version desc='The version of Excel you are using.' default='AUTO' values='AUTO,95,97-2003,2007' /><input name=file desc='The path to the Excel workbook.' required=true/><input name=sheet desc='The name of the Excel worksheet.' required='true' default='sheet1'/><input name=connectionId    desc='The connection ID<input name=query           desc='The SQL query.' required=true /><input name=param#          desc='Query parameters, if the query calls for any. Parameters are positional and designated in the query with &apos;?&apos;.' /><input name=recalculate     desc='If true, recalcuates the formulas and saves the result before returning values.' default='false'/><input name=Ignorecalcerror desc='If IgnoreCalcError is set to True the provider will ignore any errors that occur due to formula calculation. If this happens the formula result may be unreliable but other data will be accurate.' default='false' /><input name=logfile         desc='The logfile used to log errors occurred during the calculation.' default='' /><output name=*              desc='Dependent on the content of the sheet and the query specified. If column headers are present they will be used to name the output attributes.' /><output name=meta:row       desc='The index of the row in the excel document.'/></rsb:info>";
			return a;
		}
		public void h(Hm a)
		{
			if (Qim.G(a))
			{
				string sheet = a.us("sheet");
				if (Wo.sE(sheet))
				{
					throw QiH.Q("QueryException", "You must specify a sheet", new object[] { });
				}
				int pageSize = Wo.A(a.us("pagesize"), 100);
				int limit = Wo.A(a.us("limit"), -1);
				string criteria = a.us("criteria");
				string orderBy = a.us("orderby");
				// Criteria or orderby require SupportEnhancedSQL, and the limit then drops to -1
				// so the loop never stops on row count.
				if (!(Wo.sE(criteria) && Wo.sE(orderBy)))
				{
					bool supportEnhancedSql = Wo.b(a.us("SupportEnhancedSQL"), false);
					if (!supportEnhancedSql)
					{
						throw QiH.Q("QueryException", "Enable SupportEnhancedSQL to support queries.", new object[] { });
					}
					limit = -1;
				}
				int nextRow = Wo.A(a.us("rows@next"), -1);
				if (nextRow < 0)
				{
					C(sheet, a);
				}
				QiW reader = O(sheet, a);
				if (nextRow >= 0)
				{
					reader.vZ(nextRow);
				}
				PG table = a.vj();
				table.vX(true);
				oP columns = new oP();
				columns.i("rowid", 0);
				string[] columnNames = reader.k();
				for (int index = 0; index < columnNames.Length; index++)
				{
					columns.i(columnNames[index].ToLower(), index + 1);
				}
				table.vB((System.Collections.Hashtable)columns);
				bool completed = true;
				int columnCount = columnNames.Length;
				while (reader.vP(true))
				{
					int rowIndex = reader.J();
					oV values = new oV();
					values.Add((rowIndex + 1).ToString());
					for (int index = 0; index < columnCount; index++)
					{
						values.Add(reader.va(index));
					}
					// x() counts rows returned by vP, so with pageSize 100 the 100th row adds
					// rows@next holding its rowIndex and marks the page incomplete.
					if (reader.x() % pageSize == 0)
					{
						columns.i("rows@next", columns.l());
						values.Add(rowIndex.ToString());
						completed = false;
						table.vB((System.Collections.Hashtable)columns);
					}
					table.vL(values);
					a.vB();
					// Stops after a filled page or once x() reaches a positive limit; with limit 5
					// the fifth row ends the loop.
					if (!(completed && (limit <= 0 || limit > reader.x())))
					{
						break;
					}
				}
				if (completed)
				{
					C(sheet, a);
				}
			}
			else
			{
				throw QiH.Q("QueryException", "This Excel file version is not supported.", new object[] { });
			}
		}
	}
}
