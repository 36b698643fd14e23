namespace rxo220k {
/**
 * Lists all worksheets in an Excel file, including whether each one is hidden.
 * The Input parameter for this call just needs to specify the URI parameter.
 * Optionally:
 * a) Specify "includecustomnames" parameter to "true" to also return the defined names.
 */
    class ISX:IyS,IXl{
        public string FY(){
            return "";
        }

        public void FI(IDn input){
            if(!IyS.c(input)){
                throw Iym.l("ListSheetsException", "This Excel file version is not supported.");
            }
            bool includeCustomNames=WnC.Ef(input.nO("includecustomnames"),false);
            IyP options=IyS.w(input);
            ISP proxy=null;
            try{
                proxy=ISo.H(options,false);
                proxy.y();
                ISH[] sheets=proxy.f();
                int i=0;
                while(i<sheets.Length){
                    input.CO("sheet",sheets[i].Q);
                    input.CO("ishidden",sheets[i].j+"");
                    input.CO("TableType","TABLE");
                    input.ns();
                    i++;
                }
                // Defined names are listed after the sheets, in the same output shape, and also
                // carry the reference they point to.
                if(includeCustomNames){
                    JIR<string,string> names=proxy.M();
                    JlP keys=names.x();
                    while(keys.PmQ()){
                        string name=(string)keys.PmP();
                        input.CO("sheet",name);
                        input.CO("value",names.q(name));
                        input.CO("TableType","TABLE");
                        input.ns();
                    }
                }
            }finally{
                if(proxy!=null&&!ISo.e(options.A)){
                    proxy.u();
                }
            }
        }
    }
}
