namespace rxo220k
{
    using System;

	/// <summary>
	/// Provides access to a Azure Data Lake Storage Gen2 file source.
	/// </summary>
    internal sealed class ADLGeneration2StorageSource : WBz
    {
        private readonly Jal client;
        private readonly JKI configurationSettings;
        private JJy directoryEntries;

        /// <summary>
		/// Initializes a new instance of the ADLGeneration2StorageSource class.
		/// </summary>
		/// <param name="client"> The client used to send the requests.</param>
		/// <param name="configurationSettings"> The configuration settings from which this object was constructed</param>
        public ADLGeneration2StorageSource(Jal client, JKI configurationSettings)
        {
            this.client = client;
            this.configurationSettings = configurationSettings;
        }

        /// <summary>
		/// Gets a list of the files and folders matching the filter specified in the configuration 
		/// options from the remote URI
		/// </summary>
		/// <param name="absolutePath"> The path to list</param>
        /// <returns>The list of the nodes found at the path</returns>
        public JJy getFiles(string absolutePath)
        {
            string nextPageMarker = null;
            this.directoryEntries = JKW.J(configurationSettings);
            string azureFileSystem = ADLGen2Utils.constructPath(configurationSettings.zT("ADLGen2FileSystem"), "", false);
            do
            {
                string url = configurationSettings.zT("ADLGen2Domain") + azureFileSystem +
                    constructDirectoryListingUrl(absolutePath, nextPageMarker,
                        WnC.Ef(configurationSettings.zD("IncludeSubDirectories"), false));
                string data = client.H(configurationSettings.u(),
                    url,
                    configurationSettings.zT("ADLGen2Account"), "GET", null);
                nextPageMarker = null;
                // Now the data should contain the list of the files in the specified directory
                Jlz headers = client.e();
                if (headers != null && headers.ContainsKey((object)"x-ms-continuation"))
                {
                    nextPageMarker = (string)headers.J("x-ms-continuation");
                }
                WDy dataParser = new WDy(configurationSettings.B());
                dataParser.o(this);
                dataParser.J(data, "/json/paths/");
            }
            while (nextPageMarker != null);
            if (directoryEntries.XD() == 1 &&
                !directoryEntries.XG(0).w() &&
                WnC.Ep(directoryEntries.XG(0).g(), absolutePath))
            {
                // This does not seem to be a directory!
                return JKW.J(configurationSettings);
            }
            return directoryEntries;
        }

        /// <summary>
		/// Function to construct Azure storage blob URL using the specified values
		/// </summary>
		/// <param name="absolutePath"> The absolute path of the file to list</param>
		/// <param name="nextPageMarker"> The next page marker to list</param>
		/// <param name="recurse"> To include sub-directories or not.</param>
        /// <returns> Azure list blobs URL</returns>
        private string constructDirectoryListingUrl(string absolutePath, string nextPageMarker, bool recurse)
        {
            if (absolutePath.Equals("/"))
            {
                absolutePath = "";
            }
            JIa<WnJ> parameters = new JIa<WnJ>();
            // Common params 
            parameters.Add(new WnJ("recursive", WnC.mH(recurse).ToLower()));
            parameters.Add(new WnJ("resource", "filesystem"));
            parameters.Add(new WnJ("timeout", "901"));

            if (!WnC.mU(absolutePath) && !WnC.mU(nextPageMarker))
            {
                parameters.Add(new WnJ("continuation", nextPageMarker));
                // URL encoding breaks the directory path!!!
                parameters.Add(new WnJ("directory", absolutePath));
            }
            else if (!WnC.mU(absolutePath))
            {
                // Make folder path here
                parameters.Add(new WnJ("directory", ADLGen2Utils.removeTrailingSlashes(absolutePath)));
            }
            else if (!WnC.mU(nextPageMarker))
            {
                parameters.Add(new WnJ("continuation", nextPageMarker));
            }
            return Wfy.K(parameters);
        }

        /// <summary>
		/// Function that processes the content of a result and adds it to the directory entries.
		/// </summary>
		/// <param name="node">The node to listen on.</param>
        public void UG(IDn node)
        {
            IDt data = node.nW();

            bool isDir = WnC.Ef(data.nk("isDirectory"), false);
            string absolutePath = data.nk("name");
            string[] pathElements = WnC.iD(absolutePath, true, "/");
            String name = pathElements[pathElements.Length - 1];

            long lastModified = WnC.mU(data.nk("lastmodified")) ?
                -1 : WSy.e(data.nk("lastmodified")).nB();
            directoryEntries.Add(
                new JJz(
                    JJv.ADLGeneration2,
                    absolutePath + (isDir ? "/" : ""),
                    name,
                    !isDir,
                    lastModified));
        }
    }
}
