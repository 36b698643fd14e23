/*
 * Makes the reply parser for projected queries: Dc returns a UNL when a schema is set and
 * IsArrayOfArrays is true, and a UNG otherwise. Both are given the query meta, projections and
 * sub-projections.
 */
namespace dgp220t
{
	internal sealed class UxH : ReplyParserFactory
	{
		private readonly FieldPathNode mQueryMeta;

		private readonly FieldPathNode[] mProjects;

		private readonly FieldPathNode[] mSubProjects;
		private readonly ArrayTable mSchema;

		private UxH(EngineSettings m, ArrayTable memSchema, FieldPathNode qmd, FieldPathNode[] projects, FieldPathNode[] subprojects) : base()
		{
			this.mSchema = memSchema;
			c = m;
			mQueryMeta = qmd;
			mProjects = projects;
			this.mSubProjects = subprojects;
		}

		/// <summary>
		/// No schema is stored, so Dc always picks UNG.
		/// </summary>
		public UxH(EngineSettings m, FieldPathNode qmd, FieldPathNode[] projects, FieldPathNode[] subprojects) : this(m, null, qmd, projects, subprojects)
		{
		}

		/// <summary>
		/// The query meta comes from memSchema.ArrayPath, so memSchema must not be null here.
		/// </summary>
		public UxH(EngineSettings m, ArrayTable memSchema, FieldPathNode[] projects, FieldPathNode[] subprojects) : this(m, memSchema, memSchema.ArrayPath, projects, subprojects)
		{
		}

		internal override ReplyParser Dc(IRowTable fromRS)
		{
			ReplyParser stream;
			if (!(this.mSchema == null || false == this.mSchema.IsArrayOfArrays()))
			{
				stream = new UNL(c, fromRS, mQueryMeta, mProjects, this.mSubProjects);
			}
			else
			{
				stream = new UNG(c, fromRS, mQueryMeta, mProjects, this.mSubProjects);
			}

			return stream;
		}
	}

}
