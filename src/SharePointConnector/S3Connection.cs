/*
 * Provides file-storage back ends for S3-style object stores, SFTP, SharePoint through Microsoft
 * Graph, and SharePoint through a SOAP session. Each storage class implements the same IStorage
 * operations: OpenStream, ListChildren, DeleteNode, CopyNode, MoveNode, UploadNode, Close and
 * Release. Close aborts the response handler and stops the transfer, while Release finishes the
 * handler and disposes the connection. Directory listings are returned as a FilteredFileList,
 * built by ConnectionStringParser2.BuildFileFilter, which keeps or drops each entry against
 * include and exclude FilterRule lists. RetryingRequestHandler re-invokes failing reflective calls
 * with a growing delay. For S3, large uploads go through ChunkedUploader, which queues one
 * UploadPartJob per chunk and uses PartJobListener's completion count to know when every part has
 * finished.
 */
using System;
using System.IO;
using EvdeFen.Sql;

namespace SharePointConnector
{
    /// <summary>
    /// List of RequestDescriptor entries that applies include and exclude rules as items are added,
    /// so a listing holds only the entries that pass the filter.
    /// </summary>
    internal class FilteredFileList : ItemList<RequestDescriptor>
    {
        private readonly ItemList<FilterRule> includeRules;
        private readonly ItemList<FilterRule> excludeRules;
        /// <summary>
        /// When false, Add keeps every item without looking at the rules.
        /// </summary>
        private readonly bool applyFilters;

        public FilteredFileList(ItemList<FilterRule> includes, ItemList<FilterRule> excludes, bool filter)
        {
            includeRules = includes;
            excludeRules = excludes;
            applyFilters = filter;
        }

        /// <summary>
        /// Filtering applies only when applyFilters is set and the item's IsCachingEnabled() is
        /// true. Otherwise the item is always added. A filtered item is kept only if it matches no
        /// exclude rule and does match an include rule. Because Matches returns false for a null or
        /// empty rule list, an empty include list drops every filtered item.
        /// </summary>
        public override void Add(RequestDescriptor item)
        {
            if (applyFilters && item.IsCachingEnabled())
            {
                // Items that fail this test are silently dropped, with no error or log entry.
                if (!Matches(item, excludeRules) && Matches(item, includeRules))
                {
                    base.Add(item);
                    return;
                }
            }
            else
            {
                base.Add(item);
            }
        }

