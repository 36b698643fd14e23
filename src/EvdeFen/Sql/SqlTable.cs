using System;

namespace EvdeFen.Sql{
	/// <summary>
	/// A table of a FROM clause: [catalog.][schema.]name [AS alias], or a nested query, a nested
	/// join (parenthesised), a table-valued function or a VALUES list. The tables joined to it hang
	/// off it as a chain: GetJoin() holds the next table and its condition.
	/// </summary>
	public class SqlTable : ISqlElement, ISqlCloneable{
		private string _catalog;
		private string _schema;
		private string _name;
		private string _alias;
		private SqlJoin _join;
		private SqlTable _nestedJoin;
		private SqlQueryStatement _query;
		private SqlTableValueFunction _tableValueFunction;
		private SqlTableValues _tableValues;
		private SqlCrossApply _crossApply;
		private SqlPIVOT _pivot;

		public SqlTable(string name) : this(null, null, name, null){
		}

		public SqlTable(string name, string alias) : this(null, null, name, alias){
		}

		/// <summary>
		/// A parenthesised join, (a JOIN b ...) [AS alias].
		/// </summary>
		public SqlTable(string alias, SqlTable nestedJoin) : this(null, null, null, alias, null, nestedJoin, null, (SqlTableValueFunction)null, null, null){
		}

		public SqlTable(SqlQueryStatement query, string alias) : this(query, null, (object)alias){
		}

		/// <summary>
		/// A nested query named name. The alias is typed object so that a call with a literal null
		/// first argument, new SqlTable(null, schema, name), takes the (catalog, schema, name) form.
		/// </summary>
		public SqlTable(SqlQueryStatement query, string name, object alias) : this(null, null, name, (string)alias, null, null, query, (SqlTableValueFunction)null, null, null){
		}

		public SqlTable(string catalog, string schema, string name) : this(catalog, schema, name, null){
		}

		public SqlTable(string catalog, string schema, string name, string alias) : this(catalog, schema, name, alias, null){
		}

		public SqlTable(string catalog, string schema, string name, string alias, SqlJoin join) : this(catalog, schema, name, alias, join, null, null, (SqlTableValueFunction)null, null, null){
		}

		public SqlTable(string catalog, string schema, string name, string alias, SqlJoin join, SqlTable nestedJoin, SqlQueryStatement query, SqlTableValues tableValues) : this(catalog, schema, name, alias, join, nestedJoin, query, (SqlTableValueFunction)null, null, null){
			_tableValues = tableValues;
		}

		public SqlTable(string catalog, string schema, string name, string alias, SqlJoin join, SqlTable nestedJoin, SqlQueryStatement query, SqlTableValueFunction tableValueFunction, SqlCrossApply crossApply, SqlPIVOT pivot){
			_catalog = catalog;
			_schema = schema;
			_name = name;
			_alias = alias;
			_join = join;
			_nestedJoin = nestedJoin;
			_query = query;
			_tableValueFunction = tableValueFunction;
			_crossApply = crossApply;
			_pivot = pivot;
		}

		public string GetCatalog(){ return _catalog; }
		public string GetSchema(){ return _schema; }
		public string GetName(){ return _name; }
		public SqlJoin GetJoin(){ return _join; }
		public SqlTable GetNestedJoin(){ return _nestedJoin; }
		public SqlQueryStatement GetQuery(){ return _query; }
		public SqlTableValueFunction GetTableValueFunction(){ return _tableValueFunction; }
		public SqlTableValues GetTableValues(){ return _tableValues; }
		public SqlCrossApply GetCrossApply(){ return _crossApply; }
		public SqlPIVOT GetPivot(){ return _pivot; }

		/// <summary>
		/// The alias, or the name when the table has none.
		/// </summary>
		public string GetAlias(){
			return string.IsNullOrEmpty(_alias) ? _name : _alias;
		}

		public bool HasAlias(){
			return !string.IsNullOrEmpty(_alias);
		}

		/// <summary>
		/// The name a column may use to qualify itself with this table.
		/// </summary>
		public string GetValidName(){
			return GetAlias();
		}

		/// <summary>
		/// catalog.schema.name, leaving out the parts not given.
		/// </summary>
		public string GetFullName(){
			string result = _name;
			if (!string.IsNullOrEmpty(_schema)) {
				result = _schema + "." + result;
			}
			if (!string.IsNullOrEmpty(_catalog)) {
				result = _catalog + "." + result;
			}
			return result;
		}

		public bool HasJoin(){ return _join != null; }
		public bool HasCrossApply(){ return _crossApply != null; }
		public bool IsNestedQueryTable(){ return _query != null; }
		public bool IsNestedJoinTable(){ return _nestedJoin != null; }
		public bool IsFunctionValueTable(){ return _tableValueFunction != null; }

		/// <summary>
		/// A table read straight from the source: not a nested query, nested join, function or VALUES list.
		/// </summary>
		public bool IsSourceTable(){
			return _query == null && _nestedJoin == null && _tableValueFunction == null && _tableValues == null;
		}

		/// <summary>
		/// The table this one stands for: the single table inside a parenthesised join without
		/// joins of its own, or this table.
		/// </summary>
		public SqlTable Resolve(){
			if (_nestedJoin != null && !_nestedJoin.HasJoin() && string.IsNullOrEmpty(_alias)) {
				return _nestedJoin.Resolve();
			}
			return this;
		}

		/// <summary>
		/// The number of tables in the join chain that starts here.
		/// </summary>
		public int Size(){
			int size = 1;
			for (SqlJoin join = _join; join != null && join.GetTable() != null; join = join.GetTable().GetJoin()) {
				size++;
			}
			return size;
		}

		public void SetJoin(SqlJoin join){
			_join = join;
		}

		public void Accept(ISqlQueryVisitor visitor){
			visitor.Visit(this);
		}

		public object Clone(){
			SqlTable copy = (SqlTable)MemberwiseClone();
			copy._join = _join == null ? null : (SqlJoin)_join.Clone();
			copy._nestedJoin = _nestedJoin == null ? null : (SqlTable)_nestedJoin.Clone();
			copy._query = _query == null ? null : (SqlQueryStatement)_query.Clone();
			return copy;
		}

		public override string ToString(){
			return SqlBuilder.CreateBuilder().BuildTable(this);
		}
	}
}
