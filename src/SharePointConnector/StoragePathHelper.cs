/*
 * Turns storage URIs into lists of files and prepares the property set used to open a storage
 * connection. ResolveFiles handles http(s) URIs, single files with allowed extensions and local
 * wildcard paths through ListFilesRecursive. For remote URIs, ListFilesWithFilter lists a folder
 * through a ConnectionFactory connection, then filters and prefixes the names with FilterListing
 * and GetRootPrefix. ConfigureConnection copies connection properties, applies per-kind settings
 * in ApplyStorageSettings and rebuilds the URI with BuildUriList, caching it in the connection's
 * _URI property. IsDirectoryPath decides whether a path is a folder by listing its parent.
 */
using System;
using EvdeFen.Sql;

namespace SharePointConnector
{
    internal class StoragePathHelper
    {
        /// <summary>
        /// Returns null for an empty URI, and also for a URI without an extension that
        /// IsRemoteLocation reports as remote; ListFilesWithFilter treats that null as the cue to
        /// list remotely. fileSeparator is the wildcard character here (ListFiles passes '*'),
        /// while _fileSeparator is the real path separator.
        /// </summary>
        public static string[] ResolveFiles(string uri, JsonNodeBuilder connectionProps, bool hasExtension, char fileSeparator)
		{
			string[] result = null;
			if (AttributeMatcher.IsNullOrEmpty(uri))
			{
				return result;
			}
			if (uri.StartsWith("http://") || uri.StartsWith("https://"))
			{
				return new string[]{ uri };
			}
			string[] include = AttributeMatcher.Split(AttributeMatcher.Coalesce(connectionProps.jlu("IncludeFiles"), "").ToLower(), ",");
			// '/' when a slash appears after the first character, otherwise a backslash; e.g.
			// /tmp/a gives '/', and C:\data\*.csv, which has no slash, gives '\\'.
			char _fileSeparator = (uri.IndexOf('/', 1) > 0) ? '/' : '\\';
			// With hasExtension the URI must end in '.' plus one of the IncludeFiles entries or a
			// ProviderException is thrown; e.g. IncludeFiles "csv,txt" accepts report.csv.
			if (hasExtension)
			{
				bool fileFound = false;
				string[] array = include;
				foreach (string incl in array)
				{
					if (uri.EndsWith("." + incl.ToLower()))
					{
						fileFound = true;
						break;
					}
				}
				if (!fileFound)
				{
					throw new ProviderException("Only a single file may be specified at this time.");
				}
				result = new string[]{ uri };
			}
			else if (!IsRemoteLocation(uri))
			{
				if (uri.StartsWith("file://"))
				{
					uri = AttributeMatcher.f(uri);
				}
				// wildcardIndex is the first wildcard, fileNameIndex the last path separator and i
				// the last dot; isDir holds when the last dot comes before the last separator,
				// including when there is no dot at all.
				int wildcardIndex = uri.IndexOf(fileSeparator);
				int fileNameIndex = uri.LastIndexOf(_fileSeparator);
				int i = uri.LastIndexOf('.');
				bool isDir = i < fileNameIndex;
				bool hasWildCard = false;
				bool hasWildCardInName = false;
				// hasWildCard: a wildcard before the last separator, or anywhere in a folder path;
				// hasWildCardInName: for a file path, the last wildcard lies after the last
				// separator.
				if (wildcardIndex > 0 && (isDir || wildcardIndex < fileNameIndex))
				{
					hasWildCard = true;
				}
				if (wildcardIndex > 0 && !isDir && uri.LastIndexOf(fileSeparator) > fileNameIndex)
				{
					hasWildCardInName = true;
				}
				if (isDir || hasWildCard || hasWildCardInName)
				{
					string basePath = uri;
					string fileNameFilter = "*";
					if (!isDir && i > fileNameIndex)
					{
						fileNameFilter = uri.Substring(fileNameIndex + 1);
						if (hasWildCard)
						{
							basePath = basePath.Substring(0, fileNameIndex);
						}
					}
					string[] subdirs = new string[0];
					if (hasWildCard)
					{
						basePath = basePath.Substring(0, wildcardIndex);
						int ci = basePath.LastIndexOf(_fileSeparator);
						basePath = basePath.Substring(0, ci);
						// While the filter is still the bare wildcard (no file-name part was
						// taken), the subfolder patterns run to the end of the URI; otherwise they
						// stop before the file name.
						if (!fileNameFilter.Equals(fileSeparator.ToString() + ""))
						{
							subdirs = AttributeMatcher.Split(uri.Substring(ci + 1, fileNameIndex - ci - 1), true, _fileSeparator);
						}
						else
						{
							subdirs = AttributeMatcher.Split(uri.Substring(ci + 1), true, _fileSeparator);
						}
					}
					else if (!isDir && fileNameFilter.IndexOf(fileSeparator) >= 0)
					{
						basePath = AttributeMatcher.gD(uri);
					}
					ItemList<string> files = new ItemList<string>();
					ListFilesRecursive(basePath, fileNameFilter, include, subdirs, 0, fileSeparator, files);
					result = files.q(typeof(string));
				}
				else
				{
					result = new string[]{ uri };
				}
			}
			return result;
		}

