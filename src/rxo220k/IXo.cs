/*
 * Lists the tables of the source as rows in V, after Wfy.EW allows the call. It builds arguments
 * with an optional TableName filter and custom names switched on, then passes them to XI along
 * with this object as the IDy receiver. nP turns each argument set it receives into one row. A row
 * is then added for each DefineTableName value, and the base catalog and schema names are set
 * last.
 */
using System.Data.CData.Excel;
using EvdeFen.Sql;
namespace rxo220k {
    using EvdeFen.Sql;
    class IXo : IXQ, IXl, IDy {
        public string FY() {
            return "";
        }
        public void FI(IDn param) {
            if (!Wfy.EW(param)) {
                return;
            }
            V = param;
            IDt arguments = aCz.i();
            FL(arguments);
            string tableName = V.nO("TableName");
            // The filter is passed on only when WnC.mU rejects the name; otherwise no TableName
            // argument is sent.
            if (!WnC.mU(tableName)) {
                arguments.CR("TableName", tableName);
            }
            arguments.CR("includecustomnames", "true");
            ((aHU)(object)V).XI(new ISR(), arguments, this);
            for (int count = arguments.nn("DefineTableName"), index = 0; index < count; index++) {
                string definedTableName = arguments.CA("DefineTableName", index);
                V.CO("tablename", definedTableName);
                V.CO("TableType", "TABLE");
                V.CO("description", "Retrieve data from the \"" + definedTableName + "\" defined table.");
                V.ns();
            }
            // These two values are set after the final ns() call, so they are not part of any row
            // written above.
            V.CO("BaseCatalogName", b.GetCatalogName());
            V.CO("BaseSchemaName", b.GetSchemaName());
        }
        public void nP(IDt arguments) {
            string sheet = arguments.nk("sheet");
            V.CO("tablename", sheet);
            V.CO("TableType", "TABLE");
            V.CO("ishidden", "" + WnC.Ef(arguments.nk("ishidden"), false));
            string range = arguments.nk("value");
            // When WnC.mU holds for the value, the entry is described as a sheet; otherwise it is
            // described as a named range together with its range text.
            if (WnC.mU(range)) {
                V.CO("description", "Retrieve data from the \"" + sheet + "\" sheet. ");
            }
            else {
                V.CO("description", "Retrieve data from the \"" + sheet + "\" named range. The range is \"" + range + "\"");
            }
            V.ns();
        }
    }
}
