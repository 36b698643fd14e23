/*
 * Base for factories that make a ReplyParser over a given row table; each subclass sets the shared
 * EngineSettings c.
 */
namespace dgp220t
{
	internal abstract class ReplyParserFactory
	{
		protected internal EngineSettings c;
		internal abstract ReplyParser Dc(IRowTable fromRS);
	}
}
