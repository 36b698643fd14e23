namespace SharePointConnector
{
	using System;
	using System.Collections.Generic;

	// <summary> Abstract class that represents the top part of tree structure.
	// 
	// </summary>
	internal abstract class ChainedNormalizer : IMetadataVisitor
	{
		/// <summary> Constructs ChainedNormalizer.
		/// 
		/// </summary>
		/// <param name="n">
		/// </param>
		/// <param name="exceptions">
		/// </param>
		protected internal ChainedNormalizer(ChainedNormalizer n, IList<Exception> exceptions)
		{
			// The parent runs after this step, so a chain built inner-first applies its innermost
			// element last.
			Parent = n;
			Exceptions = exceptions;
		}

		/// <summary> Applies itself first and then the parent, unless a SQL exception occurred.
		/// 
		/// </summary>
		/// <param name="stmt">
		/// </param>
		/// <param name="dmeta">
		/// </param>
		public void Execute(EvdeFen.Sql.SqlStatement stmt, EvdeFen.Sql.IDataMetadata dmeta)
		{
			// Stays null unless the visit throws; the finally block uses it to decide whether the
			// parent still runs.
			Exception exception = null;
			try
			{
				this.VisitStatement(stmt, dmeta);
			}
			catch (Exception e)
			{
				exception = e;
				if (Exceptions != null)
				{
					// A null list drops the error but does not stop it from being swallowed here.
					Exceptions.Add(e);
				}
			}
			finally
			{
				// The parent runs even after an error unless NormalizationUtil.s rejects that
				// exception, so one failing step does not always halt the chain.
				if (Parent != null && !NormalizationUtil.s(exception))
				{
					Parent.Execute(stmt, dmeta);
				}
			}
		}

		protected internal readonly ChainedNormalizer Parent;

		protected internal readonly IList<Exception> Exceptions;

		public abstract void VisitStatement(EvdeFen.Sql.SqlStatement stmt, EvdeFen.Sql.IDataMetadata dmeta);
	}
}
