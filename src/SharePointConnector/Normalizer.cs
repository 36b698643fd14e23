namespace SharePointConnector
{
	using System;
	using System.Collections.Generic;
	using EvdeFen.Sql;

	/// <summary>
	/// One step of query normalization: D runs Process on a statement the step can process.
	/// l is the step's option, k the metadata it may look up, E collects the errors of the steps.
	/// </summary>
	internal abstract class Normalizer
	{
		protected readonly NormalizationOptions l;
		protected readonly IDataMetadata k;
		protected readonly IList<Exception> E;

		protected Normalizer(NormalizationOptions option, IDataMetadata metadata, IList<Exception> exceptions)
		{
			l = option;
			k = metadata;
			E = exceptions ?? new List<Exception>();
		}

		protected internal abstract bool CanProcess(SqlStatement stmt);

		protected internal abstract void Process(SqlStatement stmt);

		public void D(SqlStatement stmt)
		{
			if (CanProcess(stmt))
			{
				Process(stmt);
			}
		}

		/// <summary>
		/// The name of the step's option.
		/// </summary>
		public string K()
		{
			return l.ToString();
		}

		/// <summary>
		/// Whether the statement is a query (SELECT or UNION).
		/// </summary>
		protected bool y(SqlStatement stmt)
		{
			return stmt is SqlQueryStatement;
		}

		/// <summary>
		/// Whether the statement is an UPDATE or a DELETE, whose WHERE condition a step may rewrite.
		/// </summary>
		protected bool f(SqlStatement stmt)
		{
			return stmt is SqlUpdateStatement || stmt is SqlDeleteStatement;
		}
	}
}
