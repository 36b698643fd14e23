/*
 * Base for the S3 commands. ConfigureConnection prepares the HTTP component's certificate handling
 * and stores it together with the context, and the empty handlers give defaults that subclasses
 * replace.
 */
using EvdeFen.Sql;
using System.Runtime.CompilerServices;
namespace SharePointConnector
{
    internal class S3ClientBase: CertificateValidator, HttpHandlerBase
    {
        /// <summary>
        /// The object a.zR returns for connection is cast to ConnectionContext2, and its
        /// certificate settings are applied to b before the validator is built. A value of another
        /// type throws InvalidCastException, which the callers shown wrap in a ParseException.
        /// </summary>
        protected internal void ConfigureConnection(ConnectionContext a, SslComponentIndiaThree b) {
            ConnectionContext2 c = (ConnectionContext2)a.zR("connection");
            SslConfigurator.ApplyConnectionCertificate(b, c);
            this.Validator = SslConfigurator.CreateValidator((IDataConnection)c);
            b.RB("SSLIncludeCertChain=true");
            this.ValidationState = b;
            this.Connection = a;
        }
        public void OnBucket(string a, string b, string c, string d) { }
        public void OnFlags(int a, int b, bool[] c) { }
        public void OnMessage(int a, string b, string c) { }
        public void OnAttribute(string a, string b) { }
        public void OnObjectInfo(string a, string b, string c, long d, string e, string h, string i, string j, string l, bool m, bool n) { }
        public void OnPartEntry(int a, string b, string c, long d, string e, string h, string i) { }
        public void OnProperty(string a, string b) { }
        public void OnProgress(int a, long b, long c, int d) { }
        public void OnPayload(int a, long b, int c, byte[] d) { }
    }
}
