/*
 * Answers a query against one sheet in one of two modes. When input attributes start with map:,
 * each holds a range, or a name resolved through o. That range's cells are written as indexed
 * values into a single result row. Otherwise WriteRows pages through the sheet's data range,
 * emitting one result row per non-blank row with a rowid and a value per column. The proxy comes
 * from ISo.y with reload off and is closed at the end unless a cached handle holds it.
 */
using System;

namespace rxo220k {
/**
 * Returns the rows in an Excel file.
 * The Range argument will specify the range, eg Sheet1!A1:C10, or if using the Table Input Method, a table name, eg Table1
 */
    class ISl:IyS,IXl{
        public string FY(){
            return "";
        }

        public void FI(IDn input){
            if(!IyS.c(input)){
                throw Iym.l("QueryException", "This Excel file version is not supported.");
            }
            string sheetName=input.nO("sheet");
            if(WnC.mU(sheetName)){
                throw Iym.l("QueryException", "You must specify a sheet");
            }
            IyP options=IyS.w(input);
            ISP proxy=null;
            try{
                proxy=ISo.y(options,false,false);
                proxy.y();
                ISm sheet=IyS.u(proxy,sheetName);
                Jlf mappings=GetMappings(input);
                if(mappings.N()>0){
                    WriteMappings(input,proxy,sheet,mappings);
                }else{
                    WriteRows(input,sheet);
                }
            }finally{
                if(proxy!=null&&!ISo.e(options.A)){
                    proxy.u();
                }
            }
        }

        private Jlf GetMappings(IDn input){
            string[] names=input.nj().nF("*");
            Jlf mappings=new Jlf();
            int i=0;
            while(i<names.Length){
                if(names[i].StartsWith("map:")){
                    mappings.Add((object)names[i]);
                }
                i++;
            }
            return mappings;
        }

        private void WriteMappings(IDn input,ISP proxy,ISm sheet,Jlf mappings){
            int i=0;
            while(i<mappings.N()){
                string name=(string)mappings.y(i);
                string range=input.nO(name);
                name=JIt.K(name,"map:".Length);
                if(WnC.mU(range)){
                    i++;
                    continue;
                }
                // A value with no colon is passed through o, which looks it up with the proxy's
                // Uh.
                if(range.IndexOf(":")<0){
                    range=o(range,proxy);
                }
                // Setting the range on the cached sheet wrapper clears its loaded state, so K
                // rebuilds the cells for this mapping. The wrapper keeps that range afterwards.
                sheet.J(range);
                ISf cells=sheet.K();
                sheet.o();
                if(!cells.X.M()){
                    int index=0;
                    // Cells go out row by row with one running index, so a two by two range yields
                    // indexes 0 to 3. All mappings land on the one result row flushed after the
                    // loop.
                    for(int row=cells.X.v;row<=cells.X.T;row++){
                        cells.Fz(row);
                        for(int column=cells.X.H;column<=cells.X.D;column++){
                            cells.Um(column);
                            input.XC(name,cells.UP(null),index);
                            index++;
                        }
                    }
                }
                i++;
            }
            input.ns();
        }

