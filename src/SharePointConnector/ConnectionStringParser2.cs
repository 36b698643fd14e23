/*
 * Static helpers that turn connection strings into property maps and build file filters. The FTP,
 * SFTP and WebHDFS parsers escape unsafe characters and parse the URI. The FTP and SFTP parsers
 * then pass its path to ParseUrlAndPath, which fills the optional url, remotepath and remotefile
 * entries. Filter text from IncludeFiles and ExcludeFiles is split at commas outside parentheses.
 * Plain items become pattern rules, and CreatedDate or ModifiedDate conditions are parsed as SQL
 * criteria into date rules. Parse failures surface as a ParseException or ProviderException.
 */
using System;
using System.Linq;
using EvdeFen.Sql;
using System.Collections.Concurrent;



namespace SharePointConnector{
internal class ConnectionStringParser2
{
	private ConnectionStringParser2()
	{
	}
	public static ValueMap<string, string> ParseSftpConnection(string connectionString)
	{
		ValueMap<string, string> properties = new ValueMap<string, string>();
		try
		{
			// The string is escaped first so that spaces and similar characters reach the URI
			// parser encoded. Any exception in this block is replaced by a ParseException that
			// shows the expected format.
			UriParts uri = new UriParts(ConnectionStringParser2.EscapeUriCharacters(connectionString));
			properties.MI("host", uri.GetHost());
			// -1 means the URI gave no port, so no port entry is added.
			if (uri.GetPort() != -1)
			{
				properties.MI("port", uri.GetPort()+"");
			}
			ConnectionStringParser2.ParseUrlAndPath(AttributeMatcher.Dl(uri.GetAbsolutePath()), properties);
		}
		catch (Exception)
		{
			throw new ParseException("", "The '" + connectionString + "' connection string is invalid. The only supported format is: sftp://server:port/remotePath");
		}
		return properties;
	}
	public static ValueMap<string, string> ParseFtpConnection(string connectionString)
	{
		ValueMap<string, string> properties = new ValueMap<string, string>();
		try
		{
			UriParts uri = new UriParts(ConnectionStringParser2.EscapeUriCharacters(connectionString));
			// Only the scheme decides security: a scheme starting with "ftps" gives secure=true,
			// and anything else gives false.
			properties.MI("secure", uri.GetScheme().ToLower().StartsWith("ftps") ? "true" : "false");
			properties.MI("host", uri.GetHost());
			if (uri.GetPort() != -1)
			{
				properties.MI("port", uri.GetPort()+"");
			}
			ConnectionStringParser2.ParseUrlAndPath(AttributeMatcher.Dl(uri.GetAbsolutePath()), properties);
		}
		catch (Exception)
		{
			throw new ParseException("", "The '" + connectionString + "' connection string is invalid. Possible formats are: ftp://server:port/path or ftps://server:port/path");
		}
		return properties;
	}
	public static string[] ParseWebHdfsUri(string connectionString)
	{
		try
		{
			UriParts uri = new UriParts(ConnectionStringParser2.EscapeUriCharacters(connectionString));
			bool secure = uri.GetScheme().ToLower().StartsWith("webhdfss");
			string host = uri.GetHost();
			string port = AttributeMatcher.Df(uri.GetPort());
			// A port text of "-1" means none was given, so only the host is used. The first part
			// is the webhdfs/v1 base address, using https when the scheme starts with webhdfss;
			// the second part is the URI path.
			string authority = port.Equals("-1") ? host : string.Concat(host, ":", port);
			string[] parts = new string[2];
			parts[0] = AttributeMatcher.DX("http{0}://{1}/webhdfs/v1", secure ? "s" : "", authority);
			parts[1] = uri.GetAbsolutePath();
			return parts;
		}
		catch (Exception)
		{
			throw new ParseException("", "The '" + connectionString + "' connection string is invalid. Possible formats are: webhdfs://server:port/path or webhdfss://server:port/path");
		}
	}
	public static void ParseUrlAndPath(string path, ValueMap<string, string> properties)
	{
		string url = null;
		if (path.ToLower().StartsWith("http://") || path.ToLower().StartsWith("https://"))
		{
			PatternMatcher matcher = new PatternMatcher("(.+:\\/\\/(?:\\w+\\.)+\\w+)\\/.*");
			url = matcher.jSF(path).q(1);
		}
		if (url != null)
		{
            properties.MI("url", url);
			path = StringHelper.Substring(path, url.Length + 1);
		}
		string remotePath = null;
		string remoteFile = null;
		int slashIndex = path.LastIndexOf("/");
		int dotIndex = path.LastIndexOf(".");
		// Examples: "docs" gives remotepath "docs/", and "a.csv" gives remotefile. "v1.2/data" and
		// "dir/" give only a remotepath. "dir/a.csv" gives remotepath "dir/" and remotefile
		// "a.csv", and "dir/sub" is split the same way, making "sub" the file.
		if (slashIndex == -1)
		{
			if (dotIndex == -1)
			{
				remotePath = string.Concat(path, "/");
			}
			else
			{
				remoteFile = path;
			}
		}
		else if (dotIndex < slashIndex && (dotIndex >= 0 || path.EndsWith("/")))
		{
			remotePath = path.EndsWith("/") ? path : string.Concat(path, "/");
		}
		else
		{
			remotePath = StringHelper.Substring(path, 0, slashIndex + 1);
			remoteFile = StringHelper.Substring(path, slashIndex + 1);
		}
		if (remotePath != null)
		{
			// Backslashes become '/' in the folder only; remotefile keeps its text.
			properties.MI("remotepath", AttributeMatcher.Replace(remotePath, "\\", "/"));
		}
		if (remoteFile != null)
		{
			properties.MI("remotefile", remoteFile);
		}
	}
	public static ValueMap<string, string> ParseCloudConnection(StorageKind kind, string connectionString)
	{
		ValueMap<string, string> properties = new ValueMap<string, string>();
		try
		{
			// Everything after "://" is parsed. The part before "?" is the path, and the part
			// after it holds name=value options whose names are lowercased.
			string text = connectionString.Contains("://") ? StringHelper.Substring(connectionString, connectionString.IndexOf("://") + 3) : connectionString;
			string[] parts = AttributeMatcher.Split(text, true, "?");
			if (parts.Length != 0)
			{
				ConnectionStringParser2.ParseUrlAndPath(parts[0], properties);
			}
			else if (kind == StorageKind.SHAREPOINT_ONLINE)
			{
				properties.MI("remotepath", "Documents");
			}
			if (parts.Length > 1)
			{
				string[] pairs = AttributeMatcher.Split(parts[1], true, "&");
				for (int i = 0; i < pairs.Length; i++)
				{
					string[] pair = AttributeMatcher.Split(pairs[i], "=");
					// Any exception while reading the pairs is replaced by the generic
					// ParseException below.
					properties.MI(pair[0].ToLower(), pair[1]);
				}
			}
		}
		catch (Exception)
		{
			throw new ParseException("", "Invalid connection string. Possible formats are: gdrive://path or box://path or s3://path or sp://path");
		}
		return properties;
	}
	public static string NormalizePathSeparators(string path)
	{
		if ("\\".Equals(LocalFile.Separator()))
		{
			return path.Replace("/", "\\");
		}
		return path;
	}
	public static void ValidateFilePath(string path)
	{
		// A path ending in a separator names a folder and is refused as a file path.
		if (StoragePathHelper.HasTrailingSeparator(path))
		{
			throw new ParseException("500", "Invalid file path.");
		}
	}
	public static bool IsRemoteConnectionType(StorageKind kind)
	{
		// Unlike ArchiveTraverser.IsRemote, this also treats GUID_PATH as not remote.
		return kind != StorageKind.LOCAL && kind != StorageKind.OTHER && kind != StorageKind.GUID_PATH;
	}
	public static bool IsSuccessStatusCode(int statusCode)
	{
		// 200, 202 and 204 count as success; other 2xx codes such as 201 do not.
		switch (statusCode)
		{
		case 200:
		case 202:
			return true;
		default:
			return statusCode == 204;
		}
	}
	public static void LogException(ILogger logger, Exception exception)
	{
		if (logger != null)
		{
			logger.Log(LogLevel.ERROR, "[Storage]", AttributeMatcher.GetMessage(exception));
		}
	}
	public static FilteredFileList BuildFileFilter(ConnectionSettings3 settings)
	{
		// Without an IncludeFiles setting, everything matches "*". ExcludeFiles has no default, so
		// a missing value yields no exclude rules.
		ItemList<FilterRule> includes = ConnectionStringParser2.BuildFilterRules(settings.GetStringOrDefault("IncludeFiles", "*"), settings.GetConnection());
		ItemList<FilterRule> excludes = ConnectionStringParser2.BuildFilterRules(settings.GetProperty("ExcludeFiles"), settings.GetConnection());
		return new FilteredFileList(includes, excludes, true);
	}
	public static FilteredFileList CreateEmptyFilter()
	{
		return new FilteredFileList(null, null, false);
	}
	public static ItemList<FilterRule> BuildFilterRules(string filter, ConnectionContext2 connection)
	{
		ItemList<FilterRule> rules = new ItemList<FilterRule>();
		if (!AttributeMatcher.IsNullOrEmpty(filter))
		{
			using (ItemEnumerator<string> e = ConnectionStringParser2.SplitFilterList(filter).v())
			{
				while (e.MoveNext())
				{
					string condition = e.Current;
					FilterRule rule = new FilterRule();
					// Example: "*.csv,ModifiedDate > literal" gives a pattern rule "*.csv" and a
					// date rule. The condition is put after a SELECT ... WHERE so that the SQL
					// parser yields its operator and its right side.
					if (condition.StartsWith("CreatedDate") || condition.StartsWith("ModifiedDate"))
					{
						rule.isDateRule = true;
						if (condition.StartsWith("CreatedDate"))
						{
							rule.fieldName = "CreatedDate";
						}
						else
						{
							rule.fieldName = "ModifiedDate";
						}
						try
						{
							SqlParser parser = SqlParser.Parse("SELECT * FROM [Table] WHERE " + condition);
							SqlCriteria criteria = (SqlCriteria)parser.GetSelect().GetCriteria();
							ComparisonType comparison = criteria.GetOperator();
							// Only the four range operators are allowed; =, <> and the rest are
							// refused. This ParseException, like the others below, is caught by
							// the catch and rethrown wrapped in a ProviderException.
							if (comparison != ComparisonType.BIGGER_EQUAL && comparison != ComparisonType.BIGGER && comparison != ComparisonType.SMALLER && comparison != ComparisonType.SMALLER_EQUAL)
							{
								throw new ParseException("", "The operator '" + DataTypeConverter.ur(comparison) + "' for the '" + condition + "' date time filter is not supported.");
							}
							rule.comparison = comparison;
							SqlExpression right = criteria.GetRight();
							if (right is SqlFormulaColumn)
							{
								// A function on the right is resolved and evaluated once here with
								// its constant arguments, so the rule holds a fixed value. The
								// function must return DATETIME or INTEGER.
								IFunction function = connection.GetFunctionResolver(parser.GetStatement()).ResolveFunction((SqlFormulaColumn)right);
								if (function.GetReturnDataType() == DataTypeID.DATETIME || function.GetReturnDataType() == DataTypeID.INTEGER)
								{
									SqlCollection<SqlExpression> parameters = ((SqlFormulaColumn)right).GetParameters();
									object[] values = new object[parameters.Size()];
									for (int i = 0; i < parameters.Size(); i++)
									{
										values[i] = SqlUtilities.GetObjectFromSqlValue(parameters.Get(i).Evaluate());
									}
									rule.ruleValue = function.Evaluate(null, values);
									rules.Add(rule);
								}
								else
								{
									throw new ParseException("", "The function '" + function.GetName() + "' is not supported for filtering files.");
								}
							}
							else
							{
								if (!(right is SqlValueExpression))
								{
									throw new ParseException("", "The datetime filter '" + condition + "' is not supported.");
								}
								rule.ruleValue = DateTimeValue2.D(right.Evaluate().GetValueAsString(null), false, true);
								rules.Add(rule);
							}
							// Skips the pattern-rule tail, so a date condition is not also added
							// as a text rule.
							continue;
						}
						catch (Exception ex)
						{
							throw new ProviderException(ex);
						}
					}
					// Any item that does not start with CreatedDate or ModifiedDate, compared
					// case-sensitively, is kept as text.
					rule.isDateRule = false;
					rule.ruleValue = condition;
					rules.Add(rule);
				}
			}
		}
		return rules;
	}
	private static ItemList<string> SplitFilterList(string filter)
	{
		ItemList<string> items = new ItemList<string>();
		if (filter != null)
		{
			// A trailing comma is appended so that the last item is flushed by the same branch as
			// the others. A comma between '(' and the next ')' stays inside the item, so function
			// arguments are not split; parentheses are not counted, so the first ')' ends that
			// state. Empty items from doubled commas are dropped.
			char separator = ',';
			filter += separator.ToString();
			filter = AttributeMatcher.Dc(filter);
			bool inParentheses = false;
			TextBuffer current = new TextBuffer();
			for (int i = 0; i < filter.Length; i++)
			{
				char ch = filter[i];
				if (ch == separator && !inParentheses)
				{
					if (current.Length() > 0)
					{
						items.Add(current.ToString());
					}
					current = new TextBuffer();
				}
				else
				{
                    current.Append(ch);
					if (ch == '(')
					{
						inParentheses = true;
					}
					else if (ch == ')')
					{
						inParentheses = false;
					}
				}
			}
		}
		return items;
	}
	private static string EscapeUriCharacters(string uri)
	{
		if (AttributeMatcher.IsNullOrEmpty(uri))
		{
			return "";
		}
		// Each character found in unsafeChars is replaced by the escape at the same index in
		// escapes. '%' is escaped too, so an already escaped "%20" becomes "%2520". Null or empty
		// input returns "".
		char[] unsafeChars = new char[]
		{
			' ',
			'<',
			'>',
			'%',
			'{',
			'}',
			'|',
			'\\',
			'^',
			'~',
			'‘'
		};
		string[] escapes = new string[]
		{
			"%20",
			"%3C",
			"%3E",
			"%25",
			"%7B",
			"%7D",
			"%7C",
			"%5C",
			"%5E",
			"%7E",
			"%60"
		};
		TextBuffer result = new TextBuffer();
		for (int i = 0; i < uri.Length; i++)
		{
			char ch = uri[i];
			int index = -1;
			for (int j = 0; j < unsafeChars.Length; j++)
			{
				if (ch == unsafeChars[j])
				{
					index = j;
					break;
				}
			}
			if (index >= 0)
			{
                result.Append(escapes[index]);
			}
			else
			{
                result.Append(ch);
			}
		}
		return result.ToString();
	}
	public static int GetRelativeDepth(string basePath, RequestDescriptor node)
	{
		bool isKnownType = ConnectionTypeRegistry.IsKnownType(node.GetStorageType());
		if (isKnownType)
		{
			basePath = StoragePathHelper.GetWithTrailingSlash(basePath);
		}
		string uri = node.GetUri();
		// When the base is longer than the URI, the remainder is empty and the file name is
		// counted instead, giving depth 0 for a single name.
		string relative = basePath.Length <= uri.Length ? StringHelper.Substring(uri, basePath.Length) : "";
		if (relative.Length == 0)
		{
			relative = node.GetFileName();
		}
		string separator = (node.GetStorageType() == StorageKind.LOCAL) ? LocalFile.Separator() : "/";
		string[] segments = AttributeMatcher.Split(relative, !isKnownType, separator);
		int depth = segments.Length - 1;
		if (isKnownType && ConnectionStringParser2.EndsWithEmptySegment(segments))
		{
			depth--;
		}
		// Clamped, so the result is never below 0.
		return System.Math.Max(depth, 0);
	}
	private static bool EndsWithEmptySegment(string[] segments)
	{
		return segments.Length != 0 && segments[segments.Length - 1].Length == 0;
	}
}
}