		/// <summary>
		/// Descends one subs pattern per level: each entry from AttributeMatcher.U for
		/// subs[substart] is recursed into with substart + 1. Once all patterns are used, the files
		/// in dir are listed and kept when include is empty or an entry matches. Any exception is
		/// rethrown as a ProviderException.
		/// </summary>
		protected internal static void ListFilesRecursive(string dir, string fileNameFilter, string[] include, string[] subs, int substart, char wildcard, ItemList<string> files)
		{
			try
			{
				if (substart < subs.Length)
				{
					string[] array = AttributeMatcher.U(dir, subs[substart]);
					foreach (string subdir4 in array)
					{
						ListFilesRecursive(subdir4, fileNameFilter, include, subs, substart + 1, wildcard, files);
					}
				}
				else
				{
					// A filter that is only the wildcard or contains no wildcard at all is
					// replaced by "*", so selection then rests on include alone.
					if (fileNameFilter.Equals(wildcard + "") || fileNameFilter.IndexOf(wildcard) < 0)
					{
						fileNameFilter = "*";
						for (int i = 0; i < include.Length; i++)
						{
							include[i] = include[i].Trim().ToLower();
						}
					}
					string[] array2 = AttributeMatcher.p(dir, fileNameFilter);
					foreach (string fil in array2)
					{
						// Added paths always use forward slashes; with no includes every listed
						// entry is kept.
						if (include == null || include.Length == 0)
						{
							files.Add(AttributeMatcher.Replace(fil, "\\", "/"));
							continue;
						}
						string[] array3 = include;
						foreach (string incl in array3)
						{
							// An include entry matches through the AttributeMatcher pattern calls
							// or by a plain suffix test on the lowercased path; break stops at the
							// first match so a file is added once.
							if (((AttributeMatcher.Ia(incl, "*", false) || AttributeMatcher.fh(incl)) && AttributeMatcher.yI(incl, fil.ToLower())) || fil.ToLower().EndsWith(incl))
							{
								files.Add(AttributeMatcher.Replace(fil, "\\", "/"));
								break;
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				throw new ProviderException(e);
			}
		}

        public static string GetRelativePath(string uri)
		{
			// The prefix is computed on a lowercased copy, so only its length is applied to the
			// original-case URI.
			string rootPrefix = GetRootPrefix(uri);
			return StringHelper.Substring(uri, rootPrefix.Length);
		}

        /// <summary>
        /// Picks the scheme-and-authority part of a storage URI by scheme, mostly with a trailing
        /// '/', and falls back to an empty string when no branch sets a prefix. The URI is
        /// lowercased first, so the patterns only need lowercase letters.
        /// </summary>
        public static string GetRootPrefix(string uri)
		{
			string baseDSN = null;
			uri = uri.ToLower();
			if (uri.StartsWith("sp://https://") || uri.StartsWith("sp://http://"))
			{
				PatternMatcher p = new PatternMatcher("([a-zA-Z]+:\\/\\/[a-zA-Z]+:\\/\\/(?:[^\\/])+)(\\/.*){0,1}");
				if (p.jSE(uri) && p.jSF(uri).q(1) != null)
				{
					baseDSN = p.jSF(uri).q(1) + "/";
				}
			}
			else if (uri.StartsWith("ftp://") || uri.StartsWith("ftps://") || uri.StartsWith("sftp://") || uri.StartsWith("webhdfs://") || uri.StartsWith("webhdfss://"))
			{
				PatternMatcher h = new PatternMatcher("([a-z]+:\\/\\/(?:[^\\/])+:[0-9]+)(\\/.*){0,1}");
				if (h.jSE(uri) && h.jSF(uri).q(1) != null)
				{
					baseDSN = h.jSF(uri).q(1) + "/";
				}
				else
				{
					PatternMatcher r = new PatternMatcher("([a-z]+:\\/\\/(?:[^\\/])+)(\\/.*){0,1}");
					if (r.jSE(uri) && r.jSF(uri).q(1) != null)
					{
						baseDSN = r.jSF(uri).q(1) + "/";
					}
				}
			}
			else if (uri.StartsWith("adl://"))
			{
				PatternMatcher d = new PatternMatcher("adl:\\/\\/[a-zA-Z0-9]+\\.azuredatalakestore.net@");
				baseDSN = (d.jSF(uri).f() ? d.jSF(uri).q(0) : "adl://");
			}
			else if (uri.StartsWith("abfs"))
			{
				PatternMatcher f = new PatternMatcher("(abfs[s]{0,1}:\\/\\/[a-z0-9-]+@[a-z0-9]+\\.dfs\\.core\\.windows\\.net)(\\/.*){0,1}");
				PatternMatcher c = new PatternMatcher("(abfs[s]{0,1}:\\/\\/[a-z0-9-]+)(\\/.*){0,1}");
				if (f.jSE(uri))
				{
					baseDSN = f.jSF(uri).q(1) + "/";
				}
				else if (c.jSE(uri))
				{
					baseDSN = c.jSF(uri).q(1) + "/";
				}
			}
			else
			{
				bool bempty = false;
				string[] array = new string[5]
				{
					"s3://",
					"wasabi://",
					"os://",
					"gs://",
					"ibmobjectstorage://"
				};
				foreach (string bid in array)
				{
					if (uri.StartsWith(bid))
					{
						baseDSN = bid + GetContainerName(uri, null) + "/";
						bempty = true;
						break;
					}
				}
				if (!bempty)
				{
					PatternMatcher e = new PatternMatcher("(^[a-z0-9]+:\\/\\/).*");
					if (e.jSE(uri))
					{
						baseDSN = e.jSF(uri).q(1);
					}
				}
			}
			return AttributeMatcher.Coalesce(baseDSN, "");
		}

		public static string GetContainerName(string uri, IDataConnection conn)
		{
			if (AttributeMatcher.IsNullOrEmpty(uri))
			{
				return uri;
			}
			string fileDSN = AttributeMatcher.DN(uri);
			StorageKind ds = ConnectionTypeRegistry.DetectConnectionType(fileDSN, conn);
			string DSN = ConnectionTypeRegistry.UriPrefixOf(ds);
			int dsnLength = DSN.Length;
			if (!AttributeMatcher.IsNullOrEmpty(DSN) && AttributeMatcher.StartsWith(fileDSN, DSN, true))
			{
				uri = StringHelper.Substring(uri, dsnLength);
			}
			int fsIndex = uri.IndexOf("/");
			if (fsIndex == -1)
			{
				return uri;
			}
			return StringHelper.Substring(uri, 0, fsIndex);
		}

        /// <summary>
        /// Only kinds other than EXWebhdfss, EXUnknown and EXLocalFile count as remote, and an
        /// empty URI is not remote.
        /// </summary>
        public static bool IsRemoteLocation(string U)
		{
			if (AttributeMatcher.IsNullOrEmpty(U))
			{
				return false;
			}
			StorageKind b = ConnectionTypeRegistry.DetectConnectionType(U, null);
			if (b == StorageKind.EXWebhdfss || b == StorageKind.EXUnknown || b == StorageKind.EXLocalFile)
			{
				return false;
			}
			return true;
		}

        public static void InitializeConnection(ConnectionContext op, JsonNodeBuilder p, ConnectionContext2 conn)
		{
			ConfigureConnection(StorageKind.EXUnknown, op, p, conn);
		}

        /// <summary>
        /// Resolves the URI, probes local-looking sources, copies chosen connection properties
        /// without overwriting values already set, applies per-kind settings and stores the final
        /// URI. bset records whether the set had no URI before this call; ApplyStorageSettings uses
        /// it to reuse or store the cached _URI.
        /// </summary>
        public static void ConfigureConnection(StorageKind bd, ConnectionContext op, JsonNodeBuilder p, ConnectionContext2 conn)
		{
			DataTypeConverter.J(p, conn);
			string uri = ResolveUri(conn, p);
			bool bset = AttributeMatcher.IsNullOrEmpty(p.jlu("URI"));
			if (uri.StartsWith("file://"))
			{
				uri = uri.Replace("file://", "");
			}
			// A URI is probed only when no connection type supports it, it has no '*', both
			// AttributeMatcher checks fail and it does not start with '{'; any failure of the
			// probe becomes a ParseException asking the user to check that the file or folder
			// exists.
			if (!ConnectionFactory.GetInstance().IsSupportedType(uri, conn) && uri.IndexOf('*') < 0 && !AttributeMatcher.gZ(uri) && !AttributeMatcher.Z(uri) && !uri.StartsWith("{"))
			{
				try
				{
					AttributeMatcher.p(uri, AttributeMatcher.D(uri));
				}
				catch (Exception)
				{
					throw new ParseException("Connection", "The specified data source is not valid, please make sure the file or folder exists.");
				}
			}
			p.cB("URI", uri);
			// CopyProperty fills a name only when the set lacks it, so values already in the set
			// win over the connection's.
			CopyProperty(conn, p, "user");
			CopyProperty(conn, p, "password");
			CopyProperty(conn, p, "StorageBaseURL");
			if (AttributeMatcher.IsNullOrEmpty(p.jlu("StorageBaseURL")) && !AttributeMatcher.IsNullOrEmpty(conn.GetConnectionProperty("url")))
			{
				p.cB("StorageBaseURL", conn.GetConnectionProperty("url"));
			}
			CopyProperty(conn, p, "IncludeFiles");
			CopyProperty(conn, p, "ExcludeFiles");
			CopyProperty(conn, p, "IncludeSubdirectories");
			CopyProperty(conn, p, "DirectoryRetrievalDepth");
			CopyProperty(conn, p, "OverrideCharset");
			CopyProperty(conn, p, "kerberostoken");
			CopyProperty(conn, p, "QuoteCharacter");
			CopyProperty(conn, p, "QuoteEscapeCharacter");
			if (AttributeMatcher.IsNullOrEmpty(p.jlu("")))
			{
				string authScheme = conn.GetConnectionProperty("authscheme");
				if (!AttributeMatcher.IsNullOrEmpty(authScheme))
				{
					// KERBEROSDELEGATION, in any letter case, is passed on as PROPRIETARY; other
					// schemes are passed on unchanged.
					if (authScheme.ToUpper().Equals("KERBEROSDELEGATION"))
					{
						authScheme = "PROPRIETARY";
					}
					p.cB("authscheme", authScheme);
				}
			}
			ConnectionAuthHelpers.ApplyOAuthSettings(p, conn);
			// URI is written again because the per-kind settings and BuildUriList may replace it.
			uri = ApplyStorageSettings(uri, bd, p, conn, op, bset);
			p.cB("URI", uri);
		}

		/// <summary>
		/// Detects the kind when none is given, applies that kind's settings, and for every kind
		/// except unknown, local file, OpenStack and OSS rebuilds the URI; returns the URI held in
		/// the set afterwards.
		/// </summary>
		private static string ApplyStorageSettings(string uri, StorageKind bd, JsonNodeBuilder p, ConnectionContext2 conn, ConnectionContext op, bool buri)
		{
			if (bd == StorageKind.EXUnknown)
			{
				bd = ConnectionTypeRegistry.DetectConnectionType(uri, conn);
			}
			if (bd == StorageKind.EXAWS)
			{
				ConnectionAuthHelpers.ApplyGenericSettings(p, conn);
			}
			else if (bd == StorageKind.EXDropbox)
			{
				ConnectionAuthHelpers.ApplyDropboxTeamSettings(p, conn);
			}
			else if (bd == StorageKind.EXAzureFilestorage)
			{
				ConnectionAuthHelpers.ApplyPrimarySettings(p, conn);
			}
			else if (bd == StorageKind.EXSharepointLiveTenant)
			{
				if (AttributeMatcher.IsNullOrEmpty(p.jlu("StorageBaseURL")) && !AttributeMatcher.IsNullOrEmpty(conn.GetConnectionProperty("SharepointUrl")))
				{
					p.cB("StorageBaseURL", conn.GetConnectionProperty("SharepointUrl"));
				}
			}
			else if (bd == StorageKind.EXSharepointOnline)
			{
				if (AttributeMatcher.IsNullOrEmpty(p.jlu("StorageBaseURL")) && !AttributeMatcher.IsNullOrEmpty(conn.GetConnectionProperty("SharepointUrl")))
				{
					p.cB("StorageBaseURL", conn.GetConnectionProperty("SharepointUrl"));
				}
				if (AttributeMatcher.IsNullOrEmpty(p.jlu("sharepointedition")) && !AttributeMatcher.IsNullOrEmpty(conn.GetConnectionProperty("sharepointedition")))
				{
					p.cB("sharepointedition", conn.GetConnectionProperty("sharepointedition"));
				}
				// The SOAP service needs StorageBaseURL, user and password; SharepointUrl may
				// supply the base URL just above, but missing credentials raise a ParseException.
				if (AttributeMatcher.IsNullOrEmpty(p.jlu("StorageBaseURL")) || AttributeMatcher.IsNullOrEmpty(p.jlu("user")) || AttributeMatcher.IsNullOrEmpty(p.jlu("password")))
				{
					throw new ParseException("500", "StorageBaseURL, User and Password are required to connect to Sharepoint SOAP service.");
				}
				if (uri.EndsWith("://"))
				{
					uri = "sp://Documents/";
				}
				p.cB("URI", uri);
				if (AttributeMatcher.EqualsIgnoreCase(p.jlu(""), "OKTA") || AttributeMatcher.EqualsIgnoreCase(p.jlu(""), "ADFS") || AttributeMatcher.EqualsIgnoreCase(p.jlu(""), "OneLogin") || AttributeMatcher.EqualsIgnoreCase(p.jlu(""), "PingFederate"))
				{
					if (!AttributeMatcher.IsNullOrEmpty(conn.GetConnectionProperty("SSOProperties")))
					{
						ProviderSettings.LoadSsoProperties(conn, p);
					}
					// SSO sign-in reuses the base URL as the site URL and takes SSODomain from
					// Domain when SSODomain is unset.
					p.cB("SiteURL", p.jlu("StorageBaseURL"));
					p.cB("UseSSO", "true");
					p.cB("Edition", "SharepointOnline");
					p.cB("SSODomain", AttributeMatcher.Coalesce(p.jlu("SSODomain"), p.jlu("Domain")));
					SharePointConnectionSettings.PersistAuthCookie(op, p, conn);
				}
			}
			else if (bd == StorageKind.EXSharepointREST)
			{
				ConnectionAuthHelpers.ApplyRegionSettings(p, conn);
			}
			else if (bd == StorageKind.EXAzureDataLakeStore || bd == StorageKind.EXAzureDataLakeStoreAccountMgmt || bd == StorageKind.EXSharepointOnPremises)
			{
				ConnectionAuthHelpers.ApplyOracleRegion(op, p, conn, bd);
			}
			else if (bd == StorageKind.EXGoogleDrive)
			{
				ConnectionAuthHelpers.ApplyOAuthBasicSettings(p, conn);
			}
			else if (bd == StorageKind.EXAzureBlob || bd == StorageKind.EXAzureBlobDataLake || bd == StorageKind.ABFSS)
			{
				ConnectionAuthHelpers.ApplyAzureDataLakeSettings(p, conn);
			}
			else if (bd == StorageKind.EXWasabi)
			{
				ConnectionAuthHelpers.ApplyOAuthSessionSettings(op, p);
			}
			else if (bd == StorageKind.EXGCS)
			{
				ConnectionAuthHelpers.ApplyOAuthConfiguratorSettings(op, p);
			}
			else if (bd == StorageKind.EXOSS || bd == StorageKind.EXOpenStack)
			{
				// OSS and OpenStack keys prefer the AWS-named connection properties over the
				// generic ones.
				p.cB("AccessKey", AttributeMatcher.Coalesce(conn.GetConnectionProperty("AWSAccessKey"), conn.GetConnectionProperty("AccessKey")));
				p.cB("SecretKey", AttributeMatcher.Coalesce(conn.GetConnectionProperty("AWSSecretKey"), conn.GetConnectionProperty("SecretKey")));
			}
			if (bd != StorageKind.EXUnknown && bd != StorageKind.EXLocalFile && bd != StorageKind.EXOpenStack && bd != StorageKind.EXOSS)
			{
				// When the set had no URI of its own and the connection already holds _URI, that
				// cached URI is reused; otherwise BuildUriList rebuilds the URI and, in the no-URI
				// case, stores it in _URI for the next call.
				if (buri && !AttributeMatcher.IsNullOrEmpty(conn.GetConnectionProperty("_URI")))
				{
					p.cB("URI", conn.GetConnectionProperty("_URI"));
				}
				else
				{
					BuildUriList(op, p, bd);
					if (buri)
					{
						conn.SetConnectionProperty("_URI", p.jlu("URI"));
					}
				}
			}
			return p.jlu("URI");
		}

        private static void CopyProperty(IDataConnection conn, JsonNodeBuilder p, string kp)
		{
			string kv = conn.GetConnectionProperty(kp);
			if (AttributeMatcher.IsNullOrEmpty(p.jlu(kp)) && !AttributeMatcher.IsNullOrEmpty(kv))
			{
				p.cB(kp, kv);
			}
		}

        public static string[] ListFiles(string uri, ConnectionContext op, JsonNodeBuilder connectionProps, bool hasExtension)
        {
            return ListFilesWithFilter(uri, op, connectionProps, hasExtension, '*');
        }

        /// <summary>
        /// Uses the ResolveFiles answer unless it is null for a non-empty URI, the remote case. It
        /// then opens a client, lists the remote folder or takes the URI as one file, releases the
        /// client in finally and filters the result.
        /// </summary>
        public static string[] ListFilesWithFilter(string uri, ConnectionContext op, JsonNodeBuilder connectionProps, bool hasExtension, char fileSep)
		{
			string[] results = ResolveFiles(uri, connectionProps, hasExtension, fileSep);
			if (results != null || AttributeMatcher.IsNullOrEmpty(uri))
			{
				return results;
			}
			string include = AttributeMatcher.Coalesce(connectionProps.jlu("IncludeFiles"), "").ToLower();
			ItemList<string> filesList = new ItemList<string>();
			ConnectionSettings3 p = new ConnectionSettings3(op, connectionProps, uri);
			IDocumentEditor client = ConnectionFactory.GetInstance().CreateConnection(p);
			try
			{
				string path = p.GetRemotePath();
				// A folder when the path ends in '/', or when it is empty for a remote connection
				// type, i.e. the container root.
				bool bdir = path.EndsWith("/") || (ConnectionStringParser2.IsRemoteConnectionType(p.GetStorageType()) && path.Length == 0);
				int i = path.LastIndexOf("/");
				if (i != -1 && (i + 1) < path.Length && StringHelper.Substring(path, i + 1)[0] == fileSep)
				{
					if (StringHelper.Substring(path, i + 1).EndsWith(fileSep + ""))
					{
						include += "," + fileSep;
					}
					bdir = true;
					path = StringHelper.Substring(path, 0, i + 1);
				}
				if (bdir)
				{
					p.SetProperty("IncludeFiles", include);
					CollectFiles(client, p.GetStorageType(), path, filesList);
				}
				else
				{
					filesList.Add(uri);
					// NOEXT lets FilterListing keep the single URI when its name has no dot.
					include += ",NOEXT";
				}
			}
			finally
			{
				client.Release();
			}
			return FilterListing(AttributeMatcher.Split(include, ","), filesList, GetRootPrefix(uri));
		}

		public static string[] FilterListing(string[] include, ItemList<string> filesList, string baseDSN)
		{
			bool hasAllIncludes = false;
			bool hasNoExt = false;
			string[] array = include;
			foreach (string incl in array)
			{
				if (incl.Equals("*"))
				{
					hasAllIncludes = true;
				}
				else if (incl.ToUpper().Equals("NOEXT"))
				{
					hasNoExt = true;
				}
			}
			ItemList<string> includesList = new ItemList<string>();
			using (ItemEnumerator<string> l = filesList.v())
			{
				while (l.MoveNext())
				{
					string fi = l.Current;
					if (hasAllIncludes || (hasNoExt && fi.IndexOf('.') < 0))
					{
						if (fi.StartsWith(baseDSN))
						{
							includesList.Add(fi);
						}
						else
						{
							includesList.Add(baseDSN + fi);
						}
					}
					else
					{
						array = include;
						foreach (string format in array)
						{
							if (fi.ToLower().EndsWith(format))
							{
								if (fi.StartsWith(baseDSN))
								{
									includesList.Add(fi);
								}
								else
								{
									includesList.Add(baseDSN + fi);
								}
								break;
							}
						}
					}
				}
			}
			return includesList.q(typeof(string));
		}

        /// <summary>
        /// Lists the folder's children once, skips entries whose IsCachingEnabled is false or whose
        /// file name is already in uniqueFiles, and adds each kept entry's URI; a ParseException
        /// ends collection silently and keeps the files gathered so far.
        /// </summary>
        private static void CollectFiles(IDocumentEditor client, StorageKind t, string p, ItemList<string> files)
		{
			ValueMap<string, string> uniqueFiles = new ValueMap<string, string>();
			try
			{
				using (ItemEnumerator<RequestDescriptor> e = client.ListChildren(new RequestDescriptor(t, p)).v())
				{
					while (e.MoveNext())
					{
						RequestDescriptor entry = e.Current;
						if (!entry.IsCachingEnabled() || uniqueFiles.ContainsKey(entry.GetFileName()))
						{
							continue;
						}
						uniqueFiles.MI(entry.GetFileName(), "");
						files.Add(entry.GetUri());
					}
				}
			}
			catch (ParseException)
			{
			}
		}

		/// <summary>
		/// Splits the URI on uriseparator when one is set, validates each part against the
		/// connection type and rejoins the parts with the same separator. A trailing separator is
		/// added to parts that look like folders; the local separator is first turned into '/'.
		/// </summary>
		public static void BuildUriList(ConnectionContext op, JsonNodeBuilder p, StorageKind bd)
		{
			string uriseparator = p.jlu("uriseparator");
			string path = AttributeMatcher.Replace(p.jlu("URI"), LocalFile.Separator(), "/");
			string[] uripart = (!AttributeMatcher.IsNullOrEmpty(uriseparator)) ? AttributeMatcher.Split(path, uriseparator) : new string[1]
			{
				path
			};
			if (uripart != null)
			{
				TextBuffer start = new TextBuffer();
				ConnectionContext2 conn = (ConnectionContext2)op.GetObject("connection");
				StorageKind type = ConnectionTypeRegistry.ResolveType(AttributeMatcher.Coalesce(p.jlu("ConnectionType"), conn.GetConnectionProperty("ConnectionType")));
				for (int i = 0; i < uripart.Length; i++)
				{
					string cur = uripart[i];
					ConnectionTypeRegistry.ValidateUriPrefix(type, cur);
					if (start.Length() > 0)
					{
						start.Append(uriseparator);
					}
					// WebHDFS parts are normalized, and a local separator is added only to
					// dot-free parts that pass AttributeMatcher.gZ.
					if (bd == StorageKind.EXWebhdfss)
					{
						string ext = ConnectionStringParser2.NormalizePathSeparators(cur);
						start.Append(ext);
						if (!(AttributeMatcher.IsNullOrEmpty(ext) || ext.IndexOf('.') >= 0 || ext.EndsWith(LocalFile.Separator()) || ext.EndsWith(LocalFile.Separator() + "*")))
						{
							start.Append(AttributeMatcher.gZ(ext) ? LocalFile.Separator() : "");
						}
					}
					else
					{
						bool bfile = cur.Contains(".");
						if (bd == StorageKind.EXS3Compatible || bd == StorageKind.EXObjectStorage || bd == StorageKind.EXIBMObjectStorage)
						{
							// A bare root missing its slash gets '/' added, so it is not probed as
							// a possible folder.
							if (AttributeMatcher.EqualsIgnoreCase(cur + "/", GetRootPrefix(cur)))
							{
								cur += "/";
							}
							// For these kinds the dot test uses the UriParts absolute path; when
							// parsing throws, the plain dot test on the whole part stays.
							try
							{
								bfile = new UriParts(cur).GetAbsolutePath().Contains(".");
							}
							catch (Exception)
							{
							}
						}
						start.Append(cur);
						// IsDirectoryPath opens a connection, so it runs last, after the cheaper
						// string checks.
						if (!AttributeMatcher.IsNullOrEmpty(cur) && !bfile && !cur.EndsWith("/") && !cur.EndsWith("/*") && IsDirectoryPath(cur, op, p))
						{
							start.Append("/");
						}
					}
				}
				p.cB("URI", start.ToString());
			}
		}

		/// <summary>
		/// URI precedence: the set's URI, then the connection's cached _URI, then URI, then
		/// DataSource, ending as empty when none is set. The set's ConnectionType wins over the
		/// connection's, and the URI is validated against that type; connectionProps may be null.
		/// </summary>
		public static string ResolveUri(IDataConnection connection, JsonNodeBuilder connectionProps)
		{
			string conntype = "";
			string uri = "";
			if (connectionProps != null)
			{
				conntype = connectionProps.jlu("ConnectionType");
				uri = connectionProps.jlu("URI");
			}
			uri = AttributeMatcher.Coalesce(AttributeMatcher.Coalesce(AttributeMatcher.Coalesce(uri, connection.GetConnectionProperty("_URI")), connection.GetConnectionProperty("URI")), connection.GetConnectionProperty("DataSource"));
			uri = AttributeMatcher.Coalesce(uri, "");
			conntype = AttributeMatcher.Coalesce(conntype, connection.GetConnectionProperty("ConnectionType"));
			ConnectionTypeRegistry.ValidateUriPrefix(ConnectionTypeRegistry.ResolveType(conntype), uri);
			return uri;
		}

		/// <summary>
		/// Empty paths, paths that pass the AttributeMatcher.IL check with '/', and paths no longer
		/// than their root prefix count as folders. Otherwise the parent is listed and the entry
		/// whose name equals the last segment, case-insensitively, decides through
		/// IsCachingDisabled; no match returns false.
		/// </summary>
		public static bool IsDirectoryPath(string p, ConnectionContext t, JsonNodeBuilder connectionProperties)
		{
			p = AttributeMatcher.Dc(p);
			if (AttributeMatcher.IsNullOrEmpty(p) || AttributeMatcher.IL(p, "/", false))
			{
				return true;
			}
			connectionProperties = JsonObjectFactory.Copy(connectionProperties);
			// The probe works on the set returned by JsonObjectFactory.Copy, with IncludeFiles
			// forced to * and IncludeSubdirectories to false.
			connectionProperties.cB("IncludeFiles", "*");
			connectionProperties.cB("IncludeSubdirectories", "false");
			IDocumentEditor client = null;
			bool bclose = false;
			try
			{
				if (GetRootPrefix(p).Length >= p.Length)
				{
					return true;
				}
				string condRoot = StringHelper.Substring(p, 0, p.LastIndexOf("/") + 1);
				string fragment = StringHelper.Substring(p, condRoot.Length);
				ConnectionSettings3 context = new ConnectionSettings3(t, connectionProperties, condRoot);
				client = ConnectionFactory.GetInstance().CreateConnection(context);
				using (ItemEnumerator<RequestDescriptor> n = client.ListChildren(new RequestDescriptor(context.GetStorageType(), context.GetRemotePath())).v())
				{
					while (n.MoveNext())
					{
						RequestDescriptor f = n.Current;
						string path = f.GetFileName();
						if (AttributeMatcher.EqualsIgnoreCase(fragment, path))
						{
							return f.IsCachingDisabled();
						}
					}
				}
			}
			catch (Exception)
			{
				bclose = true;
			}
			finally
			{
				if (client != null)
				{
					client.Release();
				}
			}
			if (bclose)
			{
				// Reached only when the listing threw; the path counts as a folder when ListFiles
				// on it with a trailing slash returns any file.
				return ListFiles((p.EndsWith("/") ? p : (p + "/")), t, connectionProperties, hasExtension: false).Length != 0;
			}
			return false;
		}

		public static bool HasTrailingSeparator(string uri)
		{
			if (AttributeMatcher.IsNullOrEmpty(uri))
			{
				return false;
			}
			return AttributeMatcher.IL(uri, "/", false) || AttributeMatcher.IL(uri, LocalFile.Separator(), false);
		}

		public static bool HasLeadingSeparator(string uri)
		{
			if (AttributeMatcher.IsNullOrEmpty(uri))
			{
				return false;
			}
			return AttributeMatcher.StartsWith(uri, "/", false) || AttributeMatcher.StartsWith(uri, LocalFile.Separator(), false);
		}

		public static string GetWithTrailingSlash(string uri)
		{
			return AppendTrailingSlash(uri, "");
		}

		/// <summary>
		/// An empty URI returns fileSep itself, and a URI without a trailing separator always gets
		/// '/', never fileSep.
		/// </summary>
		public static string AppendTrailingSlash(string uri, string fileSep)
		{
			if (AttributeMatcher.IsNullOrEmpty(uri))
			{
				return fileSep;
			}
			if (!HasTrailingSeparator(uri))
			{
				return uri + "/";
			}
			return uri;
		}
    }
}
