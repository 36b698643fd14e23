/*
 * Lets the SQL parser read a term such as "Notes!RTF". An unquoted name containing '!' becomes a
 * formula column when the text after the first '!' matches "RTF" under WnC.Ep. The text before the
 * '!' serves as both the catalog name and the sole argument column. Every other term returns null.
 */
using System;

using EvdeFen.Sql;

namespace rxo220k
{
	/// <summary>
    /// Dialect class definitions
    /// </summary>
	internal class IXE : EvdeFen.Sql.Dialect
    {
        // Extra def
        public override EvdeFen.Sql.SqlExpression ReadTerm(EvdeFen.Sql.SqlTokenizer tokenizer)
        {
            EvdeFen.Sql.SqlToken t = tokenizer.LookaheadToken2();

            if ((t.Kind == EvdeFen.Sql.SqlToken.TOKEN_UNQUOTED_NAME) && t.Value.Contains("!")) {
                tokenizer.NextToken();
                string orgname = t.Value;
                int offpos = orgname.IndexOf('!');

                string catName = JIt.o(orgname, 0, offpos);
				string funcName = JIt.K(orgname, offpos + 1);

				if (WnC.Ep(funcName, "RTF")) {
					EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlExpression> expCols = new EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlExpression>();
					expCols.Add(new EvdeFen.Sql.SqlGeneralColumn(catName));

                    return new EvdeFen.Sql.SqlFormulaColumn(funcName, catName, expCols);
			    }

            }

			return null;
        }
    }
}
