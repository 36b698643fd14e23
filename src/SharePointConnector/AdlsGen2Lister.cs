using System;

namespace SharePointConnector
{
	/// Resource handler for 'ADLGen2'.
	sealed class AdlsGen2Lister : ResultReceiver
	{
		readonly DataLakeRequestHelper requestHelper;
		readonly ConnectionSettings3 connection;

		FilteredFileList results;

		public AdlsGen2Lister(DataLakeRequestHelper handler, ConnectionSettings3 conn)
		{
			requestHelper = handler;
			connection = conn;
		}
		public FilteredFileList ListDirectory(string p_path)
		{
			results = ConnectionStringParser2.BuildFileFilter(connection);

			string continuation = null;

			string FS = AdlsUrlHelper.BuildPath(connection.GetPathPart("ADLGen2FileSystem") ?? "", "", false);

			do
			{
				string url =
					connection.GetPathPart("ADLGen2Domain") + FS +
					BuildQuery(p_path, continuation, AttributeMatcher.ToBoolean(connection.GetProperty("IncludeSubDirectories"), false));

				string auth = requestHelper.SendRequest(connection.GetConnection(), connection.GetProperties(), url, connection.GetPathPart("ADLGen2Account"), "GET", null);

				continuation = null;

				PropertyDictionary customerProperties = requestHelper.GetHeaders();
				if (customerProperties != null && customerProperties.ContainsKey("x-ms-continuation"))
				{
					continuation = (string)customerProperties.Get("x-ms-continuation");
				}

				JsonStream json = new JsonStream(connection.GetContext());
				json.SetResultHandler(this);

				json.ProcessWithKey(auth, "/json/paths/");
			} while (continuation != null);

			/* If we attempted to list the 'path' as a file and it exists in our results,
			return the original list. Otherwise it results in duplicate entries. */
			if (results.GetCount() == 1 && !results.Get(0).IsCachingDisabled() && AttributeMatcher.EqualsIgnoreCase(results.Get(0).GetUri(), p_path))
			{
				return ConnectionStringParser2.BuildFileFilter(connection);
			}

			return results;
		}

		/// Returns the query string for listing the given path.
		/// The provided path; may be a file or folder.
		/// The continuation token for pagination control.
		/// True indicates recursive, false indicates just the top level of the given path.
		/// https://learn.microsoft.com/en-us/rest/api/storageservices/datalakestoragegen2/path/list?view=rest-storageservices-datalakestoragegen2-2018-11-09#uri-parameters
		private string BuildQuery(string p_path, string continuation, bool includeSubDirs)
		{
			/* Azure Data Lake Storage Gen2 does not accept the '/' character for the root,
			unlike Dropbox. The string is empty instead. */
			if (p_path.Equals("/"))
			{
				p_path = "";
			}

			ItemList<NameValuePair2> parameters = new ItemList<NameValuePair2>();

			// Bool value needs to be lowercase
			parameters.Add(new NameValuePair2("recursive", AttributeMatcher.Dy(includeSubDirs).ToLower()));
			parameters.Add(new NameValuePair2("resource", "filesystem"));
			parameters.Add(new NameValuePair2("timeout", "901"));

			// Both path and continuation:
			if (!AttributeMatcher.IsNullOrEmpty(p_path) && !AttributeMatcher.IsNullOrEmpty(continuation))
			{
				parameters.Add(new NameValuePair2("continuation", continuation));
				parameters.Add(new NameValuePair2("directory", p_path));
			}
			else if (!AttributeMatcher.IsNullOrEmpty(p_path)) // Not the continuation but path
			{
				parameters.Add(new NameValuePair2("directory", AdlsUrlHelper.TrimTrailingSlash(p_path)));
			}
			else if (!AttributeMatcher.IsNullOrEmpty(continuation)) // Not the path but continuation
			{
				parameters.Add(new NameValuePair2("continuation", continuation));
			}

			return DataTypeConverter.un(parameters);
		}

		/// Element handler for result set.
		/// https://learn.microsoft.com/en-us/rest/api/storageservices/datalakestoragegen2/path/list?view=rest-storageservices-datalakestoragegen2-2018-11-09#pathlistschema
		public void jjP(ConnectionContext p_element)
		{
			JsonNodeBuilder r = p_element.GetOutput();

			bool isDir = AttributeMatcher.ToBoolean(r.jlu("isDirectory"), false);

			string path = r.jlu("name");

			string[] split = AttributeMatcher.Split(path, true, "/");
			string name = split[split.Length - 1];

			long lastmodifiedTime = -1;
			if (!AttributeMatcher.IsNullOrEmpty(r.jlu("lastmodified")))
				lastmodifiedTime = DateTimeValue2.G(r.jlu("lastmodified")).jv();

			results.Add(new RequestDescriptor(StorageKind.ADLSGen2, path + (isDir ? "/" : ""), name, !isDir, lastmodifiedTime));
		}
	}
}
