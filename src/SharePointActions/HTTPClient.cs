using System;
using System.IO;
using System.Xml;

namespace SharePointActions
{
    /// <summary>
    /// Document library client: files go up and down by HTTP PUT, GET and DELETE on their URL
    /// (site/library/path), while check-out, server-side copy and item lookups use Lists.asmx and
    /// Copy.asmx. Lookups fill Results with the document's list item.
    /// </summary>
    internal class HTTPClient : SPClient
    {
        private string localFile = "";
        private string library = "";
        private bool nonTableCheck;

        public HTTPClient(object callback) : base(callback)
        {
        }

        public void SetLocalFile(string path)
        {
            localFile = path ?? "";
        }

        public void SetLibrary(string library)
        {
            this.library = (library ?? "").Trim('/');
        }

        /// <summary>
        /// With the check on, a document is looked for before it is deleted or copied, and a
        /// missing one is error 908.
        /// </summary>
        public void SetNonTableCheck(bool check)
        {
            nonTableCheck = check;
        }

        /// <summary>
        /// Uploads the local file as the named document and checks it in with the comment.
        /// </summary>
        public void AddDocument(string remoteFile, string comment)
        {
            UploadFile(remoteFile);
            XmlDocument doc = CallSoap("Lists.asmx", ListsNamespace, "CheckInFile", Element("pageUrl", DocumentUrl(library, remoteFile))
                + Element("comment", comment));
            if (!Utils.EqualsIgnoreCase(FindText(doc, "CheckInFileResult"), "true"))
            {
                throw new EvdeFenSharePointException(0, "The document " + remoteFile + " could not be checked in.");
            }
        }

        public void UploadFile(string remoteFile)
        {
            int status;
            Send("PUT", DocumentUrl(library, remoteFile), File.ReadAllBytes(localFile), "application/octet-stream", null, out status, null);
        }

        public void DownloadFile(string remoteFile)
        {
            int status;
            Send("GET", DocumentUrl(library, remoteFile), null, null, null, out status, localFile);
        }

        public void DeleteDocument(string remoteFile)
        {
            CheckExists(remoteFile);
            int status;
            Send("DELETE", DocumentUrl(library, remoteFile), null, null, null, out status, null);
        }

        public void CheckOutDocument(string remoteFile)
        {
            XmlDocument doc = CallSoap("Lists.asmx", ListsNamespace, "CheckOutFile", Element("pageUrl", DocumentUrl(library, remoteFile))
                + Element("checkoutToLocal", "false") + Element("lastmodified", ""));
            if (!Utils.EqualsIgnoreCase(FindText(doc, "CheckOutFileResult"), "true"))
            {
                throw new EvdeFenSharePointException(0, "The document " + remoteFile + " could not be checked out.");
            }
        }

        /// <summary>
        /// Copies the document inside the site with Copy.asmx, then looks up the copy's item.
        /// </summary>
        public void CopyDocument(string remoteFile, string newLibrary, string newRemoteFile)
        {
            CheckExists(remoteFile);
            XmlDocument doc = CallSoap("Copy.asmx", ListsNamespace, "CopyIntoItemsLocal", Element("SourceUrl", DocumentUrl(library, remoteFile))
                + "<DestinationUrls>" + Element("string", DocumentUrl(newLibrary, newRemoteFile)) + "</DestinationUrls>");
            foreach (XmlElement result in doc.GetElementsByTagName("CopyResult", ListsNamespace))
            {
                if (result.GetAttribute("ErrorCode") != "Success")
                {
                    throw new EvdeFenSharePointException(909, result.GetAttribute("ErrorMessage"));
                }
            }
            FindItem(newLibrary, newRemoteFile);
        }

        public void GetDocumentItem(string remoteFile)
        {
            FindItem(library, remoteFile);
        }

        private void CheckExists(string remoteFile)
        {
            if (!nonTableCheck)
            {
                return;
            }
            FindItem(library, remoteFile);
            if (Results.GetRowCount() == 0)
            {
                throw new EvdeFenSharePointException(908, "The remote filename you provided is invalid.");
            }
        }

        /// <summary>
        /// GetListItems on the library for the items whose file name is the document's.
        /// </summary>
        private void FindItem(string list, string remoteFile)
        {
            string name = remoteFile.Substring(remoteFile.LastIndexOf('/') + 1);
            XmlDocument doc = CallSoap("Lists.asmx", ListsNamespace, "GetListItems", Element("listName", list)
                + "<query><Query><Where><Eq><FieldRef Name=\"FileLeafRef\" /><Value Type=\"Text\">" + Escape(name) + "</Value></Eq></Where></Query></query>"
                + "<queryOptions><QueryOptions><ViewAttributes Scope=\"Recursive\" /></QueryOptions></queryOptions>");
            ReadRows(doc, "soap:Envelope/soap:Body/GetListItemsResponse/GetListItemsResult/listitems/data/row/");
        }

        private string DocumentUrl(string list, string remoteFile)
        {
            string url = GetSiteUrl() + "/" + Uri.EscapeDataString(list);
            foreach (string part in remoteFile.Replace('\\', '/').Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                url += "/" + Uri.EscapeDataString(part);
            }
            return url;
        }
    }
}
