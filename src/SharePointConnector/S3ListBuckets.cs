/*
 * Lists S3 buckets and outputs one row per bucket with owner, name and creation values. Execute
 * creates the HTTP component with this object as its handler and adds UsePlatformHTTPClient=true
 * when AttributeMatcher.f() is true. It then configures certificates, applies the connection
 * settings and calls vv. The handlers write rows from OnBucket and pass request, response and
 * error messages to S3RequestHelper for logging.
 */
using System;
namespace SharePointConnector
{
    internal class S3ListBuckets: S3ClientBase, ICommand, IRequestListener, HttpHandlerBase
    {
        private ConnectionContext context;
        public string GetDescription() {
            return "";
        }
        public void Execute(ConnectionContext a) {
            this.context = a;
            HttpConnectionBase client = new HttpConnectionBase(this);
            if (AttributeMatcher.f()) {
                AttributeMatcher.yD(a, null);
                client.RB("UsePlatformHTTPClient=true");
            }
            try {
                // Any setup exception becomes a ParseException tagged S3ListBuckets.
                this.ConfigureConnection(a, client);
            } catch (Exception ex) {
                throw new ParseException("S3ListBuckets", AttributeMatcher.fy(ex));
            }
            client.D(this);
            S3RequestHelper.ApplyConnectionSettings(a, client);
            client.vv();
        }
        public void OnBucket(string a, string b, string c, string d) {
            // A ParseException while writing one row is caught here, so later bucket callbacks
            // still write their rows.
            try {
                this.context.cO("ownerid", c);
                this.context.cO("ownername", d);
                this.context.cO("bucket", a);
                this.context.cO("created", b);
                this.context.cA("Bucket " + a, null);
            } catch (ParseException) {
            }
        }
        public void OnPhaseEnd(int a) {
        }
        public void RecordServerMessage(int a, string b) {
            S3RequestHelper.LogMessage(this.context, -1, 1, "Error: " + a, b);
        }
        public void OnFlags(int a, int b, bool[] c) { }
        public void OnStatusMessage(string a, string b) {
        }
        public void OnMessage(int a, string b, string c) {
            S3RequestHelper.LogMessage(this.context, -1, 2, c, b);
        }
        public void OnAttribute(string a, string b) { }
        public void OnObjectInfo(string a, string b, string c, long d, string e, string h, string i, string j, string l, bool m, bool n) { }
        public void OnPartEntry(int a, string b, string c, long d, string e, string h, string i) { }
        public void OnProperty(string a, string b) { }
        public void OnProgress(int a, long b, long c, int d) {
        }
        public void RecordClientMessage(string a) {
        }
        public void OnPhaseStart(int a) {
            // Phase 0 is logged as the request and every other phase as the response; OnPayload
            // uses the same two labels for its bytes.
            S3RequestHelper.LogMessage(this.context, a, 1, (a == 0) ? "S3 Request" : "S3 Response", "Listing buckets.");
        }
        public void OnPayload(int a, long b, int c, byte[] d) {
            S3RequestHelper.LogBinary(this.context, a, 3, (a == 0) ? "S3 Request" : "S3 Response", d);
        }
    }
}
