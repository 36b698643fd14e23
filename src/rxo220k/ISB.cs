/*
 * Appends value rows to a worksheet. It checks the input, gets a proxy from ISo, opens it, and
 * resolves the sheet and its data range. It then picks a target row and passes the listed cells,
 * values and data types to v once per value attribute. Afterwards it recalculates unless turned
 * off, and either calls UG(true) on the proxy now or has the proxy do so when it closes. It
 * reports file, sheet and range, and the finally block closes the proxy only when no cached handle
 * holds it.
 */
namespace rxo220k {
/**
 * Adds rows to a sheet in the Excel file
 */
    class ISB:IyS,IXl{
        public string FY(){
            return "";
        }

        public void FI(IDn input){
            if(!IyS.c(input)){
                throw Iym.l("AppendException", "This Excel file version is not supported.");
            }
            string sheetName=input.nO("sheet");
            if(WnC.mU(sheetName)){
                throw Iym.l("AppendException", "You must specify a sheet");
            }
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
                    throw Iym.l("AppendException", "No cells specified");
                }
                int rowId=WnC.EC(input.nO("rowid"),-1);
                int row;
                // With no rowid the target is the row after X.T. When Fb reports that the range
                // has no data rows, X.T already is the first data row, so writing starts there.
                // Example: with X.T at 10 and Fb false, the row is 11.
                if(rowId==-1){
                    if(range.Fb()){
                        row=range.X.T;
                    }else{
                        row=range.X.T+1;
                    }
                }else{
                    row=IyS.u(rowId);
                    // An explicit rowid inserts fresh rows at the target first: one per
                    // RowValueAttr entry, and at least one for the single default value attribute.
                    // The loop below then fills row, row+1 and so on.
                    range.Im(row,System.Math.Max(1,IyS.a(input,"RowValueAttr").Length));
                }
                string[] valueAttrs=IyS.a(input,"RowValueAttr");
                if(valueAttrs.Length==0){
                    valueAttrs=new string[]{"value"};
                    Iyo.t("value",input.nj());
                }
                int i=0;
                while(i<valueAttrs.Length){
                    string[] values=IyS.a(input,valueAttrs[i]);
                    // Every value attribute must supply exactly one value per listed cell; a
                    // mismatch throws before that row is written.
                    if(cells.Length!=values.Length){
                        throw Iym.l("AppendException", "The cells and values must match.");
                    }
                    v(range,row,cells,values,dataTypes,allowFormula);
                    input.CO("RowId#",IyS.r(row).ToString());
                    row++;
                    i++;
                }
                if(WnC.Ef(input.nO("recalculate"),true)){
                    proxy.g();
                }
                // CloseFile calls UG(true) on the proxy at once. Otherwise UC(true) sets
                // saveOnClose, so the proxy's u calls UG(true) when it closes.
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
                // A proxy registered under a cached handle stays open for later calls; ISo.t
                // closes and forgets it.
                if(proxy!=null&&!ISo.e(options.A)){
                    proxy.u();
                }
            }
        }
    }
}
