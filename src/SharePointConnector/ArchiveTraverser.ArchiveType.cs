namespace SharePointConnector
{
	internal abstract partial class ArchiveTraverser
	{
		/// <summary>The archive kinds GetArchiveType tells apart by file name.</summary>
		internal enum ArchiveType
		{
			NOT_SET,
			ZIP,
			TAR,
			TARGZIP,
			GZIP
		}
	}
}