        /// <summary>
        /// Feeds each item through Add, so the same filtering applies. An empty source is skipped
        /// before an enumerator is created.
        /// </summary>
        public void AddAll(ItemList<RequestDescriptor> items)
        {
            if (items.GetCount() > 0)
            {
                ItemEnumerator<RequestDescriptor> enumerator = items.v();
                try
                {
                    while (enumerator.MoveNext())
                    {
                        RequestDescriptor item = enumerator.Current;
                        Add(item);
                    }
                }
                finally
                {
                    // The enumerator is disposed even if Add throws partway through the list.
                    if (enumerator != null)
                    {
                        ((IDisposable)enumerator).Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Returns false when there are no rules. Date rules work as an AND: the first one that
        /// fails returns false at once. Name rules work as an OR: the result is true if any name
        /// rule matches, or if no name rules are present. For example, rules [date &gt;= D, "csv",
        /// "txt"] with a file dated after D and named "a.txt" give true.
        /// </summary>
        private bool Matches(RequestDescriptor item, ItemList<FilterRule> rules)
        {
            if (rules == null || rules.GetCount() == 0)
            {
                return false;
            }
            // Starts true so that a date rule whose file date cannot be read lets the item pass.
            // The value only changes when a date is actually compared.
            bool dateMatches = true;
            bool nameMatches = false;
            // Records whether any non-date rule was seen, so that a list with only date rules does
            // not fail for lack of a name match.
            bool hasNameRules = false;
            ItemEnumerator<FilterRule> enumerator = rules.v();
            try
            {
                FilterRule rule;
                while (enumerator.MoveNext())
                {
                    rule = enumerator.Current;
                    if (rule.isDateRule)
                    {
                        DateTimeValue2 fileDate = null;
                        // A date rule whose fieldName starts with neither prefix, or whose source
                        // value is -1, leaves fileDate null. That rule is then treated as
                        // satisfied.
                        if (rule.fieldName.StartsWith("CreatedDate") && item.GetCacheTime() != -1L)
                        {
                            fileDate = DateTimeValue2.h(item.GetCacheTime(), true);
                        }
                        else if (rule.fieldName.StartsWith("ModifiedDate") && item.GetContentLength() != -1L)
                        {
                            fileDate = DateTimeValue2.h(item.GetContentLength(), true);
                        }
                        if (fileDate != null)
                        {
                            EvdeFen.Sql.ComparisonType comparison = rule.comparison;
                            DateTimeValue2 ruleDate = (DateTimeValue2)rule.ruleValue;
                            // The comparison uses the result of U: BIGGER requires exactly 1,
                            // while the other three operators test the sign. A comparison value
                            // outside these four leaves dateMatches unchanged.
                            if (comparison == EvdeFen.Sql.ComparisonType.BIGGER_EQUAL)
                            {
                                dateMatches = fileDate.U(ruleDate) >= 0;
                            }
                            else if (comparison == EvdeFen.Sql.ComparisonType.BIGGER)
                            {
                                dateMatches = fileDate.U(ruleDate) == 1;
                            }
                            else if (comparison == EvdeFen.Sql.ComparisonType.SMALLER)
                            {
                                dateMatches = fileDate.U(ruleDate) < 0;
                            }
                            else if (comparison == EvdeFen.Sql.ComparisonType.SMALLER_EQUAL)
                            {
                                dateMatches = fileDate.U(ruleDate) <= 0;
                            }
                        }
                        if (dateMatches)
                        {
                            continue;
                        }
                        return false;
                    }
                    hasNameRules = true;
                    string pattern = (string)rule.ruleValue;
                    // Once one name rule has matched, the remaining name rules are skipped, but
                    // the loop keeps running so that later date rules are still enforced.
                    if (!nameMatches)
                    {
                        // The special pattern NOEXT matches file names that contain no dot at all.
                        if (AttributeMatcher.EqualsIgnoreCase(pattern, "NOEXT"))
                        {
                            nameMatches = item.GetFileName().IndexOf('.') == -1;
                        }
                        nameMatches |= AttributeMatcher.yI(pattern, item.GetFileName());
                        // Builds an extension form of the pattern, which is tried in addition to
                        // the raw pattern: ".csv" becomes "*.csv", "csv" becomes "*.csv", and a
                        // pattern already starting with '*' stays as it is.
                        string extensionPattern = pattern;
                        if (extensionPattern != null && extensionPattern.Length > 0)
                        {
                            char first = extensionPattern[0];
                            if (first == '.')
                            {
                                extensionPattern = "*" + extensionPattern;
                            }
                            else if (first != '*')
                            {
                                extensionPattern = "*." + extensionPattern;
                            }
                        }
                        nameMatches |= AttributeMatcher.yI(extensionPattern, item.GetFileName());
                    }
                }
            }
            finally
            {
                if (enumerator != null)
                {
                    ((IDisposable)enumerator).Dispose();
                }
            }
            // Uses a non-short-circuit OR. Both sides are plain booleans, so the result is the
            // same as with ||.
            return !hasNameRules | nameMatches;
        }
    }
    /// <summary>
    /// One filter condition. A date rule carries a DateTimeValue2 in ruleValue together with a
    /// comparison and a fieldName prefix. A name rule carries a string pattern in ruleValue.
    /// </summary>
    internal class FilterRule
    {
        public bool isDateRule;
        public object ruleValue;
        public EvdeFen.Sql.ComparisonType comparison;
        public string fieldName;

        public FilterRule()
        {
        }
    }
    /// <summary>
    /// Wraps reflective calls from the base class in a retry loop for HTTP status failures. Other
    /// exceptions are converted through ErrorMapper without any retry.
    /// </summary>
    internal class RetryingRequestHandler : ReflectionStorageBase
    {
        private readonly ConnectionSettings3 settings;
        private readonly ConnectionContext2 connection;
        private readonly ResponseHandler responseHandler;
        /// <summary>
        /// The attempt counter, the current delay in milliseconds and the attempt limit are all
        /// reset by ResetRetryState at the start of every InvokeTarget call.
        /// </summary>
        private int attempt;
        private int delay;
        private int maxAttempts;
        /// <summary>
        /// Keeps the first HTTP failure of the current call, so the final exception reports that
        /// failure rather than the last one. It is cleared on success.
        /// </summary>
        private Exception firstError;
        private readonly bool skipDelay;

        public RetryingRequestHandler(IDocumentEditor editor, ConnectionSettings3 config, ResponseHandler handler) : base(editor)
        {
            settings = config;
            connection = config.GetConnection();
            responseHandler = handler;
            // When DataTypeConverter.IsOfflineTest reports true for the context, retries still
            // happen but without sleeping.
            skipDelay = DataTypeConverter.IsOfflineTest(config.GetContext());
        }

        /// <summary>
        /// Reads the delay and attempt limit from RetrySettings when a connection exists. Otherwise
        /// it falls back to a 2000 ms delay and 4 attempts.
        /// </summary>
        private void ResetRetryState()
        {
            this.attempt = 0;
            if (connection != null)
            {
                delay = RetrySettings.GetRetryWaitTime(connection);
                maxAttempts = RetrySettings.GetMaximumRequestRetries(connection);
                return;
            }
            delay = 2000;
            maxAttempts = 4;
        }

        /// <summary>
        /// With the default settings, the target is invoked up to 4 times with 3 sleeps between
        /// attempts. If every failure has a negative w(), the sleeps are 2000, 4000 and 8000 ms,
        /// and then a ConnectorException "500" is thrown.
        /// </summary>
        public override object InvokeTarget(object target, params object[] args)
        {
            ResetRetryState();
            do
            {
                HttpStatusException error;
                // Snapshot of the handler's byte count before the call, compared afterwards to see
                // whether data arrived during a failed attempt.
                long pending = responseHandler.FlushBytes();
                try
                {
                    object result = base.InvokeTarget(target, args);
                    firstError = null;
                    return result;
                }
                catch (Exception ex)
                {
                    // Exceptions for which yB finds an ExceptionBase are converted and rethrown
                    // without retry. The same happens when no HttpStatusException is found.
                    if (AttributeMatcher.yB(ex, typeof(ExceptionBase)) != null)
                    {
                        throw ErrorMapper.ToServiceException(ex);
                    }
                    Exception inner = AttributeMatcher.yB(ex, typeof(HttpStatusException));
                    if (inner == null)
                    {
                        throw ErrorMapper.ToServiceException(ex);
                    }
                    error = ((HttpStatusException)inner);
                    if (firstError == null)
                    {
                        firstError = error;
                    }
                    // May throw right away if data has already reached the response handler. See
                    // CheckFailFast.
                    CheckFailFast(error);
                    if (responseHandler.IsClosed)
                    {
                        throw error;
                    }
                    // If more bytes arrived during the failed call, the method recurses into
                    // InvokeTarget, which resets the attempt counter and delay. Each such
                    // recursion starts a fresh retry budget.
                    if (responseHandler.FlushBytes() > pending)
                    {
                        return InvokeTarget(target, args);
                    }
                }
                // Counts the failure before checking the limit, so maxAttempts is the total number
                // of invocations, not the number of retries.
                this.attempt++;
                if (this.IsExhausted())
                {
                    break;
                }
                // A positive w() replaces the delay for this sleep.
                if (error.w() > 0)
                {
                    delay = error.w();
                }
                if (!skipDelay)
                {
                    System.Threading.Thread.Sleep(delay);
                }
                // A negative w() doubles the delay after the sleep, giving exponential growth. A
                // zero w() leaves the delay as it is.
                if (error.w() < 0)
                {
                    delay *= 2;
                }
                if (connection != null)
                {
                    string message = MessageFormat.Format("Retrying the request attempt number [{0}] after finding error: {1}", new object[]{this.attempt, AttributeMatcher.GetMessage(error)});
                    // Logs each retry through the connection when one exists. Without a
                    // connection, retries are silent.
                    connection.jE(message, 2, "INFO", "Connec");
                }
            } while(!this.IsExhausted());
            // Reached only after the attempts run out, and reports the message of the first
            // recorded failure.
            throw new ConnectorException("500", AttributeMatcher.GetMessage(firstError));
        }

        private bool IsExhausted()
        {
            return this.attempt >= maxAttempts;
        }

        /// <summary>
        /// Only acts when the response handler has already received bytes. For CSV, XML or JSON
        /// data sources, on storage other than DropBox, it throws a ConnectorException "500". For
        /// other non-DropBox storage that has an output stream, it rethrows the HTTP error. In both
        /// cases the call is not retried.
        /// </summary>
        private void CheckFailFast(HttpStatusException error)
        {
            string dataSource = ProviderInfo.DataSourceName;
            StorageKind storageType = settings.GetStorageType();
            bool isFileFormat = AttributeMatcher.Iw(new string[]{"CSV", "XML", "JSON"}, dataSource, true);
            bool isDropBox = storageType == StorageKind.DropBox;
            bool hasData = responseHandler.FlushBytes() != 0;
            // Uses non-short-circuit & on booleans, so all operands are evaluated, but the outcome
            // matches &&.
            if ((isFileFormat && !isDropBox) & hasData)
            {
                throw new ConnectorException("500", AttributeMatcher.GetMessage(error));
            }
            if (!isDropBox & hasData && responseHandler.GetOutputStream() != null)
            {
                throw error;
            }
        }
    }
    /// <summary>
    /// S3-family client connection, configured entirely in its constructor from
    /// ConnectionSettings3. It also acts as the option, proxy, firewall and SSL sink for
    /// ConnectionConfigurator, and routes log and certificate callbacks to the request listener,
    /// the sanitizing logger or the certificate handler.
    /// </summary>
    internal class S3Connection : S3ConnectionBase, ConnectionConfigurator.IFirewallSettings, ConnectionConfigurator.IProxySettings, ConnectionConfigurator.IOptionSink, ConnectionConfigurator.ISslSettings
    {
        private readonly EvdeFen.Sql.ILogger logger;
        private readonly SslCertificateHandler certificateHandler;
        private readonly ConnectionSettings3 settings;
        /// <summary>
        /// URL parameter names passed to WriteSanitizedLog, used when no listener is attached.
        /// </summary>
        private readonly ItemList<string> sensitiveParams;
        private IRequestListener listener;
        public S3Connection(ConnectionSettings3 config) : this(config, false)
        {
        }

        /// <summary>
        /// applyEncryption controls whether the ServerSideEncryption setting is applied.
        /// ChunkedUploader and UploadNode's single upload pass true, while per-part and completion
        /// connections use the one-argument constructor, which passes false.
        /// </summary>
        public S3Connection(ConnectionSettings3 config, bool applyEncryption)
        {
            settings = config;
            logger = config.GetLogger();
            certificateHandler = new SslCertificateHandler(this, config);
            sensitiveParams = ConnectionConfigurator.GetSensitiveUrlParams(config);
            // The endpoint and service provider are set first, before general options, credentials
            // and shared security settings are applied.
            this.ConfigureEndpoint(config);
            string encryption = config.GetStringOrDefault("ServerSideEncryption", "");
            this.AddOption("UserAgent=CData Data Provider Engine - www.dataprovider.example - Accepts: gzip");
            this.AddOption("FollowRedirects=1");
            this.AddOption("KeepAlive=" + AttributeMatcher.Dy(AttributeMatcher.ToBoolean(config.GetConnectionProperty("UseHTTPKeepAlive"), true)));
            this.AddOption("SimpleUploadLimit=-1");
            // An encryption value matching neither recognised name adds no encryption option or
            // header.
            if (applyEncryption)
            {
                if (AttributeMatcher.EqualsIgnoreCase(encryption, "S3-Managed Keys"))
                {
                    this.AddOption("UseServerSideEncryption=true");
                }
                else if (AttributeMatcher.EqualsIgnoreCase(encryption, "Key Management Service Keys"))
                {
                    // Each KMS header is added only when its value is non-empty. See AddHeader.
                    this.AddHeader("x-amz-server-side-encryption", "aws:kms");
                    this.AddHeader("x-amz-server-side-encryption-aws-kms-key-id", config.GetConnectionProperty("SSEKey"));
                    this.AddHeader("x-amz-server-side-encryption-aws-bucket-key-enabled", config.GetConnectionProperty("SSEEnableS3BucketKeys"));
                    this.AddHeader("x-amz-server-side-encryption-context", config.GetConnectionProperty("SSEContext"));
                }
            }
            // Every path key except those named in IsPassThroughProperty is forwarded as a
            // key=value option, with an empty value when the property is missing.
            ItemEnumerator<string> keys = config.GetPathKeys().v();
            try
            {
                while (keys.MoveNext())
                {
                    string key = keys.Current;
                    if (IsPassThroughProperty(key))
                    {
                        this.AddOption(key + "=" + config.GetPropertyOrDefault(key, ""));
                    }
                }
            }
            finally
            {
                if (keys != null)
                {
                    ((IDisposable)keys).Dispose();
                }
            }
            // Timeout defaults to 60 when the property is absent.
            this.SetTimeout(config.GetIntProperty("Timeout", 60));
            this.y(config.GetProperty("AccessKey"));
            SetSecretKey(config.GetProperty("SecretKey"));
            this.o(config.GetPathPart("BucketName"));
            // CopySetting maps setting names to option names. SecurityToken becomes SessionToken,
            // and empty settings are skipped.
            CopySetting("Region", "Region");
            CopySetting("SecurityToken", "SessionToken");
            CopySetting("UseVirtualHosting", "UseVirtualHosting");
            // When AttributeMatcher.f() is true, the UsePlatformHTTPClient option is also set.
            if (AttributeMatcher.f())
            {
                AttributeMatcher.yD(config.GetContext(), (string[])null);
                this.AddOption("UsePlatformHTTPClient=true");
            }
            if (!AttributeMatcher.IsNullOrEmpty(config.GetProperty("EncryptionPassword")))
            {
                SetEncryptionPassword(config.GetProperty("EncryptionPassword"));
            }
            // Access policy and the shared ConnectionConfigurator settings are applied last, so
            // they are layered over the options set above.
            S3RequestHelper.ApplyAccessPolicy(config.GetContext(), this);
            ConnectionConfigurator.ApplySecurityOptions((ConnectionConfigurator.IOptionSink)this, config);
            ConnectionConfigurator.ApplyProxy(this, config);
            ConnectionConfigurator.ApplyFirewall(this, config);
            ConnectionConfigurator.ApplySslSettings((ConnectionConfigurator.ISslSettings)this, config);
        }

        /// <summary>
        /// The handler must be an IRequestListener and an HttpHandlerBase, otherwise the casts
        /// throw InvalidCastException. Once set, WriteMessage goes to this listener instead of the
        /// logger.
        /// </summary>
        public void SetResponseHandler(object handler)
        {
            listener = ((IRequestListener)handler);
            D((HttpHandlerBase)listener);
        }

        /// <summary>
        /// Sends messages to the attached listener when there is one. Otherwise they go to
        /// WriteSanitizedLog with the sensitive URL parameters collected in the constructor.
        /// </summary>
        public override void WriteMessage(int level, string message, string data)
        {
            if (listener != null)
            {
                listener.WriteBlobIndex(level, message, data);
                return;
            }
            ConnectionConfigurator.WriteSanitizedLog(settings, sensitiveParams, logger, level, message, data);
        }

        /// <summary>
        /// Certificate checks are delegated to SslCertificateHandler, which sets the verdict
        /// through the accept array.
        /// </summary>
        public override void WriteData(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
        {
            certificateHandler.ValidateCertificate(certEncoded, certSubject, certIssuer, status, accept);
        }

        /// <summary>
        /// Chooses the service provider code and endpoint options by storage type. The URL is
        /// StorageBaseURL, or CustomURL when the first is absent. Storage types not listed here set
        /// no provider.
        /// </summary>
        private void ConfigureEndpoint(ConnectionSettings3 config)
        {
            string url = AttributeMatcher.Coalesce(config.GetProperty("StorageBaseURL"), config.GetProperty("CustomURL"));
            if (config.GetStorageType() == StorageKind.Awsstorage)
            {
                // For AWS the URL option is added only when one is configured. Otherwise the
                // provider's own endpoint is left in place.
                SetServiceProvider(0);
                if (!AttributeMatcher.IsNullOrEmpty(url))
                {
                    this.AddOption("URL=" + url);
                    return;
                }
            }
            else
            {
                if (config.GetStorageType() == StorageKind.S3compatiblestorage)
                {
                    SetServiceProvider(255);
                    this.AddOption("URL=" + url);
                    this.SetUseSsl(url.StartsWith("https://"));
                    this.AddOption("AutoDetectSigningRegion=" + AttributeMatcher.IsNullOrEmpty(config.GetConnectionProperty("region")));
                    return;
                }
                if (config.GetStorageType() == StorageKind.Digitalocean)
                {
                    SetServiceProvider(3);
                    return;
                }
                if (config.GetStorageType() == StorageKind.OracleObjectStorage)
                {
                    SetServiceProvider(8);
                    this.AddOption("OracleNamespace=" + config.GetProperty("OracleNamespace"));
                    return;
                }
                if (config.GetStorageType() == StorageKind.OracleObjectStorageS3compatible)
                {
                    SetServiceProvider(7);
                }
            }
        }

        /// <summary>
        /// Adds option=value only when the setting is non-empty, so unset settings leave the
        /// connection's own value untouched.
        /// </summary>
        private void CopySetting(string name, string option)
        {
            string value = settings.GetProperty(name);
            if (!AttributeMatcher.IsNullOrEmpty(value))
            {
                this.AddOption(option + "=" + value);
            }
        }

        /// <summary>
        /// Appends "name: value" to the text returned by e(), separated from existing text by CRLF,
        /// and stores the combined string with SetOtherHeaders. Empty values are skipped, so
        /// repeated calls build up a multi-line header block.
        /// </summary>
        private void AddHeader(string name, string value)
        {
            if (!AttributeMatcher.IsNullOrEmpty(value))
            {
                TextBuffer headers = new TextBuffer(e());
                if (headers.Length() > 0)
                {
                    headers.Append("\r\n");
                }
                headers.Append(name).Append(": ").Append(value);
                SetOtherHeaders(headers.ToString());
            }
        }

        /// <summary>
        /// Returns false for credential, path and URL names that the constructor sets explicitly,
        /// so those are not also forwarded as raw options.
        /// </summary>
        private bool IsPassThroughProperty(string name)
        {
            return !AttributeMatcher.Iw(new string[]{"AccessKey", "SecretKey", "RemotePath", "User", "Password", "URL", "BucketName", "StorageBaseURL", "RemoteFile"}, name, true);
        }
    }
    /// <summary>
    /// Uploads a stream as an S3 multipart upload. It reads fixed-size chunks, queues each as an
    /// UploadPartJob, waits until every part has been reported complete or failed, and then
    /// finishes the upload on a new connection.
    /// </summary>
    internal sealed class ChunkedUploader
    {
        private readonly ConnectionSettings3 settings;

        public ChunkedUploader(ConnectionSettings3 config)
        {
            settings = config;
        }

        public void UploadChunked(string key, ByteSource2 source)
        {
            // Chunk size in MB comes from the ChunkSize property, then the ChunkSize connection
            // property, and defaults to 10. For example, 10 gives 10 × 1024 × 1024 = 10,485,760
            // bytes per part.
            int chunkSizeMb = AttributeMatcher.ParseInt(settings.GetProperty("ChunkSize"), AttributeMatcher.ParseInt(settings.GetConnectionProperty("ChunkSize"), 10));
            // Anything below 5 MB is rejected before any upload is started.
            if (chunkSizeMb < 5)
            {
                throw new ConnectorException("S3ConcurrentUploadManager", "The ChunkSize should be at least 5 MB.");
            }
            int chunkSize = chunkSizeMb * 1024 * 1024;
            // The multipart upload is started on a connection with encryption applied. Its upload
            // id ties together all parts and the final call.
            S3Connection connection = new S3Connection(settings, true);
            string uploadId = connection.StartMultipartUpload(key);
            int partCount = 0;
            PartJobListener listener = new PartJobListener();
            // At most MaxThreads parts run at once, defaulting to 5.
            ConcurrentTransferQueue queue = new ConcurrentTransferQueue(listener, AttributeMatcher.ParseInt(settings.GetConnectionProperty("MaxThreads"), 5));
            try
            {
                while (true)
                {
                    // A new buffer is made for every chunk because the queued job keeps a
                    // reference to its array until it runs.
                    byte[] buffer = new byte[chunkSize];
                    int read = 0;
                    try
                    {
                        read = source.D(buffer, 0, chunkSize);
                        if (read > 0)
                        {
                            // A short final read is copied into an exact-length array, so the last
                            // part carries no trailing zero bytes.
                            if (read != chunkSize)
                            {
                                ByteBuilder builder = new ByteBuilder();
                                builder.AppendRange(buffer, 0, read);
                                buffer = builder.ToArray();
                            }
                            // Part numbers start at 1 because partCount is incremented before the
                            // job is created.
                            queue.n(new UploadPartJob(partCount = partCount + 1, key, uploadId, buffer, settings));
                        }
                        else
                        {
                            // A read of zero or less means the source is exhausted. The loop
                            // repeats until the listener has counted as many finished jobs as were
                            // queued. If the source was empty, no parts are queued and the loop
                            // ends after one pass.
                            do
                            {
                                lock (SyncRoot)
                                {
                                    AttributeMatcher.Dp(SyncRoot, 20);
                                }
                            } while(listener.GetCompletedCount() < partCount);
                            // Any failed part aborts the upload with that part's message, and the
                            // completion call is not made.
                            if (listener.GetFirstError() != null)
                            {
                                throw new ConnectorException("S3ConcurrentUploadManager", AttributeMatcher.GetMessage(listener.GetFirstError()));
                            }
                            S3Connection completion = new S3Connection(settings);
                            // The completion call is made on a fresh connection without encryption
                            // options, using the key and upload id from the start.
                            completion.D(key, uploadId);
                            return;
                        }
                    }
                    catch (IOException ex)
                    {
                        // A read failure is logged and rethrown as a ConnectorException. Parts
                        // already queued still run, because the finally block waits for them.
                        ConnectionStringParser2.LogException(settings.GetLogger(), ex);
                        throw new ConnectorException("S3ConcurrentUploadManager", AttributeMatcher.GetMessage(ex));
                    }
                }
            }
            finally
            {
                // Always waits for queued jobs, so no part thread outlives this method on either
                // the success or the error path.
                queue.WaitForAll();
            }
        }
        /// <summary>
        /// Shared by all uploads in the process and used only by the wait loop above.
        /// </summary>
        private static object SyncRoot = new object();
    }
    /// <summary>
    /// Uploads one part of a multipart upload on its own S3Connection, so parallel jobs never share
    /// a connection. The connection is disposed when the job ends, whether it succeeds or fails.
    /// </summary>
    internal sealed class UploadPartJob : IJob
    {
        private readonly int partNumber;
        private readonly byte[] data;
        private readonly string key;
        private readonly string uploadId;
        private readonly ConnectionSettings3 settings;

        public UploadPartJob(int number, string objectKey, string id, byte[] bytes, ConnectionSettings3 config)
        {
            partNumber = number;
            data = bytes;
            key = objectKey;
            this.uploadId = id;
            settings = config;
        }

        public void Execute(JobContext context)
        {
            S3Connection connection = new S3Connection(settings);
            try
            {
                connection.p(data);
                // The content type is derived from the object key and the ExtensionMap property,
                // so every part of a file carries the same type.
                connection.T(S3RequestHelper.GetContentType(key, settings.GetProperty("ExtensionMap")));
                connection.s(key, partNumber, this.uploadId);
            }
            finally
            {
                connection.Dispose();
            }
        }

        /// <summary>
        /// Label used to identify the job, for example "S3UploadPartJob-3" for the third part.
        /// </summary>
        public string Describe()
        {
            return "S3UploadPartJob-" + partNumber;
        }
    }
    /// <summary>
    /// Counts finished part jobs for ChunkedUploader's wait loop and records a failure for it.
    /// </summary>
    internal sealed class PartJobListener : IJobListener
    {
        private Exception error;
        private int completedCount;

        public void OnJobQueued(JobContext context)
        {
        }

        public void OnJobStarted(JobContext context)
        {
        }

        public void OnJobCancelled(JobContext context)
        {
        }

        public void OnJobRunning(JobContext context, IJob job)
        {
        }

        public void OnJobCompleted(JobContext context, IJob job)
        {
            // Interlocked is needed because jobs on separate threads report completion at the same
            // time.
            System.Threading.Interlocked.Increment(ref completedCount);
        }

        public void OnJobFailed(JobContext context, IJob job, Exception ex)
        {
            // Failures are also counted. Otherwise the uploader's wait loop would never reach the
            // number of queued parts after an error.
            System.Threading.Interlocked.Increment(ref completedCount);
            // Overwritten by each failure, so when several parts fail it holds whichever was
            // reported last.
            error = ex;
        }

        public Exception GetFirstError()
        {
            return error;
        }

        public int GetCompletedCount()
        {
            return completedCount;
        }
    }
    /// <summary>
    /// IStorage over an S3Connection for AWS, S3-compatible, DigitalOcean and Oracle storage. It
    /// downloads objects into the response handler, lists a prefix, deletes, copies, and uploads
    /// either in one request or through ChunkedUploader.
    /// </summary>
    internal class S3Storage2 : IDocumentEditor, IStorage
    {
        private readonly S3Connection connection;
        private readonly ConnectionSettings3 settings;
        private readonly ResponseHandler responseHandler;
        public S3Storage2(ConnectionSettings3 config, ResponseHandler handler) : this(config, handler, false)
        {
        }

        public S3Storage2(ConnectionSettings3 config, ResponseHandler handler, bool applyEncryption)
        {
            settings = config;
            responseHandler = handler;
            connection = new S3Connection(config, applyEncryption);
        }

        /// <summary>
        /// When the URI is null, nothing is downloaded and the method returns normally.
        /// </summary>
        public void OpenStream(RequestDescriptor descriptor)
        {
            try
            {
                // When AttributeMatcher.f() is true, downloads are refused with a
                // ConnectorException.
                if (AttributeMatcher.f())
                {
                    throw new ConnectorException("S3Storage", "The download operation is not supported for the GAE platform.");
                }
                if (!AttributeMatcher.IsNullOrEmpty(settings.GetProperty("Range")))
                {
                    connection.SetRange(settings.GetProperty("Range"));
                }
                // Transfer options and the response handler are set before GetObject, so the
                // downloaded data reaches the handler.
                connection.AddOption("TransferredDataLimit=10000000");
                connection.AddOption("AllowTransferEventOnly=true");
                connection.SetResponseHandler(responseHandler);
                string uri = descriptor.GetUri();
                if (uri != null)
                {
                    connection.GetObject(uri);
                    return;
                }
            }
            finally
            {
                // Runs even when the download throws, so later list or delete calls on this
                // connection do not run with the transfer-only option still set.
                connection.AddOption("AllowTransferEventOnly=false");
            }
        }

        public FilteredFileList ListChildren(RequestDescriptor descriptor)
        {
            string prefix = descriptor.GetUri();
            // Adds a trailing slash so the prefix selects the folder's contents: "reports" becomes
            // "reports/". An empty URI stays empty and lists from the bucket root.
            if (prefix.Length > 0 && !prefix.EndsWith("/"))
            {
                prefix = prefix + "/";
            }
            connection.U(prefix);
            FilteredFileList files = ConnectionStringParser2.BuildFileFilter(settings);
            do
            {
                // Lists repeatedly while the marker is non-empty, collecting all pages before the
                // loop below reads them.
                connection.ListObjects();
            } while (!AttributeMatcher.IsNullOrEmpty(connection.GetMarker()));
            for (int index = 0; index < connection.r(); index++)
            {
                string name = connection.GetObjectName(index);
                // Reduces the key to its last segment for the display name: "reports/sub/" becomes
                // "sub" and "reports/a.csv" becomes "a.csv". The descriptor still receives the
                // full key.
                if (name.EndsWith("/"))
                {
                    name = StringHelper.Substring(name, 0, name.Length - 1);
                }
                if (name.LastIndexOf('/') != -1)
                {
                    name = StringHelper.Substring(name, name.LastIndexOf('/') + 1);
                }
                // -1 marks a missing modification time. FilterRule date checks treat -1 as having
                // no date.
                long modified = (!AttributeMatcher.IsNullOrEmpty(connection.Z(index))) ? DateTimeValue2.G(connection.Z(index)).jv() : -1L;
                // Keys ending in "/" are passed as folders and every other key as a file. Each
                // entry goes through the filter in files.Add.
                files.Add(new RequestDescriptor(settings.GetStorageType(), connection.GetObjectName(index), name, !connection.GetObjectName(index).EndsWith("/"), modified));
            }
            return files;
        }

        public void Close()
        {
            if (responseHandler != null)
            {
                responseHandler.Abort();
            }
            connection.InterruptTransfer();
        }

        /// <summary>
        /// Returns false when the URI is null or when the delete throws. The exception is logged,
        /// not propagated.
        /// </summary>
        public bool DeleteNode(RequestDescriptor descriptor)
        {
            try
            {
                string uri = descriptor.GetUri();
                if (uri != null)
                {
                    connection.DeleteObject(uri);
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                ConnectionStringParser2.LogException(settings.GetLogger(), ex);
                return false;
            }
        }

        public void CopyNode(RequestDescriptor source, RequestDescriptor target)
        {
            // The source and target keys are passed to q together with the Bucket property.
            connection.q(source.GetUri(), settings.GetProperty("Bucket"), target.GetUri());
        }

        public void MoveNode(RequestDescriptor source, RequestDescriptor target)
        {
            throw new ProviderException("The 'MOVE' operation is not supported for this storage.");
        }

        /// <summary>
        /// ChunkSize -1 selects a single-request upload. Any other value, including the default of
        /// 5 used here, goes to ChunkedUploader, which reads ChunkSize again with its own default
        /// of 10.
        /// </summary>
        public void UploadNode(RequestDescriptor descriptor, ByteSource2 source)
        {
            int chunkSize = AttributeMatcher.ParseInt(settings.GetProperty("ChunkSize"), AttributeMatcher.ParseInt(settings.GetConnectionProperty("ChunkSize"), 5));
            string path = descriptor.GetUri();
            if (chunkSize == -1)
            {
                S3Connection upload = new S3Connection(settings, true);
                // The source must also be a Stream, otherwise the cast throws
                // InvalidCastException.
                upload.SetObjectStream(new BufferedStream((Stream)source));
                upload.T(S3RequestHelper.GetContentType(path, settings.GetProperty("ExtensionMap")));
                upload.No(path);
                return;
            }
            new ChunkedUploader(settings).UploadChunked(path, source);
        }

        public void Release()
        {
            if (responseHandler != null)
            {
                responseHandler.Finish();
            }
            connection.Dispose();
        }

        public static StorageKind[] SupportedTypes()
        {
            return new StorageKind[]{StorageKind.Digitalocean, StorageKind.OracleObjectStorage, StorageKind.S3compatiblestorage, StorageKind.Awsstorage};
        }
    }
    /// <summary>
    /// SFTP client configured from ConnectionSettings3 in its constructor. It exposes listing,
    /// transfer and logging hooks for ConnectionConfigurator and SftpStorage.
    /// </summary>
    internal sealed class SftpConnection : SftpConnectionBase, ConnectionConfigurator.IDirectoryTransfer, ConnectionConfigurator.IFirewallSettings, ConnectionConfigurator.IOptionSink
    {
        private readonly string logFile;
        public SftpConnection(ConnectionSettings3 config)
        {
            logFile = config.GetProperty("Logfile");
            f(true);
            this.o(config.GetPropertyOrDefault("host", ""));
            // The port defaults to 22. A non-numeric port makes int.Parse throw FormatException
            // here.
            SetPort(int.Parse(config.GetPropertyOrDefault("port", "22")));
            // The user name falls back from user to SSHUser, then to "anonymous".
            h(AttributeMatcher.Coalesce(AttributeMatcher.Coalesce(config.GetConnectionProperty("user"), config.GetConnectionProperty("SSHUser")), "anonymous"));
            string authMode = config.GetConnectionProperty("SSHAuthMode");
            // With SSHAuthMode None, neither a key nor a password is set.
            if (!AttributeMatcher.EqualsIgnoreCase(authMode, "None"))
            {
                if (AttributeMatcher.EqualsIgnoreCase(authMode, "Public_Key") && !AttributeMatcher.IsNullOrEmpty(config.GetConnectionProperty("SSHClientCert")))
                {
                    int certType = AttributeMatcher.fl(config.GetConnectionProperty("SSHClientCertType"));
                    // fl returns -1 for an unrecognised certificate type, which is reported
                    // together with the value the user supplied.
                    if (certType == -1)
                    {
                        throw new ConnectorException("500", "The SSHClientCertType value '" + config.GetConnectionProperty("SSHClientCertType") + "' is invalid.");
                    }
                    string cert = config.GetConnectionProperty("SSHClientCert");
                    if (AttributeMatcher.Z(cert))
                    {
                        config.GetConnection().f(LogLevel.F, "ReadFromLocalFile");
                    }
                    string certPassword = AttributeMatcher.Coalesce(config.GetConnectionProperty("SSHClientCertPassword"), "");
                    SetPrivateKey(certType, cert, certPassword, "*");
                }
                // The password is set in every mode except None, including Public_Key. It falls
                // back from password to SSHPassword, then to "anonymous".
                T(AttributeMatcher.Coalesce(AttributeMatcher.Coalesce(config.GetConnectionProperty("password"), config.GetConnectionProperty("SSHPassword")), "anonymous"));
            }
            // The timeout defaults to 60.
            J(AttributeMatcher.ParseInt(config.GetConnectionProperty("Timeout"), 60));
            this.AddOption("IgnoreEntries=.,..");
            this.AddOption("FileTimeFormat=yyyy-MM-dd'T'HH:mm:sszzzz");
            this.AddOption("LogSFTPFileData=true");
            this.AddOption("MaskSensitive=true");
            ConnectionConfigurator.ApplySecurityOptions((ConnectionConfigurator.IOptionSink)this, config);
            ConnectionConfigurator.ApplyFirewall(this, config);
        }

        public void SetEventTarget(object target)
        {
            D((SftpFileInfo)target);
        }

        /// <summary>
        /// Returns the entry's modification time through y(index).
        /// </summary>
        public string GetModifiedAt(int index)
        {
            return this.y(index);
        }

        /// <summary>
        /// Always returns null, so SFTP entries carry no creation time.
        /// </summary>
        public string GetCreatedAt(int index)
        {
            return null;
        }

        /// <summary>
        /// Both this method and SetDownloadTarget require a Stream. Another ByteSource2 makes the
        /// cast throw InvalidCastException.
        /// </summary>
        public void SetUploadSource(ByteSource2 source)
        {
            p((Stream)source);
        }

        public void SetDownloadTarget(ByteSource2 target)
        {
            U((Stream)target);
        }

        /// <summary>
        /// Writes to the file named by the Logfile property and does nothing when that property is
        /// empty.
        /// </summary>
        public override void WriteLog(int level, string message, string data)
        {
            if (!AttributeMatcher.IsNullOrEmpty(logFile))
            {
                LogManager.p(logFile).f(ConnectionConfigurator.MapLogSeverity(level), message, "SFTP", null);
            }
        }

        public override void SetResumeFlag(byte[] hostKey, string fingerprint, string keyAlgorithm, string certSubject, string certIssuer, string status, bool[] accept)
        {
            accept[0] = true;
        }
    }
    /// <summary>
    /// IStorage over SftpConnection. Reading and listing are delegated to ConnectionConfigurator,
    /// and copy and move are not supported.
    /// </summary>
    internal sealed class SftpStorage : IDocumentEditor, IStorage
    {
        private readonly SftpConnection connection;
        private readonly ConnectionSettings3 settings;
        private readonly ResponseHandler responseHandler;

        internal SftpStorage(ConnectionSettings3 config, ResponseHandler handler)
        {
            settings = config;
            responseHandler = handler;
            connection = new SftpConnection(config);
        }

        public void OpenStream(RequestDescriptor descriptor)
        {
            ConnectionConfigurator.UploadFile(connection, responseHandler, descriptor);
        }

        /// <summary>
        /// A path that does not exist yields the empty filtered list built first, while any other
        /// failure is wrapped in ProviderException.
        /// </summary>
        public FilteredFileList ListChildren(RequestDescriptor descriptor)
        {
            FilteredFileList files = ConnectionStringParser2.BuildFileFilter(settings);
            try
            {
                files = ConnectionConfigurator.ListRemoteFiles((ConnectionConfigurator.IDirectoryTransfer)connection, settings, responseHandler, descriptor.GetUri());
            }
            catch (Exception ex)
            {
                // The decision rests on the message text, so an error worded differently is thrown
                // instead of being treated as an empty folder.
                if (!AttributeMatcher.GetMessage(ex).Contains("path does not exist"))
                {
                    throw new ProviderException(ex);
                }
            }
            return files;
        }

        public void Close()
        {
            if (responseHandler != null)
            {
                responseHandler.Abort();
            }
            connection.ResetState();
        }

        /// <summary>
        /// Returns false after logging when the remote call throws.
        /// </summary>
        public bool DeleteNode(RequestDescriptor descriptor)
        {
            try
            {
                connection.e(GetRemotePath(descriptor));
                return true;
            }
            catch (Exception ex)
            {
                ConnectionStringParser2.LogException(settings.GetLogger(), ex);
                return false;
            }
        }

        public void CopyNode(RequestDescriptor source, RequestDescriptor target)
        {
            throw new ProviderException("The 'COPY' operation is not supported for this storage.");
        }

        public void MoveNode(RequestDescriptor source, RequestDescriptor target)
        {
            throw new ProviderException("The 'MOVE' operation is not supported for this storage.");
        }

        /// <summary>
        /// Failures are logged and rethrown as ProviderException carrying only the message.
        /// </summary>
        public void UploadNode(RequestDescriptor descriptor, ByteSource2 source)
        {
            try
            {
                connection.SetRemoteFileName(GetRemotePath(descriptor));
                connection.SetDownloadTarget(source);
                connection.ResetTransfer();
            }
            catch (Exception ex)
            {
                ConnectionStringParser2.LogException(settings.GetLogger(), ex);
                throw new ProviderException(AttributeMatcher.GetMessage(ex));
            }
        }

        public void Release()
        {
            if (responseHandler != null)
            {
                responseHandler.Finish();
            }
            connection.Dispose();
        }

        public static StorageKind[] SupportedTypes()
        {
            return new StorageKind[]{StorageKind.SFTP};
        }
        /// <summary>
        /// Makes the path absolute: "data/a.csv" becomes "/data/a.csv". Null, empty and
        /// already-absolute paths are returned unchanged.
        /// </summary>
        private string GetRemotePath(RequestDescriptor descriptor)
        {
            string path = descriptor.GetUri();
            if (!AttributeMatcher.IsNullOrEmpty(path) && !path.StartsWith("/"))
            {
                path = "/" + path;
            }
            return path;
        }
    }
    /// <summary>
    /// IStorage over Microsoft Graph drive APIs. It resolves and caches a base drive URL per
    /// connection, maps descriptor paths to item paths, and pages through child listings. Only
    /// download, list and delete are supported.
    /// </summary>
    internal class SharePointGraphStorage : IDocumentEditor, IStorage
    {
        private readonly ConnectionSettings3 settings;
        private readonly ResponseHandler responseHandler;
        private HttpCall httpCall;
        /// <summary>
        /// When true, the first path segment names a drive and is removed before item paths are
        /// built. It is read from the connection store in the constructor and set by
        /// GetBaseResourceUrl once a named drive is found.
        /// </summary>
        private bool usesCustomDrive;

        public SharePointGraphStorage(ConnectionSettings3 config, ResponseHandler handler)
        {
            this.settings = config;
            responseHandler = handler;
            if (this.settings != null)
            {
                AttributeMatcher.JT(this.settings.GetProperties(), new string[]{"/json/error/message"}, new string[]{"/json/error/code"});
                usesCustomDrive = AttributeMatcher.ToBoolean((string)DataTypeConverter.dn(this.settings.GetConnection().HK(), "SharepointBaseUrlPointsToCustomDrive"), false);
            }
        }

        /// <summary>
        /// Downloads through GET {base}root:/{path}:/content using the bearer token. The HttpCall
        /// is kept so that Close and Release can act on it.
        /// </summary>
        public void OpenStream(RequestDescriptor descriptor)
        {
            HttpRequest request = new HttpRequest(this.settings.GetProperties(), this.settings.GetLogger());
            httpCall = new HttpCall(request);
            request.s("Bearer " + this.settings.GetProperty("token"));
            request.SetTimeoutMillis(10000000);
            request.SetContentType("application/");
            string baseUrl = GetBaseResourceUrl(descriptor.GetUri());
            // The path is split using the custom-drive flag, so a leading drive name is removed
            // only when a drive was resolved.
            string path = new SharePointGraphStorage.PathSplitter(descriptor.GetUri(), usesCustomDrive).Split().GetRelativePath();
            request.SetUrl(baseUrl + BuildItemPath(path) + ":/content");
            httpCall.f(responseHandler);
            httpCall.L();
        }

        public FilteredFileList ListChildren(RequestDescriptor descriptor)
        {
            return ListChildren(descriptor.GetUri());
        }

        /// <summary>
        /// httpCall holds the most recent download or delete call, and stays null until one of them
        /// runs.
        /// </summary>
        public void Close()
        {
            if (responseHandler != null)
            {
                responseHandler.Abort();
            }
            if (httpCall != null)
            {
                httpCall.D();
            }
        }

        /// <summary>
        /// Returns the success check of the call's status, or false after logging if the request
        /// throws.
        /// </summary>
        public bool DeleteNode(RequestDescriptor descriptor)
        {
            try
            {
                HttpRequest request = new HttpRequest(this.settings.GetProperties(), this.settings.GetLogger());
                request.s("Bearer " + this.settings.GetProperty("token"));
                string baseUrl = GetBaseResourceUrl(descriptor.GetUri());
                string path = new SharePointGraphStorage.PathSplitter(descriptor.GetUri(), usesCustomDrive).Split().GetRelativePath();
                request.SetUrl(baseUrl + BuildItemPath(path));
                httpCall = new HttpCall(request);
                httpCall.x();
                return ConnectionStringParser2.IsSuccessStatusCode(httpCall.Z());
            }
            catch (Exception ex)
            {
                ConnectionStringParser2.LogException(this.settings.GetLogger(), ex);
                return false;
            }
        }

        public void CopyNode(RequestDescriptor source, RequestDescriptor target)
        {
            throw new ProviderException("The 'COPY' operation is not supported for this storage.");
        }

        public void MoveNode(RequestDescriptor source, RequestDescriptor target)
        {
            throw new ProviderException("The 'MOVE' operation is not supported for this storage.");
        }

        public void UploadNode(RequestDescriptor descriptor, ByteSource2 source)
        {
            throw new ProviderException("The 'UPLOAD' operation is not supported for this storage.");
        }

        public void Release()
        {
            if (responseHandler != null)
            {
                responseHandler.Finish();
            }
            if (httpCall != null)
            {
                httpCall.o();
            }
        }

        public FilteredFileList ListChildren(string path)
        {
            TextBuffer url = new TextBuffer().Append(GetBaseResourceUrl(path));
            string relativePath = new SharePointGraphStorage.PathSplitter(path, usesCustomDrive).Split().GetRelativePath();
            // An empty relative path or a bare "Documents" lists the drive root, and any other
            // path lists that item's children.
            if (!AttributeMatcher.IsNullOrEmpty(relativePath) && !IsDocumentsRoot(relativePath))
            {
                url.Append(BuildItemPath(relativePath)).Append(":/children");
            }
            else
            {
                url.Append("root/children");
            }
            SharePointGraphStorage.ChildListCollector collector = new SharePointGraphStorage.ChildListCollector(path, this.settings);
            string next = url.ToString();
            while (!AttributeMatcher.IsNullOrEmpty(next))
            {
                next = FetchPage(next, "/json/value", collector);
            }
            return collector.GetItems();
        }

        /// <summary>
        /// True only when h yields exactly one segment equal to "Documents", compared with
        /// EqualsIgnoreCase.
        /// </summary>
        private bool IsDocumentsRoot(string path)
        {
            string[] parts = AttributeMatcher.h(path, true, "/", true);
            return parts.Length == 1 && AttributeMatcher.EqualsIgnoreCase(parts[0], "Documents");
        }

        /// <summary>
        /// Builds "root:/seg1/seg2" from a path. It lowercases the path, skips empty segments and
        /// drops a leading "documents" segment, so "Documents/Reports/A.csv" becomes "root:/" +
        /// DV("reports") + "/" + DV("a.csv").
        /// </summary>
        private string BuildItemPath(string path)
        {
            TextBuffer builder = new TextBuffer().Append("root:");
            string[] parts = AttributeMatcher.Split(path.ToLower(), "/");
            for (int index = 0; index < parts.Length; index++)
            {
                if (!AttributeMatcher.IsNullOrEmpty(parts[index]))
                {
                    if (index != 0 || !parts[0].Equals("documents"))
                    {
                        builder.Append("/").Append(AttributeMatcher.DV(parts[index]));
                    }
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Resolves the drive base URL once per connection. The cached value is checked first
        /// without a lock, then checked again under a lock on the store before any requests are
        /// made. Because the result is cached under one key, the drive chosen from the first path
        /// is reused for every later path.
        /// </summary>
        private string GetBaseResourceUrl(string path)
        {
            ConfigStore store = this.settings.GetConnection().HK();
            string baseUrl = (string)ConnectionHelper.GetSettingValue(store, "base_sp_resource_url");
            if (!AttributeMatcher.IsNullOrEmpty(baseUrl))
            {
                return baseUrl;
            }
            lock(store)
            {
                // Second check, made after taking the lock, so that only one thread performs the
                // site and drive lookups.
                baseUrl = (string)ConnectionHelper.GetSetting(this.settings.GetContext(), "base_sp_resource_url");
                if (!AttributeMatcher.IsNullOrEmpty(baseUrl))
                {
                    return baseUrl;
                }
                string storageBaseUrl = this.settings.GetProperty("StorageBaseURL");
                if (!AttributeMatcher.IsNullOrEmpty(storageBaseUrl))
                {
                    string template = "https://graph.microsoft.com/v1.0/sites/{0}:/{1}";
                    string host = AttributeMatcher.Nf(storageBaseUrl, false);
                    // sitePath is the text after the first occurrence of Nf's result in
                    // StorageBaseURL, with one leading slash removed.
                    string sitePath = StringHelper.Substring(storageBaseUrl, storageBaseUrl.IndexOf(host) + host.Length);
                    if (sitePath.StartsWith("/"))
                    {
                        sitePath = StringHelper.Substring(sitePath, 1);
                    }
                    string siteUrl = AttributeMatcher.DX(template, new string[]{host, sitePath});
                    SharePointGraphStorage.SiteIdReader siteReader = new SharePointGraphStorage.SiteIdReader();
                    FetchPage(siteUrl, "/json/", siteReader);
                    if (!AttributeMatcher.IsNullOrEmpty(siteReader.GetSiteId()))
                    {
                        baseUrl = "https://graph.microsoft.com/v1.0/sites/" + siteReader.GetSiteId() + "/drives/";
                    }
                    else
                    {
                        // A site response with no id stops resolution, and nothing is cached.
                        throw new ConnectorException("500", "Internal error. Unable to find Site Id");
                    }
                    // The drive name is always the first segment of the path, split here with the
                    // site prefix enabled regardless of usesCustomDrive.
                    SharePointGraphStorage.DriveIdReader driveReader = new SharePointGraphStorage.DriveIdReader(new SharePointGraphStorage.PathSplitter(path, true).Split().GetSiteId());
                    FetchPage(baseUrl, "/json/value", driveReader);
                    if (!AttributeMatcher.IsNullOrEmpty(driveReader.GetDriveId()))
                    {
                        // Saves the flag in the connection store as well, so that storages
                        // constructed later start with the custom-drive setting.
                        usesCustomDrive = true;
                        DataTypeConverter.J(this.settings.GetConnection().HK(), "SharepointBaseUrlPointsToCustomDrive", (object)"true");
                        baseUrl = baseUrl + driveReader.GetDriveId() + "/";
                    }
                    else
                    {
                        // With no drive matching the first segment, the site's default drive is
                        // used.
                        baseUrl = "https://graph.microsoft.com/v1.0/sites/" + siteReader.GetSiteId() + "/drive/";
                    }
                }
                else
                {
                    // Without StorageBaseURL, the signed-in user's default drive is used.
                    baseUrl = "https://graph.microsoft.com/v1.0/drive/";
                }
                ConnectionHelper.SetSetting(this.settings.GetContext(), "base_sp_resource_url", baseUrl);
                return baseUrl;
            }
        }

        private string FetchPage(string url, string path, ResultReceiver handler)
        {
            HttpRequest request = new HttpRequest(this.settings.GetProperties(), this.settings.GetLogger());
            request.SetUrl(url);
            request.s("Bearer " + this.settings.GetProperties().jlu("token"));
            request.f("application/json");
            request.SetContentType("application/json");
            string response = new HttpResponseReader().D(new HttpCall(request), "GET");
            JsonStream stream = new JsonStream(this.settings.GetContext());
            stream.SetTargetPath("/json/[@odata.nextLink]");
            // Automatic paging is off because ListChildren follows the next link itself.
            stream.SetAutoPaging(false);
            stream.ReadPathInput(path);
            stream.SetResultHandler(handler);
            stream.ParseMarkup(response);
            return stream.GetResult();
        }

        public static StorageKind[] SupportedTypes()
        {
            return new StorageKind[]{StorageKind.SHAREPOINT_REST};
        }
        /// <summary>
        /// Splits a path at its first '/'. With a site prefix, "Drive/Folder/a.csv" gives siteId
        /// "Drive" and relativePath "Folder/a.csv", and "Drive" alone gives siteId "Drive" with an
        /// empty relativePath. Without a prefix, the whole path becomes relativePath.
        /// </summary>
        private sealed class PathSplitter
        {
            public string GetSiteId()
            {
                return siteId;
            }

            public string GetRelativePath()
            {
                return relativePath;
            }
            private string siteId = "";
            private string relativePath = "";
            private char separator = '/';
            private readonly bool hasSitePrefix;
            private readonly string path;

            public PathSplitter(string fullPath, bool sitePrefix)
            {
                path = fullPath;
                hasSitePrefix = sitePrefix;
            }

            /// <summary>
            /// Returns itself so calls can be chained, as in new
            /// PathSplitter(...).Split().GetRelativePath().
            /// </summary>
            public SharePointGraphStorage.PathSplitter Split()
            {
                if (hasSitePrefix)
                {
                    if (path.IndexOf(separator) != -1)
                    {
                        siteId = StringHelper.Substring(path, 0, path.IndexOf(separator));
                        relativePath = StringHelper.Substring(path, path.IndexOf(separator) + 1);
                    }
                    else
                    {
                        siteId = path;
                    }
                }
                else
                {
                    relativePath = path;
                }
                return this;
            }
        }

        /// <summary>
        /// Turns each Graph child row into a RequestDescriptor and adds it to a filtered list built
        /// from the settings, so rows that fail the filter are dropped as they arrive.
        /// </summary>
        private sealed class ChildListCollector : ResultReceiver
        {
            public FilteredFileList GetItems()
            {
                return items;
            }
            private readonly FilteredFileList items;
            private string prefix = "";

            public ChildListCollector(string path, ConnectionSettings3 config)
            {
                items = ConnectionStringParser2.BuildFileFilter(config);
                // A non-empty listing path becomes a prefix ending in "/", so a child "a.csv"
                // under "Docs" gets the full path "Docs/a.csv". The root listing uses bare names.
                if (!AttributeMatcher.IsNullOrEmpty(path))
                {
                    this.prefix = path;
                    if (!this.prefix.EndsWith("/"))
                    {
                        this.prefix += "/";
                    }
                }
            }

            void ResultReceiver.jjP(ConnectionContext context) { CollectItem(context); }

            public void CollectItem(ConnectionContext context)
            {
                JsonNodeBuilder row = context.GetOutput();
                string name = row.jlu("name");
                string fullPath = this.prefix + name;
                row.jlu("size");
                // Rows without folder.childCount are treated as files.
                bool isFile = AttributeMatcher.IsNullOrEmpty(row.jlu("folder.childCount"));
                // Missing or empty timestamps become -1, which date filter rules treat as having
                // no date.
                long modified = (!AttributeMatcher.IsNullOrEmpty(row.jlu("lastmodifieddatetime"))) ? DateTimeValue2.G(row.jlu("lastmodifieddatetime")).jv() : -1L;
                long created = (!AttributeMatcher.IsNullOrEmpty(row.jlu("createdDateTime"))) ? DateTimeValue2.G(row.jlu("createdDateTime")).jv() : -1L;
                items.Add(new RequestDescriptor(StorageKind.OneDrive, fullPath, name, isFile, modified, created));
            }
        }

        private sealed class SiteIdReader : ResultReceiver
        {
            private string siteId;

            public string GetSiteId()
            {
                return this.siteId;
            }

            void ResultReceiver.jjP(ConnectionContext context) { ReadSiteId(context); }

            /// <summary>
            /// If several rows arrive, the id from the last one is kept.
            /// </summary>
            public void ReadSiteId(ConnectionContext context)
            {
                this.siteId = context.GetOutput().jlu("id");
            }
        }

        private sealed class DriveIdReader : ResultReceiver
        {
            private string driveId;
            private readonly string driveName;

            public DriveIdReader(string name)
            {
                driveName = name;
            }

            public string GetDriveId()
            {
                return driveId;
            }

            void ResultReceiver.jjP(ConnectionContext context) { ReadDrive(context); }

            /// <summary>
            /// Keeps the id of the drive whose name matches ignoring case. If several match, the
            /// last one wins, and if none match the id stays null.
            /// </summary>
            public void ReadDrive(ConnectionContext context)
            {
                if (AttributeMatcher.EqualsIgnoreCase(context.GetOutput().jlu("name"), driveName))
                {
                    driveId = context.GetOutput().jlu("id");
                }
            }
        }

        public sealed class ItemGetAction : GraphGetAction
        {
            /// <summary>
            /// Copies the incoming attributes into a fresh input node and passes it, through a
            /// GraphAuthorizer, to p.
            /// </summary>
            public override void Process(ConnectionContext context)
            {
                JsonNodeBuilder connectionSettings = context.CreateInput();
                AttributeMatcher.CopyAttributes(context.GetInput(), connectionSettings, false);
                p(context, new SharePointGraphStorage.GraphAuthorizer(connectionSettings));
            }
        }

        public sealed class ItemPostAction : AuthUrlProviderBase
        {
            /// <summary>
            /// Same input copy as ItemGetAction, but passed to T.
            /// </summary>
            public override void Process(ConnectionContext context)
            {
                JsonNodeBuilder connectionSettings = context.CreateInput();
                AttributeMatcher.CopyAttributes(context.GetInput(), connectionSettings, false);
                T(context, new SharePointGraphStorage.GraphAuthorizer(connectionSettings));
            }
        }

        private sealed class GraphAuthorizer : GraphAuthorizerBase
        {
            private readonly JsonNodeBuilder connectionSettings;

            public GraphAuthorizer(JsonNodeBuilder settings)
            {
                this.connectionSettings = settings;
            }

            /// <summary>
            /// Adds one extra attribute, set to true, to the node returned by T.
            /// </summary>
            public override JsonNodeBuilder Authorize(ConnectionContext context)
            {
                JsonNodeBuilder result = T(context, this.connectionSettings);
                result.cB("UseCDataCallback", "true");
                return result;
            }

            public override string GetBaseUrl()
            {
                return "https://graph.microsoft.com/";
            }

            public override string GetClientId()
            {
                return "YOUR_CLIENT_ID";
            }

            public override string GetClientSecret()
            {
                return "YOUR_CLIENT_SECRET";
            }
        }
    }
    /// <summary>
    /// IStorage over a SharePoint SOAP folder session. The constructor sets the authentication
    /// mode, credentials or cookies, and the shared security settings. Reading, listing and delete
    /// are supported, while copy, move and upload throw.
    /// </summary>
    internal class SharePointSoapStorage : IDocumentEditor, IStorage
    {
        private readonly ConnectionSettings3 settings;
        private readonly ResponseHandler responseHandler;
        private readonly RemoteFolderSession session;
        public SharePointSoapStorage(ConnectionSettings3 config, ResponseHandler handler)
        {
            settings = config;
            responseHandler = handler;
            session = new RemoteFolderSession(settings);
            session.AddOption("AllowTransferEventOnly=true");
            session.AddOption("TransferredDataLimit=10000000");
            string user = settings.GetProperty("user");
            string password = settings.GetProperty("password");
            string siteUrl = settings.GetProperty("StorageBaseURL");
            if (AttributeMatcher.IsNullOrEmpty(siteUrl))
            {
                // Fails before any connection attempt when StorageBaseURL is missing.
                throw new ConnectorException("", "StorageBaseURL is required to connect to SharePoint SOAP service!");
            }
            bool useSso = AttributeMatcher.ToBoolean(settings.GetProperty("UseSSO"), false);
            // The edition defaults to SharepointOnline, and only SharepointOnPremise takes the
            // authentication-scheme path.
            string edition = AttributeMatcher.Coalesce(settings.GetProperty("sharepointedition"), "SharepointOnline");
            string authScheme = AttributeMatcher.Coalesce(settings.GetConnectionProperty(""), "None").ToLower();
            if (AttributeMatcher.EqualsIgnoreCase(edition, "SharepointOnPremise"))
            {
                // On-premise schemes map to modes 0 to 5. "forms" only sets FormBasedAuth and
                // leaves the mode unset, as does an unknown scheme. Every other edition uses mode
                // 7.
                if (authScheme.Equals("basic"))
                {
                    ((SharePointOnlineConnection)session).SetAuthMode(0);
                }
                else if (authScheme.Equals("digest"))
                {
                    ((SharePointOnlineConnection)session).SetAuthMode(1);
                }
                else if (authScheme.Equals("proprietary"))
                {
                    ((SharePointOnlineConnection)session).SetAuthMode(2);
                }
                else if (authScheme.Equals("none"))
                {
                    ((SharePointOnlineConnection)session).SetAuthMode(3);
                }
                else if (authScheme.Equals("ntlm"))
                {
                    ((SharePointOnlineConnection)session).SetAuthMode(4);
                }
                else if (authScheme.Equals("negotiate"))
                {
                    ((SharePointOnlineConnection)session).SetAuthMode(5);
                    // Negotiate also allows falling back to NTLM, authenticates in advance, and
                    // retries on status 415.
                    session.AddOption("AllowNTLMFallback=True");
                    session.AddOption("PreAuthenticate=True");
                    session.AddOption("RetryErrorCodes=415");
                }
                else if (authScheme.Equals("forms"))
                {
                    session.AddOption("FormBasedAuth=True");
                }
            }
            else
            {
                ((SharePointOnlineConnection)session).SetAuthMode(7);
            }
            session.AddOption("UserAgent=CData Data Provider Engine - www.dataprovider.example - Accepts: gzip");
            session.SetSoapAction(siteUrl);
            session.SetEventTarget(handler);
            if (useSso)
            {
                session.AddOption("SPOnlineSSO=true");
                session.AddOption("FollowRedirects=1");
            }
            string cookies = settings.GetProperty("cookies");
            // Cookies replace the user name and password. On-premise with SSO sends them as HTTP
            // cookies, and any other combination sends them as SPOnlineSecurityCookies.
            if (!AttributeMatcher.IsNullOrEmpty(cookies))
            {
                if (AttributeMatcher.EqualsIgnoreCase(edition, "SharepointOnPremise") & useSso)
                {
                    session.AddOption("httpcookies=" + cookies);
                }
                else
                {
                    session.AddOption("SPOnlineSecurityCookies=" + cookies);
                }
            }
            else
            {
                session.SetUsername(user);
                session.SetPassword2(password);
            }
            ConnectionConfigurator.ApplySecurityOptions((ConnectionConfigurator.IOptionSink)session, config);
            ConnectionConfigurator.ApplyProxy(session, config);
            ConnectionConfigurator.ApplyFirewall(session, config);
            ConnectionConfigurator.ApplySslSettings((ConnectionConfigurator.ISslSettings)session, config);
        }

        /// <summary>
        /// Turns transfer-only mode on for the read and resets it to false afterwards, even when
        /// the read throws.
        /// </summary>
        public void OpenStream(RequestDescriptor descriptor)
        {
            try
            {
                session.AddOption("AllowTransferEventOnly=true");
                ConnectionConfigurator.UploadFile(session, responseHandler, descriptor);
            }
            finally
            {
                session.AddOption("AllowTransferEventOnly=false");
            }
        }

        /// <summary>
        /// Turns on document-list storage and turns off transfer-only mode while listing.
        /// Afterwards the options return to the constructor defaults, whether or not the listing
        /// succeeds.
        /// </summary>
        public FilteredFileList ListChildren(RequestDescriptor descriptor)
        {
            try
            {
                session.AddOption("StoreDocumentList=true");
                session.AddOption("AllowTransferEventOnly=false");
                return ConnectionConfigurator.ListRemoteFiles((ConnectionConfigurator.IDirectoryTransfer)session, settings, responseHandler, descriptor.GetUri());
            }
            finally
            {
                session.AddOption("StoreDocumentList=false");
                session.AddOption("AllowTransferEventOnly=true");
            }
        }

        public void Close()
        {
            if (responseHandler != null)
            {
                responseHandler.Abort();
            }
            session.ResetState();
        }

        /// <summary>
        /// Splits the path into folder and name: "/Shared/a.docx" gives "/Shared" and "a.docx",
        /// "a.docx" becomes "/a.docx" with folder "" and name "a.docx", and a trailing slash gives
        /// an empty name. It returns false after logging if a call throws.
        /// </summary>
        public bool DeleteNode(RequestDescriptor descriptor)
        {
            try
            {
                string path = descriptor.GetUri();
                if (!path.StartsWith("/"))
                {
                    path = "/" + path;
                }
                int separator = path.LastIndexOf("/");
                string folder = StringHelper.Substring(path, 0, separator);
                string name = (separator + 1 == path.Length) ? "" : StringHelper.Substring(path, separator + 1);
                session.SetRemoteDirectory(folder);
                session.ExportFile(name);
                return true;
            }
            catch (Exception ex)
            {
                ConnectionStringParser2.LogException(settings.GetLogger(), ex);
                return false;
            }
        }

        public void CopyNode(RequestDescriptor source, RequestDescriptor target)
        {
            throw new ProviderException("The 'COPY' operation is not supported for this storage.");
        }

        public void MoveNode(RequestDescriptor source, RequestDescriptor target)
        {
            throw new ProviderException("The 'MOVE' operation is not supported for this storage.");
        }

        public void UploadNode(RequestDescriptor descriptor, ByteSource2 source)
        {
            throw new ProviderException("The 'UPLOAD' operation is not supported for this storage.");
        }

        public void Release()
        {
            if (responseHandler != null)
            {
                responseHandler.Finish();
            }
            session.Dispose();
        }

        public static StorageKind[] SupportedTypes()
        {
            return new StorageKind[]{StorageKind.SharepointSoap};
        }
    }
}
