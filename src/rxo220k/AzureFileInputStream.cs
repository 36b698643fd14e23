namespace rxo220k
{
    /// <summary>
    /// Class used when connection to an Azure File Storage resource. 
    /// </summary>
    internal sealed class AzureFileInputStream : IQE, StandardSettings.IFirewallClient, StandardSettings.IProxyClient, StandardSettings.IOptionClient, StandardSettings.ISslClient
    {
        private readonly string serverCert;
        private readonly string logFile;
        private readonly JKI configSet;
        private readonly JIa<string> httpUrls;
        private IQH listener;

        public AzureFileInputStream(JKI configSet)
        {
            this.configSet = configSet;
            serverCert = WnC.Es(configSet.zD("SSLServerCert"), configSet.zD("SSLCert"));
            logFile = configSet.zD("Logfile");
            httpUrls = StandardSettings.getSensitiveUrlParams(configSet);
        }

        public void setListener(object currentListener)
        {
            listener = (IQH)currentListener;
            S(listener);
        }

        public override void QP(int w, string line, string rec)
        {
            if (listener != null)
            {
                listener.OD(w, line, rec);
            }
            else
            {
                if (!WnC.mU(logFile))
                {
                    StandardSettings.httpLog(configSet, httpUrls, logFile, w, line, rec);
                }
            }
        }

        public override void A(byte[] lineb, string line, string rec, string type, bool[] hiding)
        {
            if (listener != null)
            {
                listener.PC(lineb, line, rec, type, hiding);
            }
            else
            {
                // If hiding is true then the content of this line should be hidden
                // in the log. In that case we just don't write it to the log!
                if (!hiding[0])
                {
                    try
                    {
                        hiding[0] = WBm.S(serverCert, logFile, lineb, false);
                    }
                    catch (IDH)
                    {
                        // Eat the exception
                    }
                }
            }
        }
    }
}
