namespace rxo220k {
/**
 * Tells the driver that all operations against the specified Excel file
 * will be cached and to not read the file contents render time.
 * Open returns a handle that must be passed into the following procedure calls
 * to use the cached contents.
 */
    class ISG:IyS,IXl{
        public string FY(){
            return "";
        }

        /// <summary>
        /// Registers a proxy under a new handle. Later calls that pass this handle reuse the cached
        /// workbook, and the proxy is not closed at the end of each call.
        /// </summary>
        public void FI(IDn input){
            if(IyS.c(input)){
                string handle=IyS.y();
                IyP options=IyS.w(input);
                options.A=handle;
                ISo.H(options,false);
                input.CO("handle",handle);
                input.ns();
            }else{
                throw Iym.l("OpenException", "This Excel file version is not supported.");
            }
        }
    }
}
