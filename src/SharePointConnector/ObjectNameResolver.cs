namespace SharePointConnector
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// The step of ResolveObjectNames. Nothing says which names it resolves against the metadata
	/// (tables, schemas, columns, their case) nor what it writes in their place. No file of the first
	/// commit holds the rewrite, so it records a NotSupportedException in the list of errors and leaves
	/// the statement as it is.
	/// </summary>
	internal sealed class ObjectNameResolver : Normalizer
	{
		public ObjectNameResolver(EvdeFen.Sql.IDataMetadata dmeta, IList<Exception> exceptions) : base(EvdeFen.Sql.NormalizationOptions.ResolveObjectNames, dmeta, exceptions)
		{
		}

		protected internal override void Process(EvdeFen.Sql.SqlStatement stmt)
		{
			E.Add(NormalizationUtil.Missing(K()));
		}

		protected internal override bool CanProcess(EvdeFen.Sql.SqlStatement stmt)
		{
			return y(stmt);
		}
	}
}
