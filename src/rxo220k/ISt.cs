/*
 * Updates existing rows of a sheet. For each value attribute, the row comes from the rowid value
 * at the same index through IyS.u, and the listed cells, values and types go to v. Recalculation,
 * saving, output and closing follow the same steps as the append in ISB, but no rows are inserted.
 */
namespace rxo220k {
/**
 * Modify a row in the Excel file
 */
    class ISt:IyS,IXl{
        public string FY(){
            return "";
        }

        public void FI(IDn input){
            if(!IyS.c(input)){
                throw Iym.l("UpdateRowException", "This Excel file version is not supported.");
            }
            Iyo.q("sheet",input);
            string sheetName=input.nO("sheet");
            bool allowFormula=WnC.Ef(input.nO("allowformula"),true);
            IyP options=IyS.w(input);
            ISP proxy=null;
            try{
                proxy=ISo.H(options,false);
                proxy.y();
                ISm sheet=IyS.u(proxy,sheetName);
                ISf range=sheet.K();
                Iyo.t("cell",input.nj());
                int[] cells=IyS.B(sheet,IyS.a(input,"cell"));
                string[] dataTypes=IyS.a(input,"dataType");
                if(cells.Length==0){
                    throw Iym.l("CoreException", "No cells specified");
                }
                string[] valueAttrs=IyS.a(input,"RowValueAttr");
                if(valueAttrs.Length==0){
                    valueAttrs=new string[]{"value"};
                    Iyo.t("value",input.nj());
                }
                int i=0;
                while(i<valueAttrs.Length){
                    string[] values=IyS.a(input,valueAttrs[i]);
                    if(cells.Length!=values.Length){
                        throw Iym.l("CoreException", "The cells and values must match.");
                    }
                    // Rowid values are read by index, so the i-th value attribute updates the row
                    // named by the i-th rowid; WnC.EC is given -1 for this read.
                    int rowId=WnC.EC(input.CQ("rowid",i),-1);
                    int row=IyS.u(rowId);
                    v(range,row,cells,values,dataTypes,allowFormula);
                    // RowId# echoes the rowid as received rather than a value recomputed from row.
                    input.CO("RowId#",string.Concat(rowId));
                    i++;
                }
                if(WnC.Ef(input.nO("recalculate"),true)){
                    proxy.g();
                }
                if(WnC.Ef(input.nO("CloseFile"),false)){
                    proxy.UG(true);
                }else{
                    proxy.UC(true);
                }
                input.CO("file",options.dtr);
                input.CO("sheet",sheet.d());
                input.CO("range",sheet.g());
                input.CX("Updated workbook: " + options.dtr, "Cell updated in " + sheet.d());
            }finally{
                // Proxies under a cached handle stay open for later calls.
                if(proxy!=null&&!ISo.e(options.A)){
                    proxy.u();
                }
            }
        }
    }
}
