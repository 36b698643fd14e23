namespace SharePointConnector
{
	using System;
	using System.Collections.Generic;
	using EvdeFen.Sql;

	/// <summary>
	/// The step of ReplaceByAliasInGroupBy and ReplaceByAliasInOrderBy: an expression in GROUP BY
	/// (or ORDER BY) that a select-list item with an alias stands for becomes that alias,
	/// "SELECT A.C1 AS x FROM A ORDER BY A.C1" becomes "SELECT A.C1 AS x FROM A ORDER BY x".
	/// </summary>
	internal sealed class ReplaceByAliasNormalizer : Normalizer
	{
		public ReplaceByAliasNormalizer(EvdeFen.Sql.IDataMetadata dmeta, IList<Exception> exceptions, EvdeFen.Sql.NormalizationOptions option) : base(option, dmeta, exceptions)
		{
		}

		protected internal override void Process(EvdeFen.Sql.SqlStatement stmt)
		{
			try
			{
				NormalizationUtil.ReplaceGroupOrOrder(stmt, l == NormalizationOptions.ReplaceByAliasInGroupBy, Replace);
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
		/// The alias of the select-list item that stands for what expr stands for (by their SQL
		/// text), or expr when no item with an alias does.
		/// </summary>
		private static SqlExpression Replace(SqlSelectStatement select, SqlExpression expr)
		{
			SqlBuilder builder = SqlBuilder.CreateBuilder();
			string text = builder.BuildExpression(expr);
			foreach (SqlColumn column in select.GetColumns())
			{
				if (column.HasAlias() && !(column is SqlWildcardColumn) && builder.BuildExpression(column) == text)
				{
					return new SqlGeneralColumn(column.GetAlias());
				}
			}
			return expr;
		}
	}
}
