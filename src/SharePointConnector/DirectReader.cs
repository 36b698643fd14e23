/*
 * Reads a package entry in one step: ReadNext calls ExtractEntry for FileName and returns false,
 * so no further reads follow.
 */
namespace SharePointConnector
{
	sealed class DirectReader : LineReaderBase
	{
		public DirectReader(ZipPackage session) : base(session) { }

		public override bool ReadNext()
		{
			Session.ExtractEntry(FileName);
			return false;
		}

		public override void Close()
		{
			//	    	do nothing
		}
	}
}
