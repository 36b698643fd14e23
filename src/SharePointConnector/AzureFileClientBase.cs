using System;
using System.Globalization;
using System.Text;
using System.Xml;

namespace SharePointConnector
{
    /// <summary>
    /// Azure Files client for one share of an account: lists a directory (files and
    /// subdirectories, with their times) and downloads a file to the listener's transfer events.
    /// Requests are signed with the account's shared key or carry a shared access signature (the
    /// SharedAccessSignature option). The endpoint is https://ACCOUNT.file.core.windows.net.
    /// </summary>
    internal class AzureFileClientBase : HttpComponentBase, IDisposable
    {
        private const string Version = "2021-08-06";
        private string account;
        private string accessKey;
        private string share = "";
        private string marker = "";
        private object listener;
        private readonly ItemList<string[]> entries = new ItemList<string[]>();

        // Settings.
        public void e(int seconds)
        {
            timeoutSeconds = seconds;
        }

        public void f(string value)
        {
            account = value;
        }

        public void y(string key)
        {
            accessKey = key;
        }

        public void J(string value)
        {
            share = value ?? "";
        }

        public void D(ILogHandler target)
        {
            listener = target;
        }

        // Events.
        public virtual void LogMessage(int level, string message, string logType)
        {
        }

        /// <summary>
        /// The server's certificate; accept[0] says whether it is trusted.
        /// </summary>
        public virtual void ValidateCertificate(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
        {
        }

        // Listing.
        /// <summary>
        /// Lists the next page of a directory of the share; D() is empty after the last page.
        /// </summary>
        public void U(string directory)
        {
            string query = "restype=directory&comp=list&include=Timestamps" + (AttributeMatcher.IsNullOrEmpty(marker) ? "" : "&marker=" + Uri.EscapeDataString(marker));
            XmlDocument reply = new XmlDocument();
            reply.LoadXml(Encoding.UTF8.GetString(Send("GET", directory, query, false)));
            entries.Clear();
            foreach (XmlNode entry in reply.SelectNodes("/EnumerationResults/Entries/*"))
            {
                XmlNode name = entry.SelectSingleNode("Name");
                XmlNode modified = entry.SelectSingleNode("Properties/LastModified") ?? entry.SelectSingleNode("Properties/Last-Modified");
                entries.Add(new string[] { name == null ? "" : name.InnerText, modified == null ? "" : modified.InnerText, entry.Name.Equals("File") ? "0" : "1" });
            }
            XmlNode next = reply.SelectSingleNode("/EnumerationResults/NextMarker");
            marker = next == null ? "" : next.InnerText;
        }

        public string D()
        {
            return marker;
        }

        public int L()
        {
            return entries.GetCount();
        }

        public string GetEntryName(int index)
        {
            return entries.Get(index)[0];
        }

        public string T(int index)
        {
            return entries.Get(index)[1];
        }

        /// <summary>
        /// 0 for a file, 1 for a directory.
        /// </summary>
        public int h(int index)
        {
            return int.Parse(entries.Get(index)[2], CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Downloads a file of the share to the listener.
        /// </summary>
        public void p(string path)
        {
            Send("GET", path, "", true);
        }

        /// <summary>
        /// Interrupts the transfer in progress.
        /// </summary>
        public void InterruptTransfer()
        {
            Interrupt();
        }

        public virtual void Dispose()
        {
            InterruptTransfer();
        }

        private byte[] Send(string method, string path, string query, bool toListener)
        {
            string sas = Option("SharedAccessSignature");
            string resource = AzureBlobClientBase.EncodePath((path ?? "").Trim('/'));
            string url = "https://" + account + ".file" + AttributeMatcher.Coalesce(Option("Endpoint"), ".core.windows.net") + "/" + share + (resource.Length > 0 ? "/" + resource : "") + AzureBlobClientBase.Query(query, sas);
            PropertyDictionary headers = new PropertyDictionary();
            headers.Put("x-ms-version", Version);
            headers.Put("x-ms-date", DateTime.UtcNow.ToString("R", CultureInfo.InvariantCulture));
            if (!AttributeMatcher.IsNullOrEmpty(accessKey) && AttributeMatcher.IsNullOrEmpty(sas))
            {
                headers.Put("Authorization", "SharedKey " + account + ":" + AzureBlobClientBase.Sign(account, accessKey, method, new Uri(url), headers, 0));
            }
            HttpRequest request = NewRequest(url, headers);
            request.SetServerCert(AttributeMatcher.ToBoolean(Option("AcceptAnyServerCert"), false) ? "*" : serverCert);
            Relay relay = new Relay(toListener ? listener as IChunkSink : null, ValidateCertificate, LogMessage);
            HttpCall call = new HttpCall(request);
            Run(call, relay, method, null);
            byte[] reply = relay.Reply.ToArray();
            if (call.Z() >= 300)
            {
                string code = AttributeMatcher.Coalesce((string) call.GetHeaders().Get("x-ms-error-code"), call.Z().ToString(CultureInfo.InvariantCulture));
                throw new ConnectorException(code, "HTTP protocol error. " + call.Z() + " - " + code);
            }
            return reply;
        }
    }
}
