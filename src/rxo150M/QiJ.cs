/*
 * Lists a workbook's sheets: for each index below e() it calls l(index), outputs G() as sheet and
 * calls a.vB(). Custom names are added only when includecustomnames is true.
 */
using System;

namespace rxo150M
{
	internal class QiJ : Qim, Ui
	{
		public string o()
		{
			string a = "<rsb:info desc='Lists the worksheets in a specified Excel workbook.'><input name=version desc='The version of Excel you are using.' default='AUTO' values='AUTO,95,97-2003,2007' /><input name=file desc='The path to the Excel workbook.' required=true/><input name=includecustomnames   desc='determines whether to include the custom names in the result.' default='false'/><output name=sheet               desc='The name of the Excel worksheet. Note that the name ends with $. This is not required when specifying worksheet names to other operations.' required=true/></rsb:info>";
			return a;
		}
		public void h(Hm a)
		{
			if (Qim.G(a))
			{
				Qix workbook = this.f(a);
				bool includeCustomNames = Wo.b(a.us("includecustomnames"), false);
				int sheetCount = workbook.e();
				for (int index = 0; index < sheetCount; index++)
				{
					workbook.l(index);
					a.uc("sheet", workbook.G());
					a.vB();
				}
				if (includeCustomNames)
				{
					string customNames = workbook.p();
					if (!Wo.sE(customNames))
					{
						// Each ';' entry is checked for exactly two '='-separated parts, and only
						// entries whose value lacks Excel's #REF! marker are output.
						string[] entries = Wo.LR(customNames, ";");
						for (int index = 0; index < entries.Length; index++)
						{
							string[] pair = Wo.LR(entries[index], "=");
							if (pair.Length == 2 && !pair[1].Contains("#REF!"))
							{
								a.uc("sheet", pair[0]);
								a.uc("value", pair[1]);
								a.vB();
							}
						}
					}
				}
			}
			else
			{
				throw QiH.Q("ListSheetsException", "This Excel file version is not supported.", new object[] { });
			}
		}
	}
}
