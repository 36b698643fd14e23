/*
 * Checks for an installed license. When LicenseValidator.Validate throws, it shows an OK/Cancel
 * message with a letter code and the node id. Choosing OK opens a browser on the license page with
 * those values added as query parameters.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using App.Licensing;

namespace System.Data.CData.JSON 
{
    [ComVisible(false), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class Nuget
    {
        public static void CheckNugetLicense(string plat)
        { 
            string caption = "CData ADO.NET Provider for JSON 2022";
            int errorCode = 0;
            string sno = null;
            try
            {
                // Only an exception counts as failure; a normal return ends the method without any
                // message.
                LicenseValidator.Validate(0, null, ref errorCode, ref sno, false);
            }
            catch (Exception)
            {
                // Maps the numeric code to a letter, so 0 gives 'A' and 2 gives 'C'. Validate can
                // set errorCode before throwing because it is passed by ref.
                char errorCodeChar = (char)('A' + errorCode);
                string msg = "A valid license must be installed before using this product. Click OK below to visit our site and obtain trial keys. [Code {0}: NodeId: {1}]";
                if (MessageBox.Show(String.Format(msg, errorCodeChar, LicenseCodec.GetNodeId()), caption, MessageBoxButtons.OKCancel) == DialogResult.OK)
                { 
                    string url = "http://www.cdata.example/lic/?prod=DJRHA";
                    // The platform is added only when non-empty. A null sno is appended as empty
                    // text.
                    if (!string.IsNullOrEmpty(plat))
                        url += "&a=" + plat;
                    url += "&code=" + errorCodeChar +"&bld=8257&nodeid=" +  LicenseCodec.GetNodeId() + "&sno="+sno;
                    Process.Start(url);
                }
            }
        }
    }
}
