/*
 * Turns each column of a SQL statement into a FieldPathNode and stores them in E in column order,
 * with ColumnIndex set to the column's position. Build is the only way to get an instance.
 */
using EvdeFen.Sql;

namespace dgp220t
{
	internal sealed class ColumnProjections
	{
		public readonly FieldPathNode[] E;

		private ColumnProjections(FieldPathNode[] projects)
		{
			E = projects;
		}

		public static ColumnProjections Build(SqlStatement sel, EngineSettings mDoc)
		{
			FieldPathNode[] projects = new FieldPathNode[sel.GetColumns().Size()];
			for (int i = 0; i < projects.Length; i++)
			{
				SqlColumn col = sel.GetColumns().Get(i);

				FieldPathNode projN = null;
				// A formula column that StringUtil.wQ pairs with "DOCUMENT" becomes a "$ROOT" node
				// that keeps the column's alias; every other column goes through FieldPathNode.e.
				if (col is SqlFormulaColumn && StringUtil.wQ("DOCUMENT", col.GetColumnName()))
				{
					projN = new FieldPathNode();
					projN.Name = "$ROOT";
					projN.ColumnIndex = i;
					projN.x = true;
					projN.Alias = col.GetAlias();
				}
				else
				{
					projN = FieldPathNode.e(col.GetColumnName(), col.GetAlias(), ",", mDoc.cpx[0]);
					projN.ColumnIndex = i;
				}

				projects[i] = projN;
			}

			return new ColumnProjections(projects);
		}
	}

}
