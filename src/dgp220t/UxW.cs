/*
 * Factory whose Dc wraps each given row table in a new UtJ.
 */
namespace dgp220t
{
	internal sealed class UxW : ReplyParserFactory
	{
		public UxW(EngineSettings m)
		{
			c = m;
		}

		internal override ReplyParser Dc(IRowTable fromRS)
		{
			ReplyParser stream = new UtJ(c, fromRS);
			return stream;
		}

	}

}
