/*
 * Updates one worksheet row. After Qim.G accepts the request, it requires a sheet and a RowId of
 * at least zero, then opens the workbook with D(a, true). It takes a range string from M and falls
 * back to workbook.A() when that string is empty. The workbook, the request, the range and the
 * zero-based row all go to V.
 */
namespace rxo150M
{
	internal class QiT : Qim, Ui
	{
		public string o()
		{
			string a = "<rsb:info desc='Update cells in an Excel worksheet.'><input name=version desc='The version of Excel you are using.' default='AUTO' values='AUTO,95,97-2003,2007' /><input name=file desc='The path to the Excel workbook.' required=true/><input name=sheet desc='The name of the Excel worksheet.' required='true' default='sheet1'/><input name=RowId              desc='The index of the row updated to the document.' required='true'/><input name=cell#           desc='The cells you want to update.' required='true' /><input name=value#          desc='The values you want to set to the range.' required='true' /><input name=allowformula    desc='If true, the cell value starts with equal sign(=) will be treated as formula.' default='true'/><input name=recalculate     desc='If true, the cell formulas that depend on the changed cells will be recalculated. If not, they will be calculated on the first opening in Excel.' default='true'/><input name=Ignorecalcerror desc='If IgnoreCalcError is set to True the provider will ignore any errors that occur due to formula calculation. If this happens the formula result may be unreliable but other data will be accurate.' default='false' /><input name=logfile         desc='The logfile used to log errors occurred during the calculation.' default='' /><output name=file           desc='The name of Excel workbook updated.' /><output name=sheet          desc='The name of the Excel worksheet updated.' /><output name=range          desc='The cell range updated.' /></rsb:info>";
			return a;
		}
		public void h(Hm a)
		{
			if (Qim.G(a))
			{
				string sheet = a.us("sheet");
				if (Wo.sE(sheet))
				{
					throw QiH.Q("UpdateRowException", "You must specify a sheet", new object[] { });
				}
				// -1 is the fallback given to Wo.A, so any case where Wo.A returns it is rejected
				// together with negative values.
				int rowId = Wo.A(a.us("RowId"), -1);
				if (rowId < 0)
				{
					string errorKey = "UpdateRowException";
					string message = "The RowId [{0}] is invalid.";
					object[] args =
					{
						rowId
					};
					throw QiH.Q(errorKey, message, args);
				}
				Qix workbook = this.D(a, true);
				string range = this.M(sheet, workbook);
				// workbook.ev() runs after M has produced the range and before A() may supply the
				// fallback, the same call Qin makes before its own A().
				workbook.ev();
				if (Wo.sE(range))
				{
					range = workbook.A();
				}
				// RowId is one-based, matching QiB, which outputs the reader position plus one, so
				// RowId 5 reaches V as position 4.
				this.V(workbook, a, range, rowId - 1);
			}
			else
			{
				throw QiH.Q("UpdateRowException", "This Excel file version is not supported.", new object[] { });
			}
		}
	}
}
