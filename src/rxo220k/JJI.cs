/*
 * Lists, looks up and downloads items in a Drive v3 account for the JJW storage, and turns the
 * flat API listings into a folder tree. ResolveRootFolder runs lazily on the first listing or root
 * lookup and caches rootFolderId, driveId and folderKind, and every later ListFolder call is
 * steered by those fields. ListFolder fetches all folders first and builds a FolderTree from the
 * root. It then narrows the tree to the requested path and depth, fetches the files of the
 * remaining folders through DriveResourceFetcher's task pool, and flattens the tree into JJz
 * nodes. currentRequest holds only the latest request made by Download or GetPaged, and
 * CloseRequest and ReleaseRequest act on that one.
 */
using System;
using System.Threading;

namespace rxo220k
{
	internal sealed partial class JJI
	{
		private readonly IDn dataContext;
		private readonly IDt connectionProps;
		private readonly JKI storageContext;
		/// <summary>
		/// Latest request from Download or GetPaged. The listing tasks in DriveResourceFetcher make
		/// their own calls, and none of them is kept here.
		/// </summary>
		private ItX currentRequest;
		/// <summary>
		/// Resolved once by ResolveRootFolder. A non-null value marks the resolution as done, so it
		/// is set back to null on the paths that can still fail.
		/// </summary>
		private string rootFolderId;
		/// <summary>
		/// Set when the configured folder carries a drive id. When folderKind is k, ListFolder sets
		/// it again from the first path segment. It scopes file queries to that drive.
		/// </summary>
		private string driveId;
		/// <summary>
		/// Records which branch of ResolveRootFolder applied: u when the folder has a driveId, e
		/// when it has none and is owned, N for the shared-with-me view, and k otherwise (also the
		/// start value). ListFolder switches on it.
		/// </summary>
		private JJI.rM folderKind = JJI.rM.k;
		public JJI(JKI context)
		{
			dataContext = context.B();
			connectionProps = context.u();
			storageContext = context;
		}
		/// <summary>
		/// Looks up the real id behind the 'root' alias first, then lets the FolderId setting
		/// replace it. 'root' and 'my-drive' keep it. 'SharedWithMe' and 'shared-with-me' switch to
		/// the pseudo folder. Any other value is fetched as a file id to learn its owner flag and
		/// drive.
		/// </summary>
		private void ResolveRootFolder()
		{
			if (rootFolderId != null)
			{
				return;
			}
			rootFolderId = this.GetFileInfo("root", "id").nk("id");
			string folderId = storageContext.zb("FolderId");
			if (!WnC.mU(folderId))
			{
				bool ownedByMe;
				if (WnC.iw(new string[]
				{
					"root",
					"my-drive"
				}, folderId, false))
				{
					ownedByMe = true;
				}
				else
				{
					if (WnC.iw(new string[]
					{
						"SharedWithMe",
						"shared-with-me"
					}, folderId, false))
					{
						rootFolderId = "SharedWithMe";
						ownedByMe = false;
					}
					else
					{
						// Cleared before the lookup, so that if GetFileInfo throws, the
						// cached-result check at the top does not treat the folder as resolved and
						// the next call tries again.
						rootFolderId = null;
						IDt info = this.GetFileInfo(folderId, "ownedByMe,driveId");
						rootFolderId = folderId;
						this.driveId = info.nk("driveId");
						// The owner flag is read so that below, a folder that is neither owned nor
						// on a shared drive can be told apart from an owned one.
						ownedByMe = WnC.Ey(info.nk("ownedByMe"), true);
					}
				}
				if (WnC.mU(this.driveId))
				{
					if (!ownedByMe)
					{
						// Without ownership or a drive, only the shared-with-me view itself is
						// accepted. rootFolderId is cleared before throwing so the failed
						// resolution is not cached.
						if (!rootFolderId.Equals("SharedWithMe"))
						{
							rootFolderId = null;
							throw new IDH("500", "FolderId cannot be used with 'Shared with me' folders.");
						}
						folderKind = JJI.rM.N;
						return;
					}
					else
					{
						folderKind = JJI.rM.e;
					}
				}
				else
				{
					folderKind = JJI.rM.u;
				}
				return;
			}
			folderKind = JJI.rM.k;
		}
		/// <summary>
		/// JJW passes the node's GoogleDriveInternalId as fileId, so a node that could not be
		/// resolved turns up as a 404 here. The content is requested with alt=media and goes to
		/// writer.
		/// </summary>
		protected internal void Download(string path, string fileId, JKR writer)
		{
			if (WnC.mU(fileId))
			{
				throw new IDH("404", "The file " + path + " could not be found.");
			}
			WBS request = JJW.g("/files/" + fileId + "?alt=media&supportsAllDrives=true", connectionProps);
			currentRequest = new ItX(request, null);
			currentRequest.c().x(writer);
			currentRequest.d();
		}
		/// <summary>
		/// path is relative to the resolved root. depth follows FolderTree: -1 expands without
		/// limit and 0 keeps only direct children. Example: path '/Team/Docs/' with depth 0 is
		/// trimmed to 'Team/Docs'. The tree is narrowed to Docs, whose subfolders stay but are
		/// emptied. Only Docs' own id is queried for files, and entries come back as
		/// 'Team/Docs/&lt;name&gt;'.
		/// </summary>
		protected internal JJy ListFolder(string path, int depth)
		{
			JJy result = JKW.J(storageContext);
			// Must run before anything below reads rootFolderId, driveId or folderKind.
			ResolveRootFolder();
			path = this.TrimSlashes(path);
			bool allDrives;
			JIa<JJI.DriveItem> drives = null;
			// allDrives selects the corpora in DriveResourceFetcher. It is true for a shared-drive
			// folder, false for owned or shared-with-me roots, and otherwise taken from the
			// IncludeItemsFromAllDrives setting.
			if (folderKind == JJI.rM.u)
			{
				allDrives = true;
			}
			else
			{
				if (folderKind == JJI.rM.e || folderKind == JJI.rM.N)
				{
					allDrives = false;
				}
				else
				{
					allDrives = WnC.Ef(storageContext.zb("IncludeItemsFromAllDrives"), false);
					// When all drives are included, each shared drive is placed as a child of the
					// root, so its name can serve as the first path segment.
					drives = (allDrives ? this.ListSharedDrives(rootFolderId) : new JIa<JJI.DriveItem>());
					// The first path segment is matched against the names of the shared drives.
					this.driveId = this.FindDriveId(path, drives);
					// The shared-with-me view is added as a pseudo child of the root, so its name
					// can be used in a path. Fetch leaves its id out of parent queries.
					drives.Add(new JJI.DriveItem("SharedWithMe", "SharedWithMe", new string[]
					{
						rootFolderId
					}));
					// When a path was given but its first segment matched no drive, the search
					// falls back to the user corpus.
					if (this.driveId == null && !WnC.mU(path))
					{
						allDrives = false;
					}
				}
			}
			JJI.FolderTree tree = new JJI.FolderTree(rootFolderId, drives);
			if (folderKind != JJI.rM.N)
			{
				// The first fetch passes no folder ids, so it returns every non-trashed folder of
				// the corpus. The tree needs all of them to link folders to their parents before
				// the path can be found.
				JIa<JJI.DriveItem> folders = new JJI.DriveResourceFetcher(dataContext, connectionProps, null, false, allDrives, this.driveId).Fetch();
				tree.AttachFolders(folders);
				// Narrowing waits until every folder is attached, because path segments are
				// matched against the names of tree children.
				tree = tree.FindSubtree(path, depth);
				if (tree == null)
				{
					throw new IDH("404", "The folder path, " + path + " could not be found.");
				}
				JIa<string> folderIds = tree.CollectIds(depth);
				// Second pass: files only, and only in the folders that survived narrowing and lie
				// within depth.
				JIa<JJI.DriveItem> files = new JJI.DriveResourceFetcher(dataContext, connectionProps, folderIds, false, allDrives, this.driveId).Fetch();
				tree.AttachItems(files);
			}
			// Shared-with-me items are fetched separately. This happens always for that root, when
			// the narrowed root is the pseudo folder, or when depth is not 0 and the tree still
			// holds it. At the top with depth 0, the pseudo folder is listed but not expanded.
			if (folderKind == JJI.rM.N || WnC.Ep("SharedWithMe", tree.GetRoot().GetId()) || (depth != 0 && tree.Contains("SharedWithMe")))
			{
				JIa<JJI.DriveItem> shared = new JJI.DriveResourceFetcher(dataContext, connectionProps, null, true, false, null).Fetch();
				tree.AttachItems(shared);
			}
			// Flattening starts below the root, so the requested folder itself is not in the
			// result.
			tree.AddNodes(tree.GetRoot(), path, result);
			return result;
		}
		/// <summary>
		/// Nodes built by AddNodes already carry GoogleDriveInternalId and Parents, and they are
		/// returned unchanged. Parents is required only when needParents is true, as hv needs it.
		/// In every other case the parent folder is listed at depth 0, and the entry whose path
		/// equals the trimmed node path is returned.
		/// </summary>
		protected internal JJz ResolveNode(JJz node, bool needParents)
		{
			if (!WnC.mU(node.u("GoogleDriveInternalId")))
			{
				if (!needParents || !WnC.mU(node.u("Parents")))
				{
					return node;
				}
			}
			JKI.Pmm("Updating StorageNode's extra info by listing resources. GoogleDriveStorageSource.GOOGLE_DRIVE_INTERNAL_ID or GoogleDriveResources.PARENTS_EXTRA_INFO is missing. Ensure that you are using StorageNode(Storage storageSourceType, String absolutePath, Hashtable extraInfo) as the StorageNode's constructor.");
			// An empty path stands for the resolved root, which has no parents to report.
			if (node.g().Length == 0)
			{
				ResolveRootFolder();
				JJz rootNode = new JJz(JJv.Q, "");
				rootNode.u("GoogleDriveInternalId", rootFolderId);
				rootNode.u("Parents", "");
				return rootNode;
			}
			string parentPath = this.GetParentPath(node.g());
			string name = this.TrimSlashes(node.g());
			// A depth 0 listing of the parent yields full paths such as 'a/b/name', which are
			// compared with the trimmed form of the requested path.
			using (JIK<JJz> it = this.ListFolder(parentPath, 0).J())
			{
				while (it.MoveNext())
				{
					JJz candidate = it.get_Current();
					if (WnC.Ep(candidate.g(), name))
					{
						return candidate;
					}
				}
			}
			throw new IDH("[GDrive Storage]", "Unable to find the specified resource: " + node.g());
		}
		/// <summary>
		/// fields limits the response to the named properties. The '/json' repeat path turns the
		/// single object into one row, and the first row is taken.
		/// </summary>
		protected internal IDt GetFileInfo(string fileId, string fields)
		{
			return this.GetPaged("/files/" + fileId + "?fields=" + fields + "&supportsAllDrives=true", "/json").XG(0);
		}
		/// <summary>
		/// Each shared drive becomes a folder item whose only parent is parentId, so FolderTree
		/// hangs it directly under the root.
		/// </summary>
		private JIa<JJI.DriveItem> ListSharedDrives(string parentId)
		{
			JIa<IDt> rows = this.GetPaged("/drives?pageSize=100", "/json/drives");
			JIa<JJI.DriveItem> drives = new JIa<JJI.DriveItem>();
			using (JIK<IDt> it = rows.J())
			{
				while (it.MoveNext())
				{
					IDt row = it.get_Current();
					drives.Add(new JJI.DriveItem(row.nk("Id"), row.nk("Name"), new string[]
					{
						parentId
					}));
				}
			}
			return drives;
		}
		/// <summary>
		/// Returns the id of the first drive whose name matches the first path segment. It returns
		/// null for an empty path or when no drive matches.
		/// </summary>
		private string FindDriveId(string path, JIa<JJI.DriveItem> drives)
		{
			if (WnC.mU(path))
			{
				return null;
			}
			string topFolder = WnC.CH(path, "/")[0];
			using (JIK<JJI.DriveItem> it = drives.J())
			{
				while (it.MoveNext())
				{
					JJI.DriveItem drive = it.get_Current();
					if (WnC.Eo(topFolder, drive.GetName()))
					{
						return drive.GetId();
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Repeats the request while the response reports a nextPageToken and collects the rows of
		/// every page. The token is mapped as an extra column and read from the page's first row,
		/// so a page with no rows ends the loop.
		/// </summary>
		private JIa<IDt> GetPaged(string resource, string repeatPath)
		{
			WBS request = JJW.g(resource, connectionProps);
			string url = "https://www.googleapis.com/drive/v3" + resource;
			Jlz columns = new Jlz();
			columns.M("/json/nextPageToken", "nextPageToken");
			JIa<IDt> rows = new JIa<IDt>();
			string pageToken = null;
			do
			{
				// Later pages add pageToken with '&' when the resource already has a query string,
				// e.g. '/drives?pageSize=100&pageToken=...'.
				request.mu(pageToken == null ? url : url + (url.Contains("?") ? "&" : "?") + "pageToken=" + WnC.mF(pageToken));
				WDW parser = new WDW(dataContext);
				parser.d(columns, repeatPath, true);
				// Each page replaces currentRequest, so CloseRequest and ReleaseRequest reach the
				// page that is in flight.
				currentRequest = new ItX(request, parser);
				currentRequest.d();
				JIa<IDt> page = parser.vj();
				rows.J(page);
				pageToken = page.XD() > 0 ? page.XG(0).nk("nextPageToken") : null;
			}
			while (pageToken != null);
			return rows;
		}
		/// <summary>
		/// The trailing slash is removed before the last slash is searched for, so the slash that
		/// ends a folder path is not taken as the separator. A path with no slash gets the empty
		/// root path as its parent.
		/// </summary>
		private string GetParentPath(string path)
		{
			if (path.EndsWith("/"))
			{
				path = JIt.o(path, 0, path.Length - 1);
			}
			if (path.Contains("/"))
			{
				path = JIt.o(path, 0, path.LastIndexOf("/"));
			}
			else
			{
				path = "";
			}
			return path;
		}
		/// <summary>
		/// Only one slash is handled at each end, so '/a/b/' and 'a/b' become the same key for tree
		/// lookups.
		/// </summary>
		private string TrimSlashes(string path)
		{
			if (path.EndsWith("/"))
			{
				path = JIt.o(path, 0, path.Length - 1);
			}
			if (path.StartsWith("/"))
			{
				path = JIt.K(path, 1);
			}
			return path;
		}
		/// <summary>
		/// Acts only on the most recent request from Download or GetPaged, and does nothing before
		/// the first request.
		/// </summary>
		protected internal void CloseRequest()
		{
			if (currentRequest != null)
			{
				currentRequest.x();
			}
		}
		/// <summary>
		/// Same scope as CloseRequest: only the latest stored request is affected.
		/// </summary>
		protected internal void ReleaseRequest()
		{
			if (currentRequest != null)
			{
				currentRequest.B();
			}
		}
		/// <summary>
		/// Turns a listing need into one or more Drive query strings and runs each as a
		/// ListFilesTask on an aQU pool. It blocks until every task has reported back through the
		/// pool callbacks. All tasks append to one shared items list, so the result order depends
		/// on when tasks finish.
		/// </summary>
		private sealed class DriveResourceFetcher : Wvz
		{
			private readonly IDn dataContext;
			private readonly IDt connectionProps;
			/// <summary>
			/// Advanced from pool threads in jh and YW, hence Interlocked. Fetch waits until it
			/// reaches the number of queries.
			/// </summary>
			private int completedCount;
			/// <summary>
			/// Holds only the last reported failure, which Fetch rethrows after all tasks finish.
			/// </summary>
			private Exception lastError;
			private readonly JIa<string> folderIds;
			private readonly bool sharedWithMe;
			private readonly bool allDrives;
			private readonly string driveId;
			private readonly JIa<JJI.DriveItem> items = new JIa<JJI.DriveItem>();
			public DriveResourceFetcher(IDn dataContext, IDt connectionProps, JIa<string> folderIds, bool sharedWithMe, bool allDrives, string driveId)
			{
				this.dataContext = dataContext;
				this.connectionProps = connectionProps;
				this.folderIds = folderIds;
				this.sharedWithMe = sharedWithMe;
				this.allDrives = allDrives;
				this.driveId = driveId;
			}
			/// <summary>
			/// Backslashes are escaped before quotes so the added escapes are not doubled: an id
			/// a'b becomes a\'b inside the single-quoted query literal.
			/// </summary>
			private static string EscapeQueryValue(string value)
			{
				return value == null ? null : value.Replace("\\", "\\\\").Replace("'", "\\'");
			}
			public JIa<JJI.DriveItem> Fetch()
			{
				JIa<string> queries = new JIa<string>();
				aQU pool;
				// Folder ids are queried 50 at a time as OR-ed "'id' in parents" clauses. 120 ids
				// give batches 0-49, 50-99 and 100-119, which makes three queries.
				if (folderIds != null && folderIds.XD() > 0)
				{
					int batchSize = 50;
					int start = 0;
					while (start < folderIds.XD())
					{
						JWR clause = new JWR();
						for (int idx = start; idx < start + batchSize && idx < folderIds.XD(); idx++)
						{
							// The pseudo folder id is no real parent in Drive, so it is skipped. A
							// batch holding only that id produces no query.
							if (!WnC.Ep(folderIds.XG(idx), "SharedWithMe"))
							{
								if (clause.w() > 0)
								{
									clause.zj(" or ");
								}
								clause.zj("'").zj(EscapeQueryValue(folderIds.XG(idx))).zj("' in parents");
							}
						}
						if (clause.w() > 0)
						{
							// Folders are excluded because the tree already has them from the
							// folder pass.
							string query = "trashed=false AND mimeType!='application/vnd.google-apps.folder' AND (" + clause + ")";
							queries.Add(query);
						}
						start += batchSize;
					}
				}
				else
				{
					// Without folder ids, the query is either all shared-with-me files or all
					// folders.
					if (sharedWithMe)
					{
						queries.Add("trashed=false AND mimeType!='application/vnd.google-apps.folder' AND sharedWithMe=true");
					}
					else
					{
						queries.Add("trashed=false AND mimeType='application/vnd.google-apps.folder'");
					}
				}
				pool = new aQU(this, WnC.EC(connectionProps.nk("MaxThreads"), 5));
				try
				{
					int total = queries.XD();
					// corpora is 'allDrives' when searching every drive, 'drive' when one drive id
					// is known, and 'user' otherwise.
					string corpora = allDrives ? (WnC.mU(driveId) ? "allDrives" : "drive") : "user";
					for (int n = 0; n < queries.XD(); n++)
					{
						pool.q(new JJI.DriveResourceFetcher.ListFilesTask(n, queries.XG(n), dataContext, connectionProps, this.items, corpora, driveId));
					}
					// Polls until every task has finished. With no queries, total is 0, so the
					// loop exits after one pass and an empty list is returned.
					do
					{
						WnC.f(new object(), 20);
					}
					while (completedCount < total);
					if (lastError != null)
					{
						throw new IDH("", WnC.vp(lastError));
					}
				}
				finally
				{
					// Runs whether or not a task failed or Fetch threw.
					pool.M();
				}
				return this.items;
			}
			public void EP(aRQ d)
			{
			}
			public void EQ(aRQ d)
			{
			}
			public void EO(aRQ d)
			{
			}
			public void jW(aRQ d, Wvv e)
			{
			}
			public void jh(aRQ d, Wvv e)
			{
				Interlocked.Increment(ref completedCount);
			}
			public void YW(aRQ d, Wvv e, Exception error)
			{
				lastError = error;
				Interlocked.Increment(ref completedCount);
			}
			/// <summary>
			/// Pages through the files list for one query. Its UG method receives the parsed file
			/// rows and turns each into a DriveItem.
			/// </summary>
			private sealed class ListFilesTask : Wvv, WBz
			{
				private readonly int index;
				private readonly string query;
				private readonly IDn dataContext;
				private readonly IDt connectionProps;
				private readonly JIa<JJI.DriveItem> items;
				private readonly string corpora;
				private readonly string driveId;
				public ListFilesTask(int index, string query, IDn dataContext, IDt connectionProps, JIa<JJI.DriveItem> items, string corpora, string driveId)
				{
					this.index = index;
					this.query = query;
					this.dataContext = dataContext;
					this.items = items;
					this.corpora = corpora;
					this.driveId = driveId;
					this.connectionProps = aCz.i();
					WnC.LX(connectionProps, this.connectionProps, false);
				}
				public void Em(aRQ d)
				{
					JIa<WnJ> parameters = new JIa<WnJ>();
					parameters.Add(new WnJ("supportsAllDrives", "true"));
					parameters.Add(new WnJ("corpora", corpora));
					// Only the properties that UG reads are requested, with up to 1000 items per
					// page.
					parameters.Add(new WnJ("fields", "files(id,name,parents,shared,modifiedTime,createdTime,mimeType),nextPageToken"));
					parameters.Add(new WnJ("pageSize", "1000"));
					parameters.Add(new WnJ("includeItemsFromAllDrives", "true"));
					parameters.Add(new WnJ("q", query));
					// Restricts results to that one shared drive.
					if (!WnC.mU(driveId))
					{
						parameters.Add(new WnJ("driveId", driveId));
					}
					string resource = "/files" + Wfy.K(parameters);
					WBS request = JJW.g(resource, connectionProps);
					string url = "https://www.googleapis.com/drive/v3" + resource;
					string pageToken = null;
					do
					{
						// The first page uses the URL already set by JJW.g. Later pages add the
						// token to the same base URL.
						if (pageToken != null)
						{
							request.mu(url + "&pageToken=" + WnC.mF(pageToken));
						}
						WDy parser = new WDy(dataContext);
						parser.V("/json/files");
						parser.y("/json/nextPageToken");
						parser.e(false);
						parser.o(this);
						ItX call = new ItX(request, parser);
						call.d();
						pageToken = parser.N();
						parser.K();
					}
					while (!WnC.mU(pageToken));
				}
				public void UG(IDn d)
				{
					IDt row = d.nW();
					// A timestamp missing from the row stays -1, the value DriveItem uses for
					// unknown.
					long modified = !WnC.mU(row.nk("modifiedTime")) ? WSy.e(row.nk("modifiedTime")).nB() : -1;
					long created = !WnC.mU(row.nk("createdTime")) ? WSy.e(row.nk("createdTime")).nB() : -1;
					JJI.DriveItem item = new JJI.DriveItem(row.nk("id"), row.nk("name"), !WnC.Ep(row.nk("mimeType"), "application/vnd.google-apps.folder"), null, modified, created);
					bool shared = WnC.Ef(row.nk("shared"), false);
					int parentCount = row.nn("parents");
					string[] parents = new string[0];
					// A shared item with no visible parent goes under the pseudo folder. An
					// unshared one without parents keeps an empty array, so it matches no tree
					// node and is dropped.
					if (parentCount == 0 && shared)
					{
						parents = new string[]
						{
							"SharedWithMe"
						};
					}
					else
					{
						if (parentCount > 0)
						{
							parents = new string[parentCount];
							for (int p = 0; p < parentCount; p++)
							{
								parents[p] = row.CA("parents", p);
							}
						}
					}
					item.SetParents(parents);
					// Tasks run at the same time and share items, so additions are serialized on
					// the list.
					lock (items)
					{
						items.Add(item);
					}
					row.nU(null);
				}
				public string Es()
				{
					return "GetGoogleDriveResources-" + index;
				}
			}
		}
		/// <summary>
		/// Rebuilds the hierarchy from flat items by their parent ids. One item id can appear under
		/// several nodes when the item lists several parents.
		/// </summary>
		private sealed class FolderTree
		{
			private readonly JJI.DriveItem root;
			public FolderTree(JJI.DriveItem root)
			{
				this.root = root;
			}
			public FolderTree(string rootId, JIa<JJI.DriveItem> topItems)
			{
				root = new JJI.DriveItem(rootId, "root", -1);
				if (topItems != null)
				{
					root.AddChildren(topItems);
				}
			}
			/// <summary>
			/// Breadth-first: starting from the root and any drive items, each queued node pulls in
			/// the folders that name it as a parent, and those folders are queued in turn. Folders
			/// that cannot be reached from the root never enter the tree.
			/// </summary>
			public void AttachFolders(JIa<JJI.DriveItem> folders)
			{
				JlH<JJI.DriveItem> pending = new JlH<JJI.DriveItem>();
				pending.Add(root);
				pending.t(root.GetChildren());
				while (pending.H() > 0)
				{
					JJI.DriveItem current = pending.N(0);
					using (JIK<JJI.DriveItem> it = folders.J())
					{
						while (it.MoveNext())
						{
							JJI.DriveItem folder = it.get_Current();
							if (WnC.Ex(folder.GetParents(), current.GetId()))
							{
								pending.Add(folder);
								// AddToParents walks the whole tree, so the folder is copied under
								// every node whose id is among its parents, not only under
								// current.
								this.AddToParents(root, folder.GetId(), folder.GetName(), folder.IsFile(), folder.GetModifiedTime(), folder.GetCreatedTime(), folder.GetParents());
							}
						}
					}
				}
			}
			public void AttachItems(JIa<JJI.DriveItem> items)
			{
				using (JIK<JJI.DriveItem> it = items.J())
				{
					while (it.MoveNext())
					{
						JJI.DriveItem item = it.get_Current();
						this.AddToParents(root, item.GetId(), item.GetName(), item.IsFile(), item.GetModifiedTime(), item.GetCreatedTime(), item.GetParents());
					}
				}
			}
			/// <summary>
			/// Matching is by id only. The added child is a fresh DriveItem without children, and
			/// every duplicate node with a matching id gets its own copy.
			/// </summary>
			private void AddToParents(JJI.DriveItem node, string id, string name, bool isFile, long modified, long created, string[] parents)
			{
				if (WnC.Ex(parents, node.GetId()))
				{
					node.AddChild(new JJI.DriveItem(id, name, isFile, parents, modified, created));
				}
				using (JIK<JJI.DriveItem> it = node.GetChildren().J())
				{
					while (it.MoveNext())
					{
						JJI.DriveItem child = it.get_Current();
						this.AddToParents(child, id, name, isFile, modified, created, parents);
					}
				}
			}
			/// <summary>
			/// With maxDepth -1 every node is collected. Otherwise the root counts as depth 0, so
			/// maxDepth 0 returns only the root's id and maxDepth 1 adds its children.
			/// </summary>
			public JIa<string> CollectIds(int maxDepth)
			{
				JIa<string> ids = new JIa<string>();
				this.CollectIds(root, ids, 0, maxDepth);
				return ids;
			}
			private void CollectIds(JJI.DriveItem node, JIa<string> ids, int depth, int maxDepth)
			{
				if (maxDepth == -1 || depth <= maxDepth)
				{
					ids.Add(node.GetId());
					using (JIK<JJI.DriveItem> it = node.GetChildren().J())
					{
						while (it.MoveNext())
						{
							JJI.DriveItem child = it.get_Current();
							this.CollectIds(child, ids, depth + 1, maxDepth);
						}
					}
				}
			}
			public bool Contains(string id)
			{
				return this.ContainsId(root, id);
			}
			/// <summary>
			/// Walks the full tree without stopping at the first match.
			/// </summary>
			private bool ContainsId(JJI.DriveItem node, string id)
			{
				bool found = node.GetId().Equals(id);
				using (JIK<JJI.DriveItem> it = node.GetChildren().J())
				{
					while (it.MoveNext())
					{
						JJI.DriveItem child = it.get_Current();
						found |= this.ContainsId(child, id);
					}
				}
				return found;
			}
			/// <summary>
			/// The returned tree wraps a node of this tree, so pruning clears children on nodes the
			/// two trees share.
			/// </summary>
			public JJI.FolderTree FindSubtree(string path, int depth)
			{
				JJI.FolderTree found = this.FindNode(path);
				if (found != null)
				{
					this.PruneDepth(found.root, 0, depth);
				}
				return found;
			}
			/// <summary>
			/// Descends one segment per step and follows the first child whose name matches. An
			/// empty path returns the root. For 'Team/Docs' it goes root, Team, Docs and stops when
			/// level reaches 2. If a segment has no match, nothing is queued and null is returned.
			/// </summary>
			private JJI.FolderTree FindNode(string path)
			{
				JJI.FolderTree found = null;
				string[] parts = WnC.CH(path, "/");
				int level = 0;
				JlH<JJI.DriveItem> pending = new JlH<JJI.DriveItem>();
				pending.Add(root);
				while (pending.H() > 0)
				{
					JJI.DriveItem current = pending.N(0);
					if (level == parts.Length || WnC.mU(path))
					{
						found = new JJI.FolderTree(current);
						break;
					}
					using (JIK<JJI.DriveItem> it = current.GetChildren().J())
					{
						while (it.MoveNext())
						{
							JJI.DriveItem child = it.get_Current();
							if (WnC.Ep(child.GetName(), parts[level]))
							{
								pending.Add(child);
								level++;
								break;
							}
						}
					}
				}
				return found;
			}
			/// <summary>
			/// Nodes deeper than maxDepth lose their children but stay in place. With maxDepth 0,
			/// the root's subfolders remain but are empty.
			/// </summary>
			private void PruneDepth(JJI.DriveItem node, int depth, int maxDepth)
			{
				if (maxDepth != -1 && depth > maxDepth)
				{
					node.ClearChildren();
					return;
				}
				using (JIK<JJI.DriveItem> it = node.GetChildren().J())
				{
					while (it.MoveNext())
					{
						JJI.DriveItem child = it.get_Current();
						this.PruneDepth(child, depth + 1, maxDepth);
					}
				}
			}
			/// <summary>
			/// Depth-first flattening. Paths join parent and child with '/', and each node carries
			/// the id and the comma-joined parents that ResolveNode relies on later. Only folders
			/// are descended into.
			/// </summary>
			public void AddNodes(JJI.DriveItem parent, string parentPath, JIa<JJz> nodes)
			{
				using (JIK<JJI.DriveItem> it = parent.GetChildren().J())
				{
					while (it.MoveNext())
					{
						JJI.DriveItem child = it.get_Current();
						string childPath = !WnC.mU(parentPath) ? parentPath + "/" + child.GetName() : child.GetName();
						JJz node = new JJz(JJv.Q, childPath, child.GetName(), child.IsFile(), child.GetModifiedTime(), child.GetCreatedTime());
						node.u("GoogleDriveInternalId", child.GetId());
						node.u("Parents", WnC.CB(",", child.GetParents()));
						nodes.Add(node);
						if (!child.IsFile())
						{
							this.AddNodes(child, childPath, nodes);
						}
					}
				}
			}
			public JJI.DriveItem GetRoot()
			{
				return root;
			}
		}
		/// <summary>
		/// -1 in either time field means unknown. parents is null for the synthetic tree root.
		/// </summary>
		private sealed class DriveItem
		{
			private readonly string id;
			private readonly string name;
			private string[] parents;
			private readonly bool isFile;
			private long modifiedTime = -1;
			private long createdTime = -1;
			private JIa<JJI.DriveItem> children = new JIa<JJI.DriveItem>();
			/// <summary>
			/// In this file, only the tree root is built with this constructor; it has no parents.
			/// </summary>
			public DriveItem(string id, string name, long modifiedTime)
			{
				this.id = id;
				this.name = name;
				isFile = false;
				parents = null;
				this.modifiedTime = modifiedTime;
			}
			public DriveItem(string id, string name, string[] parents)
			{
				this.id = id;
				this.name = name;
				isFile = false;
				this.parents = parents;
			}
			public DriveItem(string id, string name, bool isFile, string[] parents, long modifiedTime, long createdTime)
			{
				this.id = id;
				this.name = name;
				this.isFile = isFile;
				this.parents = parents;
				this.modifiedTime = modifiedTime;
				this.createdTime = createdTime;
			}
			public void AddChild(JJI.DriveItem child)
			{
				children.Add(child);
			}
			public void AddChildren(JIa<JJI.DriveItem> items)
			{
				children.J(items);
			}
			public JIa<JJI.DriveItem> GetChildren()
			{
				return children;
			}
			public void ClearChildren()
			{
				children = new JIa<JJI.DriveItem>();
			}
			public string[] GetParents()
			{
				return parents;
			}
			public void SetParents(string[] value)
			{
				parents = value;
			}
			public string GetId()
			{
				return id;
			}
			public string GetName()
			{
				return name;
			}
			public bool IsFile()
			{
				return isFile;
			}
			public long GetModifiedTime()
			{
				return modifiedTime;
			}
			public long GetCreatedTime()
			{
				return createdTime;
			}
		}
	}
}
