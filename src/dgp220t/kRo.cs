using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace dgp220t
{
	/// <summary>
	/// Base of the rewriting passes; Y collects the errors of a pass and of the passes it runs.
	/// </summary>
	internal abstract class kRo : kRV
	{
		protected internal readonly kRo parent;

		protected internal readonly IList<Exception> Y;

		protected kRo(kRo parent, IList<Exception> errors)
		{
			this.parent = parent;
			Y = errors ?? new List<Exception>();
		}

		public virtual void hq(SqlStatement statement, IDataMetadata metadata)
		{
			if (parent != null)
			{
				parent.hq(statement, metadata);
			}
		}
	}
}
