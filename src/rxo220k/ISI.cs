/*
 * Reports the column layout of a sheet as result rows: a fixed read-only RowId key first, then one
 * row per header entry from IyS.p with display name, internal name and type. Names from the
 * comma-separated headernames input replace header names by position. A name for which WnC.mU
 * holds falls back to its internal name.
 */
using System;

namespace rxo220k {
/**
 * Returns the header information
 * The Range argument will specify the range, eg Sheet1!A1:C10, or if using the Table Input Method, a table name, eg Table1
 */
    class ISI:IyS,IXl{
        public string FY(){
            return "";
        }

        public void FI(IDn input){
            if(!IyS.c(input)){
                throw Iym.l("GetHeaderException", "This Excel file version is not supported.");
            }
            string sheetName=input.nO("sheet");
            if(WnC.mU(sheetName)){
                throw Iym.l("GetHeaderException", "You must specify a sheet");
            }
            JlH<ISa> headers=IyS.p(input,sheetName);
            string[] names=new string[headers.H()];
            string[] internalNames=new string[headers.H()];
            string[] types=new string[headers.H()];
            string[] headerNames=new string[0];
            string headerNamesText=input.nO("headernames");
            if(!WnC.mU(headerNamesText)){
                headerNames=WnC.CH(headerNamesText,",");
            }
            string[] allNames;
            int i=0;
            while(i<headers.H()){
                ISa header=headers.p(i);
                // Example: headernames "Id,Total" over three headers names the first two Id and
                // Total, and the third keeps the name read from its header.
                if(i<headerNames.Length){
                    names[i]=headerNames[i];
                }else{
                    names[i]=header.d;
                }
                internalNames[i]=header.K;
                if(WnC.mU(names[i])){
                    names[i]=internalNames[i];
                }
                types[i]=header.R;
                i++;
            }
            // RowId sits in slot 0 while the whole array goes through IyS.o. Only slots 1 onward
            // are copied back, so names never receives RowId.
            allNames=new string[names.Length+1];
            allNames[0]="RowId";
            Jly.N(names,0,allNames,1,names.Length);
            allNames=IyS.o(allNames);
            Jly.N(allNames,1,names,0,names.Length);
            input.CO("ColumnName","RowId");
            input.CO("InternalColumnName","RowId");
            input.CO("DataTypeName","int");
            input.CO("IsKey","true");
            input.CO("IsReadOnly","true");
            input.CO("Description","The auto generated primary key of the table");
            input.ns();
            // names, internalNames and types share one index order taken from headers, so each
            // emitted row keeps a name with its own internal name and type.
            int column=0;
            while(column<names.Length){
                input.CO("ColumnName",names[column]);
                input.CO("InternalColumnName",internalNames[column]);
                input.CO("DataTypeName",types[column]);
                input.CO("IsKey","false");
                input.CO("IsReadOnly","false");
                input.CO("Description","The column is auto generated and mapped to a column in the worksheet");
                input.ns();
                column++;
            }
        }
    }
}
