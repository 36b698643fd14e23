/*
 * Produces a presigned URL for one S3 object and outputs it under url and as a row. Execute
 * configures certificates, passes the bucket to o, and applies the connection settings and any
 * response-override settings. The value s returns for Object and for Expires, after ValueParser.C,
 * is the URL that is output.
 */
using System;
namespace SharePointConnector
{
    internal class S3PresignedUrl: S3ClientBase, ICommand
    {
        public string GetDescription() {
            return "";
        }
        public void Execute(ConnectionContext a) {
            string b = a.zH("Bucket");
            string c = a.zH("Object");
            string d = a.zH("Expires");
            HttpConnectionBase e = new HttpConnectionBase();
            if (AttributeMatcher.f()) {
                AttributeMatcher.yD(a, null);
                e.RB("UsePlatformHTTPClient=true");
            }
            try {
                this.ConfigureConnection(a, e);
            } catch (Exception ex) {
                throw new ParseException("S3GetObjectUrl", AttributeMatcher.fy(ex));
            }
            e.D(this);
            e.o(b);
            S3RequestHelper.ApplyConnectionSettings(a, e);
            string[] array = new string[] {
                "ResponseContentType",
                "ResponseContentLanguage",
                "ResponseExpires",
                "ResponseCacheControl",
                "ResponseContentDisposition",
                "ResponseContentEncoding"
            };
            // Each setting is looked up by its lower-case name and set only when non-empty:
            // responsecontenttype set to text/plain adds ResponseContentType=text/plain.
            for (int i = 0; i < array.Length; i++) {
                string text = array[i];
                string text2 = a.zH(text.ToLower());
                if (!AttributeMatcher.DT(text2)) {
                    e.RB(text + "=" + text2);
                }
            }
            string text3 = a.zH("responsecontentdisposition");
            if (!AttributeMatcher.DT(text3)) {
                e.RB("ResponseContentDisposition=" + text3);
            }
            string text4 = e.s(c, ValueParser.C(d));
            a.cO("url", text4);
            a.cA(text4, null);
        }
    }
}
