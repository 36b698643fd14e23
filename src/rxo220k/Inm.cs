namespace rxo220k
{
	/// <summary>
	/// Implementation of the delete field operation.
	/// </summary>
	internal class Inm : IXl, WBz
	{
		private IDn runtime;
		private string columnName = "";
		private string listName = "";
		private bool columnFound = false;
		private bool listFound = false;
		private bool readingLists = true;
		internal azI W;
		private bool readingColumns = false;

		public void FI(IDn sh)
		{
			runtime = sh;
			W = new azI(this);
			avf.N(sh, W);

			listName = sh.nO("list");
			columnName = sh.nO("ColumnName");

			// to avoid the exceptions handling while reading the response.
			W.BB(this);

			W.K();
			if (!listFound)
			{
				throw IfK.M("500", "The list {0} was not found.", listName);
			}

			readingLists = false;
			// must be after getting the list schema, delete operation will fail if the column blank.
			readingColumns = true;

			W.c(listName);
			if (!columnFound)
			{
				throw IfK.M("500", "The {0} column is not found.", columnName);
			}
			readingColumns = false;

			W.q();
			W.o(0, columnName);
			W.e(0, columnName);

			// Passing an invisible character to get round the error when it is passed blank in the UpdateList operation, but the Name must not be blank to perform the delete operation.
			W.B(0, 1);

			W.BC("/Envelope/Body/UpdateListResponse/UpdateListResult/Results/DeleteFields");

			try
			{
				W.J(listName);
			}
			catch (avI spe)
			{
				avf.y(sh, W, spe);
				avf.w(sh, spe);
			}
			catch (IDH df)
			{
				avf.y(sh, W, df);
				throw;
			}
		}

		public string FY()
		{
			return null;
		}

		public void UG(IDn sh)
		{
			IDt xa = sh.nW();
			if (readingLists)
			{
				if (!listFound && WnC.Ep(listName, xa.nk("title")))
				{
					listFound = true;
				}
			}
			else if (readingColumns)
			{
				if (!columnFound && WnC.iG(WnC.Es(xa.nk("colname"), xa.nk("displayname")), columnName, true))
				{
					columnFound = true;
				}
			}
			else
			{
				columnFound = WnC.iG(xa.nk("method.errortext"), "failed", true);

				xa.nU("*");
				xa.nE(new Jlz());

				if (columnFound)
				{
					sh.CO("Result", "Failed");
				}
				else
				{
					sh.CO("Result", "Success");
				}
				sh.ns();
			}
		}
	}
}
