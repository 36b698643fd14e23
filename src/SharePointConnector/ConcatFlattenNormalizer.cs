namespace SharePointConnector
{
	using System;
	using System.Collections.Generic;
	using EvdeFen.Sql;

	/// <summary>
	/// The step of ConcatFlatten: a CONCAT call among the arguments of a CONCAT call gives its
	/// arguments to the outer call, "CONCAT(CONCAT(C1, '-'), C2)" becomes "CONCAT(C1, '-', C2)".
	/// The || operator stays as it is.
	/// </summary>
	internal sealed class ConcatFlattenNormalizer : Normalizer
	{
		public ConcatFlattenNormalizer(EvdeFen.Sql.IDataMetadata dmeta, IList<Exception> exceptions) : base(EvdeFen.Sql.NormalizationOptions.ConcatFlatten, dmeta, exceptions)
		{
		}

		protected internal override void Process(EvdeFen.Sql.SqlStatement stmt)
		{
			try
			{
				new FlattenModifier().Modify(new SqlParser(stmt));
			}
			catch (Exception e)
			{
				E.Add(e);
			}
		}

		protected internal override bool CanProcess(EvdeFen.Sql.SqlStatement stmt)
		{
			return y(stmt);
		}

		private sealed class FlattenModifier : SqlModifier
		{
			protected override SqlColumn Visit(SqlColumn column)
			{
				SqlColumn visited = base.Visit(column);
				if (!IsConcat(visited))
				{
					return visited;
				}
				// The inner calls are flattened already, as the walk visits the arguments first.
				SqlCollection<SqlExpression> parameters = ((SqlFormulaColumn)visited).GetParameters();
				List<SqlExpression> flat = new List<SqlExpression>();
				foreach (SqlExpression parameter in parameters)
				{
					if (IsConcat(parameter))
					{
						flat.AddRange(((SqlFormulaColumn)parameter).GetParameters());
					}
					else
					{
						flat.Add(parameter);
					}
				}
				parameters.Clear();
				flat.ForEach(parameters.Add);
				return visited;
			}

			private static bool IsConcat(SqlExpression expr)
			{
				SqlFormulaColumn formula = expr as SqlFormulaColumn;
				return formula != null && !formula.IsDistinct() && formula.GetOverClause() == null && string.Equals(formula.GetColumnName(), "CONCAT", StringComparison.OrdinalIgnoreCase);
			}
		}
	}
}
