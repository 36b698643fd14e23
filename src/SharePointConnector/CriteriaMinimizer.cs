namespace SharePointConnector
{
	using System;
	using System.Collections.Generic;

	/// <summary> A normalization element class to transform the original condition into an equivalent one with fewer
	/// number of parenthesis and ands/ors. <br />
	/// e.g.1) Original<br />
	/// .... WHERE A.Col1 &lt; 10 AND A.Col1 &gt; 10 <br />
	/// Normalized<br />
	/// .... WHERE NULL = NULL
	/// 
	/// </summary>
	/// <seealso cref="NormalizationOption">
	/// 
	/// </seealso>
	internal sealed class CriteriaMinimizer : Normalizer
	{
		/// <summary> Constructs CriteriaMinimizer.
		/// 
		/// </summary>
		/// <param name="dmeta">
		/// </param>
		/// <param name="exceptions">
		/// </param>
		public CriteriaMinimizer(EvdeFen.Sql.IDataMetadata dmeta, IList<Exception> exceptions) : base(EvdeFen.Sql.NormalizationOptions.MinimizeCriteria, dmeta, exceptions)
		{
		}

		/// <summary> Executes the specified action.
		/// 
		/// </summary>
		/// <param name="stmt">
		/// </param>
		protected internal override void Process(EvdeFen.Sql.SqlStatement stmt)
		{
			// Query statements use the modifier, and statements that f accepts use the visitor.
			if (y(stmt))
			{
				try
				{
					new MinimizeModifier().Modify(new EvdeFen.Sql.SqlParser(stmt));
				}
				catch (Exception e)
				{
					E.Add(e);
				}
			}
			else if (f(stmt))
			{
				// A visitor failure is added to the list by the visitor chain, not by this method.
				MinimizeVisitor sce = new MinimizeVisitor(null, E);
				sce.Execute(stmt, k);
			}
		}

		/// <summary> Receives only the statements that either of the two branches above handles.
		/// 
		/// </summary>
		/// <param name="stmt">
		/// </param>
		protected internal override bool CanProcess(EvdeFen.Sql.SqlStatement stmt)
		{
			return y(stmt) || f(stmt);
		}
	}
}
