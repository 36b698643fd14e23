using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Collections.Generic;
using Providers.Tests.Excel;
using SharePointConnector;
using Xunit;

namespace Providers.Tests.Remote
{
    /// <summary>
    /// ConnectionFactory as ExcelCommandBase.DownloadFile drives it: the URI's back end writes the
    /// workbook into the local file set as the active stream, or (Select) a SELECT on a session of
    /// the URI lists the parent folder and reads the downloaded workbook. Each source is one of the
    /// local servers of RemoteServers.
    /// </summary>
    public class ConnectionFactoryTests : IClassFixture<RemoteServers>
    {
        private readonly RemoteServers servers;

        public ConnectionFactoryTests(RemoteServers servers)
        {
            this.servers = servers;
        }

        /// <summary>
        /// The connection's properties are also the item's, as DownloadFile copies them, and
        /// StoragePathHelper completes the item (sign-in settings) as it does there.
        /// </summary>
        private static ConnectionSettings3 Settings(string uri, string[] properties)
        {
            ConnectionContext2 session = new ConnectionContext2();
            ContextWrapper context = new ContextWrapper(new JsonNodeBuilder());
            context.SetObject("connection", session);
            JsonNodeBuilder item = new JsonNodeBuilder();
            item.cB("URI", uri);
            for (int index = 0; index + 1 < properties.Length; index += 2)
            {
                session.SetConnectionProperty(properties[index], properties[index + 1]);
                item.cB(properties[index], properties[index + 1]);
            }
            StoragePathHelper.InitializeConnection(context, item, session);
            return new ConnectionSettings3(context, item);
        }

        internal static byte[] Download(string uri, params string[] properties)
        {
            ConnectionSettings3 settings = Settings(uri, properties);
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xlsx");
            IBinaryStream stream = new LocalFileHandle(path, false);
            IDocumentEditor editor = null;
            try
            {
                settings.SetActiveStream(stream);
                editor = ConnectionFactory.GetInstance().CreateConnection(settings);
                editor.OpenStream(new RequestDescriptor(settings.GetStorageType(), settings.GetRemotePath(), true, (PropertyDictionary)null));
            }
            finally
            {
                stream.CloseStream();
                if (editor != null)
                {
                    editor.Release();
                }
            }
            return File.ReadAllBytes(path);
        }

        private static readonly string[] Rows = { "apple|2", "pear|5" };

        /// <summary>A workbook of two rows (sheet Orders) as the servers are given it.</summary>
        private static byte[] Workbook()
        {
            return File.ReadAllBytes(XlsxFixture.Write(("Orders", new[] { new[] { "Item", "Qty" }, new[] { "apple", "2" }, new[] { "pear", "5" } })));
        }

        /// <summary>The rows a SELECT gives on a session of the URI: DownloadFile lists the parent folder and downloads the workbook.</summary>
        internal static List<string> Select(string uri, params string[] properties)
        {
            ConnectionContext2 session = new DefaultConnectionHandle("test");
            session.SetConnectionProperty("URI", uri);
            for (int index = 0; index + 1 < properties.Length; index += 2)
            {
                session.SetConnectionProperty(properties[index], properties[index + 1]);
            }
            session.Open();
            return ExcelStatementTests.Rows(session, "SELECT Item, Qty FROM Orders");
        }

        /// <summary>A client through the cloud stand-in's proxy.</summary>
        private WebClient ProxyClient()
        {
            return new WebClient { Proxy = new WebProxy("127.0.0.1", servers.ProxyPort) };
        }

        /// <summary>A client through the cloud stand-in's proxy that signs in with the token.</summary>
        private WebClient CloudClient(string token)
        {
            WebClient client = ProxyClient();
            client.Headers[HttpRequestHeader.Authorization] = "Bearer " + token;
            return client;
        }

        /// <summary>A multipart body: the head, the content and the closing boundary "b".</summary>
        private static byte[] Multipart(string head, byte[] content)
        {
            byte[] start = Encoding.UTF8.GetBytes(head), end = Encoding.UTF8.GetBytes("\r\n--b--\r\n");
            byte[] body = new byte[start.Length + content.Length + end.Length];
            start.CopyTo(body, 0);
            content.CopyTo(body, start.Length);
            end.CopyTo(body, start.Length + content.Length);
            return body;
        }

