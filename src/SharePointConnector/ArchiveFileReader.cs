/*
 * Reads one file that may sit inside one or more nested archives. ProcessRequest in the base class
 * finds the first archive segment of the URI and calls ProcessArchive here. ExtractEntry then
 * walks the remaining segments, extracting each inner archive into its own folder named by h(D(),
 * K()) and recursing until it reaches a plain entry. That extracted file is streamed through a
 * LocalStorage that has its own new ResponseHandler, and the extracted path is passed to
 * DeleteExtracted afterwards, even when reading fails.
 */
using System;
using System.IO;
using System.Linq;

namespace SharePointConnector
{
	internal sealed class ArchiveFileReader : ArchiveTraverser
	{
		internal static char[] PathSeparators;
		public ArchiveFileReader(IDocumentEditor source, ConnectionSettings3 settings, ResponseHandler session) : base(source, settings, session)
		{
		}
		protected internal override void ProcessEntry(RequestDescriptor request)
		{
			ArchiveFileReader.ReadThrough(this.Source, this.Session, request);
		}
		protected internal override void ProcessArchive(RequestDescriptor request, ArchiveTraverser.ArchiveType archiveType, string localPath, string[] segments, int index, string basePath)
		{
			// A path that ends at a .gz file is streamed as the raw stored file rather than
			// unpacked, and ReadThrough turns buffering on for it. Every other case extracts
			// first.
			if (index == segments.Length && archiveType == ArchiveTraverser.ArchiveType.GZIP)
			{
				this.ProcessEntry(request);
				return;
			}
			string extractedPath = null;
			try
			{
				// Any failure, including the missing-file ProviderException from ReadLocalFile, is
				// wrapped in a new ProviderException.
				extractedPath = this.ExtractEntry(archiveType, localPath, segments, index);
				this.ReadLocalFile(extractedPath, request.GetUri());
			}
			catch (Exception e)
			{
				throw new ProviderException(e);
			}
			finally
			{
				// extractedPath stays null when extraction throws, so in that case there is
				// nothing to hand to DeleteExtracted.
				if (!AttributeMatcher.IsNullOrEmpty(extractedPath))
				{
					this.DeleteExtracted(extractedPath);
				}
			}
		}
		private static void ReadThrough(IDocumentEditor storage, ResponseHandler session, RequestDescriptor request)
		{
			try
			{
				// Buffering is on only while a URI ending in .gz or .gzip is streamed. It is reset
				// in finally, so later reads on the same session start unbuffered even if
				// OpenStream throws.
				session.SetBuffering(ArchiveTraverser.GetArchiveType(request.GetUri()) == ArchiveTraverser.ArchiveType.GZIP);
				storage.OpenStream(request);
			}
			finally
			{
				session.SetBuffering(false);
			}
		}
		private void ReadLocalFile(string path, string sourceUri)
		{
			// An empty path is reported as a missing file, naming the source URI.
			if (AttributeMatcher.IsNullOrEmpty(path))
			{
				throw new ProviderException("Unable to find the file located in '" + sourceUri + "'");
			}
			IDocumentEditor storage = null;
			try
			{
				RequestDescriptor localRequest = new RequestDescriptor(StorageKind.LOCAL, path, AttributeMatcher.D(path), true);
				ResponseHandler handler = new ResponseHandler(this.Settings);
				storage = new LocalStorage(this.Settings, handler);
				ArchiveFileReader.ReadThrough(storage, handler, localRequest);
			}
			finally
			{
				if (storage != null)
				{
					storage.Release();
				}
			}
		}
		private string ExtractEntry(ArchiveTraverser.ArchiveType archiveType, string archivePath, string[] segments, int index)
		{
			// Each level opens the archive and builds the entry name from the segments up to the
			// next archive name, joined by LocalFile.Separator(). It extracts that entry into a
			// fresh folder and recurses into it when it is an archive. Example with segments
			// a.zip, docs, b.tar, f.txt and index at docs: this level extracts docs/b.tar (on a
			// '/' platform), and the next level, with index at f.txt, extracts f.txt and returns
			// its path.
			string result = "";
			ArchiveTraverser.IArchiveReader reader = this.CreateArchiveReader(archivePath, archiveType);
			string tempFolder = AttributeMatcher.h(AttributeMatcher.D(), AttributeMatcher.K());
			try
			{
				TextBuffer entryPath = new TextBuffer();
				ArchiveTraverser.ArchiveType innerType = ArchiveTraverser.ArchiveType.NOT_SET;
				// A gzip holds one member, so its name is read from the reader instead of
				// consuming a segment, and the recursion keeps the same index.
				if (archiveType == ArchiveTraverser.ArchiveType.GZIP)
				{
					reader.Prepare();
					string entryName = reader.GetEntryName(0);
					entryPath.Append(entryName);
					innerType = ArchiveTraverser.GetArchiveType(entryName);
				}
				else
				{
					while (index < segments.Length)
					{
						if (entryPath.Length() > 0)
						{
							entryPath.Append(LocalFile.Separator());
						}
						entryPath.Append(segments[index]);
						innerType = ArchiveTraverser.GetArchiveType(segments[index]);
						if (innerType != ArchiveTraverser.ArchiveType.NOT_SET)
						{
							break;
						}
						index++;
					}
				}
				archivePath = ArchiveFileReader.ResolveEntryPath(tempFolder, entryPath.ToString());
				reader.SetExtractFolder(tempFolder);
				reader.SelectEntry(entryPath.ToString());
				if (innerType != ArchiveTraverser.ArchiveType.NOT_SET)
				{
					result += this.ExtractEntry(innerType, archivePath, segments, (archiveType == ArchiveTraverser.ArchiveType.GZIP) ? index : (index + 1));
				}
				else
				{
					result = archivePath;
				}
			}
			catch (Exception e)
			{
				throw new ProviderException(e);
			}
			finally
			{
				// gU is applied to this level's folder only while index is below segments.Length,
				// which is the case after a nested archive was found. A walk that ends on a plain
				// file leaves index at segments.Length and keeps its folder for ReadLocalFile.
				if (index < segments.Length)
				{
					AttributeMatcher.gU(tempFolder);
				}
				reader.Dispose();
			}
			return result;
		}
		private void DeleteExtracted(string path)
		{
			AttributeMatcher.gp(path);
			// The part of path after the D() prefix is cut at its first separator to get the top
			// folder of the extraction; Z checks that folder before gU is applied to it.
			string relative = StringHelper.Substring(path, AttributeMatcher.D().Length);
			string topFolder = relative.Contains(LocalFile.Separator()) ? StringHelper.Substring(relative, 0, relative.IndexOf(LocalFile.Separator())) : relative;
			if (!AttributeMatcher.IsNullOrEmpty(topFolder))
			{
				string folder = AttributeMatcher.h(AttributeMatcher.D(), topFolder);
				if (AttributeMatcher.Z(folder))
				{
					AttributeMatcher.gU(folder);
				}
			}
		}
		private static string ResolveEntryPath(string folder, string entryName)
		{
			// Refuses entry names whose full path leaves folder, such as names with '..' segments.
			// The separator added to root stops a sibling such as folder2 from passing the prefix
			// test.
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
