/*
 * Concrete archive item whose Clone makes a shallow member-wise copy.
 */
namespace SharePointConnector
{
	internal sealed class ArchiveEntry:ArchiveItem
	{
		public ArchiveEntry()
		{
		}
		public override object Clone()
		{
			return this.MemberwiseClone();
		}
	}
}