        private byte[] Served(string name)
        {
            byte[] content = Encoding.ASCII.GetBytes("PK\u0003\u0004 workbook " + Guid.NewGuid());
            File.WriteAllBytes(Path.Combine(servers.FilesFolder, name), content);
            return content;
        }

        [Fact]
        public void FileUriIsCopiedByTheLocalBackEnd()
        {
            byte[] content = Served("Local.xlsx");
            Assert.Equal(content, Download("file://" + Path.Combine(servers.FilesFolder, "Local.xlsx")));
        }

        [Fact]
        public void HttpUriIsDownloaded()
        {
            byte[] content = Served("Http.xlsx");
            Assert.Equal(content, Download("http://127.0.0.1:" + servers.HttpPort + "/Http.xlsx"));
        }

        [Fact]
        public void HttpsUriIsDownloadedWithTheServersCertificateAccepted()
        {
            byte[] content = Served("Https.xlsx");
            Assert.Equal(content, Download("https://127.0.0.1:" + servers.HttpsPort + "/Https.xlsx", "SSLServerCert", "*"));
        }

        [Fact]
        public void FtpUriIsQueried()
        {
            byte[] content = Workbook();
            File.WriteAllBytes(Path.Combine(servers.FilesFolder, "Ftp.xlsx"), content);
            Assert.Equal(Rows, Select("ftp://127.0.0.1:" + servers.FtpPort + "/Ftp.xlsx", "user", RemoteServers.FtpUser, "password", RemoteServers.FtpPassword));
        }

        [Fact]
        public void FtpsUriIsDownloadedWithTheServersCertificateAccepted()
        {
            byte[] content = Served("Ftps.xlsx");
            Assert.Equal(content, Download("ftps://127.0.0.1:" + servers.FtpsPort + "/Ftps.xlsx", "user", RemoteServers.FtpUser, "password", RemoteServers.FtpPassword,
                "SSLServerCert", "*"));
        }

        [Fact]
        public void SftpUriIsQueried()
        {
            byte[] content = Workbook();
            File.WriteAllBytes(Path.Combine(servers.FilesFolder, "Sftp.xlsx"), content);
            Assert.Equal(Rows, Select("sftp://127.0.0.1:" + servers.SshPort + servers.FilesFolder + "/Sftp.xlsx", "user", "root",
                "SSHAuthMode", "Public_Key", "SSHClientCertType", "PEMKEY_FILE", "SSHClientCert", servers.SshKeyFile));
        }

        [Fact]
        public void S3UriIsReadFromTheBucket()
        {
            byte[] content = Encoding.ASCII.GetBytes("PK\u0003\u0004 s3 workbook " + Guid.NewGuid());
            new WebClient().UploadData("http://127.0.0.1:" + servers.S3Port + "/books/S3.xlsx", "PUT", content);
            Assert.Equal(content, Download("s3://books/S3.xlsx", "AccessKey", RemoteServers.S3AccessKey, "SecretKey", RemoteServers.S3SecretKey,
                "StorageBaseURL", "http://127.0.0.1:" + servers.S3Port));
        }

        [Fact]
        public void WebHdfsUriIsQueried()
        {
            byte[] content = Workbook();
            WebClient client = new WebClient();
            client.UploadData("http://127.0.0.1:" + servers.ProxyPort + "/webhdfs/v1/hdfsone/Hdfs.xlsx?op=CREATE", "PUT", content);
            Assert.Equal(Rows, Select("webhdfs://127.0.0.1:" + servers.ProxyPort + "/hdfsone/Hdfs.xlsx"));
        }

        [Fact]
        public void WebHdfsOpenWritesTheWholeFileToWriteToFile()
        {
            new WebClient().UploadString("http://127.0.0.1:" + servers.ProxyPort + "/webhdfs/v1/hdfsone/Notes.txt?op=CREATE", "PUT", "a short note");
            string target = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
            JsonNodeBuilder input = new JsonNodeBuilder();
            input.cB("baseurl", "http://127.0.0.1:" + servers.ProxyPort + "/webhdfs/v1");
            input.cB("Path", "/hdfsone/Notes.txt");
            input.cB("WriteToFile", target);
            ConnectionContext context = new ConnectionContext(input);
            context.SetObject("connection", new ConnectionContext2());
            new GetFile().Execute(context);
            Assert.Equal("a short note", File.ReadAllText(target));
        }