        private void WriteRows(IDn input,ISm sheet){
            int pageSize=WnC.EC(input.nO("count"),100);
            int limit=WnC.EC(input.nO("limit"),int.MaxValue);
            int nextRow=WnC.EC(input.nO("rows@next"),-1);
            string criteria=input.nO("criteria");
            string orderBy=input.nO("orderby");
            bool showEmptyRows=WnC.Ef(input.nO("ShowEmptyRows"),false);
            // criteria or orderby throw unless WnC.Ef returns true for SupportEnhancedSQL, and the
            // limit is then lifted.
            if(!WnC.mU(criteria)||!WnC.mU(orderBy)){
                if(!WnC.Ef(input.nO("SupportEnhancedSQL"),false)){
                    throw Iym.l("QueryException", "Enable SupportEnhancedSQL to support queries.");
                }
                limit=int.MaxValue;
            }
            string[] columns,types,rtfColumns;
            if(WnC.mU(input.nO("internalcolumns"))){
                JlH<ISa> headers=IyS.p(input,sheet.d());
                int columnCount=headers.H();
                columns=new string[columnCount];
                types=new string[columnCount];
                for(int i=0;i<headers.H();i++){
                    columns[i]=headers.p(i).K;
                    types[i]=headers.p(i).R;
                }
            }else{
                columns=WnC.CH(input.nO("internalcolumns"),";");
                types=WnC.CH(input.nO("columntypes"),";");
            }
            rtfColumns=IyS.e(columns,input.nO("rtfcolumns"),input.nO("rtfmappingcolumns"));
            sheet.o();
            ISf cells=sheet.K();
            int count=0;
            int total=0;
            // Resuming at rows@next counts the skipped rows toward the limit. Example: with X.v 1
            // and rows@next 101, total starts at 100.
            if(nextRow>0){
                total+=nextRow-cells.X.v;
                cells.Fz(nextRow);
            }
            int row=cells.Um();
            bool empty=true;
            do{
                // A row is flushed only when the cursor first enters a later row, after all of its
                // cells have set their values.
                if(row!=cells.Um()){
                    if(count==pageSize||total>=limit){
                        break;
                    }
                    if(empty){
                        // With ShowEmptyRows, each row from the blank one up to the cursor row
                        // gets a result row holding only a rowid, stopping at the page size or the
                        // limit. Without it, blank rows are skipped.
                        if(row<cells.Um()&showEmptyRows){
                            do{
                                input.CO("rowid",IyS.r(row).ToString());
                                input.ns();
                                row++;
                                count++;
                                total++;
                                if(row==cells.Um()||count==pageSize){
                                    break;
                                }
                            }while(total<limit);
                        }else{
                            row=cells.Um();
                        }
                    }else{
                        empty=true;
                        count++;
                        total++;
                        input.CO("rowid",IyS.r(row).ToString());
                        row=cells.Um();
                        // When this row fills the page and the limit allows more, the cursor row
                        // is reported as rows@next and nextrow. Example: a page of 2 over data
                        // rows 1 to 5 stops after row 2 with rows@next 3.
                        if(count==pageSize&&limit>total){
                            input.CO("rows@next",cells.Um().ToString());
                            input.CO("nextrow",cells.Um().ToString());
                        }
                        input.ns();
                    }
                }
                string value;
                int columnIndex=cells.Fz()-cells.X.H;
                // A column with no rtf entry reads UP with its type. One whose rtf entry passes
                // WnC.Ep against its own name takes FE instead. Any other column also writes FE
                // under the rtf name, and UP under its own.
                if(rtfColumns[columnIndex]==null){
                    value=cells.UP(types[columnIndex]);
                }else{
                    if(WnC.Ep(rtfColumns[columnIndex],columns[columnIndex])){
                        value=cells.FE();
                    }else{
                        input.CO(rtfColumns[columnIndex],cells.FE());
                        value=cells.UP(types[columnIndex]);
                    }
                }
                // A row stays empty only while WnC.mU holds for every value read in it.
                if(empty){
                    empty=WnC.mU(value);
                }
                input.CO(columns[columnIndex],value);
            }while(cells.FD());
            // FD moves the cursor row past the last row when it wraps off the end, so row differs
            // from cells.Um(). The pending last row is flushed here if it is non-blank and the
            // page and limit allow.
            if(!empty&row!=cells.Um()&count<pageSize&total<limit){
                count++;
                total++;
                input.CO("rowid",IyS.r(row).ToString());
                if(count==pageSize&&limit>total){
                    input.CO("rows@next",cells.Um().ToString());
                    input.CO("nextrow",cells.Um().ToString());
                }
                input.ns();
            }
        }

        /// <summary>
        /// When the reference from Uh contains ! after its first character, the result is JIt.K
        /// from the position after it, with every $ removed. Otherwise the name comes back
        /// unchanged.
        /// </summary>
        protected string o(string name,ISP proxy){
            int index=-1;
            string reference=proxy.Uh(name);
            if(!WnC.mU(reference)){
                index=reference.IndexOf("!");
                if(index>0){
                    return JIt.K(reference,index+1).Replace("$","");
                }
            }
            return name;
        }
    }
}
