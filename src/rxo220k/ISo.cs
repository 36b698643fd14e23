/*
 * Keeps a static map from handle strings to proxies, so calls carrying the same handle in
 * options.A share one workbook proxy. A call without a handle gets a new proxy every time.
 */
namespace rxo220k {
/**
 * Factory class for constructing an ExcelSheetProxy.
 * Allows for sharing an ExcelSheetProxy across queries
 * so that files are only read once instead of multiple times.
 */
    sealed class ISo{
        private static JIR<string,ISP> proxies=new JIR<string,ISP>();

        public static ISP H(IyP options,bool alternateReader){
            return y(options,alternateReader,false);
        }

        public static ISP y(IyP options,bool alternateReader,bool reload){
            if(options==null){
                throw new IDH("ExcelException","The ExcelOptions is null.");
            }
            ISP proxy=null;
            IyP current=options;
            bool useAlternate=alternateReader;
            if(!WnC.mU(options.A)&&proxies.ContainsKey((object)options.A)){
                proxy=proxies.q(options.A);
            }
            if(proxy!=null){
                // & binds tighter than |, so a cached proxy is replaced when reload is set, or
                // when it uses the alternate reader and this call does not. It is closed and
                // removed, and its replacement reuses its options.
                if(!alternateReader&proxy.N()|reload){
                    current=proxy.e();
                    proxy=null;
                    t(options);
                }
            }
            if(proxy==null){
                proxy=c(current,useAlternate);
            }
            if(!WnC.mU(options.A)){
                proxies.hn(current.A,proxy);
            }
            return proxy;
        }

        public static bool e(string handle){
            return !WnC.mU(handle)&&proxies.ContainsKey((object)handle);
        }

        /// <summary>
        /// Closes the cached proxy if it is open, then drops the handle from the map.
        /// </summary>
        public static void t(IyP options){
            if(ISo.e(options.A)){
                ISP proxy=proxies.q(options.A);
                if(proxy.H()){
                    proxy.u();
                }
                proxies.M(options.A);
            }
        }

        public static ISP c(IyP options,bool alternateReader){
            return new ISP(options,alternateReader);
        }
    }
}
