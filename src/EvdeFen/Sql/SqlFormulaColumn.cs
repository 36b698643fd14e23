using System;

namespace EvdeFen.Sql{
	/// <summary>
	/// A function call in a select list or expression: NAME(parameters) [OVER (...)] [AS alias].
	/// </summary>
	public class SqlFormulaColumn : SqlColumn{
		private static readonly string[] Aggregates = { "COUNT", "SUM", "AVG", "MIN", "MAX" };

		private readonly SqlCollection<SqlExpression> _parameters;
		private readonly object _overClause;
		private bool _distinct;

		public SqlFormulaColumn(string name, SqlCollection<SqlExpression> parameters) : this(name, null, parameters, false, null){
		}

		public SqlFormulaColumn(string name, string alias, SqlCollection<SqlExpression> parameters) : this(name, alias, parameters, alias != null, null){
		}

		public SqlFormulaColumn(string name, string alias, SqlCollection<SqlExpression> parameters, object overClause) : this(name, alias, parameters, alias != null, overClause){
		}

		public SqlFormulaColumn(string name, string alias, SqlCollection<SqlExpression> parameters, bool hasAlias, object overClause) : base(null, name, hasAlias ? alias : null, null){
			_parameters = parameters ?? new SqlCollection<SqlExpression>();
			_overClause = overClause;
		}

		public SqlCollection<SqlExpression> GetParameters(){
			return _parameters;
		}

		public object GetOverClause(){
			return _overClause;
		}

		/// <summary>
		/// Whether the call takes only the distinct values of its argument, NAME(DISTINCT x).
		/// </summary>
		public bool IsDistinct(){ return _distinct; }
		public void SetDistinct(bool distinct){ _distinct = distinct; }

		/// <summary>
		/// The call as SQL text, NAME(arg, ...).
		/// </summary>
		public string GetFullName(){
			return SqlBuilder.CreateBuilder().BuildExpression(this);
		}

		/// <summary>
		/// Whether the call is an aggregate (COUNT, SUM, AVG, MIN, MAX) rather than a scalar function.
		/// </summary>
		public bool IsAggregate(){
			return Array.IndexOf(Aggregates, (_name ?? "").ToUpperInvariant()) >= 0;
		}

		public bool IsScalarFunction(){
			return !IsAggregate() && _overClause == null;
		}

		public override object Clone(){
			SqlCollection<SqlExpression> parameters = new SqlCollection<SqlExpression>();
			foreach (SqlExpression parameter in _parameters) {
				parameters.Add(parameter == null ? null : (SqlExpression)parameter.Clone());
			}
			SqlFormulaColumn copy = new SqlFormulaColumn(_name, _alias, parameters, HasAlias(), _overClause);
			copy._table = _table;
			copy._metadata = _metadata;
			copy._distinct = _distinct;
			return copy;
		}
	}
}
