/*
 * Builds the column list for a sheet by running a read through a reader made from the connection's
 * _userconnection property. It then emits one output row per column: first a fixed read-only RowId
 * key, then each sheet column with display name, internal name and type. The Header, Dimension and
 * ignorecalcerror settings come from connection properties rather than from the input. Failures
 * while making the reader or reading are rethrown as IDH with the FastGetHeader code. The result
 * is released through Pmm in a finally block that swallows its own exceptions.
 */
using System;

namespace rxo220k {
/**
 * Fast header retrieval method.
 * Reads the specified sheet to detect the actual data types of the columns.
 * The result is not cached and always gets the column header fresh.
 */
    class ISE:IyS,IXl{
        public string FY(){
            return "";
        }

        public void FI(IDn input){
            EvdeFen.Sql.IDataConnection connection=(EvdeFen.Sql.IDataConnection)input.nj("connection");
            JRC reader;
            try{
                reader=IyS.dtk.M(connection.GetConnectionProperty("_userconnection"),input);
            }catch(System.Exception ex){
                throw new IDH("FastGetHeader",WnC.vp(ex));
            }
            Iyo.q("sheet",input);
            string sheetName=input.nO("sheet");
            JRG result=null;
            bool header=WnC.Ef(connection.GetConnectionProperty("Header"),true);
            string dimension=connection.GetConnectionProperty("Dimension");
            bool ignoreCalcError=WnC.Ef(connection.GetConnectionProperty("ignorecalcerror"),false);
            string queryId=(string)input.nj("queryid");
            object[] names;
            JRS[] columns;
            try{
                JRm settings=new JRm();
                settings.n=ignoreCalcError;
                // The read gets the query id, sheet, -1, 0, the Dimension text and settings whose
                // n carries ignorecalcerror. Names and column descriptors are taken only after zb
                // and zz have been called on the result.
                result=reader.T(queryId,sheetName,-1,0,dimension,settings);
                result.zb();
                result.zz();
                names=result.zT();
                columns=result.zD();
            }catch(System.Exception ex){
                throw new IDH("FastGetHeader",WnC.vp(ex));
            }finally{
                if(result!=null){
                    try{
                        result.Pmm();
                    }catch(System.Exception){}
                }
            }
            input.CO("ColumnName","RowId");
            input.CO("InternalColumnName","RowId");
            input.CO("DataTypeName","int");
            input.CO("IsKey","true");
            input.CO("IsReadOnly","true");
            input.CO("Description","The auto generated primary key of the table");
            input.ns();
            // The loop starts at 1, so entry 0 of columns and names is never emitted. With Header
            // on, names[i] goes through string.Concat, which turns a null name into an empty
            // string; otherwise the internal name gcn doubles as the display name.
            for(int i=1;i<columns.Length;i++){
                JRS column=columns[i];
                if(header){
                    input.CO("ColumnName",string.Concat(names[i]));
                }else{
                    input.CO("ColumnName",column.gcn);
                }
                input.CO("InternalColumnName",column.gcn);
                input.CO("DataTypeName",aWI.f(column.V()));
                input.CO("IsKey","false");
                input.CO("IsReadOnly","false");
                input.CO("Description","The column is auto generated and mapped to a column in the worksheet");
                input.ns();
            }
        }
    }
}
