/*
 * Picks the operation factory for a worksheet operation from connection properties and the parsed
 * query; IXP, for example, takes its Fj operation from the result. With neither ExcelFile nor URI
 * set, it returns IXS. Otherwise, a "Horizontal" or comma-bearing Orientation, a Header containing
 * a comma, or a formula column in the query selects IXX, and everything else gets IXD. The nested
 * DY helper performs the formula-column test.
 */
using System;

using EvdeFen.Sql;

namespace rxo220k
{
	/// <summary>
    /// The control class of query operation executed
    /// </summary>
	internal sealed class IXn
    {
        private readonly EvdeFen.Sql.IDataConnection Connection;
        private readonly EvdeFen.Sql.SqlParser Query;

        /// <summary>
        /// member variable to set
        /// </summary>
        /// <param name="p_Connection">Connection object</param>
        /// <param name="p_Query">Query object</param>
        public IXn(EvdeFen.Sql.IDataConnection p_Connection, EvdeFen.Sql.SqlParser p_Query)
        {
            this.Connection = p_Connection;
            this.Query = p_Query;
        }

        /// <summary>
        /// Returns the query execution processing of the type
        /// </summary>
        /// <returns>The query execution type</returns>
        public IXG GetType()
        {
            string excelFile = Connection.GetConnectionProperty("ExcelFile");
            string uri = Connection.GetConnectionProperty("URI");
            if(WnC.mU(excelFile) && WnC.mU(uri))
            {
                return new IXS();
            }
            else
            {
                string orient = Connection.GetConnectionProperty("Orientation");
                // For example, "Sheet1=horizontal" has no comma, so only the WnC.Ep comparison
                // with "Horizontal" could select IXX for it. "Sheet1=horizontal,Sheet2=vertical"
                // is selected by the comma alone.
                if(WnC.Ep("Horizontal", orient) || (orient != null && orient.IndexOf(",") != -1))
                {
                    return new IXX();
                }
                string header = Connection.GetConnectionProperty("Header");
                if(header != null && header.IndexOf(",") != -1)
                {
                    return new IXX();
                }
                if (Query != null)
                {
                    if (DY.ContainsExtraColumn(Query.GetStatement().GetColumns()))
                    {
                        return new IXX();
                    }
					return new IXD();
                }
            }
            return new IXD();
        }

        /// <summary>
        /// Detects formula columns
        /// </summary>
        internal static class DY
        {

            private static readonly string extraStr = "!RTF";

            public static bool ContainsExtraColumn(EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> cols)
            {
                bool ret = false;
                foreach (EvdeFen.Sql.SqlColumn col in cols)
                {
                    if (col is EvdeFen.Sql.SqlFormulaColumn)
                    {
                        ret = true;
                        break;
                    }
                    // A name ending in "!RTF" counts even when the column is not a
                    // SqlFormulaColumn; the IXE dialect produces SqlFormulaColumn terms from such
                    // names. EndsWith here is case-sensitive, so "x!rtf" does not match.
                    if (col.GetColumnName().EndsWith(extraStr))
                    {
                        ret = true;
                        break;
                    }
                }
                return ret;
            }
        }
    }
}
