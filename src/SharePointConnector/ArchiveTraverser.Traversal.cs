/*
 * Shared base for reading from, and listing into, archive files that appear as segments of a
 * storage URI. ProcessRequest splits the URI and stops at the first segment with an archive
 * extension. When storage is remote it first copies that archive to a local file, then hands the
 * local path and the remaining segments to the subclass's ProcessArchive. URIs without an archive
 * segment go to ProcessEntry unchanged. CombinePath, CreateArchiveReader and GetArchiveType are
 * the helpers the subclasses use while walking nested archives.
 */
using System;

namespace SharePointConnector
{
	internal abstract partial class ArchiveTraverser
	{
		protected internal readonly IDocumentEditor Source;
		protected internal readonly ConnectionSettings3 Settings;
		protected internal readonly ResponseHandler Session;
		public ArchiveTraverser(IDocumentEditor source, ConnectionSettings3 settings, ResponseHandler session)
		{
			this.Source = source;
			this.Settings = settings;
			this.Session = session;
			// Only LOCAL and OTHER count as local. Remote paths always use "/", while local ones
			// use the platform separator.
			this.IsRemote = (this.Settings.GetStorageType() != StorageKind.LOCAL && this.Settings.GetStorageType() != StorageKind.OTHER);
			this.PathSeparator = (this.IsRemote ? "/" : LocalFile.Separator());
		}
		public void ProcessRequest(RequestDescriptor request)
		{
			string[] segments = AttributeMatcher.Split(request.GetUri(), true, this.PathSeparator);
			// When o() is not "Windows", a local path gets an empty first segment, so the rebuilt
			// path starts with the separator: segments data and a.zip become "/data/a.zip".
			if (!AttributeMatcher.o().Equals("Windows") && !this.IsRemote)
			{
				string[] rooted = new string[segments.Length + 1];
				rooted[0] = "";
				for (int i = 0; i < segments.Length; i++)
				{
					rooted[i + 1] = segments[i];
				}
				segments = rooted;
			}
			TextBuffer path = new TextBuffer();
			ArchiveTraverser.ArchiveType archiveType = ArchiveTraverser.ArchiveType.NOT_SET;
			string archiveName = null;
			int index;
			for (index = 0; index < segments.Length; index++)
			{
				if (index > 0)
				{
					path.Append(this.PathSeparator);
				}
				string segment = segments[index];
				path.Append(segment);
				archiveType = ArchiveTraverser.GetArchiveType(segment);
				if (archiveType != ArchiveTraverser.ArchiveType.NOT_SET)
				{
					archiveName = segment;
					// index is left one past the archive segment. It then points at the first path
					// part inside the archive, or equals segments.Length when the URI ends at the
					// archive.
					index++;
					break;
				}
			}
			if (archiveType != ArchiveTraverser.ArchiveType.NOT_SET)
			{
				string localPath = path.ToString();
				try
				{
					if (this.IsRemote)
					{
						localPath = AttributeMatcher.h(AttributeMatcher.D(), archiveName);
						// The remote archive is downloaded by pointing the session's output at a
						// local file while Source.OpenStream runs. The previous stream is restored
						// in finally, so later writes reach the original target.
						IBinaryStream previous = this.Session.GetOutputStream();
						RequestDescriptor archiveRequest = new RequestDescriptor(this.Settings.GetStorageType(), path.ToString(), archiveName, true);
						IBinaryStream download = new LocalFileHandle(localPath, false);
						this.Session.SetOutputStream(download);
						try
						{
							this.Source.OpenStream(archiveRequest);
						}
						finally
						{
							download.CloseStream();
							this.Session.SetOutputStream(previous);
						}
					}
					this.ProcessArchive(request, archiveType, localPath, segments, index, path.ToString());
					return;
				}
				catch (Exception e)
				{
					throw new ProviderException(e);
				}
				finally
				{
					// This runs even when ProcessArchive throws. It hands the downloaded copy to
					// gp when Z accepts it, and leaves local archives alone.
					if (this.IsRemote && AttributeMatcher.Z(localPath))
					{
						AttributeMatcher.gp(localPath);
					}
				}
			}
			this.ProcessEntry(request);
		}
		protected internal string CombinePath(string basePath, string entry)
		{
			if (entry.StartsWith(this.PathSeparator))
			{
				entry = StringHelper.Substring(entry, 1);
			}
			if (this.IsRemote)
			{
				entry = AttributeMatcher.Replace(entry, LocalFile.Separator(), "/");
			}
			if (!basePath.EndsWith(this.PathSeparator))
			{
				basePath += this.PathSeparator;
			}
			return basePath + entry;
		}
		protected internal ArchiveTraverser.IArchiveReader CreateArchiveReader(string path, ArchiveTraverser.ArchiveType archiveType)
		{
			// NOT_SET is refused up front, and each other type gets its own reader. TAR and
			// TARGZIP share one reader, which gets through D whether the type is TARGZIP. The
			// reader is opened on path before it is returned, so callers go straight to Prepare.
			if (archiveType == ArchiveTraverser.ArchiveType.NOT_SET)
			{
				throw new ProviderException("The '" + path + "' is not supported.");
			}
			ArchiveTraverser.IArchiveReader reader = null;
			if (archiveType == ArchiveTraverser.ArchiveType.ZIP)
			{
				reader = new ArchiveTraverser.ZipArchiveReader();
			}
			else if (archiveType == ArchiveTraverser.ArchiveType.TAR || archiveType == ArchiveTraverser.ArchiveType.TARGZIP)
			{
				ArchiveTraverser.TarArchiveReader tarReader = new ArchiveTraverser.TarArchiveReader();
				tarReader.D(archiveType == ArchiveTraverser.ArchiveType.TARGZIP);
				reader = tarReader;
			}
			else if (archiveType == ArchiveTraverser.ArchiveType.GZIP)
			{
				reader = new ArchiveTraverser.GzipArchiveReader();
			}
			if (reader != null)
			{
				reader.Open(path);
			}
			return reader;
		}
		protected internal static ArchiveTraverser.ArchiveType GetArchiveType(string name)
		{
			// Matching ignores case. ".tar.gz" is tested before ".gz", so "x.tar.gz" is TARGZIP
			// and not GZIP.
			name = name.ToLower();
			if (name.EndsWith(".zip"))
			{
				return ArchiveTraverser.ArchiveType.ZIP;
			}
			if (name.EndsWith(".tar.gz"))
			{
				return ArchiveTraverser.ArchiveType.TARGZIP;
			}
			if (name.EndsWith(".tar"))
			{
				return ArchiveTraverser.ArchiveType.TAR;
			}
			if (name.EndsWith(".gzip") || name.EndsWith(".gz"))
			{
				return ArchiveTraverser.ArchiveType.GZIP;
			}
			return ArchiveTraverser.ArchiveType.NOT_SET;
		}
		protected internal abstract void ProcessEntry(RequestDescriptor request);
		protected internal abstract void ProcessArchive(RequestDescriptor request, ArchiveTraverser.ArchiveType archiveType, string localPath, string[] segments, int index, string basePath);
		protected internal readonly bool IsRemote;
		protected internal readonly string PathSeparator;
	}
}
