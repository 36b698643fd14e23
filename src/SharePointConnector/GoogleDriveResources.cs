/*
 * Builds Google Drive listings by querying the Drive v3 API and assembling the results into an
 * in-memory folder tree. LoadRootFolder settles the root ID and a FolderScope once from the
 * FolderId connection property. ListNodes then fetches folders, links them under the root, cuts
 * the tree to the requested path and depth, fetches files for the folders left, and exports
 * descriptors carrying each item's Drive ID and parent IDs as headers. ResolveNode uses those
 * headers, or a listing of the parent folder, to map a path to a Drive ID. ResourceQueryRunner
 * runs its searches as parallel jobs. The handler field is reused by downloads and metadata
 * queries.
 */
namespace SharePointConnector {
	internal sealed class GoogleDriveResources {
		private readonly ConnectionContext context;
		private readonly JsonNodeBuilder properties;
		private readonly ConnectionSettings3 settings;
		private HttpCallHandler handler;
		/// <summary>
		/// Null until LoadRootFolder has run; then a Drive folder ID or the text "SharedWithMe",
		/// which stands for the virtual Shared with me folder throughout this class.
		/// </summary>
		private string rootId;
		private string driveId;
		private enum FolderScope {
			MyDrive = 0,
			SharedWithMe = 1,
			SharedDrive = 2,
			Unspecified = 3
		}
		private FolderScope scope = FolderScope.Unspecified;
		public GoogleDriveResources(ConnectionSettings3 connectionSettings) {
			context = connectionSettings.GetContext();
			this.properties = connectionSettings.GetProperties();
			settings = connectionSettings;
		}
		/// <summary>
		/// Resolves only once, since a non-null rootId returns at once. Without FolderId the scope
		/// is Unspecified and rootId is the ID the API gives for the alias "root". The values
		/// "root" and "my-drive" select MyDrive; "SharedWithMe" and "shared-with-me" select the
		/// virtual folder. Any other value is looked up as a folder ID.
		/// </summary>
		private void LoadRootFolder() {
			if (this.rootId != null) {
				return;
			}
			this.rootId = GetFile("root", "id").jlu("id");
			string folderId = settings.GetConnectionProperty("FolderId");
			if (!AttributeMatcher.IsNullOrEmpty(folderId)) {
				bool ownedByMe;
				if (AttributeMatcher.Iw(new string[] { "root", "my-drive" }, folderId, false)) {
					ownedByMe = true;
				} else if (AttributeMatcher.Iw(new string[] { "SharedWithMe", "shared-with-me" }, folderId, false)) {
					this.rootId = "SharedWithMe";
					ownedByMe = false;
				} else {
					// rootId is cleared first so that, if the lookup throws, the next call repeats
					// the whole resolution instead of returning early with the root's ID.
					this.rootId = null;
					JsonNodeBuilder file = GetFile(folderId, "ownedByMe,driveId");
					this.rootId = folderId;
					driveId = file.jlu("driveId");
					ownedByMe = AttributeMatcher.ToBoolean(file.jlu("ownedByMe"), true);
				}
				// A folder in a shared drive gets SharedDrive scope whoever owns it.
				if (!AttributeMatcher.IsNullOrEmpty(driveId)) {
					scope = FolderScope.SharedDrive;
					return;
				}
				if (!ownedByMe) {
					// Only the virtual folder may be not owned; a specific folder shared with the
					// user is refused, and rootId is reset so a later call resolves again.
					if (!this.rootId.Equals("SharedWithMe")) {
						this.rootId = null;
						throw new ParseException("500", "FolderId cannot be used with 'Shared with me' folders.");
					}
					scope = FolderScope.SharedWithMe;
					return;
				}
				scope = FolderScope.MyDrive;
				return;
			}
			scope = FolderScope.Unspecified;
		}
		/// <summary>
		/// An empty ID, as when ResolveNode found no Drive ID, is reported as a 404 ParseException.
		/// The call is kept in handler so Close and Finish reach it, and content goes to output
		/// rather than being returned.
		/// </summary>
		protected internal void Download(string path, string fileId, ResponseHandler output, ConnectionContext2 connection) {
			if (AttributeMatcher.IsNullOrEmpty(fileId)) {
				throw new ParseException("404", "The file " + path + " could not be found.");
			}
			HttpRequest request = GoogleDriveStorageSource.CreateRequest(connection, "/files/" + fileId + "?alt=media&supportsAllDrives=true", this.properties);
			this.handler = new HttpCallHandler(request, (IStreamListener)null);
			this.handler.p().f(output);
			this.handler.o();
		}
		/// <summary>
		/// depth 0 lists the folder's direct children, -1 lists without limit, and a larger value
		/// adds that many further levels. Folders are fetched and linked first, the tree is cut to
		/// path and depth, and only then are files fetched for the folders that remain.
		/// </summary>
		protected internal FilteredFileList ListNodes(string path, int depth) {
			FilteredFileList nodes = ConnectionStringParser2.BuildFileFilter(settings);
			LoadRootFolder();
			path = TrimSlashes(path);
			bool allDrives;
			ItemList<GoogleDriveResources.FolderNode> drives = null;
			// A configured shared-drive folder searches that drive, while My Drive and Shared with
			// me scopes search only the user's own files. Without FolderId,
			// IncludeItemsFromAllDrives decides, and shared drives become children of the root so
			// a path can begin with a drive name.
			if (scope == FolderScope.SharedDrive) {
				allDrives = true;
			} else if (scope == FolderScope.MyDrive || scope == FolderScope.SharedWithMe) {
				allDrives = false;
			} else {
				allDrives = AttributeMatcher.ToBoolean(settings.GetConnectionProperty("IncludeItemsFromAllDrives"), false);
				drives = allDrives ? this.ListSharedDrives(this.rootId) : new ItemList<GoogleDriveResources.FolderNode>();
				driveId = FindDriveId(path, drives);
				drives.Add(new GoogleDriveResources.FolderNode("SharedWithMe", "SharedWithMe", new string[] { this.rootId }));
				// A path whose first segment names no shared drive falls back to the user's own
				// files: "Team/Reports" searches a drive named Team, "Docs/Reports" does not
				// search shared drives.
				if (driveId == null && !AttributeMatcher.IsNullOrEmpty(path)) {
					allDrives = false;
				}
			}
			GoogleDriveResources.FolderTree tree = new GoogleDriveResources.FolderTree(this.rootId, drives);
			// In Shared with me scope no folder queries run; the tree is just the root, whose ID
			// is the virtual folder's.
			if (scope != FolderScope.SharedWithMe) {
				// With no parent IDs and sharedWithMe false, this runner fetches every non-trashed
				// folder in the chosen corpora.
				ItemList<GoogleDriveResources.FolderNode> folders = new GoogleDriveResources.ResourceQueryRunner(settings.GetConnection(), context, this.properties, null, false, allDrives, driveId).QueryFolders();
				tree.AttachChildren(folders);
				tree = tree.FindFolder(path, depth);
				if (tree == null) {
					throw new ParseException("404", "The folder path, " + path + " could not be found.");
				}
				// IDs of the found folder and its subfolders down to depth; for depth 0 only the
				// folder's own ID, so only its direct files are fetched.
				ItemList<string> parentIds = tree.CollectPaths(depth);
				ItemList<GoogleDriveResources.FolderNode> files = new GoogleDriveResources.ResourceQueryRunner(settings.GetConnection(), context, this.properties, parentIds, false, allDrives, driveId).QueryFolders();
				tree.AttachNodes(files);
			}
			// Shared items are fetched when the scope is Shared with me, when the listed path is
			// the virtual folder itself, or when a nonzero depth keeps that folder in the tree.
			// Items with no parents were given the virtual folder as parent by ParentQueryJob, so
			// they land under it.
			if (scope == FolderScope.SharedWithMe || AttributeMatcher.EqualsIgnoreCase("SharedWithMe", tree.GetRoot().GetId()) || depth != 0 && tree.ContainsId("SharedWithMe")) {
				ItemList<GoogleDriveResources.FolderNode> shared = new GoogleDriveResources.ResourceQueryRunner(settings.GetConnection(), context, this.properties, null, true, false, null).QueryFolders();
				tree.AttachNodes(shared);
			}
			// Paths start from the listed path, so listing "Docs" yields "Docs/a.txt"; the listed
			// folder itself is not part of the result.
			tree.ExportNodes(tree.GetRoot(), path, nodes);
			return nodes;
		}
		/// <summary>
		/// A node that already carries its Drive ID, and its parents when needParents is set, comes
		/// back unchanged with no request. Otherwise the parent folder is listed one level deep and
		/// the entry whose path matches ignoring case is returned: for "a/b/c.txt" the listing of
		/// "a/b" is searched for "a/b/c.txt".
		/// </summary>
		protected internal RequestDescriptor ResolveNode(RequestDescriptor node, bool needParents) {
			if (!AttributeMatcher.IsNullOrEmpty(node.GetHeader("GoogleDriveInternalId"))) {
				if (!needParents || !AttributeMatcher.IsNullOrEmpty(node.GetHeader("Parents"))) {
					return node;
				}
			}
			ConnectionSettings3.Trace("Updating StorageNode's extra info by listing resources. GoogleDriveStorageSource.GOOGLE_DRIVE_INTERNAL_ID or GoogleDriveResources.PARENTS_EXTRA_INFO is missing. Ensure that you are using StorageNode(Storage storageSourceType, String absolutePath, Hashtable extraInfo) as the StorageNode's constructor.");
			if (node.GetUri().Length == 0) {
				LoadRootFolder();
				RequestDescriptor root = new RequestDescriptor(StorageKind.GoogleDrive, "");
				root.SetHeader("GoogleDriveInternalId", this.rootId);
				root.SetHeader("Parents", "");
				return root;
			}
			string parentPath = this.GetParentPath(node.GetUri());
			string path = TrimSlashes(node.GetUri());
			using (ItemEnumerator<RequestDescriptor> e = ListNodes(parentPath, 0).v()) {
				while (e.MoveNext()) {
					RequestDescriptor candidate = e.Current;
					if (AttributeMatcher.EqualsIgnoreCase(candidate.GetUri(), path)) {
						return candidate;
					}
				}
			}
			// Reached when the parent listing holds no such entry; a parent folder that cannot be
			// found fails earlier inside ListNodes with a 404.
			throw new ParseException("[GDrive Storage]", "Unable to find the specified resource: " + node.GetUri());
		}
		protected internal JsonNodeBuilder GetFile(string fileId, string fields) {
			return QueryAll("/files/" + fileId + "?fields=" + fields + "&supportsAllDrives=true", "/json").Get(0);
		}
		private ItemList<GoogleDriveResources.FolderNode> ListSharedDrives(string parentId) {
			// Shared drives are read 100 per page, QueryAll following the page tokens; each
			// becomes a folder node whose parent is parentId, the tree root.
			ItemList<JsonNodeBuilder> sharedDrives = QueryAll("/drives?pageSize=100", "/json/drives");
			ItemList<GoogleDriveResources.FolderNode> drives = new ItemList<GoogleDriveResources.FolderNode>();
			using (ItemEnumerator<JsonNodeBuilder> e = sharedDrives.v()) {
				while (e.MoveNext()) {
					JsonNodeBuilder drive = e.Current;
					drives.Add(new GoogleDriveResources.FolderNode(drive.jlu("Id"), drive.jlu("Name"), new string[] { parentId }));
				}
			}
			return drives;
		}
		private string FindDriveId(string path, ItemList<GoogleDriveResources.FolderNode> drives) {
			if (AttributeMatcher.IsNullOrEmpty(path)) {
				return null;
			}
			// Only the first segment is compared against drive names using gJ; for "Team/Reports"
			// that is "Team", and the first matching drive's ID is returned.
			string firstSegment = AttributeMatcher.Split(path, "/")[0];
			using (ItemEnumerator<GoogleDriveResources.FolderNode> e = drives.v()) {
				while (e.MoveNext()) {
					GoogleDriveResources.FolderNode drive = e.Current;
					if (AttributeMatcher.gJ(firstSegment, drive.GetName())) {
						return drive.GetId();
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Follows page tokens until a page is empty or carries none, appending every page's
		/// elements to one list. The token is read from the page's first element under the name
		/// pagePaths maps /json/nextPageToken to, and handler is replaced on each page.
		/// </summary>
		private ItemList<JsonNodeBuilder> QueryAll(string path, string rootPath) {
			HttpRequest request = GoogleDriveStorageSource.CreateRequest(settings.GetConnection(), path, this.properties);
			string url = "https://www.googleapis.com/drive/v3" + path;
			PropertyDictionary pagePaths = new PropertyDictionary();
			pagePaths.J("/json/nextPageToken", "nextPageToken");
			ItemList<JsonNodeBuilder> results = new ItemList<JsonNodeBuilder>();
			string pageToken = null;
			do {
				request.SetUrl(pageToken == null ? url : url + (url.Contains("?") ? "&" : "?") + "pageToken=" + pageToken);
				ErrorHandler errorHandler = new ErrorHandler(context);
				errorHandler.D(pagePaths, rootPath, true);
				this.handler = new HttpCallHandler(request, errorHandler);
				this.handler.o();
				ItemList<JsonNodeBuilder> page = errorHandler.L();
				results.L(page);
				pageToken = page.GetCount() > 0 ? page.Get(0).jlu("nextPageToken") : null;
			} while (pageToken != null);
			return results;
		}
		/// <summary>
		/// Drops one trailing slash and then everything from the last slash: "a/b/c/" gives "a/b",
		/// and a name without a slash gives the empty root path.
		/// </summary>
		private string GetParentPath(string path) {
			if (path.EndsWith("/")) {
				path = StringHelper.Substring(path, 0, path.Length - 1);
			}
			if (path.Contains("/")) {
				path = StringHelper.Substring(path, 0, path.LastIndexOf("/"));
			} else {
				path = "";
			}
			return path;
		}
		private string TrimSlashes(string path) {
			if (path.EndsWith("/")) {
				path = StringHelper.Substring(path, 0, path.Length - 1);
			}
			if (path.StartsWith("/")) {
				path = StringHelper.Substring(path, 1);
			}
			return path;
		}
		protected internal void Close() {
			if (this.handler != null) {
				this.handler.D();
			}
		}
		protected internal void Finish() {
			if (this.handler != null) {
				this.handler.T();
			}
		}
		/// <summary>
		/// Runs one kind of Drive search, split into one or more queries, as parallel jobs and
		/// gathers their nodes into one list. With parent IDs it searches non-folder items in those
		/// folders; with sharedWithMe it searches shared non-folder items; otherwise it searches
		/// all folders.
		/// </summary>
		private sealed class ResourceQueryRunner : IJobListener {
			private readonly EvdeFen.Sql.IDataConnection connection;
			private readonly ConnectionContext context;
			private readonly JsonNodeBuilder properties;
			private int completedJobs;
			private System.Exception failure;
			private readonly ItemList<string> parentIds;
			private readonly bool sharedWithMe;
			private readonly bool allDrives;
			private readonly string driveId;
			private readonly ItemList<GoogleDriveResources.FolderNode> results = new ItemList<GoogleDriveResources.FolderNode>();
			public ResourceQueryRunner(EvdeFen.Sql.IDataConnection connection, ConnectionContext context, JsonNodeBuilder properties, ItemList<string> parentIds, bool sharedWithMe, bool allDrives, string driveId) {
				this.connection = connection;
				this.context = context;
				this.properties = properties;
				this.parentIds = parentIds;
				this.sharedWithMe = sharedWithMe;
				this.allDrives = allDrives;
				this.driveId = driveId;
			}
			public ItemList<GoogleDriveResources.FolderNode> QueryFolders() {
				ItemList<string> queries = new ItemList<string>();
				if (parentIds != null && parentIds.GetCount() > 0) {
					// At most 50 parent conditions go into one query, so 120 IDs give queries of
					// 50, 50 and 20 conditions. The virtual folder's ID is skipped, and a batch
					// holding only it adds no query; two IDs A and B become ('A' in parents or 'B'
					// in parents).
					int batchSize = 50;
					int start = 0;
					while (start < parentIds.GetCount()) {
						TextBuffer condition = new TextBuffer();
						for (int index = start; index < start + batchSize && index < parentIds.GetCount(); index++) {
							if (!AttributeMatcher.EqualsIgnoreCase(parentIds.Get(index), "SharedWithMe")) {
								if (condition.Length() > 0) {
									condition.Append(" or ");
								}
								condition.Append("'").Append(parentIds.Get(index)).Append("' in parents");
							}
						}
						if (condition.Length() > 0) {
							string query = "trashed=false AND mimeType!='application/vnd.google-apps.folder' AND (" + condition + ")";
							queries.Add(query);
						}
						start += batchSize;
					}
				} else if (sharedWithMe) {
					queries.Add("trashed=false AND mimeType!='application/vnd.google-apps.folder' AND sharedWithMe=true");
				} else {
					queries.Add("trashed=false AND mimeType='application/vnd.google-apps.folder'");
				}
				ConcurrentTransferQueue queue = new ConcurrentTransferQueue(this, AttributeMatcher.ParseInt(this.properties.jlu("MaxThreads"), 5));
				try {
					int jobCount = queries.GetCount();
					// The Drive corpora value is "user" when all drives are off, "drive" with a
					// drive ID, and "allDrives" otherwise.
					string corpora = allDrives ? AttributeMatcher.IsNullOrEmpty(driveId) ? "allDrives" : "drive" : "user";
					for (int index = 0; index < queries.GetCount(); index++) {
						queue.n(new GoogleDriveResources.ResourceQueryRunner.ParentQueryJob(this.connection, index, queries.Get(index), context, this.properties, results, corpora, driveId));
					}
					// Waits until every queued job has reported completion or failure through the
					// callbacks below; when no query was built, jobCount is 0 and the loop ends
					// after its first pass with an empty list.
					do {
						AttributeMatcher.f(new object(), 20);
					} while (completedJobs < jobCount);
					// Only the last recorded failure is rethrown, as a ParseException with an
					// empty code, and the finally block waits on the queue in every case.
					if (failure != null) {
						throw new ParseException("", AttributeMatcher.GetMessage(failure));
					}
				} finally {
					queue.WaitForAll();
				}
				return results;
			}
			public void OnStart(JobContext jobContext) {
			}
			public void OnStop(JobContext jobContext) {
			}
			public void OnCancel(JobContext jobContext) {
			}
			public void OnJobQueued(JobContext jobContext, IJob job) {
			}
			public void OnJobCompleted(JobContext jobContext, IJob job) {
				// Callbacks come from worker threads, so the count is raised atomically; a failed
				// job counts as finished so the wait loop still ends.
				System.Threading.Interlocked.Increment(ref completedJobs);
			}
			public void OnJobFailed(JobContext jobContext, IJob job, System.Exception error) {
				System.Threading.Interlocked.Increment(ref completedJobs);
				failure = error;
			}
			/// <summary>
			/// Runs one search query page by page, up to 1000 entries each, turning every returned
			/// entry into a FolderNode through jjP.
			/// </summary>
			private sealed class ParentQueryJob : IJob, ResultReceiver {
				private readonly int index;
				private readonly string query;
				private readonly ConnectionContext context;
				private readonly JsonNodeBuilder properties;
				private readonly ItemList<GoogleDriveResources.FolderNode> results;
				private readonly string corpora;
				private readonly string driveId;
				private readonly EvdeFen.Sql.IDataConnection connection;
				public ParentQueryJob(EvdeFen.Sql.IDataConnection connection, int index, string query, ConnectionContext context, JsonNodeBuilder sourceProperties, ItemList<GoogleDriveResources.FolderNode> results, string corpora, string driveId) {
					this.connection = connection;
					this.index = index;
					this.query = query;
					this.context = context;
					this.results = results;
					this.corpora = corpora;
					this.driveId = driveId;
					properties = JsonObjectFactory.Create();
					AttributeMatcher.CopyAttributes(sourceProperties, properties, false);
				}
				public void Execute(JobContext jobContext) {
					ItemList<NameValuePair2> parameters = new ItemList<NameValuePair2>();
					parameters.Add(new NameValuePair2("supportsAllDrives", "true"));
					parameters.Add(new NameValuePair2("corpora", corpora));
					parameters.Add(new NameValuePair2("fields", "files(id,name,parents,shared,modifiedTime,createdTime,mimeType),nextPageToken"));
					parameters.Add(new NameValuePair2("pageSize", "1000"));
					parameters.Add(new NameValuePair2("includeItemsFromAllDrives", "true"));
					parameters.Add(new NameValuePair2("q", this.query));
					if (!AttributeMatcher.IsNullOrEmpty(driveId)) {
						parameters.Add(new NameValuePair2("driveId", driveId));
					}
					string path = "/files" + DataTypeConverter.un(parameters);
					HttpRequest request = GoogleDriveStorageSource.CreateRequest(connection, path, properties);
					string url = "https://www.googleapis.com/drive/v3" + path;
					string pageToken = null;
					// The first request uses the URL CreateRequest set from the same path; only
					// later pages set a URL carrying the escaped token.
					do {
						if (pageToken != null) {
							request.SetUrl(url + "&pageToken=" + AttributeMatcher.DS(pageToken));
						}
						// A new JsonStream per page feeds each element under /json/files to jjP on
						// this job and yields /json/nextPageToken; paging is left to this loop.
						JsonStream stream = new JsonStream(context);
						stream.ReadPathInput("/json/files");
						stream.SetTargetPath("/json/nextPageToken");
						stream.SetAutoPaging(false);
						stream.SetResultHandler(this);
						HttpCallHandler call = new HttpCallHandler(request, stream);
						call.o();
						pageToken = stream.GetResult();
						stream.FinishInput();
					} while (!AttributeMatcher.IsNullOrEmpty(pageToken));
				}
				public void jjP(ConnectionContext item) {
					JsonNodeBuilder values = item.GetOutput();
					long modified = ! AttributeMatcher.IsNullOrEmpty(values.jlu("modifiedTime")) ? DateTimeValue2.G(values.jlu("modifiedTime")).jv() : -1;
					long created = ! AttributeMatcher.IsNullOrEmpty(values.jlu("createdTime")) ? DateTimeValue2.G(values.jlu("createdTime")).jv() : -1;
					GoogleDriveResources.FolderNode node = new GoogleDriveResources.FolderNode(values.jlu("id"), values.jlu("name"), ! AttributeMatcher.EqualsIgnoreCase(values.jlu("mimeType"), "application/vnd.google-apps.folder"), null, modified, created);
					bool shared = AttributeMatcher.ToBoolean(values.jlu("shared"), false);
					int parentCount = values.jlk("parents");
					string[] parents = new string[0];
					// An item with no parents that is marked shared gets the virtual folder as
					// parent, so it appears under Shared with me; an unshared item with no parents
					// keeps an empty list and is attached nowhere. Several jobs add to results at
					// once, hence the lock below.
					if (parentCount == 0 & shared) {
						parents = new string[] { "SharedWithMe" };
					} else if (parentCount > 0) {
						parents = new string[parentCount];
						for (int position = 0; position < parentCount; position++) {
							parents[position] = values.Get("parents", position);
						}
					}
					node.SetParentIds(parents);
					lock (this.results) {
						this.results.Add(node);
					}
					values.Remove(null);
				}
				public string GetJobName() {
					return "GetGoogleDriveResources-" + this.index;
				}
			}
		}
		/// <summary>
		/// In-memory hierarchy rooted at one FolderNode. Items are inserted as new nodes under
		/// every node whose ID is among their parent IDs, so an item with two parents in the tree
		/// appears twice.
		/// </summary>
		private sealed class FolderTree {
			private readonly GoogleDriveResources.FolderNode root;
			public FolderTree(GoogleDriveResources.FolderNode rootNode) {
				root = rootNode;
			}
			public FolderTree(string rootId, ItemList<GoogleDriveResources.FolderNode> children) {
				root = new GoogleDriveResources.FolderNode(rootId, "root", -1L);
				if (children != null) {
					root.AddChildren(children);
				}
			}
			/// <summary>
			/// Works outward from the root and its current children: for each queued node, every
			/// fetched folder naming that node's ID as a parent is queued in turn and inserted into
			/// the tree. Folders not reachable from these starting nodes are never added.
			/// </summary>
			public void AttachChildren(ItemList<GoogleDriveResources.FolderNode> folders) {
				ItemList<GoogleDriveResources.FolderNode> queue = new ItemList<GoogleDriveResources.FolderNode>();
				queue.Add(root);
				queue.f(root.GetChildren());
				while (queue.D() > 0) {
					GoogleDriveResources.FolderNode current = queue.J(0);
					using (ItemEnumerator<GoogleDriveResources.FolderNode> e = folders.v()) {
						while (e.MoveNext()) {
							GoogleDriveResources.FolderNode folder = e.Current;
							if (AttributeMatcher.gc(folder.GetParentIds(), current.GetId())) {
								queue.Add(folder);
								InsertUnderParents(root, folder.GetId(), folder.GetName(), folder.IsFile(), folder.GetModifiedTime(), folder.GetCreatedTime(), folder.GetParentIds());
							}
						}
					}
				}
			}
			public void AttachNodes(ItemList<GoogleDriveResources.FolderNode> nodes) {
				using (ItemEnumerator<GoogleDriveResources.FolderNode> e = nodes.v()) {
					while (e.MoveNext()) {
						GoogleDriveResources.FolderNode node = e.Current;
						InsertUnderParents(root, node.GetId(), node.GetName(), node.IsFile(), node.GetModifiedTime(), node.GetCreatedTime(), node.GetParentIds());
					}
				}
			}
			/// <summary>
			/// Walks the whole tree below parent, adding a fresh node at every node whose ID
			/// appears in parentIds; for parents "A" and "B" with both present, two copies are
			/// made.
			/// </summary>
			private void InsertUnderParents(GoogleDriveResources.FolderNode parent, string id, string name, bool isFile, long modifiedTime, long createdTime, string[] parentIds) {
				if (AttributeMatcher.gc(parentIds, parent.GetId())) {
					parent.AddChild(new GoogleDriveResources.FolderNode(id, name, isFile, parentIds, modifiedTime, createdTime));
				}
				using (ItemEnumerator<GoogleDriveResources.FolderNode> e = parent.GetChildren().v()) {
					while (e.MoveNext()) {
						GoogleDriveResources.FolderNode child = e.Current;
						InsertUnderParents(child, id, name, isFile, modifiedTime, createdTime, parentIds);
					}
				}
			}
			public ItemList<string> CollectPaths(int depth) {
				ItemList<string> ids = new ItemList<string>();
				CollectIds(root, ids, 0, depth);
				return ids;
			}
			private void CollectIds(GoogleDriveResources.FolderNode node, ItemList<string> ids, int level, int depth) {
				// A depth of -1 has no limit; otherwise IDs are collected for levels 0 through
				// depth, so depth 1 gives the start folder and its direct subfolders.
				if (!(depth == -1 ? true : level <= depth)) {
					return;
				}
				ids.Add(node.GetId());
				using (ItemEnumerator<GoogleDriveResources.FolderNode> e = node.GetChildren().v()) {
					while (e.MoveNext()) {
						GoogleDriveResources.FolderNode child = e.Current;
						CollectIds(child, ids, level + 1, depth);
					}
				}
			}
			public bool ContainsId(string id) {
				return SubtreeContains(root, id);
			}
			private bool SubtreeContains(GoogleDriveResources.FolderNode node, string id) {
				bool found = node.GetId().Equals(id);
				using (ItemEnumerator<GoogleDriveResources.FolderNode> e = node.GetChildren().v()) {
					while (e.MoveNext()) {
						GoogleDriveResources.FolderNode child = e.Current;
						found |= SubtreeContains(child, id);
					}
				}
				return found;
			}
			/// <summary>
			/// Finds the folder for path and cuts its descendants to depth. The returned tree
			/// shares its nodes with this one, so the cut applies here too.
			/// </summary>
			public GoogleDriveResources.FolderTree FindFolder(string path, int depth) {
				GoogleDriveResources.FolderTree subtree = FindSubtree(path);
				if (subtree != null) {
					PruneBelowDepth(subtree.root, 0, depth);
				}
				return subtree;
			}
			/// <summary>
			/// Descends one segment per level, taking the first child whose name matches ignoring
			/// case: "Team/Reports" goes root, Team, Reports and returns the subtree at Reports. An
			/// empty path returns the root; a segment with no matching child leaves nothing queued,
			/// so null is returned.
			/// </summary>
			private GoogleDriveResources.FolderTree FindSubtree(string path) {
				GoogleDriveResources.FolderTree subtree = null;
				string[] segments = AttributeMatcher.Split(path, "/");
				int level = 0;
				ItemList<GoogleDriveResources.FolderNode> queue = new ItemList<GoogleDriveResources.FolderNode>();
				queue.Add(root);
				while (queue.D() > 0) {
					GoogleDriveResources.FolderNode current = queue.J(0);
					if (level == segments.Length || AttributeMatcher.IsNullOrEmpty(path)) {
						subtree = new GoogleDriveResources.FolderTree(current);
						break;
					}
					using (ItemEnumerator<GoogleDriveResources.FolderNode> e = current.GetChildren().v()) {
						while (e.MoveNext()) {
							GoogleDriveResources.FolderNode child = e.Current;
							if (AttributeMatcher.EqualsIgnoreCase(child.GetName(), segments[level])) {
								queue.Add(child);
								level++;
								break;
							}
						}
					}
				}
				return subtree;
			}
			private void PruneBelowDepth(GoogleDriveResources.FolderNode node, int level, int depth) {
				// Nodes below level depth lose their children: with depth 0 the start folder keeps
				// its direct children but theirs are cleared, and -1 never cuts.
				if (depth == -1 ? false : level > depth) {
					node.ClearChildren();
					return;
				}
				using (ItemEnumerator<GoogleDriveResources.FolderNode> e = node.GetChildren().v()) {
					while (e.MoveNext()) {
						GoogleDriveResources.FolderNode child = e.Current;
						PruneBelowDepth(child, level + 1, depth);
					}
				}
			}
			/// <summary>
			/// Depth-first, each node before its descendants, descending only into folders. Each
			/// descriptor carries the Drive ID and a Parents header built from the parent IDs,
			/// which MoveNode later sends as removeParents.
			/// </summary>
			public void ExportNodes(GoogleDriveResources.FolderNode parent, string parentPath, ItemList<RequestDescriptor> nodes) {
				using (ItemEnumerator<GoogleDriveResources.FolderNode> e = parent.GetChildren().v()) {
					while (e.MoveNext()) {
						GoogleDriveResources.FolderNode child = e.Current;
						string path = ! AttributeMatcher.IsNullOrEmpty(parentPath) ? parentPath + "/" + child.GetName() : child.GetName();
						RequestDescriptor node = new RequestDescriptor(StorageKind.GoogleDrive, path, child.GetName(), child.IsFile(), child.GetModifiedTime(), child.GetCreatedTime());
						node.SetHeader("GoogleDriveInternalId", child.GetId());
						node.SetHeader("Parents", AttributeMatcher.DD(",", child.GetParentIds()));
						nodes.Add(node);
						if (!child.IsFile()) {
							ExportNodes(child, path, nodes);
						}
					}
				}
			}
			public GoogleDriveResources.FolderNode GetRoot() {
				return root;
			}
		}
		/// <summary>
		/// One Drive item, shared drive or the virtual folder; times stay -1 when unknown, and
		/// parentIds is null for the tree root.
		/// </summary>
		private sealed class FolderNode {
			private readonly string id;
			private readonly string name;
			private string[] parentIds;
			private readonly bool isFile;
			private long modifiedTime = -1;
			private long createdTime = -1;
			private ItemList<GoogleDriveResources.FolderNode> children = new ItemList<GoogleDriveResources.FolderNode>();
			public FolderNode(string id, string name, long modifiedTime) {
				this.id = id;
				this.name = name;
				isFile = false;
				parentIds = null;
				this.modifiedTime = modifiedTime;
			}
			public FolderNode(string id, string name, string[] parentIds) {
				this.id = id;
				this.name = name;
				isFile = false;
				this.parentIds = parentIds;
			}
			public FolderNode(string id, string name, bool isFile, string[] parentIds, long modifiedTime, long createdTime) {
				this.id = id;
				this.name = name;
				this.isFile = isFile;
				this.parentIds = parentIds;
				this.modifiedTime = modifiedTime;
				this.createdTime = createdTime;
			}
			public void AddChild(GoogleDriveResources.FolderNode child) {
				children.Add(child);
			}
			public void AddChildren(ItemList<GoogleDriveResources.FolderNode> nodes) {
				children.L(nodes);
			}
			public ItemList<GoogleDriveResources.FolderNode> GetChildren() {
				return children;
			}
			public void ClearChildren() {
				children = new ItemList<GoogleDriveResources.FolderNode>();
			}
			public string[] GetParentIds() {
				return parentIds;
			}
			public void SetParentIds(string[] ids) {
				parentIds = ids;
			}
			public string GetId() {
				return id;
			}
			public string GetName() {
				return this.name;
			}
			public bool IsFile() {
				return isFile;
			}
			public long GetModifiedTime() {
				return modifiedTime;
			}
			public long GetCreatedTime() {
				return createdTime;
			}
		}
	}
}
