using System;

namespace SharePointConnector
{
	// B O X    N O D E    S O U R C E
	class BoxStorage : IDocumentEditor, IStorage
	{
		readonly ConnectionSettings3 conn;
		readonly ResponseHandler parentWorker;
		HttpCall tlsc;

		/// Constructor.
		public BoxStorage(ConnectionSettings3 conn, ResponseHandler parentWorker)
		{
			this.conn = conn;
			this.parentWorker = parentWorker;
		}

		/// Downloads the file specified.
		/// The node to download.
		public void OpenStream(RequestDescriptor node)
		{
			node = ResolveNode(node);
			
			if (node != null && node.IsCachingEnabled())
			{
				SendRequest("https://api.box.com/2.0/files/" + node.GetHeader("Id") + "/content", parentWorker, "GET");
			}
		}

		/// Returns a list of storage nodes under the given path.
		/// The node whose list is desired.
		public FilteredFileList ListChildren(RequestDescriptor node)
		{
			node = ResolveNode(node);

			//Only list folders for now. 

			if (node != null && node.IsCachingDisabled())
			{
				EntryCollector handler = new EntryCollector(node.GetUri(), conn);

				ListFolder(node.GetHeader("Id"), null, handler, true);

				return handler.GetResults();
			}

			return ConnectionStringParser2.BuildFileFilter(conn);
		}

		/// Release open connections and resources.
		public void Close()
		{
			if (parentWorker != null)
			{
				parentWorker.Abort();
			}

			if (tlsc != null)
			{
				tlsc.D();
			}
		}

		/// Deletes the given file or folder.
		/// The node to delete.
		public bool DeleteNode(RequestDescriptor node)
		{
			try
			{
				node = ResolveNode(node);
				
				if (node != null)
				{
					SendRequest((node.IsCachingEnabled() ? "https://api.box.com/2.0/files" : "https://api.box.com/2.0/folders") + "/" + node.GetHeader("Id"), "DELETE");
					return true;
				}
			}
			catch (ParseException x)
			{
				ConnectionStringParser2.LogException(conn.GetLogger(), x);
			}

			return false;
		}

		/// This operation is not supported for this storage provider.
		public void CopyNode(RequestDescriptor node, RequestDescriptor newNode)
		{
			throw new ProviderException("The 'COPY' operation is not supported for this storage.");
		}

		/// This operation is not supported for this storage provider.
		public void MoveNode(RequestDescriptor srcNode, RequestDescriptor tgtNode)
		{
			throw new ProviderException("The 'MOVE' operation is not supported for this storage.");
		}

		/// This operation is not supported for this storage provider.
		public void UploadNode(RequestDescriptor node, ByteSource2 src)
		{
			throw new ProviderException("The 'UPLOAD' operation is not supported for this storage.");
		}

		/// Release open connections and resources.
		public void Release()
		{
			if (parentWorker != null)
			{
				parentWorker.Finish();
			}

			if (tlsc != null)
			{
				tlsc.o();
			}
		}

		#region S T O R A G E   N O D E   S O U R C E   M E T H O D S

		public static StorageKind[] GetSupportedTypes()
		{
			// Returns the supported resource types for this storage node source.
			return new StorageKind[] { StorageKind.Box };
		}

		private RequestDescriptor ResolveNode(RequestDescriptor node)
		{
			// Root directory.
			if (AttributeMatcher.IsNullOrEmpty(node.GetUri()))
			{
				node = new RequestDescriptor(StorageKind.Box, "", "", false);
				node.SetHeader("Id", "0");
				return node;
			}

			// if the ID is empty, try to locate the node.
			if (AttributeMatcher.IsNullOrEmpty(node.GetHeader("Id")))
			{
				ConnectionSettings3.Trace("Updating StorageNode's extra info by listing resources. BoxStorageSource.ID_EXTRA_INFO is missing. Ensure that you are using StorageNode(Storage storageSourceType, String absolutePath, Hashtable extraInfo) as the StorageNode's constructor.");

				RequestDescriptor realNode = SearchNode(node);

				if (realNode != null)
				{
					realNode.SetUri(node.GetUri());
					node = realNode;
				}
				else
				{
					node = null;
				}
			}
			else if (!node.IsCachingDisabled() && !node.IsCachingEnabled())
			{
				//ID was provided. Default to file.
				node.SetMode(RequestDescriptor.CacheMode.File);
			}

			if (node != null)
			{
				String path = node.GetUri();

				path = path.EndsWith("/") ? path : path + "/";
				node.SetUri(path);
			}
			return node;
		}

