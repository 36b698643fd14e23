using EvdeFen.Sql;

namespace dgp220t
{
	/// <summary>
	/// Builds one projection per selected column, keeping each column's position.
	/// </summary>
	internal sealed class UNk
	{
		public readonly UUz[] E;

		private UNk(UUz[] projects)
		{
			E = projects;
		}

		public static UNk H(SqlStatement sel, EngineSettings mDoc)
		{
			UUz[] projects = new UUz[sel.GetColumns().Size()];
			for (int i = 0; i < projects.Length; i++)
			{
				SqlColumn col = sel.GetColumns().Get(i);

				UUz projN = null;
				// The DOCUMENT formula projects the whole document, from "$ROOT".
				if (col is SqlFormulaColumn && bm.wQ("DOCUMENT", col.GetColumnName()))
				{
					projN = new UUz();
					projN.cqz = "$ROOT";
					projN.cra = i;
					projN.x = true;
					projN.H = col.GetAlias();
				}
				else
				{
					projN = UUz.e(col.GetColumnName(), col.GetAlias(), ",", mDoc.cpx[0]);
					projN.cra = i;
				}

				projects[i] = projN;
			}

			UNk pg = new UNk(projects);

			return pg;
		}
	}

}
