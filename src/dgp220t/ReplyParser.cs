/*
 * Base for reply parsers: subclasses take raw reply bytes in chunks through hM and add the decoded
 * rows to the table n.
 */
namespace dgp220t
{
	internal abstract class ReplyParser
	{
		protected internal readonly IRowTable n;

		protected internal readonly EngineSettings B;

		public abstract void hM(byte[] buffer, int offset, int count);

		protected internal ReplyParser(EngineSettings settings, IRowTable rows)
		{
			this.n = rows;
			this.B = settings;
		}
	}
}