		/// Locates the node by searching for its name.
		private RequestDescriptor SearchNode(RequestDescriptor node)
		{
			String parentFolderID = null;
			String[] path = AttributeMatcher.Split(node.GetUri(), true, "/");

			ItemList<NameValuePair2> urlParameters = new ItemList<NameValuePair2>();

			String type = node.IsCachingEnabled() ? "file" : (node.IsCachingDisabled() ? "folder" : null);

			if (!AttributeMatcher.IsNullOrEmpty(type))
			{
				urlParameters.Add(new NameValuePair2("type", type));
			}
			urlParameters.Add(new NameValuePair2("fields", "id,name,type,created_at,modified_at,path_collection"));
			urlParameters.Add(new NameValuePair2("content_types", "name"));
			urlParameters.Add(new NameValuePair2("query", "\"" + node.GetFileName() + "\""));
			urlParameters.Add(new NameValuePair2("limit", AttributeMatcher.Df(200)));

			NameValuePair2 offsetParameter = new NameValuePair2("offset", "0");
			urlParameters.Add(offsetParameter);

			NameValuePair2 ancestorParameter = new NameValuePair2("ancestor_folder_ids", parentFolderID);

			try
			{
				FilteredFileList response;

				do
				{
					if (!AttributeMatcher.IsNullOrEmpty(parentFolderID) && !urlParameters.Contains(ancestorParameter))
					{
						urlParameters.Add(ancestorParameter);
					}

					EntryCollector handler = new EntryCollector(null, conn);
					Execute("https://api.box.com/2.0/search" + DataTypeConverter.un(urlParameters), "/json/entries", handler, null, "GET");

					response = handler.GetResults();

					using (ItemEnumerator<RequestDescriptor> entries = response.v())
					{
						while (entries.MoveNext())
						{
							RequestDescriptor current = entries.Current;
							ItemList<PathEntry> last = (ItemList<PathEntry>)current.GetHeaders().Get("PathCollectionEntries");

							PathEntry rootItem = new PathEntry(parentFolderID);
							int rootIndex = last.IndexOf(rootItem);

							//First iteration (no parent ID), or found the parent we're looking for in the collection.
							if (AttributeMatcher.IsNullOrEmpty(parentFolderID) || rootIndex != -1)
							{
								for (int j = (rootIndex != -1 ? rootIndex + 1 : 0); j < last.GetCount(); j++)
								{
									PathEntry item = last.Get(j);

									if (!AttributeMatcher.EqualsIgnoreCase(path[j], item.Name))
									{
										break;
									}

									/* Last entry to match; set node to current node (which is the node in hand 
									   after the full path collection traversal) */
									if (j == path.Length - 1)
									{
										return current;
									}

									/* Haven't found the last item in the collection yet. Repeat the search using this
									   new parent ID on the next iteration. */
									parentFolderID = item.Id;
								}
							}
						}
					}

					if (AttributeMatcher.EqualsIgnoreCase(ancestorParameter.Value, parentFolderID))
					{
						offsetParameter.Value = AttributeMatcher.Df(AttributeMatcher.NJ(offsetParameter.Value) + 200);
					}
					else
					{
						offsetParameter.Value = "0";
						ancestorParameter.Value = parentFolderID;
					}

				} while (response.GetCount() >= 200);
			}
			catch (HttpStatusException e)
			{
				if (!AttributeMatcher.EqualsIgnoreCase("429", e.G()))
				{
					throw;
				}
			}

			// If not found, we have to list the whole path to resolve the ID	
			return manualItemResolution(parentFolderID, node);
		}

		/// Resolves the node by listing each folder along its path.
		private RequestDescriptor manualItemResolution(String parentFolderID, RequestDescriptor node)
		{
			String currentID = AttributeMatcher.Coalesce(parentFolderID, "0");
			String[] path = AttributeMatcher.Split(node.GetUri(), true, "/");
			RequestDescriptor matchedItem;

			int index = 0;

			do
			{
				String cursor = null;

				matchedItem = null;

				do
				{
					EntryCollector handler = new EntryCollector(null, conn);
					cursor = ListFolder(currentID, cursor, handler, false);

					using (ItemEnumerator<RequestDescriptor> folders = handler.GetResults().v())
					{
						while (folders.MoveNext())
						{
							RequestDescriptor folder = folders.Current;

							if (AttributeMatcher.EqualsIgnoreCase(path[index], folder.GetFileName()))
							{
								currentID = folder.GetHeader("Id");
								matchedItem = folder;
								break;
							}
						}
					}

				} while (!AttributeMatcher.IsNullOrEmpty(cursor) && matchedItem == null);

				index++;

			} while (index < path.Length && matchedItem != null);

			return matchedItem;
		}

		/// Lists the contents of a folder.
		/// If true, obtains all pages of resources; otherwise only one page.
		private String ListFolder(String folderID, String cursorID, ResultReceiver handler, Boolean p_list_once)
		{
			do
			{
				ItemList<NameValuePair2> urlParameters = new ItemList<NameValuePair2>();
				urlParameters.Add(new NameValuePair2("usemarker", "true"));
				urlParameters.Add(new NameValuePair2("fields", "id,name,type,created_at,modified_at"));
				urlParameters.Add(new NameValuePair2("limit", "1000"));

				if (!AttributeMatcher.IsNullOrEmpty(cursorID))
					urlParameters.Add(new NameValuePair2("marker", cursorID));

				String url = "https://api.box.com/2.0/folders/" + folderID + "/items" + DataTypeConverter.un(urlParameters);

				cursorID = Execute(url, "/json/entries", handler, null, "GET");

			} while (p_list_once && !AttributeMatcher.IsNullOrEmpty(cursorID));

			return cursorID;
		}

