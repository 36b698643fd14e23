/*
 * Lists the contents of a folder or archive URI and descends into archives found along the way, up
 * to a configured depth. ProcessRequest in the base class sends archive paths to ProcessArchive,
 * which lists a whole archive through ListArchive or follows the remaining segments through
 * ListArchivePath. Plain folders go to ProcessEntry, which lists the folder and expands the
 * archives in it. Each level extracts nested archives into its own folder named by h(D(), K()) and
 * recurses, and the collected entries are held in files until GetResults.
 */
using System;
using System.IO;
using System.Linq;

namespace SharePointConnector
{
	internal sealed class NestedArchiveLister : ArchiveTraverser
	{
		private FilteredFileList files;
		private readonly int maxDepth;
		public NestedArchiveLister(IDocumentEditor source, ConnectionSettings3 settings, ResponseHandler session) : base(source, settings, session)
		{
			this.files = ConnectionStringParser2.BuildFileFilter(settings);
			bool includeSubdirectories = AttributeMatcher.ToBoolean(settings.GetProperty("IncludeSubdirectories"), false);
			// maxDepth is 0 without IncludeSubdirectories; otherwise it is
			// DirectoryRetrievalDepth, where -1, also the default, means no limit.
			this.maxDepth = (includeSubdirectories ? AttributeMatcher.ParseInt(settings.GetProperty("DirectoryRetrievalDepth"), -1) : 0);
		}
		protected internal override void ProcessEntry(RequestDescriptor request)
		{
			FilteredFileList listing = this.Source.ListChildren(request);
			// An empty listing becomes the result as it is. Otherwise entries are gathered into a
			// list from CreateEmptyFilter, while entries found inside archives go through a list
			// built with the IncludeFiles and ExcludeFiles rules.
			if (listing.GetCount() == 0)
			{
				this.files = listing;
				return;
			}
			this.files = ConnectionStringParser2.CreateEmptyFilter();
			for (int i = 0; i < listing.GetCount(); i++)
			{
				RequestDescriptor entry = listing.Get(i);
				this.files.Add(entry);
				ArchiveTraverser.ArchiveType archiveType = ArchiveTraverser.GetArchiveType(entry.GetFileName());
				// Only entries that report IsCachingEnabled and have an archive extension are
				// opened. Their depth is the folder depth below request plus one for the archive
				// itself. For example, base/sub/a.zip has depth 2, so with maxDepth 1 it is listed
				// but not opened.
				if (entry.IsCachingEnabled() && archiveType != ArchiveTraverser.ArchiveType.NOT_SET)
				{
					int depth = ConnectionStringParser2.GetRelativeDepth(request.GetUri(), entry) + 1;
					if (depth <= this.maxDepth || this.maxDepth == -1)
					{
						string localPath = entry.GetUri();
						try
						{
							FilteredFileList nested;
							if (this.IsRemote)
							{
								// A remote archive is first written to a local copy through the
								// session's output stream, which is closed before the listing
								// starts; gp is applied to the copy in finally.
								localPath = AttributeMatcher.h(AttributeMatcher.D(), entry.GetFileName());
								IBinaryStream download = null;
								try
								{
									download = new LocalFileHandle(localPath, false);
									this.Session.SetOutputStream(download);
									this.Source.OpenStream((RequestDescriptor)entry.Clone());
								}
								finally
								{
									if (download != null)
									{
										download.CloseStream();
									}
								}
							}
							nested = ConnectionStringParser2.BuildFileFilter(this.Settings);
							this.ListArchive(entry.GetUri(), archiveType, localPath, nested, depth);
							this.files.AddAll(nested);
							continue;
						}
						catch (Exception e)
						{
							throw new ProviderException(e);
						}
						finally
						{
							if (this.IsRemote)
							{
								AttributeMatcher.gp(localPath);
							}
						}
					}
				}
			}
		}
		protected internal override void ProcessArchive(RequestDescriptor request, ArchiveTraverser.ArchiveType archiveType, string localPath, string[] segments, int index, string basePath)
		{
			// index equal to segments.Length means the URI ends at the archive, so the whole
			// archive is listed from depth 0; otherwise the remaining segments are followed.
			if (index == segments.Length)
			{
				this.ListArchive(request.GetUri(), archiveType, localPath, this.files, 0);
				return;
			}
			this.ListArchivePath(archiveType, localPath, segments, index, this.files, basePath, 0);
		}
		public FilteredFileList GetResults()
		{
			return this.files;
		}
		/// <summary>
		/// Lists every entry of one archive and recurses into nested archives. An entry's depth
		/// adds its folder count, so depth 1 with "a/b/c.txt" gives 3 on a '/' platform, and
		/// entries beyond maxDepth are skipped.
		/// </summary>
		private void ListArchive(string parentUri, ArchiveTraverser.ArchiveType archiveType, string archivePath, FilteredFileList results, int depth)
		{
			if (this.maxDepth >= 0 && depth > this.maxDepth)
			{
				return;
			}
			ArchiveTraverser.IArchiveReader reader = this.CreateArchiveReader(archivePath, archiveType);
			string tempFolder = AttributeMatcher.h(AttributeMatcher.D(), AttributeMatcher.K());
			try
			{
				reader.Prepare();
				for (int i = 0; i < reader.GetEntryCount(); i++)
				{
					string entryName = reader.GetEntryName(i);
					string entryUri = this.CombinePath(parentUri, entryName);
					int entryDepth = depth + AttributeMatcher.Split(entryName, true, LocalFile.Separator()).Length - 1;
					if (this.maxDepth < 0 || entryDepth <= this.maxDepth)
					{
						ArchiveTraverser.ArchiveType entryType = ArchiveTraverser.GetArchiveType(entryName);
						string fileName = NestedArchiveLister.LastSegment(entryName, LocalFile.Separator());
						if (entryType != ArchiveTraverser.ArchiveType.NOT_SET)
						{
							archivePath = NestedArchiveLister.ResolveEntryPath(tempFolder, entryName);
							reader.SetExtractFolder(tempFolder);
							reader.SelectEntry(entryName);
							// A gzip is transparent: its single member keeps the parent URI and
							// depth and is not listed itself. Members of zip and tar archives are
							// listed, and their contents start one level deeper.
							if (archiveType == ArchiveTraverser.ArchiveType.GZIP)
							{
								entryUri = parentUri;
							}
							else
							{
								results.Add(new RequestDescriptor(this.Settings.GetStorageType(), entryUri, fileName, !entryName.EndsWith(LocalFile.Separator())));
							}
							this.ListArchive(entryUri, entryType, archivePath, results, (archiveType == ArchiveTraverser.ArchiveType.GZIP) ? entryDepth : (entryDepth + 1));
						}
						else if (archiveType != ArchiveTraverser.ArchiveType.GZIP)
						{
							results.Add(new RequestDescriptor(this.Settings.GetStorageType(), entryUri, fileName, !entryName.EndsWith(LocalFile.Separator())));
						}
					}
				}
			}
			catch (Exception e)
			{
				throw new ProviderException(e);
			}
			finally
			{
				reader.Dispose();
				// gU is applied to the folder holding this level's extracted archives after the
				// recursion, whether it succeeded or threw.
				AttributeMatcher.gU(tempFolder);
			}
		}
		/// <summary>
		/// Follows the URI segments that remain inside an archive. pastEnd is set by a caller that
		/// passed index + 1 after using up every segment; it switches from path matching to listing
		/// everything, and only then can the depth limit stop the recursion early.
		/// </summary>
		private void ListArchivePath(ArchiveTraverser.ArchiveType archiveType, string archivePath, string[] segments, int index, FilteredFileList results, string basePath, int depth)
		{
			bool pastEnd = index > segments.Length;
			if (pastEnd && this.maxDepth >= 0 && depth > this.maxDepth)
			{
				return;
			}
			ArchiveTraverser.IArchiveReader reader = this.CreateArchiveReader(archivePath, archiveType);
			string tempFolder = AttributeMatcher.h(AttributeMatcher.D(), AttributeMatcher.K());
			try
			{
				reader.Prepare();
				if (archiveType == ArchiveTraverser.ArchiveType.GZIP)
				{
					// A gzip member consumes no segment. An inner archive is extracted and walked
					// with the same index, and a plain member is listed under basePath only when
					// listing everything.
					string entryName = reader.GetEntryName(0);
					ArchiveTraverser.ArchiveType innerType = ArchiveTraverser.GetArchiveType(entryName);
					if (innerType != ArchiveTraverser.ArchiveType.NOT_SET)
					{
						archivePath = NestedArchiveLister.ResolveEntryPath(tempFolder, entryName);
						reader.SetExtractFolder(tempFolder);
						reader.SelectEntry(entryName);
						this.ListArchivePath(innerType, archivePath, segments, index, results, basePath, depth);
					}
					else if (pastEnd)
					{
						results.Add(new RequestDescriptor(this.Settings.GetStorageType(), basePath, NestedArchiveLister.LastSegment(basePath, this.IsRemote ? "/" : LocalFile.Separator()), true));
					}
				}
				else
				{
					// prefix gathers the remaining segments up to and including the next archive
					// name. For example, dir, b.tar, x gives "dir/b.tar" with index left at x.
					// With no archive a separator is appended, so "dir" becomes "dir/" and matches
					// the folder's contents.
					TextBuffer prefix = new TextBuffer();
					bool foundArchive = false;
					while (index < segments.Length)
					{
						if (prefix.Length() > 0)
						{
							prefix.Append(LocalFile.Separator());
						}
						prefix.Append(segments[index]);
						if (ArchiveTraverser.GetArchiveType(segments[index]) != ArchiveTraverser.ArchiveType.NOT_SET)
						{
							foundArchive = true;
							index++;
							break;
						}
						index++;
					}
					if (!foundArchive)
					{
						prefix.Append(LocalFile.Separator());
					}
					for (int i = 0; i < reader.GetEntryCount(); i++)
					{
						string entryName = reader.GetEntryName(i);
						if (pastEnd || entryName.StartsWith(prefix.ToString()))
						{
							string entryUri = this.CombinePath(basePath, entryName);
							// Depth counts only the folders below prefix, and is never below 0.
							int entryDepth = Math.Max(0, depth + AttributeMatcher.Split(StringHelper.Substring(entryName, prefix.Length()), true, LocalFile.Separator()).Length - 1);
							if (this.maxDepth < 0 || entryDepth <= this.maxDepth)
							{
								ArchiveTraverser.ArchiveType entryType = ArchiveTraverser.GetArchiveType(entryName);
								string fileName = NestedArchiveLister.LastSegment(entryName);
								if (entryType != ArchiveTraverser.ArchiveType.NOT_SET)
								{
									// When the segments end at a folder, archives inside it other
									// than gzip files are listed as entries, and their contents
									// sit one level deeper. An archive that the path names is only
									// walked, not listed.
									if (index >= segments.Length && !foundArchive && entryType != ArchiveTraverser.ArchiveType.GZIP)
									{
										results.Add(new RequestDescriptor(this.Settings.GetStorageType(), entryUri, fileName, !entryName.EndsWith(LocalFile.Separator())));
										entryDepth++;
									}
									archivePath = NestedArchiveLister.ResolveEntryPath(tempFolder, entryName);
									reader.SetExtractFolder(tempFolder);
									reader.SelectEntry(entryName);
									// Once the segments are used up, index + 1 is passed, so the
									// next call sees pastEnd and lists the nested archive in full.
									this.ListArchivePath(entryType, archivePath, segments, (index < segments.Length) ? index : (index + 1), results, entryUri, entryDepth);
								}
								else if (!StringHelper.EqualsIgnoreCase(entryName, prefix.ToString()))
								{
									results.Add(new RequestDescriptor(this.Settings.GetStorageType(), entryUri, fileName, !entryName.EndsWith(LocalFile.Separator())));
								}
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				throw new ProviderException(e);
			}
			finally
			{
				reader.Dispose();
				AttributeMatcher.gU(tempFolder);
			}
		}
		private static string LastSegment(string path)
		{
			return NestedArchiveLister.LastSegment(path, LocalFile.Separator());
		}
		private static string LastSegment(string path, string separator)
		{
			string[] segments = AttributeMatcher.Split(path, true, separator);
			return segments[segments.Length - 1];
		}
		/// <summary>
		/// Same check as in ArchiveFileReader: an entry name that resolves outside folder is
		/// refused before SelectEntry extracts anything.
		/// </summary>
		private static string ResolveEntryPath(string folder, string entryName)
		{
			string path = AttributeMatcher.h(folder, entryName);
			string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			if (!Path.GetFullPath(path).StartsWith(root, StringComparison.Ordinal))
			{
				throw new ProviderException("The archive entry '" + entryName + "' points outside of the extraction folder.");
			}
			return path;
		}
	}
}
