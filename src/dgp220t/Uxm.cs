/*
 * Factory for UtH parsers; it hands the same eod state, made once in the constructor, to every
 * parser it creates.
 */
namespace dgp220t
{
	internal sealed class Uxm : ReplyParserFactory
	{
		private readonly FieldPathNode mMeta;
		private readonly eod mState;

		protected internal Uxm(EngineSettings m, FieldPathNode qmd)
		{
			c = m;
			mMeta = qmd;
			mState = new eod();
		}

		internal override ReplyParser Dc(IRowTable fromRS)
		{
			ReplyParser stream = new UtH(c, fromRS, mMeta, mState);
			return stream;
		}

	}

}