		private string SendRequest(String url, string method)
		{
			return SendRequest(url, null, method);
		}

		private string SendRequest(String url, ResponseHandler timeoutMonitor, string method)
		{
			return Execute(url, null, null, timeoutMonitor, method);
		}

		private string Execute(String url, String path, ResultReceiver handler, ResponseHandler timeoutMonitor, String method)
		{
			HttpRequest request = new HttpRequest(conn.GetProperties(), conn.GetLogger());
			request.SetUrl(url);
			request.s("Bearer " + conn.GetProperty("token"));
			request.f("application/json");
			//Described through our experiments, Box API will return in such weird format,
			//{	code: "A unique error code that you can use to identify this error."
			//    message: "A human readable message, usually explaining the reason for the error."
			//	{key:}values:{reason:"reason is not valid / is not known"}}
			ValueMap<string, string[]> errorInfoLocations = new ValueMap<string, string[]>();
			errorInfoLocations.MI("errorcodepath", new string[] { "/json/code" });
			errorInfoLocations.MI("errormessagepath", new string[] { "/json/message" });

			request.AddErrorPaths(errorInfoLocations);

			tlsc = new HttpCall(request);

			try
			{
				if (timeoutMonitor != null)
					tlsc.f(timeoutMonitor);

				if (handler != null)
				{
					string response = new HttpResponseReader().D(tlsc, "GET");

					JsonStream json = new JsonStream(conn.GetContext());
					json.SetTargetPath("/json/next_marker");

					json.SetAutoPaging(false);
					json.ReadPathInput(path);
					json.SetResultHandler(handler);
					json.ParseMarkup(response);

					return json.GetResult();
				}

				tlsc.y(method);
			}
			finally
			{
				tlsc.o();
			}

			// Without a handler, there is no result to return.
			return null;
		}

		private sealed class EntryCollector : ResultReceiver
		{
			private readonly string prependPath;
			private readonly FilteredFileList nodes;

			public EntryCollector(String prependPath, ConnectionSettings3 conn)
			{
				this.prependPath = AttributeMatcher.Coalesce(prependPath, "");
				this.nodes = ConnectionStringParser2.BuildFileFilter(conn);
			}

			public FilteredFileList GetResults()
			{
				return nodes;
			}

			public void jjP(ConnectionContext element)
			{
				JsonNodeBuilder result = element.GetOutput();

				// the search API doesn't support listing only folders, but 'folder_upload_email' type has no corresponding children
				if (AttributeMatcher.EqualsIgnoreCase(result.jlu("type"), "file") ||
					AttributeMatcher.EqualsIgnoreCase(result.jlu("type"), "folder"))
				{

					String id = result.jlu("Id");
					String name = result.jlu("name");
					String path = prependPath + name;

					long lm_time = -1, cr_time = -1;

					if (!AttributeMatcher.IsNullOrEmpty(result.jlu("modified_at")))
						lm_time = DateTimeValue2.G(result.jlu("modified_at")).jv();
					if (!AttributeMatcher.IsNullOrEmpty(result.jlu("created_at")))
						cr_time = DateTimeValue2.G(result.jlu("created_at")).jv();

					ItemList<PathEntry> collection = null;
					String pathCount = result.jlu("path_collection.total_count");

					if (!AttributeMatcher.IsNullOrEmpty(pathCount))
					{
						String baseKey = "path_collection.entries.";
						int pathCollectionEntries = AttributeMatcher.NJ(pathCount);

						collection = new ItemList<PathEntry>();

						for (int i = 1; i < pathCollectionEntries; i++)
						{
							collection.Add(new PathEntry(result.Get(baseKey + "id", i), result.Get(baseKey + "name", i)));
						}

						collection.Add(new PathEntry(id, name));
					}

					RequestDescriptor node = new RequestDescriptor(StorageKind.Box, path, name, AttributeMatcher.EqualsIgnoreCase(result.jlu("type"), "file"), lm_time, cr_time);
					node.SetHeader("Id", id);

					if (collection != null)
					{
						node.GetHeaders().J("PathCollectionEntries", collection);
					}

					nodes.Add(node);
				}
			}
		}

		private sealed class PathEntry
		{
			public readonly string Id;
			public String Name;

			public PathEntry(String id)
			{
				Id = id;
			}

			public PathEntry(String id, String name)
			{
				Id = id;
				Name = name;
			}

			public override bool Equals(object obj)
			{
				if (!(obj is PathEntry))
					return false;

				PathEntry val = (PathEntry)obj;
				return AttributeMatcher.EqualsIgnoreCase(Id, val.Id);
			}
		}
		#endregion
	}
}