        /// <summary>A token of the stand-in's client-credentials grant.</summary>
        private string Token()
        {
            WebClient client = new WebClient();
            client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
            string reply = client.UploadString("http://127.0.0.1:" + servers.ProxyPort + "/oauth2/token", "grant_type=client_credentials&client_id="
                + RemoteServers.ClientId + "&client_secret=" + RemoteServers.ClientSecret);
            return ValueOf(reply, "access_token");
        }

        /// <summary>Sends a request to a service host through the stand-in (plain HTTP, as a proxy).</summary>
        private WebClient Seed(string method, string url, string token, byte[] content, string header, string value)
        {
            WebClient client = CloudClient(token);
            if (header != null)
            {
                client.Headers[header] = value;
            }
            client.UploadData(url, method, content);
            return client;
        }

        private string[] Cloud(string token)
        {
            return servers.Proxied("OAuthAccessToken", token);
        }

        [Fact]
        public void DropboxUriIsQueried()
        {
            byte[] content = Workbook();
            string token = Token();
            Seed("POST", "http://content.dropboxapi.com/2/files/upload", token, content, "Dropbox-API-Arg", "{\"path\":\"/books/Dropbox.xlsx\"}");
            Assert.Equal(Rows, Select("dropbox://books/Dropbox.xlsx", Cloud(token)));
        }

        [Fact]
        public void DropboxPathIsSentEscaped()
        {
            byte[] content = Workbook();
            string token = Token();
            Seed("POST", "http://content.dropboxapi.com/2/files/upload", token, content, "Dropbox-API-Arg", "{\"path\":\"/books/Ums\\u00e4tze.xlsx\"}");
            Assert.Equal(Rows, Select("dropbox://books/Ums\u00e4tze.xlsx", Cloud(token)));
        }

        [Fact]
        public void OneDriveUriIsQueried()
        {
            byte[] content = Workbook();
            string token = Token();
            Seed("PUT", "http://graph.microsoft.com/v1.0/me/drive/root:/books/OneDrive.xlsx:/content", token, content, null, null);
            Assert.Equal(Rows, Select("onedrive://books/OneDrive.xlsx", Cloud(token)));
        }

        [Fact]
        public void GoogleCloudStorageUriIsQueried()
        {
            byte[] content = Workbook();
            string token = Token();
            string session = Seed("POST", "http://storage.googleapis.com/upload/storage/v1/b/books/o?uploadType=resumable&name=Gcs.xlsx", token, new byte[0], null, null)
                .ResponseHeaders["Location"];
            Seed("PUT", session.Replace("https://", "http://"), token, content, null, null);
            Assert.Equal(Rows, Select("gs://books/Gcs.xlsx", servers.Proxied("OAuthAccessToken", token, "ProjectId", "books-project")));
        }

        /// <summary>A Shared Key signed PUT to Azurite, in the production-style URL the code uses (through the stand-in).</summary>
        private void AzurePut(string path, string query, byte[] content, string blobType)
        {
            string date = DateTime.UtcNow.ToString("R");
            string headers = (blobType == null ? "" : "x-ms-blob-type:" + blobType + "\n") + "x-ms-date:" + date + "\nx-ms-version:2020-04-08\n";
            string resource = "/" + RemoteServers.AzureAccount + path + (query == null ? "" : "\n" + query.Replace("=", ":"));
            string toSign = "PUT\n\n\n" + (content.Length == 0 ? "" : content.Length.ToString()) + "\n\napplication/octet-stream\n\n\n\n\n\n\n" + headers + resource;
            string signature = Convert.ToBase64String(new HMACSHA256(Convert.FromBase64String(RemoteServers.AzureKey)).ComputeHash(Encoding.UTF8.GetBytes(toSign)));
            WebClient client = ProxyClient();
            client.Headers[HttpRequestHeader.ContentType] = "application/octet-stream";
            client.Headers["x-ms-date"] = date;
            client.Headers["x-ms-version"] = "2020-04-08";
            if (blobType != null)
            {
                client.Headers["x-ms-blob-type"] = blobType;
            }
            client.Headers[HttpRequestHeader.Authorization] = "SharedKey " + RemoteServers.AzureAccount + ":" + signature;
            try
            {
                client.UploadData("http://" + RemoteServers.AzureAccount + ".blob.core.windows.net" + path + (query == null ? "" : "?" + query), "PUT", content);
            }
            catch (WebException e) when (blobType == null && e.Response != null && ((HttpWebResponse) e.Response).StatusCode == HttpStatusCode.Conflict)
            {
            }
        }

