/*
 * Rewrites a parsed SQL statement for the server. Plain columns whose metadata carries an
 * "other:bsonpath" value are replaced by columns named with that path in dotted form. Tables
 * outside nested queries get mTableName as their name, and the old name is passed as the last
 * argument.
 */
using System;
using EvdeFen.Sql;

namespace dgp220t
{

	internal sealed class UxS : SqlModifier
	{
		private readonly string mTableName;
		private readonly ColumnFinder mTableInfo;

		protected internal UxS(ColumnFinder tableInfo, string tbl)
		{
			mTableName = tbl;
			mTableInfo = tableInfo;
		}

		protected override SqlColumn Visit(SqlColumn c)
		{
			if (c is SqlFormulaColumn)
			{
				return base.Visit(c);
			}

			if (c is SqlWildcardColumn)
			{
				return base.Visit(c);
			}

			ColumnInfo info = mTableInfo.A(c.GetColumnName());
			if (info.GetExtraInfo("other:bsonpath") != null)
			{					// Add the BSON path
				string fullName = (String)info.GetExtraInfo("other:bsonpath");
				string name = ToDottedPath(fullName);
				SqlGeneralColumn gCol;
				// A value expression is kept when present; otherwise the alias is kept.
				if (c.GetValueExpr() != null)
				{
					gCol = new SqlGeneralColumn(name, c.GetValueExpr());
				}
				else
				{
					gCol = new SqlGeneralColumn(name, c.GetAlias());
				}

				//Retain Metadata
				SqlColumnMeta colMeta = new SqlColumnMeta(info);
				gCol.SetMetadata(colMeta);
				return gCol;
			}
			else
			{
				return base.Visit(c);
			}
		}

		protected override SqlTable Visit(SqlTable t)
		{
			SqlModifierStatus consS = _statuses.Y();
			// Tables inside a nested query are returned unchanged.
			if (consS != null && consS.Clause == CLAUSE_TYPE.NESTED_QUERY)
			{
				return t;
			}
			SqlTable t1 = new SqlTable(t.GetCatalog(), t.GetSchema(), mTableName, t.GetName());
			return t1;
		}

		private static string ToDottedPath(String fullname)
		{
			// If StringUtil.RJ throws, s stays empty and the path comes out empty.
			object[] s = new Object[0];
			try
			{
				s = StringUtil.RJ(fullname, '.');
			} catch (Exception)
			{
			}

			TextBuffer path = new TextBuffer();
			for (int c = 0; c < s.Length; c++)
			{
				// Pieces equal to "$" are dropped, so for pieces $, a and b only a and b are
				// appended, with "." put before b.
				if (s[c].Equals("$"))
				{
					continue;
				}

				if (path.s() > 0)
				{
					path.Append(".");
				}

				path.Append(s[c]);
			}

			string rs = path.ToString();
			return rs;
		}
	}

}
