namespace SharePointConnector
{
	using System;
	using System.Collections.Generic;
	using EvdeFen.Sql;

	/// <summary>
	/// The step of ReplaceAliasInGroupBy and ReplaceAliasInOrderBy: a name in GROUP BY (or ORDER BY)
	/// that is the alias of a select-list item becomes the expression the item stands for,
	/// "SELECT C1 + 1 AS x FROM A GROUP BY x" becomes "SELECT C1 + 1 AS x FROM A GROUP BY (C1 + 1)".
	/// </summary>
	internal sealed class ReplaceAliasInGroupByNormalizer : Normalizer
	{
		public ReplaceAliasInGroupByNormalizer(EvdeFen.Sql.IDataMetadata dmeta, IList<Exception> exceptions, EvdeFen.Sql.NormalizationOptions option) : base(option, dmeta, exceptions)
		{
		}

		protected internal override void Process(EvdeFen.Sql.SqlStatement stmt)
		{
			try
			{
				NormalizationUtil.ReplaceGroupOrOrder(stmt, l == NormalizationOptions.ReplaceAliasInGroupBy, Replace);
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

		/// <summary>
		/// What the select-list item aliased by expr's name stands for, or expr when expr is no
		/// unqualified name of such an alias.
		/// </summary>
		private static SqlExpression Replace(SqlSelectStatement select, SqlExpression expr)
		{
			SqlGeneralColumn name = expr as SqlGeneralColumn;
			if (name == null || name.GetTable() != null)
			{
				return expr;
			}
			foreach (SqlColumn column in select.GetColumns())
			{
				if (column.HasAlias() && string.Equals(column.GetAlias(), name.GetColumnName(), StringComparison.OrdinalIgnoreCase))
				{
					return Unaliased(column) ?? expr;
				}
			}
			return expr;
		}

		/// <summary>
		/// A copy of the expression a select-list item stands for, without its alias.
		/// </summary>
		internal static SqlExpression Unaliased(SqlColumn column)
		{
			if (column is SqlGeneralColumn)
			{
				return new SqlGeneralColumn(column.GetTable(), column.GetColumnName());
			}
			SqlFormulaColumn formula = column as SqlFormulaColumn;
			if (formula != null)
			{
				SqlFormulaColumn copy = new SqlFormulaColumn(formula.GetColumnName(), null, ((SqlFormulaColumn)formula.Clone()).GetParameters(), false, formula.GetOverClause());
				copy.SetDistinct(formula.IsDistinct());
				copy.SetTable(formula.GetTable());
				return copy;
			}
			return column.GetExpr() == null ? null : (SqlExpression)column.GetExpr().Clone();
		}
	}
}
