/*
 * Maps storage kinds to their URI prefixes and to display names, held in one instance that is
 * created with the type. DetectConnectionType finds the kind whose prefix starts a URI, then
 * separates S3 from S3_COMPATIBLE by looking at the connection's base URL. ValidateUriPrefix uses
 * that detection to check a URI against a configured kind. Names are matched in lowercase, and
 * reverse lookups scan the map.
 */
using System;
using System.Linq;
using EvdeFen.Sql;

namespace SharePointConnector
{
	internal class ConnectionTypeRegistry
	{
		private readonly ValueMap<string, StorageKind> nameToKind = new ValueMap<string, StorageKind>();
		private readonly ValueMap<StorageKind, string> kindToPrefix = new ValueMap<StorageKind, string>();
		private ConnectionTypeRegistry()
		{
			this.RegisterPrefixes();
			this.RegisterNames();
		}
		public static string UriPrefixOf(StorageKind kind)
		{
			return ConnectionTypeRegistry.Instance().GetPrefix(kind);
		}
		public static StorageKind ResolveType(string name)
		{
			return ConnectionTypeRegistry.Instance().FindKind(name);
		}
		public static StorageKind DetectConnectionType(string uri, IDataConnection connection)
		{
			StorageKind kind = StorageKind.OTHER;
			if (AttributeMatcher.IsNullOrEmpty(uri))
			{
				return kind;
			}
			string text = uri.ToLower();
			IDataValueProvider kinds = AttributeMatcher.fQ<StorageKind, string>(ConnectionTypeRegistry.Instance().kindToPrefix);
			while (kinds.HasValue())
			{
				StorageKind candidate = (StorageKind)kinds.GetValue();
				if (text.StartsWith(ConnectionTypeRegistry.Instance().kindToPrefix.D(candidate)))
				{
					kind = candidate;
					if (kind != StorageKind.S3_COMPATIBLE)
					{
						break;
					}
					kind = StorageKind.S3;
					break;
				}
			}
			if (kind == StorageKind.S3)
			{
				if (connection != null)
				{
					string baseUrl = AttributeMatcher.Coalesce(new string[]
					{
						 connection.GetConnectionProperty("StorageBaseURL"),
						connection.GetConnectionProperty("CustomURL")
					});
					if (!AttributeMatcher.IsNullOrEmpty(baseUrl))
					{
						kind = StorageKind.S3_COMPATIBLE;
						foreach (string item in new string[]
						{
							"s3.dualstack.",
							"s3-accesspoint.",
							"s3-website-",
							"s3-website.",
							"s3-fips-",
							"s3-fips.",
							"s3-"
						})
						{
							if (AttributeMatcher.Ia(baseUrl, item, true))
							{
								kind = StorageKind.S3;
								break;
							}
						}
					}
				}
			}
			else if (kind == StorageKind.OTHER)
			{
				if (text.StartsWith("{") && text.EndsWith("}"))
				{
					kind = StorageKind.GUID_PATH;
				}
				else if (!text.Contains("://") || text.StartsWith("file://"))
				{
					kind = StorageKind.LOCAL;
				}
			}
			return kind;
		}
		public static void ValidateUriPrefix(StorageKind kind, string uri)
		{
			// LOCAL and OTHER accept any URI.
			if (kind == StorageKind.LOCAL || kind == StorageKind.OTHER)
			{
				return;
			}
            
			StorageKind detected = ConnectionTypeRegistry.DetectConnectionType(uri, null);
			if (detected != kind && !(kind == StorageKind.S3_COMPATIBLE && detected == StorageKind.S3))
			{
				throw new ParseException("500", AttributeMatcher.Jw("URI for connection type {0} must start with the prefix: {1}", false, new object[]
				{
					AttributeMatcher.Dg(ConnectionTypeRegistry.GetNameOfType(kind)),
					ConnectionTypeRegistry.UriPrefixOf(kind)
				}));
			}
		}
		public static string GetNameOfType(StorageKind kind)
		{
			// Linear search by value. Kinds with no name, such as S3_COMPATIBLE, GUID_PATH and
			// OTHER, return "", and the ValidateUriPrefix message then shows an empty name.
			ValueMap<string, StorageKind> names = ConnectionTypeRegistry.Instance().nameToKind;
			IDataValueProvider keys = AttributeMatcher.fQ<string, StorageKind>(names);
			while (keys.HasValue())
			{
				string name = keys.GetValue().ToString();
				StorageKind candidate = names.D(name);
				if (kind == candidate)
				{
					return name;
				}
			}
			return "";
		}
		private string GetPrefix(StorageKind kind)
		{
			// OTHER, and any kind without a registered prefix, give "".
			if (kind == StorageKind.OTHER)
			{
				return "";
			}
			if (this.kindToPrefix.ContainsKey(kind))
			{
				return this.kindToPrefix.D(kind);
			}
			return "";
		}
		private StorageKind FindKind(string name)
		{
			if (AttributeMatcher.IsNullOrEmpty(name))
			{
				return StorageKind.OTHER;
			}
			// Keys are stored in lowercase, so lowering the input makes the lookup
			// case-insensitive. Unknown or empty names give OTHER.
			if (this.nameToKind.ContainsKey(name.ToLower()))
			{
				return this.nameToKind.D(name.ToLower());
			}
			return StorageKind.OTHER;
		}
		private void RegisterPrefixes()
		{
			this.kindToPrefix.MI(StorageKind.HTTPS, "https://");
			this.kindToPrefix.MI(StorageKind.HTTP, "http://");
			this.kindToPrefix.MI(StorageKind.FTPS, "ftps://");
			this.kindToPrefix.MI(StorageKind.FTP, "ftp://");
			this.kindToPrefix.MI(StorageKind.GDRIVE, "gdrive://");
			this.kindToPrefix.MI(StorageKind.BOX, "box://");
			this.kindToPrefix.MI(StorageKind.SHAREPOINT_ONLINE, "sp://");
			this.kindToPrefix.MI(StorageKind.SHAREPOINT_REST, "sprest://");
			this.kindToPrefix.MI(StorageKind.S3, "s3://");
			this.kindToPrefix.MI(StorageKind.S3_COMPATIBLE, "s3://");
			this.kindToPrefix.MI(StorageKind.DROPBOX, "dropbox://");
			this.kindToPrefix.MI(StorageKind.AZUREBLOB, "azureblob://");
			this.kindToPrefix.MI(StorageKind.SFTP, "sftp://");
			this.kindToPrefix.MI(StorageKind.ABFSS, "abfss://");
			this.kindToPrefix.MI(StorageKind.ABFS, "abfs://");
			this.kindToPrefix.MI(StorageKind.WASABI, "wasabi://");
			this.kindToPrefix.MI(StorageKind.ONEDRIVE, "onedrive://");
			this.kindToPrefix.MI(StorageKind.GCS, "gs://");
			this.kindToPrefix.MI(StorageKind.OS, "os://");
			this.kindToPrefix.MI(StorageKind.IBMOBJECTSTORAGE, "ibmobjectstorage://");
			this.kindToPrefix.MI(StorageKind.WEBHDFS, "webhdfs://");
			this.kindToPrefix.MI(StorageKind.WEBHDFSS, "webhdfss://");
			this.kindToPrefix.MI(StorageKind.AZUREFILE, "azurefile://");
			this.kindToPrefix.MI(StorageKind.LOCAL, "file://");
		}
		private void RegisterNames()
		{
			this.nameToKind.MI("local", StorageKind.LOCAL);
			this.nameToKind.MI("amazon s3", StorageKind.S3);
			this.nameToKind.MI("azure blob storage", StorageKind.AZUREBLOB);
			this.nameToKind.MI("azure data lake storage gen2", StorageKind.ABFS);
			this.nameToKind.MI("azure data lake storage gen2 ssl", StorageKind.ABFSS);
			this.nameToKind.MI("azure files", StorageKind.AZUREFILE);
			this.nameToKind.MI("box", StorageKind.BOX);
			this.nameToKind.MI("dropbox", StorageKind.DROPBOX);
			this.nameToKind.MI("ftp", StorageKind.FTP);
			this.nameToKind.MI("ftps", StorageKind.FTPS);
			this.nameToKind.MI("google cloud storage", StorageKind.GCS);
			this.nameToKind.MI("google drive", StorageKind.GDRIVE);
			this.nameToKind.MI("hdfs", StorageKind.WEBHDFS);
			this.nameToKind.MI("hdfs secure", StorageKind.WEBHDFSS);
			this.nameToKind.MI("http", StorageKind.HTTP);
			this.nameToKind.MI("https", StorageKind.HTTPS);
			this.nameToKind.MI("ibm object storage source", StorageKind.IBMOBJECTSTORAGE);
			this.nameToKind.MI("onedrive", StorageKind.ONEDRIVE);
			this.nameToKind.MI("oracle cloud storage", StorageKind.OS);
			this.nameToKind.MI("sftp", StorageKind.SFTP);
			this.nameToKind.MI("sharepoint rest", StorageKind.SHAREPOINT_REST);
			this.nameToKind.MI("sharepoint soap", StorageKind.SHAREPOINT_ONLINE);
			this.nameToKind.MI("wasabi", StorageKind.WASABI);
		}
		private static ConnectionTypeRegistry Instance()
		{
			return ConnectionTypeRegistry.instance;
		}
		public static bool ContainsKnownType(StorageKind kind)
		{
			// A kind counts as known when it is listed in S3Storage2.SupportedTypes().
			// GetRelativeDepth uses this to decide how trailing slashes are handled.
			StorageKind[] supported = S3Storage2.SupportedTypes();
			foreach (StorageKind candidate in supported)
			{
				if (kind == candidate)
				{
					return true;
				}
			}
			return false;
		}
		public static bool IsKnownType(StorageKind kind)
		{
			return ConnectionTypeRegistry.ContainsKnownType(kind);
		}
		/// <summary>
		/// Initialised with the type, so both maps are filled before any static method reads them.
		/// </summary>
		private static ConnectionTypeRegistry instance = new ConnectionTypeRegistry();
	}
}
