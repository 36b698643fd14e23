/*
 * Factory whose Dc wraps each given row table in a new UNt that reads the stored sub-projections.
 */
namespace dgp220t
{
	internal sealed class UxJ : ReplyParserFactory
	{
		private readonly FieldPathNode[] mSubProjects;

		protected internal UxJ(EngineSettings m, FieldPathNode[] subprojects)
		{
			c = m;
			this.mSubProjects = subprojects;
		}

		internal override ReplyParser Dc(IRowTable fromRS)
		{
			ReplyParser stream = new UNt(c, fromRS, this.mSubProjects);
			return stream;
		}
	}

}