        [Fact]
        public void AzureBlobUriIsQueried()
        {
            byte[] content = Workbook();
            AzurePut("/books", "restype=container", new byte[0], null);
            AzurePut("/books/Blob.xlsx", null, content, "BlockBlob");
            Assert.Equal(Rows, Select("azureblob://books/Blob.xlsx", Azure()));
        }

        /// <summary>The string value of the JSON member name in text.</summary>
        private static string ValueOf(string text, string name)
        {
            int start = text.IndexOf('"', text.IndexOf(':', text.IndexOf("\"" + name + "\"", StringComparison.Ordinal)) + 1) + 1;
            return text.Substring(start, text.IndexOf('"', start) - start);
        }

        [Fact]
        public void GoogleDriveUriIsQueried()
        {
            byte[] content = Workbook();
            string token = Token();
            WebClient client = CloudClient(token);
            client.Headers[HttpRequestHeader.ContentType] = "application/json";
            string folder = ValueOf(Encoding.UTF8.GetString(client.UploadData("http://www.googleapis.com/drive/v3/files", "POST",
                Encoding.UTF8.GetBytes("{\"name\":\"drivebooks\",\"mimeType\":\"application/vnd.google-apps.folder\"}"))), "id");
            client.Headers[HttpRequestHeader.ContentType] = "multipart/related; boundary=b";
            client.UploadData("http://www.googleapis.com/upload/drive/v3/files?uploadType=multipart", "POST", Multipart("--b\r\nContent-Type: application/json\r\n\r\n{\"name\":\"Drive.xlsx\",\"parents\":[\"" + folder
                + "\"]}\r\n--b\r\nContent-Type: application/octet-stream\r\n\r\n", content));
            Assert.Equal(Rows, Select("gdrive://drivebooks/Drive.xlsx", Cloud(token)));
        }

        [Fact]
        public void BoxUriIsQueried()
        {
            byte[] content = Workbook();
            string token = Token();
            WebClient client = CloudClient(token);
            client.Headers[HttpRequestHeader.ContentType] = "application/json";
            string folder = ValueOf(Encoding.UTF8.GetString(client.UploadData("http://api.box.com/2.0/folders", "POST", Encoding.UTF8.GetBytes("{\"name\":\"boxbooks\",\"parent\":{\"id\":\"0\"}}"))), "id");
            client.Headers[HttpRequestHeader.ContentType] = "multipart/form-data; boundary=b";
            client.UploadData("http://upload.box.com/api/2.0/files/content", "POST", Multipart("--b\r\nContent-Disposition: form-data; name=\"attributes\"\r\n\r\n{\"name\":\"Box.xlsx\",\"parent\":{\"id\":\""
                + folder + "\"}}\r\n--b\r\nContent-Disposition: form-data; name=\"file\"; filename=\"Box.xlsx\"\r\n\r\n", content));
            Assert.Equal(Rows, Select("box://boxbooks/Box.xlsx", Cloud(token)));
        }

        [Theory]
        [InlineData("wasabi")]
        [InlineData("os")]
        public void S3CompatiblePrefixIsReadThroughItsServiceHost(string prefix)
        {
            byte[] content = Encoding.ASCII.GetBytes("PK\u0003\u0004 " + prefix + " workbook " + Guid.NewGuid());
            new WebClient().UploadData("http://127.0.0.1:" + servers.S3Port + "/books/" + prefix + ".xlsx", "PUT", content);
            Assert.Equal(content, Download(prefix + "://books/" + prefix + ".xlsx", servers.Proxied("AccessKey", RemoteServers.S3AccessKey, "SecretKey", RemoteServers.S3SecretKey,
                "OracleNamespace", "books-ns", "Region", "us-east-1")));
        }

        [Fact]
        public void IbmObjectStorageUriIsQueried()
        {
            string token = Token();
            Seed("PUT", "http://s3.us-south.cloud-object-storage.appdomain.cloud/ibmbooks/Ibm.xlsx", token, Workbook(), null, null);
            Assert.Equal(Rows, Select("ibmobjectstorage://ibmbooks/Ibm.xlsx", servers.Proxied("AuthScheme", "OAuth", "OAuthAccessToken", token, "Region", "us-south")));
        }

