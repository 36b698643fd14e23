using System;

namespace EvdeFen.Sql{
	/// <summary>
	/// CROSS APPLY of a table-valued function, with the columns its WITH list declares.
	/// </summary>
	public class SqlCrossApply{
		private readonly SqlFormulaColumn _tableValuedFunction;
		private readonly SqlCollection<SqlColumnDefinition> _columnDefs;
		private readonly SqlCrossApply _crossApply;

		public SqlCrossApply(SqlFormulaColumn tableValuedFunction, SqlCollection<SqlColumnDefinition> columnDefs, SqlCrossApply crossApply){
			_tableValuedFunction = tableValuedFunction;
			// A null list becomes empty, so both lookups below just find nothing.
			_columnDefs = columnDefs ?? new SqlCollection<SqlColumnDefinition>();
			_crossApply = crossApply;
		}

		public SqlFormulaColumn GetTableValuedFunction(){ return _tableValuedFunction; }

		/// <summary>
		/// The next CROSS APPLY of the chain, or null.
		/// </summary>
		public SqlCrossApply GetCrossApply(){ return _crossApply; }

		public SqlColumnDefinition GetColumnDef(SqlColumn column){
			foreach (SqlColumnDefinition definition in _columnDefs) {
				// This lookup is always case-insensitive; DeclaresColumn lets the caller choose.
				if (string.Equals(definition.ColumnName, column.GetColumnName(), StringComparison.OrdinalIgnoreCase)) {
					return definition;
				}
			}
			return null;
		}

		public bool DeclaresColumn(SqlColumn column, bool ignoreCase){
			StringComparison comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
			foreach (SqlColumnDefinition definition in _columnDefs) {
				if (string.Equals(definition.ColumnName, column.GetColumnName(), comparison)) {
					return true;
				}
			}
			return false;
		}
	}
}
