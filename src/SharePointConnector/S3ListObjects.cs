/*
 * Lists objects in an S3 bucket, optionally limited to a folder and a file mask, and outputs one
 * row per matching object. Execute configures the HTTP component with this object as handler,
 * normalises the folder, sets the prefix and MaxObjects, and passes the bucket to o. It then calls
 * vf once or, with no limit, repeatedly while G() is non-empty. OnObjectInfo applies the folder
 * and mask filters before writing a row; the other handlers only log.
 */
using System;
namespace SharePointConnector
{
    internal class S3ListObjects: S3ClientBase, ICommand, IRequestListener, HttpHandlerBase
    {
        private string bucket;
        private string folder;
        private string fileMask;
        private ConnectionContext context;
        public string GetDescription() {
            return "";
        }
        public void Execute(ConnectionContext a) {
            this.context = a;
            JsonNodeBuilder settings = a.RE();
            bool flag = false;
            HttpConnectionBase client = new HttpConnectionBase(this);
            if (AttributeMatcher.f()) {
                AttributeMatcher.yD(a, null);
                client.RB("UsePlatformHTTPClient=true");
            }
            try {
                this.ConfigureConnection(a, client);
            } catch (Exception ex) {
                throw new ParseException("S3ListObjects", AttributeMatcher.fy(ex));
            }
            client.D(this);
            this.bucket = a.zH("Bucket");
            this.folder = a.zH("Folder");
            // The folder loses one leading slash and gains a trailing one, so /reports becomes
            // reports/ and reports/ stays the same. A lone / becomes empty and then matches every
            // key.
            if (!AttributeMatcher.DT(this.folder)) {
                if (this.folder.StartsWith("/")) {
                    this.folder = this.folder.Substring(1);
                }
                if (this.folder.Length > 0 && !this.folder.EndsWith("/")) {
                    this.folder += "/";
                }
            }
            string text = a.zH("ObjectPrefix");
            // A non-empty ObjectPrefix is passed to U; otherwise U gets an empty string unless
            // AttributeMatcher.gS of PushPrefix with false returns true.
            if (!AttributeMatcher.DT(text)) {
                client.U(text);
            } else {
                if (!AttributeMatcher.gS(a.zH("PushPrefix"), false)) {
                    client.U("");
                }
            }
            bool flag2 = false;
            int num;
            // An empty MaxObject gives -1, and any negative count turns on the page loop. A value
            // such as 100 is sent as MaxObjects=100, and vf runs once.
            if (AttributeMatcher.DT(a.zH("MaxObject"))) {
                num = -1;
            } else {
                num = ValueParser.C(a.zH("MaxObject"));
            }
            if (num < 0) {
                flag2 = true;
            }
            client.RB("MaxObjects=" + num);
            this.fileMask = a.zH("FileMask");
            client.o(this.bucket);
            S3RequestHelper.ApplyConnectionSettings(a, client);
            // With the loop on, each non-empty G() after vf refreshes the credentials: settings is
            // filled from a.RI() the first time only, then ApplyAwsCredentials applies it to the
            // connection before the next vf.
            do {
                client.vf();
                if (flag2) {
                    if (!AttributeMatcher.DT(client.G())) {
                        if (!flag) {
                            settings.jld(a.RI());
                            flag = true;
                        }
                        AwsCredentialResolver.ApplyAwsCredentials(settings, (ConnectionContext2)a.zR("connection"));
                    }
                }
            } while (flag2 && !AttributeMatcher.DT(client.G()));
        }
        public void OnBucket(string a, string b, string c, string d) { }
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
        public void OnObjectInfo(string a, string b, string c, long d, string e, string h, string i, string j, string l, bool m, bool n) {
            // Only entries with d above zero are handled; d is also output as the size. Without a
            // folder or mask, every key gets a row. A folder requires the key to start with it,
            // and a mask requires GlobMatcher to match and the key not to end with /. With folder
            // reports/ and mask *.csv, reports/a.csv gets a row when the pattern matches, and
            // logs/a.csv does not.
            if (d > 0) {
                try {
                    this.context.cO("ownerid", h);
                    this.context.cO("ownername", i);
                    this.context.cO("object", b);
                    this.context.cO("bucket", a);
                    this.context.cO("lastmod", c);
                    this.context.cO("isDeleted", AttributeMatcher.Dy(n));
                    this.context.cO("isLatest", AttributeMatcher.Dy(m));
                    this.context.cO("etag", e);
                    this.context.cO("size", AttributeMatcher.DR(d));
                    this.context.cO("uploadId", j);
                    this.context.cO("versionId", l);
                    if (AttributeMatcher.DT(this.folder)) {
                        if (AttributeMatcher.DT(this.fileMask)) {
                            this.context.cA(b, "Object " + b + " in bucket " + this.bucket);
                        } else {
                            if (GlobMatcher.MatchesPattern(b, this.fileMask)) {
                                if (!b.EndsWith("/")) {
                                    this.context.cA(b, "Object " + b + " in bucket " + this.bucket);
                                }
                            }
                        }
                    } else {
                        if (b.StartsWith(this.folder)) {
                            if (AttributeMatcher.DT(this.fileMask)) {
                                this.context.cA(b, "Object " + b + " in bucket " + this.bucket);
                            } else {
                                if (GlobMatcher.MatchesPattern(b, this.fileMask)) {
                                    if (!b.EndsWith("/")) {
                                        this.context.cA(b, "Object " + b + " in bucket " + this.bucket);
                                    }
                                }
                            }
                        }
                    }
                } catch (ParseException) {
                }
            }
        }
        public void OnPartEntry(int a, string b, string c, long d, string e, string h, string i) { }
        public void OnProperty(string a, string b) { }
        public void OnProgress(int a, long b, long c, int d) {
        }
        public void RecordClientMessage(string a) {
        }
        public void OnPhaseStart(int a) {
            S3RequestHelper.LogMessage(this.context, a, 1, (a == 0) ? "S3 Request" : "S3 Response", "Listing objects.");
        }
        public void OnPayload(int a, long b, int c, byte[] d) {
            S3RequestHelper.LogBinary(this.context, a, 3, (a == 0) ? "S3 Request" : "S3 Response", d);
        }
    }
}
