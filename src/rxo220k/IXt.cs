/*
 * Runs a data query against one table. FI fills the arguments from FL, copies the paging keys,
 * sets an empty query and adds the table's column lists, then passes them to CY together with the
 * result of K.N().FI(). AddColumnArguments runs before CY, so an unsupported formula column throws
 * before any query is issued.
 */
using System;
using System.Data.CData.Excel;
using EvdeFen.Sql;
namespace rxo220k {
    using EvdeFen.Sql;
    class IXt : IXQ, IXl {
        public void FI(IDn param) {
            V = param;
            IDt arguments = aCz.i();
            FL(arguments);
            CopyPagingArguments(arguments);
            arguments.CR("query", "");
            IXG operation = K.N();
            AddColumnArguments(arguments);
            param.CY(operation.FI(), arguments);
        }
        public string FY() {
            return "";
        }
        /// <summary>
        /// Scans every protocol key and copies only those matching IXQ.a or "rows@next". Each value
        /// is stored under that fixed key name.
        /// </summary>
        private void CopyPagingArguments(IDt arguments) {
            IDt protocol = V.nj();
            string[] keys = protocol.nn();
            for (int index = 0; index < keys.Length; index++) {
                if (WnC.Ep(keys[index], IXQ.a)) {
                    arguments.CR(IXQ.a, protocol.nk(keys[index]));
                }
                else if (WnC.Ep(keys[index], "rows@next")) {
                    arguments.CR("rows@next", protocol.nk(keys[index]));
                }
            }
        }
        /// <summary>
        /// Takes the table from "Table", or from "TableName" if WnC.mU holds for "Table". If
        /// neither gives a table, no column arguments are added.
        /// </summary>
        private void AddColumnArguments(IDt arguments) {
            string table = V.nO("Table");
            if (WnC.mU(table)) {
                table = V.nO("TableName");
            }
            if (!WnC.mU(table)) {
                JWR rtfColumns = new JWR();
                JWR rtfAliases = new JWR();
                JWR internalColumns = new JWR();
                JWR columnTypes = new JWR();
                EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> selectColumns = c.GetSelect().GetColumns();
                ColumnInfo[] columns = Wfy.r((IDataConnection)b, table);
                for (int count = columns.Length, index = 0; index < count; index++) {
                    // Columns whose internal name matches IXQ.a are left out, which keeps that key
                    // out of the column lists.
                    if (!WnC.Ep(IXQ.a, columns[index].GetExtraInfo("internalcolumnname"))) {
                        // A separator goes before every entry except the first, so the two lists
                        // stay the same length. For example, columns A (string) and B (int) give
                        // "A;B" and two types in matching order.
                        if (internalColumns.w() != 0) {
                            internalColumns.zj(";");
                            columnTypes.zj(";");
                        }
                        internalColumns.zj(columns[index].GetExtraInfo("internalcolumnname"));
                        columnTypes.zj(aWI.f(columns[index].GetDataType()));
                    }
                }
                arguments.CR("internalcolumns", internalColumns.ToString());
                arguments.CR("columntypes", columnTypes.ToString());
                // Every formula column in the SELECT list must be RTF applied to exactly one plain
                // column that has an internal name. Any other formula column throws at the end of
                // this block.
                for (int o = 0; o < selectColumns.Size(); o++) {
                    EvdeFen.Sql.SqlColumn column = selectColumns.Get(o);
                    if (column is SqlFormulaColumn) {
                        SqlFormulaColumn formula = (SqlFormulaColumn)column;
                        if (WnC.Ep(column.GetColumnName(), "RTF")) {
                            EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlExpression> parameters = formula.GetParameters();
                            string sourceColumnName;
                            string internalName = null;
                            if (parameters.Size() == 1 && parameters.Get(0) is SqlGeneralColumn) {
                                sourceColumnName = ((SqlGeneralColumn)parameters.Get(0)).GetColumnName();
                                for (int m = 0; m < columns.Length; m++) {
                                    // The match is exact and case-sensitive, and the first
                                    // matching column wins. With no match, internalName stays null
                                    // and the formula is rejected.
                                    if (columns[m].GetColumnName().Equals(sourceColumnName)) {
                                        internalName = columns[m].GetExtraInfo("internalcolumnname");
                                        break;
                                    }
                                }
                                if (!WnC.mU(sourceColumnName) && !WnC.mU(internalName)) {
                                    // Unlike the lists above, each RTF entry ends with a
                                    // separator. One RTF column with internal name C1 and alias R
                                    // gives "C1;" and "R;".
                                    rtfColumns.zj(internalName).zj(";");
                                    rtfAliases.zj(formula.GetAlias()).zj(";");
                                    // The continue statement skips the throw, which is reached
                                    // only when the RTF checks fail.
                                    continue;
                                }
                            }
                        }
                        throw new IDH("ExcelException", "The '" + formula.GetColumnName() + "' is not supported.");
                    }
                }
                // The two RTF arguments are added only when at least one RTF column was accepted.
                if (rtfColumns.w() > 0) {
                    arguments.CR("RTFColumns", rtfColumns.ToString());
                    arguments.CR("RTFMappingColumns", rtfAliases.ToString());
                }
            }
        }
    }
}