        private string[] Azure()
        {
            return servers.Proxied("AzureStorageAccount", RemoteServers.AzureAccount, "AzureAccessKey", RemoteServers.AzureKey);
        }

        [Fact]
        public void AzureFilesUriIsQueried()
        {
            byte[] content = Workbook();
            string token = Token();
            string host = "http://" + RemoteServers.AzureAccount + ".file.core.windows.net/fileshare";
            Seed("PUT", host + "?restype=share", token, new byte[0], null, null);
            Seed("PUT", host + "/Files.xlsx", token, new byte[0], "x-ms-content-length", content.Length.ToString());
            Seed("PUT", host + "/Files.xlsx?comp=range", token, content, "x-ms-range", "bytes=0-" + (content.Length - 1));
            Assert.Equal(Rows, Select("azurefile://fileshare/Files.xlsx", Azure()));
        }

        [Fact]
        public void DataLakeUriIsQueried()
        {
            byte[] content = Workbook();
            string token = Token();
            string host = "http://" + RemoteServers.AzureAccount + ".dfs.core.windows.net/lakebooks";
            Seed("PUT", host + "?resource=filesystem", token, new byte[0], null, null);
            Seed("PUT", host + "/Lake.xlsx?resource=file", token, new byte[0], null, null);
            Seed("PATCH", host + "/Lake.xlsx?action=append&position=0", token, content, null, null);
            Seed("PATCH", host + "/Lake.xlsx?action=flush&position=" + content.Length, token, new byte[0], null, null);
            Assert.Equal(Rows, Select("abfss://lakebooks/Lake.xlsx", Azure()));
        }

        [Fact]
        public void DataLakeFolderIsDeletedOverTheServicesContinuations()
        {
            string token = Token();
            string host = "http://" + RemoteServers.AzureAccount + ".dfs.core.windows.net/lakedeletes";
            Seed("PUT", host + "?resource=filesystem", token, new byte[0], null, null);
            for (int index = 0; index < 150; index++)
            {
                Seed("PUT", host + "/old/" + index + ".xlsx?resource=file", token, new byte[0], null, null);
            }
            ConnectionSettings3 settings = Settings("abfss://lakedeletes/old/0.xlsx", Azure());
            Assert.True(ConnectionFactory.GetInstance().CreateConnection(settings).DeleteNode(new RequestDescriptor(settings.GetStorageType(), "old")));
            Assert.Equal("{\"paths\": []}", CloudClient(token).DownloadString(host + "?resource=filesystem&recursive=true"));
        }

        [Fact]
        public void MissingObjectGivesTheServersError()
        {
            Exception error = Assert.ThrowsAny<Exception>(() => Download("http://127.0.0.1:" + servers.HttpPort + "/None.xlsx"));
            Assert.Contains("404", error.Message + " " + (error.InnerException == null ? "" : error.InnerException.Message));
        }

        [Fact]
        public void GoogleCloudStorageWithoutProjectIsRefused()
        {
            ConnectorException error = Assert.Throws<ConnectorException>(() => Download("gs://books/Gcs.xlsx", Cloud(Token())));
            Assert.Contains("ProjectId", error.Message);
        }

        [Fact]
        public void FtpLoginWithAWrongPasswordIsRefused()
        {
            Served("Refused.xlsx");
            ParseException error = Assert.Throws<ParseException>(() => Download("ftp://127.0.0.1:" + servers.FtpPort + "/Refused.xlsx", "user", RemoteServers.FtpUser, "password", "wrong"));
            Assert.Contains("530", error.Message);
        }

        [Fact]
        public void FtpUriWithoutHostIsRefused()
        {
            ParseException error = Assert.Throws<ParseException>(() => Download("ftp://", "user", RemoteServers.FtpUser));
            Assert.Contains("connection string is invalid", error.Message);
        }

        [Fact]
        public void UnknownPrefixIsRefused()
        {
            ParseException error = Assert.Throws<ParseException>(() => ConnectionFactory.GetInstance().CreateConnection(Settings("nosuch://bucket/Book1.xlsx", new string[0])));
            Assert.Contains("not supported", error.Message);
        }
    }
}
