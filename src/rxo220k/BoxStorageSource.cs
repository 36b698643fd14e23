namespace rxo220k
{
    using System;

	/// <summary>
	/// Provides access to a Box file source.
	/// </summary>
    internal sealed class BoxStorageSource : JJQ, WzU
    {
        private readonly JKI configurationSettings;
        private readonly JKR listener;
        private WQv connector;

        internal BoxStorageSource(JKI configurationSettings, JKR listener)
        {
            this.configurationSettings = configurationSettings;
            this.listener = listener;
        }

        public void zW(JJz file)
        {
            file = verifyStorageNode(file);
            if (file != null && file.a())
            {
                makeRequest("https://api.box.com/2.0/files/" + file.u("Id") + "/content", listener, "GET");
            }
        }

        public JJy zh(JJz directory)
        {
            directory = verifyStorageNode(directory);
            if (directory != null && directory.w())
            {
                FileMetadataListener listener = new FileMetadataListener(directory.g(), configurationSettings);
                list(directory.u("Id"), null, listener, true);
                return listener.getNodes();
            }
            return JKW.J(configurationSettings);
        }

        public void PmC()
        {
            if (this.listener != null)
            {
                this.listener.t();
            }
            if (connector != null)
            {
                connector.l();
            }
        }

        public bool zL(JJz directory)
        {
            try
            {
                directory = verifyStorageNode(directory);
                if (directory != null)
                {
                    makeRequest((directory.a() ? "https://api.box.com/2.0/files" : "https://api.box.com/2.0/folders") + "/" + directory.u("Id"), "DELETE");
                    return true;
                }
            }
            catch (IDH err)
            {
                JKW.p(configurationSettings.J(), err);
            }
            return false;
        }

        public void hU(JJz file, JJz newFile)
        {
            throw new WSG("The 'COPY' operation is not supported for this storage.");
        }

        public void hv(JJz file, JJz newFile)
        {
            throw new WSG("The 'MOVE' operation is not supported for this storage.");
        }

        public void hD(JJz file, JWl inputStream)
        {
            throw new WSG("The 'UPLOAD' operation is not supported for this storage.");
        }

        public void UL()
        {
            if (this.listener != null)
            {
                this.listener.w();
            }
            if (connector != null)
            {
                connector.S();
            }
        }

        public static JJv[] components()
        {
            return new JJv[] { JJv.BoxStorage };
        }

        /// <summary>
		/// Lists the items of the specified folder id, page by page.
		/// </summary>
		///<param name="fileOrFolderId"> The id of the folder to search</param>
		/// <param name="nextMarker"> The pagination marker for listing files and folders</param>
		/// <param name="fileListener"> The listener object to handle each element as its found.</param>
		/// <param name="shouldExhaustNextPageMarkers"> True for paginated.</param>
        /// <returns> The next marker from the response for pagination, blank string sentinel if we end the list</returns>
        private string list(string fileOrFolderId, string nextMarker, WBz fileListener, bool shouldExhaustNextPageMarkers)
        {
            do
            {
                JIa<WnJ> parameters = new JIa<WnJ>();
                parameters.Add(new WnJ("usemarker", "true"));
                parameters.Add(new WnJ("fields", "id,name,type,created_at,modified_at"));
                if (!WnC.mU(nextMarker))
                {
                    parameters.Add(new WnJ("marker", nextMarker));
                }
                string url = "https://api.box.com/2.0/folders/" + fileOrFolderId + "/items" + Wfy.K(parameters);
                nextMarker = makeRequest(url, "/json/entries", fileListener, null, "GET");
            }
            // We'll loop only if this is not dir listing, then we do not care what the webserver gave us to do anyway
            // and if the webserver did not give us a next marker.
            while (shouldExhaustNextPageMarkers && !WnC.mU(nextMarker));
            return nextMarker;
        }

        /// <summary>
		/// Indicates if a box storage node contains the extra info to point us to the file this node should point to.
		/// This is used for walking the path.
		/// </summary> 
		///<param name="node"> The node to use</param>
        /// <returns> The storage node after verifying it has extra info</returns>
        private JJz verifyStorageNode(JJz node)
        {
            if (WnC.mU(node.g()))
            {
                //Root directory listing
                node = new JJz(JJv.BoxStorage, "", "", false);
                node.u("Id", "0");
                return node;
            }
            if (WnC.mU(node.u("Id")))
            {
                // We should not really get here because we should have a full path, not a relative path that will require us to 
                // go back up the tree
                JKI.Pmm("Updating StorageNode's extra info by listing resources. BoxStorageSource.ID_EXTRA_INFO is missing. Ensure that you are using StorageNode(Storage storageSourceType, String absolutePath, Hashtable extraInfo) as the StorageNode's constructor.");
                string[] pathElements = WnC.iD(node.g(), true, "/");
                int pathIx = 0;
                // Start the listing from the root
                string parentId = "0";
                JJz found;
                do
                {
                    // Keep asking for matching path elements until we find them because those are the ids we need to operate on
                    string nextMarker = null;
                    found = null;
                    do
                    {
                        // We need to list the files in the remote dir to update to the proper extra info
                        FileMetadataListener innerListener = new FileMetadataListener(null, configurationSettings);
                        nextMarker = list(parentId, nextMarker, innerListener, false); //there may be a next page
                        using (JIK<JJz> files = innerListener.getNodes().J())
                        {
                            while (files.MoveNext())
                            {
                                JJz file = files.Current;
                                if (WnC.Ep(file.J(), pathElements[pathIx]))
                                {
                                    parentId = file.u("Id");
                                    found = file;
                                    break;
                                }
                            }
                        }
                    }
                    while (!WnC.mU(nextMarker) && found == null);
                    pathIx++;
                }
                while (pathIx < pathElements.Length && found != null);
                if (found != null)
                {
                    // We found the path.element so lets update the extrainfo for the node
                    found.x(node.g());
                    node = found;
                }
                else
                {
                    // No path found so lets return null to indicate this node is no good
                    node = null;
                }
            }
            else if (!node.a() && !node.w())
            {
                // A node with an id but no known type is treated as a folder.
                node.M(JJz.rG.Directory);
            }
            if (node != null)
            {
                // We need to process the node here and append a trailing slash if we
                // are dealing with a folder.
                String nodeName = node.g();
                nodeName = (nodeName.EndsWith("/")) ? nodeName : (nodeName + "/");
                node.x(nodeName);
            }
            return node;
        }

        /// <summary>
		/// Makes a request using whatever request parameters are in the connecor.
		/// The url is an absolute url at this point but does not contain any query string.
		/// After the query string is given its the full url.
		/// </summary>
        private string makeRequest(string url, string method)
        {
            return makeRequest(url, null, method);
        }

        /// <summary>
        /// Makes a request using whatever request parameters are in the connecor.
        /// The url is an absolute url at this point but does not contain any query string.
        /// After the query string is given its the full url.
        /// </summary>
        private string makeRequest(string url, JKR listener, string method)
        {
            return makeRequest(url, (string)null, null, listener, method);
        }

        /// <summary>
        /// Makes a request using whatever request parameters are in the connecor.
        /// The url is an absolute url at this point but does not contain any query string.
        /// After the query string is given its the full url.
        /// </summary>
        private string makeRequest(string url, string rootPath, WBz fileListener, JKR listener, string method)
        {
            WBS builder = new WBS(configurationSettings.u());
            builder.mu(url);
            builder.N("Bearer " + configurationSettings.zD("token"));
            builder.d("application/json");
            JIR<string, string[]> errorPaths = new JIR<string, string[]>();

            errorPaths.hn("errorcodepath", new String[] { "/json/code" });
            errorPaths.hn("errormessagepath", new String[] { "/json/message" });
            builder.Fu(errorPaths);

            connector = new WQv(builder);
            try
            {
                if (listener != null)
                {
                    connector.x(listener);
                }
                if (fileListener != null)
                {
                    String data = new WBX().c(connector, "GET");
                    WDy dataParser = new WDy(configurationSettings.B());
                    dataParser.y("/json/next_marker");
                    dataParser.e(false);
                    dataParser.V(rootPath);
                    dataParser.o(fileListener);
                    dataParser.i(data);
                    return dataParser.N();
                }
                else
                {
                    connector.N(method);
                }
            }
            finally
            {
                connector.S();
            }
            return null;
        }

        private sealed class FileMetadataListener : WBz
        {
            private readonly string rootPath;
            private readonly JJy directoryEntries;
            public FileMetadataListener(string rootPath, JKI configurationSettings)
            {
                this.rootPath = WnC.Es(rootPath, "");
                this.directoryEntries = JKW.J(configurationSettings);
            }

            public JJy getNodes()
            {
                return directoryEntries;
            }

            public void UG(IDn node)
            {
                IDt values = node.nW();
                if ((WnC.Ep(values.nk("type"), "file")) || (WnC.Ep(values.nk("type"), "folder")))
                {
                    // File or Folder
                    string name = values.nk("name");
                    string absolutePath = rootPath + name;
                    long lastModified = WnC.mU(values.nk("modified_at")) ? -1 : WSy.e(values.nk("modified_at")).nB();
                    long created = WnC.mU(values.nk("created_at")) ? -1 : WSy.e(values.nk("created_at")).nB();
                    JJz newNode =
                        new JJz(JJv.BoxStorage,
                            absolutePath,
                            name,
                            WnC.Ep(values.nk("type"), "file"),
                            lastModified,
                            created);
                    newNode.u("Id", values.nk("Id"));
                    directoryEntries.Add(newNode);
                }
            }
        }
    }
}
